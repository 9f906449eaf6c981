/*
 * Opens a node graph in an editor window made of a side panel and a graph view inside a split
 * view. Each call to Open rebuilds the window's content. It clears the old content, picks a
 * behaviour tree or state machine graph editor by the graph's type, and builds the side panel from
 * a hierarchy tree, a drag slider and a minimap. LayoutPanes runs when the side panel's geometry
 * changes and when the slider's value changes. It places the graph view to the right of the panel
 * and stacks the panes from the bottom up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Arbor;
using Arbor.BehaviourTree;
using ArborEditor.BehaviourTree;
using ArborEditor.IMGUI.Controls;
using ArborEditor.UIElements;
using ArborEditor.UnityEditorBridge.UIElements.Extensions;
using BranchDrag;
using Manipulators;
using PropertyCache;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;

namespace ArborEditor
{
	// Arbor のエディタウィンドウ
	public sealed class ArborEditorWindow : EditorWindow
	{
		private const float kSidePanelWidth = 200f;
		private const float kSidePanelMinWidth = 150f;
		private const float kSidePanelMaxWidth = 400f;
		private const float kDragSliderHeight = 8f;
		private const float kMinimapHeight = 150f;
		private const float kMinimapMinHeight = 100f;
		private const float kMinimapMaxHeight = 300f;

		private VisualElement m_SidePanel;
		private TreeView m_TreeView;
		private DragSlider m_DragSlider;
		private MinimapView m_MinimapView;

		public GraphView graphView { get; private set; }

		// グラフを開く
		public static ArborEditorWindow Open(NodeGraph graph)
		{
			var window = GetWindow<ArborEditorWindow>();

			// GetWindow can return a window that is already open, so items from an earlier Open
			// are cleared before the content is rebuilt.
			window.m_TreeView?.SetItems(Array.Empty<TreeViewItem>());
			window.rootVisualElement.Clear();
			window.graphView = new GraphView();
			// Any graph that is not a behaviour tree gets the state machine editor.
			NodeGraphEditor graphEditor = graph is BehaviourTreeInternal ? new BehaviourTreeGraphEditor() : new StateMachineGraphEditor();
			graphEditor.Initialize(window.graphView, graph);

			// サイドパネル: グラフの階層、ドラッグスライダーとその値の高さのミニマップ
			window.m_TreeView = new TreeView();
			window.m_TreeView.SetItems(CreateGraphTreeItems(graph));
			// A rename writes the new name to the graph, which raises onChangedGraphName when the
			// name differs.
			window.m_TreeView.onRenameEnded += (item, name) => ((GraphTreeItem)item).GetGraph().graphName = name;
			window.m_DragSlider = new DragSlider(kMinimapHeight, kMinimapMinHeight, kMinimapMaxHeight);
			window.m_DragSlider.RegisterCallback<ChangeEvent<float>>(window.LayoutPanes);
			window.m_MinimapView = new MinimapView(graphEditor);
			window.m_SidePanel = new VisualElement();
			window.m_SidePanel.style.minWidth = kSidePanelMinWidth;
			window.m_SidePanel.style.maxWidth = kSidePanelMaxWidth;
			window.m_SidePanel.Add(window.m_TreeView);
			window.m_SidePanel.Add(window.m_DragSlider);
			window.m_SidePanel.Add(window.m_MinimapView);
			window.m_SidePanel.RegisterCallback<GeometryChangedEvent>(window.LayoutPanes);

			var splitView = new SplitView(FlexDirection.Row);
			splitView.Add(window.m_SidePanel);
			splitView.Add(window.graphView);
			window.rootVisualElement.Add(splitView);
			// Sets the initial layout before any layout event runs; the side panel starts 200
			// wide.
			splitView.SetLayout(new Rect(Vector2.zero, window.position.size));
			window.m_SidePanel.SetLayout(new Rect(0f, 0f, kSidePanelWidth, window.position.height));

			window.Show();
			return window;
		}

		// 開いたグラフと、そのステートの振る舞いのうち子のグラフを持つもの
		private static List<TreeViewItem> CreateGraphTreeItems(NodeGraph graph)
		{
			// The root item has ID 0 and each sub-graph item takes the current list count as its
			// ID, so IDs run 1, 2 and so on in order.
			var items = new List<TreeViewItem> { new GraphTreeItem(0, new TargetRef(graph), graph) };
			// Only the behaviours of State nodes are scanned, and only one level deep, so a
			// behaviour tree graph yields just the root item.
			foreach (var behaviour in graph.nodes.OfType<State>().SelectMany(state => state.behaviours))
			{
				if (behaviour is ISubGraphBehaviour subGraphBehaviour)
				{
					items.Add(new SubGraphTreeItem(items.Count, new TargetRef(behaviour), subGraphBehaviour));
				}
			}
			return items;
		}

		private void OnDestroy()
		{
			m_TreeView?.SetItems(Array.Empty<TreeViewItem>());
		}

		// サイドパネルの幅の残りがグラフビュー。ミニマップは下端から、スライダーはその上、階層はその上の残り
		private void LayoutPanes(EventBase e)
		{
			var sidePanelRect = m_SidePanel.layout;
			graphView.SetLayout(Rect.MinMaxRect(sidePanelRect.xMax, 0f, position.width, position.height));

			// A negative slider value counts as height 0 and hides the minimap. Example: with a
			// panel height of 600 and a slider value of 150, the minimap spans 450–600, the slider
			// 442–450 and the tree 0–442.
			var minimapHeight = Mathf.Max(m_DragSlider.value, 0f);
			m_MinimapView.visible = m_DragSlider.value > 0f;
			m_MinimapView.SetLayout(new Rect(0f, sidePanelRect.height - minimapHeight, sidePanelRect.width, minimapHeight));
			m_DragSlider.SetLayout(new Rect(0f, sidePanelRect.height - minimapHeight - kDragSliderHeight, sidePanelRect.width, kDragSliderHeight));
			m_TreeView.SetLayout(new Rect(0f, 0f, sidePanelRect.width, m_DragSlider.layout.y));
		}
	}
}
