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
	}
}
