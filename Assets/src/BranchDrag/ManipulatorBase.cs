/*
 * Runs one mouse drag at a time on the target. A press becomes active only when the subclass
 * handles it; the target then captures the mouse and OnActivate runs. While the drag is active,
 * moves go to OnMouseMove. A matching release, Abort or lost capture each end in OnDeactivate,
 * which clears the flag and releases capture.
 */
using UnityEngine.UIElements;

namespace BranchDrag
{
	// マウスのドラッグ操作の基本クラス
	internal abstract class ManipulatorBase : MouseManipulator
	{
		public enum TrickleDownMode
		{
			NoTrickleDown,
			TrickleDown,
			Both,
		}

		private readonly TrickleDownMode m_TrickleDownMode;
		private bool m_Active;

		protected ManipulatorBase(TrickleDownMode mode = TrickleDownMode.NoTrickleDown)
		{
			m_TrickleDownMode = mode;
		}

		protected override void RegisterCallbacksOnTarget()
		{
			// NoTrickleDown registers only the bubble-phase handlers, TrickleDown registers only
			// the trickle-down ones, and Both registers both sets.
			if (m_TrickleDownMode != TrickleDownMode.TrickleDown)
			{
				RegisterMouseCallbacks(TrickleDown.NoTrickleDown);
			}
			if (m_TrickleDownMode != TrickleDownMode.NoTrickleDown)
			{
				RegisterMouseCallbacks(TrickleDown.TrickleDown);
			}
			target.RegisterCallback<MouseCaptureOutEvent>(OnMouseCaptureOutEvent);
		}

		protected override void UnregisterCallbacksFromTarget()
		{
			// Both phases are unregistered whatever mode was chosen at construction.
			foreach (var trickleDown in new[] { TrickleDown.NoTrickleDown, TrickleDown.TrickleDown })
			{
				target.UnregisterCallback<MouseDownEvent>(OnMouseDownEvent, trickleDown);
				target.UnregisterCallback<MouseMoveEvent>(OnMouseMoveEvent, trickleDown);
				target.UnregisterCallback<MouseUpEvent>(OnMouseUpEvent, trickleDown);
			}
			target.UnregisterCallback<MouseCaptureOutEvent>(OnMouseCaptureOutEvent);
		}

		private void RegisterMouseCallbacks(TrickleDown trickleDown)
		{
			target.RegisterCallback<MouseDownEvent>(OnMouseDownEvent, trickleDown);
			target.RegisterCallback<MouseMoveEvent>(OnMouseMoveEvent, trickleDown);
			target.RegisterCallback<MouseUpEvent>(OnMouseUpEvent, trickleDown);
		}

		// OnMouseDown がイベントの伝播を止めたら操作開始（OnMouseDown の中から操作中とする）
		private void OnMouseDownEvent(MouseDownEvent e)
		{
			// Ignores a press while a drag is already active, when another handler has already
			// stopped it, or when the activation filters reject it.
			if (m_Active || e.isPropagationStopped || !CanStartManipulation(e)) return;

			m_Active = true;
			OnMouseDown(e);
			m_Active = e.isPropagationStopped;
			if (!m_Active) return;

			// Capture keeps moves and the release arriving at the target even after the pointer
			// leaves it.
			target.CaptureMouse();
			OnActivate();
		}

		private void OnMouseMoveEvent(MouseMoveEvent e)
		{
			if (!m_Active || e.isPropagationStopped) return;

			OnMouseMove(e);
		}

		private void OnMouseUpEvent(MouseUpEvent e)
		{
			// The release must pass the activators' stop check, and it is stopped after handling
			// so other handlers skip it.
			if (!m_Active || e.isPropagationStopped || !CanStopManipulation(e)) return;

			OnMouseUp(e);
			OnDeactivate();
			e.StopPropagation();
		}

		private void OnMouseCaptureOutEvent(MouseCaptureOutEvent e)
		{
			if (m_Active) OnMouseCaptureOut(e);
		}

		public bool IsActive()
		{
			return m_Active;
		}

		// 操作中なら今すぐ終了する
		protected void Abort()
		{
			if (m_Active) OnDeactivate();
		}

		protected virtual void OnMouseDown(MouseDownEvent e)
		{
		}

		protected virtual void OnMouseMove(MouseMoveEvent e)
		{
		}

		protected virtual void OnMouseUp(MouseUpEvent e)
		{
		}

		// 操作中にマウスキャプチャを失った
		protected virtual void OnMouseCaptureOut(MouseCaptureOutEvent e)
		{
			OnDeactivate();
		}

		protected virtual void OnActivate()
		{
		}

		// 操作の終了（マウスアップ、中断、キャプチャ喪失）
		protected virtual void OnDeactivate()
		{
			m_Active = false;
			// Capture is released only if the target still holds it, since it may already have
			// been lost.
			if (target.HasMouseCapture())
			{
				target.ReleaseMouse();
			}
		}
	}
}
