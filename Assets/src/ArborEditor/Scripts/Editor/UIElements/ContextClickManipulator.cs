/*
 * Turns a right mouse button release on the target into a pooled ContextClickEvent for a callback,
 * and stops the original event when the callback stopped the new one.
 */
using System;
using UnityEngine.UIElements;

namespace ArborEditor.UIElements
{
	// 右クリックを ContextClickEvent にして渡す
	internal sealed class ContextClickManipulator : MouseManipulator
	{
		private readonly Action<ContextClickEvent> m_OnContextClick;

		public ContextClickManipulator(Action<ContextClickEvent> onContextClick)
		{
			m_OnContextClick = onContextClick;
			activators.Add(new ManipulatorActivationFilter { button = MouseButton.RightMouse });
		}

		protected override void RegisterCallbacksOnTarget()
		{
			target.RegisterCallback<MouseUpEvent>(OnMouseUp);
		}

		protected override void UnregisterCallbacksFromTarget()
		{
			target.UnregisterCallback<MouseUpEvent>(OnMouseUp);
		}

		private void OnMouseUp(MouseUpEvent e)
		{
			// Skips releases the right-button activator does not match.
			if (!CanStartManipulation(e)) return;

			// The using declaration returns the pooled event after the callback runs.
			using var contextClickEvent = ContextClickEvent.GetPooled(e);
			m_OnContextClick(contextClickEvent);
			if (contextClickEvent.isPropagationStopped)
			{
				e.StopPropagation();
			}
		}
	}
}
