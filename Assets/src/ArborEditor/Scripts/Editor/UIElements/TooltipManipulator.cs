/*
 * When attached, the manipulator writes the given text into the target's tooltip property; when
 * detached, it sets the tooltip to null.
 */
using UnityEngine.UIElements;

namespace ArborEditor.UIElements
{
	// 要素にツールチップを付ける
	internal sealed class TooltipManipulator : Manipulator
	{
		public enum TargetText
		{
			Tooltip,
		}

		private readonly string m_Text;

		public TooltipManipulator(string text, TargetText targetText)
		{
			m_Text = text;
		}

		protected override void RegisterCallbacksOnTarget()
		{
			target.tooltip = m_Text;
		}

		protected override void UnregisterCallbacksFromTarget()
		{
			target.tooltip = null;
		}
	}
}
