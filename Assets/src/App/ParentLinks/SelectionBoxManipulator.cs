/*
 * Implements rubber-band selection in a GraphView. A left press, optionally with Shift, or with
 * Command on macOS and Control elsewhere, saves the current selection, records the start point in
 * graph coordinates and shows a box element in the content viewport. Each later mouse move, graph
 * scroll or modifier key change calls DragArea. DragArea rebuilds the rectangle from the fixed
 * start point to the current point, passes it with the current modifier keys to DragRectSelection
 * and redraws the box. Mouse-up commits the selection, Escape or lost capture restores the saved
 * one, and deactivation removes the box.
 */
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;

using ArborEditor;
using ArborEditor.UIElements;
using ArborEditor.UnityEditorBridge.UIElements.Extensions;
using Extensions = ArborEditor.UnityEditorBridge.UIElements.Extensions.VisualElementExtensions;

namespace App.ParentLinks
{
    internal sealed partial class SelectionBoxManipulator : ActivatableManipulator
    {
        public SelectionBoxManipulator(GraphView graphView)
        {
            this.graphView = graphView;

            // The same filter value is reused, and each Add stores the button and modifiers set
            // just before it, so three activator entries are registered.
            ManipulatorActivationFilter filter = default;

            filter.button = MouseButton.LeftMouse;
            activators.Add(filter);

            filter.button = MouseButton.LeftMouse;
            filter.modifiers = EventModifiers.Shift;
            activators.Add(filter);

            // macOS uses Command as the extra modifier and every other platform uses Control.
            if(Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
            {
                filter.button = MouseButton.LeftMouse;
                filter.modifiers = EventModifiers.Command;
                activators.Add(filter);
            }
            else
            {
                filter.button = MouseButton.LeftMouse;
                filter.modifiers = EventModifiers.Control;
                activators.Add(filter);
            }

            // Picking is ignored so that the box never intercepts the mouse events that drive it.
            m_SelectArea = new VisualElement
            {
                pickingMode = PickingMode.Ignore
            };

            m_SelectArea.AddToClassList(c.EditorMessages.GetSelectionBoxClassName());
        }

        protected override void RegisterCallbacksOnTarget()
        {
            base.RegisterCallbacksOnTarget();
            target.RegisterCallback<KeyDownEvent>(OnKeyDown, TrickleDown.NoTrickleDown);
            target.RegisterCallback<KeyUpEvent>(OnKeyUp, TrickleDown.NoTrickleDown);
        }

        protected override void UnregisterCallbacksFromTarget()
        {
            base.UnregisterCallbacksFromTarget();
            target.UnregisterCallback<KeyDownEvent>(OnKeyDown, TrickleDown.NoTrickleDown);
            target.UnregisterCallback<KeyUpEvent>(OnKeyUp, TrickleDown.NoTrickleDown);
        }

        protected override void OnChangeGraphView(IChangeGraphViewEvent evt)
        {
            // Only graph scrolling is handled here. The start point is stored in graph
            // coordinates, so after a scroll the box is recomputed against the current mouse
            // position.
            if((evt is ChangeGraphScrollEvent) == false)
            {
                return;
            }

            var eventBase = evt as EventBase;
            var graphView = eventBase.target as GraphView;

            Vector2 mousePosition = graphView.GetMousePosition(target);

            DragArea(mousePosition, m_ActionKey, m_ShiftKey);
        }

        protected override void OnMouseDown(MouseDownEvent evt)
        {
            // A new undo group starts, so changes made by this selection drag are grouped apart
            // from earlier actions.
            Undo.IncrementCurrentGroup();

            m_ActionKey = evt.actionKey;
            m_ShiftKey = evt.shiftKey;

            // SaveSelection receives true only when neither the action key nor Shift is held.
            graphView.SaveSelection(!m_ActionKey && !m_ShiftKey);
            graphView.contentViewport.Add(m_SelectArea);
            m_BeginPosition = graphView.ElementToGraph(evt.currentTarget as VisualElement, evt.localMousePosition);
            // Start and end coincide, so the box first appears with zero size at the press point.
            m_EndPosition = m_BeginPosition;

            Rect rect = RectUtility.FromToRect(m_BeginPosition, m_EndPosition);
            rect = graphView.GraphToElement(m_SelectArea.parent, rect);

            Extensions.SetLayout(m_SelectArea, rect);
            evt.StopPropagation();
        }

        private bool DragArea(Vector2 position, bool actionKey, bool shiftKey)
        {
            // Returns false when no drag is in progress, which lets move events propagate to other
            // handlers.
            if(IsActive() == false)
            {
                return false;
            }

            // The position is in target's local coordinates. The rectangle is built in graph space
            // and is converted back into the box parent's space only for drawing.
            m_EndPosition = graphView.ElementToGraph(target, position);

            Rect rect = RectUtility.FromToRect(m_BeginPosition, m_EndPosition);

            graphView.DragRectSelection(rect, actionKey, shiftKey);

            rect = graphView.GraphToElement(m_SelectArea.parent, rect);

            Extensions.SetLayout(m_SelectArea, rect);

            return true;
        }

        protected override void OnMouseMove(MouseMoveEvent evt)
        {
            m_ActionKey = evt.actionKey;
            m_ShiftKey = evt.shiftKey;
            if(DragArea(evt.localMousePosition, m_ActionKey, m_ShiftKey))
            {
                evt.StopPropagation();
            }
        }

        protected override void OnMouseUp(MouseUpEvent evt)
        {
            // Mouse-up commits the dragged selection.
            graphView.UpdateSelection();
        }

        protected override void OnMouseCaptureOut(MouseCaptureOutEvent evt)
        {
            base.OnMouseCaptureOut(evt);
            // Losing mouse capture puts back the selection saved at mouse-down.
            graphView.RestoreSelection();
        }

        protected override void OnDeactivate()
        {
            base.OnDeactivate();
            m_SelectArea.RemoveFromHierarchy();
        }

        private void OnKeyDown(KeyDownEvent evt)
        {
            if(IsActive() == false)
            {
                return;
            }

            m_ActionKey = evt.actionKey;
            m_ShiftKey = evt.shiftKey;

            // Pressing a modifier during a drag re-evaluates the selection at the current mouse
            // position with the new keys.
            if(evt.keyCode != KeyCode.Escape)
            {
                Vector2 mousePosition = target.WorldToLocal(evt.originalMousePosition);
                DragArea(mousePosition, m_ActionKey, m_ShiftKey);
            }
            else
            {
                // Escape restores the saved selection and aborts the drag.
                graphView.RestoreSelection();
                Abort();
                evt.StopPropagation();
            }
        }

        private void OnKeyUp(KeyUpEvent evt)
        {
            if(IsActive() == false)
            {
                return;
            }

            m_ActionKey = evt.actionKey;
            m_ShiftKey = evt.shiftKey;

            // Key-up only refreshes the selection, since Escape is acted on in OnKeyDown.
            if(evt.keyCode != KeyCode.Escape)
            {
                Vector2 mousePosition = target.WorldToLocal(evt.originalMousePosition);
                DragArea(mousePosition, m_ActionKey, m_ShiftKey);
            }
        }
    }
}
