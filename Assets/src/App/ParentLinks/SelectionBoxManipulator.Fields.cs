/*
 * Holds the state of a selection box manipulator: the graph view, the area element, the action and
 * shift key flags, and the box's begin and end points.
 */
using ArborEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;

namespace App.ParentLinks
{
    internal sealed partial class SelectionBoxManipulator
    {
        private readonly GraphView graphView;
        private readonly VisualElement m_SelectArea;
        private bool m_ActionKey;
        private bool m_ShiftKey;
        private Vector2 m_BeginPosition;
        private Vector2 m_EndPosition;
    }
}
