/*
 * Extension helpers: one sets an element's layout rect directly, and the other maps a local
 * position through the element's world transform to get a screen position.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace ArborEditor.UnityEditorBridge.UIElements.Extensions
{
	// Unity の internal な VisualElement の機能への橋渡し
	public static class VisualElementExtensions
	{
		public static void SetLayout(this VisualElement element, Rect rect)
		{
			element.layout = rect;
		}

		// スクリーン座標（パネルはスクリーンの原点にある）
		public static Vector2 LocalToScreen(this VisualElement element, Vector2 position)
		{
			return element.LocalToWorld(position);
		}
	}
}
