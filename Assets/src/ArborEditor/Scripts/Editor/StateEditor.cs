/*
 * Builds a state's node element from its name label and one row per state behaviour, scanning each
 * behaviour's public fields by reflection. Fields whose value is a DataSlot get a connector, and
 * fields declared as StateLink get a link view, which is also kept so UpdateLinks can redraw every
 * link line. A geometry callback stacks the rows below the name, giving each child a fixed 20-unit
 * height.
 */
using System.Collections.Generic;
using Arbor;
using ArborEditor.UnityEditorBridge.UIElements.Extensions;
using BranchDrag;
using PropertyCache;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;

namespace ArborEditor
{
	// ステートのエディタ。名前の下に振る舞いごとの行を並べ、行には StateLink のフィールドごとのリンクビューとデータスロットのフィールドごとのコネクタを置く
	public sealed class StateEditor : NodeEditor
	{
		private const float kRowHeight = 20f;
		private const float kPadding = 6f;

		private readonly List<VisualElement> m_BehaviourRows = new List<VisualElement>();
		private readonly List<StateLinkView> m_LinkViews = new List<StateLinkView>();

		public StateEditor(NodeGraphEditor graphEditor, State state)
			: base(graphEditor, state)
		{
			var nodeElement = GetNodeElement();
			nodeElement.Add(new Label(state.name));
			foreach (var behaviour in state.behaviours)
			{
				var row = new BehaviourEditor(this, behaviour);
				row.Add(new Label(behaviour.GetType().Name));
				// One serialized object per behaviour, shared by its link views to find each
				// field's property by name.
				var serializedObject = new SerializedObject(behaviour);
				foreach (var field in behaviour.GetType().GetFields())
				{
					// Tests the field's value, not its declared type, so a null field gets no
					// connector.
					if (field.GetValue(behaviour) is DataSlot slot)
					{
						row.Add(new DataSlotConnector(row, slot, field.Name));
					}
					if (field.FieldType != typeof(StateLink)) continue;

					var linkView = new StateLinkView(this, behaviour, new SerializedPropertyKey(serializedObject.FindProperty(field.Name)), field.Name);
					row.Add(linkView);
					m_LinkViews.Add(linkView);
				}
				nodeElement.Add(row);
				m_BehaviourRows.Add(row);
			}
			nodeElement.RegisterCallback<GeometryChangedEvent>(LayoutRows);
		}

		// 名前の行の下から、振る舞いの行（見出しとリンクビュー）を並べる
		private void LayoutRows(GeometryChangedEvent e)
		{
			var width = e.newRect.width - kPadding * 2f;
			// Starts one row down, below the name label.
			var y = kRowHeight;
			foreach (var row in m_BehaviourRows)
			{
				// Height is 20 per child, e.g. a title and two link views make a 60-unit row and
				// push the next row down by 60.
				row.SetLayout(new Rect(kPadding, y, width, kRowHeight * row.childCount));
				for (int i = 0; i < row.childCount; i++)
				{
					row[i].SetLayout(new Rect(0f, kRowHeight * i, width, kRowHeight));
				}
				y += row.layout.height;
			}
		}

		public void UpdateLinks()
		{
			foreach (var linkView in m_LinkViews)
			{
				linkView.UpdateLink();
			}
		}
	}
}
