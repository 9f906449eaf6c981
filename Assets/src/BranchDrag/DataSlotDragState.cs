/*
 * Each instance pairs a slot with its behaviour. Static properties hold a single shared drag: the
 * node, slot and behaviour being dragged, plus the hovered output slot. UpdateHover rebuilds the
 * hover fields on every call. It scans output slots on nodes under the position and relies on slot
 * rects that connectors have already stored in graph coordinates.
 */
using System.Collections.Generic;
using Arbor;
using ArborEditor;
using UnityEngine;

namespace BranchDrag
{
	// データスロットのドラッグの状態。インスタンスはスロットとその振る舞い、static はドラッグ中のスロットとマウスの下の出力スロット
	internal sealed class DataSlotDragState
	{
		private readonly Object m_Behaviour;
		private readonly DataSlot m_Slot;

		public static Node draggingNode { get; private set; }
		public static DataSlot draggingSlot { get; private set; }
		public static Object draggingBehaviour { get; private set; }

		public static NodeEditor hoverNodeEditor { get; private set; }
		public static Object hoverBehaviour { get; private set; }
		public static DataSlot hoverSlot { get; private set; }

		public DataSlotDragState(Object behaviour, DataSlot slot)
		{
			m_Behaviour = behaviour;
			m_Slot = slot;
		}

		public Object GetBehaviour()
		{
			return m_Behaviour;
		}

		public DataSlot GetSlot()
		{
			return m_Slot;
		}

		public static void BeginDrag(Node node, DataSlot slot, Object behaviour)
		{
			draggingNode = node;
			draggingSlot = slot;
			draggingBehaviour = behaviour;
		}

		public static void ClearDragging()
		{
			// Reuses BeginDrag with nulls, so all three drag fields reset together.
			BeginDrag(null, null, null);
		}

		// position（グラフ座標）にある、nodeEditor 以外のノードの、slot につなげる出力スロット
		public static void UpdateHover(NodeGraphEditor graphEditor, NodeEditor nodeEditor, Object behaviour, DataSlot slot, Vector2 position)
		{
			// Hover is cleared first, so a call that finds nothing leaves every hover field null.
			ClearHover();
			// The dragged slot must be an input slot; any other slot type makes this cast throw.
			var inputSlot = (InputSlotBase)slot;
			foreach (var hover in graphEditor.nodeEditors)
			{
				if (hover == nodeEditor || !hover.rect.Contains(position)) continue;

				foreach (var dragState in GetOutputSlots(hover))
				{
					var outputSlot = dragState.GetSlot();
					// If several connectable slots overlap the position, the last one checked is
					// the one kept.
					if (outputSlot.position.Contains(position) && inputSlot.IsConnectable(outputSlot.connectableType))
					{
						hoverNodeEditor = hover;
						hoverBehaviour = dragState.GetBehaviour();
						hoverSlot = outputSlot;
					}
				}
			}
		}

		// 中継ノードはそのスロット、ほかは振る舞いの行の出力スロット
		private static IEnumerable<DataSlotDragState> GetOutputSlots(NodeEditor nodeEditor)
		{
			if (nodeEditor.node is DataBranchRerouteNode rerouteNode)
			{
				// A reroute node has no behaviour, so its drag state carries a null behaviour.
				yield return new DataSlotDragState(null, rerouteNode.link);
				yield break;
			}
			var nodeElement = nodeEditor.GetNodeElement();
			// Looks only at grandchildren of the node element, so a connector is found only when
			// it is nested one level inside a row.
			for (int i = 0; i < nodeElement.childCount; i++)
			{
				for (int j = 0; j < nodeElement[i].childCount; j++)
				{
					if (nodeElement[i][j] is DataSlotConnector connector && !(connector.GetDragState().GetSlot() is InputSlotBase))
					{
						yield return connector.GetDragState();
					}
				}
			}
		}

		public static void ClearHover()
		{
			hoverNodeEditor = null;
			hoverBehaviour = null;
			hoverSlot = null;
		}
	}
}
