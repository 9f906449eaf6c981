/*
 * Holds the root node and the branch used by this partial class.
 */
using Arbor.BehaviourTree;

namespace App.ParentLinks
{
    internal sealed partial class RootNodeLinkEditor
    {
        private RootNode m_RootNode;
        private NodeBranch m_NodeBranch;
    }
}
