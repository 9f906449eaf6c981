/*
 * Defines the behaviour tree node types and how each node reaches its branches. The root has only
 * a child slot with a single branch ID. A composite has a parent slot and a list of child IDs, and
 * an action has only a parent slot. Branch lookups go through behaviourTree, so they need the node
 * to have been added to a tree.
 */
using UnityEngine;

namespace Arbor.BehaviourTree
{
	// ビヘイビアツリーのノード
	public abstract class TreeNodeBase : Node
	{
		public BehaviourTreeInternal behaviourTree { get; internal set; }

		// 深さ優先の実行順（ルートから届かないノードは 0）
		public int priority { get; internal set; }
	}

	/// <summary>
	/// Implemented by the node types that can be a child, which here are composite and action nodes
	/// but not the root.
	/// </summary>
	public interface IParentLinkSlotHolder
	{
		BranchLinkSlot GetParentLinkSlot();
		NodeBranch GetParentBranch();
	}

	public sealed class RootNode : TreeNodeBase
	{
		private readonly BranchLinkSlot m_ChildLinkSlot = new BranchLinkSlot();

		public BranchLinkSlot GetChildLinkSlot()
		{
			return m_ChildLinkSlot;
		}

		public NodeBranch GetChildBranch()
		{
			// Returns null when the slot holds 0 or an ID that no branch has.
			return behaviourTree.nodeBranchies.GetFromID(m_ChildLinkSlot.branchID);
		}
	}

	public sealed class CompositeNode : TreeNodeBase, IParentLinkSlotHolder
	{
		private readonly BranchLinkSlot m_ParentLinkSlot = new BranchLinkSlot();
		private readonly ChildrenLinkSlot m_ChildrenLinkSlot = new ChildrenLinkSlot();

		public CompositeBehaviour behaviour { get; internal set; }

		public BranchLinkSlot GetParentLinkSlot()
		{
			return m_ParentLinkSlot;
		}

		public NodeBranch GetParentBranch()
		{
			return behaviourTree.nodeBranchies.GetFromID(m_ParentLinkSlot.branchID);
		}

		public ChildrenLinkSlot GetChildrenLinkSlot()
		{
			return m_ChildrenLinkSlot;
		}
	}

	public sealed class ActionNode : TreeNodeBase, IParentLinkSlotHolder
	{
		private readonly BranchLinkSlot m_ParentLinkSlot = new BranchLinkSlot();

		public ActionBehaviour behaviour { get; internal set; }

		public BranchLinkSlot GetParentLinkSlot()
		{
			return m_ParentLinkSlot;
		}

		public NodeBranch GetParentBranch()
		{
			return behaviourTree.nodeBranchies.GetFromID(m_ParentLinkSlot.branchID);
		}
	}

	// コンポジットノードの振る舞い（子の実行の仕方）
	public abstract class CompositeBehaviour : MonoBehaviour
	{
	}

	// アクションノードの振る舞い
	public abstract class ActionBehaviour : MonoBehaviour
	{
	}
}
