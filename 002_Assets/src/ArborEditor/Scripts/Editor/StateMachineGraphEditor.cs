using Arbor;
using ArborEditor.UIElements;
using c;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;

namespace ArborEditor
{
	// ステートマシンのグラフエディタ
	public sealed class StateMachineGraphEditor : NodeGraphEditor
	{
		private readonly BezierElement m_DragBranchLine = new BezierElement();
		private NodeEditor m_DragHoverNodeEditor;

		private ArborFSMInternal stateMachine => (ArborFSMInternal)nodeGraph;

		protected override NodeEditor CreateNodeEditor(Node node)
		{
			NodeEditor nodeEditor = node is State state ? new StateEditor(this, state) : new StateLinkRerouteNodeEditor(this, (StateLinkRerouteNode)node);
			nodeEditor.GetNodeElement().RegisterCallback<GeometryChangedEvent>(OnNodeGeometryChanged);
			return nodeEditor;
		}

		// ノードが動いたらリンクの線を引き直す
		private void OnNodeGeometryChanged(GeometryChangedEvent e)
		{
			foreach (var nodeEditor in nodeEditors)
			{
				(nodeEditor as StateEditor)?.UpdateLinks();
			}
		}

		public State CreateState(Vector2 position, bool resident, string name)
		{
			Undo.IncrementCurrentGroup();
			Undo.RecordObject(nodeGraph, EditorMessages.GetCreateStateUndoName());
			var state = stateMachine.CreateState(position, resident);
			state.name = name ?? EditorMessages.GetNewStateName();
			AddNodeEditor(state);
			return state;
		}

		public StateLinkRerouteNode CreateStateLinkRerouteNode(Vector2 position, Color lineColor)
		{
			Undo.RecordObject(nodeGraph, EditorMessages.GetCreateRerouteUndoName());
			var rerouteNode = stateMachine.CreateStateLinkRerouteNode(position, lineColor);
			AddNodeEditor(rerouteNode);
			return rerouteNode;
		}

		// position（グラフ座標）にある、state 以外のノード
		public NodeEditor GetTargetNodeEditorFromPosition(Vector2 position, State state)
		{
			for (int i = nodeEditors.Count - 1; i >= 0; i--)
			{
				var nodeEditor = nodeEditors[i];
				if (nodeEditor.node != state && nodeEditor.rect.Contains(position))
				{
					return nodeEditor;
				}
			}
			return null;
		}

		// リンクのドラッグ中の線
		public void BeginDragStateBranch(int stateID)
		{
			graphView.contentContainer.Add(m_DragBranchLine);
		}

		public void DragStateBranchBezie(Bezier2D bezier)
		{
			m_DragBranchLine.SetBezier(bezier);
		}

		// ドロップ先になるノードを示す（0: なし）
		public void DragStateBranchHoverStateID(int stateID)
		{
			m_DragHoverNodeEditor?.GetNodeElement().RemoveFromClassList(EditorMessages.GetDragHoverClassName());
			m_DragHoverNodeEditor = GetNodeEditorFromID(stateID);
			m_DragHoverNodeEditor?.GetNodeElement().AddToClassList(EditorMessages.GetDragHoverClassName());
		}

		public void EndDragStateBranch()
		{
			DragStateBranchHoverStateID(0);
			m_DragBranchLine.RemoveFromHierarchy();
		}
	}
}
