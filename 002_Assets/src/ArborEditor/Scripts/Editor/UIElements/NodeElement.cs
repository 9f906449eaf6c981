using UnityEngine.UIElements;

namespace ArborEditor.UIElements
{
	// グラフビューのノードの要素
	public sealed class NodeElement : VisualElement
	{
		public NodeEditor nodeEditor { get; }

		public NodeElement(NodeEditor nodeEditor)
		{
			this.nodeEditor = nodeEditor;
		}
	}
}
