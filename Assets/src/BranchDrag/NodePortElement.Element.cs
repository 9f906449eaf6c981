/*
 * An abstract port for behaviour tree links. Subclasses supply the linked node and the graph
 * editor, decide whether a drag or a link is allowed, link a parent to a child along a bezier, and
 * provide a fragment menu entry. Slot centres are rect centres.
 */
using Arbor;
using Arbor.BehaviourTree;
using ArborEditor.BehaviourTree;
using UnityEngine;
using UnityEngine.UIElements;

namespace BranchDrag
{
	// BranchLinkElement の別の版。派生するクラスはない
	abstract partial class NodePortElement
	{
		/// <summary>
		/// Bezier control points are offset 50 units along y.
		/// </summary>
		protected static readonly Vector2 linkControlOffset = new Vector2(0f, 50f);

		protected abstract TreeNodeBaseEditor link { get; }

		protected abstract bool isParentLink { get; }

		protected static Vector2 GetSlotCenter(Rect rect)
		{
			return rect.center;
		}

		protected abstract BehaviourTreeGraphEditor GetGraphEditor();

		protected abstract bool IsDraggable();

		protected abstract bool IsLinked(int nodeID);

		protected abstract void LinkNode(TreeNodeBase parentNode, TreeNodeBase childNode, Bezier2D bezier);

		protected abstract bool CanSetFragmentNode();

		protected abstract GUIContent GetFragmentMenuContent();

		protected abstract void OnSelectFragmentMenu();
	}
}
