/*
 * Tests the Unit Options editor window and the UnitOptions registry behind it. The window is
 * opened through its menu item and driven by clicks on its buttons, its generic menu and its type
 * picker. Each change is checked both in the rows the window shows and in the registry's lists of
 * available assemblies, types and favorites. The last test calls the registry directly, including
 * a ProjectUnitOptions asset whose type names the registry returns until the asset is deleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Opsive.Shared.Editor.UIElements;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

namespace Opsive.Shared.Editor.Tests
{
    public class ProjectUnitOptions : AdditionalUnitOptions
    {
        /// <summary>
        /// Fills the inherited available and favorite arrays with type full names, as the registry
        /// test does before saving the object as an asset.
        /// </summary>
        public void Set(string[] available, string[] favorites) { m_AvailableTypes = available; m_FavoriteTypes = favorites; }
    }

    public class UnitOptionsTests : EditorTest
    {
        private static EditorWindow OpenWindow()
        {
            // The window opens through its menu item, and after three frames the focused window is
            // taken to be it.
            EditorApplication.ExecuteMenuItem("Tools/Opsive/Unit Options");
            Frames(3);
            return EditorWindow.focusedWindow;
        }

        private static List<string> Rows(EditorWindow window)
        {
            // Label text of each ReorderableList row found under the window root, in tree order.
            return All<ReorderableList.ListItem>(window.rootVisualElement).Select(row => row.ItemContents.Q<Label>().text).ToList();
        }

        private static void ClickButton(EditorWindow window, string text)
        {
            // ToolbarButton derives from Button, so tab buttons such as Types can be clicked by
            // their text too. Two frames pass before the caller reads the rows.
            EditorHost.Click(All<Button>(window.rootVisualElement).First(b => b.text == text));
            Frames(2);
        }

        [Fact]
        public void AssembliesTabListsAddsAndRemovesAssemblies()
        {
            var window = OpenWindow();
            Assert.Equal("Unit Options", window.titleContent.text);
            Assert.Equal(new Vector2(400, 500), window.position.size);
            // The assemblies tab lists the registry's assemblies sorted by ordinal full name and
            // shown by short name.
            var expected = UnitOptions.GetAvailableAssemblies().OrderBy(a => a.FullName, StringComparer.Ordinal).Select(a => a.GetName().Name).ToList();
            Assert.Equal(expected, Rows(window));

            ClickButton(window, "+");
            // The + menu does not offer UnityEngine. Picking System.Linq adds it both as a row and
            // in the registry.
            Assert.DoesNotContain("UnityEngine", GenericMenu.shown.itemTexts);
            Assert.True(GenericMenu.shown.Pick("System.Linq"));
            Frames(2);
            Assert.Contains("System.Linq", Rows(window));
            Assert.Contains(UnitOptions.GetAvailableAssemblies(), a => a.GetName().Name == "System.Linq");

            // The row is selected before - so the removal targets it. Afterwards it is gone from
            // the rows and from the registry.
            EditorHost.Click(All<ReorderableList.ListItem>(window.rootVisualElement).First(r => r.ItemContents.Q<Label>().text == "System.Linq"));
            ClickButton(window, "-");
            Assert.DoesNotContain("System.Linq", Rows(window));
            Assert.DoesNotContain(UnitOptions.GetAvailableAssemblies(), a => a.GetName().Name == "System.Linq");
        }

        [Fact]
        public void TypesTabAddsFromThePickerRemovesAndTogglesFavorites()
        {
            var window = OpenWindow();
            EditorHost.Click(All<ToolbarButton>(window.rootVisualElement).First(b => b.text == "Types"));
            Frames(2);
            var rows = Rows(window);
            // Type rows are in current-culture order.
            Assert.Equal(rows.OrderBy(r => r, StringComparer.CurrentCulture), rows);
            Assert.Contains("int", rows);
            Assert.DoesNotContain("Settings", rows);

            ClickButton(window, "+");
            // The + button on this tab opens a FilterWindow picker that takes focus. The search
            // narrows it to Circle, and its first entry is clicked.
            var picker = (FilterWindow)EditorWindow.focusedWindow;
            WaitForLoad(picker);
            picker.rootVisualElement.Q<ToolbarSearchField>().value = "Circle";
            EditorHost.Click(picker.rootVisualElement.Q<ListView>().ElementAt(0));
            Frames(2);
            // Assert.Single with a value checks that Circle appears exactly once among the rows.
            Assert.Single(Rows(window), "Circle");
            Assert.Contains(typeof(Circle), UnitOptions.GetAvailableTypes());

            var circleRow = All<ReorderableList.ListItem>(window.rootVisualElement).First(r => r.ItemContents.Q<Label>().text == "Circle");
            // The first button in a row toggles its favorite state, and its image name tracks it
            // as Favorite or NotFavorite.
            var favorite = circleRow.Query<Button>().First();
            EditorHost.Click(favorite);
            Assert.Contains(typeof(Circle), UnitOptions.GetFavoriteTypes());
            Assert.Equal("Favorite", favorite.Q<Image>().image.name);
            EditorHost.Click(favorite);
            Assert.DoesNotContain(typeof(Circle), UnitOptions.GetFavoriteTypes());
            Assert.Equal("NotFavorite", favorite.Q<Image>().image.name);

            EditorHost.Click(circleRow);
            ClickButton(window, "-");
            Assert.DoesNotContain("Circle", Rows(window));
            Assert.DoesNotContain(typeof(Circle), UnitOptions.GetAvailableTypes());
        }

        [Fact]
        public void RestoreToDefaultsPutsTheDefaultsBack()
        {
            var window = OpenWindow();
            // The rows on first opening are the baseline the restore must bring back.
            var defaults = Rows(window);
            EditorHost.Click(All<ReorderableList.ListItem>(window.rootVisualElement)[0]);
            ClickButton(window, "-");
            Assert.Equal(defaults.Count - 1, Rows(window).Count);

            ClickButton(window, "Restore to Defaults");
            Assert.Equal(defaults, Rows(window));
            Assert.Equal(defaults.Count, UnitOptions.GetAvailableAssemblies().Length);

            // A restore on one tab shows the defaults on the other as well.
            ClickButton(window, "+");
            Assert.True(GenericMenu.shown.Pick("System.Collections"));
            ClickButton(window, "Types");
            ClickButton(window, "Restore to Defaults");
            ClickButton(window, "Assemblies");
            Assert.Equal(defaults, Rows(window));

            ClickButton(window, "Types");
            EditorHost.Click(All<ReorderableList.ListItem>(window.rootVisualElement).First(r => r.ItemContents.Q<Label>().text == "float"));
            ClickButton(window, "-");
            ClickButton(window, "Assemblies");
            ClickButton(window, "Restore to Defaults");
            ClickButton(window, "Types");
            Assert.Contains("float", Rows(window));
        }

        [Fact]
        public void OneWindowAtATimeAndClosingAfterAChangeRefreshesAssets()
        {
            var window = OpenWindow();
            // Opening again returns the same window instance and leaves a single UnitOptionsWindow
            // open.
            Assert.Same(window, OpenWindow());
            Assert.Single(EditorWindow.openWindows.OfType<UnitOptionsWindow>());

            EditorHost.Click(All<ReorderableList.ListItem>(window.rootVisualElement)[0]);
            var removed = Rows(window)[0];
            ClickButton(window, "-");
            // Closing after a change refreshes the asset database exactly once. The reopened
            // window is a new instance that still lacks the removed row.
            var refreshes = AssetDatabase.refreshCount;
            window.Close();
            Assert.Equal(refreshes + 1, AssetDatabase.refreshCount);

            var reopened = OpenWindow();
            Assert.NotSame(window, reopened);
            Assert.DoesNotContain(removed, Rows(reopened));
        }

        [Fact]
        public void RegistryCombinesDefaultsAssetsAndChanges()
        {
            // Built-in defaults: int has a type control and is available, Enum is not available,
            // Settings is.
            Assert.NotNull(Opsive.Shared.Editor.UIElements.Controls.ControlUtility.FindTypeControl(typeof(int), false));
            Assert.Contains(typeof(int), UnitOptions.GetAvailableTypes());
            Assert.DoesNotContain(typeof(Enum), UnitOptions.GetAvailableTypes());
            Assert.Contains(typeof(Settings), UnitOptions.GetAvailableTypes());

            // Adding and removing change the available types until RestoreToDefaults reverts both.
            UnitOptions.AddAvailableType(typeof(Square));
            Assert.Contains(typeof(Square), UnitOptions.GetAvailableTypes());
            UnitOptions.RemoveAvailableType(typeof(int));
            Assert.DoesNotContain(typeof(int), UnitOptions.GetAvailableTypes());
            UnitOptions.RestoreToDefaults();
            Assert.DoesNotContain(typeof(Square), UnitOptions.GetAvailableTypes());
            Assert.Contains(typeof(int), UnitOptions.GetAvailableTypes());

            // Type names in a project asset are added: Triangle becomes available and Dog a
            // favorite. A favorite from the asset can still be removed. The finally block deletes
            // the asset so it cannot affect other tests.
            var options = ScriptableObject.CreateInstance<ProjectUnitOptions>();
            options.Set(new[] { typeof(Triangle).FullName }, new[] { typeof(Dog).FullName });
            AssetDatabase.CreateAsset(options, "Assets/ProjectUnitOptions.asset");
            try {
                Assert.Contains(typeof(Triangle), UnitOptions.GetAvailableTypes());
                Assert.Contains(typeof(Dog), UnitOptions.GetFavoriteTypes());
                UnitOptions.RemoveFavoriteType(typeof(Dog));
                Assert.DoesNotContain(typeof(Dog), UnitOptions.GetFavoriteTypes());
            } finally {
                AssetDatabase.DeleteAsset("Assets/ProjectUnitOptions.asset");
            }

            // Generic names use angle brackets and C# aliases. The true flag asks for the full
            // name, giving System.Int32[] for int[].
            Assert.Equal("List<int>", UnitOptions.GetName(typeof(List<int>)));
            Assert.Equal("System.Int32[]", UnitOptions.GetName(typeof(int[]), true));
            Assert.Equal("Dictionary<string, Square>", UnitOptions.GetName(typeof(Dictionary<string, Square>)));
        }
    }
}
