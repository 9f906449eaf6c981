/*
 * Lays its children out along the given flex direction and puts a drag manipulator on itself. It
 * returns its children in order, and for any child it gives the 6-unit splitter strip after it.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace BranchDrag
{
    // 子要素を区切り線で分けて並べ、区切り線のドラッグで大きさを変える
    internal partial class SplitView
    {
        private const float kSplitterSize = 6f;

        public SplitView(FlexDirection flexDirection)
        {
            style.flexDirection = flexDirection;
            new SplitViewDragManipulator().target = this;
        }

        public VisualElement[] GetSplitElements()
        {
            var elements = new VisualElement[childCount];
            for (int i = 0; i < childCount; i++)
            {
                elements[i] = this[i];
            }
            return elements;
        }

        // element の後ろの区切り線
        public Rect GetSplitRect(VisualElement element)
        {
            var rect = element.layout;
            if (IsRow(resolvedStyle.flexDirection))
            {
                // The strip straddles the child's far edge. For a row child spanning x 0 to 100,
                // the splitter runs from x 97 to 103 over the child's full height; column layouts
                // do the same on y.
                return new Rect(rect.xMax - kSplitterSize * 0.5f, rect.y, kSplitterSize, rect.height);
            }
            return new Rect(rect.x, rect.yMax - kSplitterSize * 0.5f, rect.width, kSplitterSize);
        }

        public static bool IsRow(FlexDirection flexDirection)
        {
            return flexDirection == FlexDirection.Row || flexDirection == FlexDirection.RowReverse;
        }
    }
}
