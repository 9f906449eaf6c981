/*
 * Lists, in a reused editor window, the nodes a state may link to, leaving out its current target.
 * Clicking an entry closes the window and then passes the chosen node editor to the callback.
 */
using System;
using Arbor;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;

namespace ArborEditor
{
	// リンク先を選ぶウィンドウ。stateID のステートのリンク先になれるノードを今のリンク先の他に並べ、選ぶと渡して閉じる
	internal sealed class StateLinkSelectorWindow : EditorWindow
	{
		public static StateLinkSelectorWindow instance => GetWindow<StateLinkSelectorWindow>();

		public void ShowWindow(StateMachineGraphEditor graphEditor, Rect position, int stateID, int currentStateID, Action<NodeEditor> onSelected)
		{
			// Moves the window to the given position but keeps its current size.
			this.position = new Rect(position.position, this.position.size);
			// Removes the previous list before rebuilding it.
			rootVisualElement.Clear();
			foreach (var nodeEditor in graphEditor.nodeEditors)
			{
				if (nodeEditor.nodeID == currentStateID || !graphEditor.IsLinkTarget(nodeEditor.node, stateID)) continue;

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
