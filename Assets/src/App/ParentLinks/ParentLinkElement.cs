/*
 * A branch link element attaches a tree node view to the node's parent branch, which it reads
 * through IParentLinkSlotHolder. Assigning a node caches the holder, updates the slot and
 * subscribes to the branch's onActiveChanged. The subscription follows panel attach, detach and
 * refresh, so a detached element holds no handler. The overrides answer the base class's queries
 * by re-reading the parent branch each time, and they perform disconnects, undoable removals and
 * the moving of the drawn curve's end onto this slot.
 */
using App.BranchLinks;
using ArborEditor.BehaviourTree;
using Arbor;
using Arbor.BehaviourTree;
using UnityEngine;
using UnityEngine.UIElements;
using UnityEditor;

namespace App.ParentLinks
{
	sealed class ParentLinkElement : BranchLinkElement
	{
		public ParentLinkElement(TreeNodeBaseEditor viewParent) : base(viewParent, true)
		{
        }

		protected override void OnNodeAssigned(Node node)
		{
			IParentLinkSlotHolder parentLinkSlotHolder = node as IParentLinkSlotHolder;
			// The same holder returns early, so the slot and subscription are not redone; a node
			// without the interface gives null, which clears both.
			if (treeLink == parentLinkSlotHolder)
			{
				return;
			}

			treeLink = parentLinkSlotHolder;

			UpdateConnectSlot(treeLink?.GetParentLinkSlot());
			ConnectParentBranch(treeLink?.GetParentBranch());
		}

        void ConnectParentBranch(NodeBranch nodeBranch)
        {
            // This guard keeps one subscription per branch: switching removes the old handler
            // before adding the new one, so repeated refreshes never stack handlers.
            if (connectRef == nodeBranch)
            {
                return;
            }

            if (connectRef != null)
            {
                connectRef.onActiveChanged -= OnBranchActiveChanged;
            }

            connectRef = nodeBranch;

            if (connectRef != null)
            {
                connectRef.onActiveChanged += OnBranchActiveChanged;
            }
        }

        void OnBranchActiveChanged(bool active)
        {
            // Only activation triggers an update; deactivation is ignored here.
            if (active)
            {
                UpdateActiveState();
            }
		}

		protected override void OnAttachToPanel(AttachToPanelEvent evt)
		{
			base.OnAttachToPanel(evt);

			ConnectParentBranch(treeLink?.GetParentBranch());
		}

		protected override void OnDetachFromPanel(DetachFromPanelEvent evt)
		{
			base.OnDetachFromPanel(evt);

			// Detaching drops the subscription, and attaching restores it from the holder's
			// current branch.
			ConnectParentBranch(null);
		}

		protected override void OnRefresh()
		{
			base.OnRefresh();

			ConnectParentBranch(treeLink?.GetParentBranch());
		}

        /// <summary>
        /// The branch is read live from treeLink rather than from connectRef, so the queries below
        /// see the current branch even before a refresh; treeLink is dereferenced without a null
        /// check.
        /// </summary>
        NodeBranch GetConnectRef()
        {
            return treeLink.GetParentBranch();
        }

        /// <summary>
        /// A missing branch counts as inactive, so a drag can start from a link that has no parent
        /// yet.
        /// </summary>
        protected override bool IsBranchInactive()
        {
            NodeBranch nodeBranch = GetConnectRef();
            return nodeBranch == null || !nodeBranch.isActive;
        }

        protected override bool HasBranch()
        {
            NodeBranch nodeBranch = GetConnectRef();
            return nodeBranch != null;
        }

        protected override bool IsParentNode(int nodeID)
        {
            NodeBranch nodeBranch = GetConnectRef();
            return nodeBranch != null && nodeBranch.parentNodeID == nodeID;
        }

        protected override void DisconnectBranch()
        {
            BehaviourTreeInternal behaviourTree = (GetTreeGraphEditor().nodeGraph as BehaviourTreeInternal);
			NodeBranch nodeBranch = GetConnectRef();
			if (nodeBranch != null)
			{
                behaviourTree.DisconnectBranch(nodeBranch);
            }
        }

        protected override bool IsBranch(int branchID)
        {
            NodeBranch nodeBranch = GetConnectRef();
            return nodeBranch != null && nodeBranch.branchID == branchID;
        }

		protected override void UpdateBranchEndPoint()
		{
			BehaviourTreeGraphEditor treeGraphEditor = GetTreeGraphEditor();
			NodeBranch nodeBranch = GetConnectRef();

			// The curve is updated only when the editor has a record for this branch.
			if (nodeBranch != null && treeGraphEditor.TryGetBranchEditor(nodeBranch.branchID, out BranchLinkRecord connectLink))
			{
                Vector2 localSlotPosition = GetSlotLocalPosition(layout);
                Vector2 slotPosition = treeGraphEditor.graphView.ElementToGraph(parent, localSlotPosition);
                // The control point sits at slot minus bezierVector, matching how the drag sets
                // the end control; the view repaints only if SetEndPoint reports a change.
                Vector2 slotControl = slotPosition - bezierVector;

                if (connectLink.GetBranchCurve().SetEndPoint(slotPosition, slotControl))
                {
                    treeGraphEditor.Repaint();
                }
            }
        }

		protected override void RemoveBranch()
		{
			BehaviourTreeGraphEditor editor = GetTreeGraphEditor();
			BehaviourTreeInternal behaviourTree = editor.nodeGraph as BehaviourTreeInternal;
			NodeBranch nodeBranch = GetConnectRef();

			// Disconnecting and recalculating priority form one undo group.
			Undo.IncrementCurrentGroup();
			int undoGroup = Undo.GetCurrentGroup();

			behaviourTree.DisconnectBranch(nodeBranch);
			behaviourTree.CalculatePriority();

			Undo.CollapseUndoOperations(undoGroup);
		}

		IParentLinkSlotHolder treeLink;

		/// <summary>
		/// This is the branch whose onActiveChanged currently holds this element's handler, or
		/// null.
		/// </summary>
		NodeBranch connectRef;
	}
}
