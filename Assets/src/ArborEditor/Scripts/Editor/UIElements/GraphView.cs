/*
 * Shows graph content through a viewport whose inner container is offset and scaled for scrolling
 * and zoom, with pan, zoom and rectangle selection manipulators attached. The last mouse position
 * is recorded from trickle-down events so it can be converted into graph space on demand. Every
 * scroll and zoom goes through SetScroll, which sends the scroll event active manipulators listen
 * for. Rectangle selection saves the starting selection, rebuilds the selection from it and the
 * rectangle on each drag step, and can put it back.
 */
using System.Collections.Generic;
using Arbor;
using ArborEditor.UnityEditorBridge.UIElements.Extensions;
using Manipulators;
using UnityEngine;
using UnityEngine.UIElements;

namespace ArborEditor.UIElements
{
	// グラフをスクロール・ズームして表示するビュー
	public sealed class GraphView : VisualElement
	{
		private const float kMinZoom = 0.1f;
		private const float kMaxZoom = 1f;

		private readonly List<Node> m_SavedSelection = new List<Node>();
		/// <summary>
		/// Kept in world space and converted on read, so it stays right after the view scrolls or
		/// zooms.
		/// </summary>
		private Vector2 m_MouseWorldPosition;

		// 表示領域
		public VisualElement contentViewport { get; }

		// グラフ座標の要素（ノード要素を置く）
		public VisualElement contentContainer { get; }

		public NodeGraphEditor graphEditor { get; set; }

		// 表示領域の左上のグラフ座標
		public Vector2 scrollPosition { get; private set; }

		public float zoomScale { get; private set; } = 1f;

		// 最後のマウス位置（グラフ座標）
		public Vector2 mousePosition => contentContainer.WorldToLocal(m_MouseWorldPosition);

		public GraphView()
		{
			contentViewport = new VisualElement();
			Add(contentViewport);

			contentContainer = new VisualElement();
			contentViewport.Add(contentContainer);

			RegisterCallback<GeometryChangedEvent>(OnGeometryChanged);
			// Trickle-down registration records the mouse even when a child element handles the
			// event.
			RegisterCallback<MouseDownEvent>(OnMouseEvent, TrickleDown.TrickleDown);
			RegisterCallback<MouseMoveEvent>(OnMouseEvent, TrickleDown.TrickleDown);
			RegisterCallback<WheelEvent>(OnMouseEvent, TrickleDown.TrickleDown);

			new PanManipulator(contentContainer, OnPan).target = this;
			new ZoomManipulator(contentContainer, OnZoom).target = this;
			new RectangleSelectManipulator(this).target = this;
		}

		private void OnGeometryChanged(GeometryChangedEvent e)
		{
			// The viewport follows this view's own size.
			contentViewport.SetLayout(new Rect(Vector2.zero, e.newRect.size));
		}

		private void OnMouseEvent(IMouseEvent e)
		{
			m_MouseWorldPosition = e.mousePosition;
		}

		public Vector2 GetMousePosition(VisualElement element)
		{
			return element.WorldToLocal(m_MouseWorldPosition);
		}

		public Vector2 ElementToGraph(VisualElement element, Vector2 position)
		{
			return element.ChangeCoordinatesTo(contentContainer, position);
		}

		public Rect GraphToElement(VisualElement element, Rect rect)
		{
			return contentContainer.ChangeCoordinatesTo(element, rect);
		}

		// LocalToScreen の逆
		public Vector2 ScreenToGraph(Vector2 position)
		{
			return contentContainer.WorldToLocal(position);
		}

		// coords（グラフ座標）を表示領域の左上にする（horizontal, vertical: 動かす軸）
		public void FrameCoords(Vector2 coords, bool horizontal, bool vertical)
		{
			SetScroll(new Vector2(horizontal ? coords.x : scrollPosition.x, vertical ? coords.y : scrollPosition.y));
		}

		public void SetScroll(Vector2 position)
		{
			scrollPosition = position;

			// Offset is scroll times zoom, e.g. scroll (100, 50) at zoom 0.5 moves the container
			// by (-50, -25).
			contentContainer.transform.position = -scrollPosition * zoomScale;
			contentContainer.transform.scale = new Vector3(zoomScale, zoomScale, 1f);

			// Sent for zoom as well as pan, since both end here.
			SendEvent(new ChangeGraphScrollEvent());
		}

		private void OnPan(Vector2 delta)
		{
			SetScroll(scrollPosition + delta);
		}

		// zoomCenter（グラフ座標）を表示位置に留めたままズーム
		private void OnZoom(Vector2 zoomCenter, float delta)
		{
			// E.g. center (200, 0), scroll (0, 0), zoom 1 to 0.5: view position (200, 0), new
			// scroll 200 - 200 / 0.5 = -200, so the center stays at view x 200.
			var viewPosition = (zoomCenter - scrollPosition) * zoomScale;
			// Clamped to 0.1 to 1, so zoom cannot go past full size.
			zoomScale = Mathf.Clamp(zoomScale + delta, kMinZoom, kMaxZoom);
			SetScroll(zoomCenter - viewPosition / zoomScale);
		}

		// 矩形選択の開始時の選択を保存
		public void SaveSelection(bool clear)
		{
			m_SavedSelection.Clear();
			m_SavedSelection.AddRange(graphEditor.selection);
			if (clear)
			{
				graphEditor.ClearSelection();
			}
		}

		// actionKey: 矩形内を選択から外す、shiftKey: 矩形内を選択に加える
		public void DragRectSelection(Rect rect, bool actionKey, bool shiftKey)
		{
			var selection = new List<Node>();
			foreach (var nodeEditor in graphEditor.nodeEditors)
			{
				bool inRect = nodeEditor.GetSelectableRect().Overlaps(rect);
				bool saved = m_SavedSelection.Contains(nodeEditor.node);
				// E.g. saved {A}, rectangle over B: plain gives {B}, shift gives {A, B}, action
				// key gives {A}.
				if (actionKey ? (saved && !inRect) : (inRect || (shiftKey && saved)))
				{
					selection.Add(nodeEditor.node);
				}
			}
			graphEditor.SetSelection(selection);
		}

		public void UpdateSelection()
		{
			// Only raises the flag; the selection itself is unchanged.
			graphEditor.isSelectionChanged = true;
		}

		public void RestoreSelection()
		{
			graphEditor.SetSelection(m_SavedSelection);
		}
	}
}
