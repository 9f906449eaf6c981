/*
 * Lets a behaviour expose a child graph. GetSubGraph on SubStateMachine returns the
 * subStateMachine field whatever isExternal is set to.
 */
namespace Arbor
{
	// 子のグラフを持つ振る舞い
	public interface ISubGraphBehaviour
	{
		// 子のグラフがこのグラフの外にある
		bool isExternal { get; }

		NodeGraph GetSubGraph();
	}

	// 子のステートマシンを持つステートの振る舞い。isExternal なら外のステートマシンを参照する
	public sealed class SubStateMachine : StateBehaviour, ISubGraphBehaviour
	{
		public ArborFSMInternal subStateMachine = new ArborFSMInternal();

		public bool isExternal { get; set; }

		public NodeGraph GetSubGraph()
		{
			return subStateMachine;
		}
	}
}
