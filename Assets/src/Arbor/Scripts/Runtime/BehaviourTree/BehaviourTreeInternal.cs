/*
 * Holds a behaviour tree graph: its nodes, the branches that link them, and the slot bookkeeping
 * that ties each branch to both of its ends. The constructor creates the root, so the root always
 * gets the first node ID. ConnectBranch and DisconnectBranch update the branch list and both slots
 * together, then raise onChangedBranches so editors can redraw. CheckLoop walks parent links
 * upward, and CalculatePriority sorts the children of each composite by x and numbers the nodes
 * depth first from the root.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Arbor.BehaviourTree
{
	// ビヘイビアツリー
	public class BehaviourTreeInternal : NodeGraph
	{
		private const float kNodeHeight = 100f;

		/// <summary>
		/// Branch IDs start at 1, so an ID of 0 in a slot resolves to no branch.
		/// </summary>
		private int m_NextBranchID = 1;

		public RootNode rootNode { get; }

		public NodeBranchies nodeBranchies { get; } = new NodeBranchies();

		// 枝がつながった、または外れた
		public event Action onChangedBranches;

		public BehaviourTreeInternal()
		{
			rootNode = AddTreeNode(new RootNode(), Vector2.zero);
		}

		private T AddTreeNode<T>(T node, Vector2 position) where T : TreeNodeBase
		{
			node.position = new Rect(position.x, position.y, Node.defaultWidth, kNodeHeight);
			node.behaviourTree = this;
			AddNode(node);
			return node;
		}

		public CompositeNode CreateComposite(Vector2 position, Type behaviourType)
		{
			return AddTreeNode(new CompositeNode { behaviour = (CompositeBehaviour)Activator.CreateInstance(behaviourType) }, position);
		}

		public ActionNode CreateAction(Vector2 position, Type behaviourType)
		{
			return AddTreeNode(new ActionNode { behaviour = (ActionBehaviour)Activator.CreateInstance(behaviourType) }, position);
		}

		public NodeBranch ConnectBranch(TreeNodeBase parentNode, TreeNodeBase childNode, Bezier2D lineBezier = null)
		{
			// A null curve becomes a new empty Bezier2D. IDs only increase, so the ID of a removed
			// branch is not reused.
			var branch = new NodeBranch { branchID = m_NextBranchID++, parentNodeID = parentNode.nodeID, childNodeID = childNode.nodeID, lineBezier = lineBezier ?? new Bezier2D() };
			nodeBranchies.Add(branch);
			// A root holds one child branch, so the new ID overwrites its slot, while a composite
			// appends the ID to its list. Any other parent type throws at the CompositeNode cast.
			if (parentNode is RootNode root)
			{
				root.GetChildLinkSlot().branchID = branch.branchID;
			}
			else
			{
				((CompositeNode)parentNode).GetChildrenLinkSlot().branchIDs.Add(branch.branchID);
			}
			((IParentLinkSlotHolder)childNode).GetParentLinkSlot().branchID = branch.branchID;
			// Raised only after both slots are set, so handlers see both ends of the branch
			// updated.
			onChangedBranches?.Invoke();
			return branch;
		}

		public void DisconnectBranch(NodeBranch branch)
		{
			nodeBranchies.Remove(branch);
			// The parent is looked up by the ID stored in the branch, so the parent node must
			// still be in the graph.
			var parentNode = GetNodeFromID(branch.parentNodeID);
			if (parentNode is RootNode root)
			{
				root.GetChildLinkSlot().branchID = 0;
			}
			else
			{
				((CompositeNode)parentNode).GetChildrenLinkSlot().branchIDs.Remove(branch.branchID);
			}
			((IParentLinkSlotHolder)GetNodeFromID(branch.childNodeID)).GetParentLinkSlot().branchID = 0;
			onChangedBranches?.Invoke();
		}

		// parentNode から childNode へつなぐとループになる（childNode が parentNode かその祖先）
		public bool CheckLoop(TreeNodeBase parentNode, TreeNodeBase childNode)
		{
			// Example: for the chain root→A→B, checking parent B with child A visits B, then A,
			// and returns true at A.
			for (var node = parentNode; node != null; node = GetParentNode(node))
			{
				if (node == childNode) return true;
			}
			return false;
		}

		private TreeNodeBase GetParentNode(TreeNodeBase node)
		{
			// The root has no parent slot and an empty slot resolves to null, so either case ends
			// the upward walk.
			var parentBranch = (node as IParentLinkSlotHolder)?.GetParentBranch();
			return parentBranch != null ? GetNodeFromID(parentBranch.parentNodeID) as TreeNodeBase : null;
		}

		private IEnumerable<int> GetChildBranchIDs(TreeNodeBase node)
		{
			switch (node)
			{
				case RootNode root:
					// The root yields its single ID only when that ID resolves to a branch.
					return root.GetChildBranch() != null ? new[] { root.GetChildLinkSlot().branchID } : new int[0];
				case CompositeNode composite:
					return composite.GetChildrenLinkSlot().branchIDs;
			}
			return new int[0];
		}

		// コンポジットの子を x 座標の順に並べ、ルートから深さ優先で番号を付ける
		public void CalculatePriority()
		{
			// Every priority is reset first, so nodes that the root cannot reach stay at 0. The
			// children of each composite are also sorted by the x coordinate of each child node.
			foreach (var node in nodes)
			{
				((TreeNodeBase)node).priority = 0;
				(node as CompositeNode)?.GetChildrenLinkSlot().branchIDs.Sort((a, b) => GetChildX(a).CompareTo(GetChildX(b)));
			}
			// Example: for root→C, where C has child A at x 50 and child B at x 10, the sort puts
			// B first, so C=1, B=2 and A=3.
			int priority = 0;
			SetPriority(rootNode, ref priority);
		}

		private float GetChildX(int branchID)
		{
			return GetNodeFromID(nodeBranchies.GetFromID(branchID).childNodeID).position.x;
		}

		private void SetPriority(TreeNodeBase node, ref int priority)
		{
			foreach (var branchID in GetChildBranchIDs(node))
			{
				var childNode = (TreeNodeBase)GetNodeFromID(nodeBranchies.GetFromID(branchID).childNodeID);
				// Pre-increment means the root keeps 0 and the first child reached gets 1.
				childNode.priority = ++priority;
				SetPriority(childNode, ref priority);
			}
		}
	}
}
