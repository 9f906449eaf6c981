/*
 * Draws and edits the outgoing link slot of a composite behaviour-tree node, which can own several
 * child branches at once. When a node is assigned, it is cached as a CompositeNode and the connect
 * slot is pointed at the node's children link slot. The other methods then walk that slot's
 * branchIDs list, resolving each ID through the tree's nodeBranchies and skipping IDs that resolve
 * to null. The query methods answer the base element's questions about whether branches exist or
 * match, UpdateBranchEndPoint moves the start of every child curve to this slot, and RemoveBranch
 * disconnects all children as one undo step.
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
    internal sealed partial class CompositeNodeLinkEditor : BranchLinkElement
    {
        public CompositeNodeLinkEditor(CompositeNodeEditor nodeEditor) : base(nodeEditor, false)
        {
        }

        protected override GUIContent GetContextMenuDisconnectLabel()
        {
            // A composite slot can hold many branches, so the context-menu disconnect entry acts
            // on all of them.
            return EditorContents.disconnectAll;
        }

        protected override void OnNodeAssigned(Node node)
        {
            // A node that is not a CompositeNode yields null, which clears the connect slot below.
            var compositeNode = node as CompositeNode;

            // The slot is rebound only when the node actually changes, so reassigning the same
            // node does no work.
            if (m_CompositeNode != compositeNode)
            {
                m_CompositeNode = compositeNode;

                this.UpdateConnectSlot(m_CompositeNode?.GetChildrenLinkSlot());
            }
        }

        protected override bool HasBranch()
        {
            var graphEditor = GetTreeGraphEditor();

            // Without a tree graph editor there is nothing to draw, so the element reports no
            // branch.
            if (graphEditor == null)
            {
                return false;
            }

            ChildrenLinkSlot childrenLinkSlot = m_CompositeNode.GetChildrenLinkSlot();
            int branchCount = childrenLinkSlot.branchIDs.Count;
            NodeBranchies nodeBranchies = m_CompositeNode.behaviourTree.nodeBranchies;

            // Returns true as soon as one listed ID still resolves to a branch, so a list holding
            // only stale IDs counts as having no branch.
            for (int i = 0; i < branchCount; i++)
            {
                NodeBranch nodeBranch = nodeBranchies.GetFromID(childrenLinkSlot.branchIDs[i]);

                if (nodeBranch != null)
                {
                    return true;
                }
            }

            return false;
        }

        protected override bool IsParentNode(int nodeID)
        {
            ChildrenLinkSlot childrenLinkSlot = m_CompositeNode.GetChildrenLinkSlot();
            int branchCount = childrenLinkSlot.branchIDs.Count;
            NodeBranchies nodeBranchies = m_CompositeNode.behaviourTree.nodeBranchies;

            for (int i = 0; i < branchCount; i++)
            {
                NodeBranch nodeBranch = nodeBranchies.GetFromID(childrenLinkSlot.branchIDs[i]);

                // Tells whether nodeID is a direct child of this node through any of its branches.
                if (nodeBranch != null && nodeBranch.childNodeID == nodeID)
                {
                    return true;
                }
            }

            return false;
        }

        protected override bool IsBranch(int branchID)
        {
            ChildrenLinkSlot childrenLinkSlot = m_CompositeNode.GetChildrenLinkSlot();
            int branchCount = childrenLinkSlot.branchIDs.Count;
            NodeBranchies nodeBranchies = m_CompositeNode.behaviourTree.nodeBranchies;

            for (int i = 0; i < branchCount; i++)
            {
                NodeBranch nodeBranch = nodeBranchies.GetFromID(childrenLinkSlot.branchIDs[i]);

                if (nodeBranch != null && nodeBranch.branchID == branchID)
                {
                    return true;
                }
            }

            return false;
        }

        protected override void UpdateBranchEndPoint()
        {
            BehaviourTreeGraphEditor graphEditor = GetTreeGraphEditor();
            ChildrenLinkSlot childrenLinkSlot = m_CompositeNode.GetChildrenLinkSlot();
            int branchCount = childrenLinkSlot.branchIDs.Count;
            NodeBranchies nodeBranchies = m_CompositeNode.behaviourTree.nodeBranchies;

            // With no branch IDs there are no curves to move, and the slot layout is not read.
            if (branchCount > 0)
            {
                // Every child curve starts at the same point, the slot position converted from the
                // parent's coordinates into graph coordinates, and each curve's control point is
                // offset from it by bezierVector.
                Vector2 position = GetSlotLocalPosition(layout);

                Vector2 worldPosition = graphEditor.graphView.ElementToGraph(parent, position);
                Vector2 worldControlPosition = worldPosition + bezierVector;

                bool changed = false;

                for (var i = 0; i < branchCount; i++)
                {
                    NodeBranch nodeBranch = nodeBranchies.GetFromID(childrenLinkSlot.branchIDs[i]);

                    if (nodeBranch != null && graphEditor.TryGetBranchEditor(nodeBranch.branchID, out BranchLinkRecord branchLinkRecord))
                    {
                        if (branchLinkRecord.GetBranchCurve().SetStartPoint(worldPosition, worldControlPosition))
                        {
                            changed = true;
                        }
                    }
                }

                // The graph repaints once after the loop, and only if at least one curve's start
                // point moved.
                if (changed)
                {
                    graphEditor.Repaint();
                }
            }
        }

        protected override void RemoveBranch()
        {
            ChildrenLinkSlot childrenLinkSlot = m_CompositeNode.GetChildrenLinkSlot();
            int branchCount = childrenLinkSlot.branchIDs.Count;

            var behaviourTree = m_CompositeNode.behaviourTree;

            NodeBranchies nodeBranchies = behaviourTree.nodeBranchies;

            // Opening a fresh undo group and collapsing it at the end turns all the disconnections
            // plus the priority update into a single undo step.
            Undo.IncrementCurrentGroup();
            int undoGroup = Undo.GetCurrentGroup();

            // Walking from the end keeps the indices still to visit valid if disconnecting a
            // branch removes its ID from branchIDs.
            for (int i = branchCount - 1; i >= 0; i--)
            {
                NodeBranch nodeBranch = nodeBranchies.GetFromID(childrenLinkSlot.branchIDs[i]);

                if (nodeBranch != null)
                {
                    behaviourTree.DisconnectBranch(nodeBranch);
                }
            }

            // Priorities are recalculated once, after every branch has been disconnected.
            behaviourTree.CalculatePriority();

            Undo.CollapseUndoOperations(undoGroup);
        }
    }
}
