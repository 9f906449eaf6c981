/*
 * Builds the editor for a composite node, titled with its behaviour's type name, with both a
 * parent link slot and a child link editor.
 */
using App.ParentLinks;
using Arbor;
using Arbor.BehaviourTree;

namespace ArborEditor.BehaviourTree.UIElements
{
	// コンポジットノードのエディタ。親へのリンクスロットと子へのリンクスロットを持つ
	public sealed class CompositeNodeEditor : TreeNodeBaseEditor
	{
		public CompositeNodeEditor(NodeGraphEditor graphEditor, Node node)
			: base(graphEditor, node, ((CompositeNode)node).behaviour.GetType().Name)
		{
			SetLinkElements(new ParentLinkElement(this), new CompositeNodeLinkEditor(this));
		}
	}
}
