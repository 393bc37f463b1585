// Stand-in for Unity's UI Toolkit: events, callbacks, manipulators and mouse capture.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    /// <summary>
    /// Imitates UI Toolkit's events, per-element callback lists, mouse capture and manipulators:
    /// events come from the GetPooled factories, an element's CallbackRegistry runs the callbacks
    /// for one phase, and a Manipulator registers its callbacks when its target is set and removes
    /// them when the target changes or is cleared.
    /// </summary>
    public delegate void EventCallback<in TEventType>(TEventType evt);

    public enum TrickleDown { NoTrickleDown = 0, TrickleDown = 1 }
    public enum PropagationPhase { None, TrickleDown, AtTarget, BubbleUp }
    public enum MouseButton { LeftMouse = 0, RightMouse = 1, MiddleMouse = 2 }

    public interface IEventHandler { }

    public abstract class EventBase : IDisposable
    {
        public IEventHandler target { get; internal set; }
        public IEventHandler currentTarget { get; internal set; }
        public PropagationPhase propagationPhase { get; internal set; }
        public bool isPropagationStopped { get; private set; }
        public bool isDefaultPrevented { get; private set; }

        /// <summary>True when the event goes through trickle-down and bubble-up, false when only its target gets it.</summary>
        internal virtual bool Propagates => true;
        internal virtual bool IsMouseEvent => false;

        public void StopPropagation() { isPropagationStopped = true; }
        /// <summary>
        /// Only the propagation flag is set in this stub, so the current element's remaining
        /// callbacks still run; Unity's StopImmediatePropagation also skips them.
        /// </summary>
        public void StopImmediatePropagation() { isPropagationStopped = true; }
        public void PreventDefault() { isDefaultPrevented = true; }
        public void Dispose() { }
    }

    public abstract class EventBase<T> : EventBase where T : EventBase<T>, new()
    {
        /// <summary>
        /// This stub always allocates a new event, and its Dispose is empty; in Unity, GetPooled
        /// takes the event from a pool and Dispose returns it there.
        /// </summary>
        public static T GetPooled() { return new T(); }
    }

    public interface IMouseEvent
    {
        Vector2 mousePosition { get; }
        Vector2 localMousePosition { get; }
        int button { get; }
    }

    public abstract class MouseEventBase<T> : EventBase<T>, IMouseEvent where T : MouseEventBase<T>, new()
    {
        public Vector2 mousePosition { get; protected set; }
        public Vector2 localMousePosition => currentTarget is VisualElement element ? mousePosition - element.worldBound.position : mousePosition;
        public int button { get; protected set; }
        public int clickCount { get; protected set; }
        public EventModifiers modifiers { get; protected set; }
        internal override bool IsMouseEvent => true;

        /// <summary>
        /// The delta argument is ignored in this stub; Unity's mouse events expose it as
        /// mouseDelta.
        /// </summary>
        public static T GetPooled(Vector2 mousePosition, int button = 0, int clickCount = 1, Vector2 delta = default, EventModifiers modifiers = EventModifiers.None)
        {
            var evt = GetPooled();
            evt.mousePosition = mousePosition;
            evt.button = button;
            evt.clickCount = clickCount;
            evt.modifiers = modifiers;
            return evt;
        }
    }

    public class MouseDownEvent : MouseEventBase<MouseDownEvent> { }
    public class MouseUpEvent : MouseEventBase<MouseUpEvent> { }
    public class MouseMoveEvent : MouseEventBase<MouseMoveEvent> { }
    public class MouseEnterEvent : MouseEventBase<MouseEnterEvent> { internal override bool Propagates => false; }
    public class MouseLeaveEvent : MouseEventBase<MouseLeaveEvent> { internal override bool Propagates => false; }
    public class DragUpdatedEvent : MouseEventBase<DragUpdatedEvent> { }
    public class DragPerformEvent : MouseEventBase<DragPerformEvent> { }

    public class WheelEvent : MouseEventBase<WheelEvent>
    {
        public Vector3 delta { get; private set; }
        public static WheelEvent GetPooled(Vector3 delta, Vector2 mousePosition)
        {
            var evt = GetPooled(mousePosition);
            evt.delta = delta;
            return evt;
        }
    }

    public class KeyDownEvent : EventBase<KeyDownEvent>
    {
        public char character { get; private set; }
        public KeyCode keyCode { get; private set; }
        public EventModifiers modifiers { get; private set; }

        public static KeyDownEvent GetPooled(char c, KeyCode keyCode, EventModifiers modifiers)
        {
            var evt = GetPooled();
            evt.character = c;
            evt.keyCode = keyCode;
            evt.modifiers = modifiers;
            return evt;
        }
    }

    public class ChangeEvent<T> : EventBase<ChangeEvent<T>>
    {
        public T previousValue { get; protected set; }
        public T newValue { get; protected set; }

        public static ChangeEvent<T> GetPooled(T previousValue, T newValue)
        {
            var evt = GetPooled();
            evt.previousValue = previousValue;
            evt.newValue = newValue;
            return evt;
        }
    }

    public class FocusInEvent : EventBase<FocusInEvent> { }
    public class FocusOutEvent : EventBase<FocusOutEvent> { }
    public class AttachToPanelEvent : EventBase<AttachToPanelEvent> { internal override bool Propagates => false; }
    public class DetachFromPanelEvent : EventBase<DetachFromPanelEvent> { internal override bool Propagates => false; }

    public class GeometryChangedEvent : EventBase<GeometryChangedEvent>
    {
        public Rect oldRect { get; private set; }
        public Rect newRect { get; private set; }
        internal override bool Propagates => false;

        public static GeometryChangedEvent GetPooled(Rect oldRect, Rect newRect)
        {
            var evt = GetPooled();
            evt.oldRect = oldRect;
            evt.newRect = newRect;
            return evt;
        }
    }

    /// <summary>Holds an element's callbacks by event type and phase.</summary>
    internal class CallbackRegistry
    {
        private struct Entry
        {
            public Type EventType;
            public Delegate Callback;
            public TrickleDown Phase;
            public Action<EventBase> Invoke;
        }

        private readonly List<Entry> m_Entries = new List<Entry>();

        public void Register<T>(EventCallback<T> callback, TrickleDown phase) where T : EventBase
        {
            foreach (var entry in m_Entries) {
                if (entry.EventType == typeof(T) && entry.Phase == phase && Equals(entry.Callback, callback)) { return; }
            }
            m_Entries.Add(new Entry { EventType = typeof(T), Callback = callback, Phase = phase, Invoke = evt => callback((T)evt) });
        }

        public void Unregister<T>(EventCallback<T> callback, TrickleDown phase) where T : EventBase
        {
            for (int i = 0; i < m_Entries.Count; ++i) {
                if (m_Entries[i].EventType == typeof(T) && m_Entries[i].Phase == phase && Equals(m_Entries[i].Callback, callback)) {
                    m_Entries.RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>Invokes the callbacks registered for the event type and the phase.</summary>
        public void Invoke(EventBase evt, TrickleDown phase)
        {
            var type = evt.GetType();
            foreach (var entry in m_Entries.ToArray()) {
                if (entry.Phase != phase || !entry.EventType.IsAssignableFrom(type)) { continue; }
                if (!m_Entries.Contains(entry)) { continue; }
                entry.Invoke(evt);
            }
        }
    }

    public struct ManipulatorActivationFilter
    {
        public MouseButton button;
        public EventModifiers modifiers;
        public int clickCount;

        /// <summary>
        /// Only the button is compared in this stub; Unity's filter also requires the modifiers
        /// and, when clickCount is above zero, a minimum click count.
        /// </summary>
        public bool Matches(IMouseEvent e) { return e != null && e.button == (int)button; }
    }

    public interface IManipulator
    {
        VisualElement target { get; set; }
    }

    public abstract class Manipulator : IManipulator
    {
        private VisualElement m_Target;

        protected abstract void RegisterCallbacksOnTarget();
        protected abstract void UnregisterCallbacksFromTarget();

        public VisualElement target
        {
            get => m_Target;
            set {
                if (m_Target != null) { UnregisterCallbacksFromTarget(); }
                m_Target = value;
                if (m_Target != null) { RegisterCallbacksOnTarget(); }
            }
        }
    }

    public abstract class MouseManipulator : Manipulator
    {
        public List<ManipulatorActivationFilter> activators { get; } = new List<ManipulatorActivationFilter>();

        protected bool CanStartManipulation(IMouseEvent e)
        {
            foreach (var activator in activators) {
                if (activator.Matches(e)) { return true; }
            }
            return false;
        }

        protected bool CanStopManipulation(IMouseEvent e) { return e != null && CanStartManipulation(e); }
    }

    public static class VisualElementExtensions
    {
        public static void AddManipulator(this VisualElement ele, IManipulator manipulator)
        {
            if (manipulator != null) { manipulator.target = ele; }
        }

        public static void RemoveManipulator(this VisualElement ele, IManipulator manipulator)
        {
            if (manipulator != null && manipulator.target == ele) { manipulator.target = null; }
        }
    }

    /// <summary>While an element holds the capture, mouse events go to it.</summary>
    public static class MouseCaptureController
    {
        internal static IEventHandler s_Captured;

        /// <summary>
        /// Capturing only records the handler in this stub; Unity also sends capture and
        /// capture-out events to the handlers involved.
        /// </summary>
        public static void CaptureMouse(this IEventHandler handler) { s_Captured = handler; }
        public static void ReleaseMouse(this IEventHandler handler) { if (s_Captured == handler) { s_Captured = null; } }
        public static bool HasMouseCapture(this IEventHandler handler) { return handler != null && s_Captured == handler; }
    }

    /// <summary>
    /// Unlike Unity's Clickable, this stub neither captures the mouse on press nor checks that the
    /// release falls inside the target, so a left-button up after a left-button down on the element
    /// invokes clicked.
    /// </summary>
    public class Clickable : Manipulator
    {
        private bool m_Active;

        public event Action clicked;

        public Clickable(Action handler) { clicked += handler; }

        protected override void RegisterCallbacksOnTarget()
        {
            target.RegisterCallback<MouseDownEvent>(OnMouseDown);
            target.RegisterCallback<MouseUpEvent>(OnMouseUp);
        }

        protected override void UnregisterCallbacksFromTarget()
        {
            target.UnregisterCallback<MouseDownEvent>(OnMouseDown);
            target.UnregisterCallback<MouseUpEvent>(OnMouseUp);
        }

        private void OnMouseDown(MouseDownEvent evt)
        {
            if (evt.button != 0) { return; }
            m_Active = true;
        }

        private void OnMouseUp(MouseUpEvent evt)
        {
            if (!m_Active || evt.button != 0) { return; }
            m_Active = false;
            clicked?.Invoke();
        }
    }
}
