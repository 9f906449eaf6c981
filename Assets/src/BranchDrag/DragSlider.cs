/*
 * Changes a DragSlider's value with a vertical drag. The sign of the value marks open (positive)
 * or folded (not positive). A drag of at least 6 pixels changes the value by the distance moved
 * upward, within the slider's limits. A shorter press counts as a click and flips the sign on
 * release.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace BranchDrag
{
    // 移動: ドラッグした分だけ値を変える
    // 折る/折らない: 閾値内でのドラッグ挙動などい違いがあるが、マウスボタンを離した時に実行する
    internal sealed partial class DragSlider : VisualElement, INotifyValueChanged<float>
    {
        private sealed class DragSliderManipulator : ManipulatorBase
        {
            Vector2 m_StartDragMousePosition;
            float m_OpenValue;
            bool m_IsMoved;

            public DragSliderManipulator()
            {
                activators.Add(new ManipulatorActivationFilter { button = MouseButton.LeftMouse });
            }

            protected override void OnMouseDown(MouseDownEvent e)
            {
                var dragSlider = target as DragSlider;

                m_StartDragMousePosition = (e.currentTarget as VisualElement).LocalToWorld(e.localMousePosition);


                // 現在タブが開いているか
                var openW = dragSlider.value;

                // A folded or zero value starts the drag from 0, so dragging up reopens from
                // nothing.
                m_OpenValue = openW > 0f
                    ? openW
                    : 0f;

                m_IsMoved = false;

                e.StopPropagation();
            }

            protected override void OnMouseMove(MouseMoveEvent e)
            {
                var dragSlider = target as DragSlider;

                var currentMousePosition = (e.currentTarget as VisualElement).LocalToWorld(e.localMousePosition);
                // Screen y grows downward, so moving up gives a positive number.
                var movePixelY = m_StartDragMousePosition.y - currentMousePosition.y;

                if (!m_IsMoved)
                {
                    // Once the 6-pixel threshold is passed, the flag stays set for the rest of the
                    // drag, even if the mouse comes back.
                    m_IsMoved = Mathf.Abs(movePixelY) >= 6f;
                }
                if (!m_IsMoved) return;

                // Example with min 40 and max 300, starting from 100: moving up 50 sets 150.
                // Moving down 70 gives 30, which is under min but not under 20, so the value is
                // left unchanged. Moving down 85 gives 15, which is under half of min, so the
                // value becomes -40 (folded).
                var newValue = Mathf.Clamp(m_OpenValue + movePixelY, 0f, dragSlider.GetMaxValue());
                if (newValue < dragSlider.GetMinValue())
                {
                    if (newValue < dragSlider.GetMinValue() / 2f)
                    {
                        dragSlider.value = -dragSlider.GetMinValue();
                    }
                }
                else
                {
                    dragSlider.value = newValue;
                }
            }

            protected override void OnMouseUp(MouseUpEvent e)
            {
                if (!m_IsMoved)
                {
                    // 折る/展開を反転させる
                    var dragSlider = target as DragSlider;
                    // Flips the sign: 120 becomes -120 and back again. A value of 0 stays 0.
                    dragSlider.value = -dragSlider.value;
                }
            }

            protected override void OnDeactivate()
            {
                base.OnDeactivate();

                m_IsMoved = false;
            }
        }

    }
}
