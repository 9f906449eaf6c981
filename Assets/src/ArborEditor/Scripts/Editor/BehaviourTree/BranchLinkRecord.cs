/*
 * Pairs a branch with its Bezier line element. GetBranchCurve returns the branch's own curve
 * object, not a copy.
 */
using Arbor;
using Arbor.BehaviourTree;
using ArborEditor.UIElements;

namespace ArborEditor.BehaviourTree
{
	// 枝とグラフビューのその線
	public sealed class BranchLinkRecord
	{
		public NodeBranch branch { get; }

		internal BezierElement line { get; } = new BezierElement();

		public BranchLinkRecord(NodeBranch branch)
		{
			this.branch = branch;
		}

		public Bezier2D GetBranchCurve()
		{
			return branch.lineBezier;
		}
	}
}
