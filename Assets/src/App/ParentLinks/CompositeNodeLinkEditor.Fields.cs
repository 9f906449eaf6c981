/*
 * Holds the composite node used by this partial link editor class.
 */
using Arbor.BehaviourTree;

namespace App.ParentLinks
{
    internal sealed partial class CompositeNodeLinkEditor
    {
        private CompositeNode m_CompositeNode;
    }
}
