/*
 * Base graph that owns the node list and the data branches. AddNode gives each node a rising ID
 * starting at 1, and GetNodeFromID searches the list linearly for that ID. ConnectDataBranch keeps
 * each input slot to at most one branch by removing the old branch first. DisconnectDataBranch
 * clears the slot's reference before it drops the branch from the list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Arbor
{
	// ノードのグラフ
	public class NodeGraph : MonoBehaviour
	{
		protected const float kRerouteNodeSize = 32f;

		private readonly List<Node> m_Nodes = new List<Node>();
		private readonly List<DataBranch> m_DataBranches = new List<DataBranch>();
		private int m_NextNodeID = 1;
		private string m_GraphName;

		public event Action onChangedGraphName;

		// グラフの名前。変わったら onChangedGraphName を呼ぶ
		public string graphName
		{
			get => m_GraphName;
			set
			{
				// Setting the same name returns early, so onChangedGraphName fires only when the
				// name changes.
				if (m_GraphName == value) return;
				m_GraphName = value;
				onChangedGraphName?.Invoke();
			}
		}

		public IReadOnlyList<Node> nodes => m_Nodes;
		public IReadOnlyList<DataBranch> dataBranches => m_DataBranches;

		protected void AddNode(Node node)
		{
			node.nodeID = m_NextNodeID++;
			m_Nodes.Add(node);
		}

		public Node GetNodeFromID(int nodeID)
		{
			// Returns null for an unknown ID.
			return m_Nodes.Find(node => node.nodeID == nodeID);
		}

		public DataBranchRerouteNode CreateDataBranchRerouteNode(Vector2 position, Type type)
		{
			var rerouteNode = new DataBranchRerouteNode { position = new Rect(position.x, position.y, kRerouteNodeSize, kRerouteNodeSize) };
			rerouteNode.link.type = type;
			AddNode(rerouteNode);
			return rerouteNode;
		}

		// outputSlot から inputSlot へデータの枝をつなぐ
		public DataBranch ConnectDataBranch(int inNodeID, InputSlotBase inputSlot, int outNodeID, DataSlot outputSlot)
		{
			// A new branch replaces any branch the input slot already has, rather than adding to
			// it.
			if (inputSlot.branch != null) DisconnectDataBranch(inputSlot.branch);
			var branch = new DataBranch { inNodeID = inNodeID, inputSlot = inputSlot, outNodeID = outNodeID, outputSlot = outputSlot };
			inputSlot.branch = branch;
			m_DataBranches.Add(branch);
			return branch;
		}

		public void DisconnectDataBranch(DataBranch branch)
		{
			branch.inputSlot.branch = null;
			m_DataBranches.Remove(branch);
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
