/*
 * Shows an editor window with two tabs for choosing which assemblies are searched for types and
 * which types are offered when specifying variables. Each tab rebuilds the shared m_Content
 * container with a description, a restore button and a ReorderableList bound to a cached, sorted
 * array. Every add, remove or restore updates UnitOptions first and then the window's own array,
 * re-sorts it and refreshes the list. Any such change sets m_RefreshAssetDatabase, so the asset
 * database is refreshed once when the window is destroyed.
 */
using Opsive.Shared.Editor.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;
using Object = UnityEngine.Object;
using EditorUtility = Opsive.Shared.Editor.Utility.EditorUtility;

namespace Opsive.Shared.Editor.UIElements
{
    /// <summary>
    /// Displays options full unit window.
    /// </summary>
    public class UnitOptionsWindow : EditorWindow
    {
        /// <summary>
        /// Set in OnEnable and cleared in OnDestroy; ShowWindow uses it to focus the open window
        /// instead of creating a second one.
        /// </summary>
        private static UnitOptionsWindow s_Instance;
        /// <summary>
        /// The selected tab index from the toolbar is also the index passed to DisplayHeader: 0
        /// shows assemblies, any other value shows types.
        /// </summary>
        private static string[] s_TabNames = new string[] { "Assemblies", "Types" };
        /// <summary>
        /// Indexed by tab, so it must hold one entry per name in s_TabNames.
        /// </summary>
        public static string[] m_TabDescriptions = new string[] { "Select the assemblies that should be searched for any available types. Generally assemblies only need to be added for a third party DLL.",
                                                                  "Specify the types that should appear when specifying variables. MonoBehaviours will always be visible."};

        /// <summary>
        /// Holds only the active tab's controls; the title and toolbar sit outside it and survive
        /// the Clear calls made on each tab switch.
        /// </summary>
        private VisualElement m_Content;
        /// <summary>
        /// Deferred so that several edits in one session cost a single AssetDatabase.Refresh when
        /// the window closes.
        /// </summary>
        private bool m_RefreshAssetDatabase;
        /// <summary>
        /// Null means the list must be fetched from UnitOptions on the next display; the Types
        /// tab's restore sets it to null for that reason.
        /// </summary>
        private System.Reflection.Assembly[] m_AvailableAssemblies;
        /// <summary>
        /// Holds only non UnityEngine.Object types, sorted by display name; null forces
        /// RetrieveAvailableTypes on the next display of the Types tab.
        /// </summary>
        private Type[] m_AvailableTypes;

        private AssemblyComparer m_AssemblyComparer = new AssemblyComparer();
        private TypeComparer m_TypeComparer = new TypeComparer();

        /// <summary>
        /// Shows the window.
        /// </summary>
        [MenuItem("Tools/Opsive/Unit Options", false, 100)]
        public static void ShowWindow()
        {
            if (s_Instance != null) {
                s_Instance.Focus();
                return;
            }
            var window = CreateInstance<UnitOptionsWindow>();
            window.titleContent = new GUIContent("Unit Options");
            // Setting the minimum and maximum to the same value fixes the window at 400 by 500 so
            // it can't be resized.
            window.minSize = window.maxSize = new Vector2(400, 500);
            window.ShowAuxWindow();
        }

        /// <summary>
        /// Enables the editor class and initialize the UI elements.
        /// </summary>
        private void OnEnable()
        {
            // Registered here rather than in ShowWindow, so the instance is tracked however the
            // window gets enabled.
            s_Instance = this;

            // Add the StyleSheet first so everything else is added in the correct order.
            rootVisualElement.styleSheets.Add(EditorUtility.LoadAsset<StyleSheet>("e70f56fae2d84394b861a2013cb384d0"));
            rootVisualElement.AddToClassList("vertical-layout");

            var titleContainer = new VisualElement();
            titleContainer.AddToClassList("header");
            titleContainer.AddToClassList(EditorGUIUtility.isProSkin ? "header-dark" : "header-light");
            var title = new Label("Unit Options");
            title.AddToClassList("header-text");
            titleContainer.Add(title);
            // Add the tab toolbar after all of the other UI elements have been initialized.
            var tabToolbar = new TabToolbar(s_TabNames, 0, (int selected) =>
            {
                // The toolbar callback rebuilds m_Content from scratch; no per-tab UI is kept
                // between switches.
                if (selected == 0) {
                    DisplayAvailableAssemblies();
                } else {
                    DisplayAvailableTypes();
                }
            });
            tabToolbar.style.paddingTop = tabToolbar.style.paddingBottom = 4;
            titleContainer.Add(tabToolbar);
            rootVisualElement.Add(titleContainer);

            // Added after the title container so the tab content is laid out below the header.
            m_Content = new VisualElement();
            rootVisualElement.Add(m_Content);
            // Display the UI elements of the active tab.
            DisplayAvailableAssemblies();
        }

        /// <summary>
        /// Displays the available assemblies.
        /// </summary>
        private void DisplayAvailableAssemblies()
        {
            // DisplayHeader also adds to m_Content, so clearing here removes the previous tab's
            // description and restore button as well as its list.
            m_Content.Clear();

            // Declared before DisplayHeader so the restore lambda can capture it; it is assigned
            // below before the button can be clicked.
            ReorderableList assemblyReorderableList = null;
            DisplayHeader(0, () =>
            {
                // Restoring resets both assemblies and types: the assembly list is reloaded here,
                // and the cached types are dropped so the Types tab retrieves them again.
                UnitOptions.RestoreToDefaults();
                m_RefreshAssetDatabase = true;
                m_AvailableTypes = null;
                // Re-fetched after the restore so the list shows the default assemblies rather
                // than the edited ones.
                m_AvailableAssemblies = UnitOptions.GetAvailableAssemblies();
                Array.Sort(m_AvailableAssemblies, m_AssemblyComparer);
                assemblyReorderableList.Refresh(m_AvailableAssemblies);
            });
            // The cached array survives tab switches, so the list is only fetched on first
            // display or after a restore.
            if (m_AvailableAssemblies == null) {
                m_AvailableAssemblies = UnitOptions.GetAvailableAssemblies();
                // Array.Sort throws on a null array, so sorting is skipped when UnitOptions
                // returns none.
                if (m_AvailableAssemblies != null) {
                    Array.Sort(m_AvailableAssemblies, m_AssemblyComparer);
                }
            }
            assemblyReorderableList = new ReorderableList(m_AvailableAssemblies,
                        (VisualElement container, int index) =>
                        { // Setup.
                            // Setup adds exactly one Label per row, which the draw callback relies
                            // on when it reads ElementAt(0).
                            container.Add(new Label());
                        },
                        (VisualElement container, int index) =>
                        { // Draw.
                            // Rows are drawn by index into the current m_AvailableAssemblies, so
                            // the array must match what was last passed to Refresh.
                            var assemblyLabel = container.ElementAt(0) as Label;
                            assemblyLabel.text = m_AvailableAssemblies[index].GetName().Name;
                        },
                        null, // Header.
                        null, // Selection.
                        () =>
                        {
                            // Allow the user to add any of the remaining assemblies.
                            var allAssemblies = UnitOptions.GetAllAssemblies();
                            // Collects the assemblies not yet listed by comparing references; with
                            // 50 assemblies in total and 10 listed, 40 menu items result.
                            var remaining = new List<System.Reflection.Assembly>();
                            for (int i = 0; i < allAssemblies.Length; ++i) {
                                // Only display the assembly if it doesn't already exist in the list.
                                var add = true;
                                for (int j = 0; j < m_AvailableAssemblies.Length; ++j) {
                                    if (allAssemblies[i] == m_AvailableAssemblies[j]) {
                                        add = false;
                                        break;
                                    }
                                }
                                if (add) {
                                    remaining.Add(allAssemblies[i]);
                                }
                            }
                            // Sorted with the same comparer as the list so the menu and the list
                            // share one order.
                            remaining.Sort(m_AssemblyComparer);
                            // Open a popup window to add the remaining assemblies.
                            var genericMenu = new GenericMenu();
                            for (int i = 0; i < remaining.Count; ++i) {
                                // The assembly is passed as the menu item's user data and arrives
                                // in the callback as an object.
                                genericMenu.AddItem(new GUIContent(remaining[i].GetName().Name), false,
                                        (object assembly) =>
                                        {
                                            // Skips an assembly that is already listed, so
                                            // UnitOptions and the array never gain a duplicate.
                                            if (m_AvailableAssemblies.Contains(assembly)) {
                                                return;
                                            }
                                            UnitOptions.AddAvailableAssembly(assembly as System.Reflection.Assembly);
                                            // ArrayUtility.Add replaces the array through the ref,
                                            // which is why the new array is handed to Refresh
                                            // instead of relying on the old reference.
                                            ArrayUtility.Add(ref m_AvailableAssemblies, assembly as System.Reflection.Assembly);
                                            Array.Sort(m_AvailableAssemblies, m_AssemblyComparer);
                                            assemblyReorderableList.Refresh(m_AvailableAssemblies);
                                            m_RefreshAssetDatabase = true;
                                        }, remaining[i]);
                            }
                            genericMenu.ShowAsContext();
                        },
                        (int index) =>
                        {
                            // Remove the assembly.
                            UnitOptions.RemoveAvailableAssembly(m_AvailableAssemblies[index]);
                            // UnitOptions is told which assembly to remove before RemoveAt shifts
                            // the array; in the other order index would name the next element.
                            ArrayUtility.RemoveAt(ref m_AvailableAssemblies, index);
                            assemblyReorderableList.Refresh(m_AvailableAssemblies);
                            m_RefreshAssetDatabase = true;
                        },
                        null); // Reorder.
            m_Content.Add(assemblyReorderableList);
        }

        /// <summary>
        /// Displays the available types.
        /// </summary>
        private void DisplayAvailableTypes()
        {
            m_Content.Clear();

            // Captured by the restore lambda in the same way as the assembly list, and assigned
            // before any click can reach it.
            ReorderableList typeReorderableList = null;
            DisplayHeader(1, () =>
            {
                UnitOptions.RestoreToDefaults();
                m_RefreshAssetDatabase = true;
                // The cached assemblies are dropped so the Assemblies tab retrieves them again.
                m_AvailableAssemblies = null;
                RetrieveAvailableTypes();
                typeReorderableList.Refresh(m_AvailableTypes);
            });
            // Fetched on first display or after a restore; the types cached here are reused when
            // switching tabs.
            if (m_AvailableTypes == null) {
                RetrieveAvailableTypes();
            }
            // The draw callback binds each reused TypeElement to the type at its index.
            typeReorderableList = new ReorderableList(m_AvailableTypes,
                        (VisualElement container, int index) => { container.Add(new TypeElement()); }, // Setup.
                        (VisualElement container, int index) =>
                        { // Draw.
                            var typeElement = container.ElementAt(0) as TypeElement;
                            typeElement.BindToType(m_AvailableTypes[index]);
                        },
                        null, // Header.
                        null, // Selection.
                        () =>
                        {
                            // Open the FilterWindow to add a new type.
                            FilterWindow.ShowFilterWindow(this, new SearchWindowContext((position.position + typeReorderableList.AddButton.worldBound.position) +
                                            new Vector2(typeReorderableList.AddButton.layout.width / 2, typeReorderableList.AddButton.layout.height), 0),
                                        new Type[] { typeof(void) }, FilterWindow.FilterType.AllNonUnityObjectTypes, "Types", false, null,
                                        (object selectedObject, Type baseType, Vector2 position) =>
                                        {
                                            // Ignores a type that is already listed, which keeps
                                            // UnitOptions and the array free of duplicates.
                                            if (m_AvailableTypes.Contains(selectedObject)) {
                                                return;
                                            }
                                            // Stored in UnitOptions first, then mirrored into the
                                            // local array, which is re-sorted so the new entry
                                            // lands at its alphabetical position.
                                            UnitOptions.AddAvailableType(selectedObject as Type);
                                            ArrayUtility.Add(ref m_AvailableTypes, selectedObject as Type);
                                            Array.Sort(m_AvailableTypes, m_TypeComparer);
                                            typeReorderableList.Refresh(m_AvailableTypes);
                                            m_RefreshAssetDatabase = true;
                                        });

                        },
                        (int index) =>
                        {
                            // Remove the type.
                            UnitOptions.RemoveAvailableType(m_AvailableTypes[index]);
                            // The type is removed from UnitOptions before RemoveAt, while index
                            // still points at it.
                            ArrayUtility.RemoveAt(ref m_AvailableTypes, index);
                            typeReorderableList.Refresh(m_AvailableTypes);
                            m_RefreshAssetDatabase = true;
                        },
                        null); // Reorder.
            m_Content.Add(typeReorderableList);
        }

        /// <summary>
        /// Retrieves the available types.
        /// </summary>
        private void RetrieveAvailableTypes()
        {
            // When UnitOptions returns null, m_AvailableTypes is left as it was.
            var availableTypes = UnitOptions.GetAvailableTypes();
            if (availableTypes != null) {
                // UnityEngine.Object types are displayed elsewhere.
                var filteredTypes = new List<Type>();
                for (int i = 0; i < availableTypes.Length; ++i) {
                    // IsAssignableFrom excludes UnityEngine.Object and every subclass, so a
                    // MonoBehaviour type is dropped here while a plain class is kept.
                    if (typeof(Object).IsAssignableFrom(availableTypes[i])) {
                        continue;
                    }
                    filteredTypes.Add(availableTypes[i]);
                }
                m_AvailableTypes = filteredTypes.ToArray();
                Array.Sort(m_AvailableTypes, m_TypeComparer);
            }
        }

        /// <summary>
        /// Displays the tab header.
        /// </summary>
        /// <param name="index">The index of the current visible tab.</param>
        /// <param name="restoreAction">The Action to invoke when the restore button is clicked.</param>
        private void DisplayHeader(int index, Action restoreAction)
        {
            // Index 0 or 1 selects the matching entry in m_TabDescriptions.
            var description = new Label(m_TabDescriptions[index]);
            description.style.alignSelf = Align.Center;
            description.style.marginTop = 5;
            description.style.whiteSpace = WhiteSpace.Normal;
            description.style.unityTextAlign = TextAnchor.MiddleCenter;
            m_Content.Add(description);

            var restoreButton = new Button();
            restoreButton.text = "Restore to Defaults";
            // A new button is created on each display, so the action is subscribed once per button
            // and old subscriptions are discarded with the cleared content.
            restoreButton.clickable.clicked += restoreAction;
            restoreButton.style.alignSelf = Align.Center;
            restoreButton.style.marginTop = restoreButton.style.marginBottom = 5;
            m_Content.Add(restoreButton);
        }

        /// <summary>
        /// Compares assemblies.
        /// </summary>
        private class AssemblyComparer : IComparer<System.Reflection.Assembly>
        {
            public int Compare(System.Reflection.Assembly x, System.Reflection.Assembly y)
            {
                // Sorts by the full assembly name, which begins with the short name shown in each
                // row, so the visible order follows the displayed names.
                return x.FullName.CompareTo(y.FullName);
            }
        }

        /// <summary>
        /// Compares types.
        /// </summary>
        private class TypeComparer : IComparer<Type>
        {
            public int Compare(Type x, Type y)
            {
                // Sorts by the same name that TypeElement shows in its label, keeping the visible
                // list alphabetical.
                return UnitOptions.GetName(x).CompareTo(UnitOptions.GetName(y));
            }
        }

        /// <summary>
        /// Specifies if the asset database needs to be refreshed when closing.
        /// </summary>
        private void OnDestroy()
        {
            // Runs only if an edit set the flag; opening and closing the window without changes
            // skips the refresh.
            if (m_RefreshAssetDatabase) {
                AssetDatabase.Refresh();
            }
            s_Instance = null;
        }

        /// <summary>
        /// One list row: the type's icon, its name, and a right-aligned button that toggles the
        /// type as a favorite.
        /// </summary>
        private class TypeElement : VisualElement
        {
            /// <summary>
            /// Asset GUIDs passed to EditorUtility.LoadAsset for the favorite and non-favorite
            /// button icons.
            /// </summary>
            private const string c_FavoriteIconGUID = "98a5b78106788fa4187c2b78d8f7c48c";
            private const string c_NotFavoriteIconGUID = "96a8e65a0c39e5244b871e6f7814ce6a";
            private Image m_Icon;
            private Label m_Label;
            private PlainButton m_Button;
            private Image m_ButtonIcon;

            /// <summary>
            /// Set by BindToType; the click handler reads it when clicked, so a reused row toggles
            /// whatever type it is bound to at that moment.
            /// </summary>
            private Type m_Type;

            public TypeElement()
            {
                AddToClassList("horizontal-layout");

                m_Icon = new Image();
                m_Icon.style.maxHeight = m_Icon.style.maxWidth = 16;
                Add(m_Icon);

                m_Label = new Label();
                Add(m_Label);

                var rightSide = new VisualElement();
                rightSide.AddToClassList("horizontal-layout");
                rightSide.AddToClassList("flex-grow");
                rightSide.AddToClassList("right-justified-content");
                m_Button = new PlainButton();
                m_ButtonIcon = new Image();
                m_Button.style.marginRight = 2;
                m_ButtonIcon.style.maxHeight = m_ButtonIcon.style.maxWidth = 16;
                m_Button.clickable.clicked += () =>
                {
                    // The favorites are read again on each click rather than cached, so the toggle
                    // follows changes made from other rows.
                    var favoriteTypes = UnitOptions.GetFavoriteTypes();
                    if (ArrayUtility.Contains(favoriteTypes, m_Type)) {
                        UnitOptions.RemoveFavoriteType(m_Type);
                        m_ButtonIcon.image = EditorUtility.LoadAsset<Texture>(c_NotFavoriteIconGUID);
                    } else {
                        UnitOptions.AddFavoriteType(m_Type);
                        m_ButtonIcon.image = EditorUtility.LoadAsset<Texture>(c_FavoriteIconGUID);
                    }
                };
                m_Button.Add(m_ButtonIcon);
                rightSide.Add(m_Button);
                Add(rightSide);
            }

            /// <summary>
            /// Binds the element to the specified type.
            /// </summary>
            /// <param name="type">The type that the element is bound to.</param>
            public void BindToType(Type type)
            {
                // Called every time the row is drawn; rows can be reused for other types, so the
                // icon, label and favorite state are all reset here.
                m_Type = type;
                m_Icon.image = UnitIcons.GetIcon(type);
                m_Label.text = UnitOptions.GetName(m_Type);
                var favoriteTypes = UnitOptions.GetFavoriteTypes();
                m_ButtonIcon.image = EditorUtility.LoadAsset<Texture>(ArrayUtility.Contains(favoriteTypes, m_Type) ? c_FavoriteIconGUID : c_NotFavoriteIconGUID);
            }

            /// <summary>
            /// Removing the default Button USS class drops the standard button styling, leaving
            /// only the icon visible.
            /// </summary>
            private class PlainButton : Button { public PlainButton() { RemoveFromClassList(Button.ussClassName); } }
        }
    }
}
