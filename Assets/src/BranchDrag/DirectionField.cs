/*
 * Sets a DirectionField's Vector2 value by dragging: while the left button is held, the value
 * becomes the unit vector from the field's content centre to the cursor. Mouse-down saves the
 * previous value and turns the drag border cyan. Deactivation restores the default border colour.
 * Escape during a drag puts the saved value back and aborts.
 */
using UnityEngine;
using UnityEngine.UIElements;


namespace BranchDrag
{
    internal sealed partial class DirectionField : VisualElement, INotifyValueChanged<Vector2>
    {
        private sealed class DirectionDragManipulator : ManipulatorBase
        {
            readonly DirectionField m_DirectionField;
            Vector2 prevValue;

            public DirectionDragManipulator(DirectionField directionField)
            {
                m_DirectionField = directionField;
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

            protected override void OnMouseDown(MouseDownEvent e)
            {
                prevValue = m_DirectionField.value;

                m_DirectionField.dragBorderColor.Set(Color.cyan);

                e.StopPropagation();
            }

            protected override void OnMouseMove(MouseMoveEvent e)
            {
                // The event target may be a child element, so the point is converted into the
                // field's own coordinates before it is compared with contentRect.
                var point = (e.target as VisualElement).ChangeCoordinatesTo(m_DirectionField, e.localMousePosition);

                // Example: with the centre at (50,50) and the cursor at (80,90), the difference
                // (30,40) normalizes to (0.6,0.8). A cursor exactly on the centre gives the zero
                // vector.
                m_DirectionField.value = (point - m_DirectionField.contentRect.center).normalized;

                e.StopPropagation();
            }

            protected override void OnDeactivate()
            {
                base.OnDeactivate();

                m_DirectionField.dragBorderColor.Set(m_DirectionField.GetDefaultBorderColor());
            }

            private void OnKeyDown(KeyDownEvent e)
            {
                if (!IsActive()) return;

                if (e.keyCode != KeyCode.Escape) return;

                m_DirectionField.value = prevValue;

                Abort();

                e.StopPropagation();
            }
        }
    }
}
