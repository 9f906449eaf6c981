/*
 * Fields of a state link's view: its property key and default name, the icon, label and popup
 * button shown in it, and a marker with its line. A nested drag manipulator keeps its own marker,
 * line and target node editor. Both classes declare custom style colour properties.
 */
using ArborEditor;
using ArborEditor.UIElements;
using PropertyCache;
using UnityEngine;
using UnityEngine.UIElements;

namespace BranchDrag
{
    internal sealed partial class StateLinkView
    {
        private static readonly CustomStyleProperty<Color> s_DisconnectedColorProperty;
        private readonly SerializedPropertyKey m_PropertyKey;
        private readonly string m_DefaultName;
        private readonly Image m_TransitionTimingIcon;
        private readonly Label m_Label;
        private readonly PopupButton m_PopupButton;
        private readonly StateLinkDragManipulator m_DragManipulator;
        private readonly MarkerElement m_Marker;
        private readonly BezierElement m_MarkerLine;

        /// <summary>
        /// Gives the base class the key stored in this view.
        /// </summary>
        protected override SerializedPropertyKey propertyKey => m_PropertyKey;

        private sealed partial class StateLinkDragManipulator
        {
            private static readonly CustomStyleProperty<Color> s_DragLineColorProperty;
            private NodeEditor m_TargetNodeEditor;
            private readonly BezierElement m_DragMarkerLine;
            private readonly MarkerElement m_DragMarker;
            private bool m_WasActive;
        }
    }
}
