/*
 * Base editor for behaviour tree nodes. It adds a title label to the node element and lays out the
 * parent and child link elements on each geometry change, skipping any link element that is null.
 * The slot position properties cast by node type, so parentLinkSlotPosition throws on a root and
 * childLinkSlotPosition throws on an action.
 */
using App.BranchLinks;
using Arbor;
using Arbor.BehaviourTree;
using ArborEditor.UnityEditorBridge.UIElements.Extensions;
using UnityEngine;
using UnityEngine.UIElements;

namespace ArborEditor.BehaviourTree
{
	// ビヘイビアツリーのノードのエディタ。親へのリンクスロットを上端、子へのリンクスロットを下端に置く
	public abstract class TreeNodeBaseEditor : NodeEditor
	{
		private const float kSlotHeight = 16f;
		private const float kSlotInset = 6f;

		internal BranchLinkElement parentLinkElement { get; private set; }
		internal BranchLinkElement childLinkElement { get; private set; }

		public TreeNodeBase treeNode => (TreeNodeBase)node;

		// スロットの矩形（グラフ座標）
		public Rect parentLinkSlotPosition => ((IParentLinkSlotHolder)treeNode).GetParentLinkSlot().position;
		public Rect childLinkSlotPosition => (treeNode is RootNode rootNode ? rootNode.GetChildLinkSlot() : (NodeLinkSlot)((CompositeNode)treeNode).GetChildrenLinkSlot()).position;

		protected TreeNodeBaseEditor(NodeGraphEditor graphEditor, Node node, string title)
			: base(graphEditor, node)
		{
			GetNodeElement().Add(new Label(title));
			GetNodeElement().RegisterCallback<GeometryChangedEvent>(LayoutSlots);
		}

		internal void SetLinkElements(BranchLinkElement parentLinkElement, BranchLinkElement childLinkElement)
		{
			this.parentLinkElement = parentLinkElement;
			this.childLinkElement = childLinkElement;
			foreach (var linkElement in new[] { parentLinkElement, childLinkElement })
			{
				if (linkElement != null) GetNodeElement().Add(linkElement);
			}
		}

		private void LayoutSlots(GeometryChangedEvent e)
		{
			var size = e.newRect.size;
			// Each slot is inset by 6 on every side and is 16 tall. Example: a node of size
			// 300x100 puts the parent slot at (6,6,288,16) and the child slot at (6,78,288,16).
			parentLinkElement?.SetLayout(new Rect(kSlotInset, kSlotInset, size.x - kSlotInset * 2f, kSlotHeight));
			childLinkElement?.SetLayout(new Rect(kSlotInset, size.y - kSlotInset - kSlotHeight, size.x - kSlotInset * 2f, kSlotHeight));
		}
	}
}
