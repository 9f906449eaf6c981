/*
 * Builds the editor for an action node, titled with its behaviour's type name, with a parent link
 * slot and no child link slot.
 */
using App.ParentLinks;
using Arbor;
using Arbor.BehaviourTree;

namespace ArborEditor.BehaviourTree.UIElements
{
	// アクションノードのエディタ。親へのリンクスロットを持つ
	public sealed class ActionNodeEditor : TreeNodeBaseEditor
	{
		public ActionNodeEditor(NodeGraphEditor graphEditor, Node node)
			: base(graphEditor, node, ((ActionNode)node).behaviour.GetType().Name)
		{
			SetLinkElements(new ParentLinkElement(this), null);
		}
	}
}
