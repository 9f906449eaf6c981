/*
 * Rectangle from two corners in any order, e.g. (5, 8) and (2, 1) span x 2 to 5 and y 1 to 8.
 */
using UnityEngine;

namespace ArborEditor
{
	public static class RectUtility
	{
		// 2点を対角とする矩形
		public static Rect FromToRect(Vector2 start, Vector2 end)
		{
			return Rect.MinMaxRect(Mathf.Min(start.x, end.x), Mathf.Min(start.y, end.y), Mathf.Max(start.x, end.x), Mathf.Max(start.y, end.y));
		}
	}
}
