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
                var boundableElement = target as DragSlider;

                m_StartDragMousePosition = (e.currentTarget as VisualElement).LocalToWorld(e.localMousePosition);


                // 現在タブが開いているか
                var openW = boundableElement.value;

                m_OpenValue = openW > 0f
                    ? openW
                    : 0f;

                m_IsMoved = false;

                e.StopPropagation();
            }

            protected override void OnMouseMove(MouseMoveEvent e)
            {
                var boundableElement = target as DragSlider;

                var currentMousePosition = (e.currentTarget as VisualElement).LocalToWorld(e.localMousePosition);
                var movePixelX = m_StartDragMousePosition.y - currentMousePosition.y;

                if (!m_IsMoved)
                {
                    m_IsMoved = Mathf.Abs(movePixelX) >= 6f;
                }
                if (!m_IsMoved) return;

                var newValue = Mathf.Clamp(m_OpenValue + movePixelX, 0f, boundableElement.GetMaxValue());
                if (newValue < boundableElement.GetMinValue())
                {
                    if (newValue < boundableElement.GetMinValue() / 2f)
                    {
                        boundableElement.value = -boundableElement.GetMinValue();
                    }
                }
                else
                {
                    boundableElement.value = newValue;
                }
            }

            protected override void OnMouseUp(MouseUpEvent e)
            {
                if (!m_IsMoved)
                {
                    // 折る/展開を反転させる
                    var boundableElement = target as DragSlider;
                    boundableElement.value = -boundableElement.value;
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
