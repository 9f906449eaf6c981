using System.Collections.Generic;
using Arbor;
using ArborEditor.UIElements;
using ArborEditor.UnityEditorBridge.UIElements.Extensions;

namespace ArborEditor
{
	// グラフのエディタ
	public abstract class NodeGraphEditor
	{
		private readonly List<NodeEditor> m_NodeEditors = new List<NodeEditor>();
		private readonly List<Node> m_Selection = new List<Node>();

		public GraphView graphView { get; private set; }
		public NodeGraph nodeGraph { get; private set; }
		public bool isSelectionChanged { get; set; }

		public IReadOnlyList<NodeEditor> nodeEditors => m_NodeEditors;
		public IReadOnlyList<Node> selection => m_Selection;

		public void Initialize(GraphView graphView, NodeGraph nodeGraph)
		{
			this.graphView = graphView;
			this.nodeGraph = nodeGraph;
			graphView.graphEditor = this;

			foreach (var node in nodeGraph.nodes)
			{
				var nodeEditor = CreateNodeEditor(node);
				m_NodeEditors.Add(nodeEditor);

				var nodeElement = nodeEditor.GetNodeElement();
				graphView.contentContainer.Add(nodeElement);
				nodeElement.SetLayout(nodeEditor.rect);
			}
		}

		protected abstract NodeEditor CreateNodeEditor(Node node);

		public NodeEditor GetNodeEditorFromID(int nodeID)
		{
			return m_NodeEditors.Find(nodeEditor => nodeEditor.nodeID == nodeID);
		}

		public bool IsSelection(Node node)
		{
			return m_Selection.Contains(node);
		}

		public void SetSelection(IEnumerable<Node> nodes)
		{
			m_Selection.Clear();
			m_Selection.AddRange(nodes);
		}

		public void ClearSelection()
		{
			m_Selection.Clear();
		}
	}
}
