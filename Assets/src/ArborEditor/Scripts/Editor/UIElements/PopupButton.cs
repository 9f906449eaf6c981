/*
 * Adds the popup-button style class, and on a left mouse press it calls the given action and then
 * stops the event propagating further.
 */
using System;
using c;
using UnityEngine.UIElements;

namespace ArborEditor.UIElements
{
	// 押すとポップアップを開くボタン
	internal sealed class PopupButton : VisualElement
	{
		public PopupButton(Action clicked)
		{
			AddToClassList(EditorMessages.GetPopupButtonClassName());
			RegisterCallback<MouseDownEvent>(e =>
			{
				if (e.button != (int)MouseButton.LeftMouse) return;
				clicked();
				e.StopPropagation();
			});
		}
	}
}
