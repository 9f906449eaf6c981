/*
 * Pans the graph by reporting scroll offsets to a handler. Dragging with the middle mouse button,
 * or with the left button while Alt is held, reports the cursor movement reversed. When the Arbor
 * wheel setting is Scroll, the mouse wheel reports its delta scaled by m_DragSpeed. Positions are
 * converted into m_DragTarget's coordinates so that successive moves are compared in one space,
 * and m_DragPosition carries the last position from mouse-down through every move. Cursor wrapping
 * is switched on at mouse-down and off when the manipulator deactivates.
 */
using UnityEngine;
using UnityEngine.UIElements;

using ArborEditor;
using ArborEditor.UIElements;
using BranchDrag;

using EditorGUIUtility = UnityEditor.EditorGUIUtility;
using InternalEditorUtility = UnityEditorInternal.InternalEditorUtility;
using RuntimePlatform = UnityEngine.RuntimePlatform;

namespace App.ParentLinks
{
    internal sealed partial class ScrollPanManipulator : ManipulatorBase
    {
        public ScrollPanManipulator(VisualElement dragTarget, System.Action<Vector2> dragHandler) : base(TrickleDownMode.Both)
        {
            // Wheel deltas are multiplied by this value, so a wheel delta of (0, 3) is reported as
            // (0, 60).
            m_DragSpeed = 20.0f;
            m_DragTarget = dragTarget;
            m_DragHandler = dragHandler;

			// Left mouse
			ManipulatorActivationFilter filter = default;
			filter.button = MouseButton.LeftMouse;
            filter.modifiers = EventModifiers.Alt;
			activators.Add(filter);

			// Middle mouse
			filter = default;
			filter.button = MouseButton.MiddleMouse;
            activators.Add(filter);
        }

        protected override void RegisterCallbacksOnTarget()
        {
            base.RegisterCallbacksOnTarget();
            // The wheel callback uses trickle-down so that it sees the event before child elements
            // do.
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

        private static bool IsNewDeltaSupported()
        {
            // Returns true on the macOS editor or for the listed editor version ranges. Otherwise
            // the wheel handler swaps the axes itself when Shift is held.
            if(Application.platform == RuntimePlatform.OSXEditor)
            {
                return true;
            }

            var version = InternalEditorUtility.GetUnityVersion();

            if(version.Major >= 6 && version.Major < 2017)
            {
                return true;
            }

            if(version.Major > 2023 || (version.Major == 2023 && version.Minor >= 2))
            {
                return true;
            }

            return (version.Major == 2021 && version.Minor == 3 && version.Build >= 30) ||
                (version.Major == 2022 && version.Minor == 3 && version.Build >= 6) ||
                (version.Major == 2023 && version.Minor == 1 && version.Build >= 10);
        }

        private void OnWheelEvent(WheelEvent evt)
        {
            if(ArborSettings.GetMouseWheelMode(evt.actionKey) != MouseWheelMode.Scroll)
            {
                return;
            }

            Vector2 delta = evt.delta;

            if(IsNewDeltaSupported() == false)
            {
                // Where the check fails and Shift is held, x and y are exchanged, so (0, 3)
                // becomes (3, 0) and the graph scrolls horizontally.
                if(evt.shiftKey)
                {
                    (delta.y, delta.x) = (delta.x, delta.y);
                }
            }

            m_DragHandler?.Invoke(delta * m_DragSpeed);
            evt.StopPropagation();
        }

        protected override void OnMouseDown(MouseDownEvent evt)
        {
            // The base receives both phases. The middle button is taken during trickle-down, ahead
            // of children, while Alt plus the left button is handled only in the later phase.
            if(evt.propagationPhase == PropagationPhase.TrickleDown && evt.button != (int)MouseButton.MiddleMouse)
            {
                return;
            }

            m_DragPosition = ConvertCoordinatesToTarget(evt.currentTarget as VisualElement, evt.localMousePosition);

            EditorGUIUtility.SetWantsMouseJumping(1);
            evt.StopPropagation();
        }

        protected override void OnMouseMove(MouseMoveEvent evt)
        {
            Vector2 currentPosition = ConvertCoordinatesToTarget(evt.currentTarget as VisualElement, evt.localMousePosition);

            Vector2 delta = currentPosition - m_DragPosition;

            // The handler receives the negated movement, so moving from (10, 10) to (14, 7) gives
            // a delta of (4, -3) and reports (-4, 3).
            m_DragHandler?.Invoke(-delta);

            // Storing the new position makes the next move relative to this one instead of to the
            // mouse-down point.
            m_DragPosition = ConvertCoordinatesToTarget(evt.currentTarget as VisualElement, evt.localMousePosition);

            evt.StopPropagation();
        }

        protected override void OnDeactivate()
        {
            base.OnDeactivate();
            // Cursor wrapping, enabled at mouse-down, is turned off again when the drag ends.
            EditorGUIUtility.SetWantsMouseJumping(0);
        }
    }
}
