// Stand-in for UnityEngine.UIElements.VisualElement (Unity can't be had here): a tree of elements with plain rects,
// transforms, class lists, mouse capture and event dispatch. There is no layout engine and nothing is drawn.
// An element joins a panel when it is added under a window's rootVisualElement: it gets AttachToPanelEvent
// and CustomStyleResolvedEvent, and DetachFromPanelEvent when it leaves.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Arbor.Assets")]

namespace UnityEngine.UIElements
{
    public enum PickingMode
    {
        Position,
        Ignore,
    }

    public interface ITransform
    {
        Vector3 position { get; set; }
        Vector3 scale { get; set; }
    }

    public class VisualElement : IEventHandler
    {
        sealed class Transform : ITransform
        {
            public Vector3 position { get; set; } = Vector3.zero;
            public Vector3 scale { get; set; } = Vector3.one;
        }

        sealed class Callback
        {
            public Type type;
            public Delegate callback;
            public TrickleDown trickleDown;
            public Action<EventBase> invoke;
        }

        static VisualElement s_MouseCapture;
        static readonly ICustomStyle s_CustomStyle = new EmptyCustomStyle();

        readonly List<VisualElement> m_Children = new List<VisualElement>();
        readonly List<string> m_ClassList = new List<string>();
        readonly List<Callback> m_Callbacks = new List<Callback>();
        Rect m_Layout;

        public VisualElement parent { get; private set; }
        public int childCount => m_Children.Count;
        public VisualElement this[int index] => m_Children[index];
        public ITransform transform { get; } = new Transform();
        public PickingMode pickingMode { get; set; }
        public bool visible { get; set; } = true;
        public string tooltip { get; set; }
        public ICustomStyle customStyle => s_CustomStyle;

        // a window's rootVisualElement
        internal bool isPanelRoot { get; set; }
        bool inPanel => isPanelRoot || (parent != null && parent.inPanel);
        public IStyle style { get; }
        public IResolvedStyle resolvedStyle => (IResolvedStyle)style;

        public VisualElement()
        {
            style = new InlineStyle(this);
        }

        // the bridge (Arbor.Assets) sets it, as Unity's internal setter
        public Rect layout
        {
            get => m_Layout;
            internal set
            {
                // The event goes out as soon as the rect changes, while Unity sends
                // GeometryChangedEvent after its layout pass.
                if (m_Layout == value) return;
                var oldRect = m_Layout;
                m_Layout = value;
                SendEvent(new GeometryChangedEvent { oldRect = oldRect, newRect = value });
            }
        }

        public Rect contentRect => new Rect(0f, 0f, m_Layout.width, m_Layout.height);
        public Rect paddingRect => contentRect;
        public Rect worldBound => LocalToWorld(contentRect);

        public void Add(VisualElement child)
        {
            child.RemoveFromHierarchy();
            child.parent = this;
            m_Children.Add(child);
            if (inPanel) child.SendPanelEvents(true);
        }

        /// <summary>
        /// An element that is not a child is ignored here, where Unity throws an ArgumentException.
        /// </summary>
        public void Remove(VisualElement child)
        {
            if (!m_Children.Remove(child)) return;
            child.parent = null;
            if (inPanel) child.SendPanelEvents(false);
        }

        // to the element and its descendants
        void SendPanelEvents(bool attach)
        {
            if (attach)
            {
                SendEvent(new AttachToPanelEvent());
                SendEvent(new CustomStyleResolvedEvent());
            }
            else
            {
                SendEvent(new DetachFromPanelEvent());
            }
            foreach (var child in m_Children.ToArray()) child.SendPanelEvents(attach);
        }

        public void RemoveFromHierarchy()
        {
            parent?.Remove(this);
        }

        public void Clear()
        {
            while (m_Children.Count > 0) Remove(m_Children[0]);
        }

        public void AddToClassList(string className)
        {
            if (!m_ClassList.Contains(className)) m_ClassList.Add(className);
        }

        public void RemoveFromClassList(string className)
        {
            m_ClassList.Remove(className);
        }

        public void EnableInClassList(string className, bool enable)
        {
            if (enable) AddToClassList(className);
            else RemoveFromClassList(className);
        }

        public bool ClassListContains(string className) => m_ClassList.Contains(className);

        // this element or the first descendant with the class
        public VisualElement Q(string className) => Find(element => element.ClassListContains(className));

        // this element or the first descendant of the type
        public T Q<T>() where T : VisualElement => (T)Find(element => element is T);

        /// <summary>
        /// Q(string) matches a class name through this, whereas Unity's Q with a single string
        /// matches the element's name.
        /// </summary>
        VisualElement Find(Predicate<VisualElement> match)
        {
            if (match(this)) return this;
            foreach (var child in m_Children)
            {
                var found = child.Find(match);
                if (found != null) return found;
            }
            return null;
        }

        public T GetFirstOfType<T>() where T : class
        {
            for (var element = this; element != null; element = element.parent)
            {
                if (element is T found) return found;
            }
            return null;
        }

        Vector2 ToParent(Vector2 point)
        {
            return new Vector2(m_Layout.x + transform.position.x + point.x * transform.scale.x,
                m_Layout.y + transform.position.y + point.y * transform.scale.y);
        }

        Vector2 FromParent(Vector2 point)
        {
            return new Vector2((point.x - m_Layout.x - transform.position.x) / transform.scale.x,
                (point.y - m_Layout.y - transform.position.y) / transform.scale.y);
        }

        public Vector2 LocalToWorld(Vector2 point)
        {
            for (var element = this; element != null; element = element.parent)
            {
                point = element.ToParent(point);
            }
            return point;
        }

        public Vector2 WorldToLocal(Vector2 point)
        {
            return FromParent(parent != null ? parent.WorldToLocal(point) : point);
        }

        public Rect LocalToWorld(Rect rect)
        {
            var min = LocalToWorld(rect.min);
            var max = LocalToWorld(rect.max);
            return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
        }

        public Rect WorldToLocal(Rect rect)
        {
            var min = WorldToLocal(rect.min);
            var max = WorldToLocal(rect.max);
            return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
        }

        public Vector2 ChangeCoordinatesTo(VisualElement dest, Vector2 point) => dest.WorldToLocal(LocalToWorld(point));

        public Rect ChangeCoordinatesTo(VisualElement dest, Rect rect) => dest.WorldToLocal(LocalToWorld(rect));

        public void RegisterCallback<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown) where TEventType : EventBase<TEventType>, new()
        {
            // A callback registered twice is kept twice and runs twice here, whereas Unity
            // registers it only once.
            m_Callbacks.Add(new Callback { type = typeof(TEventType), callback = callback, trickleDown = useTrickleDown, invoke = e => callback((TEventType)e) });
        }

        public void UnregisterCallback<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown) where TEventType : EventBase<TEventType>, new()
        {
            m_Callbacks.RemoveAll(c => c.type == typeof(TEventType) && c.callback.Equals(callback) && c.trickleDown == useTrickleDown);
        }

        /// <summary>
        /// Only the previous holder gets MouseCaptureOutEvent, and the new holder gets no
        /// MouseCaptureEvent as it would in Unity.
        /// </summary>
        public void CaptureMouse()
        {
            if (s_MouseCapture == this) return;
            var oldCapture = s_MouseCapture;
            s_MouseCapture = this;
            oldCapture?.SendEvent(new MouseCaptureOutEvent());
        }

        public void ReleaseMouse()
        {
            if (s_MouseCapture != this) return;
            s_MouseCapture = null;
            SendEvent(new MouseCaptureOutEvent());
        }

        public bool HasMouseCapture() => s_MouseCapture == this;

        // the host's dispatch: mouse and key events go to the capture holder if any;
        // the event walks root → target (TrickleDown), the target, then target → root (BubbleUp)
        public void SendEvent(EventBase e)
        {
            // Keyboard events follow mouse capture here, while Unity sends them to the focused
            // element.
            var target = (e is IMouseEvent || e is IKeyboardEvent) && s_MouseCapture != null ? s_MouseCapture : this;
            e.target = target;

            var path = new List<VisualElement>();
            if (e.propagates)
            {
                for (var element = target.parent; element != null; element = element.parent) path.Add(element);
            }

            for (int i = path.Count - 1; i >= 0 && !e.isPropagationStopped; i--)
            {
                path[i].InvokeCallbacks(e, PropagationPhase.TrickleDown);
            }
            if (!e.isPropagationStopped)
            {
                target.InvokeCallbacks(e, PropagationPhase.AtTarget);
            }
            for (int i = 0; i < path.Count && !e.isPropagationStopped; i++)
            {
                path[i].InvokeCallbacks(e, PropagationPhase.BubbleUp);
            }

            e.currentTarget = null;
            e.propagationPhase = PropagationPhase.None;
        }

        void InvokeCallbacks(EventBase e, PropagationPhase phase)
        {
            e.currentTarget = this;
            e.propagationPhase = phase;
            foreach (var callback in m_Callbacks.ToArray())
            {
                if (callback.type != e.GetType()) continue;
                if (phase != PropagationPhase.AtTarget && (callback.trickleDown == TrickleDown.TrickleDown) != (phase == PropagationPhase.TrickleDown)) continue;
                callback.invoke(e);
            }
        }
    }

    public class Label : VisualElement
    {
        public string text { get; set; }

        public Label(string text = "")
        {
            this.text = text;
        }
    }

    // the host sets value as a user types
    public class TextField : VisualElement
    {
        /// <summary>
        /// Setting value sends no ChangeEvent here, unlike Unity's TextField.
        /// </summary>
        public string value { get; set; }
    }

    public class Image : VisualElement
    {
        public Texture image { get; set; }
    }

    // nothing is drawn here
    public class ImmediateModeElement : VisualElement
    {
    }

    public interface INotifyValueChanged<T>
    {
        T value { get; set; }
        void SetValueWithoutNotify(T newValue);
    }
}
