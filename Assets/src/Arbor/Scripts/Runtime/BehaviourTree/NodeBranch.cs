/*
 * Defines the branch between a parent node and a child node, the list that holds branches, and the
 * slot types that nodes use to refer to branches. Slots store branch IDs rather than branch
 * objects, so a branch is found again through NodeBranchies.GetFromID, which does a linear search.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Arbor.BehaviourTree
{
	// 親ノードと子ノードをつなぐ枝
	public sealed class NodeBranch
	{
		private bool m_IsActive;

		public int branchID { get; internal set; }
		public int parentNodeID { get; internal set; }
		public int childNodeID { get; internal set; }
		public Bezier2D lineBezier { get; internal set; }

		public event Action<bool> onActiveChanged;

		// 実行中の枝
		public bool isActive
		{
			get => m_IsActive;
			set
			{
				// An unchanged value returns early, so onActiveChanged fires only when the value
				// actually changes.
				if (m_IsActive == value) return;
				m_IsActive = value;
				onActiveChanged?.Invoke(value);
			}
		}
	}

	// 枝の一覧
	public sealed class NodeBranchies
	{
		private readonly List<NodeBranch> m_Branches = new List<NodeBranch>();

		public int count => m_Branches.Count;

		public NodeBranch this[int index] => m_Branches[index];

		public NodeBranch GetFromID(int branchID)
		{
			// Returns null for an unknown ID, including 0.
			return m_Branches.Find(branch => branch.branchID == branchID);
		}

		internal void Add(NodeBranch branch)
		{
			m_Branches.Add(branch);
		}

		internal void Remove(NodeBranch branch)
		{
			m_Branches.Remove(branch);
		}
	}

	// ノードのリンクスロット。位置（グラフ座標）はスロットの要素が設定する
	public class NodeLinkSlot
	{
		public Rect position;
	}

	// 枝をひとつ持つスロット（ルートの子、親）
	public sealed class BranchLinkSlot : NodeLinkSlot
	{
		public int branchID;
	}

	// コンポジットの子のスロット
	public sealed class ChildrenLinkSlot : NodeLinkSlot
	{
		public readonly List<int> branchIDs = new List<int>();
	}
}
