/*
 * Keeps a rectangle in this minimap that matches the part of the graph the graph view currently
 * shows, and gives that rectangle to a pan manipulator. The bounding box of all nodes is scaled to
 * fit the minimap's own size. The rectangle is recomputed whenever the minimap or the graph view
 * changes geometry, the graph scrolls, or a node's geometry changes.
 */
using ArborEditor.UnityEditorBridge.UIElements.Extensions;
using UnityEngine;
using UnityEngine.UIElements;

namespace ArborEditor.UIElements
{
    // ノード全体を縮小して表示し、グラフビューの表示領域の矩形をドラッグでスクロールさせる
    public sealed partial class MinimapView
    {
        private readonly NodeGraphEditor m_GraphEditor;
        private readonly VisualElement m_ViewRect;

        public MinimapView(NodeGraphEditor graphEditor)
        {
            m_GraphEditor = graphEditor;

            m_ViewRect = new VisualElement();
            Add(m_ViewRect);
            new MinimapPanManipulator(this).target = m_ViewRect;

            RegisterCallback<GeometryChangedEvent>(UpdateViewRect);
            graphEditor.graphView.RegisterCallback<GeometryChangedEvent>(UpdateViewRect);
            graphEditor.graphView.RegisterCallback<ChangeGraphScrollEvent>(UpdateViewRect);
            graphEditor.onNodeGeometryChanged += UpdateViewRect;
        }

        // ノード全体の範囲（グラフ座標）
        private Rect GetGraphExtents()
        {
            // Starts from the first node's rect, so the list must not be empty; UpdateViewRect
            // returns early when it is.
            var extents = m_GraphEditor.nodeEditors[0].rect;
            foreach (var nodeEditor in m_GraphEditor.nodeEditors)
            {
                var rect = nodeEditor.rect;
                extents = Rect.MinMaxRect(Mathf.Min(extents.xMin, rect.xMin), Mathf.Min(extents.yMin, rect.yMin), Mathf.Max(extents.xMax, rect.xMax), Mathf.Max(extents.yMax, rect.yMax));
            }
            return extents;
        }

        private float GetScale(Rect extents)
        {
            // One scale for both axes, so the whole extents fit: a 200x100 minimap over 1000x200
            // extents gives min(0.2, 0.5) = 0.2.
            return Mathf.Min(layout.width / extents.width, layout.height / extents.height);
        }

        private Vector2 MinimapToGraph(Vector2 position)
        {
            var extents = GetGraphExtents();
            return extents.position + position / GetScale(extents);
        }

        // 表示領域の矩形をグラフビューに合わせる
        private void UpdateViewRect(EventBase e)
        {
            if (m_GraphEditor.nodeEditors.Count == 0)
            {
                return;
            }
            var graphView = m_GraphEditor.graphView;
            var extents = GetGraphExtents();
            var scale = GetScale(extents);
            // Visible area in graph units: a 400x300 viewport at zoom 2 covers 200x150 of the
            // graph.
            var viewSize = graphView.contentViewport.layout.size / graphView.zoomScale;
            // The scroll position is made relative to the extents origin, then both it and the
            // size are scaled into minimap units.
            m_ViewRect.SetLayout(new Rect((graphView.scrollPosition - extents.position) * scale, viewSize * scale));
        }
    }
}
