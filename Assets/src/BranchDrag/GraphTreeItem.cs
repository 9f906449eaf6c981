/*
 * Tree view row that shows a node graph's name and keeps that name current. The constructor
 * subscribes to the graph's name-change event so the display name follows renames, and Dispose
 * removes that subscription. Renaming is allowed only while the graph lacks the NotEditable hide
 * flag and the item reports itself unlocked.
 */
using ArborEditor.IMGUI.Controls;
using PropertyCache;

namespace BranchDrag
{
    internal partial class GraphTreeItem : TreeViewItem
    {
        public TargetRef GetTarget()
        {
            return m_Target;
        }

        private void SetTarget(TargetRef target)
        {
            m_Target = target;
        }

        public Arbor.NodeGraph GetGraph()
        {
            return m_Graph;
        }

        private void SetGraph(Arbor.NodeGraph graph)
        {
            m_Graph = graph;
        }

        public override bool renamable
        {
            get
            {
                // Both conditions must hold; subclasses restrict renaming further by overriding
                // IsLocked.
                return (GetGraph().hideFlags & UnityEngine.HideFlags.NotEditable) != UnityEngine.HideFlags.NotEditable && !IsLocked();
            }
        }

        public virtual bool IsLocked()
        {
            return false;
        }

        public GraphTreeItem(int id, TargetRef target, Arbor.NodeGraph graph)
            : base(id, graph.graphName, null)
        {
            SetTarget(target);
            SetGraph(graph);
            graph.onChangedGraphName += OnChangedGraphName;
        }

        public override void Dispose()
        {
            base.Dispose();
            // ReferenceEquals bypasses Unity's overloaded null check, so the handler is still
            // removed from a graph object that has been destroyed but not released.
            if (!ReferenceEquals(GetGraph(), null))
            {
                GetGraph().onChangedGraphName -= OnChangedGraphName;
            }
        }

        private void OnChangedGraphName()
        {
            displayName = GetGraph().graphName;
        }
    }
}
