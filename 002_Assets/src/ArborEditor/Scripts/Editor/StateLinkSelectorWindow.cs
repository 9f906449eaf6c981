using System;
using Arbor;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;

namespace ArborEditor
{
	// リンク先を選ぶウィンドウ。今のリンク先の他のノードを並べ、選ぶと渡して閉じる
	internal sealed class StateLinkSelectorWindow : EditorWindow
	{
		public static StateLinkSelectorWindow bdm()
		{
			return GetWindow<StateLinkSelectorWindow>();
		}

		public void bdm(StateMachineGraphEditor graphEditor, Rect position, int currentStateID, Action<NodeEditor> onSelected)
		{
			this.position = new Rect(position.position, this.position.size);
			rootVisualElement.Clear();
			foreach (var nodeEditor in graphEditor.nodeEditors)
			{
				if (nodeEditor.nodeID == currentStateID) continue;

				var item = new Label(nodeEditor.node is State state ? state.name : EditorContents.reroute.text);
				item.RegisterCallback<MouseDownEvent>(e =>
				{
					Close();
					onSelected(nodeEditor);
				});
				rootVisualElement.Add(item);
			}
			Show();
		}
	}
}
