/*
 * A UI Toolkit element for one link slot on a behaviour tree node editor, from which a branch is
 * dragged to another node. The constructor adds a drag manipulator, panel attach and detach
 * callbacks and a geometry callback on the owning node element, then passes the node to the
 * subclass through OnNodeAssigned. While the element is attached it listens to the tree's
 * onChangedBranches, so each connect or disconnect runs OnRefresh, which moves the branch end and
 * toggles the active class. A subclass must supply its model slot through UpdateConnectSlot before
 * the node's first geometry change, because OnNodeGeometryChanged writes to that slot.
 */
using Arbor;
using Arbor.BehaviourTree;
using ArborEditor;
using ArborEditor.BehaviourTree;
using c;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;

namespace App.BranchLinks
{
	// ノードのリンクスロットの要素。ドラッグで枝をつなぐ
	abstract partial class BranchLinkElement : VisualElement
	{
		// 枝の端から制御点まで
		protected static readonly Vector2 bezierVector = new Vector2(0f, 50f);

		/// <summary>
		/// Model slot whose rect this element keeps in graph view content coordinates; it is null
		/// until UpdateConnectSlot is called.
		/// </summary>
		private NodeLinkSlot m_Slot;

		// isChildLink: ノードの親へのスロット（ノードは枝の子）
		protected BranchLinkElement(TreeNodeBaseEditor viewParent, bool isChildLink)
		{
			this.viewParent = viewParent;
			this.isChildLink = isChildLink;
			this.AddManipulator(new BranchDragManipulator());
			RegisterCallback<AttachToPanelEvent>(OnAttachToPanel);
			RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
			// The callback is on the node element, not on this element, so any layout change of
			// the node re-syncs the slot rect and the branch end.
			viewParent.GetNodeElement().RegisterCallback<GeometryChangedEvent>(OnNodeGeometryChanged);
			// This runs inside the base constructor, so the subclass constructor body has not run
			// yet when OnNodeAssigned is called.
			OnNodeAssigned(viewParent.node);
		}

		public TreeNodeBaseEditor viewParent { get; }

		public bool isChildLink { get; }

		/// <summary>
		/// The cast throws InvalidCastException if the graph editor's graph is not a
		/// BehaviourTreeInternal.
		/// </summary>
		private BehaviourTreeInternal behaviourTree => (BehaviourTreeInternal)viewParent.graphEditor.nodeGraph;

		protected BehaviourTreeGraphEditor GetTreeGraphEditor()
		{
			// Returns null when the owning graph editor is not a BehaviourTreeGraphEditor; the
			// callers in this class use the result without a check.
			return viewParent.graphEditor as BehaviourTreeGraphEditor;
		}

		protected static Vector2 GetSlotLocalPosition(Rect rect)
		{
			// The slot point is the rect's centre: a rect at (10,20) sized 100x16 gives (60,28).
			return rect.center;
		}

		protected abstract void OnNodeAssigned(Node node);

		protected void UpdateConnectSlot(NodeLinkSlot slot)
		{
			m_Slot = slot;
		}

		// ノードが動いたらスロットの位置と枝の端を合わせる
		private void OnNodeGeometryChanged(GeometryChangedEvent e)
		{
			// Maps this element's layout from its parent's space into the graph view's content
			// space, the space the branch curves are drawn in.
			m_Slot.position = parent.ChangeCoordinatesTo(GetTreeGraphEditor().graphView.contentContainer, layout);
			UpdateBranchEndPoint();
		}

		protected virtual void OnAttachToPanel(AttachToPanelEvent evt)
		{
			// The element subscribes only while attached, so a detached element is not refreshed.
			// OnRefresh then runs once at once to pick up branch changes made while it was
			// detached.
			behaviourTree.onChangedBranches += OnRefresh;
			OnRefresh();
		}

		protected virtual void OnDetachFromPanel(DetachFromPanelEvent evt)
		{
			behaviourTree.onChangedBranches -= OnRefresh;
		}

		// 枝がつながった、または外れた
		protected virtual void OnRefresh()
		{
			UpdateBranchEndPoint();
			UpdateActiveState();
		}

		// 枝が実行中なら active
		protected void UpdateActiveState()
		{
			// Adds the active class when the branch is running and removes it otherwise; with the
			// base IsBranchInactive the class is always removed.
			EnableInClassList(EditorMessages.GetActiveClassName(), !IsBranchInactive());
		}

		protected virtual bool IsBranchInactive()
		{
			return true;
		}

		protected abstract bool HasBranch();

		// nodeID: 枝の反対側のノード
		protected abstract bool IsParentNode(int nodeID);

		protected abstract bool IsBranch(int branchID);

		// 枝をひとつしか持てないスロットが新しい枝の前に今の枝を外す（Undo なし）
		protected virtual void DisconnectBranch()
		{
		}

		// メニューの Disconnect
		protected abstract void RemoveBranch();

		protected abstract void UpdateBranchEndPoint();

		protected virtual GUIContent GetContextMenuDisconnectLabel()
		{
			return EditorContents.disconnect;
		}

		private bool IsConnected()
		{
			return HasBranch();
		}

		private bool CheckHilightConnect(int nodeID)
		{
			return IsParentNode(nodeID);
		}

		// 枝をつなぐ（ひとつの Undo グループ）。両端のスロットは今の枝を外してから受け取る
		private void ConnectBranch(TreeNodeBase parentNode, TreeNodeBase childNode, Bezier2D bezier)
		{
			// Editor of the node at the other end of the new branch: the parent when this slot is
			// a child link, the child otherwise.
			var otherNodeEditor = (TreeNodeBaseEditor)GetTreeGraphEditor().GetNodeEditor(isChildLink ? parentNode : childNode);

			// A new group is opened here and collapsed at the end, so the record, both disconnects
			// and the connect undo as a single step.
			Undo.IncrementCurrentGroup();
			int undoGroup = Undo.GetCurrentGroup();

			// Recorded before any change, so undo restores the tree's branch state as it was
			// before the drag.
			Undo.RecordObject(behaviourTree, EditorMessages.GetConnectBranchUndoName());
			// Clears this slot and then the opposite slot on the other node, so both single-branch
			// slots drop their old branch before the new branch is added.
			DisconnectBranch();
			(isChildLink ? otherNodeEditor.childLinkElement : otherNodeEditor.parentLinkElement).DisconnectBranch();
			// Copies the dragged curve, so the new branch does not share the caller's Bezier2D
			// object.
			behaviourTree.ConnectBranch(parentNode, childNode, new Bezier2D(bezier));
			// The new branch changes the tree's order, so node priorities are recalculated.
			behaviourTree.CalculatePriority();

			Undo.CollapseUndoOperations(undoGroup);
		}
	}
}
