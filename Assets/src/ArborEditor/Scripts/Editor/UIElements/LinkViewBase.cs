/*
 * Base for a view inside a node that shows one StateLink field of a behaviour and draws its line
 * in the graph view's content container. UpdateLink reads the link by reflection, compares its
 * target id and timing with cached values to tell the subclass what changed, then draws the line
 * to the target node editor or removes it when there is none. Attaching to a panel refreshes and
 * draws; detaching removes the line. Subclasses supply the property key, the state updates and a
 * curve in node coordinates, which is converted to graph coordinates here.
 */
using System;
using System.Reflection;
using Arbor;
using BranchDrag;
using c;
using PropertyCache;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;

namespace ArborEditor.UIElements
{
	// ノードの中のリンクのビュー。リンク先のノードがあればグラフビューに線を引く
	internal abstract class LinkViewBase : VisualElement
	{
		private readonly BezierElement m_Line = new BezierElement();
		private bool m_Active;
		/// <summary>
		/// Starts at -1, so the first update reports a link change unless the link's id is also -1.
		/// </summary>
		private int m_StateID = -1;
		/// <summary>
		/// Starts at the enum default, so the first update reports a timing change only for a
		/// different timing.
		/// </summary>
		private TransitionTiming m_TransitionTiming;

		protected LinkViewBase(NodeEditor nodeEditor, StateBehaviour behaviour)
		{
			this.nodeEditor = nodeEditor;
			this.behaviour = behaviour;
			RegisterCallback<AttachToPanelEvent>(OnAttachToPanel);
			RegisterCallback<DetachFromPanelEvent>(OnDetachFromPanel);
		}

		protected NodeEditor nodeEditor { get; }

		protected StateMachineGraphEditor graphEditor => nodeEditor.graphEditor as StateMachineGraphEditor;

		protected StateBehaviour behaviour { get; }

		protected StateLink stateLink => (StateLink)fieldInfo.GetValue(behaviour);

		// リンクのフィールド
		protected FieldInfo fieldInfo => behaviour.GetType().GetField(propertyKey.ResolveProperty().propertyPath);

		protected abstract SerializedPropertyKey propertyKey { get; }

		// リンク先のノードがある
		protected bool IsActive()
		{
			return m_Active;
		}

		protected abstract void ApplyActive(bool active);

		protected abstract void ApplyState(bool linkChanged, bool timingChanged);

		protected abstract void Refresh();

		protected abstract void RefreshAll();

		// rect: ノードの中のビューの矩形
		protected abstract Bezier2D CalculateBezier(Rect rect, NodeEditor targetNodeEditor);

		private void OnAttachToPanel(AttachToPanelEvent e)
		{
			// Refreshes the subclass display before the line is first drawn.
			RefreshAll();
			UpdateLink();
		}

		private void OnDetachFromPanel(DetachFromPanelEvent e)
		{
			m_Line.RemoveFromHierarchy();
		}

		// リンク先と遷移タイミングの変更を反映し、線を引き直す
		public void UpdateLink()
		{
			var stateLink = this.stateLink;
			var linkChanged = stateLink.stateID != m_StateID;
			var timingChanged = stateLink.transitionTiming != m_TransitionTiming;
			// Caching before ApplyState means each change is reported once.
			m_StateID = stateLink.stateID;
			m_TransitionTiming = stateLink.transitionTiming;
			if (linkChanged || timingChanged)
			{
				ApplyState(linkChanged, timingChanged);
			}

			var targetNodeEditor = graphEditor.GetNodeEditorFromID(stateLink.stateID);
			// No editor for the id deactivates the view and hides the line.
			m_Active = targetNodeEditor != null;
			ApplyActive(m_Active);
			if (!m_Active)
			{
				m_Line.RemoveFromHierarchy();
				return;
			}

			// Converts the view's layout from its parent's space into the node element's space for
			// CalculateBezier, then maps each point of the result to graph space.
			var curve = CalculateBezier(parent.ChangeCoordinatesTo(nodeEditor.GetNodeElement(), layout), targetNodeEditor);
			m_Line.SetBezier(new Bezier2D(nodeEditor.NodeToGraphPoint(curve.startPosition), nodeEditor.NodeToGraphPoint(curve.startControl), nodeEditor.NodeToGraphPoint(curve.endPosition), nodeEditor.NodeToGraphPoint(curve.endControl)));
			m_Line.SetColor(stateLink.lineColor);
			graphEditor.graphView.contentContainer.Add(m_Line);
		}

		// ノードの左端 startPosition か右端 endPosition（近い方。reversed: 右端）から targetNodeEditor の左右の端へのベジェ（ノードの座標）
		protected static Bezier2D CreateTargetBezier(NodeEditor nodeEditor, NodeEditor targetNodeEditor, Vector2 startPosition, Vector2 endPosition, ref bool reversed)
		{
			var targetRect = targetNodeEditor.rect;
			// Moves the target rectangle into this node's coordinates to compare it with the two
			// end points.
			targetRect.position -= nodeEditor.rect.position;
			var targetCenter = targetRect.center;
			// E.g. target center (300, 0), left end (0, 0), right end (150, 0): distances 300 and
			// 150, so reversed is true and the right end is used.
			reversed = (targetCenter - startPosition).magnitude > (targetCenter - endPosition).magnitude;
			var position = reversed ? endPosition : startPosition;
			// The left end bends 50 units left and the right end 50 units right.
			var control = reversed ? endPosition + EditorGUITools.kBezierTangentOffset : startPosition - EditorGUITools.kBezierTangentOffset;
			// Approaches the target's left edge when starting left of its center, otherwise its
			// right edge.
			var fromLeft = position.x < targetCenter.x;
			var targetPosition = new Vector2(fromLeft ? targetRect.xMin : targetRect.xMax, targetCenter.y);
			var targetControl = fromLeft ? targetPosition - EditorGUITools.kBezierTangentOffset : targetPosition + EditorGUITools.kBezierTangentOffset;
			return new Bezier2D(position, control, targetPosition, targetControl);
		}

		// 設定のポップアップ: 遷移タイミングのメニュー。属性で固定されたフィールドでは選べない
		protected void ShowTransitionTimingMenu(Rect position, bool showAsContext)
		{
			var stateLink = this.stateLink;
			// Either attribute shows every item disabled.
			var isFixed = AttributeHelper.GetAttribute<FixedTransitionTiming>(fieldInfo) != null || AttributeHelper.GetAttribute<FixedImmediateTransition>(fieldInfo) != null;
			// The checked item comes from StateLinkView.GetTransitionTiming for this field.
			var currentTiming = StateLinkView.GetTransitionTiming(stateLink, fieldInfo);
			var menu = new GenericMenu();
			foreach (TransitionTiming timing in Enum.GetValues(typeof(TransitionTiming)))
			{
				var content = new GUIContent(timing.ToString());
				var on = timing == currentTiming;
				if (isFixed)
				{
					menu.AddDisabledItem(content, on);
				}
				else
				{
					// Each foreach iteration has its own timing, so each item sets its own value.
					menu.AddItem(content, on, () => SetTransitionTiming(timing));
				}
			}
			if (showAsContext)
			{
				menu.ShowAsContext();
			}
			else
			{
				menu.DropDown(position);
			}
		}

		private void SetTransitionTiming(TransitionTiming timing)
		{
			// Records the behaviour first so the timing edit can be undone, then marks it dirty
			// and redraws.
			Undo.RecordObject(behaviour, EditorMessages.GetTransitionTimingUndoName());
			stateLink.transitionTiming = timing;
			EditorUtility.SetDirty(behaviour);
			UpdateLink();
		}

		// リンク先を設定する（refresh: 表示も更新する）
		protected void SetStateID(int stateID, bool refresh)
		{
			stateLink.stateID = stateID;
			if (refresh)
			{
				Refresh();
			}
			// Redraws after the id is set, so the line moves to the new target or disappears.
			UpdateLink();
		}
	}
}
