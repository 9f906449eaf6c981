/*
 * Stores the reversed flag and lays the marker out as an 8-unit square centred vertically in its
 * parent. SetReversed reads the parent's layout size, so it must run after the element has a
 * parent.
 */
using ArborEditor.UnityEditorBridge.UIElements.Extensions;
using UnityEngine;
using UnityEngine.UIElements;

namespace ArborEditor.UIElements
{
	// リンクが出る側の印。親の左端（reversed なら右端）に置く
	internal sealed class MarkerElement : VisualElement
	{
		private const float kSize = 8f;

		private bool m_Reversed;

		public bool IsReversed()
		{
			return m_Reversed;
		}

		public void SetReversed(bool reversed)
		{
			m_Reversed = reversed;
			var parentSize = parent.layout.size;
			this.SetLayout(new Rect(reversed ? parentSize.x - kSize : 0f, (parentSize.y - kSize) / 2f, kSize, kSize));
		}
	}
}
