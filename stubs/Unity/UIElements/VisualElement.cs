// Stand-in for Unity's UI Toolkit: the element tree, panels, event dispatch, focus and queries.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public interface IPanel
    {
        VisualElement visualTree { get; }
    }

    /// <summary>A panel holds a root; the editor host lays it out and runs its items every frame.</summary>
    public class Panel : IPanel
    {
        internal static readonly List<Panel> s_Panels = new List<Panel>();

        public VisualElement visualTree { get; }
        /// <summary>The room the root has, set by the window that owns the panel.</summary>
        internal Rect rect;

        public Panel(VisualElement root)
        {
            visualTree = root;
            s_Panels.Add(this);
            root.SetPanel(this);
        }

        public void Dispose()
        {
            s_Panels.Remove(this);
            visualTree.SetPanel(null);
        }
    }

    public class StyleSheet : ScriptableObject { }

    public class VisualElementStyleSheetSet
    {
        private readonly List<StyleSheet> m_Sheets = new List<StyleSheet>();
        public int count => m_Sheets.Count;
        public void Add(StyleSheet styleSheet)
        {
            if (styleSheet == null) { throw new ArgumentNullException(nameof(styleSheet)); }
            if (!m_Sheets.Contains(styleSheet)) { m_Sheets.Add(styleSheet); }
        }
        public bool Contains(StyleSheet styleSheet) { return m_Sheets.Contains(styleSheet); }
    }

    public class VisualElement : Focusable
    {
        private readonly List<VisualElement> m_Children = new List<VisualElement>();
        private readonly List<string> m_ClassList = new List<string>();
        private readonly CallbackRegistry m_Callbacks = new CallbackRegistry();
        private readonly InlineStyle m_Style = new InlineStyle();
        private bool m_EnabledSelf = true;
        internal Rect m_Layout;
        internal Rect m_WorldBound;

        public string name { get; set; } = string.Empty;
        public string tooltip { get; set; } = string.Empty;
        public object userData { get; set; }
        public VisualElement parent { get; private set; }
        public IPanel panel { get; private set; }
        public virtual VisualElement contentContainer => this;
        public IStyle style => m_Style;
        public IResolvedStyle resolvedStyle { get; }
        public ITransform transform { get; } = new ElementTransform();
        public VisualElementStyleSheetSet styleSheets { get; } = new VisualElementStyleSheetSet();
        public IVisualElementScheduler schedule { get; }
        public Rect layout => m_Layout;
        public Rect worldBound => m_WorldBound;
        public Rect contentRect => new Rect(0, 0, m_Layout.width, m_Layout.height);
        public bool enabledSelf => m_EnabledSelf;
        public bool enabledInHierarchy => m_EnabledSelf && (parent == null || parent.enabledInHierarchy);
        public int childCount => contentContainer == this ? m_Children.Count : contentContainer.childCount;
        internal List<VisualElement> HierarchyChildren => m_Children;

        public VisualElement()
        {
            resolvedStyle = new ResolvedStyle(this);
            schedule = new Scheduler(this);
        }

        public void Add(VisualElement child)
        {
            if (contentContainer != this) { contentContainer.Add(child); return; }
            HierarchyInsert(m_Children.Count, child);
        }

        public void Insert(int index, VisualElement child)
        {
            if (contentContainer != this) { contentContainer.Insert(index, child); return; }
            HierarchyInsert(index, child);
        }

        internal void HierarchyAdd(VisualElement child) { HierarchyInsert(m_Children.Count, child); }

        internal void HierarchyInsert(int index, VisualElement child)
        {
            if (child == null) { throw new ArgumentNullException(nameof(child)); }
            if (child.parent == this) {
                var current = m_Children.IndexOf(child);
                m_Children.RemoveAt(current);
                if (index > current) { index--; }
                m_Children.Insert(Math.Min(index, m_Children.Count), child);
                return;
            }
            child.RemoveFromHierarchy();
            m_Children.Insert(Math.Min(index, m_Children.Count), child);
            child.parent = this;
            child.SetPanel(panel);
        }

        public void Remove(VisualElement element)
        {
            if (contentContainer != this) { contentContainer.Remove(element); return; }
            if (element == null || element.parent != this) { throw new ArgumentException("This VisualElement is not my child"); }
            element.RemoveFromHierarchy();
        }

        public void RemoveAt(int index) { Remove(ElementAt(index)); }

        public void RemoveFromHierarchy()
        {
            if (parent == null) { return; }
            parent.m_Children.Remove(this);
            parent = null;
            SetPanel(null);
        }

        public void Clear()
        {
            if (contentContainer != this) { contentContainer.Clear(); return; }
            foreach (var child in m_Children.ToArray()) { child.RemoveFromHierarchy(); }
        }

        public VisualElement ElementAt(int index) { return contentContainer == this ? m_Children[index] : contentContainer.ElementAt(index); }

        public IEnumerable<VisualElement> Children() { return (contentContainer == this ? m_Children : contentContainer.m_Children).ToArray(); }

        public void BringToFront()
        {
            if (parent == null) { return; }
            parent.m_Children.Remove(this);
            parent.m_Children.Add(this);
        }

        /// <summary>Sets the panel of the subtree, sending detach then attach events as the subtree leaves or joins.</summary>
        internal void SetPanel(IPanel newPanel)
        {
            if (panel == newPanel) { return; }
            if (panel != null) {
                var detached = new List<VisualElement>();
                Collect(detached);
                foreach (var element in detached) { element.Dispatch(DetachFromPanelEvent.GetPooled()); }
                foreach (var element in detached) {
                    element.panel = null;
                    if (Focusable.s_Focused == element) { Focusable.s_Focused = null; }
                    if (MouseCaptureController.s_Captured == element) { MouseCaptureController.s_Captured = null; }
                }
            }
            if (newPanel != null) {
                var attached = new List<VisualElement>();
                Collect(attached);
                foreach (var element in attached) { element.panel = newPanel; }
                foreach (var element in attached) {
                    if (element.panel == newPanel) { element.Dispatch(AttachToPanelEvent.GetPooled()); }
                }
            }
        }

        internal void Collect(List<VisualElement> elements)
        {
            elements.Add(this);
            foreach (var child in m_Children.ToArray()) { child.Collect(elements); }
        }

        public void AddToClassList(string className) { if (!m_ClassList.Contains(className)) { m_ClassList.Add(className); } }
        public void RemoveFromClassList(string className) { m_ClassList.Remove(className); }
        public bool ClassListContains(string cls) { return m_ClassList.Contains(cls); }
        public IEnumerable<string> GetClasses() { return m_ClassList.ToArray(); }

        /// <summary>
        /// Only the flag is stored in this stub; Unity's SetEnabled also updates the disabled
        /// pseudo-state of the element and its descendants.
        /// </summary>
        public void SetEnabled(bool value) { m_EnabledSelf = value; }

        /// <summary>
        /// An empty body in this stub; in Unity this marks the element so that it is repainted.
        /// </summary>
        public void MarkDirtyRepaint() { }

        public bool ContainsPoint(Vector2 localPoint) { return new Rect(0, 0, m_Layout.width, m_Layout.height).Contains(localPoint); }
        /// <summary>
        /// This stub subtracts only the world position, so scale and rotation are ignored; Unity
        /// applies the inverse of the element's world transform.
        /// </summary>
        public Vector2 WorldToLocal(Vector2 p) { return p - m_WorldBound.position; }

        public void RegisterCallback<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown) where TEventType : EventBase<TEventType>, new()
        {
            m_Callbacks.Register(callback, useTrickleDown);
        }

        public void UnregisterCallback<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown) where TEventType : EventBase<TEventType>, new()
        {
            m_Callbacks.Unregister(callback, useTrickleDown);
        }

        /// <summary>
        /// Dispatches the event: trickle-down from the root to the parent, the target (both phases), its default action,
        /// then bubble-up to the root. Events that don't propagate reach the target only.
        /// </summary>
        public void SendEvent(EventBase evt)
        {
            // As in the editor, an element outside a panel gets no events.
            if (panel == null) { return; }
            Dispatch(evt);
        }

        internal void Dispatch(EventBase evt)
        {
            var target = this;
            if (evt.IsMouseEvent && MouseCaptureController.s_Captured is VisualElement captured && captured.panel != null) {
                target = captured;
            }
            if (evt.IsMouseEvent && !target.enabledInHierarchy) { return; }
            evt.target = target;

            var path = new List<VisualElement>();
            if (evt.Propagates) {
                for (var ancestor = target.parent; ancestor != null; ancestor = ancestor.parent) { path.Insert(0, ancestor); }
            }

            evt.propagationPhase = PropagationPhase.TrickleDown;
            foreach (var element in path) {
                evt.currentTarget = element;
                element.m_Callbacks.Invoke(evt, TrickleDown.TrickleDown);
                if (evt.isPropagationStopped) { return; }
            }

            evt.propagationPhase = PropagationPhase.AtTarget;
            evt.currentTarget = target;
            target.m_Callbacks.Invoke(evt, TrickleDown.TrickleDown);
            if (!evt.isPropagationStopped) { target.m_Callbacks.Invoke(evt, TrickleDown.NoTrickleDown); }
            if (!evt.isDefaultPrevented) { target.ExecuteDefaultActionAtTarget(evt); }
            if (evt.isPropagationStopped) { return; }

            evt.propagationPhase = PropagationPhase.BubbleUp;
            for (int i = path.Count - 1; i >= 0; --i) {
                evt.currentTarget = path[i];
                path[i].m_Callbacks.Invoke(evt, TrickleDown.NoTrickleDown);
                if (evt.isPropagationStopped) { return; }
            }
        }

        protected virtual void ExecuteDefaultActionAtTarget(EventBase evt) { }

        public UQueryBuilder<T> Query<T>(string name = null, string className = null) where T : VisualElement
        {
            return new UQueryBuilder<T>(this, name, className);
        }

        public UQueryBuilder<VisualElement> Query(string name = null, string className = null) { return Query<VisualElement>(name, className); }

        public T Q<T>(string name = null, string className = null) where T : VisualElement
        {
            return Query<T>(name, className).First();
        }

        public VisualElement Q(string name = null, string className = null) { return Q<VisualElement>(name, className); }
    }

    public abstract class Focusable : CallbackEventHandler
    {
        internal static VisualElement s_Focused;

        public bool focusable { get; set; }

        /// <summary>Sends FocusOutEvent to the element that had focus and FocusInEvent to this one.</summary>
        public void Focus()
        {
            // Unity gives focus only to an element that can take it and also sends BlurEvent and
            // FocusEvent; this stub ignores focusable and enabled state and sends only
            // FocusOutEvent and FocusInEvent.
            var element = (VisualElement)this;
            if (s_Focused == element) { return; }
            var previous = s_Focused;
            s_Focused = element;
            previous?.SendEvent(FocusOutEvent.GetPooled());
            element.SendEvent(FocusInEvent.GetPooled());
        }
    }

    public abstract class CallbackEventHandler : IEventHandler { }

    /// <summary>Matches the element itself and its descendants, in tree order.</summary>
    public struct UQueryBuilder<T> where T : VisualElement
    {
        private readonly VisualElement m_Root;
        private readonly string m_Name;
        private readonly string m_ClassName;

        public UQueryBuilder(VisualElement root, string name, string className)
        {
            m_Root = root;
            m_Name = name;
            m_ClassName = className;
        }

        public List<T> ToList()
        {
            var all = new List<VisualElement>();
            m_Root.Collect(all);
            var matches = new List<T>();
            foreach (var element in all) {
                if (!(element is T typed)) { continue; }
                if (!string.IsNullOrEmpty(m_Name) && element.name != m_Name) { continue; }
                if (!string.IsNullOrEmpty(m_ClassName) && !element.ClassListContains(m_ClassName)) { continue; }
                matches.Add(typed);
            }
            return matches;
        }

        public T First() { var list = ToList(); return list.Count > 0 ? list[0] : null; }

        public void ForEach(Action<T> funcCall) { foreach (var element in ToList()) { funcCall(element); } }
    }

    public class BindableElement : VisualElement
    {
        public string bindingPath { get; set; }
    }
}
