using UnityEngine;
using UnityEngine.UIElements;

namespace Opsive.Shared.Editor.UIElements
{
    /// <summary>
    /// Controls the handling of the drag and drop bar.
    /// </summary>
    public class ReorderableListManipulator : MouseManipulator
    {
        /// <summary>
        /// Set on mouse down and consulted until mouse up; the manipulator keeps no other link to
        /// the list.
        /// </summary>
        private ReorderableList m_ReorderableList;
        private ReorderableList.ListItem m_ListItem;
        private Vector2 m_StartPosition;
        /// <summary>
        /// Position of the dragged item among ListItems when the drag began; the final reorder
        /// delta is measured from here.
        /// </summary>
        private int m_StartIndex;
        /// <summary>
        /// Top of the first list item at mouse down, used as the origin when the other items are
        /// restacked during the drag.
        /// </summary>
        private float m_StartTop;
        /// <summary>
        /// Tracks where the dragged item currently sits in ListItems as it is shuffled mid-drag, so
        /// it can differ from m_StartIndex.
        /// </summary>
        private int m_ActiveItemIndex;

        /// <summary>
        /// Initializes the handle.
        /// </summary>
        /// <param name="reorderableList">The target ReorderableList.</param>
        /// <param name="listItem">The target ListItem.</param>
        public ReorderableListManipulator(ReorderableList reorderableList, ReorderableList.ListItem listItem)
        {
            // Only a left click starts a drag; CanStartManipulation and CanStopManipulation check
            // against this filter.
            activators.Add(new ManipulatorActivationFilter { button = MouseButton.LeftMouse });
            m_ReorderableList = reorderableList;
            m_ListItem = listItem;
        }

        /// <summary>
        /// Registers the handle callbacks.
        /// </summary>
        protected override void RegisterCallbacksOnTarget()
        {
            target.RegisterCallback<MouseDownEvent>(OnMouseDown);
            target.RegisterCallback<MouseMoveEvent>(OnMouseMove);
            target.RegisterCallback<MouseUpEvent>(OnMouseUp);
        }

        /// <summary>
        /// Unregisters the handle callbacks.
        /// </summary>
        protected override void UnregisterCallbacksFromTarget()
        {
            target.UnregisterCallback<MouseDownEvent>(OnMouseDown);
            target.UnregisterCallback<MouseMoveEvent>(OnMouseMove);
            target.UnregisterCallback<MouseUpEvent>(OnMouseUp);
        }

        /// <summary>
        /// Determines if the Handle should be dragged.
        /// </summary>
        /// <param name="evt">The event containing the mouse down.</param>
        private void OnMouseDown(MouseDownEvent evt)
        {
            // The pointer must actually be inside the handle, not just on an element the event
            // bubbled through.
            if (!CanStartManipulation(evt) || !target.ContainsPoint(target.WorldToLocal(evt.mousePosition))) {
                return;
            }

            m_StartPosition = evt.localMousePosition;
            m_StartIndex = m_ActiveItemIndex = m_ReorderableList.IndexOfItem(m_ListItem);
            // ListItems[0] is read without a guard, so the list must hold at least one item when a
            // drag starts.
            m_StartTop = m_ReorderableList.ListItems[0].layout.yMin;

            // Selection is an index into the whole source, so the scroll offset is added to the
            // visible index.
            m_ReorderableList.SelectedIndex = m_StartIndex + m_ReorderableList.TopIndex;
            m_ReorderableList.ReorderCallbacks.InvokeOnMouseDown(m_StartIndex);
            // The group of the dragged item is asked for once, by its index in the source, and
            // kept until the drop, since the rows and the source move during the drag.
            int groupCount = m_ReorderableList.DragGroupCount = m_ReorderableList.ReorderCallbacks.InvokeGetGroupCount(m_StartIndex + m_ReorderableList.TopIndex);

            if (m_ReorderableList.HighlightHoveredItem) { 
                m_ListItem.SetDragged(true);
                        
                // The loop starts at 1 because the dragged item itself was flagged above; the
                // bound check stops groups that run past the end of the list.
                for (int i = 1; i <= groupCount; i++) {
                    if (m_ActiveItemIndex + i < m_ReorderableList.ListItems.Count) {
                        m_ReorderableList.ListItems[m_ActiveItemIndex + i].SetDragged(true);
                    }
                }
            }

            // Draws the dragged item above its siblings while it overlaps them.
            m_ListItem.BringToFront();

            // Capturing the mouse keeps move and up events coming to this handle after the pointer
            // leaves it, and the capture check in later handlers depends on it.
            MouseCaptureController.CaptureMouse(target);
            evt.StopPropagation();
        }

        /// <summary>
        /// Drags the handle.
        /// </summary>
        /// <param name="evt">The event containing the mouse move.</param>
        private void OnMouseMove(MouseMoveEvent evt)
        {
            if (!MouseCaptureController.HasMouseCapture(target)) {
                return;
            }

            var diff = evt.localMousePosition - m_StartPosition;

            // No vertical movement means nothing to lay out; horizontal moves are ignored.
            if (diff.y == 0f) {
                return;
            }

            // Without the knob the item may overshoot either end by one item height, so a drop
            // before the first or after the last item can be reached.
            float minOffset = m_ReorderableList.ShowReorderKnob ? 0f : m_ReorderableList.ListItems[m_ActiveItemIndex].layout.height;

            // Keeps the dragged item inside the scroll content. For example, with content yMax
            // 200, item height 20 and the knob shown, the top is clamped to 0..180.
            float newTopPos = Mathf.Clamp(
                m_ListItem.layout.y + diff.y,
                -minOffset,
                m_ReorderableList.ScrollView.contentContainer.layout.yMax - (m_ListItem.layout.yMax - m_ListItem.layout.y) + minOffset
            );

            // The offset actually applied this move, after clamping, is read before the new top
            // overwrites the old one.
            var mouseDelta = newTopPos - m_ListItem.style.top.value.value;

            m_ListItem.style.top = newTopPos;

            var hoverIndex = GetHoverIndex();

            m_ReorderableList.ReorderCallbacks.InvokeOnMouseMove(mouseDelta, m_ActiveItemIndex, hoverIndex);

            // The overflowing hover index is passed so a drop past the last item can be validated;
            // reordering is allowed by default when no canReorder is supplied.
            if (!m_ReorderableList.ReorderCallbacks.InvokeCanReorder(m_ActiveItemIndex, GetHoverIndex(true), true)) {
                if (!m_ReorderableList.ShowReorderKnob) {
                    m_ReorderableList.DropBar.style.display = DisplayStyle.None;
                }

                return;
            }

            if (!m_ReorderableList.ShowReorderKnob) {
                // Without the knob the other items stay put and only the drop bar shows where the
                // item would land.
                m_ReorderableList.DropBar.style.top = CalculateDropBarPosition(GetHoverIndex(true));
                m_ReorderableList.DropBar.style.display = DisplayStyle.Flex;
                return;
            }

            // moves the elements that are in between when dragging ...
            int delta = hoverIndex - m_ActiveItemIndex;

            if (delta == 0) {
                return;
            }

            int groupCountInAscOrder = 0;
            int groupCount = m_ReorderableList.DragGroupCount;

            for (int i = 0; i <= groupCount; i++) {
                // When moving down, the group is moved from its last item backwards, and when
                // moving up from its first item forwards, so the indices of items not yet moved
                // stay valid.
                int groupItemIndex = delta > 0 ? m_ActiveItemIndex + groupCount - i : m_ActiveItemIndex + i;
                int newIndex = delta > 0 ? hoverIndex - groupCountInAscOrder : hoverIndex + groupCountInAscOrder;

                UIElementsUtility.MoveItemInList(m_ReorderableList.ListItems, groupItemIndex, newIndex);
                ++groupCountInAscOrder;
            }

            // After a downward move the group ends at hoverIndex, so its leading item sits
            // groupCount slots earlier.
            m_ActiveItemIndex = hoverIndex - (delta > 0 ? groupCount : 0);

            float newTop = m_StartTop;

            // Restacks every item except the dragged one from the top of the first item. Heights
            // are rounded so the offsets do not drift by fractions of a pixel.
            for (int i = 0; i < m_ReorderableList.ListItems.Count; i++) {
                if (m_ReorderableList.ListItems[i] != m_ListItem) {
                    m_ReorderableList.ListItems[i].style.top = newTop;
                }

                newTop += Mathf.RoundToInt(m_ReorderableList.ListItems[i].layout.height);
            }
        }

        /// <summary>
        /// The index that is being hovered.
        /// </summary>
        /// <param name="canOverflow">Can the rect overflow?</param>
        /// <returns>Index hovered.</returns>
        private int GetHoverIndex(bool canOverflow = false)
        {
            var activeElement = m_ListItem.layout;

            // Anything dragged above the top of the list maps to the first slot.
            if (activeElement.y < 0) {
                return 0;
            }

            // With canOverflow, dragging to the bottom of the scroll content returns Count, one past
            // the last index, which means after the last item.
            var contentYMax = m_ReorderableList.ScrollView.contentContainer.layout.yMax;
            if (canOverflow && activeElement.yMax >= contentYMax) {
                return m_ReorderableList.ListItems.Count;
            }

            for (int i = 0; i < m_ActiveItemIndex; i++) {
                // Moving up takes a slot once the dragged top passes the upper third of an item
                // above it.
                if (activeElement.y < m_ReorderableList.ListItems[i].layout.y + m_ReorderableList.ListItems[i].layout.height / 3) {
                    return i;
                }
            }

            int groupCount = m_ReorderableList.DragGroupCount;

            // Moving down scans from the bottom and skips the dragged item's own group, so the
            // item never targets a slot inside its group.
            for (int i = m_ReorderableList.ListItems.Count - 1; i > m_ActiveItemIndex + groupCount; i--) {
                if (activeElement.yMax > m_ReorderableList.ListItems[i].layout.y) {
                    return (canOverflow || activeElement.yMax >= contentYMax) ? i : i - 1;
                }
            }

            // No threshold crossed, so the item stays where it is.
            return m_ActiveItemIndex;
        }

        private float CalculateDropBarPosition(int hoverIndex)
        {
            if (hoverIndex <= 0) {
                return 0;
            }

            if (hoverIndex >= m_ReorderableList.ListItems.Count) {
                // Keeps the bar just inside the bottom edge of the scroll content instead of drawing
                // it past the end of the rows.
                return m_ReorderableList.ScrollView.contentContainer.layout.yMax - 4;
            }

            if(m_ActiveItemIndex == hoverIndex) {
                if (m_ActiveItemIndex == 0) {
                    return 0;
                }
                
                // When hovering its own slot, the bar is shown just under the previous item, which
                // marks the current position.
                return m_ReorderableList.ListItems[m_ActiveItemIndex - 1].layout.yMax + 1;
            }

            return m_ReorderableList.ListItems[hoverIndex].layout.y + 1;
        }

        /// <summary>
        /// Determines if the handle can stop the sizing.
        /// </summary>
        /// <param name="evt">The event containing button up.</param>
        private void OnMouseUp(MouseUpEvent evt)
        {
            if (!MouseCaptureController.HasMouseCapture(target) || !CanStopManipulation(evt)) {
                return;
            }

            // Computed without overflow, so the drop index stays within ListItems.
            var hoverIndex = GetHoverIndex();
            
            m_ReorderableList.ReorderCallbacks.InvokeOnMouseUp(m_ActiveItemIndex, hoverIndex);

            if (!m_ReorderableList.ShowReorderKnob && m_ReorderableList.DropBar != null) {
                m_ReorderableList.DropBar.style.display = DisplayStyle.None;
            }

            var groupCount = m_ReorderableList.DragGroupCount;

            if (m_ReorderableList.HighlightHoveredItem) {
                m_ListItem.SetDragged(false);

                for (int i = 1; i <= groupCount; i++) { 
                    if (m_ActiveItemIndex + i < m_ReorderableList.ListItems.Count) { 
                        m_ReorderableList.ListItems[m_ActiveItemIndex + i].SetDragged(false);
                    }
                }
            }

            var reordered = false;
            if (m_ReorderableList.ReorderCallbacks.InvokeCanReorder(m_ActiveItemIndex, GetHoverIndex(true), true)) {
                // moves the elements
                int delta = hoverIndex - m_StartIndex;

                if (delta != 0) {
                    int fromIndex = m_ReorderableList.SelectedIndex;
                    // Indices here are in the whole source, counting from the selection. Moving
                    // down adds groupCount so the whole group lands after the target; for example
                    // from 3, delta 2, group 1, the result is 6.
                    int toIndex = fromIndex + delta + (delta > 0 ? groupCount : 0);

                    if (m_ReorderableList.ReorderItemSource) {
                        int groupCountInAscOrder = 0;

                        // Same back-to-front ordering as the mid-drag move, applied to the real
                        // ItemsSource.
                        for (int i = 0; i <= groupCount; i++) {
                            int groupItemIndex = delta > 0 ? fromIndex + groupCount - i : fromIndex + i;
                            int newIndex = delta > 0 ? toIndex - groupCountInAscOrder : toIndex + groupCountInAscOrder;

                            UIElementsUtility.MoveItemInList(m_ReorderableList.ItemsSource, groupItemIndex, newIndex);
                            ++groupCountInAscOrder;
                        }
                    }

                    m_ReorderableList.SelectedIndex = toIndex;

                    m_ReorderableList.OnReorder?.Invoke(fromIndex, toIndex);

                    reordered = true;
                }
            }

            // Snaps the dragged item flush under its predecessor, undoing the free drag offset.
            m_ListItem.style.top = m_ActiveItemIndex > 0 ? m_ReorderableList.ListItems[m_ActiveItemIndex - 1].layout.yMax : 0;

            // Puts the item back at its slot in the hierarchy, reversing BringToFront so the draw
            // order matches the list order again.
            m_ListItem.parent.Insert(m_ActiveItemIndex, m_ListItem);

            // restore initial position of elements located right after the one that was dragged
            if (groupCount > 0) { 
                // Reads the top just assigned above, so this must run after the snap.
                float newTop = m_ListItem.style.top.value.value + m_ReorderableList.ListItems[m_ActiveItemIndex].layout.height;

                for (int i = m_ActiveItemIndex + 1; i <= Mathf.Min(m_ActiveItemIndex + groupCount, m_ReorderableList.ListItems.Count - 1) ; i++) {
                    m_ReorderableList.ListItems[i].style.top = newTop;
                    newTop += Mathf.RoundToInt(m_ReorderableList.ListItems[i].layout.height);
                }
            }
            
            // Rebuilds the visible items from the reordered data. It runs after the snap above, so
            // every row is laid out with the height of its new item.
            if (reordered) {
                m_ReorderableList.Refresh();
            }

            // Release comes last; any earlier return above leaves the capture untouched.
            MouseCaptureController.ReleaseMouse(target);
        }
    }
}
