using Arbor;

namespace Manipulators
{
    internal partial class SubGraphTreeItem
    {
        private ISubGraphBehaviour bjc;
    }
}
