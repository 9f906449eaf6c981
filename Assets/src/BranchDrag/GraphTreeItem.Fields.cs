/*
 * Fields that tie a tree item to a target reference and a node graph.
 */
using PropertyCache;

namespace BranchDrag
{
    internal partial class GraphTreeItem
    {
        private TargetRef m_Target;
        private Arbor.NodeGraph m_Graph;
    }
}
