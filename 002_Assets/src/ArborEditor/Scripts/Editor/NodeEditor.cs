using Arbor;
using ArborEditor.UIElements;
using UnityEngine;

namespace ArborEditor
{
	// ノードのエディタ
	public class NodeEditor
	{
		private readonly NodeElement m_NodeElement;

		public NodeGraphEditor graphEditor { get; }
		public Node node { get; }
		public int nodeID => node.nodeID;

		// ノードの矩形（グラフ座標）
		public Rect rect => node.position;

		public NodeEditor(NodeGraphEditor graphEditor, Node node)
		{
			this.graphEditor = graphEditor;
			this.node = node;
			m_NodeElement = new NodeElement(this);
		}

		public NodeElement GetNodeElement()
		{
			return m_NodeElement;
		}

		// 選択判定に使う矩形（グラフ座標）
		public Rect GetSelectableRect()
		{
			return rect;
		}
	}
}
