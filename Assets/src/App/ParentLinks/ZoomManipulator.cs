using UnityEngine;
using UnityEngine.UIElements;

using ArborEditor;
using ArborEditor.UIElements;
using BranchDrag;

namespace App.ParentLinks
{
    internal sealed partial class ZoomManipulator : ManipulatorBase
    {
        public float ZoomSpeed
        {
            get => m_ScaleSpeed;
            set => m_ScaleSpeed = value;
        }

        /// <summary>
        /// Trickle-down lets wheel and Alt plus right-drag zoom be handled before child elements
        /// see the events.
        /// </summary>
        public ZoomManipulator(VisualElement dragTarget, System.Action<Vector2, float> dragHandler) : base(TrickleDownMode.TrickleDown)
        {
            m_DragTarget = dragTarget;
            m_DragHandler = dragHandler;
            // At this speed one pixel of drag or one wheel unit gives a zoom delta of 0.01.
            m_ScaleSpeed = 0.01f;

            ManipulatorActivationFilter filter = default;

            filter.button = MouseButton.RightMouse;
            filter.modifiers = EventModifiers.Alt;
            activators.Add(filter);
        }

        protected override void RegisterCallbacksOnTarget()
        {
            base.RegisterCallbacksOnTarget();
            target.RegisterCallback<WheelEvent>(OnWheelEvent, TrickleDown.TrickleDown);
        }

        protected override void UnregisterCallbacksFromTarget()
        {
            base.UnregisterCallbacksFromTarget();
            target.UnregisterCallback<WheelEvent>(OnWheelEvent, TrickleDown.TrickleDown);
        }

        private Vector2 ConvertCoordinatesToTarget(VisualElement source, Vector2 position)
        {
            return source.ChangeCoordinatesTo(m_DragTarget, position);
        }

        /// <summary>
        /// The action key swaps zoom and scroll, so the wheel zooms only when the resolved mode is
        /// Zoom; otherwise the event passes on.
        /// </summary>
        private void OnWheelEvent(WheelEvent evt)
        {
            if(ArborSettings.GetMouseWheelMode(evt.actionKey) != MouseWheelMode.Zoom)
            {
                return;
            }

            Vector2 position = ConvertCoordinatesToTarget(evt.currentTarget as VisualElement, evt.localMousePosition);

            // Negated so wheel up gives a positive delta; a delta.y of -3 gives 0.03 at the
            // default speed.
            m_DragHandler?.Invoke(position, -evt.delta.y * m_ScaleSpeed);
            evt.StopPropagation();
        }

        protected override void OnMouseDown(MouseDownEvent evt)
        {
            m_StartPosition = m_CurrentPosition = evt.localMousePosition;

            m_PivotPosition = ConvertCoordinatesToTarget(target, m_StartPosition);

            evt.StopPropagation();
        }

        /// <summary>
        /// The delta is measured from the previous move, not the press point. Right and down add,
        /// left and up subtract: a move of (4, -1) gives 3 × 0.01 = 0.03.
        /// </summary>
        protected override void OnMouseMove(MouseMoveEvent evt)
        {
            Vector2 delta = evt.localMousePosition - m_CurrentPosition;

            m_DragHandler?.Invoke(m_PivotPosition, (delta.x + delta.y) * m_ScaleSpeed);

            evt.StopPropagation();

            m_CurrentPosition = evt.localMousePosition;
        }
    }
}
