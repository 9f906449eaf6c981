/*
 * Holds the start point, end point and two control points of a cubic Bezier curve as settable
 * properties. The copy constructor copies the four Vector2 values, so the copy changes
 * independently of the source.
 */
using UnityEngine;

namespace Arbor
{
	// 3次ベジェ曲線
	public sealed class Bezier2D
	{
		public Vector2 startPosition { get; set; }
		public Vector2 startControl { get; set; }
		public Vector2 endPosition { get; set; }
		public Vector2 endControl { get; set; }

		public Bezier2D()
		{
		}

		public Bezier2D(Bezier2D bezier)
			: this(bezier.startPosition, bezier.startControl, bezier.endPosition, bezier.endControl)
		{
		}

		public Bezier2D(Vector2 startPosition, Vector2 startControl, Vector2 endPosition, Vector2 endControl)
		{
			this.startPosition = startPosition;
			this.startControl = startControl;
			this.endPosition = endPosition;
			this.endControl = endControl;
		}

		// 始点と制御点を設定する。変わったら true
		public bool SetStartPoint(Vector2 position, Vector2 control)
		{
			// Vector2 == compares approximately, so a move smaller than Unity's tolerance reports
			// no change and leaves the stored points as they were.
			if (startPosition == position && startControl == control) return false;
			startPosition = position;
			startControl = control;
			return true;
		}

		// 終点と制御点を設定する。変わったら true
		public bool SetEndPoint(Vector2 position, Vector2 control)
		{
			if (endPosition == position && endControl == control) return false;
			endPosition = position;
			endControl = control;
			return true;
		}
	}
}
