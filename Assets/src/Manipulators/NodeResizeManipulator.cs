/*
 * Resizes a node by dragging the edge or corner given by ResizeDirection flags, which can combine,
 * such as Top with Left. Mouse-down saves the node rect, the mouse position in the parent's space
 * and a minimum size of the editor's minimum width by 100, and opens an undo group. Each move
 * rebuilds each flagged edge from the saved rect plus the total mouse delta. If that breaks the
 * minimum size, the moved edge is pushed back, and the edge is then snapped to the grid. The
 * result goes to NodeEditor.Resize.
 */
using ArborEditor;
using BranchDrag;
using UnityEngine;
using UnityEngine.UIElements;

namespace Manipulators
{
    // リサイズの処理を行うための Manipulator
    internal sealed class NodeResizeManipulator : ManipulatorBase
    {
        private NodeEditor m_NodeEditor;
        private ResizeDirection m_ResizeDirection;
        private Vector2 m_StartMousePosition;
        private Rect m_StartRect;
        private Vector2 m_MinSize;

        public NodeResizeManipulator(NodeEditor _nodeEditor, ResizeDirection _resizeDirection) : base()
        {
            activators.Add(new ManipulatorActivationFilter { button = MouseButton.LeftMouse });

            m_NodeEditor = _nodeEditor;
            m_ResizeDirection = _resizeDirection;
        }

        protected override void OnMouseDown(MouseDownEvent e)
        {
            if (m_NodeEditor == null) return;

            var nodeElement = m_NodeEditor.GetNodeElement();
            var parent = nodeElement.parent;
            if (parent == null) return;

            m_StartRect = m_NodeEditor.rect;
            // The parent's coordinates are used, so the delta is not thrown off as the node
            // element itself moves or changes size.
            m_StartMousePosition = parent.WorldToLocal(e.mousePosition);
            m_MinSize = new Vector2(m_NodeEditor.GetMinWidth(), 100f);

            m_NodeEditor.BeginResize();

            e.StopPropagation();
        }

        protected override void OnMouseMove(MouseMoveEvent e)
        {
            var nodeElement = m_NodeEditor.GetNodeElement();
            var parent = nodeElement.parent;
            var mousePosition = parent.WorldToLocal(e.mousePosition);

            var rect = m_NodeEditor.rect;
            // The delta runs from the press point, so each edge is set from the saved rect rather
            // than built up step by step.
            var delta = mousePosition - m_StartMousePosition;

            if ((m_ResizeDirection & ResizeDirection.Top) == ResizeDirection.Top)
            {
                // Example: saved rect from yMin 100 to yMax 300, with a delta of 250, gives yMin
                // 350 and a height of -50. That is at or under 100, so yMin becomes 300-100=200
                // before it is snapped.
                rect.yMin = m_StartRect.yMin + delta.y;
                if (rect.size.y <= m_MinSize.y)
                {
                    rect.yMin = rect.yMax - m_MinSize.y;
                }
                rect.yMin = EditorGUITools.SnapToGrid(rect.yMin);
            }
            if ((m_ResizeDirection & ResizeDirection.Bottom) == ResizeDirection.Bottom)
            {
                rect.yMax = m_StartRect.yMax + delta.y;
                if (rect.size.y <= m_MinSize.y)
                {
                    rect.yMax = rect.yMin + m_MinSize.y;
                }
                rect.yMax = EditorGUITools.SnapToGrid(rect.yMax);
            }
            if ((m_ResizeDirection & ResizeDirection.Left) == ResizeDirection.Left)
            {
                rect.xMin = m_StartRect.xMin + delta.x;
                if (rect.size.x <= m_MinSize.x)
                {
                    rect.xMin = rect.xMax - m_MinSize.x;
                }
                rect.xMin = EditorGUITools.SnapToGrid(rect.xMin);
            }
            if ((m_ResizeDirection & ResizeDirection.Right) == ResizeDirection.Right)
            {
                rect.xMax = m_StartRect.xMax + delta.x;
                if (rect.size.x <= m_MinSize.x)
                {
                    rect.xMax = rect.xMin + m_MinSize.x;
                }
                rect.xMax = EditorGUITools.SnapToGrid(rect.xMax);
            }

            // Each call records the graph for undo within the group opened on mouse-down.
            m_NodeEditor.Resize(rect);

            e.StopPropagation();
        }
    }
}
