/*
 * Shared geometry helpers: a fixed bezier tangent offset and rounding of positions to a 10-unit
 * grid.
 */
using UnityEngine;

namespace ArborEditor
{
	public static class EditorGUITools
	{
		private const float kGridSize = 10f;

		// ベジェの端から制御点まで
		public static readonly Vector2 kBezierTangentOffset = new Vector2(50f, 0f);

		// グリッドに合わせる
		public static float SnapToGrid(float value)
		{
			// Rounds to the nearest multiple of 10, e.g. 23 becomes 20 and 26 becomes 30.
			return Mathf.Round(value / kGridSize) * kGridSize;
		}

		public static Vector2 SnapToGrid(Vector2 position)
		{
			return new Vector2(SnapToGrid(position.x), SnapToGrid(position.y));
		}
	}
}
