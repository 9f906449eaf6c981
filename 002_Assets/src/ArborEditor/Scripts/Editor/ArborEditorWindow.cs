using Arbor;
using ArborEditor.UIElements;
using ArborEditor.UnityEditorBridge.UIElements.Extensions;
using UnityEditor;
using UnityEngine;

namespace ArborEditor
{
	// Arbor のエディタウィンドウ
	public sealed class ArborEditorWindow : EditorWindow
	{
		public GraphView graphView { get; private set; }

		// グラフを開く
		public static ArborEditorWindow Open(NodeGraph graph)
		{
			var window = GetWindow<ArborEditorWindow>();

			window.rootVisualElement.Clear();
			window.graphView = new GraphView();
			window.rootVisualElement.Add(window.graphView);
			window.graphView.SetLayout(new Rect(Vector2.zero, window.position.size));

			new StateMachineGraphEditor().Initialize(window.graphView, graph);

			window.Show();
			return window;
		}
	}
}
