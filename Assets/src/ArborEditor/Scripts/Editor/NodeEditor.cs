/*
 * Wraps one graph node for the editor: it holds the owning graph editor and the node, builds a
 * single NodeElement bound to itself, and exposes the node's stored position as its graph-space
 * rectangle. A resize is expected to call BeginResize once and then Resize for each step. Resize
 * records the node graph for undo and goes through SetPosition, so the stored position and the
 * element layout change together.
 */
using Arbor;
using ArborEditor.UIElements;
using ArborEditor.UnityEditorBridge.UIElements.Extensions;
using c;
using UnityEditor;
using UnityEngine;

namespace ArborEditor
{
	// ノードのエディタ
	public class NodeEditor
	{
		private const float kMinWidth = 150f;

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
			// The element is built once here and is handed out by GetNodeElement for the editor's
			// whole life.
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

		// ノード要素の座標をグラフ座標に
		public Vector2 NodeToGraphPoint(Vector2 position)
		{
			return rect.position + position;
		}

		public float GetMinWidth()
		{
			return kMinWidth;
		}

		// リサイズ開始（ひとつのアンドゥグループにまとめる）
		public void BeginResize()
		{
			Undo.IncrementCurrentGroup();
		}

		public void Resize(Rect rect)
		{
			Undo.RecordObject(graphEditor.nodeGraph, EditorMessages.GetResizeNodeUndoName());
			SetPosition(rect);
		}

		// ノードの矩形を変えて要素を合わせる
		internal void SetPosition(Rect rect)
		{
			node.position = rect;
			// The layout is updated right after the data, so the element never shows a rectangle
			// that differs from node.position.
			m_NodeElement.SetLayout(rect);
		}
	}
}
