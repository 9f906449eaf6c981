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

		public Bezier2D(Vector2 startPosition, Vector2 startControl, Vector2 endPosition, Vector2 endControl)
		{
			this.startPosition = startPosition;
			this.startControl = startControl;
			this.endPosition = endPosition;
			this.endControl = endControl;
		}
	}
}
