/*
 * Drags graph nodes from a NodeElement. It starts on a left click with no modifier, with Shift,
 * with Alt, or with Command on macOS and Control elsewhere. Mouse-down begins the drag in the
 * graph editor only inside the node's selectable rect, and passes along the modifier keys. Moves
 * and graph scrolls report graph positions to OnDragNodes. Mouse-up ends the drag with a screen
 * position, and loss of mouse capture ends it without one. Escape tells the graph editor first and
 * then aborts.
 */
using ArborEditor.UIElements;
using ArborEditor.UnityEditorBridge.UIElements.Extensions;
using BranchDrag;
using UnityEngine;
using UnityEngine.UIElements;

namespace Manipulators
{
    // ノードのドラッグの処理を行うための Manipulator
    internal sealed class NodeDragManipulator : ActivatableManipulator
    {
        public NodeDragManipulator()
        {
            ManipulatorActivationFilter activator;
            activator = new ManipulatorActivationFilter();
            activator.button = MouseButton.LeftMouse;
            activators.Add(activator);

            activator = new ManipulatorActivationFilter();
            activator.button = MouseButton.LeftMouse;
            activator.modifiers = EventModifiers.Shift;
            activators.Add(activator);

            activator = new ManipulatorActivationFilter();
            activator.button = MouseButton.LeftMouse;
            activator.modifiers = EventModifiers.Alt;
            activators.Add(activator);


            // One more activator is added for the platform's action modifier: Command in the macOS
            // editor and player, Control everywhere else.
            if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer)
            {
                activator = new ManipulatorActivationFilter();
                activator.button = MouseButton.LeftMouse;
                activator.modifiers = EventModifiers.Command;
                activators.Add(activator);
            }
            else
            {
                activator = new ManipulatorActivationFilter();
                activator.button = MouseButton.LeftMouse;
                activator.modifiers = EventModifiers.Control;
                activators.Add(activator);
            }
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
        /// Only scroll changes count: the graph moves under a still cursor, so the drag is
        /// refreshed with the view's current mouse position.
        /// </summary>
        protected override void OnChangeGraphView(IChangeGraphViewEvent e)
        {
            if (!(e is ChangeGraphScrollEvent)) return;

            var evtBase = e as EventBase;
            var graphView = evtBase.target as GraphView;
            var nodeElement = target as NodeElement;
            var nodeEditor = nodeElement.nodeEditor;
            var graphEditor = nodeEditor.graphEditor;
            graphEditor.OnDragNodes(graphView.mousePosition);
        }

        protected override void OnMouseDown(MouseDownEvent e)
        {
            var nodeElement = target as NodeElement;
            if (nodeElement == null) return;

            var nodeEditor = nodeElement.nodeEditor;
            var graphEditor = nodeEditor.graphEditor;
            var graphView = graphEditor.graphView;

            var selectableRect = nodeEditor.GetSelectableRect();
            // The selectable rect is in graph coordinates, so it is converted into this element's
            // space before it is tested against the local mouse position. A press outside it
            // returns without stopping the event.
            selectableRect = graphView.GraphToElement(target, selectableRect);
            if (!selectableRect.Contains(e.localMousePosition)) return;

            var node = nodeEditor.node;
            var graphPosition = graphView.ElementToGraph(target, e.localMousePosition);
            // Unity's actionKey is Command on macOS and Control elsewhere, the same as the
            // platform activator above.
            graphEditor.OnBeginDragNodes(node, graphPosition, e.actionKey, e.shiftKey, e.altKey);

            e.StopPropagation();
        }

        protected override void OnMouseMove(MouseMoveEvent e)
        {
            var nodeElement = target as NodeElement;
            var nodeEditor = nodeElement.nodeEditor;
            var graphEditor = nodeEditor.graphEditor;
            var graphView = graphEditor.graphView;

            var graphPosition = graphView.ElementToGraph(target, e.localMousePosition);
            graphEditor.OnDragNodes(graphPosition);

            e.StopPropagation();
        }

        protected override void OnMouseUp(MouseUpEvent e)
        {
            var nodeElement = target as NodeElement;
            var nodeEditor = nodeElement.nodeEditor;
            var graphEditor = nodeEditor.graphEditor;

            // The drag ends with a screen-space point, unlike the graph-space points sent while
            // moving.
            var screenPosition = target.LocalToScreen(e.localMousePosition);
            graphEditor.OnEndDragNodes(screenPosition);
        }

        protected override void OnMouseCaptureOut(MouseCaptureOutEvent e)
        {
            base.OnMouseCaptureOut(e);

            var nodeElement = target as NodeElement;
            var nodeEditor = nodeElement.nodeEditor;
            var graphEditor = nodeEditor.graphEditor;
            // When capture is lost, the drag ends without a drop position.
            graphEditor.OnEndDragNodes();
        }

        private void OnKeyDown(KeyDownEvent e)
        {
            if (!IsActive()) return;
            if (e.keyCode != KeyCode.Escape) return;

            var nodeElement = target as NodeElement;
            var nodeEditor = nodeElement.nodeEditor;
            var graphEditor = nodeEditor.graphEditor;
            // The graph editor is told about the cancel before Abort deactivates the manipulator.
            graphEditor.OnEscapeDragNodes();

            Abort();

            e.StopPropagation();
        }
    }
}
