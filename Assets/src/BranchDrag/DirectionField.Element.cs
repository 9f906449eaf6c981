/*
 * Holds a 2D value and a border colour object that starts at a dark grey default, and attaches a
 * drag manipulator to itself. Assigning value sends a ChangeEvent carrying the old and new values,
 * while SetValueWithoutNotify only stores the value.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace BranchDrag
{
    // 方向（単位ベクトル）のフィールド。ドラッグで中心からマウスへの向きにする
    internal sealed partial class DirectionField
    {
        private static readonly Color s_DefaultBorderColor = new Color(0.1f, 0.1f, 0.1f);

        private Vector2 m_Value;

        // 枠の色（ドラッグ中は強調する）
        public BorderColor dragBorderColor { get; } = new BorderColor();

        public DirectionField()
        {
            dragBorderColor.Set(GetDefaultBorderColor());
            new DirectionDragManipulator(this).target = this;
        }

        public Vector2 value
        {
            get => m_Value;
            set
            {
                // Assigning an equal value sends nothing, so listeners see only real changes.
                if (m_Value == value) return;
                var e = new ChangeEvent<Vector2> { previousValue = m_Value, newValue = value };
                // The event is built before the value is stored, so it still holds the old value.
                SetValueWithoutNotify(value);
                SendEvent(e);
            }
        }

        public void SetValueWithoutNotify(Vector2 newValue)
        {
            m_Value = newValue;
        }

        public Color GetDefaultBorderColor()
        {
            return s_DefaultBorderColor;
        }

        public sealed class BorderColor
        {
            public Color color { get; private set; }

            public void Set(Color color)
            {
                this.color = color;
            }
        }
    }
}
