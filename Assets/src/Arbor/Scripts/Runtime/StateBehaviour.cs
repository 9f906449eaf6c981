/*
 * Links a behaviour to its state machine and to the node ID of the state that owns it.
 */
using UnityEngine;

namespace Arbor
{
	// ステートの振る舞い。StateLink のフィールドが遷移先
	public class StateBehaviour : MonoBehaviour
	{
		public ArborFSMInternal stateMachine { get; internal set; }
		public int nodeID { get; internal set; }
	}
}
