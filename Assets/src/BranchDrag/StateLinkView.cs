/*
 * Editor element for one state link on a state behaviour node. It draws a row with a
 * transition-timing icon, a name label and a settings popup button, plus a marker and a horizontal
 * marker line to the node's nearer edge. UpdateLabel, UpdateTransitionTimingIcon and UpdateColor
 * refresh these from the link and are called by the base-class hooks and by style and drag
 * callbacks. A nested drag manipulator drags from the row to another node: mouse down starts a
 * branch drag on the graph editor, and mouse moves and graph view changes recompute the curve and
 * the hovered node. Mouse up either rewires the link or opens a menu to create or pick a
 * destination, Escape aborts, and deactivation ends the drag and removes the temporary drag
 * visuals.
 */
using Arbor;
using ArborEditor;
using ArborEditor.UIElements;
using Manipulators;
using PropertyCache;
using System;
using System.Linq;
using System.Reflection;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;
using c;
using ArborEditor.UnityEditorBridge.UIElements;
using static UnityEngine.UIElements.ManipulatorActivationFilter;

namespace BranchDrag
{
    internal sealed partial class StateLinkView : LinkViewBase
    {
        /// <summary>
        /// Connection state toggles the connected style class and the marker line's visibility. A
        /// disconnected marker is put back on the reversed (right-edge) side. Colors are recomputed
        /// last because UpdateColor reads IsActive to decide whether the disconnected tint applies.
        /// </summary>
        protected override void ApplyActive(bool active)
        {
            EnableInClassList(EditorMessages.GetStateLinkViewConnectedClassName(), active);
            m_MarkerLine.visible = active;
            if (!active)
            {
                m_Marker.SetReversed(true);
            }
            UpdateColor();
        }

        /// <summary>
        /// The timing icon depends on both the link and the timing, so either change refreshes it.
        /// The label and color come only from the link, so they refresh only when the link changed.
        /// </summary>
        protected override void ApplyState(bool linkChanged, bool timingChanged)
        {
            if (linkChanged || timingChanged)
            {
                UpdateTransitionTimingIcon();
            }
            if (linkChanged)
            {
                UpdateLabel();
                UpdateColor();
            }
        }

        /// <summary>
        /// The child order is content row (timing icon, label), popup button, marker line, then
        /// marker. The style, drag and context-click hooks registered at the end all feed back into
        /// UpdateColor or the timing popup.
        /// </summary>
        public StateLinkView(NodeEditor nodeEditor, StateBehaviour behaviour, SerializedPropertyKey propertyKey, string defaultName)
            : base(nodeEditor, behaviour)
        {
            m_PropertyKey = propertyKey;
            m_DefaultName = defaultName;
            AddToClassList(EditorMessages.GetLinkViewClassName());
            AddToClassList(EditorMessages.GetStateLinkViewClassName());
            var content = new VisualElement();
            content.AddToClassList(EditorMessages.GetStateLinkViewContentClassName());
            Add(content);
            m_TransitionTimingIcon = new Image();
            m_TransitionTimingIcon.AddToClassList(EditorMessages.GetStateLinkViewTransitionTimingClassName());
            content.Add(m_TransitionTimingIcon);
            m_Label = new Label();
            m_Label.AddToClassList(EditorMessages.GetStateLinkViewLabelClassName());
            content.Add(m_Label);
            m_PopupButton = new PopupButton(OnPopupButtonClicked);
            // The generic popup button class is swapped for a link-specific one, so the shared
            // popup-button styling does not apply here.
            m_PopupButton.RemoveFromClassList(EditorMessages.GetPopupButtonClassName());
            m_PopupButton.AddToClassList(EditorMessages.GetStateLinkViewPopupButtonClassName());
            var popupIcon = new Image
            {
                image = Icons.stateLinkPopupIcon
            };
            popupIcon.AddManipulator(new TooltipManipulator(EditorMessages.GetSettingsTooltip(), TooltipManipulator.TargetText.Tooltip));
            m_PopupButton.Add(popupIcon);
            Add(m_PopupButton);
            m_MarkerLine = new BezierElement();
            m_MarkerLine.SetLineWidth(8f);
            // The marker line stays hidden until ApplyActive(true) reports a connected link.
            m_MarkerLine.visible = false;
            Add(m_MarkerLine);
            m_Marker = new MarkerElement();
            // Each layout change of the marker redraws the marker line, keeping it anchored to the
            // marker's current position.
            m_Marker.RegisterCallback<GeometryChangedEvent>(OnMarkerGeometryChanged);
            Add(m_Marker);
            // Custom style properties such as the disconnected color are only readable after style
            // resolution, so the color is recomputed then.
            RegisterCallback<CustomStyleResolvedEvent>(OnCustomStyleResolved);
            m_DragManipulator = new StateLinkDragManipulator();
            m_DragManipulator.RegisterActiveChangedCallback(OnDragActiveChanged);
            this.AddManipulator(m_DragManipulator);
            this.AddManipulator(new ContextClickManipulator(OnContextClick));
        }

        private void OnCustomStyleResolved(CustomStyleResolvedEvent e)
        {
            UpdateColor();
        }

        /// <summary>
        /// Draws a horizontal line from the marker's center to one edge of the node. The edge is
        /// the right edge (node width) when the marker is reversed and the left edge otherwise. The
        /// edge point is converted from node-element space into this view's space, then given the
        /// marker center's y. Example: node width 200, reversed, marker center (180,40) in view
        /// space; (200,0) is converted, say to (195,-10), and becomes (195,40).
        /// </summary>
        private void OnMarkerGeometryChanged(GeometryChangedEvent e)
        {
            var rect = e.newRect;
            var center = rect.center;
            var endPosition = m_Marker.IsReversed() ? new Vector2(nodeEditor.rect.width, 0f) : new Vector2(0f, 0f);
            endPosition = nodeEditor.GetNodeElement().ChangeCoordinatesTo(this, endPosition);
            endPosition.y = center.y;
            m_MarkerLine.SetPoints(new[] { center, endPosition });
        }

        private void OnDragActiveChanged(bool active)
        {
            EnableInClassList(EditorMessages.GetStateLinkViewDraggingClassName(), active);
            UpdateColor();
        }

        protected override void Refresh()
        {
            UpdateLabel();
            UpdateTransitionTimingIcon();
            UpdateColor();
        }

        /// <summary>
        /// Start and end are the node's left and right edges at this row's vertical center, in node
        /// coordinates. reversed is passed in as true, and whatever value CreateTargetBezier leaves
        /// in it is copied to the marker, so the marker sits on the side the curve leaves from.
        /// </summary>
        protected override Arbor.Bezier2D CalculateBezier(Rect rect, NodeEditor targetNodeEditor)
        {
            var startPosition = new Vector2(0, rect.center.y);
            var endPosition = new Vector2(nodeEditor.rect.width, rect.center.y);
            var reversed = true;
            var curve = CreateTargetBezier(nodeEditor, targetNodeEditor, startPosition, endPosition, ref reversed);
            m_Marker.SetReversed(reversed);
            return curve;
        }

        private void ShowPopup()
        {
            // The menu is anchored to the popup button's world bounds, including when it is opened
            // by a context click elsewhere on the row.
            ShowTransitionTimingMenu(m_PopupButton.worldBound, false);
        }

        private void OnContextClick(ContextClickEvent evt)
        {
            ShowPopup();
            // Stopping propagation keeps ancestor elements from also handling this context click.
            evt.StopPropagation();
        }

        protected override void RefreshAll()
        {
            UpdateLabel();
            UpdateTransitionTimingIcon();
            UpdateColor();
        }

        private void UpdateLabel()
        {
            // A null or empty link name falls back to the default name given at construction.
            var name = stateLink.name;
            if (string.IsNullOrEmpty(name))
            {
                name = m_DefaultName;
            }
            m_Label.text = name;
        }

        private void UpdateTransitionTimingIcon()
        {
            // The timing shown may come from field attributes rather than the link; see
            // GetTransitionTiming.
            var transitionTiming = GetTransitionTiming(stateLink, fieldInfo);
            m_TransitionTimingIcon.image = GetTransitionTimingIcon(transitionTiming);
        }

        private void UpdateColor()
        {
            // The marker line uses the link color as is, alpha included. The marker and the row
            // tint use an opaque copy of it.
            var lineColor = stateLink.lineColor;
            m_MarkerLine.SetColor(lineColor);
            var color = lineColor;
            color.a = 1f;
            m_Marker.style.unityBackgroundImageTintColor = color;
            // While dragging, the inline tint is cleared to StyleKeyword.Null so the stylesheet's
            // value for the dragging class takes over.
            if (m_DragManipulator.IsActive())
            {
                style.unityBackgroundImageTintColor = StyleKeyword.Null;
            }
            else
            {
                if (!IsActive())
                {
                    // For a disconnected link, the opaque color is multiplied component-wise by
                    // the stylesheet's disconnected color if one is defined. Example: (1,0.5,0,1)
                    // times (0.5,0.5,0.5,1) gives (0.5,0.25,0,1). If the property is undefined,
                    // the plain opaque color is used.
                    if (customStyle.TryGetValue(s_DisconnectedColorProperty, out var disconnectedColor))
                    {
                        color *= disconnectedColor;
                    }
                }
                style.unityBackgroundImageTintColor = color;
            }
        }

        /// <summary>
        /// Precedence is FixedTransitionTiming on the field first, then FixedImmediateTransition
        /// (immediate maps to Immediate, otherwise LateUpdateOverwrite), and only then the link's
        /// own setting. The initial LateUpdateDontOverwrite is replaced on every path.
        /// </summary>
        internal static TransitionTiming GetTransitionTiming(StateLink stateLink, System.Reflection.FieldInfo fieldInfo)
        {
            var fixedTiming = Arbor.AttributeHelper.GetAttribute<FixedTransitionTiming>(fieldInfo);
            var fixedImmediate = Arbor.AttributeHelper.GetAttribute<FixedImmediateTransition>(fieldInfo);
            var timing = TransitionTiming.LateUpdateDontOverwrite;
            if (fixedTiming != null)
            {
                timing = fixedTiming.transitionTiming;
            }
            else if (fixedImmediate != null)
            {
                timing = (fixedImmediate.immediate ? TransitionTiming.Immediate : TransitionTiming.LateUpdateOverwrite);
            }
            else
            {
                timing = stateLink.transitionTiming;
            }
            return timing;
        }

        private static UnityEngine.Texture GetTransitionTimingIcon(TransitionTiming timing)
        {
            switch (timing)
            {
                case TransitionTiming.LateUpdateOverwrite:
                    return Icons.transitionTimingLateUpdateOverwrite;
                case TransitionTiming.Immediate:
                    return Icons.transitionTimingImmediate;
                case TransitionTiming.LateUpdateDontOverwrite:
                    return Icons.transitionTimingLateUpdateDontOverwrite;
                case TransitionTiming.NextUpdateOverwrite:
                    return Icons.transitionTimingNextUpdateOverwrite;
                case TransitionTiming.NextUpdateDontOverwrite:
                    return Icons.transitionTimingNextUpdateDontOverwrite;
            }
            // Any timing value not listed above yields null, which leaves the icon without a
            // texture.
            return null;
        }

        static StateLinkView()
        {
            // The custom style property is created once per type and read by every instance in
            // UpdateColor.
            s_DisconnectedColorProperty = new CustomStyleProperty<Color>(EditorMessages.GetStateLinkDisconnectedColorPropertyName());
        }

        private void OnPopupButtonClicked()
        {
            ShowPopup();
        }

        private sealed partial class StateLinkDragManipulator : ActivatableManipulator
        {
            /// <summary>
            /// Only the left mouse button activates the drag. The drag line and drag marker are
            /// built once per manipulator and attached to the target only during a drag: they are
            /// added in OnMouseDown and removed in OnDeactivate.
            /// </summary>
            public StateLinkDragManipulator()
            {
                activators.Add(new ManipulatorActivationFilter
                {
                    button = MouseButton.LeftMouse
                });
                m_DragMarkerLine = new BezierElement();
                m_DragMarkerLine.SetLineWidth(8f);
                m_DragMarker = new MarkerElement();
                m_DragMarker.AddToClassList(EditorMessages.GetStateLinkViewDragMarkerClassName());
                m_DragMarker.RegisterCallback<GeometryChangedEvent>(OnMarkerGeometryChanged);
            }

            private void OnMarkerGeometryChanged(GeometryChangedEvent e)
            {
                // This uses the same anchoring as the view's own marker, but for the drag marker.
                // It does nothing unless the target is a StateLinkView and a drag is active.
                StateLinkView target = this.target as StateLinkView;
                if (target == null)
                {
                    return;
                }
                if (!IsActive())
                {
                    return;
                }
                var nodeEditor = target.nodeEditor;
                var rect = e.newRect;
                var center = rect.center;
                var endPosition = m_DragMarker.IsReversed() ? new Vector2(nodeEditor.rect.width, 0f) : new Vector2(0f, 0f);
                endPosition = nodeEditor.GetNodeElement().ChangeCoordinatesTo(target, endPosition);
                endPosition.y = center.y;
                m_DragMarkerLine.SetPoints(new[] { center, endPosition });
            }

            protected override void RegisterCallbacksOnTarget()
            {
                base.RegisterCallbacksOnTarget();
                // Key handling is added on top of the base callbacks so Escape can abort a drag.
                // The unregister override removes it in the same way.
                target.RegisterCallback<KeyDownEvent>(OnKeyDown);
            }

            protected override void UnregisterCallbacksFromTarget()
            {
                base.UnregisterCallbacksFromTarget();
                target.UnregisterCallback<KeyDownEvent>(OnKeyDown);
            }

            /// <summary>
            /// The mouse position is read again from the graph view, relative to the target, so the
            /// curve and hover target are recomputed without any mouse movement.
            /// </summary>
            protected override void OnChangeGraphView(IChangeGraphViewEvent evt)
            {
                var eventBase = evt as EventBase;
                var graphView = eventBase.target as GraphView;
                var mousePosition = graphView.GetMousePosition(target);
                UpdateDrag(mousePosition);
            }

            /// <summary>
            /// This starts a branch drag. It builds an initial curve from the node edge nearer the
            /// press toward the press point, converts it to graph space, tells the graph editor the
            /// drag began at this state, and attaches the drag visuals. Propagation is stopped even
            /// when there is no graph editor.
            /// </summary>
            protected override void OnMouseDown(MouseDownEvent evt)
            {
                StateLinkView target = this.target as StateLinkView;
                if (target == null)
                {
                    return;
                }
                // Clearing the target here ensures that a release with no later movement is
                // treated as having no target.
                m_TargetNodeEditor = null;
                var StateMachineEditor = target.graphEditor;
                if (StateMachineEditor != null)
                {
                    var StateBehaviour = target.behaviour;
                    var StateMachine = StateBehaviour.stateMachine;
                    var State = StateMachine.GetStateFromID(StateBehaviour.nodeID);
                    var NodeEditor = target.nodeEditor;
                    var nodeRect = NodeEditor.rect;
                    // The press position and this row's rect are both converted into node-element
                    // space so the edge points and the mouse share one coordinate system.
                    var localMousePosition = (evt.target as VisualElement).ChangeCoordinatesTo(NodeEditor.GetNodeElement(), evt.localMousePosition);
                    var viewRect = target.parent.ChangeCoordinatesTo(NodeEditor.GetNodeElement(), target.layout);
                    var startPosition = new Vector2(0f, viewRect.center.y);
                    var endPosition = new Vector2(nodeRect.width, viewRect.center.y);
                    var reversed = false;
                    var curve = CreateBezier(localMousePosition, startPosition, endPosition, ref reversed);
                    // The start points go through NodeToGraphPoint. The end points, at the mouse
                    // side, are shifted by the node rect's position. Example: node at (300,100)
                    // and mouse end (50,20) give a graph end of (350,120).
                    var offset = new Vector2(nodeRect.x, nodeRect.y);
                    if (NodeEditor != null)
                    {
                        curve.startPosition = NodeEditor.NodeToGraphPoint(curve.startPosition);
                        curve.startControl = NodeEditor.NodeToGraphPoint(curve.startControl);
                    }
                    else
                    {
                        curve.startPosition += offset;
                        curve.startControl += offset;
                    }
                    curve.endPosition += offset;
                    curve.endControl += offset;
                    StateMachineEditor.BeginDragStateBranch(State.nodeID);
                    StateMachineEditor.DragStateBranchBezier(curve);
                    target.Add(m_DragMarkerLine);
                    // The drag line takes its color from the stylesheet's drag-line property when
                    // defined; otherwise it keeps its current color.
                    if (target.customStyle.TryGetValue(s_DragLineColorProperty, out var lineColor))
                    {
                        m_DragMarkerLine.SetColor(lineColor);
                    }
                    target.Add(m_DragMarker);
                    m_DragMarker.SetReversed(reversed);
                    // The connection state is recorded so that an unconnected link's own marker
                    // can be hidden while the drag marker is shown. OnDeactivate restores it from
                    // this flag.
                    m_WasActive = target.IsActive();
                    if (!m_WasActive)
                    {
                        target.m_Marker.visible = false;
                    }
                }
                evt.StopPropagation();
            }

            /// <summary>
            /// Runs on every move. The mouse, in the target's space, is converted to node space.
            /// When it lies outside this row, the graph editor is asked for a node at that graph
            /// point, with the source state passed along. A found node is remembered as the target
            /// and reported as hovered. The curve then goes either to that node or to the mouse, is
            /// converted to graph space, and is sent to the graph editor.
            /// </summary>
            private void UpdateDrag(Vector2 mousePosition)
            {
                StateLinkView target = this.target as StateLinkView;
                if (target == null)
                {
                    return;
                }
                var nodeEditor = target.nodeEditor;
                var nodeRect = nodeEditor.rect;
                var graphEditor = target.graphEditor;
                var StateBehaviour = target.behaviour;
                var StateMachine = StateBehaviour.stateMachine;
                var State = StateMachine.GetStateFromID(StateBehaviour.nodeID);
                var localMousePosition = target.ChangeCoordinatesTo(nodeEditor.GetNodeElement(), mousePosition);
                var viewRect = target.parent.ChangeCoordinatesTo(nodeEditor.GetNodeElement(), target.layout);
                // Inside the row's own rect no lookup happens, so hovering or releasing over the
                // link itself counts as having no target.
                var targetNodeEditor = !viewRect.Contains(localMousePosition) ? graphEditor.GetTargetNodeEditorFromPosition(graphEditor.graphView.ElementToGraph(nodeEditor.GetNodeElement(), localMousePosition), State) : null;
                if (targetNodeEditor != null)
                {
                    if (graphEditor != null)
                    {
                        graphEditor.DragStateBranchHoverStateID(targetNodeEditor.nodeID);
                    }
                    m_TargetNodeEditor = targetNodeEditor;
                }
                else
                {
                    if (graphEditor != null)
                    {
                        // 0 is passed as "no state", matching the ID that Disconnect writes to the
                        // link.
                        graphEditor.DragStateBranchHoverStateID(0);
                    }
                    m_TargetNodeEditor = null;
                }
                var startPosition = new Vector2(0f, viewRect.center.y);
                var endPosition = new Vector2(nodeRect.width, viewRect.center.y);
                Arbor.Bezier2D curve = null;
                var reversed = false;
                if (m_TargetNodeEditor != null)
                {
                    // With a target, CreateTargetBezier chooses the curve and its side; without
                    // one, CreateBezier anchors it at the edge nearer the mouse.
                    curve = CreateTargetBezier(nodeEditor, m_TargetNodeEditor, startPosition, endPosition, ref reversed);
                }
                else
                {
                    curve = CreateBezier(localMousePosition, startPosition, endPosition, ref reversed);
                }
                var offset = new Vector2(nodeRect.x, nodeRect.y);
                if (nodeEditor != null)
                {
                    curve.startPosition = nodeEditor.NodeToGraphPoint(curve.startPosition);
                    curve.startControl = nodeEditor.NodeToGraphPoint(curve.startControl);
                }
                else
                {
                    curve.startPosition += offset;
                    curve.startControl += offset;
                }
                curve.endPosition += offset;
                curve.endControl += offset;
                if (graphEditor != null)
                {
                    graphEditor.DragStateBranchBezier(curve);
                }
                m_DragMarker.SetReversed(reversed);
            }

            protected override void OnMouseMove(MouseMoveEvent evt)
            {
                StateLinkView target = this.target as StateLinkView;
                if (target == null)
                {
                    return;
                }
                // Pending Unity drag-and-drop data is cleared on each move.
                DragAndDrop.PrepareStartDrag();
                UpdateDrag(evt.localMousePosition);
                evt.StopPropagation();
            }

            /// <summary>
            /// With no target node, a context menu at the release point offers to create a state,
            /// create a reroute node, or pick a node from a list, plus Disconnect when the link is
            /// connected. With a target, the link is rewired only if that target differs from its
            /// current destination, so dropping on the already-linked state records no undo.
            /// </summary>
            protected override void OnMouseUp(MouseUpEvent evt)
            {
                StateLinkView target = this.target as StateLinkView;
                if (target == null)
                {
                    return;
                }
                var StateLink = target.stateLink;
                var StateMachineEditor3 = target.graphEditor;
                var StateBehaviour5 = target.behaviour;
                if (m_TargetNodeEditor == null)
                {
                    // The graph position (used to create nodes) and the screen position (used to
                    // place the selector window) are computed now and captured by the local menu
                    // actions.
                    var MousePosition = evt.localMousePosition;
                    var element = evt.target as VisualElement;
                    var ContextMenu = new GenericMenu();
                    var position = StateMachineEditor3.graphView.ElementToGraph(element, MousePosition);
                    var screenPosition = ArborEditor.UnityEditorBridge.UIElements.Extensions.VisualElementExtensions.LocalToScreen(element, MousePosition);
                    ContextMenu.AddItem(EditorContents.createState, false, CreateState);
                    ContextMenu.AddItem(EditorContents.reroute, false, CreateReroute);
                    ContextMenu.AddSeparator(EditorMessages.GetMenuSeparator());
                    ContextMenu.AddItem(EditorContents.nodeListSelection, false, SelectNode);

                    void CreateState()
                    {
                        // The captured graph point is reduced by (8,12) before the state is
                        // created there. Each action records undo on the behaviour, sets the
                        // link's state ID, then marks the behaviour dirty.
                        position -= new Vector2(8f, 12f);
                        var State = StateMachineEditor3.CreateState(position, false, null);
                        Undo.RecordObject(StateBehaviour5, EditorMessages.GetConnectStateLinkUndoName());
                        target.SetStateID(State.nodeID, false);
                        EditorUtility.SetDirty(StateBehaviour5);
                    }

                    void CreateReroute()
                    {
                        // The group index is taken before the reroute node is created, and the
                        // group is collapsed afterwards, so node creation and the link change undo
                        // as one step.
                        Undo.IncrementCurrentGroup();
                        var undoGroup = Undo.GetCurrentGroup();
                        position -= new Vector2(16f, 16f);
                        var lineColor = StateLink.lineColor;
                        var StateLinkRerouteNode = StateMachineEditor3.CreateStateLinkRerouteNode(position, lineColor);
                        Undo.RecordObject(StateBehaviour5, EditorMessages.GetConnectStateLinkUndoName());
                        target.SetStateID(StateLinkRerouteNode.nodeID, false);
                        Undo.CollapseUndoOperations(undoGroup);
                        EditorUtility.SetDirty(StateBehaviour5);
                    }

                    void SelectNode()
                    {
                        void OnNodeSelected(NodeEditor nodeEditor)
                        {
                            Undo.RecordObject(StateBehaviour5, EditorMessages.GetConnectStateLinkUndoName());
                            target.SetStateID(nodeEditor.nodeID, true);
                            EditorUtility.SetDirty(StateBehaviour5);
                        }

                        // The selector window opens at the release point as a zero-size rect. It
                        // is given the source node's ID and the current destination, and
                        // OnNodeSelected rewires the link to the chosen node.
                        var currentStateID = target.stateLink.stateID;
                        StateLinkSelectorWindow.instance.ShowWindow(StateMachineEditor3, new Rect(screenPosition, Vector2.zero), StateBehaviour5.nodeID, currentStateID, OnNodeSelected);
                    }

                    // Disconnect is offered only when the link points somewhere, that is, when its
                    // ID is non-zero; it writes 0 back.
                    if (StateLink.stateID != 0)
                    {
                        ContextMenu.AddSeparator(EditorMessages.GetMenuSeparator());
                        ContextMenu.AddItem(EditorContents.disconnect, false, Disconnect);

                        void Disconnect()
                        {
                            Undo.RecordObject(StateBehaviour5, EditorMessages.GetDisconnectStateLinkUndoName());
                            target.SetStateID(0, true);
                            EditorUtility.SetDirty(StateBehaviour5);
                        }
                    }
                    ContextMenu.ShowAsContext();
                    // Returning here skips the rewiring path below, which needs a target node.
                    return;
                }
                // The current destination is looked up as a node editor so it can be compared
                // directly with the hovered target.
                var CurrentNodeEditor = StateMachineEditor3.GetNodeEditorFromID(StateLink.stateID);
                if (m_TargetNodeEditor != CurrentNodeEditor)
                {
                    Undo.RecordObject(StateBehaviour5, EditorMessages.GetConnectStateLinkUndoName());
                    target.SetStateID(m_TargetNodeEditor.nodeID, true);
                    EditorUtility.SetDirty(StateBehaviour5);
                }
            }

            /// <summary>
            /// Cleanup at the end of a drag. It tells the graph editor the branch drag is over,
            /// detaches both drag visuals, shows the link's own marker again if OnMouseDown hid it,
            /// and forgets the target so the next drag starts clean.
            /// </summary>
            protected override void OnDeactivate()
            {
                base.OnDeactivate();
                StateLinkView target = this.target as StateLinkView;
                if (target == null)
                {
                    return;
                }
                var StateMachineEditor = target.graphEditor;
                if (StateMachineEditor != null)
                {
                    StateMachineEditor.EndDragStateBranch();
                }
                m_DragMarkerLine.RemoveFromHierarchy();
                m_DragMarker.RemoveFromHierarchy();
                if (!m_WasActive)
                {
                    target.m_Marker.visible = true;
                }
                m_TargetNodeEditor = null;
            }

            /// <summary>
            /// Escape aborts only an active drag; the event is consumed only in that case.
            /// </summary>
            private void OnKeyDown(KeyDownEvent evt)
            {
                StateLinkView target = this.target as StateLinkView;
                if (target == null)
                {
                    return;
                }
                if (!IsActive())
                {
                    return;
                }
                if (evt.keyCode == KeyCode.Escape)
                {
                    Abort();
                    evt.StopPropagation();
                }
            }

            /// <summary>
            /// Anchors the curve at whichever edge is closer to the mouse, and ties go to the start
            /// (left) edge. Reversed starts at the end edge with the control point pushed by plus
            /// the tangent offset; otherwise it starts at the start edge with the control pushed by
            /// minus the offset. Both control points equal that one control point, and the curve
            /// ends at the mouse. Example: edges (0,10) and (200,10) with the mouse at (150,40)
            /// give distances of about 153 and 58, so it is reversed and starts at (200,10).
            /// </summary>
            public static Bezier2D CreateBezier(Vector2 mousePosition, Vector2 startPosition, Vector2 endPosition, ref bool reversed)
            {
                var IsReversed = (mousePosition - startPosition).magnitude > (mousePosition - endPosition).magnitude;
                Vector2 position;
                Vector2 control;
                if (IsReversed)
                {
                    reversed = true;
                    position = endPosition;
                    control = endPosition + EditorGUITools.kBezierTangentOffset;
                }
                else
                {
                    reversed = false;
                    position = startPosition;
                    control = startPosition - EditorGUITools.kBezierTangentOffset;
                }
                return new Bezier2D(position, control, mousePosition, control);
            }

            static StateLinkDragManipulator()
            {
                // The drag-line color property is created once per type and read in OnMouseDown.
                s_DragLineColorProperty = new CustomStyleProperty<Color>(EditorMessages.GetStateLinkDragLineColorPropertyName());
            }
        }
    }
}
