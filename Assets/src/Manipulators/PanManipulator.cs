/*
 * Turns mouse input into pan offsets passed to the onPan callback, from two sources: wheel
 * scrolling, when the wheel mode in settings is Scroll, and dragging with Alt+left or the middle
 * button. Drag points are converted into contentElement's coordinate space, and each move reports
 * the negated step from lastPanPosition, so the content follows the cursor. Wheel deltas are
 * scaled by wheelScale, and their axes are swapped under Shift when the running editor does not
 * already do that. Mouse jumping is switched on at drag start and switched off again in
 * OnDeactivate.
 */
using System;
using ArborEditor;
using BranchDrag;
using UnityEditor;
using UnityEditorInternal;
using UnityEngine;
using UnityEngine.UIElements;

namespace Manipulators
{
	/// <summary>
	/// 移動のマウス操作を実装するクラス
	/// </summary>
	internal sealed class PanManipulator : ManipulatorBase
	{
		/// <summary>
		/// 移動量のスケール値
		/// </summary>
		public float wheelScale { get; set; } = 20f;


		/// <summary>
		/// All drag positions are mapped into this element's coordinates, so consecutive points
		/// stay comparable even when the receiving element differs.
		/// </summary>
		private readonly VisualElement contentElement;
		private readonly Action<Vector2> onPan;
		/// <summary>
		/// Container-space point of the previous drag event; it is set on press and advanced after
		/// every move.
		/// </summary>
		private Vector2 lastPanPosition;


		public PanManipulator(VisualElement container, Action<Vector2> pan) : base(ManipulatorBase.TrickleDownMode.Both)
		{
			contentElement = container;
			onPan = pan;

			// Alt＋左クリック、中クリックでのパン
			base.activators.Add(new ManipulatorActivationFilter { button = MouseButton.LeftMouse, modifiers = EventModifiers.Alt });
			// The middle button pans with no modifier, unlike the left button, which needs Alt.
			base.activators.Add(new ManipulatorActivationFilter { button = MouseButton.MiddleMouse });
		}

		/// <summary>
		/// ターゲットにイベントハンドラを登録
		/// </summary>
		protected override void RegisterCallbacksOnTarget()
		{
			base.RegisterCallbacksOnTarget();

			// マウスホイール
			base.target.RegisterCallback<WheelEvent>(OnWheel, TrickleDown.TrickleDown);
		}

		/// <summary>
		/// ターゲットからイベントハンドラの登録を解除
		/// </summary>
		protected override void UnregisterCallbacksFromTarget()
		{
			base.UnregisterCallbacksFromTarget();

			// マウスホイール
			base.target.UnregisterCallback<WheelEvent>(OnWheel, TrickleDown.TrickleDown);
		}


		/// <summary>
		/// コンテナ座標に変換
		/// </summary>
		private Vector2 ToContentPosition(VisualElement receiver, Vector2 v)
		{
			return receiver.ChangeCoordinatesTo(contentElement, v);
		}


		// Shift＋ホイールでの縦横の入れ替えを Unity 側が行うバージョンかどうか
		private static bool IsShiftWheelSwapHandled()
		{
			// On the macOS editor the swap is always treated as handled by Unity.
			if (Application.platform == RuntimePlatform.OSXEditor)
			{
				return true;
			}

			// Elsewhere the running editor version is compared against the listed thresholds; true
			// means the swap is left to Unity, so OnWheel must not swap again.
			var x = InternalEditorUtility.GetUnityVersion();
			return ((x.Major >= 6 && x.Major < 2017) ||
					(x.Major > 2023) ||
					(x.Major == 2023 && x.Minor >= 2) ||
					(x.Major == 2021 && x.Minor == 3 && x.Build >= 30) ||
					(x.Major == 2022 && x.Minor == 3 && x.Build >= 6) ||
					(x.Major == 2023 && x.Minor == 1 && x.Build >= 10));
		}


		/// <summary>
		/// ホイール
		/// </summary>
		private void OnWheel(WheelEvent e)
		{
			switch (ArborSettings.GetMouseWheelMode(e.actionKey))
			{
				case MouseWheelMode.Scroll:
					Vector2 delta = e.delta;
					// Example: Shift with wheel delta (0, 3) becomes (3, 0), then times the
					// default wheelScale of 20 gives a pan of (60, 0).
					if (!IsShiftWheelSwapHandled() && e.shiftKey)
					{
						(delta.x, delta.y) = (delta.y, delta.x);
					}
					onPan?.Invoke(delta * wheelScale);
					e.StopPropagation();
					break;
			}
		}

		/// <summary>
		/// ドラッグ開始
		/// </summary>
		protected override void OnMouseDown(MouseDownEvent e)
		{
			// In the trickle-down phase only a middle click is claimed before descendants see it;
			// Alt+left is left to the later phase.
			if ((e.propagationPhase == PropagationPhase.TrickleDown) && (e.button != (int)MouseButton.MiddleMouse))
			{
				// TrickleDown 中は中クリック以外ではスクロールを行わない
				return;
			}

			lastPanPosition = ToContentPosition(e.currentTarget as VisualElement, e.localMousePosition);
			// Editor のホイールスクロール中の移動量の加算を無くす
			EditorGUIUtility.SetWantsMouseJumping(1);

			e.StopPropagation();
		}

		/// <summary>
		/// ドラッグ中
		/// </summary>
		protected override void OnMouseMove(MouseMoveEvent e)
		{
			var position = ToContentPosition(e.currentTarget as VisualElement, e.localMousePosition);
			// Example: last (100, 50), now (110, 45) gives delta (10, -5), and onPan receives
			// (-10, 5).
			var delta = (position - lastPanPosition);
			onPan?.Invoke(-delta);

			// 移動後の座標に更新
			lastPanPosition = ToContentPosition(e.currentTarget as VisualElement, e.localMousePosition);

			e.StopPropagation();
		}

		/// <summary>
		/// ドラッグ終了
		/// </summary>
		protected override void OnDeactivate()
		{
			base.OnDeactivate();

			// Editor のホイールスクロール中の移動量の加算を戻す
			EditorGUIUtility.SetWantsMouseJumping(0);
		}
	}
}
