using System;
using System.Collections;
using System.Collections.Generic;
using Opsive.Shared.Editor.Utility;
using Opsive.Shared.Utility;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;
using EditorUtility = Opsive.Shared.Editor.Utility.EditorUtility;

namespace Opsive.Shared.Editor.UIElements
{
    /// <summary>
    /// Editor list control that creates rows only for the visible range and returns the rest to
    /// GenericObjectPool. Row position i in m_ListItems shows data index i + m_TopIndex.
    /// </summary>
    public class ReorderableList : VisualElement
    {
        /// <summary>
        /// Row height used by the constructor that takes no height callback.
        /// </summary>
        private const int c_DefaultElementHeight = 18;

        public static int DefaultElementHeight { get { return c_DefaultElementHeight; } }

        // UI.
        private VisualElement m_Header;
        private VisualElement m_Body = new VisualElement();
        private VisualElement m_Footer;
        private Button m_AddButton;
        private Button m_RemoveButton;
        private Label m_EmptyListNotice;
        private ScrollView m_ScrollView;
        private VisualElement m_DropBar;
        private List<ListItem> m_ListItems = new List<ListItem>(); // Backing var.

        // Callback delegates.
        private Action<VisualElement, int> m_OnMakeItem;
        private Action<VisualElement, int> m_OnBindItem;
        private Func<int,float> m_OnGetHeight;
        private Action<int> m_OnSelection;
        private Action m_OnAdd;
        private Action<int> m_OnRemove;
        private Action<int, int> m_OnReorder;
        private ReorderableListReorderCallbacks m_ReorderCallbacks;

        // Data.
        private IList m_ItemsSource;
        /// <summary>
        /// Data index shown by the first row in m_ListItems. Every conversion between row position
        /// and data index adds or subtracts this.
        /// </summary>
        private int m_TopIndex;
        private bool m_HighlightSelectedItem = true;
        private bool m_HighlightHoveredItem = false;
        private bool m_EnableReorder = true;
        private bool m_ReorderItemSource = true;
        /// <summary>
        /// -1 means nothing is selected. Otherwise it is a data index, not a row position.
        /// </summary>
        private int m_SelectedIndex = -1;
        private bool m_ShowReorderKnob = true;
        private bool m_DeselectOnHeaderClick;
        /// <summary>
        /// Pending scroll value. It is applied and reset to zero by the next Refresh that gets past
        /// its layout checks.
        /// </summary>
        private float m_VerticalScrollerValue = 0;
        /// <summary>
        /// The number of items after the dragged item that move with it, asked for once when a
        /// drag starts.
        /// </summary>
        private int m_DragGroupCount;

        // UI and logic accessors
        public ScrollView ScrollView { get { return m_ScrollView; } }
        public VisualElement DropBar { get { return m_DropBar; } }
        public Button AddButton { get { return m_AddButton; } }
        public Button RemoveButton { get { return m_RemoveButton; } }
        public IList ItemsSource { get { return m_ItemsSource; } set { Refresh(value); } }
        public List<ListItem> ListItems { get { return m_ListItems; } }
        public int TopIndex { get { return m_TopIndex; } }
        public bool HighlightSelectedItem { get { return m_HighlightSelectedItem; }  set { m_HighlightSelectedItem = value; } }
        public bool HighlightHoveredItem { get { return m_HighlightHoveredItem; } set { m_HighlightHoveredItem = value; } }
        public int SelectedIndex { get { return m_SelectedIndex; } set { SelectItem(value); } }
        public bool EnableRemove { set { m_RemoveButton.SetEnabled(value); } }
        public bool EnableAdd { set { m_AddButton.SetEnabled(value); } }
        public bool EnableReorder { set { m_EnableReorder = value; } }
        public bool ReorderItemSource { get { return m_ReorderItemSource; } set { m_ReorderItemSource = value; } }
        public bool DeselectOnHeaderClick { get { return m_DeselectOnHeaderClick; } set { m_DeselectOnHeaderClick = value; } }
        public bool ShowReorderKnob {
            get { return m_ShowReorderKnob; }
            set
            {
                if (m_ShowReorderKnob != value) {
                    m_ShowReorderKnob = value;
                    for (int i = 0; i < m_ListItems.Count; ++i) {
                        m_ListItems[i].SetupReorderManipulator();
                    }
                        
                    // With the knob hidden, the whole row is the drag handle, so a drop bar is
                    // needed to show where the item will land. It is created only once and starts
                    // hidden.
                    if (!m_ShowReorderKnob && m_DropBar == null) {
                        m_DropBar = new VisualElement();
                        m_DropBar.name = "drop-bar";
                        m_DropBar.AddToClassList(EditorGUIUtility.isProSkin ? "drop-bar-dark" : "drop-bar-light");
                        m_DropBar.style.display = DisplayStyle.None;
                        m_ScrollView.contentContainer.Add(m_DropBar);
                    }
                }
            }
        }
        /// <summary>
        /// The getter reads the live scroller, but the setter only stores a value for the next
        /// Refresh. The content height may not be updated yet, so setting the scroller now could be
        /// clamped.
        /// </summary>
        public float VerticalScrollerValue { get { return m_ScrollView.verticalScroller.value; } set { m_VerticalScrollerValue = value; } }
        public Action<int,int> OnReorder { get { return m_OnReorder; } }
        public ReorderableListReorderCallbacks ReorderCallbacks { get { return m_ReorderCallbacks; } set { m_ReorderCallbacks = value; } }
        public int DragGroupCount { get { return m_DragGroupCount; } internal set { m_DragGroupCount = value; } }

        /// <summary>
        /// Instantiate the ReorderableList element using the provided {itemsSource, makeItem, bindItem, header, onSelection, onAdd, onRemove, onReorder} parameters.
        /// </summary>
        /// <param name="itemsSource">The collection of items to be displayed in the list.</param>
        /// <param name="makeItem">A function that is used to create a VisualElement for each list entry.</param>
        /// <param name="bindItem">A function called with a list entry VisualElement, and an index. It will bind the VisualElement to the data stored at the corresponding index.</param>
        /// <param name="header">A function used to create the header UI.</param>
        /// <param name="onSelection">A callback executed after changing the list selection.</param>
        /// <param name="onAdd">A callback executed after an element is added.</param>
        /// <param name="onRemove">A callback executed after an element is removed.</param>
        /// <param name="onReorder">A callback executed after an element is reordered.</param>
        public ReorderableList(IList itemsSource, Action<VisualElement, int> makeItem, Action<VisualElement, int> bindItem, Action<VisualElement> header, 
                                Action<int> onSelection, Action onAdd, Action<int> onRemove, Action<int, int> onReorder)
            : this(itemsSource, makeItem, bindItem, header, (int index) => { return DefaultElementHeight; }, onSelection, onAdd, onRemove, onReorder)
        {
        }

        /// <summary>
        /// Instantiate the ReorderableList element using the provided {itemsSource, makeItem, bindItem, header, onGetHeight, onSelection, onAdd, onRemove, onReorder} parameters.
        /// </summary>
        /// <param name="itemsSource">The collection of items to be displayed in the list.</param>
        /// <param name="makeItem">A function that is used to create a VisualElement for each list entry.</param>
        /// <param name="bindItem">A function called with a list entry VisualElement, and an index. It will bind the VisualElement to the data stored at the corresponding index.</param>
        /// <param name="header">A function used to create the header UI.</param>
        /// <param name="getHeight">A function used to create the overall height of the list.</param>
        /// <param name="onSelection">A callback executed after changing the list selection.</param>
        /// <param name="onAdd">A callback executed after an element is added.</param>
        /// <param name="onRemove">A callback executed after an element is removed.</param>
        /// <param name="onReorder">A callback executed after an element is reordered.</param>
        public ReorderableList(IList itemsSource, Action<VisualElement, int> makeItem, Action<VisualElement, int> bindItem, Action<VisualElement> header, Func<int,float> getHeight,
                                Action<int> onSelection, Action onAdd, Action<int> onRemove, Action<int, int> onReorder)
        {
            // The style sheet is loaded by asset GUID. A missing asset is tolerated, and the list
            // then renders unstyled.
            var styleSheet = EditorUtility.LoadAsset<StyleSheet>("5ba824b8e0b8de6439f8723fb0e2cae7");
            if (styleSheet != null) {
                styleSheets.Add(styleSheet);
            }
            if (header != null) {
                m_Header = new VisualElement();
                m_Header.name = "header";
                m_Header.AddToClassList(EditorGUIUtility.isProSkin ? "background-dark" : "background-light");
                // Clicking the header clears the selection only when DeselectOnHeaderClick is on
                // and something is selected.
                m_Header.RegisterCallback<MouseDownEvent>(evt => {
                    if (!m_DeselectOnHeaderClick || SelectedIndex == -1) {
                        return;
                    }
                    SelectedIndex = -1;
                    // SelectItem(-1) never calls the selection callback, so the header reports the
                    // deselection itself.
                    if (m_OnSelection != null) {
                        m_OnSelection(-1);
                    }
                });
                header(m_Header);
                Add(m_Header);
            }

            m_Body.name = "body";
            m_Body.AddToClassList(EditorGUIUtility.isProSkin ? "background-dark" : "background-light");
            Add(m_Body);

            m_OnMakeItem = makeItem;
            m_OnBindItem = bindItem;
            m_OnGetHeight = getHeight;
            m_OnSelection = onSelection;
            m_OnAdd = onAdd;
            m_OnRemove = onRemove;
            m_OnReorder = onReorder;

            m_ScrollView = new ScrollView(ScrollViewMode.Vertical);
            m_ScrollView.AddToClassList("vertical-layout");
            m_ScrollView.verticalScroller.valueChanged += OnScroll;
            m_Body.Add(m_ScrollView);

            if (m_OnAdd != null || m_OnRemove != null) {
                m_Footer = new VisualElement();
                m_Footer.name = "footer";
                if (m_OnAdd != null) {
                    m_AddButton = new Button();
                    m_AddButton.name = "add-button";
                    m_AddButton.AddToClassList(EditorGUIUtility.isProSkin ? "background-dark" : "background-light");
                    m_AddButton.AddToClassList(EditorGUIUtility.isProSkin ? "button-border-dark" : "button-border-light");
                    m_AddButton.AddToClassList("left-button-border");
                    // Border classes depend on which buttons exist. A lone button gets both
                    // rounded ends, and paired buttons share a flat middle edge.
                    if (m_OnRemove == null) {
                        m_AddButton.AddToClassList("right-button-border");
                    } else {
                        m_AddButton.AddToClassList("no-right-button-border");
                    }
                    m_AddButton.text = "+";
                    m_AddButton.clickable.clicked += () => {
                        m_OnAdd();
                        Refresh();
                    };
                    m_Footer.Add(m_AddButton);
                }

                if (m_OnRemove != null) {
                    m_RemoveButton = new Button();
                    m_RemoveButton.name = "remove-button";
                    m_RemoveButton.AddToClassList(EditorGUIUtility.isProSkin ? "background-dark" : "background-light");
                    m_RemoveButton.AddToClassList(EditorGUIUtility.isProSkin ? "button-border-dark" : "button-border-light");
                    // The remove button starts with the disabled look because nothing is selected
                    // yet. SelectItem adds or removes this class.
                    m_RemoveButton.AddToClassList(EditorGUIUtility.isProSkin ? "button-disabled-dark" : "button-disabled-light");
                    m_RemoveButton.AddToClassList("right-button-border");
                    if (m_OnAdd == null) {
                        m_RemoveButton.AddToClassList("left-button-border");
                    } else {
                        m_RemoveButton.AddToClassList("no-left-button-border");
                    }
                    m_RemoveButton.text = "-";
                    m_RemoveButton.clickable.clicked += () => {
                        // Without a selection there is nothing to remove.
                        if (m_SelectedIndex == -1) {
                            return;
                        }
                        // The index is copied first because Refresh may call ClearList, which
                        // resets m_SelectedIndex to -1.
                        var selectedIndex = m_SelectedIndex;
                        m_OnRemove(m_SelectedIndex);
                        Refresh();
                        // Selects the entry before the removed one, or index 0 if the first was
                        // removed. Example: removing index 3 selects 2. If the list is now empty,
                        // SelectItem ignores 0 because it is not below Count.
                        SelectItem(selectedIndex == 0 ? 0 : selectedIndex - 1);
                    };
                    m_Footer.Add(m_RemoveButton);
                }
                Add(m_Footer);
            }

            m_EmptyListNotice = new Label("The list is empty.");
            m_EmptyListNotice.style.flexGrow = 1f;
            m_EmptyListNotice.style.display = DisplayStyle.None;
            m_Body.Add(m_EmptyListNotice);

            m_ItemsSource = itemsSource;

            // Geometry and key handlers exist only while the list is attached to a panel.
            // Detaching removes them, so a detached list does no refresh work.
            RegisterCallback<AttachToPanelEvent>(c => {
                RegisterCallback<GeometryChangedEvent>(OnGeometryChanged);
                // TrickleDown lets the list see arrow keys before child fields in the rows handle
                // them.
                RegisterCallback<KeyDownEvent>(OnKeyDown, TrickleDown.TrickleDown);
            });
            RegisterCallback<DetachFromPanelEvent>(c => {
                UnregisterCallback<GeometryChangedEvent>(OnGeometryChanged);
                UnregisterCallback<KeyDownEvent>(OnKeyDown, TrickleDown.TrickleDown);
            });
        }

        /// <summary>
        /// The panel has been repainted so refresh the list items.
        /// </summary>
        /// <param name="evt">The geometry changed event args.</param>
        private void OnGeometryChanged(GeometryChangedEvent evt)
        {
            Refresh();
        }

        /// <summary>
        /// A key has been pressed.
        /// </summary>
        /// <param name="evt">The key event.</param>
        private void OnKeyDown(KeyDownEvent evt)
        {
            switch (evt.keyCode) {
                case KeyCode.DownArrow:
                    // Arrow keys only move an existing selection. Down on the last entry does
                    // nothing, because SelectItem rejects an index equal to Count. Up on entry 0
                    // passes -1, which clears the selection.
                    if (m_SelectedIndex == -1) {
                        return;
                    }
                    SelectItem(m_SelectedIndex + 1);
                    ScrollToItem(m_SelectedIndex);
                    break;
                case KeyCode.UpArrow:
                    if (m_SelectedIndex == -1) {
                        return;
                    }
                    SelectItem(m_SelectedIndex - 1);
                    ScrollToItem(m_SelectedIndex);
                    break;
            }
        }

        /// <summary>
        /// The user has scrolled through the list so refresh the item.
        /// </summary>
        /// <param name="offset">The offset of the scroll.</param>
        private void OnScroll(float offset)
        {
            Refresh();
        }

        /// <summary>
        /// Will refresh the items within the list based on the selected index.
        /// </summary>
        /// <param name="itemsSource">The new source of the items.</param>
        public void Refresh(IList itemsSource)
        {
            // A different source invalidates every row and the selection. The same source keeps
            // rows so they can be rebound.
            if (itemsSource != m_ItemsSource) {
                ClearList();
            }

            m_ItemsSource = itemsSource;
            Refresh();
        }

        /// <summary>
        /// Will refresh the items within the list based on the selected index.
        /// </summary>
        public void Refresh()
        {
            // Null and empty sources are treated alike: no rows, and the empty notice is shown.
            if (m_ItemsSource == null || m_ItemsSource.Count == 0) {
                ClearList();
                return;
            }

            // Before the first layout pass the height is 0, so no visible range can be computed.
            // The GeometryChangedEvent handler calls Refresh again once layout exists. A scroll view
            // that ClearList collapsed to 0 is released so that the layout gives it room again.
            if (m_ScrollView.layout.height == 0) {
                m_ScrollView.style.height = new StyleLength(StyleKeyword.Auto);
                return;
            }

            // Disable the notice while rebuilding the list to prevent excessive recalculation.
            m_EmptyListNotice.style.display = DisplayStyle.None;

            // The content container should be the size of all of the list items.
            m_ScrollView.style.height = new StyleLength(StyleKeyword.Auto);
            float totalListHeight = 0;
            for (int i = 0; i < m_ItemsSource.Count; ++i) {
                totalListHeight += m_OnGetHeight(i);
            }
            // The content must be as tall as all rows together, or the scroller range would not
            // cover the list. Rows are absolutely positioned and do not size it.
            m_ScrollView.contentContainer.style.height = totalListHeight;

            // Show the scroll bar when items don't fit the container.
            var showScrollBar = totalListHeight > m_ScrollView.parent.layout.height;
            // The comparison uses the parent's height, because the scroll view's own height was
            // just set to auto.
            UIElementsUtility.SetScrollViewShowVertical(m_ScrollView, showScrollBar);

            // A non-zero vertical scroller value is set when the list is repainted after reordering. Reset the scroll offset when the repaint finishes.
            if (m_VerticalScrollerValue != 0) {
                m_ScrollView.verticalScroller.value = m_VerticalScrollerValue;
                m_VerticalScrollerValue = 0;
            }

            // Define a delta for the scroll region of the scroll bar.
            var verticalScrollerValue = m_ScrollView.verticalScroller.value;
            var lowVerticalValue = m_ScrollView.verticalScroller.lowValue;
            float highVerticalValue = totalListHeight - m_ScrollView.layout.height;
            // Fraction of the scroll range used, from 0 to 1. Example: ten 18-pixel rows (180
            // total) in a 90-pixel view with lowValue 0 and value 45 gives highVerticalValue 90
            // and ratio 45 / 90 = 0.5.
            var scrollRatio = (verticalScrollerValue - lowVerticalValue) / (highVerticalValue - lowVerticalValue);

            // Pixels scrolled past the top of the content. In the example, max(0, 180 - 90) * 0.5
            // = 45.
            var scrollHeight = Mathf.Max(0, totalListHeight - m_ScrollView.layout.height) * scrollRatio;
            var topOffset = 0f;
            var top = 0f;

            // Determine the first item to be rendered given the current scroll offset.
            m_TopIndex = 0;
            if (showScrollBar) {
                for (int i = 0; i < m_ItemsSource.Count; ++i) {
                    var listItemTop = topOffset;
                    topOffset += m_OnGetHeight(i);
                    // The first row whose bottom edge reaches scrollHeight becomes the top row,
                    // and top is its start. In the example the bottoms are 18, 36 and 54, so index
                    // 2 is chosen with top 36.
                    if (topOffset >= scrollHeight) {
                        m_TopIndex = i;
                        top = listItemTop;
                        break;
                    }
                }
            }

            var listItemIndex = 0;
            for (int i = m_TopIndex; i < m_ItemsSource.Count; ++i) {
                var itemHeight = m_OnGetHeight(i);
                listItemIndex = i - m_TopIndex;
                // The pool grows only when more rows are visible than exist. Existing rows are
                // moved and rebound instead of recreated.
                if (m_ListItems.Count <= listItemIndex) {
                    AddListItem(i, top, true);
                } else {
                    m_ListItems[listItemIndex].style.top = Mathf.RoundToInt(top);
                }
                if (m_HighlightSelectedItem) {
                    m_ListItems[listItemIndex].SetSelected(i == m_SelectedIndex);
                }
                // A reused row may now show another index, so drag and hover states from its
                // previous entry are cleared.
                m_ListItems[listItemIndex].SetDragged(false);
                m_ListItems[listItemIndex].SetHovered(false);
                m_ListItems[listItemIndex].style.height = itemHeight;
                m_OnBindItem(m_ListItems[listItemIndex].ItemContents, i);
                // Binding stops at the first row whose top lies at or below the bottom of the
                // visible region. That row is still bound, so the last partly visible row is
                // covered. Without a scroll bar every entry is bound.
                if (showScrollBar && top >= m_ScrollView.layout.height + scrollHeight) {
                    break;
                }
                top += itemHeight;
            }

            // If there are extra list items remove them.
            while (m_ListItems.Count > listItemIndex + 1) {
                RemoveListItem(m_ListItems.Count - 1);
            }
        }

        /// <summary>
        /// All of the ListItems should be disposed for a new IList item.
        /// </summary>
        public void ClearList() {
            // Clearing the selection first, while rows still exist, lets SelectItem unhighlight
            // the selected row and restyle the remove button.
            SelectItem(-1);
            for (int i = m_ListItems.Count - 1; i >= 0; --i) {
                RemoveListItem(i);
            }
            m_TopIndex = 0;
            // The height is collapsed so the empty notice takes the body's space.
            m_ScrollView.style.height = 0;
            m_EmptyListNotice.style.display = DisplayStyle.Flex;
        }

        /// <summary>
        /// Removes the item at the specified index.
        /// </summary>
        /// <param name="index">The index to remove the item at.</param>
        private void RemoveListItem(int index)
        {
            // Pooled rows can be handed to any list, so the selection class is removed before
            // return.
            m_ListItems[index].SetSelected(false);
            m_ListItems[index].RemoveFromHierarchy();
            GenericObjectPool.Return(m_ListItems[index]);
            m_ListItems.RemoveAt(index);
        }

        /// <summary>
        /// Adds a new list item at the specified index.
        /// </summary>
        /// <param name="index">The index to add the item at.</param>
        /// <param name="top">The local top coordinate.</param>
        /// <param name="addToEnd">Should the item be added to the end of the list?</param>
        /// <returns>The height of the added item.</returns>
        private float AddListItem(int index, float top, bool addToEnd)
        {
            var listItem = GenericObjectPool.Get<ListItem>();
            // Initialize returns false for a pooled row that already has contents for this list.
            // makeItem then is skipped and the existing contents are only rebound.
            if (listItem.Initialize(this, m_EnableReorder && m_OnReorder != null, index == m_SelectedIndex)) {
                if (m_OnMakeItem != null) { m_OnMakeItem(listItem.ItemContents, index); }
            }
            // The knob is enabled or disabled on every use, because a pooled row keeps its knob
            // across uses.
            listItem.EnableReorderKnob = m_EnableReorder;
            m_OnBindItem(listItem.ItemContents, index);
            if (index == m_SelectedIndex) {
                listItem.SetSelected(m_HighlightSelectedItem);
            }
            var itemHeight = m_OnGetHeight(index);
            listItem.style.height = itemHeight;

            if (addToEnd) {
                listItem.style.top = Mathf.RoundToInt(top);
                m_ScrollView.contentContainer.Add(listItem);
                m_ListItems.Add(listItem);
            } else {
                // Inserting at the front places the new row directly above the row currently at
                // position 1, so at least two rows must already exist.
                listItem.style.top = Mathf.RoundToInt(m_ListItems[1].style.top.value.value - itemHeight);
                m_ScrollView.contentContainer.Insert(0, listItem);
                m_ListItems.Insert(0, listItem);
            }
            return itemHeight;
        }

        /// <summary>
        /// The user clicked down on the item so select it.
        /// </summary>
        /// <param name="item">The item that was clicked.</param>
        public void MouseDown(ListItem item)
        {
            // IndexOfItem gives a row position. Adding m_TopIndex turns it into a data index.
            SelectItem(IndexOfItem(item) + m_TopIndex);
        }

        /// <summary>
        /// Selects the item at the specified index.
        /// </summary>
        /// <param name="index">The selected index</param>
        private void SelectItem(int index)
        {
            // Reselecting the current index, or choosing one at or beyond Count, does nothing and
            // fires no callback.
            if (index == m_SelectedIndex || index >= (m_ItemsSource == null ? 0 : m_ItemsSource.Count)) {
                return;
            }

            // Only visible rows carry a highlight. An index outside the row range has no row to
            // update.
            if (m_HighlightSelectedItem && m_SelectedIndex >= m_TopIndex && m_SelectedIndex < m_TopIndex + m_ListItems.Count) {
                m_ListItems[m_SelectedIndex - m_TopIndex].SetSelected(false);
            }
            m_SelectedIndex = index;
            if (m_HighlightSelectedItem && m_SelectedIndex >= m_TopIndex && m_SelectedIndex < m_TopIndex + m_ListItems.Count) {
                m_ListItems[m_SelectedIndex - m_TopIndex].SetSelected(true);
            }

            // Only real selections reach the callback. Deselection (-1) only restores the disabled
            // look of the remove button.
            if (index != -1) {
                if (m_RemoveButton != null) {
                    m_RemoveButton.RemoveFromClassList(EditorGUIUtility.isProSkin ? "button-disabled-dark" : "button-disabled-light");
                }

                if (m_OnSelection != null) {
                    m_OnSelection(m_SelectedIndex);
                }
            } else if (m_RemoveButton != null) {
                m_RemoveButton.AddToClassList(EditorGUIUtility.isProSkin ? "button-disabled-dark" : "button-disabled-light");
            }
        }

        /// <summary>
        /// Scrolls to the specified index.
        /// </summary>
        /// <param name="index">The specified index.</param>
        /// <remarks>
        /// Could use ScrollView.ScrollTo but there is no way to know if it will appear on the top or bottom of the scrollview.
        /// </remarks>
        private void ScrollToItem(int index)
        {
            // The first and last visible rows may be only partly shown, so only indices strictly
            // between them count as visible. Example: with m_TopIndex 4 and 6 rows, only indices 5
            // to 8 return early.
            if (index > m_TopIndex && index < m_TopIndex + m_ListItems.Count - 1) {
                return;
            }

            var height = 0f;
            for (int i = 0; i < index; ++i) {
                height += m_OnGetHeight(i);
            }
            // Make sure the current index is at the end of the list.
            if (index > m_TopIndex) {
                // Moving down aligns the item's bottom with the view's bottom. Example: 18-pixel
                // rows in a 90-pixel view, index 10: 180 - 90 + 18 = 108.
                height = height - m_ScrollView.layout.height + m_OnGetHeight(index);
            }

            var scrollOffset = m_ScrollView.scrollOffset;
            scrollOffset.y = height;
            m_ScrollView.scrollOffset = scrollOffset;
        }

        /// <summary>
        /// Moves an item to a new list index.
        /// </summary>
        /// <param name="fromIndex">The index that the item is currently at.</param>
        /// <param name="toIndex">The new index.</param>
        /// <param name="item">The item that should be moved.</param>
        public void MoveListItem(int fromIndex, int toIndex, ListItem item)
        {
            // fromIndex and toIndex are row positions, not data indices. The row order in
            // m_ListItems and in the content container must stay the same.
            m_ListItems.RemoveAt(fromIndex);
            m_ListItems.Insert(toIndex, item);
            item.RemoveFromHierarchy();
            m_ScrollView.contentContainer.Insert(toIndex, item);
        }

        /// <summary>
        /// Returns the index of the specified element.
        /// </summary>
        /// <param name="item">The item to query the index for.</param>
        /// <returns>The index of the given element, or -1 if not found.</returns>
        public int IndexOfItem(VisualElement item)
        {
            for (int i = 0; i < m_ListItems.Count; ++i) {
                if (m_ListItems[i] == item) {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// One visible row. It holds a contents element for the bind callback and, when reordering
        /// is enabled, a knob or row-wide drag manipulator.
        /// </summary>
        public class ListItem : VisualElement
        {
            private ReorderableList m_ReorderableList;
            private Image m_ReorderKnob;
            private VisualElement m_ItemContents;
            private ReorderableListManipulator m_ReorderManipulator;

            public bool EnableReorderKnob { set { m_ReorderKnob?.SetEnabled(value); } }
            public VisualElement ItemContents { get { return m_ItemContents; } }

            public ListItem()
            {
                name = "list-item";
                AddToClassList("unity-list-view__item");
                AddToClassList(EditorGUIUtility.isProSkin ? "list-item-dark" : "list-item-light");
                // Rows are absolutely positioned and stretched to full width. Refresh sets
                // style.top for each row.
                style.position = Position.Absolute;
                style.left = style.right = 0;
            }

            /// <summary>
            /// Initializes the ListItem.
            /// </summary>
            /// <param name="reorderableList">The backing list.</param>
            /// <param name="reorderable">Can the item be reordered?</param>
            /// <param name="selected">Is the item selected?</param>
            /// <returns>True if the item has been initialized.</returns>
            public bool Initialize(ReorderableList reorderableList, bool reorderable, bool selected)
            {
                // Reset the backing fields of ListItem if it is reused.
                if (m_ReorderableList != null && m_ReorderableList != reorderableList) {
                    m_ItemContents.RemoveFromHierarchy();
                    m_ItemContents = null;
                    if (m_ReorderManipulator != null) {
                        if (m_ReorderKnob != null) {
                            m_ReorderKnob.RemoveManipulator(m_ReorderManipulator);
                        }
                        this.RemoveManipulator(m_ReorderManipulator);
                        m_ReorderManipulator = null;
                    }
                    if (m_ReorderKnob != null) {
                        m_ReorderKnob.RemoveFromHierarchy();
                        m_ReorderKnob = null;
                    }
                }

                // Reused within the same list: the contents already exist, so only the visual
                // state is reset.
                if (m_ItemContents != null) {
                    SetSelected(m_ReorderableList.HighlightSelectedItem && selected);
                    SetHovered(false);
                    SetDragged(false);
                    return false;
                }

                m_ReorderableList = reorderableList;
                // Without selection highlighting the row drops the default list-view item class.
                if (!m_ReorderableList.HighlightSelectedItem) {
                    RemoveFromClassList("unity-list-view__item");
                }

                if (reorderable) {
                    m_ReorderManipulator = new ReorderableListManipulator(reorderableList, this);
                    SetupReorderManipulator();
                }
                m_ItemContents = new VisualElement();
                m_ItemContents.AddToClassList("flex-grow");
                Add(m_ItemContents);

                // Mouse handlers are registered only while the row is attached to a panel.
                // Detaching for the pool removes them.
                RegisterCallback<AttachToPanelEvent>((c) => {
                    RegisterCallback<MouseDownEvent>(OnMouseDown);
                    RegisterCallback<MouseEnterEvent>(OnMouseEnter);
                    RegisterCallback<MouseLeaveEvent>(OnMouseLeave);
                });
                RegisterCallback<DetachFromPanelEvent>((c) => {
                    UnregisterCallback<MouseDownEvent>(OnMouseDown);
                    UnregisterCallback<MouseEnterEvent>(OnMouseEnter);
                    UnregisterCallback<MouseLeaveEvent>(OnMouseLeave);
                });

                // Focusable rows let the list receive the arrow keys handled in OnKeyDown.
                focusable = true;

                return true;
            }

            /// <summary>
            /// Updates the reorder manipulator to be attached to the knob or list item.
            /// </summary>
            public void SetupReorderManipulator()
            {
                if (m_ReorderManipulator == null || m_ReorderableList == null) {
                    return;
                }

                // The manipulator is taken off both possible hosts before being added to one, so
                // it never runs on the knob and the row at once.
                if (m_ReorderKnob != null) {
                    m_ReorderKnob.RemoveManipulator(m_ReorderManipulator);
                }
                this.RemoveManipulator(m_ReorderManipulator);

                if (m_ReorderableList.ShowReorderKnob) {
                    if (m_ReorderKnob == null) {
                        m_ReorderKnob = new Image();
                        m_ReorderKnob.name = "knob";
                        // The knob texture is loaded by asset GUID.
                        m_ReorderKnob.image = EditorUtility.LoadAsset<Texture>("433038c2c9ae43240bed016f22e4221b");
                        Add(m_ReorderKnob);
                    }

                    m_ReorderKnob.AddManipulator(m_ReorderManipulator);
                } else {
                    // Without a knob, the whole row becomes the drag handle.
                    if (m_ReorderKnob != null) {
                        m_ReorderKnob.RemoveFromHierarchy();
                        m_ReorderKnob = null;
                    }
                    this.AddManipulator(m_ReorderManipulator);
                }
            }

            /// <summary>
            /// Mouse down event.
            /// </summary>
            /// <param name="evt">The MouseDownEvent.</param>
            private void OnMouseDown(MouseDownEvent evt)
            {
                // Only the left button selects, so other clicks leave the selection unchanged.
                if (evt.button != (int)MouseButton.LeftMouse) {
                    return;
                }

                m_ReorderableList.MouseDown(this);
            }

            /// <summary>
            /// Mouse enter event.
            /// </summary>
            /// <param name="e">The MouseEnterEvent.</param>
            private void OnMouseEnter(MouseEnterEvent e)
            {
                if (m_ReorderableList.HighlightHoveredItem) {
                    SetHovered(true);
                }
            }

            /// <summary>
            /// Mouse leave event.
            /// </summary>
            /// <param name="e">The MouseLeaveEvent.</param>
            private void OnMouseLeave(MouseLeaveEvent e)
            {
                if (m_ReorderableList.HighlightHoveredItem) {
                    SetHovered(false);
                }
            }

            /// <summary>
            /// Adds or removes the selected USS class.
            /// </summary>
            /// <param name="selected">Is the item selected?</param>
            public void SetSelected(bool selected)
            {
                if (selected) {
                    AddToClassList(EditorGUIUtility.isProSkin ? "list-item-selected-dark" : "list-item-selected-light");
                } else {
                    RemoveFromClassList(EditorGUIUtility.isProSkin ? "list-item-selected-dark" : "list-item-selected-light");
                }
            }

            /// <summary>
            /// Adds or removes the hover USS class.
            /// </summary>
            /// <param name="hovered">Is the item hovered?</param>
            public void SetHovered(bool hovered)
            {
                if (hovered) {
                    AddToClassList(EditorGUIUtility.isProSkin ? "list-item-hovered-dark" : "list-item-hovered-light");
                } else {
                    RemoveFromClassList(EditorGUIUtility.isProSkin ? "list-item-hovered-dark" : "list-item-hovered-light");
                }
            }

            /// <summary>
            /// Adds or removes the dragged USS class.
            /// </summary>
            /// <param name="dragged">Is the item dragged?</param>
            public void SetDragged(bool dragged)
            {
                if (dragged) {
                    AddToClassList("list-item-dragged");
                } else {
                    RemoveFromClassList("list-item-dragged");
                }
            }
        }
    }
}
