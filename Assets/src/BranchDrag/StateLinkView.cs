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
        protected override void ApplyActive(bool active)
        {
            EnableInClassList(EditorMessages.enz(), active);
            bte.visible = active;
            if (!active)
            {
                btd.bvh(true);
            }
            UpdateColor();
        }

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

        public StateLinkView(NodeEditor nodeEditor, StateBehaviour behaviour, SerializedPropertyKey propertyKey, string defaultName)
            : base(nodeEditor, behaviour)
        {
            btc = null;
            bsx = propertyKey;
            bsy = defaultName;
            AddToClassList(EditorMessages.eoa());
            AddToClassList(EditorMessages.etn());
            var content = new VisualElement();
            content.AddToClassList(EditorMessages.dxs());
            Add(content);
            bsz = new Image();
            bsz.AddToClassList(EditorMessages.eto());
            content.Add(bsz);
            bta = new Label();
            bta.AddToClassList(EditorMessages.eji());
            content.Add(bta);
            btb = new PopupButton(OnPopupButtonClicked);
            btb.RemoveFromClassList(EditorMessages.ehh());
            btb.AddToClassList(EditorMessages.etp());
            var popupIcon = new Image
            {
                image = Icons.stateLinkPopupIcon
            };
            popupIcon.AddManipulator(new TooltipManipulator(EditorMessages.dxm(), TooltipManipulator.TargetText.Tooltip));
            btb.Add(popupIcon);
            Add(btb);
            BezierElement org;
            (org = new BezierElement()).cpb(8f);
            bte = org;
            bte.visible = false;
            Add(bte);
            btd = new MarkerElement();
            btd.RegisterCallback<GeometryChangedEvent>(OnMarkerGeometryChanged);
            Add(btd);
            RegisterCallback<CustomStyleResolvedEvent>(OnCustomStyleResolved);
            btc = new StateLinkDragManipulator();
            btc.RegisterActiveChangedCallback(OnDragActiveChanged);
            this.AddManipulator(btc);
            this.AddManipulator(new ContextClickManipulator(OnContextClick));
        }

        private void OnCustomStyleResolved(CustomStyleResolvedEvent e)
        {
            UpdateColor();
        }

        private void OnMarkerGeometryChanged(GeometryChangedEvent e)
        {
            var StateMachineEditor = bug;
            var OldRect = e.newRect;
            var OldCenter = OldRect.center;
            var OldEndPosition = btd.bvh() ? new Vector2(StateMachineEditor.rect.width, 0f) : new Vector2(0f, 0f);
            OldEndPosition = StateMachineEditor.GetNodeElement().ChangeCoordinatesTo(this, OldEndPosition);
            OldEndPosition.y = OldCenter.y;
            bte.cpb(new[] { OldCenter, OldEndPosition });
        }

        private void OnDragActiveChanged(bool active)
        {
            EnableInClassList(EditorMessages.eoc(), active);
            UpdateColor();
        }

        protected override void Refresh()
        {
            UpdateLabel();
            UpdateTransitionTimingIcon();
            UpdateColor();
        }

        protected override Arbor.Bezier2D CalculateBezier(Rect rect, NodeEditor targetNodeEditor)
        {
            var StateMachineEditor = bug;
            var OldStartPosition = new Vector2(0, rect.center.y);
            var OldEndPosition = new Vector2(StateMachineEditor.rect.width, rect.center.y);
            var reversed = true;
            var curve = but(StateMachineEditor, targetNodeEditor, OldStartPosition, OldEndPosition, ref reversed);
            btd.bvh(reversed);
            return curve;
        }

        private void ShowPopup()
        {
            but(btb.worldBound, false);
        }

        private void OnContextClick(ContextClickEvent evt)
        {
            ShowPopup();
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
            var StateLink = buj;
            var Name = StateLink.name;
            if (string.IsNullOrEmpty(Name))
            {
                Name = bsy;
            }
            bta.text = Name;
        }

        private void UpdateTransitionTimingIcon()
        {
            var StateLink = buj;
            var TransitionTarget = buk;
            var TransitionTiming = GetTransitionTiming(StateLink, TransitionTarget);
            bsz.image = GetTransitionTimingIcon(TransitionTiming);
        }

        private void UpdateColor()
        {
            var lineColor = buj.lineColor;
            bte.cpb(lineColor);
            var SpeculativeColor = lineColor;
            SpeculativeColor.a = 1f;
            btd.style.unityBackgroundImageTintColor = SpeculativeColor;
            if (btc.IsActive())
            {
                style.unityBackgroundImageTintColor = StyleKeyword.Null;
            }
            else
            {
                if (!bus())
                {
                    if (customStyle.TryGetValue(btf, out var OldLineColor))
                    {
                        SpeculativeColor *= OldLineColor;
                    }
                }
                style.unityBackgroundImageTintColor = SpeculativeColor;
            }
        }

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
            return null;
        }

        static StateLinkView()
        {
            btf = new CustomStyleProperty<Color>(EditorMessages.etq());
        }

        private void OnPopupButtonClicked()
        {
            ShowPopup();
        }

        private sealed partial class StateLinkDragManipulator : ActivatableManipulator
        {
            public StateLinkDragManipulator()
            {
                btl = null;
                activators.Add(new ManipulatorActivationFilter
                {
                    button = MouseButton.LeftMouse
                });
                BezierElement OldColor;
                (OldColor = new BezierElement()).cpb(8f);
                btm = OldColor;
                btn = new MarkerElement();
                btn.AddToClassList(EditorMessages.ehd());
                btn.RegisterCallback<GeometryChangedEvent>(OnMarkerGeometryChanged);
            }

            private void OnMarkerGeometryChanged(GeometryChangedEvent e)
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
                var StateMachineEditor = target.bug;
                var NewRect = e.newRect;
                var OldCenter = NewRect.center;
                var OldEndPosition = btn.bvh() ? new Vector2(StateMachineEditor.rect.width, 0f) : new Vector2(0f, 0f);
                OldEndPosition = StateMachineEditor.GetNodeElement().ChangeCoordinatesTo(target, OldEndPosition);
                OldEndPosition.y = OldCenter.y;
                btm.cpb(new[] { OldCenter, OldEndPosition });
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

            protected override void OnChangeGraphView(IChangeGraphViewEvent evt)
            {
                var CallbackEvent = evt as EventBase;
                var StateMachineEditor = CallbackEvent.target as GraphView;
                var MousePosition = StateMachineEditor.GetMousePosition(target);
                UpdateDrag(MousePosition);
            }

            protected override void OnMouseDown(MouseDownEvent evt)
            {
                StateLinkView target = this.target as StateLinkView;
                if (target == null)
                {
                    return;
                }
                btl = null;
                var StateMachineEditor = target.buh;
                if (StateMachineEditor != null)
                {
                    var StateBehaviour = target.bui;
                    var StateMachine = StateBehaviour.stateMachine;
                    var State = StateMachine.GetStateFromID(StateBehaviour.nodeID);
                    var NodeEditor = target.bug;
                    var OldRect = NodeEditor.rect;
                    var OldLocalMousePosition = (evt.target as VisualElement).ChangeCoordinatesTo(NodeEditor.GetNodeElement(), evt.localMousePosition);
                    var OldRect2 = target.parent.ChangeCoordinatesTo(NodeEditor.GetNodeElement(), target.layout);
                    var OldStartPosition = new Vector2(0f, OldRect2.center.y);
                    var OldEndPosition = new Vector2(OldRect.width, OldRect2.center.y);
                    var OldReversed = false;
                    var OldCurve = CreateBezier(OldLocalMousePosition, OldStartPosition, OldEndPosition, ref OldReversed);
                    var OldOffset = new Vector2(OldRect.x, OldRect.y);
                    if (NodeEditor != null)
                    {
                        OldCurve.startPosition = NodeEditor.NodeToGraphPoint(OldCurve.startPosition);
                        OldCurve.startControl = NodeEditor.NodeToGraphPoint(OldCurve.startControl);
                    }
                    else
                    {
                        OldCurve.startPosition += OldOffset;
                        OldCurve.startControl += OldOffset;
                    }
                    OldCurve.endPosition += OldOffset;
                    OldCurve.endControl += OldOffset;
                    StateMachineEditor.BeginDragStateBranch(State.nodeID);
                    StateMachineEditor.DragStateBranchBezie(OldCurve);
                    target.Add(btm);
                    if (target.customStyle.TryGetValue(btp, out var OldLineColor))
                    {
                        btm.cpb(OldLineColor);
                    }
                    target.Add(btn);
                    btn.bvh(OldReversed);
                    bto = target.bus();
                    if (!bto)
                    {
                        target.btd.visible = false;
                    }
                }
                evt.StopPropagation();
            }

            private void UpdateDrag(Vector2 MousePosition)
            {
                StateLinkView target = this.target as StateLinkView;
                if (target == null)
                {
                    return;
                }
                var StateMachineEditor = target.bug;
                var NewRect = StateMachineEditor.rect;
                var StateMachineEditor2 = target.buh;
                var StateBehaviour = target.bui;
                var StateMachine = StateBehaviour.stateMachine;
                var State = StateMachine.GetStateFromID(StateBehaviour.nodeID);
                var OldMousePosition = target.ChangeCoordinatesTo(StateMachineEditor.GetNodeElement(), MousePosition);
                var OldLayout = target.parent.ChangeCoordinatesTo(StateMachineEditor.GetNodeElement(), target.layout);
                var NewNodeEditor = !OldLayout.Contains(OldMousePosition) ? StateMachineEditor2.GetTargetNodeEditorFromPosition(StateMachineEditor2.graphView.ElementToGraph(StateMachineEditor.GetNodeElement(), OldMousePosition), State) : null;
                if (NewNodeEditor != null)
                {
                    if (StateMachineEditor2 != null)
                    {
                        StateMachineEditor2.DragStateBranchHoverStateID(NewNodeEditor.nodeID);
                    }
                    btl = NewNodeEditor;
                }
                else
                {
                    if (StateMachineEditor2 != null)
                    {
                        StateMachineEditor2.DragStateBranchHoverStateID(0);
                    }
                    btl = null;
                }
                var OldStartPosition = new Vector2(0f, OldLayout.center.y);
                var OldEndPosition = new Vector2(NewRect.width, OldLayout.center.y);
                Arbor.Bezier2D OldCurve = null;
                var OldReversed = false;
                if (btl != null)
                {
                    OldCurve = but(StateMachineEditor, btl, OldStartPosition, OldEndPosition, ref OldReversed);
                }
                else
                {
                    OldCurve = CreateBezier(OldMousePosition, OldStartPosition, OldEndPosition, ref OldReversed);
                }
                var OldOffset = new Vector2(NewRect.x, NewRect.y);
                if (StateMachineEditor != null)
                {
                    OldCurve.startPosition = StateMachineEditor.NodeToGraphPoint(OldCurve.startPosition);
                    OldCurve.startControl = StateMachineEditor.NodeToGraphPoint(OldCurve.startControl);
                }
                else
                {
                    OldCurve.startPosition += OldOffset;
                    OldCurve.startControl += OldOffset;
                }
                OldCurve.endPosition += OldOffset;
                OldCurve.endControl += OldOffset;
                if (StateMachineEditor2 != null)
                {
                    StateMachineEditor2.DragStateBranchBezie(OldCurve);
                }
                btn.bvh(OldReversed);
            }

            protected override void OnMouseMove(MouseMoveEvent evt)
            {
                StateLinkView target = this.target as StateLinkView;
                if (target == null)
                {
                    return;
                }
                DragAndDrop.PrepareStartDrag();
                UpdateDrag(evt.localMousePosition);
                evt.StopPropagation();
            }

            protected override void OnMouseUp(MouseUpEvent evt)
            {
                StateLinkView target = this.target as StateLinkView;
                if (target == null)
                {
                    return;
                }
                var StateLink = target.buj;
                var StateMachineEditor3 = target.buh;
                var StateBehaviour5 = target.bui;
                if (btl == null)
                {
                    var MousePosition = evt.localMousePosition;
                    var NodeEditor2 = evt.target as VisualElement;
                    var ContextMenu = new GenericMenu();
                    var OldPosition = StateMachineEditor3.graphView.ElementToGraph(NodeEditor2, MousePosition);
                    var OldMousePosition = ArborEditor.UnityEditorBridge.UIElements.Extensions.VisualElementExtensions.LocalToScreen(NodeEditor2, MousePosition);
                    ContextMenu.AddItem(EditorContents.createState, false, CreateState);
                    ContextMenu.AddItem(EditorContents.reroute, false, CreateReroute);
                    ContextMenu.AddSeparator(EditorMessages.dpv());
                    ContextMenu.AddItem(EditorContents.nodeListSelection, false, SelectNode);

                    void CreateState()
                    {
                        OldPosition -= new Vector2(8f, 12f);
                        var State = StateMachineEditor3.CreateState(OldPosition, false, null);
                        Undo.RecordObject(StateBehaviour5, EditorMessages.evt());
                        target.but(State.nodeID, false);
                        EditorUtility.SetDirty(StateBehaviour5);
                    }

                    void CreateReroute()
                    {
                        Undo.IncrementCurrentGroup();
                        var OldGroup = Undo.GetCurrentGroup();
                        OldPosition -= new Vector2(16f, 16f);
                        var OldLineColor = StateLink.lineColor;
                        var StateLinkRerouteNode = StateMachineEditor3.CreateStateLinkRerouteNode(OldPosition, OldLineColor);
                        Undo.RecordObject(StateBehaviour5, EditorMessages.evt());
                        target.but(StateLinkRerouteNode.nodeID, false);
                        Undo.CollapseUndoOperations(OldGroup);
                        EditorUtility.SetDirty(StateBehaviour5);
                    }

                    void SelectNode()
                    {
                        void OnNodeSelected(NodeEditor nodeEditor)
                        {
                            Undo.RecordObject(StateBehaviour5, EditorMessages.evt());
                            target.but(nodeEditor.nodeID, true);
                            EditorUtility.SetDirty(StateBehaviour5);
                        }

                        var currentStateID = target.buj.stateID;
                        StateLinkSelectorWindow.bdm().bdm(StateMachineEditor3, new Rect(OldMousePosition, Vector2.zero), StateBehaviour5.nodeID, currentStateID, OnNodeSelected);
                    }

                    if (StateLink.stateID != 0)
                    {
                        ContextMenu.AddSeparator(EditorMessages.dpv());
                        ContextMenu.AddItem(EditorContents.disconnect, false, Disconnect);

                        void Disconnect()
                        {
                            Undo.RecordObject(StateBehaviour5, EditorMessages.exh());
                            target.but(0, true);
                            EditorUtility.SetDirty(StateBehaviour5);
                        }
                    }
                    ContextMenu.ShowAsContext();
                    return;
                }
                var CurrentNodeEditor = StateMachineEditor3.GetNodeEditorFromID(StateLink.stateID);
                if (btl != CurrentNodeEditor)
                {
                    Undo.RecordObject(StateBehaviour5, EditorMessages.evt());
                    target.but(btl.nodeID, true);
                    EditorUtility.SetDirty(StateBehaviour5);
                }
            }

            protected override void OnDeactivate()
            {
                base.OnDeactivate();
                StateLinkView target = this.target as StateLinkView;
                if (target == null)
                {
                    return;
                }
                var StateMachineEditor = target.buh;
                if (StateMachineEditor != null)
                {
                    StateMachineEditor.EndDragStateBranch();
                }
                btm.RemoveFromHierarchy();
                btn.RemoveFromHierarchy();
                if (!bto)
                {
                    target.btd.visible = true;
                }
                btl = null;
            }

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
                btp = new CustomStyleProperty<Color>(EditorMessages.ejj());
            }
        }
    }
}
