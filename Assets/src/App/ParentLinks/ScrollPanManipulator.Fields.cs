/*
 * Holds the state of a drag manipulator: a speed, the target element, a callback that takes a
 * Vector2, and the last drag position.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace App.ParentLinks
{
    internal sealed partial class ScrollPanManipulator
    {
        private readonly float m_DragSpeed;
        private readonly VisualElement m_DragTarget;
        private readonly System.Action<Vector2> m_DragHandler;
        private Vector2 m_DragPosition;
    }
}
