/*
 * Exercises the shared editor widgets and static helpers one at a time. Each test builds a
 * control, shows it when it needs layout or focus, and drives it with clicks, focus changes or
 * direct value sets. Assertions check both what the control shows, such as classes, display styles
 * and labels, and what it reports through its change callback. Several tests create assets or
 * files on disk and delete them again in a finally block or at the end. The Errors log is read to
 * check that setters log nothing and that a missing field is reported.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Opsive.Shared.Editor.UIElements;
using Opsive.Shared.Editor.UIElements.Controls;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

namespace Opsive.Shared.Editor.Tests
{
    public class WidgetTests : EditorTest
    {
        [Fact]
        public void TabToolbarSelectsTheClickedTabAndCallsBack()
        {
            var selections = new List<int>();
            var toolbar = new TabToolbar(new[] { "One", "Two", "Three" }, 0, selections.Add);
            Show(toolbar);
            var buttons = All<ToolbarButton>(toolbar);

            EditorHost.Click(buttons[1]);
            // The second click on the already selected tab and the click on the disabled third tab
            // must both leave the callback silent, so only 1 is recorded.
            EditorHost.Click(buttons[1]);
            toolbar.EnableButton(2, false);
            EditorHost.Click(buttons[2]);

            Assert.Equal(new[] { 1 }, selections);
            Assert.Equal(1, toolbar.Selected);
            // The selected class moves from the first button to the clicked one.
            Assert.Contains("selected-light-tab-button", buttons[1].GetClasses());
            Assert.DoesNotContain("selected-light-tab-button", buttons[0].GetClasses());
        }

        [Fact]
        public void RadioButtonGroupKeepsOneToggleSelected()
        {
            var changes = new List<int>();
            var group = new RadioButtonGroup("Kind", new[] { "A", "B", "C" }, 0, changes.Add);
            Show(group);
            var toggles = All<Toggle>(group);
            // The first toggle has a child named radio-checkmark that carries the
            // light-radio-checkmark class.
            Assert.Equal("radio-checkmark", toggles[0].Q(null, "light-radio-checkmark").name);

            // Clicking the selected toggle again neither clears it nor reports a second change.
            EditorHost.Click(toggles[2]);
            EditorHost.Click(toggles[2]);

            Assert.Equal(new[] { false, false, true }, toggles.Select(t => t.value));
            Assert.Equal(new[] { 2 }, changes);
            Assert.Equal(2, group.SelectedIndex);
        }

        [Fact]
        public void DefaultTextFieldShowsItsHintOnlyWhileEmpty()
        {
            var field = new DefaultTextField("Search...");
            Show(field);
            var hint = All<Label>(field).First(l => l.text == "Search...");
            Assert.Equal(DisplayStyle.Flex, hint.style.display.value);

            // The hint hides when text is set. It comes back even when the value is emptied
            // without a change event.
            field.value = "text";
            Assert.Equal(DisplayStyle.None, hint.style.display.value);
            field.SetValueWithoutNotify(string.Empty);
            Assert.Equal(DisplayStyle.Flex, hint.style.display.value);
        }

        [Fact]
        public void UnicodeTextFieldTurnsImeOnWhileFocused()
        {
            var field = new UnicodeTextField();
            var other = new TextField();
            var container = new VisualElement();
            container.Add(field);
            container.Add(other);
            Show(container);

            // IME composition is forced on while this field has focus and goes back to Auto once
            // another field takes focus.
            field.Focus();
            Assert.Equal(IMECompositionMode.On, Input.imeCompositionMode);
            other.Focus();
            Assert.Equal(IMECompositionMode.Auto, Input.imeCompositionMode);
        }

        [Fact]
        public void NestedInspectedObjectFieldShowsThePickedObjectsInspectorAndCreatesOne()
        {
            var changes = new List<Settings>();
            // No initial object; the callback records each new value.
            var field = new NestedInspectedObjectField<Settings, SettingsInspector>("Settings", null, "The settings.", changes.Add);
            Show(field);
            var create = All<Button>(field).Single(b => b.text == "Create");

            // Create makes a Settings asset, selects it and reports it once, and the asset can be
            // found by its name. The nested inspector draws Speed and Title as label controls,
            // with no PropertyField.
            EditorHost.Click(create);
            var created = Assert.Single(changes);
            Assert.Same(created, field.value);
            Assert.Equal(created, AssetDatabase.LoadAssetAtPath<Settings>(AssetDatabase.GUIDToAssetPath(AssetDatabase.FindAssets(created.name + " t:Settings")[0])));
            Assert.Equal(new[] { "Speed", "Title" }, All<LabelControl>(field).Select(c => c.Label.text));
            Assert.Empty(All<PropertyField>(field));

            var other = ScriptableObject.CreateInstance<Settings>();
            other.Title = "Other";
            // Picking another object through the inner ObjectField reports it and redraws the
            // inspector, whose text field shows the new object's Title.
            field.ObjectField.value = other;
            Assert.Equal("Other", field.Q<TextField>().value);
            // Setting the same value twice reports it once, so changes end as created, other,
            // created.
            field.value = created;
            field.value = created;
            Assert.Equal(new[] { created, other, created }, changes);
            // Removes the asset that Create saved.
            AssetDatabase.DeleteAsset(AssetDatabase.GUIDToAssetPath(AssetDatabase.FindAssets(created.name + " t:Settings")[0]));
        }

        [Fact]
        public void MoveItemInListShiftsTheItemsBetweenAndRefusesBadIndices()
        {
            var list = new List<string> { "a", "b", "c", "d" };

            // Moving index 1 to 3 takes b out and reinserts it at the end, shifting c and d up.
            // Moving 3 to 0 then brings b to the front.
            Assert.True(UIElementsUtility.MoveItemInList(list, 1, 3));
            Assert.Equal(new[] { "a", "c", "d", "b" }, list);
            Assert.True(UIElementsUtility.MoveItemInList(list, 3, 0));
            Assert.Equal(new[] { "b", "a", "c", "d" }, list);
            // Equal indices, a negative index, a target equal to the count (4) and a null list all
            // return false.
            Assert.False(UIElementsUtility.MoveItemInList(list, 2, 2));
            Assert.False(UIElementsUtility.MoveItemInList(list, -1, 2));
            Assert.False(UIElementsUtility.MoveItemInList(list, 0, 4));
            Assert.False(UIElementsUtility.MoveItemInList(null, 0, 1));
        }

        [Fact]
        public void ChoicesAndScrollerVisibilityAreSetThroughTheControls()
        {
            // A popup built for a filter window starts with no choices.
            var popup = FilterWindowPopupField.CreateFilterWindowPopupField(typeof(IShape), FilterWindow.FilterType.Class, "Shapes", false, typeof(Square), null);
            Assert.Null(popup.choices);
            UIElementsUtility.SetPopupFieldChoices(popup, new List<string> { "x", "y" });
            Assert.Equal(new[] { "x", "y" }, popup.choices);

            var mask = new MaskField(new List<string> { "a" }, 0);
            UIElementsUtility.SetMaskFieldChoices(mask, new List<string> { "b", "c" });
            Assert.Equal(new[] { "b", "c" }, mask.choices);
            var dropdown = new PopupField<string>(new List<string> { "a" }, 0);
            UIElementsUtility.SetDropdownFieldChoices(dropdown, new List<string> { "d" });
            Assert.Equal(new[] { "d" }, dropdown.choices);

            var scrollView = new ScrollView();
            // True maps to AlwaysVisible and false to Hidden. None of these setters may log an
            // error.
            UIElementsUtility.SetScrollViewShowVertical(scrollView, true);
            Assert.Equal(ScrollerVisibility.AlwaysVisible, scrollView.verticalScrollerVisibility);
            UIElementsUtility.SetScrollViewShowVertical(scrollView, false);
            Assert.Equal(ScrollerVisibility.Hidden, scrollView.verticalScrollerVisibility);
            Assert.Empty(Errors);
        }

        [Fact]
        public void InspectorOfASerializedObjectAndPropertyFieldTooltips()
        {
            // A null serialized object yields an empty element.
            Assert.Equal(0, UIElementsUtility.CreateUIElementInspectorGUI(null, null).childCount);
            var settings = ScriptableObject.CreateInstance<Settings>();
            var serializedObject = new SerializedObject(settings);
            // Properties named in the list are left out, so only Speed and Lives are drawn.
            var inspector = UIElementsUtility.CreateUIElementInspectorGUI(serializedObject, new List<string> { "m_Title" });
            Assert.Equal(new[] { "Speed", "Lives" }, All<LabelControl>(inspector).Select(c => c.Label.text));

            var speed = UIElementsUtility.GetPropertyField(serializedObject.FindProperty("m_Speed"));
            var script = UIElementsUtility.GetPropertyField(serializedObject.FindProperty("m_Script"));
            var container = new VisualElement();
            container.Add(speed);
            container.Add(script);
            Show(container);

            Assert.Equal("Speed", speed.name);
            // The field's label carries the field's tooltip. Asking for m_Script logs that no such
            // field was found.
            Assert.Equal("How fast.", speed.Q<Label>(null, "unity-property-field__label").tooltip);
            Assert.Contains("Error: Unable to find field m_Script.", Errors);
            // The property field is bound, so editing it writes through to the object.
            speed.Q<FloatField>().value = 4;
            Assert.Equal(4, settings.Speed);
        }

        [Fact]
        public void ColorPickerShowsTheColourAndReportsChanges()
        {
            var picked = new List<Color>();
            UIElementsUtility.ShowColorPicker(Color.red, picked.Add);
            // The picker window does not exist until a frame has passed. It then shows the given
            // colour and reports each new value.
            Assert.Null(EditorWindow.openWindows.FirstOrDefault(w => w.titleContent.text == "Color"));
            Frames();

            var field = EditorWindow.focusedWindow.rootVisualElement.Q<ColorField>();
            Assert.Equal(Color.red, field.value);
            field.value = Color.white;
            Assert.Equal(new[] { Color.white }, picked);
        }

        [Fact]
        public void TargetObjectOfPropertyFollowsPlainNestedAndArrayPaths()
        {
            var collections = ScriptableObject.CreateInstance<Collections>();
            collections.Root = new Node { Value = 6 };
            var serializedObject = new SerializedObject(collections);

            // The lookup follows the property path to the Root object itself, a field inside it,
            // an array element, and a field of an array element. A null property gives null.
            Assert.Same(collections.Root, ControlUtility.GetTargetObjectOfProperty(serializedObject.FindProperty("Root")));
            Assert.Equal(6, ControlUtility.GetTargetObjectOfProperty(serializedObject.FindProperty("Root").FindPropertyRelative("Value")));
            Assert.Equal(5, ControlUtility.GetTargetObjectOfProperty(serializedObject.FindProperty("Numbers").GetArrayElementAtIndex(1)));
            Assert.Equal(1, ControlUtility.GetTargetObjectOfProperty(serializedObject.FindProperty("Nodes").GetArrayElementAtIndex(0).FindPropertyRelative("Value")));
            Assert.Null(ControlUtility.GetTargetObjectOfProperty(null));
        }

        [Fact]
        public void IconsComeFromThumbnailScriptFolderEnumUnitsFileOrDefault()
        {
            // Null gives the folder icon and enums the enum icon. Texture2D gets an icon named
            // Texture2D, and types with no icon of their own get the default.
            Assert.Equal("Folder", UnitIcons.GetIcon(null).name);
            Assert.Equal("Enum", UnitIcons.GetIcon(typeof(Kind)).name);
            Assert.Equal("Texture2D", UnitIcons.GetIcon(typeof(Texture2D)).name);
            Assert.Equal("Default", UnitIcons.GetIcon(typeof(Settings)).name);
            Assert.Equal("Default", UnitIcons.GetIcon(new Square()).name);
            // Once a script asset named after the class exists, an instance of that class gets the
            // script's icon.
            AssetDatabase.CreateAsset(new MonoScript(), "Assets/Settings.cs");
            try {
                Assert.Equal("Settings.cs", UnitIcons.GetIcon(ScriptableObject.CreateInstance<Settings>()).name);
            } finally {
                AssetDatabase.DeleteAsset("Assets/Settings.cs");
            }

            // An image file named by the type's full name becomes that type's icon. It is copied
            // from the file at the second GUID's path into the folder at the first GUID's path,
            // and deleted afterwards.
            var folder = Path.Combine(AppContext.BaseDirectory, AssetDatabase.GUIDToAssetPath("be67f8518a941b142afa835057491866"));
            var file = Path.Combine(folder, typeof(Triangle).FullName + ".png");
            Directory.CreateDirectory(folder);
            File.Copy(Path.Combine(AppContext.BaseDirectory, AssetDatabase.GUIDToAssetPath("83a88036383179742b4839609f038374")), file, true);
            try {
                Assert.Equal(typeof(Triangle).FullName, UnitIcons.GetIcon(typeof(Triangle)).name);
            } finally {
                File.Delete(file);
            }
        }

        [Fact]
        public void CollectionTypeTellsTheKindAndElementType()
        {
            // Null and dictionaries count as singular, while arrays and lists are recognised from
            // either an instance or a type.
            Assert.Equal(CollectionType.Collection.Singular, CollectionType.GetCollectionType(null));
            Assert.Equal(CollectionType.Collection.Array, CollectionType.GetCollectionType(new int[0]));
            Assert.Equal(CollectionType.Collection.List, CollectionType.GetCollectionType(typeof(List<int>)));
            Assert.Equal(CollectionType.Collection.Singular, CollectionType.GetCollectionType(typeof(Dictionary<int, int>)));

            // The element type comes from an array type or a list instance. A plain type or value
            // gives its own type.
            Assert.Equal(typeof(int), CollectionType.GetSingularCollectionType(typeof(int[])));
            Assert.Equal(typeof(string), CollectionType.GetSingularCollectionType(new List<string>()));
            Assert.Equal(typeof(int), CollectionType.GetSingularCollectionType(typeof(int)));
            Assert.Equal(typeof(int), CollectionType.GetSingularCollectionType(5));
        }
    }
}
