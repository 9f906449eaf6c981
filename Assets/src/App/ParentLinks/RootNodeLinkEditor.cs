/*
 * Draws and edits the outgoing link slot of a behaviour-tree root node, which has at most one
 * child branch. Assigning a node caches it as a RootNode, binds the connect slot to the node's
 * child link slot and subscribes to the child branch's onActiveChanged event, so the element
 * updates its active state when that branch becomes active. The subscription follows the panel: it
 * is re-established on attach and refresh and dropped on detach. Queries, curve updates and
 * disconnection all go through the single branch returned by the root node.
 */
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;

using Arbor;
using Arbor.BehaviourTree;
using ArborEditor;
using ArborEditor.BehaviourTree;
using ArborEditor.BehaviourTree.UIElements;
using App.BranchLinks;

namespace App.ParentLinks
{
    internal sealed partial class RootNodeLinkEditor : BranchLinkElement
    {
        public RootNodeLinkEditor(RootNodeEditor nodeEditor) : base(nodeEditor, false)
        {
        }

        protected override void OnNodeAssigned(Node node)
        {
            var rootNode = node as RootNode;

            if (m_RootNode != rootNode)
            {
                m_RootNode = rootNode;

                this.UpdateConnectSlot(m_RootNode?.GetChildLinkSlot());
                RegisterNodeBranchEvent(m_RootNode?.GetChildBranch());
            }
        }

        /// <summary>
        /// Keeps at most one subscription. The old branch is unsubscribed before the new one is
        /// subscribed, and passing the same branch again does nothing, so repeated attach or
        /// refresh calls never add the handler twice.
        /// </summary>
        private void RegisterNodeBranchEvent(NodeBranch nodeBranch)
        {
            if (m_NodeBranch != nodeBranch)
            {
                if (m_NodeBranch != null)
                {
                    m_NodeBranch.onActiveChanged -= OnActiveChanged;
                }

                m_NodeBranch = nodeBranch;

                if(m_NodeBranch != null)
                {
                    m_NodeBranch.onActiveChanged += OnActiveChanged;
                }
            }
        }

        private void OnActiveChanged(bool active)
        {
            // Only a change to active triggers an update, and deactivation is ignored here.
            if(active)
            {
                UpdateActiveState();
            }
        }

        protected override void OnAttachToPanel(AttachToPanelEvent evt)
        {
            base.OnAttachToPanel(evt);
            RegisterNodeBranchEvent(m_RootNode?.GetChildBranch());
        }

        protected override void OnDetachFromPanel(DetachFromPanelEvent evt)
        {
            base.OnDetachFromPanel(evt);

            // Passing null drops the subscription, so a detached element no longer receives branch
            // events.
            RegisterNodeBranchEvent(null);
        }

        protected override void OnRefresh()
        {
            base.OnRefresh();

            // The child branch may have been replaced since the last call, so the subscription is
            // rebound to whatever the root node holds now.
            RegisterNodeBranchEvent(m_RootNode?.GetChildBranch());
        }

        private NodeBranch GetChildBranch()
        {
            return m_RootNode.GetChildBranch();
        }

        protected override bool IsBranchInactive()
        {
            NodeBranch childBranch = GetChildBranch();

            // A missing branch counts as inactive as well.
            return childBranch == null || childBranch.isActive == false;
        }

        protected override bool HasBranch()
        {
            NodeBranch childBranch = GetChildBranch();

            return childBranch != null;
        }

        protected override bool IsParentNode(int nodeID)
        {
            NodeBranch childBranch = GetChildBranch();

            return childBranch != null && childBranch.childNodeID == nodeID;
        }

        protected override void DisconnectBranch()
        {
            // The tree is taken from the graph editor's node graph rather than from the root node.
            var behaviourTree = GetTreeGraphEditor().nodeGraph as BehaviourTreeInternal;
            NodeBranch childBranch = GetChildBranch();

            if (childBranch != null)
            {
                behaviourTree.DisconnectBranch(childBranch);
            }
        }

        protected override bool IsBranch(int branchID)
        {
            NodeBranch childBranch = m_RootNode.GetChildBranch();

            return childBranch != null && childBranch.branchID == branchID;
        }

        protected override void UpdateBranchEndPoint()
        {
            BehaviourTreeGraphEditor graphEditor = GetTreeGraphEditor();
            NodeBranch childBranch = m_RootNode.GetChildBranch();

            if (childBranch != null && graphEditor.TryGetBranchEditor(childBranch.branchID, out BranchLinkRecord branchLinkRecord))
            {
                // The curve starts at the slot position converted into graph coordinates, and its
                // control point lies bezierVector away from that point. A repaint follows only
                // when SetStartPoint reports a change.
                Vector2 position = GetSlotLocalPosition(layout);

                Vector2 worldPosition = graphEditor.graphView.ElementToGraph(parent, position);
                Vector2 worldControlPosition = worldPosition + bezierVector;

                if (branchLinkRecord.GetBranchCurve().SetStartPoint(worldPosition, worldControlPosition))
                {
                    graphEditor.Repaint();
                }
            }
        }

        protected override void RemoveBranch()
        {
            NodeGraphEditor graphEditor = GetTreeGraphEditor();
            var behaviourTree = graphEditor.nodeGraph as BehaviourTreeInternal;
            NodeBranch branch = GetChildBranch();

            // The disconnect and the priority recalculation are collapsed into one undo step.
            Undo.IncrementCurrentGroup();
            int undoGroup = Undo.GetCurrentGroup();

            behaviourTree.DisconnectBranch(branch);

            behaviourTree.CalculatePriority();

            Undo.CollapseUndoOperations(undoGroup);
        }
    }
}
