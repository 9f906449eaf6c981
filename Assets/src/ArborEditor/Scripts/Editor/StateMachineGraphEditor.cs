/*
 * Specializes the graph editor for state machines: states get a StateEditor, every other node is
 * cast to a state link reroute node, and a link may target any other state or reroute node. After
 * the base redraws data lines on a node move, every state's link lines are redrawn too. Creation
 * methods record undo before adding nodes, and the drag methods forward to the shared drag line.
 */
using Arbor;
using c;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;

namespace ArborEditor
{
	// ステートマシンのグラフエディタ
	public sealed class StateMachineGraphEditor : NodeGraphEditor
	{
		private ArborFSMInternal stateMachine => (ArborFSMInternal)nodeGraph;

		protected override NodeEditor CreateNodeEditor(Node node)
		{
			// The cast throws for a node that is neither a state nor a state link reroute node.
			return node is State state ? new StateEditor(this, state) : new StateLinkRerouteNodeEditor(this, (StateLinkRerouteNode)node);
		}

		// ノードが動いたらリンクの線も引き直す
		protected override void OnNodeGeometryChanged(GeometryChangedEvent e)
		{
			base.OnNodeGeometryChanged(e);
			foreach (var nodeEditor in nodeEditors)
			{
				(nodeEditor as StateEditor)?.UpdateLinks();
			}
		}

		public State CreateState(Vector2 position, bool resident, string name)
		{
			// A fresh undo group keeps the new state separate from earlier edits.
			Undo.IncrementCurrentGroup();
			Undo.RecordObject(nodeGraph, EditorMessages.GetCreateStateUndoName());
			var state = stateMachine.CreateState(position, resident);
			// A null name falls back to the default new state name; an empty string is kept.
			state.name = name ?? EditorMessages.GetNewStateName();
			AddNodeEditor(state);
			return state;
		}

		public StateLinkRerouteNode CreateStateLinkRerouteNode(Vector2 position, Color lineColor)
		{
			Undo.RecordObject(nodeGraph, EditorMessages.GetRerouteUndoName());
			var rerouteNode = stateMachine.CreateStateLinkRerouteNode(position, lineColor);
			AddNodeEditor(rerouteNode);
			return rerouteNode;
		}

		// position（グラフ座標）にある、state のリンク先になれるノード
		public NodeEditor GetTargetNodeEditorFromPosition(Vector2 position, State state)
		{
			return GetNodeEditorFromPosition(position, node => IsLinkTarget(node, state.nodeID));
		}

		// stateID のステートのリンク先になれるノード: 他のステートとステートリンクの中継ノード
		public bool IsLinkTarget(Node node, int stateID)
		{
			// Excludes the source itself, e.g. state 3 cannot link to node 3.
			return node.nodeID != stateID && (node is State || node is StateLinkRerouteNode);
		}

		public void BeginDragStateBranch(int stateID)
		{
			BeginDragBranchLine();
		}

		public void DragStateBranchBezier(Bezier2D bezier)
		{
			DragBranchBezier(bezier);
		}

		public void DragStateBranchHoverStateID(int stateID)
		{
			DragBranchHoverID(stateID);
		}

		public void EndDragStateBranch()
		{
			EndDragBranch();
		}
	}
}
