/*
 * Edits a behaviour tree graph and keeps one line element in the graph view for each branch. On
 * Initialize it subscribes to onChangedBranches, and it unsubscribes when the graph view leaves
 * its panel. Each change syncs the record list with the tree's branches and redraws every line
 * from the curve stored on its branch. It also picks a node editor for each node type, finds
 * hovered nodes that can act as a parent or a child, and creates composite and action nodes under
 * Undo.
 */
using System;
using System.Collections.Generic;
using Arbor;
using Arbor.BehaviourTree;
using ArborEditor.BehaviourTree.UIElements;
using ArborEditor.UIElements;
using c;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;

namespace ArborEditor.BehaviourTree
{
	// ビヘイビアツリーのグラフエディタ。枝ごとに線を引く
	public sealed class BehaviourTreeGraphEditor : NodeGraphEditor
	{
		private readonly List<BranchLinkRecord> m_BranchLinkRecords = new List<BranchLinkRecord>();

		private BehaviourTreeInternal behaviourTree => (BehaviourTreeInternal)nodeGraph;

		public override void Initialize(GraphView graphView, NodeGraph nodeGraph)
		{
			base.Initialize(graphView, nodeGraph);
			behaviourTree.onChangedBranches += UpdateBranchLinkRecords;
			graphView.RegisterCallback<DetachFromPanelEvent>(e => behaviourTree.onChangedBranches -= UpdateBranchLinkRecords);
			UpdateBranchLinkRecords();
		}

		protected override NodeEditor CreateNodeEditor(Node node)
		{
			switch (node)
			{
				// Any node that is not a root or a composite gets an action editor.
				case RootNode _:
					return new RootNodeEditor(this, node);
				case CompositeNode _:
					return new CompositeNodeEditor(this, node);
			}
			return new ActionNodeEditor(this, node);
		}

		// 新しい枝の線を加え、なくなった枝の線を消す
		private void UpdateBranchLinkRecords()
		{
			// Stale records are dropped first: a record whose branch ID no longer resolves has its
			// line removed from the graph view.
			m_BranchLinkRecords.RemoveAll(record =>
			{
				if (behaviourTree.nodeBranchies.GetFromID(record.branch.branchID) != null) return false;
				record.line.RemoveFromHierarchy();
				return true;
			});
			for (int i = 0; i < behaviourTree.nodeBranchies.count; i++)
			{
				var branch = behaviourTree.nodeBranchies[i];
				// Records are matched by branch ID, so an existing branch keeps its line and no
				// duplicate record is added.
				if (!TryGetBranchEditor(branch.branchID, out _))
				{
					var record = new BranchLinkRecord(branch);
					m_BranchLinkRecords.Add(record);
					graphView.contentContainer.Add(record.line);
				}
			}
			// Redraws every line, new and old, from the current branch curves.
			Repaint();
		}

		public bool TryGetBranchEditor(int branchID, out BranchLinkRecord branchLinkRecord)
		{
			branchLinkRecord = m_BranchLinkRecords.Find(record => record.branch.branchID == branchID);
			return branchLinkRecord != null;
		}

		// 枝の線を引き直す
		public void Repaint()
		{
			foreach (var record in m_BranchLinkRecords)
			{
				record.line.SetBezier(record.GetBranchCurve());
			}
		}

		public void BeginDragBranch(int nodeID, bool isChildLink)
		{
			BeginDragBranchLine();
		}

		// mousePosition（グラフ座標）にある、node の親になれるノード（ルートかコンポジット）
		public Node GetHoverParentNode(TreeNodeBase node, Vector2 mousePosition)
		{
			// The dragged node itself is excluded, and the result is null when no qualifying node
			// is under the mouse.
			return GetNodeEditorFromPosition(mousePosition, hoverNode => hoverNode != node && (hoverNode is RootNode || hoverNode is CompositeNode))?.node;
		}

		// mousePosition（グラフ座標）にある、node の子になれるノード（コンポジットかアクション）
		public Node GetHoverChildNode(TreeNodeBase node, Vector2 mousePosition)
		{
			// A hovered root gives null, because RootNode does not implement
			// IParentLinkSlotHolder.
			return GetNodeEditorFromPosition(mousePosition, hoverNode => hoverNode != node && hoverNode is IParentLinkSlotHolder)?.node;
		}

		public CompositeNode CreateComposite(Vector2 position, Type behaviourType)
		{
			// Recorded before the node is created, so undo removes it. The node editor is added
			// only after the node exists.
			Undo.RecordObject(nodeGraph, EditorMessages.GetCreateCompositeUndoName());
			var compositeNode = behaviourTree.CreateComposite(position, behaviourType);
			AddNodeEditor(compositeNode);
			return compositeNode;
		}

		public ActionNode CreateAction(Vector2 position, Type behaviourType)
		{
			Undo.RecordObject(nodeGraph, EditorMessages.GetCreateActionUndoName());
			var actionNode = behaviourTree.CreateAction(position, behaviourType);
			AddNodeEditor(actionNode);
			return actionNode;
		}
	}
}
