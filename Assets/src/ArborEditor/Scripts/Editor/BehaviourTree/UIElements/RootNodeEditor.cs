/*
 * Builds the root node's editor with a message-supplied title, passing null for the parent slot so
 * it has only a child link editor.
 */
using App.ParentLinks;
using Arbor;
using c;

namespace ArborEditor.BehaviourTree.UIElements
{
	// ルートノードのエディタ。子へのリンクスロットを持つ
	public sealed class RootNodeEditor : TreeNodeBaseEditor
	{
		public RootNodeEditor(NodeGraphEditor graphEditor, Node node)
			: base(graphEditor, node, EditorMessages.GetRootNodeTitle())
		{
			SetLinkElements(null, new RootNodeLinkEditor(this));
		}
	}
}
