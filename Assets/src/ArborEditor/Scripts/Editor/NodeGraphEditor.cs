/*
 * Keeps one node editor per graph node and one line element per data branch, all placed in the
 * graph view's content container. Initialize must run first, as it sets the graph view and graph
 * every other method uses. Edits to branches and reroute nodes record undo on the graph before
 * changing it, then update the matching visuals. Any node element geometry change redraws all data
 * branch lines, and a node drag offsets the selection from positions saved at its start so Escape
 * can restore them.
 */
using System;
using System.Collections.Generic;
using Arbor;
using ArborEditor.UIElements;
using ArborEditor.UnityEditorBridge.UIElements.Extensions;
using c;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;
using Object = UnityEngine.Object;

namespace ArborEditor
{
	// グラフのエディタ
	public abstract class NodeGraphEditor
	{
		/// <summary>
		/// Order matters: later entries are added later to the container, and position lookups scan
		/// from the end.
		/// </summary>
		private readonly List<NodeEditor> m_NodeEditors = new List<NodeEditor>();
		private readonly List<Node> m_Selection = new List<Node>();
		/// <summary>
		/// Selected editors' rectangles at drag start; every drag step offsets these rather than
		/// current positions, so grid snapping does not accumulate.
		/// </summary>
		private readonly Dictionary<NodeEditor, Rect> m_DragNodePositions = new Dictionary<NodeEditor, Rect>();
		private Vector2 m_DragStartPosition;
		/// <summary>
		/// One reusable line shown while dragging a state or data link, added on begin and removed
		/// on end.
		/// </summary>
		private readonly BezierElement m_DragBranchLine = new BezierElement();
		/// <summary>
		/// Node editor highlighted as the drop target, or null for none.
		/// </summary>
		private NodeEditor m_DragHoverNodeEditor;
		/// <summary>
		/// Line element per connected branch, so disconnecting can remove the right one.
		/// </summary>
		private readonly Dictionary<DataBranch, BezierElement> m_DataBranchLines = new Dictionary<DataBranch, BezierElement>();

		public GraphView graphView { get; private set; }
		public NodeGraph nodeGraph { get; private set; }
		public bool isSelectionChanged { get; set; }
		public event EventCallback<GeometryChangedEvent> onNodeGeometryChanged;

		public IReadOnlyList<NodeEditor> nodeEditors => m_NodeEditors;
		public IReadOnlyList<Node> selection => m_Selection;

		public virtual void Initialize(GraphView graphView, NodeGraph nodeGraph)
		{
			this.graphView = graphView;
			this.nodeGraph = nodeGraph;
			// Back-reference lets the view reach the selection and node editors during rectangle
			// selection.
			graphView.graphEditor = this;

			foreach (var node in nodeGraph.nodes)
			{
				AddNodeEditor(node);
			}
			foreach (var branch in nodeGraph.dataBranches)
			{
				// Each added branch redraws all lines added so far, e.g. three branches give 1 + 2
				// + 3 = 6 line updates.
				AddDataBranchLine(branch);
			}
		}

		protected void AddNodeEditor(Node node)
		{
			// Data reroute nodes get their own editor in every graph type; other nodes go to the
			// subclass's CreateNodeEditor.
			var nodeEditor = node is DataBranchRerouteNode rerouteNode ? new DataBranchRerouteNodeEditor(this, rerouteNode) : CreateNodeEditor(node);
			m_NodeEditors.Add(nodeEditor);

			var nodeElement = nodeEditor.GetNodeElement();
			graphView.contentContainer.Add(nodeElement);
			// Moving or resizing any node element triggers OnNodeGeometryChanged, which redraws
			// the lines.
			nodeElement.RegisterCallback<GeometryChangedEvent>(OnNodeGeometryChanged);
			nodeElement.SetLayout(nodeEditor.rect);
		}

		// ノードが動いたら線を引き直す
		protected virtual void OnNodeGeometryChanged(GeometryChangedEvent e)
		{
			UpdateDataBranchLines();
			onNodeGeometryChanged?.Invoke(e);
		}

		protected abstract NodeEditor CreateNodeEditor(Node node);

		public NodeEditor GetNodeEditorFromID(int nodeID)
		{
			// Linear search that returns null when no editor matches, which DragBranchHoverID uses
			// to clear the highlight.
			return m_NodeEditors.Find(nodeEditor => nodeEditor.nodeID == nodeID);
		}

		public NodeEditor GetNodeEditor(Node node)
		{
			return m_NodeEditors.Find(nodeEditor => nodeEditor.node == node);
		}

		// position（グラフ座標）にある、match に合う一番上のノード
		protected NodeEditor GetNodeEditorFromPosition(Vector2 position, Predicate<Node> match)
		{
			// Scans from the end so the most recently added matching node wins where nodes
			// overlap.
			for (int i = m_NodeEditors.Count - 1; i >= 0; i--)
			{
				var nodeEditor = m_NodeEditors[i];
				if (match(nodeEditor.node) && nodeEditor.rect.Contains(position))
				{
					return nodeEditor;
				}
			}
			return null;
		}

		// 枝（リンク）のドラッグ中の線
		protected void BeginDragBranchLine()
		{
			graphView.contentContainer.Add(m_DragBranchLine);
		}

		public void DragBranchBezier(Bezier2D bezier)
		{
			m_DragBranchLine.SetBezier(bezier);
		}

		// ドロップ先になるノードを示す（0: なし）
		public void DragBranchHoverID(int nodeID)
		{
			// Removes the class from the previous target first, so at most one node carries the
			// hover class.
			m_DragHoverNodeEditor?.GetNodeElement().RemoveFromClassList(EditorMessages.GetDragHoverClassName());
			m_DragHoverNodeEditor = GetNodeEditorFromID(nodeID);
			m_DragHoverNodeEditor?.GetNodeElement().AddToClassList(EditorMessages.GetDragHoverClassName());
		}

		public int GetDragBranchHoverID()
		{
			return m_DragHoverNodeEditor != null ? m_DragHoverNodeEditor.nodeID : 0;
		}

		public void EndDragBranch()
		{
			DragBranchHoverID(0);
			m_DragBranchLine.RemoveFromHierarchy();
		}

		public DataBranch CreateDataBranch(int inNodeID, Object inBehaviour, InputSlotBase inputSlot, int outNodeID, Object outBehaviour, DataSlot outputSlot)
		{
			// Records the graph for undo before connecting, then adds a line element, which also
			// redraws all lines.
			Undo.RecordObject(nodeGraph, EditorMessages.GetConnectDataBranchUndoName());
			var branch = nodeGraph.ConnectDataBranch(inNodeID, inputSlot, outNodeID, outputSlot);
			AddDataBranchLine(branch);
			return branch;
		}

		public void DisconnectDataBranch(DataBranch branch)
		{
			Undo.RecordObject(nodeGraph, EditorMessages.GetDisconnectDataBranchUndoName());
			nodeGraph.DisconnectDataBranch(branch);
			// Removes the element and its entry so later redraws skip this branch.
			m_DataBranchLines[branch].RemoveFromHierarchy();
			m_DataBranchLines.Remove(branch);
		}

		public DataBranchRerouteNode CreateDataBranchRerouteNode(Vector2 position, Type type)
		{
			Undo.RecordObject(nodeGraph, EditorMessages.GetRerouteUndoName());
			var rerouteNode = nodeGraph.CreateDataBranchRerouteNode(position, type);
			AddNodeEditor(rerouteNode);
			return rerouteNode;
		}

		private void AddDataBranchLine(DataBranch branch)
		{
			var line = new BezierElement();
			// One line per branch; adding the same branch twice throws.
			m_DataBranchLines.Add(branch, line);
			graphView.contentContainer.Add(line);
			UpdateDataBranchLines();
		}

		// データの枝の線を両端のスロットの位置から引き直す。出力側はノードの右端（中継ノードは中心からその向き）、入力側はスロットの左端（Inside ではノードの左端）
		internal void UpdateDataBranchLines()
		{
			foreach (var pair in m_DataBranchLines)
			{
				var branch = pair.Key;
				var outNode = nodeGraph.GetNodeFromID(branch.outNodeID);
				var outputRect = branch.outputSlot.position;
				// Default start: the output node's right edge at the slot's vertical center, with
				// the tangent pointing 50 units right.
				var startPosition = new Vector2(outNode.position.xMax, outputRect.center.y);
				var startControl = startPosition + EditorGUITools.kBezierTangentOffset;
				if (outNode is DataBranchRerouteNode rerouteNode)
				{
					startPosition = outputRect.center;
					// A reroute node starts at its slot center and bends along its direction, e.g.
					// direction (0, 1) puts the control 50 units below the start.
					startControl = startPosition + rerouteNode.direction * EditorGUITools.kBezierTangentOffset.x;
				}
				var inputRect = branch.inputSlot.position;
				var endPosition = new Vector2(ArborSettings.dataSlotShowMode == DataSlotShowMode.Inside ? nodeGraph.GetNodeFromID(branch.inNodeID).position.x : inputRect.x, inputRect.center.y);
				// The curve is also stored on the branch; the end tangent points 50 units left.
				branch.lineBezier = new Bezier2D(startPosition, startControl, endPosition, endPosition - EditorGUITools.kBezierTangentOffset);
				pair.Value.SetBezier(branch.lineBezier);
			}
		}

		public void BeginDragDataBranch(int nodeID)
		{
			BeginDragBranchLine();
		}

		public void DragDataBranchBezier(Vector2 startPosition, Vector2 startControl, Vector2 endPosition, Vector2 endControl)
		{
			DragBranchBezier(new Bezier2D(startPosition, startControl, endPosition, endControl));
		}

		public void EndDragDataBranch()
		{
			EndDragBranch();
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

		// ノードのドラッグ開始。押したノードが未選択なら先に選択する（shiftKey: 選択に加える、actionKey: 選択から外す）
		public void OnBeginDragNodes(Node node, Vector2 graphPosition, bool actionKey, bool shiftKey, bool altKey)
		{
			// The action key removes the pressed node, and the drag still moves the nodes that
			// remain selected.
			if (actionKey)
			{
				m_Selection.Remove(node);
				isSelectionChanged = true;
			}
			else if (!IsSelection(node))
			{
				// Without shift a click on an unselected node makes it the only selection; with
				// shift it is added.
				if (!shiftKey)
				{
					m_Selection.Clear();
				}
				m_Selection.Add(node);
				isSelectionChanged = true;
			}

			// New undo group so every move of this drag undoes as one step.
			Undo.IncrementCurrentGroup();
			m_DragStartPosition = graphPosition;
			m_DragNodePositions.Clear();
			foreach (var nodeEditor in m_NodeEditors)
			{
				if (IsSelection(nodeEditor.node))
				{
					m_DragNodePositions.Add(nodeEditor, nodeEditor.rect);
				}
			}
		}

		// 選択ノードをマウスに合わせて動かす（グリッドに合わせる）
		public void OnDragNodes(Vector2 graphPosition)
		{
			Undo.RecordObject(nodeGraph, EditorMessages.GetMoveNodesUndoName());
			// E.g. start (100, 100) and mouse (123, 96) give delta (23, -4); a node at (40, 40)
			// goes to (63, 36) and snaps to (60, 40).
			var delta = graphPosition - m_DragStartPosition;
			foreach (var pair in m_DragNodePositions)
			{
				var rect = pair.Value;
				rect.position = EditorGUITools.SnapToGrid(rect.position + delta);
				pair.Key.SetPosition(rect);
			}
		}

		public void OnEndDragNodes(Vector2 screenPosition)
		{
			// Applies the final mouse position, converted from screen to graph coordinates, before
			// ending the drag.
			OnDragNodes(graphView.ScreenToGraph(screenPosition));
			OnEndDragNodes();
		}

		public void OnEndDragNodes()
		{
			// An empty snapshot makes a later OnEscapeDragNodes do nothing.
			m_DragNodePositions.Clear();
		}

		// ドラッグ前の位置に戻す
		public void OnEscapeDragNodes()
		{
			foreach (var pair in m_DragNodePositions)
			{
				// Restores each saved rectangle as it was, without snapping.
				pair.Key.SetPosition(pair.Value);
			}
			OnEndDragNodes();
		}
	}
}
