/*
 * Produces zoom requests for the onZoom callback as an anchor point in contentElement space plus a
 * zoom amount. When the wheel mode is Zoom, the wheel zooms around the cursor. An Alt+right drag
 * zooms around the point where it was pressed, with each move adding its horizontal and vertical
 * steps together.
 */
using System;
using ArborEditor;
using BranchDrag;
using UnityEngine;
using UnityEngine.UIElements;

namespace Manipulators
{
	/// <summary>
	/// ドラッグによるキャンバスの拡大・縮小方式
	/// </summary>
	internal sealed class ZoomManipulator : ManipulatorBase
	{
		/// <summary>
		/// ズーム拡大のスケール値
		/// </summary>
		public float Sensitivity
		{
			get => sensitivityValue;
			set => sensitivityValue = value;
		}


		private readonly VisualElement contentElement;
		private readonly Action<Vector2, float> onZoom;
		private Vector2 pressPosition;
		private Vector2 lastPosition;
		private Vector2 anchorPoint;
		private float sensitivityValue;


		public ZoomManipulator(VisualElement container, Action<Vector2, float> zoom) : base(ManipulatorBase.TrickleDownMode.TrickleDown)
		{
			contentElement = container;
			onZoom = zoom;

			// Default scale that turns wheel deltas and drag pixels into zoom amounts.
			Sensitivity = 0.01f;

			// 右クリック＋Alt
			activators.Add(new ManipulatorActivationFilter { button = MouseButton.RightMouse, modifiers = EventModifiers.Alt });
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


		/// <summary>
		/// ホイール
		/// </summary>
		private void OnWheel(WheelEvent e)
		{
			switch (ArborSettings.GetMouseWheelMode(e.actionKey))
			{
				case MouseWheelMode.Zoom:
					{
						var position = ToContentPosition(e.currentTarget as VisualElement, e.localMousePosition);
						// The vertical delta is negated, so scrolling up zooms in. Example:
						// delta.y 3 with Sensitivity 0.01 gives -0.03.
						onZoom?.Invoke(position, (-e.delta.y * Sensitivity));
						e.StopPropagation();
					}
					break;
			}
		}

		/// <summary>
		/// ドラッグ開始
		/// </summary>
		protected override void OnMouseDown(MouseDownEvent e)
		{
			pressPosition = e.localMousePosition;
			lastPosition = pressPosition;
			// The anchor stays fixed for the whole drag, so repeated zoom steps all center on the
			// press point.
			anchorPoint = ToContentPosition(base.target, lastPosition);
			e.StopPropagation();
		}

		/// <summary>
		/// ドラッグ中
		/// </summary>
		protected override void OnMouseMove(MouseMoveEvent e)
		{
			var delta = (e.localMousePosition - lastPosition);
			// Right and down both increase the amount. Example: a move of (5, -2) at 0.01
			// sensitivity gives 0.03.
			onZoom?.Invoke(anchorPoint, ((delta.x + delta.y) * Sensitivity));
			e.StopPropagation();
			lastPosition = e.localMousePosition;
		}
	}
}
