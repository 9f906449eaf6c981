/*
 * Rectangle selection over a GraphView by left-dragging, alone or with Shift or the platform
 * action key. On press the current selection is saved and a pick-ignoring box is added to the
 * content viewport, with the start point stored in graph coordinates. Mouse moves, key presses and
 * releases, and graph scroll events each recompute the end point from the mouse. Each then passes
 * the rectangle and the current modifiers to DragRectSelection and maps the rectangle back into
 * the box's parent space. Mouse up commits through UpdateSelection, while Escape or loss of mouse
 * capture restores the saved selection; deactivation removes the box.
 */
using ArborEditor;
using ArborEditor.UIElements;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;
using ArborEditor.UnityEditorBridge.UIElements.Extensions;

namespace Manipulators
{
	/// <summary>
	/// 矩形選択の操作を実装するクラス
	/// </summary>
	internal sealed class RectangleSelectManipulator : ActivatableManipulator
	{
		// 選択矩形の要素
		private readonly VisualElement selectionBox;

		// 対象のグラフビュー
		private readonly GraphView graphView;

		// 選択矩形の始点
		private Vector2 dragStart;

		// 選択矩形の終点
		private Vector2 dragEnd;

		// actionKey押下
		private bool isActionKeyHeld;

		// shift押下
		private bool isShiftHeld;

		public RectangleSelectManipulator(GraphView graphView) : base()
		{
			this.graphView = graphView;

			// 選択
			activators.Add(new ManipulatorActivationFilter { button = MouseButton.LeftMouse });
			activators.Add(new ManipulatorActivationFilter { button = MouseButton.LeftMouse, modifiers = EventModifiers.Shift });

			// 選択解除
			if ((Application.platform == RuntimePlatform.OSXEditor) || (Application.platform == RuntimePlatform.OSXPlayer))
			{
				// The action-key variant is Command on macOS editor or player builds and Control
				// elsewhere, matching what e.actionKey reports.
				activators.Add(new ManipulatorActivationFilter { button = MouseButton.LeftMouse, modifiers = EventModifiers.Command });
			}
			else
			{
				activators.Add(new ManipulatorActivationFilter { button = MouseButton.LeftMouse, modifiers = EventModifiers.Control });
			}

			// Ignoring picking keeps the box from intercepting the mouse events the drag depends
			// on.
			selectionBox = new VisualElement { pickingMode = PickingMode.Ignore };
			selectionBox.AddToClassList(c.EditorMessages.GetSelectionBoxClassName());
		}

		/// <summary>
		/// ターゲットにイベントハンドラを登録
		/// </summary>
		protected override void RegisterCallbacksOnTarget()
		{
			base.RegisterCallbacksOnTarget();
			base.target.RegisterCallback<KeyDownEvent>(OnKeyDown);
			base.target.RegisterCallback<KeyUpEvent>(OnKeyUp);
		}

		/// <summary>
		/// ターゲットからイベントハンドラの登録を解除
		/// </summary>
		protected override void UnregisterCallbacksFromTarget()
		{
			base.UnregisterCallbacksFromTarget();

			base.target.UnregisterCallback<KeyDownEvent>(OnKeyDown);
			base.target.UnregisterCallback<KeyUpEvent>(OnKeyUp);
		}


		/// <summary>
		/// グラフのスクロール時に選択矩形を更新する
		/// </summary>
		protected override void OnChangeGraphView(IChangeGraphViewEvent e)
		{
			// スクロール以外は無視
			if (!(e is ChangeGraphScrollEvent)) return;

			// Scrolling moves content under a stationary cursor, so the rectangle's end is
			// recomputed from the current mouse position even though no mouse move arrived.
			var evt = e as EventBase;
			var view = evt.target as GraphView;

			var localMousePosition = view.GetMousePosition(base.target);
			UpdateSelection(localMousePosition, isActionKeyHeld, isShiftHeld);
		}


		/// <summary>
		/// ドラッグ開始
		/// </summary>
		protected override void OnMouseDown(MouseDownEvent e)
		{
			// Starting a new undo group keeps selection changes from this drag apart from earlier
			// operations.
			Undo.IncrementCurrentGroup();

			isActionKeyHeld = e.actionKey;
			isShiftHeld = e.shiftKey;

			// True is passed only when neither Shift nor the action key is held, so a plain drag
			// is treated differently from an additive or toggling one.
			graphView.SaveSelection(!isActionKeyHeld && !isShiftHeld);

			graphView.contentViewport.Add(selectionBox);

			// Start and end are kept in graph coordinates, so the anchor stays fixed to the graph
			// content while it scrolls; only the displayed box is converted back to element space.
			var position = graphView.ElementToGraph(e.currentTarget as VisualElement, e.localMousePosition);
			dragStart = position;
			dragEnd = position;

			var rect = RectUtility.FromToRect(dragStart, dragEnd);

			rect = graphView.GraphToElement(selectionBox.parent, rect);
			selectionBox.SetLayout(rect);

			e.StopPropagation();
		}

		/// <summary>
		/// ドラッグ中
		/// </summary>
		private bool UpdateSelection(Vector2 mousePosition, bool actionKey, bool shiftKey)
		{
			// Key and scroll events can arrive outside a drag; returning false there also lets
			// OnMouseMove skip StopPropagation.
			if (!IsActive())
			{
				return false;
			}

			dragEnd = graphView.ElementToGraph(target, mousePosition);
			var rect = RectUtility.FromToRect(dragStart, dragEnd);
			// Modifiers are passed on every update, so pressing or releasing Shift mid-drag
			// changes the selection at once.
			graphView.DragRectSelection(rect, actionKey, shiftKey);
			rect = graphView.GraphToElement(selectionBox.parent, rect);
			selectionBox.SetLayout(rect);

			return true;
		}

		/// <summary>
		/// ドラッグ中
		/// </summary>
		protected override void OnMouseMove(MouseMoveEvent e)
		{
			// Modifier state is refreshed from each event, because keys can change between moves.
			isActionKeyHeld = e.actionKey;
			isShiftHeld = e.shiftKey;

			if (UpdateSelection(e.localMousePosition, isActionKeyHeld, isShiftHeld))
			{
				e.StopPropagation();
			}
		}

		/// <summary>
		/// ドラッグ終了
		/// </summary>
		protected override void OnMouseUp(MouseUpEvent e)
		{
			// Only commits the selection; the box is removed later, in OnDeactivate.
			graphView.UpdateSelection();
		}

		/// <summary>
		/// キャンセル
		/// </summary>
		protected override void OnMouseCaptureOut(MouseCaptureOutEvent e)
		{
			base.OnMouseCaptureOut(e);

			graphView.RestoreSelection();
		}

		/// <summary>
		/// 非アクティブ
		/// </summary>
		protected override void OnDeactivate()
		{
			base.OnDeactivate();

			selectionBox.RemoveFromHierarchy();
		}


		/// <summary>
		/// キー押下
		/// </summary>
		private void OnKeyDown(KeyDownEvent e)
		{
			if (!IsActive()) return;
			isActionKeyHeld = e.actionKey;
			isShiftHeld = e.shiftKey;

			// Escape restores the saved selection before aborting, so the drag leaves no change
			// behind.
			if (e.keyCode == KeyCode.Escape)
			{
				graphView.RestoreSelection();
				Abort();
				e.StopPropagation();
				return;
			}

			// Key events carry a world-space mouse position, which is converted to the target's
			// local space as UpdateSelection expects.
			var mousePosition = base.target.WorldToLocal(e.originalMousePosition);
			UpdateSelection(mousePosition, isActionKeyHeld, isShiftHeld);
		}

		/// <summary>
		/// キー解放
		/// </summary>
		private void OnKeyUp(KeyUpEvent e)
		{
			if (!IsActive()) return;
			isActionKeyHeld = e.actionKey;
			isShiftHeld = e.shiftKey;

			// Escape was already handled on key down; releases of other keys, such as Shift,
			// re-run the selection with the new modifier state.
			if (e.keyCode != KeyCode.Escape)
			{
				var mousePosition = base.target.WorldToLocal(e.originalMousePosition);
				UpdateSelection(mousePosition, isActionKeyHeld, isShiftHeld);
			}
		}
	}
}
