/*
 * Builds a data reroute node editor whose direction field sets the node's line direction, with
 * undo, and redraws every data branch line on each change. A geometry callback keeps the node's
 * link rectangle in step with the element's rect and sizes the field to fill the node inside a
 * fixed inset.
 */
using Arbor;
using ArborEditor.UnityEditorBridge.UIElements.Extensions;
using BranchDrag;
using c;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;

namespace ArborEditor
{
	// データの枝の中継ノードのエディタ。ノード全体がスロットで、中の方向フィールドで線の向きを変える
	public sealed class DataBranchRerouteNodeEditor : NodeEditor
	{
		/// <summary>
		/// Margin on each side of the direction field, e.g. a 40 by 40 node gets a 24 by 24 field
		/// at (8, 8).
		/// </summary>
		private const float kDirectionFieldInset = 8f;

		public DataBranchRerouteNodeEditor(NodeGraphEditor graphEditor, DataBranchRerouteNode rerouteNode)
			: base(graphEditor, rerouteNode)
		{
			var directionField = new DirectionField();
			// Shows the stored direction without raising ChangeEvent, so building the editor
			// records no undo step and redraws nothing.
			directionField.SetValueWithoutNotify(rerouteNode.direction);
			directionField.RegisterCallback<ChangeEvent<Vector2>>(e =>
			{
				Undo.RecordObject(graphEditor.nodeGraph, EditorMessages.GetRerouteDirectionUndoName());
				rerouteNode.direction = e.newValue;
				graphEditor.UpdateDataBranchLines();
			});
			GetNodeElement().Add(directionField);
			GetNodeElement().RegisterCallback<GeometryChangedEvent>(e =>
			{
				rerouteNode.link.position = rect;
				directionField.SetLayout(new Rect(kDirectionFieldInset, kDirectionFieldInset, e.newRect.width - kDirectionFieldInset * 2f, e.newRect.height - kDirectionFieldInset * 2f));
			});
		}
	}
}
