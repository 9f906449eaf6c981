/*
 * Stores a float value with min and max limits fixed at construction, and attaches a drag
 * manipulator to itself. Assigning a different value sends a ChangeEvent. The limits are only
 * returned by their getters, and nothing here clamps the value.
 */
using UnityEngine.UIElements;

namespace BranchDrag
{
    // 値は開いている大きさ。0 以下は折りたたみで、その符号を反転した値が開いた時の大きさ
    internal sealed partial class DragSlider
    {
        private readonly float m_MinValue;
        private readonly float m_MaxValue;
        private float m_Value;

        public DragSlider(float value, float minValue, float maxValue)
        {
            m_Value = value;
            m_MinValue = minValue;
            m_MaxValue = maxValue;
            new DragSliderManipulator().target = this;
        }

        public float value
        {
            get => m_Value;
            set
            {
                if (m_Value == value) return;
                var e = new ChangeEvent<float> { previousValue = m_Value, newValue = value };
                SetValueWithoutNotify(value);
                SendEvent(e);
            }
        }

        public void SetValueWithoutNotify(float newValue)
        {
            // Stores any value as it is, with no event and no range check.
            m_Value = newValue;
        }

        public float GetMinValue()
        {
            return m_MinValue;
        }

        public float GetMaxValue()
        {
            return m_MaxValue;
        }
    }
}
