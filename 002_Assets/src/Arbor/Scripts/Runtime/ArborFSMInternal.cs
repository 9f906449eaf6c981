using UnityEngine;

namespace Arbor
{
	// ステートマシン
	public class ArborFSMInternal : NodeGraph
	{
		public State CreateState(Vector2 position)
		{
			var state = new State { position = new Rect(position.x, position.y, Node.defaultWidth, 100f) };
			AddNode(state);
			return state;
		}

		public State GetStateFromID(int stateID)
		{
			return GetNodeFromID(stateID) as State;
		}
	}

	// ステート
	public sealed class State : Node
	{
		public string name;
	}
}
