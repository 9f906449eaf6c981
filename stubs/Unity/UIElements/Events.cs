// Stand-in for UnityEngine.UIElements events (Unity can't be had here): the host creates them and hands them to VisualElement.SendEvent.
using System;
using UnityEngine;

namespace UnityEngine.UIElements
{
    public enum PropagationPhase
    {
        None,
        TrickleDown,
        AtTarget,
        BubbleUp,
    }

    public enum TrickleDown
    {
        NoTrickleDown,
        TrickleDown,
    }

    public delegate void EventCallback<in TEventType>(TEventType evt);

    public interface IEventHandler
    {
        void SendEvent(EventBase e);
    }

    public abstract class EventBase : IDisposable
    {
        public IEventHandler target { get; internal set; }
        public IEventHandler currentTarget { get; internal set; }
        public PropagationPhase propagationPhase { get; internal set; }
        public bool isPropagationStopped { get; private set; }
        public Vector2 originalMousePosition { get; set; }

        // false: only the target receives it
        internal virtual bool propagates => true;

        public void StopPropagation()
        {
            isPropagationStopped = true;
        }

        // nothing is pooled here
        public void Dispose()
        {
        }

        // Control, or Command on macOS
        internal static bool IsActionKey(EventModifiers modifiers)
        {
            bool mac = Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXPlayer;
            return (modifiers & (mac ? EventModifiers.Command : EventModifiers.Control)) != 0;
        }
    }

    /// <summary>
    /// Empty here: Unity's generic event base also has a static GetPooled() and a per-type
    /// TypeId(), so in this stub events are made with new.
    /// </summary>
    public abstract class EventBase<T> : EventBase where T : EventBase<T>, new()
    {
    }

    public interface IMouseEvent
    {
        EventModifiers modifiers { get; }
        Vector2 mousePosition { get; }
        Vector2 localMousePosition { get; }
        int button { get; }
        bool shiftKey { get; }
        bool actionKey { get; }
    }

    public abstract class MouseEventBase<T> : EventBase<T>, IMouseEvent where T : MouseEventBase<T>, new()
    {
        // protected in Unity; settable here so that the host can make events
        public EventModifiers modifiers { get; set; }
        public Vector2 mousePosition { get; set; }
        public int button { get; set; }
        public int clickCount { get; set; } = 1;

        /// <summary>
        /// Makes a new event and copies only the modifiers, position and button, leaving clickCount
        /// at 1; Unity's takes the event from a pool and copies more of the trigger, such as its
        /// click count.
        /// </summary>
        public static T GetPooled(IMouseEvent triggerEvent)
        {
            return new T { modifiers = triggerEvent.modifiers, mousePosition = triggerEvent.mousePosition, button = triggerEvent.button };
        }

        public Vector2 localMousePosition => currentTarget is VisualElement element ? element.WorldToLocal(mousePosition) : mousePosition;

        public bool shiftKey => (modifiers & EventModifiers.Shift) != 0;
        public bool altKey => (modifiers & EventModifiers.Alt) != 0;
        public bool actionKey => IsActionKey(modifiers);
    }

    public sealed class ChangeEvent<T> : EventBase<ChangeEvent<T>>
    {
        public T previousValue { get; set; }
        public T newValue { get; set; }
    }

    public sealed class MouseDownEvent : MouseEventBase<MouseDownEvent> { }
    public sealed class MouseMoveEvent : MouseEventBase<MouseMoveEvent> { }
    public sealed class MouseUpEvent : MouseEventBase<MouseUpEvent> { }

    public sealed class ContextClickEvent : MouseEventBase<ContextClickEvent> { }

    public sealed class WheelEvent : MouseEventBase<WheelEvent>
    {
        public Vector3 delta { get; set; }
    }

    /// <summary>
    /// Empty in this stub; Unity's interface exposes the modifiers, key code and character.
    /// </summary>
    public interface IKeyboardEvent
    {
    }

    public abstract class KeyboardEventBase<T> : EventBase<T>, IKeyboardEvent where T : EventBase<T>, new()
    {
        public EventModifiers modifiers { get; set; }
        public KeyCode keyCode { get; set; }

        public bool shiftKey => (modifiers & EventModifiers.Shift) != 0;
        public bool actionKey => IsActionKey(modifiers);
    }

    public sealed class KeyDownEvent : KeyboardEventBase<KeyDownEvent> { }
    public sealed class KeyUpEvent : KeyboardEventBase<KeyUpEvent> { }

    public sealed class MouseCaptureOutEvent : EventBase<MouseCaptureOutEvent>
    {
        internal override bool propagates => false;
    }

    public sealed class GeometryChangedEvent : EventBase<GeometryChangedEvent>
    {
        public Rect oldRect { get; internal set; }
        public Rect newRect { get; internal set; }
        internal override bool propagates => false;
    }

    public abstract class PanelChangedEventBase<T> : EventBase<T> where T : EventBase<T>, new()
    {
        internal override bool propagates => false;
    }

    public sealed class AttachToPanelEvent : PanelChangedEventBase<AttachToPanelEvent> { }
    public sealed class DetachFromPanelEvent : PanelChangedEventBase<DetachFromPanelEvent> { }

    public sealed class CustomStyleResolvedEvent : EventBase<CustomStyleResolvedEvent>
    {
        internal override bool propagates => false;
    }
}
