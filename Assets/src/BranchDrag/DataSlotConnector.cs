/*
 * Handles a left-drag that starts on an input data slot. Mouse-down registers the drag with
 * DataSlotDragState and the graph editor, and disables the slot's current branch while the drag
 * runs. Each mouse move, and each graph-view change, updates the hover state and rebuilds a bezier
 * from the cursor, or from a hovered output slot, to this slot. On mouse-up the slot is connected
 * to the hovered slot; if no slot is hovered, a context menu offers a reroute node or a
 * disconnect. Deactivation ends the drag, re-enables the slot's branch and clears the hover state.
 */
using Arbor;
using ArborEditor;
using ArborEditor.UIElements;
using Manipulators;
using PropertyCache;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;

namespace BranchDrag
{
    internal sealed partial class DataSlotConnector : VisualElement
    {
        // DataBranch 用の Manipulator
        private sealed class DataBranchDragManipulator : ActivatableManipulator
        {
            /// <summary>
            /// Collects everything the menu callbacks need, because they run after the mouse-up
            /// handler has returned.
            /// </summary>
            internal sealed class ConnectionDropContext
            {
                public NodeGraphEditor graphEditor;
                public Vector2 localPos;
                public InputSlotBase inputSlot;
                public NodeGraph nodeGraph;
                public Node node;
                public UnityEngine.Object behaviour;
            }

            /// <summary>
            /// The menu callbacks are bound to this object, so it keeps the slot's branch from the
            /// moment of release together with a curve built from the drag bezier.
            /// </summary>
            internal sealed class ConnectionMenuActions
            {
                public DataBranch dataBranch;
                public Bezier2D renderBezier;
                public ConnectionDropContext context;

                internal void CreateReroute()
                {
                    // 既にRerouteが入っている場合は外しておく
                    if (dataBranch != null)
                    {
                        // The existing branch is removed before the undo group below starts, so
                        // anything the disconnect records lands in the earlier group.
                        context.graphEditor.DisconnectDataBranch(dataBranch);
                        dataBranch = null;
                    }

                    // Opens a fresh group so that creating the reroute node and its branch
                    // collapse into a single undo step.
                    Undo.IncrementCurrentGroup();
                    int undoGroup = Undo.GetCurrentGroup();

                    // The drop point is moved up and left before it is snapped: a drop at
                    // (200,120) becomes (184,104), and that point is then snapped to the grid.
                    context.localPos -= new Vector2(16f, 16f);
                    var dataBranchRerouteNode = context.graphEditor.CreateDataBranchRerouteNode(EditorGUITools.SnapToGrid(context.localPos), context.inputSlot.connectableType);
                    Undo.RecordObject(context.nodeGraph, c.EditorMessages.GetRerouteUndoName());

                    // Arguments follow the same order as a direct drop: this input slot's node,
                    // behaviour and slot first, then the reroute node's id, no behaviour, and the
                    // reroute's link slot.
                    var reroute = dataBranchRerouteNode.link;
                    dataBranch = context.graphEditor.CreateDataBranch(
                        context.node.nodeID, context.behaviour, context.inputSlot,
                        dataBranchRerouteNode.nodeID, null, reroute
                        );

                    // CreateDataBranch can return null, and then no curve is assigned.
                    if (dataBranch != null)
                    {
                        dataBranch.enabled = true;
                        dataBranch.lineBezier = renderBezier;
                    }

                    Undo.CollapseUndoOperations(undoGroup);

                    EditorUtility.SetDirty(context.nodeGraph);
                }

                internal void Disconnect()
                {
                    context.graphEditor.DisconnectDataBranch(dataBranch);
                }
            }

            /// <summary>
            /// The single bezier reused on every move; stored branches and menu actions get a new
            /// Bezier2D built from it.
            /// </summary>
            private readonly Bezier2D m_RenderBezier;

            public DataBranchDragManipulator()
            {
                m_RenderBezier = new Bezier2D();
                activators.Add(new ManipulatorActivationFilter { button = MouseButton.LeftMouse });
            }

            protected override void RegisterCallbacksOnTarget()
            {
                base.RegisterCallbacksOnTarget();

                target.RegisterCallback<KeyDownEvent>(OnKeyDown);
            }

            protected override void UnregisterCallbacksFromTarget()
            {
                base.UnregisterCallbacksFromTarget();

                target.UnregisterCallback<KeyDownEvent>(OnKeyDown);
            }

            /// <summary>
            /// Runs when the graph view changes while the mouse is still, and feeds the view's
            /// current mouse position back into OnMove so the curve stays under the cursor.
            /// </summary>
            protected override void OnChangeGraphView(IChangeGraphViewEvent e)
            {
                var evtBase = e as EventBase;
                var graphView = evtBase.target as GraphView;
                if (graphView == null) return;

                OnMove(graphView.mousePosition);
            }

            /// <summary>
            /// Fills m_RenderBezier from localPos, which is in graph coordinates. The end point is
            /// the slot's left edge at its vertical centre, and its control point goes back by the
            /// tangent offset. The start is the cursor, with its control point forward by the
            /// offset, unless a slot is hovered. With an offset of (50,0), an end at (300,80) gets
            /// a control point at (250,80).
            /// </summary>
            private void UpdateLocalPosition(Vector2 localPos)
            {
                var dataSlotConnector = target as DataSlotConnector;
                if (dataSlotConnector == null) return;

                var nodeEditor = dataSlotConnector.behaviourEditor.nodeEditor;
                var graphView = nodeEditor.graphEditor.graphView;

                var slotRect = dataSlotConnector.paddingRect;
                var endPosition = graphView.ElementToGraph(dataSlotConnector, new Vector2(slotRect.x, slotRect.center.y));
                // In Inside mode only the x coordinate is replaced, so the curve meets the node's
                // left border at the slot's height.
                if (ArborSettings.dataSlotShowMode == DataSlotShowMode.Inside)
                {
                    endPosition.x = nodeEditor.rect.x;
                }
                var endControl = endPosition - EditorGUITools.kBezierTangentOffset;

                var startPosition = localPos;
                var startControl = startPosition + EditorGUITools.kBezierTangentOffset;

                var hoverNodeEditor = DataSlotDragState.hoverNodeEditor;
                Node hoverNode = hoverNodeEditor != null ? hoverNodeEditor.node : null;
                DataSlot hoverSlot = DataSlotDragState.hoverSlot;
                if (hoverSlot != null)
                {
                    // A hovered reroute node starts the curve at the centre of the hovered slot,
                    // and its control point follows the reroute's direction scaled by the x part
                    // of the tangent offset.
                    var rerouteNode = hoverNode as DataBranchRerouteNode;
                    if (rerouteNode != null)
                    {
                        startPosition = hoverSlot.position.center;
                        startControl = startPosition + rerouteNode.direction * EditorGUITools.kBezierTangentOffset.x;
                    }
                    else
                    {
                        // Any other hovered node starts the curve at that node's right edge, at
                        // the hovered slot's height.
                        startPosition = new Vector2(hoverNodeEditor.rect.xMax, hoverSlot.position.center.y);
                        startControl = startPosition + EditorGUITools.kBezierTangentOffset;
                    }
                }

                m_RenderBezier.startPosition = startPosition;
                m_RenderBezier.startControl = startControl;
                m_RenderBezier.endPosition = endPosition;
                m_RenderBezier.endControl = endControl;
            }

            /// <summary>
            /// The hover state is updated before the bezier because UpdateLocalPosition reads the
            /// hovered node and slot from DataSlotDragState. The finished curve is then handed to
            /// the graph editor for drawing.
            /// </summary>
            private void OnMove(Vector2 localPos)
            {
                var dataSlotConnector = target as DataSlotConnector;
                if (dataSlotConnector == null) return;

                var nodeEditor = dataSlotConnector.behaviourEditor.nodeEditor;
                var graphEditor = nodeEditor.graphEditor;

                var dragState = dataSlotConnector.GetDragState();
                DataSlotDragState.UpdateHover(graphEditor, nodeEditor, dragState.GetBehaviour(), dragState.GetSlot(), localPos);

                UpdateLocalPosition(localPos);

                graphEditor.DragDataBranchBezier(m_RenderBezier.startPosition, m_RenderBezier.startControl, m_RenderBezier.endPosition, m_RenderBezier.endControl);
            }

            protected override void OnMouseDown(MouseDownEvent e)
            {
                var dataSlotConnector = target as DataSlotConnector;
                if (dataSlotConnector == null) return;

                var behaviourEditor = dataSlotConnector.behaviourEditor;

                var nodeEditor = behaviourEditor.nodeEditor;
                var graphEditor = nodeEditor.graphEditor;
                var graphView = graphEditor.graphView;

                var node = nodeEditor.node;

                var dragState = dataSlotConnector.GetDragState();
                var slot = dragState.GetSlot();
                var inputSlot = slot as InputSlotBase;
                // The branch is read before the drag starts, so it can be hidden while the drag
                // runs.
                var targetBranch = inputSlot.branch;

                DataSlotDragState.BeginDrag(node, slot, behaviourEditor.behaviourObj);

                // 一時的に外す
                if (targetBranch != null)
                {
                    // OnDeactivate re-enables the slot's branch.
                    targetBranch.enabled = false;
                }

                graphEditor.BeginDragDataBranch(node.nodeID);

                // Converts from the local space of the element that got the event into graph
                // coordinates, which OnMove and the bezier use.
                var localPos = graphView.ElementToGraph(e.currentTarget as VisualElement, e.localMousePosition);

                OnMove(localPos);

                e.StopPropagation();
            }

            protected override void OnMouseMove(MouseMoveEvent e)
            {
                var dataSlotConnector = target as DataSlotConnector;
                if (dataSlotConnector == null) return;

                // Resets UnityEditor drag-and-drop data on every move while this drag is running.
                DragAndDrop.PrepareStartDrag();

                var behaviourEditor = dataSlotConnector.behaviourEditor;
                var nodeEditor = behaviourEditor.nodeEditor;
                var graphEditor = nodeEditor.graphEditor;
                var graphView = graphEditor.graphView;

                var localPos = graphView.ElementToGraph(e.currentTarget as VisualElement, e.localMousePosition);

                OnMove(localPos);
            }

            protected override void OnMouseUp(MouseUpEvent e)
            {
                var context = new ConnectionDropContext();

                var dataSlotConnector = target as DataSlotConnector;
                if (dataSlotConnector == null) return;

                var nodeEditor = dataSlotConnector.behaviourEditor.nodeEditor;
                context.graphEditor = nodeEditor.graphEditor;
                var graphView = context.graphEditor.graphView;

                var dragState = dataSlotConnector.GetDragState();
                context.nodeGraph = context.graphEditor.nodeGraph;
                context.node = nodeEditor.node;
                context.behaviour = dragState.GetBehaviour();

                context.inputSlot = dragState.GetSlot() as InputSlotBase;
                // This is the branch the slot held before the release, and it is the one that is
                // replaced or offered for disconnecting.
                DataBranch branch = context.inputSlot.branch;

                context.localPos = graphView.ElementToGraph(e.currentTarget as VisualElement, e.localMousePosition);
                // Rebuilds the curve at the exact release point, so that the stored curve matches
                // where the mouse was let go.
                UpdateLocalPosition(context.localPos);

                DataSlot hoverSlot = DataSlotDragState.hoverSlot;
                if (hoverSlot != null)
                {
                    var hoverNodeEditor = DataSlotDragState.hoverNodeEditor;
                    UnityEngine.Object hoverBehaviour = DataSlotDragState.hoverBehaviour;

                    if (branch != null)
                    {
                        context.graphEditor.DisconnectDataBranch(branch);
                        branch = null;
                    }

                    // Connects the dragged input slot to the hovered node, behaviour and slot, and
                    // keeps a curve built from the final drag bezier.
                    branch = context.graphEditor.CreateDataBranch(
                        context.node.nodeID, context.behaviour, context.inputSlot,
                        hoverNodeEditor.nodeID, hoverBehaviour, hoverSlot);

                    if (branch != null)
                    {
                        branch.lineBezier = new Bezier2D(m_RenderBezier);
                    }
                }
                else
                {
                    var menuActions = new ConnectionMenuActions();
                    menuActions.context = context;

                    GenericMenu menu = new GenericMenu();
                    menuActions.dataBranch = branch;
                    menuActions.renderBezier = new Bezier2D(m_RenderBezier);

                    // Reroute can be chosen when the slot has a connectable type or has no
                    // constraint at all; in every other case the item is shown disabled.
                    if (menuActions.context.inputSlot.connectableType != null || menuActions.context.inputSlot.GetConstraint() == null)
                    {
                        menu.AddItem(EditorContents.reroute, false, menuActions.CreateReroute);
                    }
                    else
                    {
                        menu.AddDisabledItem(EditorContents.reroute);
                    }
                    // Disconnect is offered only when the slot already had a branch before the
                    // release.
                    if (menuActions.dataBranch != null)
                    {
                        menu.AddSeparator(c.EditorMessages.GetMenuSeparator());
                        menu.AddItem(EditorContents.disconnect, false, menuActions.Disconnect);
                    }
                    menu.ShowAsContext();
                }
            }

            /// <summary>
            /// Ends the drag. It then re-enables whichever branch the slot holds at this point:
            /// either the branch it had before the drag, or one just created by a drop.
            /// </summary>
            protected override void OnDeactivate()
            {
                base.OnDeactivate();

                var dataSlotConnector = target as DataSlotConnector;
                if (dataSlotConnector == null) return;

                DataSlotDragState.ClearDragging();

                var graphEditor = dataSlotConnector.behaviourEditor.nodeEditor.graphEditor;

                var slot = dataSlotConnector.GetDragState().GetSlot();
                InputSlotBase inSocket = slot as InputSlotBase;
                DataBranch branch = inSocket.branch;

                graphEditor.EndDragDataBranch();

                if (branch != null)
                {
                    branch.enabled = true;
                }

                // Hover is cleared last; the branch lookup above does not depend on it.
                DataSlotDragState.ClearHover();
            }

            private void OnKeyDown(KeyDownEvent e)
            {
                var dataSlotConnector = target as DataSlotConnector;
                if (dataSlotConnector == null) return;

                // Escキーでドラッグキャンセル
                if (!IsActive() || e.keyCode != KeyCode.Escape) return;

                Abort();

                e.StopPropagation();
            }
        }
    }
}
