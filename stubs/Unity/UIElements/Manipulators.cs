// Stand-in for UnityEngine.UIElements manipulators (Unity can't be had here).
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public enum MouseButton
    {
        LeftMouse = 0,
        RightMouse = 1,
        MiddleMouse = 2,
    }

    public struct ManipulatorActivationFilter
    {
        public MouseButton button;
        public EventModifiers modifiers;

        // the button and exactly these modifiers
        public bool Matches(IMouseEvent e)
        {
            // Unity's filter also has a clickCount that must match the event's when above zero;
            // this stub has no such field and never checks clicks.
            return e != null && e.button == (int)button && e.modifiers == modifiers;
        }
    }

    public abstract class Manipulator
    {
        VisualElement m_Target;

        public VisualElement target
        {
            get => m_Target;
            set
            {
                if (m_Target != null) UnregisterCallbacksFromTarget();
                m_Target = value;
                if (m_Target != null) RegisterCallbacksOnTarget();
            }
        }

        protected abstract void RegisterCallbacksOnTarget();
        protected abstract void UnregisterCallbacksFromTarget();
    }

    public abstract class MouseManipulator : Manipulator
    {
        ManipulatorActivationFilter m_CurrentActivator;

        public List<ManipulatorActivationFilter> activators { get; } = new List<ManipulatorActivationFilter>();

        protected bool CanStartManipulation(IMouseEvent e)
        {
            foreach (var activator in activators)
            {
                if (activator.Matches(e))
                {
                    m_CurrentActivator = activator;
                    return true;
                }
            }
            return false;
        }

        protected bool CanStopManipulation(IMouseEvent e)
        {
            return e != null && e.button == (int)m_CurrentActivator.button;
        }
    }

    public static class VisualElementExtensions
    {
        public static void AddManipulator(this VisualElement element, Manipulator manipulator)
        {
            manipulator.target = element;
        }
    }
}
