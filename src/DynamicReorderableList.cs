using Opsive.Shared.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;

namespace Opsive.Shared.Editor.UIElements
{
    /// <summary>
    /// A UIElement that has a dynamic sized reorderable list.
    /// </summary>
    public class DynamicReorderableList : VisualElement
    {
        private ReorderableList m_ReorderableList;
        private UnityEngine.Object m_UnityObject; // Has to be Unity object in order to properly set up value bindings.
        private Action<int, VisualElement> m_OnSizeElement; // Optionally specifies the how an element should be sized. The index specifies which element should be sized. Can be set to -1 to size all of the elements.
        /// <summary>
        /// -1 means nothing is pending, int.MaxValue means every element is being measured, and any
        /// other value is the single index being measured.
        /// </summary>
        private int m_DirtyElementIndex = -1; // Specifies which element index needs to be resized.
        private int[] m_ElementHeights; // Caches the height of the element.
        private VisualElement m_ParentSizingElement; // The main sizing parent element.
        private VisualElement[] m_SizingElements; // The element that is used to calculate the height of the element with child elements.
        private float m_ScrollViewOffset; // The offset of the previous scrollview.
        private float m_ElementHeightBuffer;

        public float ElementHeightBuffer { get => m_ElementHeightBuffer; set => m_ElementHeightBuffer = value; }
        public Button AddButton { get => m_ReorderableList.AddButton; }
        public Button RemoveButton { get => m_ReorderableList.RemoveButton; }
        public IList ItemsSource { get => m_ReorderableList.ItemsSource; set => Refresh(value); }
        public List<ReorderableList.ListItem> ListItems { get => m_ReorderableList.ListItems; }
        public int TopIndex { get => m_ReorderableList.TopIndex; }
        public bool HighlightSelectedItem { get => m_ReorderableList.HighlightSelectedItem; set => m_ReorderableList.HighlightSelectedItem = value; }
        public bool HighlightHoveredItem { get => m_ReorderableList.HighlightHoveredItem; set => m_ReorderableList.HighlightHoveredItem = value; }
        public int SelectedIndex { get => m_ReorderableList.SelectedIndex; set => m_ReorderableList.SelectedIndex = value; }
        public bool EnableRemove { set { m_ReorderableList.EnableRemove = value; } }
        public bool EnableAdd { set { m_ReorderableList.EnableAdd = value; } }
        public bool EnableReorder { set { m_ReorderableList.EnableReorder = value; } }
        public bool ShowReorderKnob { get => m_ReorderableList.ShowReorderKnob; set => m_ReorderableList.ShowReorderKnob = value; }
        public bool ReorderItemSource { set { m_ReorderableList.ReorderItemSource = value; } }
        public bool DeselectOnHeaderClick { get => m_ReorderableList.DeselectOnHeaderClick; set => m_ReorderableList.DeselectOnHeaderClick = value; }
        public VisualElement DropBar { get => m_ReorderableList.DropBar; }
        public ReorderableListReorderCallbacks ReorderCallbacks { get => m_ReorderableList.ReorderCallbacks; set => m_ReorderableList.ReorderCallbacks = value; }
        public Action<int, int> OnReorder { get => m_ReorderableList.OnReorder; }

        /// <summary>
        /// Constructor for the DynamicReorderableList.
        /// </summary>
        /// <param name="window">The reference to the EditorWindow.</param>
        /// <param name="unityObject">The Unity Object that is used to create the ReorderableList.</param>
        /// <param name="itemsSource">The original list that is being wrapped.</param>
        /// <param name="makeItem">The callback when a new item should be made.</param>
        /// <param name="bindItem">The callback when a new item should be bound to the object.</param>
        /// <param name="header">The callback when the header should be setup.</param>
        /// <param name="onSelection">The callback when the list makes a selection.</param>
        /// <param name="onAdd">The callback for when a new object is made.</param>
        /// <param name="onRemove">The callback for when an item is removed.</param>
        /// <param name="onReorder">The callback for when the list is reordered.</param>
        /// <param name="onSizeElement">Optionally specifies the how an element should be sized. The index specifies which element should be sized. Can be set to -1 to size all of the elements.</param>
        public DynamicReorderableList(EditorWindow window, UnityEngine.Object unityObject, IList itemsSource, Action<VisualElement, int> makeItem, Action<VisualElement, int> bindItem,
                                Action<VisualElement> header, Action<int> onSelection, Action onAdd, Action<int> onRemove, Action<int, int> onReorder, Action<int, VisualElement> onSizeElement)
        {
            m_UnityObject = unityObject;
            if (onAdd != null) {
                // Combining delegates here means onAdd also resizes; when onAdd is null the list
                // gets no add callback.
                onAdd += UpdateSize;
            }
            if (onRemove != null) {
                // Removed heights are dropped at the same index so cached heights stay aligned
                // with the items.
                onRemove += (index) => { ArrayUtility.RemoveAt(ref m_ElementHeights, index); };
            }

            m_ReorderableList = new ReorderableList(itemsSource, (parent, index) =>
            {
                if (makeItem != null) {
                    makeItem(parent, index);
                    // The geometry callback is hooked on the first child of each row while the row
                    // is attached, so row size changes trigger remeasuring.
                    parent.RegisterCallback<AttachToPanelEvent>((c) => { parent.ElementAt(0).RegisterCallback<GeometryChangedEvent>(OnElementGeometryChanged); });
                    parent.RegisterCallback<DetachFromPanelEvent>((c) => { parent.ElementAt(0).UnregisterCallback<GeometryChangedEvent>(OnElementGeometryChanged); });
                }
            }, bindItem, header, (index) => {
                // Row height is the cached measured height plus the buffer; this indexes the
                // cache, so it must stay as long as the items source.
                return m_ElementHeights[index] + m_ElementHeightBuffer;
            }, onSelection, onAdd, onRemove, (startIndex, targetIndex) => {
                 // Moves the dragged item and the rest of its group together, walking from the far
                 // end when moving down so earlier moves do not shift later ones; with a group
                 // count of 2 and a move from 1 to 5, the heights at 3, 2 and 1 go to 5, 4 and 3.
                 var count = m_ReorderableList.DragGroupCount;
                 var offsetIndex = 0;
                 for (int i = 0; i <= count; ++i)
                 {
                     var elementIndex = targetIndex > startIndex ? (startIndex + count) - i : startIndex + i;
                     var offsetTargetIndex = targetIndex > startIndex ? targetIndex - offsetIndex : targetIndex + offsetIndex;
                     UIElementsUtility.MoveItemInList(m_ElementHeights, elementIndex, offsetTargetIndex);
                     offsetIndex++;
                 }
                 if (onReorder != null) {
                     onReorder(startIndex, targetIndex);
                 }
             });
            Add(m_ReorderableList);
            m_OnSizeElement = onSizeElement;

            m_ParentSizingElement = new VisualElement();
            // A very large height keeps hidden measuring elements from being squeezed, so their
            // layout height reflects their full content.
            m_ParentSizingElement.style.height = m_ParentSizingElement.style.minHeight = 2147483648;

            // In play mode or without a window, the geometry event is also hooked on this element
            // itself so measuring still completes.
            if (EditorApplication.isPlayingOrWillChangePlaymode || window == null) {
                RegisterCallback<AttachToPanelEvent>((c) => { RegisterCallback<GeometryChangedEvent>(OnElementGeometryChanged); });
                RegisterCallback<DetachFromPanelEvent>((c) => { UnregisterCallback<GeometryChangedEvent>(OnElementGeometryChanged); });
            }

            UpdateSize(itemsSource);
        }

        /// <summary>
        /// The specified element has had its geometry changed.
        /// </summary>
        /// <param name="evt">The geometry changed event.</param>
        private void OnElementGeometryChanged(GeometryChangedEvent evt)
        {
            if (m_DirtyElementIndex == -1 || m_ElementHeights == null) {
                return;
            }

            // Measuring all elements reads each sizing element by index; a single element always
            // uses slot 0.
            if (m_DirtyElementIndex == int.MaxValue) {
                for (int i = m_ElementHeights.Length - 1; i >= 0; --i) {
                    // Heights are truncated to whole pixels.
                    m_ElementHeights[i] = (int)m_SizingElements[i].layout.height;
                    m_SizingElements[i].UnregisterCallback<GeometryChangedEvent>(OnElementGeometryChanged);
                    m_SizingElements[i].Clear();
                    m_SizingElements[i].RemoveFromHierarchy();
                }
            } else {
                m_ElementHeights[m_DirtyElementIndex] = (int)m_SizingElements[0].layout.height;
                m_SizingElements[0].UnregisterCallback<GeometryChangedEvent>(OnElementGeometryChanged);
                m_SizingElements[0].Clear();
                m_SizingElements[0].RemoveFromHierarchy();
            }
            // Clearing the dirty marker before refreshing lets later Refresh calls start a new
            // measure.
            m_DirtyElementIndex = -1;
            m_ParentSizingElement.RemoveFromHierarchy();
            m_ReorderableList.Refresh();
            // Restores the scroll position cached before measuring, since refreshing the list
            // would otherwise reset it.
            m_ReorderableList.VerticalScrollerValue = m_ScrollViewOffset;
        }

        /// <summary>
        /// Refreshes the dynamic list.
        /// </summary>
        public void Refresh()
        {
            // A measure already in progress is not restarted.
            if (m_DirtyElementIndex != -1) {
                return;
            }

            m_DirtyElementIndex = int.MaxValue;
            UpdateSize(m_ReorderableList.ItemsSource);
        }

        /// <summary>
        /// Refreshes the dynamic list with the specified item source list.
        /// </summary>
        /// <param name="itemsSource">The list which is used to create the reorderablelist.</param>
        public void Refresh(IList itemsSource)
        {
            // A new items source always forces a full remeasure, even while another measure is
            // pending.
            if (m_DirtyElementIndex != -1 && itemsSource == m_ReorderableList.ItemsSource) {
                return;
            }

            m_DirtyElementIndex = int.MaxValue;
            UpdateSize(itemsSource);
        }

        /// <summary>
        /// Updates the element size if a new element has been added or removed.
        /// </summary>
        public void UpdateSize()
        {
            UpdateSize(m_ReorderableList.ItemsSource);
        }

        /// <summary>
        /// Updates the element size if a new element has been added or removed. Allows the ItemsSource to be changed.
        /// </summary>
        /// <param name="itemsSource">The list which is used to create the reorderablelist.</param>
        private void UpdateSize(IList itemsSource)
        {
            m_ParentSizingElement.Clear(); // Clear the previous size elements.
            m_ScrollViewOffset = m_ReorderableList.VerticalScrollerValue; // Cache the scrollview offset.
            if (itemsSource != null) {
                // A count change resizes both caches and forces a full remeasure; new slots start
                // at height 0 until measured.
                if (m_ElementHeights == null || itemsSource.Count != m_ElementHeights.Length) {
                    if (m_ElementHeights == null) {
                        m_ElementHeights = new int[itemsSource.Count];
                        m_SizingElements = new VisualElement[itemsSource.Count];
                    } else {
                        Array.Resize(ref m_ElementHeights, itemsSource.Count);
                        Array.Resize(ref m_SizingElements, itemsSource.Count);
                    }
                    m_DirtyElementIndex = int.MaxValue;
                }

                if (m_DirtyElementIndex != -1) {
                    if (m_DirtyElementIndex == int.MaxValue) {
                        for (int i = 0; i < itemsSource.Count; ++i) {
                            m_SizingElements[i] = new VisualElement();
                            m_SizingElements[i].RegisterCallback<GeometryChangedEvent>(OnElementGeometryChanged);
                            if (m_OnSizeElement == null) {
                                // Without a sizing callback, public fields are drawn into a hidden
                                // element only to take their height.
                                FieldInspectorView.AddFields(m_UnityObject, itemsSource[i], MemberVisibility.Public, m_SizingElements[i], null, null, null, false, null, Controls.LabelControl.WidthAdjustment.None, null, null);
                            } else {
                                m_OnSizeElement(i, m_SizingElements[i]);
                            }
                            m_ParentSizingElement.Add(m_SizingElements[i]);
                        }
                    } else {
                        m_SizingElements[0] = new VisualElement();
                        m_SizingElements[0].RegisterCallback<GeometryChangedEvent>(OnElementGeometryChanged);
                        if (m_OnSizeElement == null) {
                            FieldInspectorView.AddFields(m_UnityObject, itemsSource[m_DirtyElementIndex], MemberVisibility.Public, m_SizingElements[0], null, null, null, false, null, Controls.LabelControl.WidthAdjustment.None, null, null);
                        } else {
                            m_OnSizeElement(m_DirtyElementIndex, m_SizingElements[0]);
                        }
                        m_ParentSizingElement.Add(m_SizingElements[0]);
                    }
                    // The sizing elements must be in the panel to get a layout, and the geometry
                    // event then finishes the measure.
                    Add(m_ParentSizingElement);
                }
            } else {
                // A null items source drops all cached heights and sizing elements and cancels any
                // pending measure.
                m_ElementHeights = null;
                m_DirtyElementIndex = -1;
                if (m_SizingElements != null) {
                    for (int i = 0; i < m_SizingElements.Length; ++i) {
                        m_SizingElements[i].UnregisterCallback<GeometryChangedEvent>(OnElementGeometryChanged);
                        m_SizingElements[i].Clear();
                        m_SizingElements[i].RemoveFromHierarchy();
                    }
                    m_SizingElements = null;
                }
            }

            // Passing the same source refreshes in place; a different one replaces the list's
            // source.
            if (m_ReorderableList.ItemsSource == itemsSource) {
                m_ReorderableList.Refresh();
            } else {
                m_ReorderableList.Refresh(itemsSource);
            }
        }
    }
}
