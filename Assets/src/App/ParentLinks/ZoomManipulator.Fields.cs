/*
 * Holds the state of a zoom manipulator: a scale speed, the target element, a callback that takes
 * a position and a float, and the start, current and pivot positions.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace App.ParentLinks
{
    internal sealed partial class ZoomManipulator
    {
        private float m_ScaleSpeed;
        private readonly VisualElement m_DragTarget;
        private readonly System.Action<Vector2, float> m_DragHandler;
        private Vector2 m_StartPosition;
        private Vector2 m_CurrentPosition;
        private Vector2 m_PivotPosition;
    }
}
