/*
 * Lets a left-drag on the minimap pan the main graph view. Mouse-down stores the press point. Each
 * move adds the drag offset to the target's layout position, converts that minimap point to graph
 * coordinates, truncates it to whole units and frames the graph view on it.
 */
using BranchDrag;
using UnityEngine;
using UnityEngine.UIElements;

namespace ArborEditor.UIElements
{
    public sealed partial class MinimapView : VisualElement
    {
        private sealed class MinimapPanManipulator : ManipulatorBase
        {
            readonly MinimapView minimapView;
            Vector2 m_StartPosition;

            public MinimapPanManipulator(MinimapView _minimapView)
            {
                minimapView = _minimapView;
                activators.Add(new ManipulatorActivationFilter { button = MouseButton.LeftMouse });
            }

            protected override void OnMouseDown(MouseDownEvent evt)
            {
                m_StartPosition = evt.localMousePosition;
                evt.StopPropagation();
            }

            protected override void OnMouseMove(MouseMoveEvent evt)
            {
                // 指定された座標をビューの中心に移動させる
                var coords = (evt.localMousePosition - m_StartPosition) + target.layout.position;

                var graphView = minimapView.m_GraphEditor.graphView;
                coords = minimapView.MinimapToGraph(coords);
                // The int casts truncate toward zero, so 12.7 becomes 12 and -3.4 becomes -3.
                coords.x = (int)coords.x;
                coords.y = (int)coords.y;
                graphView.FrameCoords(coords, true, true);
            }
        }
    }
}
