/*
 * Resizes neighbouring children of a SplitView by dragging the splitter between them. Mouse-down,
 * caught on trickle-down, finds the splitter rect under the pointer and records the indices of the
 * pair on either side, in visual order. Each move then sets only the leading element's width in a
 * row, or its height in a column, limited by both elements' minimum sizes and the leading
 * element's maximum. Deactivation resets both indices to -1.
 */
using System;
using UnityEngine.UIElements;

namespace BranchDrag
{
    internal partial class SplitView : ImmediateModeElement
    {
        private sealed class SplitViewDragManipulator : ManipulatorBase
        {
            private int m_TargetLeftIndex;
            private int m_TargetRightIndex;
            private VisualElement[] m_SplitElements;

            /// <summary>
            /// Trickle-down lets the split view see the press before its children do, so a press on
            /// a splitter is taken before a child handles it.
            /// </summary>
            public SplitViewDragManipulator() : base(TrickleDownMode.TrickleDown)
            {
                m_TargetLeftIndex = -1;
                m_TargetRightIndex = -1;
                ManipulatorActivationFilter activator;
                activator = new ManipulatorActivationFilter();
                activator.button = MouseButton.LeftMouse;
                activators.Add(activator);
            }

            protected override void OnMouseDown(MouseDownEvent e)
            {
                // 親が横か縦かで、比較する座標を変更する
                var splitView = target as SplitView;
                var flexDirection = splitView.resolvedStyle.flexDirection;

                m_SplitElements = splitView.GetSplitElements();
                // The last element is skipped because a splitter rect belongs to each element that
                // has a neighbour after it.
                for (int i = 0; i < m_SplitElements.Length - 1; i++)
                {
                    var element = m_SplitElements[i];
                    var rect = splitView.GetSplitRect(element);

                    // There is no break, so if several splitter rects contain the point, the last
                    // one found wins.
                    if (rect.Contains(e.localMousePosition))
                    {
                        // 操作している要素を記録しておく
                        if (flexDirection == FlexDirection.RowReverse || flexDirection == FlexDirection.ColumnReverse)
                        {
                            // In a reversed direction the element at i+1 sits on the leading side:
                            // for i=1, the left index becomes 2 and the right index becomes 1.
                            m_TargetLeftIndex = (i + 1);
                            m_TargetRightIndex = i;
                        }
                        else
                        {
                            m_TargetLeftIndex = i;
                            m_TargetRightIndex = (i + 1);
                        }

                        e.StopPropagation();
                    }
                }
            }

            protected override void OnMouseMove(MouseMoveEvent e)
            {
                var splitView = target as SplitView;
                var left = m_SplitElements[m_TargetLeftIndex];
                var right = m_SplitElements[m_TargetRightIndex];
                var direction = splitView.resolvedStyle.flexDirection;

                if (SplitView.IsRow(direction))
                {
                    // An Auto minimum counts as 0.
                    var leftMinWidth = left.resolvedStyle.minWidth == StyleKeyword.Auto ? 0f : left.resolvedStyle.minWidth.value;
                    var rightMinWidth = right.resolvedStyle.minWidth == StyleKeyword.Auto ? 0f : right.resolvedStyle.minWidth.value;

                    // Example: left 200 wide at xMin 10, right 300 wide with a min of 100, and no
                    // max on the left, so the limit is 400. A mouse at x=500 is capped at 410,
                    // giving width 400. A mouse at x=5 gives -5, which is raised to the left
                    // element's minimum.
                    var maxWidth = left.layout.width + right.layout.width - rightMinWidth;
                    var prefVal = left.resolvedStyle.maxWidth.value <= 0f ? maxWidth : left.resolvedStyle.maxWidth.value;
                    var resultedX = Math.Min(e.localMousePosition.x, left.layout.xMin + prefVal);

                    // 横の場合は x、縦の場合は y を変更する
                    var width = resultedX - left.layout.xMin;
                    // Only the leading element's style is written; the neighbour is not touched
                    // here.
                    left.style.width = UnityEngine.Mathf.Max(width, leftMinWidth);
                }
                else
                {
                    var leftMinHeight = left.resolvedStyle.minHeight == StyleKeyword.Auto ? 0f : left.resolvedStyle.minHeight.value;
                    var rightMinHeight = right.resolvedStyle.minHeight == StyleKeyword.Auto ? 0f : right.resolvedStyle.minHeight.value;

                    var maxHeight = left.layout.height + right.layout.height - rightMinHeight;
                    // A max height of 0 or less counts as no max, so the combined height minus the
                    // neighbour's minimum is used.
                    var prefVal = left.resolvedStyle.maxHeight.value <= 0f
                                    ? maxHeight
                                    : left.resolvedStyle.maxHeight.value;
                    var resultedY = Math.Min(e.localMousePosition.y, left.layout.yMin + prefVal);

                    var height = resultedY - left.layout.yMin;
                    left.style.height = UnityEngine.Mathf.Max(height, leftMinHeight);
                }

                e.StopPropagation();
            }

            protected override void OnDeactivate()
            {
                base.OnDeactivate();

                m_TargetLeftIndex = -1;
                m_TargetRightIndex = -1;
            }
        }
    }
}
