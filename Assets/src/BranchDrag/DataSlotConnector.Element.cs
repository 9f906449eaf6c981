/*
 * Shows the slot's name and creates a drag state that pairs the slot with its behaviour object.
 * The slot's stored rect is refreshed in graph coordinates whenever this element or its node's
 * element changes geometry. Output slots get no manipulator here; DataSlotDragState finds them
 * while hovering.
 */
using Arbor;
using ArborEditor;
using ArborEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;

namespace BranchDrag
{
    // 振る舞いの行のデータスロット。スロットのグラフ内の位置を保ち、入力スロットならドラッグで枝をつなぐ
    internal sealed partial class DataSlotConnector
    {
        private readonly DataSlotDragState m_DragState;

        public BehaviourEditor behaviourEditor { get; }

        public DataSlotConnector(BehaviourEditor behaviourEditor, DataSlot slot, string name)
        {
            this.behaviourEditor = behaviourEditor;
            m_DragState = new DataSlotDragState(behaviourEditor.behaviourObj, slot);
            Add(new Label(name));
            if (slot is InputSlotBase)
            {
                new DataBranchDragManipulator().target = this;
            }
            RegisterCallback<GeometryChangedEvent>(UpdateSlotPosition);
            behaviourEditor.nodeEditor.GetNodeElement().RegisterCallback<GeometryChangedEvent>(UpdateSlotPosition);
        }

        public DataSlotDragState GetDragState()
        {
            return m_DragState;
        }

        private void UpdateSlotPosition(GeometryChangedEvent e)
        {
            var graphView = behaviourEditor.nodeEditor.graphEditor.graphView;
            // Uses the padding rect: its origin is converted into graph space and its size is
            // kept, so hover tests in graph coordinates can hit it.
            m_DragState.GetSlot().position = new Rect(graphView.ElementToGraph(this, paddingRect.position), paddingRect.size);
        }
    }
}
