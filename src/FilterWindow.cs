/*
 * Shows a drop-down editor window for picking a type, method or property from a tree built by
 * FilterWindowProvider, with text search, level-by-level navigation through sliding lists and an
 * optional array or list wrapper for the chosen type. ShowFilterWindow validates the request, has
 * the shared instance initialize itself and places the window inside the source window; the UI is
 * built on the first initialize and only refreshed on later ones. When the provider reports a
 * background thread, the window polls it on the UI scheduler and rebuilds the tree once it ends,
 * remapping the lists that are open. Two ListViewContainers read the same tree: one shows the
 * children of a parent index, and the other is shown only while a slide between levels runs.
 * Picking an element calls the selection callback before closing; OnDestroy calls the no-selection
 * callback only while the no-selection flag is still set.
 */
using Opsive.Shared.Editor.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using Opsive.Shared.Utility;
using System.Reflection;
using System.Text;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;
using EditorUtility = Opsive.Shared.Editor.Utility.EditorUtility;

namespace Opsive.Shared.Editor.UIElements
{
    /// <summary>
    /// One instance is kept in a static field and reused, so its fields carry over from one show to
    /// the next and Initialize must reset every per-show value before refreshing the UI.
    /// </summary>
    public class FilterWindow : EditorWindow
    {
        /// <summary>
        /// Specifies which providers should supply the search items.
        /// </summary>
        public enum FilterType
        {
            /// <summary>
            /// Class, Properties and PropertiesObject get a taller minimum height and a details
            /// panel, and Class is the only type whose search keeps elements with an Order of 0.
            /// </summary>
            Class,
            /// <summary>
            /// AvailableTypes, AllTypes and AllNonUnityObjectTypes are the three types whose search
            /// results are built with the fifth Element constructor argument set to true.
            /// </summary>
            AvailableTypes,
            /// <summary>
            /// AllTypes, AllNonUnityObjectTypes and Properties show the activity indicator in every
            /// list until loading completes.
            /// </summary>
            AllTypes,
            AllNonUnityObjectTypes,
            Properties,
            /// <summary>
            /// PropertiesObject is rejected by ShowFilterWindow unless the properties object is a
            /// GameObject, ScriptableObject or Component.
            /// </summary>
            PropertiesObject
        }

        /// <summary>
        /// An element with this name and no action object is an explicit empty choice: selecting it
        /// passes null to the selection callback instead of opening a level, and its row shows the
        /// selected icon.
        /// </summary>
        private const string c_NullElementName = "(none)";
        public static string NullElementName => c_NullElementName;
        /// <summary>
        /// Holds the shared window; it stays null until the Instance getter is first read.
        /// </summary>
        private static FilterWindow s_Instance;
        private static FilterWindow Instance
        {
            get
            {
                // Unity's overloaded equality makes a destroyed window compare equal to null, so a
                // closed window is replaced by a fresh one with no UI built yet.
                if (s_Instance == null) {
                    s_Instance = CreateInstance<FilterWindow>();
                    // HideAndDontSave keeps the window out of the hierarchy and out of saved data,
                    // and stops unused-asset unloading from removing it between shows.
                    s_Instance.hideFlags = HideFlags.HideAndDontSave;
                }
                return s_Instance;
            }
        }

        private FilterWindowProvider.Element[] m_Tree;
        /// <summary>
        /// The containers read elements through this property, so the same index means a position
        /// in the full tree while the search box is empty and a position in the flat result list
        /// while it has text.
        /// </summary>
        public IList<FilterWindowProvider.Element> Tree
        {
            get {
                if (string.IsNullOrEmpty(m_SearchField.value)) {
                    return m_Tree;
                } else {
                    return m_SearchTree;
                }
            }
        }

        /// <summary>
        /// Created on the first search and cleared, not replaced, on every later change of the
        /// search text.
        /// </summary>
        private List<FilterWindowProvider.Element> m_SearchTree;

        private ToolbarSearchField m_SearchField;
        private VisualElement m_HorizontalElement;
        /// <summary>
        /// Created only when the first build of the UI asks for collection options; later shows
        /// only enable or disable it, and SelectObject wraps types only while it is enabled.
        /// </summary>
        private RadioButtonGroup m_CollectionGroup;
        /// <summary>
        /// The list the user works in; its clicks and title presses drive selection and navigation.
        /// </summary>
        private ListViewContainer m_CurrentContainer;
        /// <summary>
        /// Has no callbacks and is visible only during a slide; it shows the level being moved to
        /// until MoveLists hands its index over to the current container.
        /// </summary>
        private ListViewContainer m_TransitionToContainer;
        private string m_Title;
        /// <summary>
        /// Resting offset of the current container, captured when it is created and restored after
        /// each slide and on every later show.
        /// </summary>
        private Vector3 m_StartPosition;
        /// <summary>
        /// Repeating 10 ms job that runs MoveLists; it is paused when the slide ends and a new one
        /// is scheduled for the next slide.
        /// </summary>
        private IVisualElementScheduledItem m_TransitionToScheduler;
        private bool m_LoadComplete;
        public bool LoadComplete => m_LoadComplete;
        /// <summary>
        /// Set to true on each Initialize and overwritten by CloseFilterWindow; OnDestroy reads it
        /// to decide whether to call the no-selection callback.
        /// </summary>
        private bool m_NoSelectionCallback;
        /// <summary>
        /// True while sliding into a child level and false while sliding back to a parent;
        /// MoveLists reads it on every tick.
        /// </summary>
        private bool m_ForwardTransition;
        /// <summary>
        /// Style class for the focused row, chosen once from the editor skin when the UI is first
        /// built.
        /// </summary>
        private string m_ItemFocusClassName;
        private EditorWindow m_SourceWindow;
        private FilterType m_FilterType;
        private object m_SelectedObject;
        /// <summary>
        /// The selection with any collection wrapper removed when collection options are shown;
        /// rows whose action object equals it get the selected icon, and the radio group sends it
        /// again when the collection choice changes.
        /// </summary>
        private object m_SingularSelectedObject;
        private Action<object, Type, Vector2> m_OnSelection;
        private Action m_OnNoSelection;
        /// <summary>
        /// Tree index of the level being viewed, or -1 for the root; it limits the search to that
        /// subtree and is the level restored when the search text is cleared.
        /// </summary>
        private int m_SearchParentIndex = -1;

        /// <summary>
        /// Read by the containers and rows to tell whether a search is active, which changes the
        /// header back indicator and how names are shown.
        /// </summary>
        public string SearchTerm => m_SearchField.value;

        /// <summary>
        /// Shows a new filter window at the specified position.
        /// </summary>
        /// <param name="sourceWindow"></param>
        /// <param name="context">The context of the filter window.</param>
        /// <param name="baseTypes">What types the filter is filtering for.</param>
        /// <param name="filterType">How the filter should behave.</param>
        /// <param name="title">What the title of the filter window is.</param>
        /// <param name="showCollectionType">Should the window show the collection type options.</param>
        /// <param name="selectedObject">What object is currently selected.</param>
        /// <param name="onSelection">The terminate selection callback.</param>
        /// <param name="onValidateType">An optional callback that is called before a type is included.</param>
        /// <param name="propertiesObject">The object for the FilterType.Properties or FilterType.PropertiesObject FilterTypes.</param>
        /// <param name="onNoSelection"></param>
        public static void ShowFilterWindow(EditorWindow sourceWindow, SearchWindowContext context, Type[] baseTypes, FilterType filterType, string title, bool showCollectionType,
                                            object selectedObject, Action<object, Type, Vector2> onSelection, Func<Type, bool> onValidateType = null, UnityEngine.Object propertiesObject = null, Action onNoSelection = null)
        {
            // The check runs before the shared instance is touched, so a rejected call leaves any
            // open window and its callbacks as they were.
            if (filterType == FilterType.PropertiesObject && !IsValidPropertiesObject(propertiesObject)) {
                Debug.LogError("Error: A FilterType of PropertiesObject must contain a property object of type GameObject, ScriptableObject, or Component.");
                return;
            }

            Instance.Initialize(sourceWindow, baseTypes, filterType, title, showCollectionType, selectedObject, onSelection, onValidateType, propertiesObject, onNoSelection);
            // Width is at least 340, whatever the context asks for.
            var width = Math.Max(context.RequestedWidth, 340f);
            var height = context.RequestedHeight;
            // The filter types that show a details panel below the list get a taller minimum
            // height.
            float minHeight = filterType switch
            {
                FilterType.Class => 430f,
                FilterType.Properties => 430f,
                FilterType.PropertiesObject => 430f,
                _ => 330f
            };

            // The height is the larger of the requested height and the minimum, for example a
            // request of 200 for Class gives 430.
            var size = new Vector2(width, Math.Max(height, minHeight));

            // The anchor rect is centred on the mouse and starts 16 pixels above it, for example a
            // mouse x of 500 and a width of 340 give x = 330; its height is 1 because the window
            // size is passed separately to ShowAsDropDown.
            var position = new Rect(context.MousePosition.x - size.x / 2, context.MousePosition.y - 16, size.x, 1);
            // Without a source window the rect is left where the mouse put it.
            if (sourceWindow != null) {
                var sourcePosition = sourceWindow.position;
                // Horizontal clamping keeps the window inside the source window, for example a
                // source at x = 100 with width 400 moves an anchor at x = 50 to 100, and one at x
                // = 300 to 160.
                if (position.x < sourcePosition.x) {
                    position.x = sourcePosition.x;
                } else if (position.x + position.width > sourcePosition.x + sourcePosition.width) {
                    position.x = sourcePosition.x + sourcePosition.width - position.width;
                }
                // The vertical check uses the full window height rather than the anchor height, so
                // the whole drop-down, not only its anchor, stays inside the source window.
                if (position.y < sourcePosition.y) {
                    position.y = sourcePosition.y;
                } else if (position.y + size.y > sourcePosition.y + sourcePosition.height) {
                    position.y = sourcePosition.y + sourcePosition.height - size.y;
                }
            }

            // ShowAsDropDown shows the window at the clamped anchor with the width of the anchor
            // and the computed height.
            Instance.ShowAsDropDown(position, new Vector2(position.width, size.y));
        }

        /// <summary>
        /// Does the properties object contain the correct type?
        /// </summary>
        /// <param name="propertiesObject">The object containing properties.</param>
        /// <returns>True if the properties object contains the correct type.</returns>
        public static bool IsValidPropertiesObject(UnityEngine.Object propertiesObject)
        {
            // A null object fails before the type checks run.
            if (propertiesObject == null) { return false; }

            // Only these three Unity object kinds pass; any other object, such as a material or
            // texture, fails.
            if (!(propertiesObject is GameObject) && !(propertiesObject is ScriptableObject) && !(propertiesObject is Component)) { return false; }

            return true;
        }

        /// <summary>
        /// Resets the per-show state, builds the tree and schedules search focus, then either
        /// refreshes the UI kept from an earlier show or builds it for the first time. Callbacks
        /// registered in the build branch capture the arguments of that first call.
        /// </summary>
        private void Initialize(EditorWindow sourceWindow, Type[] baseTypes, FilterType filterType, string title, bool showCollectionType,
                                object selectedObject, Action<object, Type, Vector2> onSelection, Func<Type, bool> onValidateType, UnityEngine.Object propertiesObject, Action onNoSelection)
        {
            rootVisualElement.name = "filter-window";
            m_SourceWindow = sourceWindow;
            m_FilterType = filterType;
            m_SelectedObject = selectedObject;
            // When collection options are shown the selection is passed through
            // CollectionType.GetSingularCollectionType, and the result is used for matching rows
            // and for rewrapping on a radio change.
            m_SingularSelectedObject = showCollectionType ? CollectionType.GetSingularCollectionType(m_SelectedObject) : m_SelectedObject;
            m_OnSelection = onSelection;
            m_OnNoSelection = onNoSelection;
            // Cleared for every show so the activity indicator shows until the provider callback
            // reports that loading is done.
            m_LoadComplete = false;
            // The tree is built once immediately with a callback that reports the background load.
            // A null thread means everything was available synchronously, so loading is already
            // complete; a started thread means the UI polls every 10 ms until the thread ends and
            // then rebuilds the tree (also when the thread has already ended by now).
            m_Tree = FilterWindowProvider.GetTree(baseTypes, filterType, propertiesObject, title, thread => {
                // A null thread means nothing is loading in the background, so the lists are
                // already complete.
                if (thread == null) {
                    m_LoadComplete = true;
                } else {
                    // The poll repeats every 10 ms and stops only once the thread has ended and no
                    // slide is in progress, so the rebuild branch also runs on ticks that fall
                    // during a slide.
                    rootVisualElement.schedule.Execute(() => {
                        if (thread.IsAlive) {
                            // Thread has not completed. Update the UI.
                            if (m_CurrentContainer.IsEmpty) {
                                m_CurrentContainer.UpdateActivityIndicator();
                            }
                            if (m_TransitionToContainer.IsVisible && m_TransitionToContainer.IsEmpty) {
                                m_TransitionToContainer.UpdateActivityIndicator();
                            }
                        } else {
                            // The thread has completed. Refresh the UI.
                            m_LoadComplete = true;
                            // The old tree is kept so the levels open in both containers can be
                            // found again by content, because the rebuilt tree may place them at
                            // other indices.
                            var previousTree = m_Tree;
                            // The rebuild passes no load callback, so it cannot start another
                            // poll.
                            m_Tree = FilterWindowProvider.GetTree(baseTypes, filterType, propertiesObject, title, null, onValidateType);
                            var parentIndex = -1;
                            var transitionToIndex = -1;
                            // Reconstruct the index values.
                            FilterWindowProvider.Element? currentContainer = null;
                            // Index -1 means the root, which has no element to look up, so the
                            // container stays null and the root is shown again after the rebuild.
                            if (m_CurrentContainer.Index >= 0 && m_CurrentContainer.Index < previousTree.Length) {
                                currentContainer = previousTree[m_CurrentContainer.Index];
                            }
                            FilterWindowProvider.Element? transitionToContainer = null;
                            if (m_TransitionToContainer.Index >= 0 && m_TransitionToContainer.Index < previousTree.Length) {
                                transitionToContainer = previousTree[m_TransitionToContainer.Index];
                            }

                            // An element counts as the same level when both its FullName and its
                            // action object match; the first match wins, and the scan stops once
                            // the current level is found and the transition level is found or not
                            // needed.
                            for (int i = 0; i < m_Tree.Length; ++i) {
                                var element = m_Tree[i];
                                if (currentContainer != null && parentIndex == -1 && element.FullName == currentContainer.Value.FullName && element.ActionObject == currentContainer.Value.ActionObject) {
                                    // The search parent follows the remapped level so that later
                                    // searches stay inside the same subtree.
                                    m_SearchParentIndex = parentIndex = i;
                                }
                                if (transitionToContainer != null && transitionToIndex == -1 && element.FullName == transitionToContainer.Value.FullName && element.ActionObject == transitionToContainer.Value.ActionObject) {
                                    transitionToIndex = i;
                                }
                                if (parentIndex != -1 && (!m_TransitionToContainer.IsVisible || transitionToIndex != -1)) {
                                    break;
                                }
                            }
                            // The current list is rebuilt at the remapped index, keeping its title
                            // and passing its previous focus value when it is positive and 0
                            // otherwise.
                            m_CurrentContainer.Refresh(parentIndex, m_CurrentContainer.Title, m_CurrentContainer.FocusIndex > 0 ? m_CurrentContainer.FocusIndex : 0);
                            if (m_TransitionToContainer.IsVisible) {
                                // The transition list is remapped only while a slide is running,
                                // because a hidden one is refreshed again before its next use.
                                m_TransitionToContainer.Refresh(transitionToIndex, m_TransitionToContainer.Title, m_TransitionToContainer.FocusIndex > 0 ? m_TransitionToContainer.FocusIndex : 0);
                            }
                        }
                    }).Every(10).Until(() => !thread.IsAlive && !m_TransitionToContainer.IsVisible);
                }
            }, onValidateType);
            // The title is kept for naming the root level when sliding back to it and for
            // refreshing after a search change.
            m_Title = title;
            // Armed for every show; CloseFilterWindow can clear it, and OnDestroy calls the
            // no-selection callback only while it is still set.
            m_NoSelectionCallback = true;
            // Focusing waits 100 ms so the search field is shown before it takes focus.
            rootVisualElement.schedule.Execute((TimerState evt) => {
                m_SearchField.Focus();
                // On the editor versions matched by the version string, the inner text input is
                // focused as well, so typing goes straight into the search box.
                if (Application.unityVersion.Contains("2022") || Application.unityVersion.Contains("2023")) {
                    m_SearchField.Q("unity-text-input").Focus();
                }
            }).StartingIn(100);

            // A horizontal element left from an earlier show means the UI already exists on this
            // instance, so only titles, position, list contents and the collection group are
            // refreshed.
            if (m_HorizontalElement != null) {
                // The filter window already exists. Refresh the containers.
                m_TransitionToContainer.DefaultTitle = m_CurrentContainer.DefaultTitle = title;
                // Moves the current list back to its resting offset in case an earlier show closed
                // during a slide.
                m_CurrentContainer.Position = m_StartPosition;
                m_CurrentContainer.Refresh(-1, title, 0);

                if (m_CollectionGroup != null) {
                    m_CollectionGroup.SetEnabled(showCollectionType);
                    if (showCollectionType) {
                        // The collection enum value of the selection is used as the radio index,
                        // which matches the labels built below from Enum.GetValues.
                        m_CollectionGroup.SelectedIndex = (int)CollectionType.GetCollectionType(m_SelectedObject);
                    }
                }
            } else {
                // The window stylesheet is loaded by asset identifier and supplies the classes
                // used throughout the layout.
                rootVisualElement.styleSheets.Add(EditorUtility.LoadAsset<StyleSheet>("e70f56fae2d84394b861a2013cb384d0"));

                m_ItemFocusClassName = EditorGUIUtility.isProSkin ? "list-item-focus-dark" : "list-item-focus-light";

                // The search filter.
                m_SearchField = new ToolbarSearchField();
                // Every change of the search text rebuilds the flat result list and then refreshes
                // the current list from it.
                m_SearchField.RegisterCallback<ChangeEvent<string>>((evt) =>
                {
                    // All spaces are removed before matching, so typing "set value" searches for
                    // "setvalue".
                    var searchValue = evt.newValue.Replace(" ", "");
                    UpdateSearchFilter(searchValue, filterType);

                    // An empty search returns to the level that was open before searching; any
                    // text shows the results, which all have ParentIndex -1 and so appear as one
                    // flat list at index -1.
                    m_CurrentContainer.Refresh(string.IsNullOrEmpty(searchValue) ? m_SearchParentIndex : -1, m_Title, 0);
                });
                rootVisualElement.Add(m_SearchField);

                if (showCollectionType) {
                    // One radio label is made per collection enum value, using the value names in
                    // the order Enum.GetValues returns them.
                    var collectionBoxes = Enum.GetValues(typeof(CollectionType.Collection));
                    var possibilityLabels = new string[collectionBoxes.Length];
                    for (int i = 0; i < collectionBoxes.Length; i++) {
                        possibilityLabels[i] = collectionBoxes.GetValue(i).ToString();
                    }
                    // Changing the radio choice sends the current selection to the callback again,
                    // wrapped as the new collection kind, without closing the window.
                    m_CollectionGroup = new RadioButtonGroup(string.Empty, possibilityLabels, (int)CollectionType.GetCollectionType(m_SelectedObject), selectedIndex =>
                    {
                        // With no current selection there is nothing to send again.
                        if (m_SingularSelectedObject == null) { return; }

                        Type matchingBaseType = null;
                        // The base type passed to the callback is the first of the given base
                        // types that the selection can be assigned to, or null when none matches.
                        if (baseTypes != null && m_SelectedObject != null) {
                            // The singular object is the one that is wrapped. It may be a Type
                            // itself or an instance, so the type to compare against the base types
                            // is taken accordingly.
                            var selectedObjectType = m_SingularSelectedObject is Type ? m_SingularSelectedObject as Type : m_SingularSelectedObject.GetType();
                            for (int i = 0; i < baseTypes.Length; ++i) {
                                if (baseTypes[i].IsAssignableFrom(selectedObjectType)) {
                                    matchingBaseType = baseTypes[i];
                                    break;
                                }
                            }
                        }

                        // SelectObject applies the chosen wrapper before calling the selection
                        // callback.
                        SelectObject(m_SingularSelectedObject, matchingBaseType);
                    });
                    m_CollectionGroup.style.alignSelf = Align.Center;
                    rootVisualElement.Add(m_CollectionGroup);
                }

                // Both containers are added to this element side by side so a slide can move one
                // out while the other moves in.
                m_HorizontalElement = new VisualElement();
                m_HorizontalElement.AddToClassList("horizontal-layout-list");
                rootVisualElement.Add(m_HorizontalElement);

                // Clicking a row of the current list goes to SelectElement, and pressing its
                // header goes to StartTransition to move up a level.
                m_CurrentContainer = new ListViewContainer(this, m_HorizontalElement, title, SelectElement, StartTransition);
                // The resting offset is taken from the container just after it is made, before any
                // slide moves it.
                m_StartPosition = m_CurrentContainer.Position;
                // The first build shows the root level with the first row focused.
                m_CurrentContainer.Refresh(-1, title, 0);

                // The transition list gets no callbacks, so clicks on it during a slide do
                // nothing.
                m_TransitionToContainer = new ListViewContainer(this, m_HorizontalElement, title, null, null);
                // Hidden until StartTransition starts a slide.
                m_TransitionToContainer.IsVisible = false;

                // The containers are sized after the first layout pass, because the layout width
                // and height are not known before then.
                rootVisualElement.RegisterCallback<GeometryChangedEvent>(OnGeometryChanged);
                // Mouse and wheel handlers exist only while the window is attached to a panel, and
                // they are removed on detach so a hidden window keeps no handlers.
                rootVisualElement.RegisterCallback<AttachToPanelEvent>(c => {
                    rootVisualElement.RegisterCallback<MouseDownEvent>(OnMouseDown);
                    rootVisualElement.RegisterCallback<WheelEvent>(OnActiveAreaWheel);
                });
                rootVisualElement.RegisterCallback<DetachFromPanelEvent>(c => {
                    rootVisualElement.UnregisterCallback<MouseDownEvent>(OnMouseDown);
                    rootVisualElement.UnregisterCallback<WheelEvent>(OnActiveAreaWheel);
                });
                // The key handler is registered in the trickle-down phase so it sees key presses
                // before the search field handles them.
                m_SearchField.RegisterCallback<AttachToPanelEvent>(c => {
                    m_SearchField.RegisterCallback<KeyDownEvent>(OnKeyDown, TrickleDown.TrickleDown);
                });
                m_SearchField.RegisterCallback<DetachFromPanelEvent>(c => {
                    m_SearchField.UnregisterCallback<KeyDownEvent>(OnKeyDown, TrickleDown.TrickleDown);
                });
            }
        }

        /// <summary>
        /// Arrow keys in the search box are passed to the list only when the caret cannot move
        /// further, for example with "abc" and the caret after "a" the Right key moves the caret,
        /// but at the end it opens the focused item.
        /// </summary>
        private void OnKeyDown(KeyDownEvent evt)
        {
            switch (evt.keyCode) {
                case KeyCode.RightArrow:
                    var searchField = m_SearchField.Q<TextField>();
                    if (searchField.cursorIndex < searchField.text.Length) {
                        return;
                    }
                    break;
                case KeyCode.LeftArrow:
                    searchField = m_SearchField.Q<TextField>();
                    if (searchField.cursorIndex > 0) {
                        return;
                    }
                    break;
                case KeyCode.Space: // Spaces in the beginning of the seach field are ignored. Still allow the space character to be added within the text field.
                    return;
            }

            // Keys that reach here, including Up, Down, Return and Escape, are handled by the
            // current list.
            m_CurrentContainer.OnKeyDown(evt);
        }

        /// <summary>
        /// Fills the flat result list with the leaf elements under the current level whose last
        /// path part contains the search text, ignoring case, and puts results marked as codebase
        /// after all others.
        /// </summary>
        private void UpdateSearchFilter(string searchTerm, FilterType filterType)
        {
            if (m_SearchTree == null) {
                m_SearchTree = new List<FilterWindowProvider.Element>();
            } else {
                m_SearchTree.Clear();
            }
            // An empty search leaves the result list empty, and the Tree property then returns the
            // full tree.
            if (string.IsNullOrEmpty(searchTerm)) {
                return;
            }

            List<FilterWindowProvider.Element> codebaseElements = null;
            var lowercaseSearchTerm = searchTerm.ToLowerInvariant();
            // With no level open the scan covers the whole tree from index 0.
            var parentIndex = 0;
            var parentNestLevel = -1;
            if (m_SearchParentIndex != -1) {
                var parentElement = m_Tree[m_SearchParentIndex];
                // The scan starts at the open level's own index, so its descendants, which follow
                // it in the tree, are covered.
                parentIndex = parentElement.Index;
                parentNestLevel = parentElement.NestLevel;
            }
            for (int i = parentIndex; i < m_Tree.Length; ++i) {
                // The subtree ends at the first later element at the same or a lower nest level,
                // for example a parent at index 5 with level 1 stops the scan at the next level-1
                // element.
                if (m_SearchParentIndex != -1 && i > parentIndex && m_Tree[i].NestLevel <= parentNestLevel) {
                    break;
                }

                // Elements without an action object are levels rather than choices, so they never
                // appear as results.
                if (m_Tree[i].ActionObject == null) { continue; }
                // Outside the Class filter type, elements with an Order of 0 are left out of the
                // results.
                if (filterType != FilterType.Class && m_Tree[i].Order == 0) { continue; }

                // Only the last path part is matched, so "pos" finds an element whose path ends in
                // "Position" but not one whose parent level is named "Position".
                if (m_Tree[i].SplitPath[m_Tree[i].SplitPath.Length - 1].ToLowerInvariant().Contains(lowercaseSearchTerm)) {
                    // The result is a copy of the tree element; the fifth argument is true only
                    // for the three type-list filter types and the sixth is always false.
                    var newElement = new FilterWindowProvider.Element(m_Tree[i].FullName, m_Tree[i].ActionObject, m_Tree[i].BaseType, m_Tree[i].Order,
                        filterType == FilterType.AllTypes || filterType == FilterType.AvailableTypes || filterType == FilterType.AllNonUnityObjectTypes, false);
                    // ParentIndex -1 makes every result a child of the root, so Refresh at index
                    // -1 lists all of them.
                    newElement.ParentIndex = -1;
                    // Codebase results are gathered separately so they can be appended after the
                    // others.
                    if (m_Tree[i].IsCodebase) {
                        if (codebaseElements == null) {
                            codebaseElements = new List<FilterWindowProvider.Element>();
                        }
                        codebaseElements.Add(newElement);
                    } else {
                        m_SearchTree.Add(newElement);
                    }
                }
            }
            if (codebaseElements != null) {
                m_SearchTree.AddRange(codebaseElements);
            }
        }

        /// <summary>
        /// The window has been resized.
        /// </summary>
        /// <param name="evt">The event data.</param>
        private void OnGeometryChanged(GeometryChangedEvent evt)
        {
            // Force the width to encompass the screen.
            m_SearchField.style.width = rootVisualElement.layout.width - m_SearchField.layout.x * 2;

            // Each container is made as large as the whole list area, so one slide width equals
            // the window width.
            m_CurrentContainer.SetSize(m_HorizontalElement.layout.width, m_HorizontalElement.layout.height);
            m_TransitionToContainer.SetSize(m_HorizontalElement.layout.width, m_HorizontalElement.layout.height);

            // Only update the size once.
            rootVisualElement.UnregisterCallback<GeometryChangedEvent>(OnGeometryChanged);
        }

        /// <summary>
        /// Elements without an action object, other than the empty choice, are levels to open;
        /// anything else is a choice that is reported and then closes the window.
        /// </summary>
        private void SelectElement(FilterWindowProvider.Element selectedElement)
        {
            if (selectedElement.ActionObject == null && selectedElement.FullName != NullElementName) {
                // Opening a level slides forward to that element's index; a non-empty search is
                // cleared instead.
                StartTransition(selectedElement.Index, true);
                return;
            }

            // Choosing the empty element passes null as the selected object.
            SelectObject(selectedElement.ActionObject, selectedElement.BaseType);
            // Closing with the default argument clears the no-selection flag, so only the
            // selection callback runs.
            CloseFilterWindow();
        }

        /// <summary>
        /// Reports a selection to the callback; when the collection group is enabled and the
        /// selection is a Type, it is first wrapped as the chosen collection kind.
        /// </summary>
        private void SelectObject(object selectedObject, Type baseType)
        {
            if (m_CollectionGroup != null && m_CollectionGroup.enabledSelf && selectedObject is Type) {
                var collectionType = (CollectionType.Collection)m_CollectionGroup.SelectedIndex;
                if (collectionType == CollectionType.Collection.Array) {
                    // Array wraps the type as an array, for example int becomes int[].
                    selectedObject = (selectedObject as Type).MakeArrayType();
                } else if (collectionType == CollectionType.Collection.List) {
                    // List wraps the type as a generic list, for example int becomes List<int>;
                    // any other choice leaves the type unchanged.
                    selectedObject = typeof(List<>).MakeGenericType(selectedObject as Type);
                }
            }

            // The callback should be invoked before the window is closed.
            m_OnSelection.Invoke(selectedObject, baseType, new Vector2(position.position.x + position.width / 2, position.position.y));
        }

        /// <summary>
        /// Starts a slide to the level at the given tree index, forward to a child or back to a
        /// parent, with -1 meaning the root.
        /// </summary>
        private void StartTransition(int index, bool forwardTransition)
        {
            // While a search is active, a level request only clears the text, and the change
            // handler then returns to the level that was open before searching.
            if (!string.IsNullOrEmpty(m_SearchField.value)) {
                // The current search is cleared instead of forwarding onto the next transition.
                m_SearchField.value = string.Empty;
                return;
            }

            // The transition has already started.
            if (m_TransitionToContainer.IsVisible) {
                // Requests during a slide are ignored, so a slide always ends before another
                // begins.
                return;
            }

            // Start the forward transition.
            m_ForwardTransition = forwardTransition;
            m_TransitionToContainer.IsVisible = true;
            // The incoming list is named after the last path part of its level, or the window
            // title at the root. Going back passes the index of the level being left, which
            // Refresh looks up by tree index so that level's row is focused in its parent.
            m_TransitionToContainer.Refresh(index, index == -1 ? m_Title : m_Tree[index].SplitPath[m_Tree[index].SplitPath.Length - 1], forwardTransition ? 0 : m_CurrentContainer.Index);

            // Update the area where it should move to.
            var position = m_TransitionToContainer.Position;
            // A forward slide starts the incoming list at no offset, and a backward slide starts
            // it two window widths to the left.
            position.x = forwardTransition ? 0 : -(rootVisualElement.layout.width * 2);
            m_TransitionToContainer.Position = position;

            // Start tweening.
            m_TransitionToScheduler = rootVisualElement.schedule.Execute(MoveLists).Every(10);
        }

        /// <summary>
        /// Move the lists to the left or right.
        /// </summary>
        private void MoveLists()
        {
            var currentPosition = m_CurrentContainer.Position;
            var transitionPosition = m_TransitionToContainer.Position;

            if (m_ForwardTransition) {
                // The moves are clamped to one window width so the end check below is met exactly
                // even when the width is not a multiple of 20; a width of 340 takes 17 ticks.
                currentPosition.x = Mathf.Max(currentPosition.x - 20, -rootVisualElement.layout.width);
                transitionPosition.x = Mathf.Max(transitionPosition.x - 20, -rootVisualElement.layout.width);
            } else {
                currentPosition.x = Mathf.Min(currentPosition.x + 20, rootVisualElement.layout.width);
                transitionPosition.x = Mathf.Min(transitionPosition.x + 20, 0);
            }

            m_CurrentContainer.Position = currentPosition;
            m_TransitionToContainer.Position = transitionPosition;

            // The end is detected from the current list's offset alone, so the incoming list stops
            // wherever it is on that tick.
            if (currentPosition.x == (m_ForwardTransition ? -rootVisualElement.layout.width : rootVisualElement.layout.width)) {
                m_TransitionToScheduler.Pause();
                // The current list jumps back to its resting offset and takes the incoming level,
                // so after every slide the transition list is only used as a temporary view.
                m_CurrentContainer.Position = m_StartPosition;
                // Going back, the current list's index is still that of the level being left, so
                // Refresh focuses that level's row in its parent.
                m_CurrentContainer.Refresh(m_TransitionToContainer.Index, m_TransitionToContainer.Title, m_ForwardTransition ? 0 : m_CurrentContainer.Index);
                // The new level becomes the scope for any search started from here.
                m_SearchParentIndex = m_CurrentContainer.Index;
                m_TransitionToContainer.IsVisible = false;
            }
        }

        /// <summary>
        /// Detect if the window loses focus.
        /// </summary>
        /// <param name="evt">The event data.</param>
        private void OnMouseDown(MouseDownEvent evt)
        {
            // Clicks inside the window are left to the rows and the search field.
            if (rootVisualElement.ContainsPoint(rootVisualElement.WorldToLocal(evt.mousePosition))) {
                return;
            }

            // A click outside is consumed and closes the window without calling the no-selection
            // callback, because CloseFilterWindow is called with its default false.
            evt.StopPropagation();
            CloseFilterWindow();
        }

        private void OnActiveAreaWheel(WheelEvent evt)
        {
            // Wheel events are stopped here so they do not propagate past the window.
            evt.StopPropagation();
        }

        /// <summary>
        /// Closes the filter window.
        /// </summary>
        /// <param name="noSelectionCallback">Should the window retain the previously selected value?</param>
        private void CloseFilterWindow(bool noSelectionCallback = false)
        {
            // The flag must be set before Close, because closing triggers OnDestroy, which reads
            // it.
            m_NoSelectionCallback = noSelectionCallback;
            Close();

            // Focus goes back to the source window, if one was given.
            m_SourceWindow?.Focus();
        }

        /// <summary>
        /// Clears the filter window provider cache.
        /// </summary>
        public static void ClearCache()
        {
            // Lets callers drop the provider cache so that the next tree is built again.
            FilterWindowProvider.ClearCache();
        }

        /// <summary>
        /// Runs when the window closes, whether through CloseFilterWindow or when the drop-down is
        /// closed some other way, in which case the flag from Initialize is still set.
        /// </summary>
        private void OnDestroy()
        {
            if (m_NoSelectionCallback) {
                m_OnNoSelection?.Invoke();
                // The flag is cleared after the callback so it does not run again for the same
                // show.
                m_NoSelectionCallback = false; // Reset the flag.
            }

            // The display needs to be reset so the window isn't destroyed when the window closes.
            rootVisualElement.style.display = DisplayStyle.None;

            // Removes the same handlers the detach callback removes, in case the window is
            // destroyed without detaching first.
            rootVisualElement.UnregisterCallback<MouseDownEvent>(OnMouseDown);
            rootVisualElement.UnregisterCallback<WheelEvent>(OnActiveAreaWheel);
        }

        /// <summary>
        /// Represents a list of items.
        /// </summary>
        private class ListViewContainer
        {
            /// <summary>
            /// Degrees added to the indicator's rotation on each poll tick, so about 300 degrees
            /// per second at the 10 ms poll rate.
            /// </summary>
            private const float c_ActivityIndicatorRotationSpeed = 3f;

            public int Index => m_Index;
            public int FocusIndex => m_FocusIndex;
            /// <summary>
            /// Empty means the activity indicator is showing, not that the list has no elements.
            /// </summary>
            public bool IsEmpty => m_ActivityIndicatorImage.style.display == DisplayStyle.Flex;
            public bool IsVisible
            {
                // Visibility is the container's display style, so a hidden container takes no
                // space in the layout.
                get => m_Container.style.display == DisplayStyle.Flex;
                set => m_Container.style.display = value ? DisplayStyle.Flex : DisplayStyle.None;
            }

            /// <summary>
            /// Uses the transform rather than the layout, so sliding does not cause a layout pass.
            /// </summary>
            public Vector3 Position
            {
                get {
                    return m_Container.transform.position;
                }
                set {
                    m_Container.transform.position = value;
                }
            }
            /// <summary>
            /// Title shown when the list is at the root; the non-root title comes from each Refresh
            /// call.
            /// </summary>
            public string DefaultTitle
            {
                set {
                    m_DefaultTitle = value;
                }
            }
            /// <summary>
            /// The header text, which has any leading namespace separators trimmed.
            /// </summary>
            public string Title => m_HeaderButton.text;

            private FilterWindow m_FilterWindow;
            private VisualElement m_Container;
            private HeaderButton m_HeaderButton;
            private ListView m_ListView;
            private Image m_ActivityIndicatorImage;
            private int m_Index;
            private string m_DefaultTitle;
            private Action<FilterWindowProvider.Element> m_OnElementSelection;
            private Action<int, bool> m_OnTitleSelection;
            /// <summary>
            /// Maps a list position to the row element currently bound to it; it is rebuilt on
            /// every focus change because the ListView reuses rows as it scrolls.
            /// </summary>
            private Dictionary<int, VisualElement> m_ElementByIndex = new Dictionary<int, VisualElement>();
            /// <summary>
            /// Items source of the list view, replaced in place by each Refresh; rows read it
            /// through their container to bind and select.
            /// </summary>
            private List<FilterWindowProvider.Element> m_Elements = new List<FilterWindowProvider.Element>();

            // Details panel for method signatures and type descriptions.
            private VisualElement m_DetailsPanel;
            private Label m_DetailsLabel;
            /// <summary>
            /// Position of the focused row in the element list, or -1 when the list is empty.
            /// </summary>
            private int m_FocusIndex = -1;

            /// <summary>
            /// Builds the header, the activity indicator, the list view and, for some filter types,
            /// the details panel, added to the container in that order.
            /// </summary>
            public ListViewContainer(FilterWindow filterWindow, VisualElement parent, string defaultTitle, Action<FilterWindowProvider.Element> onElementSelection, Action<int, bool> onTitleSelection)
            {
                m_FilterWindow = filterWindow;
                m_DefaultTitle = defaultTitle;
                m_OnElementSelection = onElementSelection;
                m_OnTitleSelection = onTitleSelection;

                // The container.
                m_Container = new VisualElement();
                parent.Add(m_Container);

                // The title.
                m_HeaderButton = new HeaderButton(TitleButtonPressed);
                m_HeaderButton.text = defaultTitle;
                m_Container.Add(m_HeaderButton);

                // Add the activity indicator.
                m_ActivityIndicatorImage = new Image();
                m_ActivityIndicatorImage.style.alignSelf = Align.Center;
                m_ActivityIndicatorImage.image = EditorUtility.LoadAsset<Texture2D>("2fad2f69a0b020b4884035db002b7d4a");
                m_ActivityIndicatorImage.style.display = DisplayStyle.None;
                m_Container.Add(m_ActivityIndicatorImage);

                // The window element list view.
                m_ListView = new ListView();
                // Rows have a fixed height of 20 pixels.
                m_ListView.fixedItemHeight = 20;
                // Rows are created bound to this container and its window, and binding passes the
                // list position so each row reads its element from the element list.
                m_ListView.makeItem = () => new FilterElement(m_FilterWindow, this);
                m_ListView.bindItem = (element, index) =>
                {
                    var filterElement = element as FilterElement;
                    filterElement.BindToItem(index);
                };
                m_ListView.AddToClassList("flex-list");
                // Built-in selection is turned off; focus is shown by the focus style class
                // instead.
                m_ListView.selectionType = SelectionType.None;
                m_Container.Add(m_ListView);

                // The list's key handler is registered in the trickle-down phase while attached,
                // so arrow keys work when the list itself has focus.
                m_ListView.RegisterCallback<AttachToPanelEvent>((c) => {
                    m_ListView.RegisterCallback<KeyDownEvent>(OnKeyDown, TrickleDown.TrickleDown);
                });
                m_ListView.RegisterCallback<DetachFromPanelEvent>((c) => {
                    m_ListView.UnregisterCallback<KeyDownEvent>(OnKeyDown, TrickleDown.TrickleDown);
                });

                // Create the details panel for types and methods.
                if (m_FilterWindow.m_FilterType == FilterType.Class || m_FilterWindow.m_FilterType == FilterType.Properties || m_FilterWindow.m_FilterType == FilterType.PropertiesObject) {
                    CreateDetailsPanel();
                }
            }

            /// <summary>
            /// Creates the details panel that displays method signatures and type descriptions.
            /// </summary>
            private void CreateDetailsPanel()
            {
                m_DetailsPanel = new VisualElement();
                m_DetailsPanel.AddToClassList("details-panel");
                m_DetailsPanel.AddToClassList(EditorGUIUtility.isProSkin ? "details-panel-dark" : "details-panel-light");

                // Wrap the label in a ScrollView so long signatures/descriptions can scroll.
                var scrollView = new ScrollView();
                scrollView.style.flexGrow = 1f;
                scrollView.style.flexShrink = 1f;
                // The label scrolls vertically only, so long text wraps instead of widening the
                // panel.
                scrollView.verticalScrollerVisibility = ScrollerVisibility.Auto;
                scrollView.horizontalScrollerVisibility = ScrollerVisibility.Hidden;
                m_DetailsPanel.Add(scrollView);

                m_DetailsLabel = new Label();
                m_DetailsLabel.AddToClassList("details-label");
                m_DetailsLabel.AddToClassList(EditorGUIUtility.isProSkin ? "details-label-dark" : "details-label-light");
                scrollView.Add(m_DetailsLabel);

                m_Container.Add(m_DetailsPanel);
            }

            /// <summary>
            /// Updates the details panel with the currently focused element.
            /// </summary>
            /// <param name="focusedElement">The currently focused element.</param>
            private void UpdateDetailsPanel(FilterWindowProvider.Element? focusedElement)
            {
                // Lists made without a details panel skip all updates.
                if (m_DetailsPanel == null) { return; }

                // Levels and an empty focus clear the panel, because only methods and types have
                // details to show.
                if (focusedElement == null || focusedElement.Value.ActionObject == null) {
                    m_DetailsLabel.text = string.Empty;
                    return;
                }

                var actionObject = focusedElement.Value.ActionObject;
                var sb = new StringBuilder();

                // A method shows its name, its return type and one line per parameter with its
                // name and type.
                if (actionObject is MethodInfo methodInfo) {
                    // Method signature display — C# style.
                    sb.AppendLine("<b><size=+1>" + methodInfo.Name + "</size></b>");
                    sb.AppendLine("<b>Return Type:</b> " + GetTypeDisplayName(methodInfo.ReturnType));

                    var parameters = methodInfo.GetParameters();
                    if (parameters.Length > 0) {
                        sb.AppendLine("<b>Parameters:</b>");
                        for (int i = 0; i < parameters.Length; ++i) {
                            var p = parameters[i];
                            sb.AppendLine("  • " + p.Name + ": " + GetTypeDisplayName(p.ParameterType));
                        }
                    } else {
                        sb.AppendLine("<b>Parameters:</b> None");
                    }
                } else if (actionObject is Type typeObject) {
                    // Type name and description display.
                    sb.AppendLine("<b><size=+1>" + typeObject.Name + "</size></b>");
                    // The Description attribute is read through reflection, so types without it
                    // just show their name.
                    var descriptionAttribute = typeObject.GetCustomAttribute<Description>();
                    if (descriptionAttribute != null && !string.IsNullOrEmpty(descriptionAttribute.Text)) {
                        sb.AppendLine(descriptionAttribute.Text);
                    }
                }

                // Objects that are neither methods nor types leave the label empty, because the
                // builder stays empty.
                m_DetailsLabel.text = sb.ToString();
                m_Container.MarkDirtyRepaint();
            }

            /// <summary>
            /// Returns a user-friendly display name for a Type, including generic type names.
            /// </summary>
            /// <param name="type">The type to convert.</param>
            /// <returns>A display-friendly type name string.</returns>
            private string GetTypeDisplayName(Type type)
            {
                // A null type is shown as "void".
                if (type == null) return "void";
                if (type.IsGenericType) {
                    var genericTypeDef = type.GetGenericTypeDefinition();
                    var genericArgs = type.GetGenericArguments();
                    // Strip the "`N" arity suffix that C# uses internally for generic types.
                    var baseName = genericTypeDef.Name;
                    // Reflection names generic definitions with a backtick and arity, for example
                    // "List`1", which is cut back to "List".
                    if (baseName.Contains('`')) {
                        baseName = baseName.Substring(0, baseName.IndexOf('`'));
                    }
                    var argNames = new string[genericArgs.Length];
                    for (int i = 0; i < genericArgs.Length; ++i) {
                        argNames[i] = GetTypeDisplayName(genericArgs[i]);
                    }
                    return baseName + "<" + string.Join(", ", argNames) + ">";
                }
                return type.Name;
            }

            /// <summary>
            /// Sets the container size.
            /// </summary>
            /// <param name="width">The width of the container.</param>
            /// <param name="height">The height of the container.</param>
            public void SetSize(float width, float height)
            {
                // The minimum width is set too so the layout cannot shrink the container while
                // both lists share the row.
                m_Container.style.width = m_Container.style.minWidth = width;
                m_Container.style.height = height;
            }

            /// <summary>
            /// Refresh the elements.
            /// </summary>
            /// <param name="index">The index being viewed.</param>
            /// <param name="title">The title of the ListView.</param>
            /// <param name="focusIndex">The item that has the focus.</param>
            public void Refresh(int index, string title, int focusIndex)
            {
                m_Index = index;

                m_Elements.Clear();
                // Children come after their parent in the tree, so the scan starts at the parent's
                // own index.
                var startIndex = index > 0 ? index : 0;
                var childCount = 0;
                // A focus value of 0 means the first row; any other value is a tree index that is
                // converted to a row position when its element is found, for example tree index 7
                // as the second child gives row 1.
                bool foundFocusIndex = focusIndex == 0;
                for (int i = startIndex; i < m_FilterWindow.Tree.Count; ++i) {
                    // The root is scanned to the end because -1 has no child count; with an active
                    // search this lists every result.
                    if (index == m_FilterWindow.Tree[i].ParentIndex) {
                        if (!foundFocusIndex && focusIndex == m_FilterWindow.Tree[i].Index) {
                            focusIndex = m_Elements.Count;
                            foundFocusIndex = true;
                        }
                        m_Elements.Add(m_FilterWindow.Tree[i]);

                        if (index != -1) {
                            // Only count the child nodes.
                            if (++childCount == m_FilterWindow.Tree[index].ChildCount) {
                                break;
                            }
                        }
                    }
                }

                // The back indicator shows when not at the root or while a search is active, since
                // both can be undone by pressing the header or Left.
                m_HeaderButton.SetTitle(index != -1 ? title : m_DefaultTitle, index != -1 || !string.IsNullOrEmpty(m_FilterWindow.SearchTerm));
                // The collection has already been set. Notify the change has been made.
                m_ListView.itemsSource = m_Elements;
                // An empty list gets no focus, so Return and Right do nothing.
                m_ListView.selectedIndex = m_FocusIndex = m_Elements.Count > 0 ? focusIndex : -1;
                // The list scrolls to the top, built-in selection is cleared, and a rebuild binds
                // every row again so focus styling matches the new focus index.
                m_ListView.ScrollToItem(0);
                m_ListView.ClearSelection();
                m_ListView.Rebuild();

                // Update the details panel with the currently focused element.
                FilterWindowProvider.Element? focusedElement = null;
                if (m_FocusIndex >= 0 && m_FocusIndex < m_Elements.Count) {
                    focusedElement = m_Elements[m_FocusIndex];
                }
                UpdateDetailsPanel(focusedElement);

                // The indicator shows only before loading completes, and only for AllTypes,
                // AllNonUnityObjectTypes, Properties, or a level whose title is the codebase
                // prefix without its dots.
                m_ActivityIndicatorImage.style.display = (!m_FilterWindow.LoadComplete && (m_FilterWindow.m_FilterType == FilterType.AllTypes || m_FilterWindow.m_FilterType == FilterType.AllNonUnityObjectTypes || m_FilterWindow.m_FilterType == FilterType.Properties || title.Equals(FilterWindowProvider.CodebasePrefix.Trim('.')))) ? DisplayStyle.Flex : DisplayStyle.None;
            }

            /// <summary>
            /// Called from the load poll; each call adds a small rotation about the view axis, so
            /// the indicator spins while the poll runs.
            /// </summary>
            public void UpdateActivityIndicator()
            {
                var delta = Quaternion.AngleAxis(c_ActivityIndicatorRotationSpeed, Vector3.forward);
                m_ActivityIndicatorImage.transform.rotation *= delta;
            }

            /// <summary>
            /// Up and Down move the focus, Right, Return and Space choose the focused row, Left
            /// goes up a level, and Escape closes the window with the no-selection callback.
            /// </summary>
            public void OnKeyDown(KeyDownEvent evt)
            {
                switch (evt.keyCode) {
                    case KeyCode.DownArrow:
                        // Moving past either end is ignored by ChangeFocusIndex, so the focus
                        // stays on the first or last row.
                        ChangeFocusIndex(m_FocusIndex + 1, true);
                        break;
                    case KeyCode.UpArrow:
                        ChangeFocusIndex(m_FocusIndex - 1, true);
                        break;
                    case KeyCode.RightArrow:
                        // With no focused row, Right and Return have nothing to choose.
                        if (m_FocusIndex == -1) { break; }
                        m_FilterWindow.SelectElement(m_Elements[m_FocusIndex]);
                        break;
                    case KeyCode.LeftArrow:
                        TitleButtonPressed();
                        break;
                    case KeyCode.Return:
                    case KeyCode.Space:
                        if (m_FocusIndex == -1) { break; }
                        m_FilterWindow.SelectElement(m_Elements[m_FocusIndex]);
                        break;
                    case KeyCode.Escape:
                        // Passing true keeps the no-selection flag set, so OnDestroy calls the
                        // no-selection callback.
                        m_FilterWindow.CloseFilterWindow(true);
                        break;
                }
            }

            /// <summary>
            /// Changes the index that should be focused on.
            /// </summary>
            /// <param name="index">The new focus index value.</param>
            /// <param name="scrollToIndex">Should the elements all be moved so that the focus index is visible?</param>
            private void ChangeFocusIndex(int index, bool scrollToIndex)
            {
                // Positions outside the element list are ignored, which also keeps the focus on an
                // empty list at -1.
                if (index >= m_Elements.Count || index < 0) { return; }

                // Remove the focus styling from the previous element.
                m_ElementByIndex.Clear();
                // Only rows the ListView has built are found, so the style change applies to
                // visible rows, and BindToItem restyles any row bound later.
                m_ListView.Query<FilterElement>().ForEach((element) =>
                {
                    m_ElementByIndex.Add(element.Index, element);
                });

                if (m_ElementByIndex.TryGetValue(m_FocusIndex, out var element)) {
                    element.RemoveFromClassList(m_FilterWindow.m_ItemFocusClassName);
                }

                m_FocusIndex = index;
                m_ListView.selectedIndex = m_FocusIndex;
                if (scrollToIndex) {
                    // Keyboard moves scroll the focused row into view; mouse hover passes false so
                    // the list does not move under the pointer.
                    m_ListView.ScrollToItem(m_FocusIndex);
                }

                // Add the focused styling.
                if (m_ElementByIndex.TryGetValue(m_FocusIndex, out element)) {
                    element.AddToClassList(m_FilterWindow.m_ItemFocusClassName);
                }

                // Update the details panel with the newly focused element.
                FilterWindowProvider.Element? focusedElement = null;
                if (m_FocusIndex >= 0 && m_FocusIndex < m_Elements.Count) {
                    focusedElement = m_Elements[m_FocusIndex];
                }
                UpdateDetailsPanel(focusedElement);
            }

            /// <summary>
            /// Goes up one level by sliding back to the parent of the current level; at the root,
            /// or for the transition list which has no callback, nothing happens.
            /// </summary>
            private void TitleButtonPressed()
            {
                if (m_OnTitleSelection == null || m_Index == -1) { return; }

                m_OnTitleSelection(m_Index != -1 ? m_FilterWindow.Tree[m_Index].ParentIndex : m_Index, false);
            }

            /// <summary>
            /// A reusable row that the ListView binds to different list positions, showing an icon,
            /// a name and a right-side marker, and reporting clicks and hover to its container.
            /// </summary>
            private class FilterElement : VisualElement
            {
                /// <summary>
                /// The two right-side icons, the forward arrow for levels and the mark for the
                /// current choice, are loaded by asset identifier.
                /// </summary>
                private const string c_ForwardNavigationIconGUID = "0def137655ef57944bd792b426f9d2ae";
                private const string c_SelectedIconGUID = "5c59defb0523abf4b988bfbc0708d514";
                
                public int Index => m_Index;

                private FilterWindow m_FilterWindow;
                private ListViewContainer m_ListViewContainer;
                private Image m_Icon;
                private Label m_NameLabel;
                private VisualElement m_RightContainer;
                private Image m_RightIcon;
                /// <summary>
                /// Position in the container's element list this row is bound to; it changes
                /// whenever the ListView reuses the row.
                /// </summary>
                private int m_Index;
                
                public FilterElement(FilterWindow filterWindow, ListViewContainer listViewContainer)
                {
                    m_FilterWindow = filterWindow;
                    m_ListViewContainer = listViewContainer;

                    name = "list-item";
                    AddToClassList("horizontal-layout");

                    m_Icon = new Image();
                    // The left icon is limited to 16 by 16 pixels.
                    m_Icon.style.maxHeight = m_Icon.style.maxWidth = 16;
                    Add(m_Icon);

                    m_NameLabel = new Label();
                    m_NameLabel.style.flexShrink = 1;

                    m_NameLabel.style.maxWidth = 193;
                    // Rich text must be enabled for the grey color tags added in BindToItem.
                    m_NameLabel.enableRichText = true;
                    Add(m_NameLabel);

                    m_RightContainer = new VisualElement();
                    m_RightContainer.AddToClassList("horizontal-layout");
                    m_RightContainer.AddToClassList("flex-grow");
                    m_RightContainer.AddToClassList("right-justified-content");
                    m_RightIcon = new Image();
                    m_RightIcon.style.marginTop = 2;
                    m_RightIcon.style.maxHeight = m_RightIcon.style.maxWidth = 14;
                    m_RightContainer.Add(m_RightIcon);
                    Add(m_RightContainer);

                    // Mouse handlers exist only while the row is attached, so reused rows keep
                    // exactly one handler of each kind.
                    RegisterCallback<AttachToPanelEvent>((c) => {
                        RegisterCallback<MouseDownEvent>(OnMouseDown);
                        RegisterCallback<MouseEnterEvent>(OnMouseEnter);
                    });
                    RegisterCallback<DetachFromPanelEvent>((c) => {
                        UnregisterCallback<MouseDownEvent>(OnMouseDown);
                        UnregisterCallback<MouseEnterEvent>(OnMouseEnter);
                    });
                }

                /// <summary>
                /// Binds the element to the filter element.
                /// </summary>
                /// <param name="index">The index of the element.</param>
                public void BindToItem(int index)
                {
                    m_Index = index;

                    var elements = m_ListViewContainer.m_Elements;
                    var element = elements[index];
                    // Display a different color and the count if the element describes a namespace.
                    if (elements[index].ActionObject is Type actionType) {
                        if (actionType.GetCustomAttribute<HideFilterWindowNamespace>() != null) {
                            m_NameLabel.text = UnitOptions.GetName(actionType, false);
                        } else {
                            m_NameLabel.text = string.Format("{0} <color=#808080>{1}</color>", UnitOptions.GetName(actionType, false), string.IsNullOrEmpty(actionType.Namespace) ? string.Empty : "(" + actionType.Namespace + ")");
                        }
                    } else {
                        // Other elements show the last part of their path.
                        string name = element.SplitPath[element.SplitPath.Length - 1];
                        // Show the namespace when searching.
                        if (!string.IsNullOrEmpty(m_FilterWindow.SearchTerm) && elements[index].SplitPath.Length > 3) {
                            var namespaceSubstringLength = element.SplitPath[0].Length + element.SplitPath[1].Length + 1;
                            m_NameLabel.text = name + string.Format(" <color=#808080>({0})</color>", element.DisplayName.Substring(namespaceSubstringLength, element.DisplayName.Length - namespaceSubstringLength - (name.Length + 1)));
                        } else {
                            m_NameLabel.text = name;
                        }
                    }
                    // Leading namespace separators are trimmed from the final text.
                    m_NameLabel.text = m_NameLabel.text.TrimStart(FilterWindowProvider.NamespaceSeperator);
                    // Names longer than 31 characters also get the full text as a tooltip on both
                    // the label and the icon.
                    if (m_NameLabel.text.Length > 31) {
                        m_Icon.tooltip = m_NameLabel.tooltip = m_NameLabel.text;
                    }

                    m_Icon.image = UnitIcons.GetIcon(elements[index].ActionObject);
                    // The marker shows for the empty choice and for the element equal to the
                    // current selection; when the selection is null, every level with no action
                    // object matches too.
                    var showRightIcon = elements[index].ActionObject == null && elements[index].FullName == NullElementName ||
                                    m_ListViewContainer.m_FilterWindow.m_SingularSelectedObject == elements[index].ActionObject;
                    m_RightContainer.style.display = showRightIcon ? DisplayStyle.Flex : DisplayStyle.None;
                    if (showRightIcon) {
                        if (elements[index].FullName == NullElementName) {
                            m_RightIcon.image = EditorUtility.LoadAsset<Texture>(c_SelectedIconGUID);
                        } else {
                            // Levels get the forward arrow and chosen objects get the selected
                            // mark.
                            m_RightIcon.image = EditorUtility.LoadAsset<Texture>(elements[index].ActionObject == null ? c_ForwardNavigationIconGUID : c_SelectedIconGUID);
                        }
                    }

                    // Highlight the focus item.
                    if (index == m_ListViewContainer.m_FocusIndex) {
                        AddToClassList(m_ListViewContainer.m_FilterWindow.m_ItemFocusClassName);
                    } else if (ClassListContains(m_ListViewContainer.m_FilterWindow.m_ItemFocusClassName)) {
                        RemoveFromClassList(m_ListViewContainer.m_FilterWindow.m_ItemFocusClassName);
                    }
                }

                /// <summary>
                /// The filter element has been clicked.
                /// </summary>
                /// <param name="evt">The event data.</param>
                private void OnMouseDown(MouseDownEvent evt)
                {
                    // Only the left button chooses a row.
                    if (evt.button != (int)MouseButton.LeftMouse) { return; }

                    // Rows of the transition list have no selection callback, so clicks on them
                    // are ignored.
                    if (m_ListViewContainer.m_OnElementSelection != null) {
                        m_ListViewContainer.m_OnElementSelection(m_ListViewContainer.m_Elements[m_Index]);
                    }
                }

                /// <summary>
                /// The mouse is hovering over the element.
                /// </summary>
                /// <param name="evt">The event data.</param>
                private void OnMouseEnter(MouseEnterEvent evt)
                {
                    // Hovering moves the keyboard focus to this row without scrolling.
                    m_ListViewContainer.ChangeFocusIndex(m_Index, false);
                }
            }

            /// <summary>
            /// Shows the current title.
            /// </summary>
            private class HeaderButton : Button
            {
                /// <summary>
                /// Back arrow shown in the header when there is a level or search to go back from.
                /// </summary>
                private VisualElement m_BackIndicator;

                /// <summary>
                /// The click action is the container's title handler, so pressing the header goes
                /// up a level.
                /// </summary>
                public HeaderButton(Action clickEvent) : base(clickEvent)
                {
                    AddToClassList("header");
                    AddToClassList("header-text");
                    AddToClassList(EditorGUIUtility.isProSkin ? "header-dark" : "header-light");
                    // The default button class is removed so only the header classes style it.
                    RemoveFromClassList(Button.ussClassName);
                    style.height = style.minHeight = 22; // Set height for oversized fonts

                    m_BackIndicator = new VisualElement();
                    m_BackIndicator.AddToClassList("horizontal-layout");
                    m_BackIndicator.AddToClassList("flex-grow");
                    var icon = new Image();
                    // The back arrow icon is loaded by asset identifier and kept at 14 pixels.
                    icon.image = EditorUtility.LoadAsset<Texture>("3c5f9b1c17b6a9240944ce0b6ff21af6");
                    icon.style.marginTop = 3;
                    icon.style.height = icon.style.width = 14; // Keep icon original size
                    m_BackIndicator.Add(icon);
                    // Hidden until SetTitle is asked to show it.
                    m_BackIndicator.style.display = DisplayStyle.None;
                    Add(m_BackIndicator);
                }

                /// <summary>
                /// Sets the title on the title.
                /// </summary>
                /// <param name="title">The new title value.</param>
                /// <param name="showBackIndicator">Should the back indicator icon be drawn?</param>
                public void SetTitle(string title, bool showBackIndicator)
                {
                    // Leading namespace separators are trimmed, matching how row names are shown.
                    text = title.TrimStart(FilterWindowProvider.NamespaceSeperator);
                    m_BackIndicator.style.display = showBackIndicator ? DisplayStyle.Flex : DisplayStyle.None;
                }
            }
        }
    }
}
