using System.Collections.Generic;
using UnityEngine;

namespace Arbor
{
	// ノードのグラフ
	public class NodeGraph : MonoBehaviour
	{
		private readonly List<Node> m_Nodes = new List<Node>();
		private int m_NextNodeID = 1;

		public IReadOnlyList<Node> nodes => m_Nodes;

		protected void AddNode(Node node)
		{
			node.nodeID = m_NextNodeID++;
			m_Nodes.Add(node);
		}

		public Node GetNodeFromID(int nodeID)
		{
			return m_Nodes.Find(node => node.nodeID == nodeID);
		}
	}

	// グラフのノード
	public class Node
	{
		public const float defaultWidth = 300f;

		public int nodeID { get; internal set; }

		// グラフ内の矩形
		public Rect position;
	}
}
