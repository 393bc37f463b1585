// Stand-in for Unity's UI Toolkit: the scheduler and a plain layout pass (no flex solver, no rendering).
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    /// <summary>
    /// Imitates UI Toolkit's scheduler and layout: scheduled items sit in one shared list that
    /// RunDue walks, running due items whose element is in a panel, and LayoutEngine.Run measures,
    /// places and clamps the panel's tree up to five times, sending GeometryChangedEvent to each
    /// element whose rect changed.
    /// </summary>
    public struct TimerState
    {
        public long start;
        public long now;
        public long deltaTime => now - start;
    }

    public interface IVisualElementScheduledItem
    {
        VisualElement element { get; }
        bool isActive { get; }
        void Resume();
        void Pause();
        IVisualElementScheduledItem StartingIn(long delayMs);
        IVisualElementScheduledItem Every(long intervalMs);
        IVisualElementScheduledItem Until(Func<bool> stopCondition);
    }

    public interface IVisualElementScheduler
    {
        IVisualElementScheduledItem Execute(Action<TimerState> timerUpdateEvent);
        IVisualElementScheduledItem Execute(Action updateEvent);
    }

    internal class Scheduler : IVisualElementScheduler
    {
        internal static readonly List<ScheduledItem> s_Items = new List<ScheduledItem>();
        private readonly VisualElement m_Element;

        public Scheduler(VisualElement element) { m_Element = element; }

        internal static long NowMs => (long)Math.Round(Time.realtimeSinceStartup * 1000.0);

        public IVisualElementScheduledItem Execute(Action<TimerState> timerUpdateEvent)
        {
            var item = new ScheduledItem(m_Element, timerUpdateEvent);
            s_Items.Add(item);
            return item;
        }

        public IVisualElementScheduledItem Execute(Action updateEvent) { return Execute(state => updateEvent()); }

        /// <summary>Runs the items whose time has come, for elements that are in a panel.</summary>
        internal static void RunDue()
        {
            var now = NowMs;
            foreach (var item in s_Items.ToArray()) {
                if (!item.isActive || item.element.panel == null || now < item.NextRun) { continue; }
                // The stop condition is read before the run: an item whose condition holds runs this last time.
                var stop = item.Interval <= 0 || (item.StopCondition != null && item.StopCondition());
                item.Run(now);
                if (stop) { s_Items.Remove(item); }
            }
        }
    }

    internal class ScheduledItem : IVisualElementScheduledItem
    {
        private readonly Action<TimerState> m_Action;
        private readonly long m_Created = Scheduler.NowMs;
        private long m_LastRun;

        public VisualElement element { get; }
        public bool isActive { get; private set; } = true;
        internal long NextRun;
        internal long Interval;
        internal Func<bool> StopCondition;

        public ScheduledItem(VisualElement element, Action<TimerState> action)
        {
            this.element = element;
            m_Action = action;
            NextRun = m_Created;
            m_LastRun = m_Created;
        }

        internal void Run(long now)
        {
            var state = new TimerState { start = m_LastRun, now = now };
            m_LastRun = now;
            NextRun = now + Math.Max(Interval, 0);
            m_Action(state);
        }

        public void Resume()
        {
            isActive = true;
            if (!Scheduler.s_Items.Contains(this)) { Scheduler.s_Items.Add(this); }
        }

        public void Pause() { isActive = false; }
        public IVisualElementScheduledItem StartingIn(long delayMs) { NextRun = m_Created + delayMs; return this; }
        public IVisualElementScheduledItem Every(long intervalMs) { Interval = intervalMs; return this; }
        public IVisualElementScheduledItem Until(Func<bool> stopCondition) { StopCondition = stopCondition; return this; }
    }

    /// <summary>
    /// The plain layout: widths come from the style or the parent (shared in a row), heights from the style or the
    /// children (18 for an element without any), scroll views are no taller than their room.
    /// </summary>
    internal static class LayoutEngine
    {
        /// <summary>
        /// Childless elements without a set height get 18 in this stub; in Unity an empty element
        /// with no size set lays out at height 0.
        /// </summary>
        private const float c_DefaultHeight = 18f;

        public static void Run(Panel panel)
        {
            for (int pass = 0; pass < 5; ++pass) {
                var elements = new List<VisualElement>();
                panel.visualTree.Collect(elements);
                var before = new Dictionary<VisualElement, Rect>();
                foreach (var element in elements) { before[element] = element.m_Layout; }

                var root = panel.visualTree;
                root.style.width = panel.rect.width;
                root.style.height = panel.rect.height;
                Measure(root, panel.rect.width, panel.rect.height);
                root.m_Layout.x = root.m_Layout.y = 0;
                Place(root, Vector2.zero);
                ClampScrollViews(elements);

                var changed = new List<VisualElement>();
                foreach (var element in elements) {
                    if (before[element] != element.m_Layout) { changed.Add(element); }
                }
                if (changed.Count == 0) { return; }
                foreach (var element in changed) {
                    if (element.panel == panel) { element.SendEvent(GeometryChangedEvent.GetPooled(before[element], element.m_Layout)); }
                }
            }
        }

        private static bool InFlow(VisualElement e) { return e.style.display.value != DisplayStyle.None && e.style.position.value != Position.Absolute; }

        private static bool IsHidden(VisualElement e) { return e.style.display.value == DisplayStyle.None; }

        private static float Clamp(float value, StyleLength min, StyleLength max)
        {
            if (max.IsSet && value > max.value.value) { value = max.value.value; }
            if (min.IsSet && value < min.value.value) { value = min.value.value; }
            return value;
        }

        /// <summary>True when the subtree holds a scroll view whose height comes from its room.</summary>
        private static bool DependsOnRoom(VisualElement e)
        {
            if (IsHidden(e) || e.style.height.IsSet) { return false; }
            if (e is ScrollView) { return true; }
            foreach (var child in e.HierarchyChildren) {
                if (InFlow(child) && DependsOnRoom(child)) { return true; }
            }
            return false;
        }

        /// <summary>
        /// There is no flex solving in this stub: margins, padding, borders, flexGrow, flexShrink,
        /// justifyContent and alignSelf are ignored, and lengths are read as pixels whatever their
        /// unit, so percent sizes differ from Unity.
        /// </summary>
        private static void Measure(VisualElement e, float availableWidth, float room)
        {
            var style = e.style;
            if (IsHidden(e)) {
                e.m_Layout.width = e.m_Layout.height = 0;
                return;
            }
            var width = Clamp(style.width.IsSet ? style.width.value.value : availableWidth, style.minWidth, style.maxWidth);
            var row = style.flexDirection.value == FlexDirection.Row;
            var scrollView = e as ScrollView;
            var children = new List<VisualElement>();
            foreach (var child in e.HierarchyChildren) {
                if (InFlow(child)) { children.Add(child); }
            }

            var share = width;
            if (row) {
                var fixedWidth = 0f;
                var flexible = 0;
                foreach (var child in children) {
                    if (child.style.width.IsSet) { fixedWidth += child.style.width.value.value; } else { flexible++; }
                }
                // In this stub, row children without a width split the remaining width evenly; in
                // Unity they take their content width unless flexGrow is set.
                share = flexible > 0 ? Math.Max(0, width - fixedWidth) / flexible : 0;
            }

            var childRoom = scrollView != null ? float.PositiveInfinity : (style.height.IsSet ? style.height.value.value : room);
            var measured = new HashSet<VisualElement>();
            var usedHeight = 0f;
            foreach (var child in children) {
                if (DependsOnRoom(child)) { continue; }
                Measure(child, row ? share : width, childRoom);
                measured.Add(child);
                usedHeight += child.m_Layout.height;
            }
            foreach (var child in children) {
                if (measured.Contains(child)) { continue; }
                Measure(child, row ? share : width, Math.Max(0, childRoom - (row ? 0 : usedHeight)));
                usedHeight += child.m_Layout.height;
            }

            float height;
            if (style.height.IsSet) {
                height = style.height.value.value;
            } else if (children.Count == 0) {
                height = c_DefaultHeight;
            } else {
                height = 0;
                foreach (var child in children) { height = row ? Math.Max(height, child.m_Layout.height) : height + child.m_Layout.height; }
                if (scrollView != null) { height = Math.Max(0, Math.Min(height, room)); }
            }
            height = Clamp(height, style.minHeight, style.maxHeight);
            e.m_Layout.width = width;
            e.m_Layout.height = height;

            var offset = 0f;
            foreach (var child in children) {
                child.m_Layout.x = row ? offset : 0;
                child.m_Layout.y = row ? 0 : offset;
                offset += row ? child.m_Layout.width : child.m_Layout.height;
            }
            foreach (var child in e.HierarchyChildren) {
                if (IsHidden(child) || child.style.position.value != Position.Absolute) { continue; }
                var cs = child.style;
                var left = cs.left.IsSet ? cs.left.value.value : 0;
                var childWidth = cs.width.IsSet ? cs.width.value.value : (cs.right.IsSet ? width - left - cs.right.value.value : width);
                Measure(child, childWidth, height);
                child.m_Layout.x = left;
                child.m_Layout.y = cs.top.IsSet ? cs.top.value.value : 0;
            }
        }

        private static void Place(VisualElement e, Vector2 parentWorld)
        {
            var position = parentWorld + e.m_Layout.position + (Vector2)e.transform.position;
            if (e.parent is ScrollView scrollView && scrollView.contentContainer == e) {
                position.y -= scrollView.verticalScroller.value;
            }
            e.m_WorldBound = new Rect(position.x, position.y, e.m_Layout.width, e.m_Layout.height);
            if (IsHidden(e)) { return; }
            foreach (var child in e.HierarchyChildren) { Place(child, position); }
        }

        private static void ClampScrollViews(List<VisualElement> elements)
        {
            foreach (var element in elements) {
                if (element is ScrollView scrollView && !IsHidden(scrollView)) {
                    scrollView.verticalScroller.highValue = Math.Max(0, scrollView.contentContainer.m_Layout.height - scrollView.m_Layout.height);
                    scrollView.verticalScroller.value = scrollView.verticalScroller.value;
                }
            }
        }
    }
}
