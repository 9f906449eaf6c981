/*
 * A field that gives a tree item a sub-graph behaviour reference.
 */
using Arbor;

namespace Manipulators
{
    internal partial class SubGraphTreeItem
    {
        private ISubGraphBehaviour m_SubGraphBehaviour;
    }
}
