/*
 * Tree item for a graph owned by a sub-graph behaviour. The base item is built from the
 * behaviour's sub-graph, and the behaviour is kept so that IsLocked can report it.
 */
using Arbor;
using ArborEditor.IMGUI.Controls;
using BranchDrag;
using PropertyCache;
using UnityEngine;

namespace Manipulators
{
    internal partial class SubGraphTreeItem : GraphTreeItem
    {
        public ISubGraphBehaviour GetSubGraphBehaviour()
        {
            return m_SubGraphBehaviour;
        }

        private void SetSubGraphBehaviour(ISubGraphBehaviour subGraphBehaviour)
        {
            m_SubGraphBehaviour = subGraphBehaviour;
        }

        public override bool IsLocked()
        {
            // An external sub-graph counts as locked, which makes the inherited renamable property
            // false.
            return GetSubGraphBehaviour().isExternal;
        }

        public SubGraphTreeItem(int id, TargetRef target, ISubGraphBehaviour subGraphBehaviour)
            : base(id, target, subGraphBehaviour.GetSubGraph())
        {
            SetSubGraphBehaviour(subGraphBehaviour);
        }
    }
}
