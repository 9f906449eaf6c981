using PropertyCache;

namespace BranchDrag
{
    internal partial class GraphTreeItem
    {
        private TargetRef biw;
        private Arbor.NodeGraph bix;
    }
}
