using Arbor;
using UnityEngine.UIElements;

namespace ArborEditor
{
	// ステートマシンのグラフエディタ
	public sealed class StateMachineGraphEditor : NodeGraphEditor
	{
		protected override NodeEditor CreateNodeEditor(Node node)
		{
			var nodeEditor = new NodeEditor(this, node);
			nodeEditor.GetNodeElement().Add(new Label(((State)node).name));
			return nodeEditor;
		}
	}
}
