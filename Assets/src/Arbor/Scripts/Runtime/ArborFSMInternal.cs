/*
 * Defines the state machine graph and its nodes. ArborFSMInternal creates states and reroute
 * nodes, gives each one a rect at the requested position and registers it through AddNode, which
 * assigns its node ID. AddBehaviour stamps each new behaviour with its state's machine and node ID
 * at the moment it is added.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Arbor
{
	// ステートマシン
	public class ArborFSMInternal : NodeGraph
	{
		public State CreateState(Vector2 position, bool resident = false)
		{
			// Width is Node.defaultWidth and height is fixed, so a state created at (10,20) gets
			// the rect (10,20,300,100).
			var state = new State { position = new Rect(position.x, position.y, Node.defaultWidth, 100f), resident = resident, stateMachine = this };
			AddNode(state);
			return state;
		}

		public StateLinkRerouteNode CreateStateLinkRerouteNode(Vector2 position, Color lineColor)
		{
			var rerouteNode = new StateLinkRerouteNode { position = new Rect(position.x, position.y, kRerouteNodeSize, kRerouteNodeSize) };
			rerouteNode.link.lineColor = lineColor;
			AddNode(rerouteNode);
			return rerouteNode;
		}

		public State GetStateFromID(int stateID)
		{
			// Returns null when no node has this ID or when the node with this ID is not a State.
			return GetNodeFromID(stateID) as State;
		}
	}

	// ステート
	public sealed class State : Node
	{
		private readonly List<StateBehaviour> m_Behaviours = new List<StateBehaviour>();

		public string name;

		// 常駐ステート
		public bool resident;

		public ArborFSMInternal stateMachine { get; internal set; }

		public IReadOnlyList<StateBehaviour> behaviours => m_Behaviours;

		public T AddBehaviour<T>() where T : StateBehaviour, new()
		{
			var behaviour = new T { stateMachine = stateMachine, nodeID = nodeID };
			m_Behaviours.Add(behaviour);
			return behaviour;
		}
	}

	// ステートの遷移を中継するノード
	public sealed class StateLinkRerouteNode : Node
	{
		public readonly StateLink link = new StateLink();
	}
}
