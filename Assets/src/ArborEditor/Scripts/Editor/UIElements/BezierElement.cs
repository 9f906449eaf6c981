/*
 * Holds the data for drawing a line, its width, color and points, and ignores mouse picking so it
 * does not block clicks on nodes. SetBezier stores points as start, start control, end control,
 * end.
 */
using Arbor;
using UnityEngine;
using UnityEngine.UIElements;

namespace ArborEditor.UIElements
{
	// 線の要素（ここでは何も描かない）
	internal sealed class BezierElement : ImmediateModeElement
	{
		public float lineWidth { get; private set; }
		public Color color { get; private set; }

		// 2点なら直線、4点なら始点、制御点2つ、終点のベジェ
		public Vector2[] points { get; private set; }

		public BezierElement()
		{
			pickingMode = PickingMode.Ignore;
		}

		public void SetLineWidth(float width)
		{
			lineWidth = width;
		}

		public void SetPoints(Vector2[] points)
		{
			this.points = points;
		}

		public void SetColor(Color color)
		{
			this.color = color;
		}

		public void SetBezier(Bezier2D bezier)
		{
			SetPoints(new[] { bezier.startPosition, bezier.startControl, bezier.endControl, bezier.endPosition });
		}
	}
}
