/*
 * Builds the graph view's element for one node. A drag manipulator sits on the whole element, and
 * eight child handles, one for each edge and corner, each carry a resize manipulator for their
 * direction. Every geometry change lays the handles out again from the element's new size.
 */
using ArborEditor.UnityEditorBridge.UIElements.Extensions;
using Manipulators;
using UnityEngine;
using UnityEngine.UIElements;

namespace ArborEditor.UIElements
{
	// グラフビューのノードの要素
	public sealed class NodeElement : VisualElement
	{
		private const float kResizeHandleSize = 6f;

		// 各辺と各角
		private static readonly ResizeDirection[] s_ResizeDirections =
		{
			ResizeDirection.Top, ResizeDirection.Bottom, ResizeDirection.Left, ResizeDirection.Right,
			ResizeDirection.Top | ResizeDirection.Left, ResizeDirection.Top | ResizeDirection.Right,
			ResizeDirection.Bottom | ResizeDirection.Left, ResizeDirection.Bottom | ResizeDirection.Right,
		};

		private readonly VisualElement[] m_ResizeHandles = new VisualElement[s_ResizeDirections.Length];

		public NodeEditor nodeEditor { get; }

		public NodeElement(NodeEditor nodeEditor)
		{
			this.nodeEditor = nodeEditor;

			new NodeDragManipulator().target = this;

			// Handles are added in s_ResizeDirections order, so a handle's child index follows
			// that array; for example, Right is child 3.
			for (int i = 0; i < s_ResizeDirections.Length; i++)
			{
				m_ResizeHandles[i] = new VisualElement();
				new NodeResizeManipulator(nodeEditor, s_ResizeDirections[i]).target = m_ResizeHandles[i];
				Add(m_ResizeHandles[i]);
			}

			RegisterCallback<GeometryChangedEvent>(OnGeometryChanged);
		}

		// リサイズハンドルを辺と角に置く
		private void OnGeometryChanged(GeometryChangedEvent e)
		{
			var size = e.newRect.size;
			for (int i = 0; i < s_ResizeDirections.Length; i++)
			{
				var direction = s_ResizeDirections[i];
				var x = GetResizeHandleRange(direction, ResizeDirection.Left, ResizeDirection.Right, size.x);
				var y = GetResizeHandleRange(direction, ResizeDirection.Top, ResizeDirection.Bottom, size.y);
				// Each range is (position, length) on its axis, so the x and y ranges together
				// form the handle's rect.
				m_ResizeHandles[i].SetLayout(new Rect(x.x, y.x, x.y, y.y));
			}
		}

		// 1軸の位置と長さ
		private static Vector2 GetResizeHandleRange(ResizeDirection direction, ResizeDirection min, ResizeDirection max, float length)
		{
			// A direction with the min flag gets a 6-unit strip at the start and one with the max
			// flag gets a strip at the end; a direction with neither spans between them. For width
			// 100, Left gives (0, 6), Right gives (94, 6), and Top alone gives x (6, 88).
			if ((direction & min) == min) return new Vector2(0f, kResizeHandleSize);
			if ((direction & max) == max) return new Vector2(length - kResizeHandleSize, kResizeHandleSize);
			return new Vector2(kResizeHandleSize, length - kResizeHandleSize * 2f);
		}
	}
}
