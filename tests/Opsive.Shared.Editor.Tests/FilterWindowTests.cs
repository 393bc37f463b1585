/*
 * Drives the FilterWindow picker through its UI. Each test opens it from a large source window
 * through Open, which passes callbacks that record picks, their base types and cancels. Open then
 * waits for the background load and runs frames so the list is drawn. Rows reads the label text of
 * each ListView row, and Row finds one row by prefix, so clicks and assertions can address rows.
 * The small types at the top are fixtures: their attributes decide the folders, group names,
 * descriptions and hidden entries the tests expect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Opsive.Shared.Editor.UIElements;
using Opsive.Shared.Utility;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

namespace Opsive.Shared.Editor.Tests
{
    /// <summary>
    /// The category "Round/Soft" puts Circle two folders deep, so the top level shows a Round row
    /// and, inside it, a Soft folder rather than Circle itself.
    /// </summary>
    [Category("Round/Soft")] public class Circle : IShape { }
    [Description("A pointy shape.")] public class Triangle : IShape { }
    public class Square : IShape { }
    /// <summary>
    /// The expected rows list Square2 before Square10, which plain ordinal string order would
    /// reverse.
    /// </summary>
    public class Square10 : IShape { }
    public class Square2 : IShape { }
    /// <summary>
    /// HiddenShape and the abstract AbstractShape implement IShape but have no row in the expected
    /// Class tree.
    /// </summary>
    [HideInFilterWindow] public class HiddenShape : IShape { }
    public abstract class AbstractShape : IShape { }
    /// <summary>
    /// DisplayName and ObjectName supply the group folder names "Animals" and "Plants" when both
    /// interfaces are passed as base types.
    /// </summary>
    [DisplayName("Animals")] public interface IAnimal { }
    [ObjectName("Plants")] public interface IPlant { }
    public class Dog : IAnimal { }
    public class Fern : IPlant { }
    /// <summary>
    /// ReflectedType makes the tree add a Codebase folder of methods. KindSource.First is listed as
    /// "First(index)", while Swap, which has a ref parameter, is expected to be absent.
    /// </summary>
    [ReflectedType(typeof(Kind))] public interface IKindSource { }
    public static class KindSource { public static Kind First(int index) => Kind.A; public static Kind Swap(ref Kind other) => other; }
    /// <summary>
    /// With float as the base type, Speed is the only Mover property expected: Max has no setter
    /// and Count is an int.
    /// </summary>
    public class Mover : MonoBehaviour { public float Speed { get; set; } public float Max { get; } public int Count { get; set; } }
    public class Tuning : ScriptableObject { public float Gain { get; set; } }

    public class FilterWindowTests : EditorTest
    {
        /// <summary>
        /// Objects given to the pick callback, in call order.
        /// </summary>
        private readonly List<object> m_Picked = new List<object>();
        /// <summary>
        /// The base type passed with each pick, at the same index as in m_Picked.
        /// </summary>
        private readonly List<Type> m_PickedBaseTypes = new List<Type>();
        private EditorWindow m_Source;
        /// <summary>
        /// Counts calls of the no-selection callback, which Escape is expected to make once.
        /// </summary>
        private int m_NoSelection;

        public FilterWindowTests()
        {
            // The picker is opened from this window, and tests assert that focus comes back to it
            // after a pick.
            m_Source = Show(new VisualElement(), 800, 800);
            // FilterWindow keeps its built tree in a static cache, so it is cleared here to stop
            // trees or favorites from earlier tests carrying over.
            FilterWindow.ClearCache();
        }

        private FilterWindow Open(FilterWindow.FilterType filterType, Type[] baseTypes, bool collection = false, UnityEngine.Object propertiesObject = null, Func<Type, bool> onValidateType = null,
                                  object selected = null, bool wait = true)
        {
            // The lambda records each pick with its base type, and the last callback counts closes
            // without a pick.
            FilterWindow.ShowFilterWindow(m_Source, new SearchWindowContext(new Vector2(400, 100)), baseTypes, filterType, "Title", collection, selected,
                (obj, baseType, position) => { m_Picked.Add(obj); m_PickedBaseTypes.Add(baseType); }, onValidateType, propertiesObject, () => m_NoSelection++);
            // The picker is read as the focused window, which is null when focus stayed elsewhere,
            // as with an invalid properties object.
            var window = EditorWindow.focusedWindow as FilterWindow;
            // Returning before the load lets the activity indicator test look at the window
            // mid-load.
            if (!wait) {
                return window;
            }
            // Waits for the background load, then runs eight more frames before rows are read.
            WaitForLoad(window);
            Frames(8);
            return window;
        }

        private static List<string> Rows(FilterWindow window)
        {
            // Uses the first Label of each row, so the text includes rich-text markup such as the
            // grey namespace suffix in the expected strings.
            return window.rootVisualElement.Q<ListView>().Children().Select(row => row.Q<Label>().text).ToList();
        }

        private static VisualElement Row(FilterWindow window, string text)
        {
            // Matches by prefix, so callers pass "Square " with a trailing space to tell Square
            // from Square2 and Square10. First throws when no row matches.
            return window.rootVisualElement.Q<ListView>().Children().First(row => row.Q<Label>().text.StartsWith(text));
        }

        /// <summary>
        /// Key events are sent to this inner text input of the search field.
        /// </summary>
        private static VisualElement SearchInput(FilterWindow window) { return window.rootVisualElement.Q("unity-text-input"); }

        [Fact]
        public void ClassTreeListsAssignableTypesUnderTheirCategoriesAndPicksOne()
        {
            var window = Open(FilterWindow.FilterType.Class, new[] { typeof(IShape) });

            // Folders come first, then the types in name order, each followed by its namespace in
            // grey.
            Assert.Equal(new[] { "Round", "Square <color=#808080>(Opsive.Shared.Editor.Tests)</color>", "Square2 <color=#808080>(Opsive.Shared.Editor.Tests)</color>",
                "Square10 <color=#808080>(Opsive.Shared.Editor.Tests)</color>", "Triangle <color=#808080>(Opsive.Shared.Editor.Tests)</color>" }, Rows(window));
            EditorHost.Click(Row(window, "Triangle"));

            Assert.Equal(new object[] { typeof(Triangle) }, m_Picked);
            // Unity's overloaded == reports a destroyed window as null, so this checks that the
            // picker closed after the pick.
            Assert.True(window == null);
            Assert.Same(m_Source, EditorWindow.focusedWindow);
        }

        [Fact]
        public void CategoriesSlideInAndOutOverFrames()
        {
            var window = Open(FilterWindow.FilterType.Class, new[] { typeof(IShape) });
            // Two frames into the slide, the list's container is off x zero. After 30 more frames,
            // the Soft folder is shown and the header button names Round.
            EditorHost.Click(Row(window, "Round"));
            Frames(2);
            Assert.NotEqual(0f, window.rootVisualElement.Q<ListView>().parent.transform.position.x);
            Frames(30);

            Assert.Equal(new[] { "Soft" }, Rows(window));
            Assert.Equal("Round", window.rootVisualElement.Q<Button>().text);
            // LeftArrow goes back up one level, and after the slide Round is the first row again.
            Key(SearchInput(window), KeyCode.LeftArrow);
            Frames(30);
            Assert.Equal("Round", Rows(window)[0]);
        }

        [Fact]
        public void OnValidateTypeLeavesTypesOut()
        {
            // The validator returns false for Square alone, so Square2 and Square10 stay, which is
            // why the check uses the "Square " prefix.
            var window = Open(FilterWindow.FilterType.Class, new[] { typeof(IShape) }, onValidateType: type => type != typeof(Square));

            Assert.DoesNotContain(Rows(window), row => row.StartsWith("Square "));
        }

        [Fact]
        public void SeveralBaseTypesGetAGroupFolderEach()
        {
            var window = Open(FilterWindow.FilterType.Class, new[] { typeof(IAnimal), typeof(IPlant) });

            Assert.Equal(new[] { "Animals", "Plants" }, Rows(window));
            // Return on the search input opens the focused first row, Animals, whose only child is
            // Dog.
            Key(SearchInput(window), KeyCode.Return);
            Frames(30);
            Assert.Equal(new[] { "Dog <color=#808080>(Opsive.Shared.Editor.Tests)</color>" }, Rows(window));
        }

        [Fact]
        public void ReflectedTypeAddsACodebaseFolderOfMethodsLoadedOnAThread()
        {
            var window = Open(FilterWindow.FilterType.Class, new[] { typeof(IKindSource) });
            Assert.Equal("Codebase", Rows(window)[0]);

            // A method with a by-reference parameter is left out.
            window.rootVisualElement.Q<ToolbarSearchField>().value = "Swap";
            Assert.Empty(Rows(window));
            window.rootVisualElement.Q<ToolbarSearchField>().value = "First";
            // Each row is cut after its first closing parenthesis, since the full row text has
            // more after the signature.
            Assert.Equal(new[] { "First(index)" }, Rows(window).Select(r => r.Substring(0, r.IndexOf(')') + 1)));
            // After Down then Up, the details label shows the single row's name and its parameter
            // with type.
            Key(SearchInput(window), KeyCode.DownArrow);
            Key(SearchInput(window), KeyCode.UpArrow);
            var details = window.rootVisualElement.Q<Label>(null, "details-label").text;
            Assert.Contains("First", details);
            Assert.Contains("index: Int32", details);
            // Return picks the focused row, and the callback receives the MethodInfo itself.
            Key(SearchInput(window), KeyCode.Return);
            Assert.Equal(typeof(KindSource).GetMethod("First"), Assert.Single(m_Picked));

            // Folders sorted before the load keep their own child counts when the load sorts again.
            var tree = Open(FilterWindow.FilterType.Class, new[] { typeof(IShape), typeof(IKindSource) }).Tree;
            // Every entry's ChildCount must equal the number of entries whose ParentIndex is that
            // entry's Index.
            Assert.All(tree, e => Assert.Equal(tree.Count(c => c.ParentIndex == e.Index), e.ChildCount));
        }

        [Fact]
        public void SearchNarrowsTheRowsIgnoringSpacesAndClearingReturns()
        {
            var window = Open(FilterWindow.FilterType.Class, new[] { typeof(IShape) });
            var search = window.rootVisualElement.Q<ToolbarSearchField>();

            // The space in "squa re1" is ignored, so only Square10 matches. Clearing the search
            // brings back all five top rows.
            search.value = "squa re1";
            Assert.Equal(new[] { "Square10" }, Rows(window).Select(r => r.Split(' ')[0]));
            search.value = string.Empty;
            Assert.Equal(5, Rows(window).Count);
        }

        [Fact]
        public void KeysMoveTheFocusShowDetailsAndEscapeCloses()
        {
            var window = Open(FilterWindow.FilterType.Class, new[] { typeof(IShape) });
            var input = SearchInput(window);
            // Starting from Round, four presses reach Triangle, the fifth row, whose Description
            // text fills the details label.
            for (int i = 0; i < 4; ++i) { Key(input, KeyCode.DownArrow); }

            Assert.Contains("A pointy shape.", window.rootVisualElement.Q<Label>(null, "details-label").text);
            Assert.Contains("list-item-focus-light", Row(window, "Triangle").GetClasses());
            // Escape closes the picker without a pick and calls the no-selection callback once.
            Key(input, KeyCode.Escape);
            Assert.True(window == null);
            Assert.Equal(1, m_NoSelection);
            Assert.Empty(m_Picked);
        }

        [Fact]
        public void CollectionOptionWrapsThePickedType()
        {
            var window = Open(FilterWindow.FilterType.Class, new[] { typeof(IShape) }, true);
            // The collection toggles exist because Open was called with collection true, and List
            // turns the picked Square into List<Square>.
            EditorHost.Click(window.rootVisualElement.Query<Toggle>().ToList().First(t => t.label == "List"));
            EditorHost.Click(Row(window, "Square "));

            Assert.Equal(typeof(List<Square>), Assert.Single(m_Picked));
            window = Open(FilterWindow.FilterType.Class, new[] { typeof(IShape) }, true);
            EditorHost.Click(window.rootVisualElement.Query<Toggle>().ToList().First(t => t.label == "Array"));
            EditorHost.Click(Row(window, "Square "));
            Assert.Equal(typeof(Square[]), m_Picked[1]);

            // Choosing another collection for the selected type calls back with the base type of a row pick.
            window = Open(FilterWindow.FilterType.Class, new[] { typeof(IShape) }, true, selected: typeof(Square[]));
            EditorHost.Click(window.rootVisualElement.Query<Toggle>().ToList().First(t => t.label == "List"));
            Assert.Equal(typeof(List<Square>), m_Picked[2]);
            // All three calls pass IShape as the base type, including the one made by the toggle
            // alone with no row click.
            Assert.Equal(new[] { typeof(IShape), typeof(IShape), typeof(IShape) }, m_PickedBaseTypes);
        }

        [Fact]
        public void AvailableTypesListsBaseTypesFavoritesThenCodebaseNamespaces()
        {
            // Kind becomes a favorite and is expected between the base type rows and Codebase.
            // Dispose restores the default options.
            UnitOptions.AddFavoriteType(typeof(Kind));
            var window = Open(FilterWindow.FilterType.AvailableTypes, new[] { typeof(Square), typeof(AbstractShape) });

            // AbstractShape is passed but gets no row. Splitting keeps only the first word of each
            // row.
            Assert.Equal(new[] { "Square", "Kind", "Codebase" }, Rows(window).Select(r => r.Split(' ')[0]));
            // Two presses reach Codebase and RightArrow opens it, listing namespaces such as
            // System and UnityEngine.
            Key(SearchInput(window), KeyCode.DownArrow);
            Key(SearchInput(window), KeyCode.DownArrow);
            Key(SearchInput(window), KeyCode.RightArrow);
            Frames(30);
            Assert.Contains("System", Rows(window));
            Assert.Contains("UnityEngine", Rows(window));
        }

        [Fact]
        public void TheCodebaseFolderShowsTheActivityIndicatorUntilTheLoadCompletes()
        {
            var window = Open(FilterWindow.FilterType.AvailableTypes, new[] { typeof(Square) }, wait: false);
            // The indicator counts as shown when a line of EditorHost.Print output tags it as
            // ActivityIndicator without the hidden tag.
            Func<bool> indicatorShown = () => EditorHost.Print(window.rootVisualElement).Split('\n').Any(line => line.Contains("[ActivityIndicator]") && !line.Contains("[hidden]"));
            // Before the load completes, the indicator is hidden at the top level and appears once
            // Codebase is opened.
            Assert.False(indicatorShown());
            Key(SearchInput(window), KeyCode.DownArrow);
            Key(SearchInput(window), KeyCode.RightArrow);
            Assert.True(indicatorShown());

            WaitForLoad(window);
            Frames(30);
            Assert.False(indicatorShown());
        }

        [Fact]
        public void AllNonUnityObjectTypesLeavesUnityObjectsOut()
        {
            // Settings, the ScriptableObject fixture of the inspector tests, is found under
            // AllTypes but not under AllNonUnityObjectTypes, while the plain class Circle is found
            // there.
            var all = Open(FilterWindow.FilterType.AllTypes, new[] { typeof(object) });
            all.rootVisualElement.Q<ToolbarSearchField>().value = "Settings";
            Assert.Contains(Rows(all), r => r.StartsWith("Settings "));
            Key(SearchInput(all), KeyCode.Escape);

            var nonUnity = Open(FilterWindow.FilterType.AllNonUnityObjectTypes, new[] { typeof(void) });
            nonUnity.rootVisualElement.Q<ToolbarSearchField>().value = "Settings";
            Assert.DoesNotContain(Rows(nonUnity), r => r.StartsWith("Settings "));
            nonUnity.rootVisualElement.Q<ToolbarSearchField>().value = "Circle";
            Assert.Contains(Rows(nonUnity), r => r.StartsWith("Circle "));
        }

        [Fact]
        public void PropertiesObjectListsNoneThenAFolderPerComponent()
        {
            var gameObject = new GameObject("Player");
            gameObject.AddComponent<Mover>();
            gameObject.AddComponent<Mover>();
            var window = Open(FilterWindow.FilterType.PropertiesObject, new[] { typeof(float) }, propertiesObject: gameObject);

            // After the "(none)" row, the two Mover components on one GameObject become the
            // folders "Mover" and "Mover (1)".
            Assert.Equal(new[] { "(none)", "Mover", "Mover (1)" }, Rows(window));
            EditorHost.Click(Row(window, "Mover (1)"));
            Frames(30);
            // Clicking the second folder slides in its properties after 30 frames.
            Assert.Equal(new[] { "Speed" }, Rows(window));
        }

        [Fact]
        public void PropertiesOfAScriptableObjectAreListedAndNoneCanBePicked()
        {
            var window = Open(FilterWindow.FilterType.PropertiesObject, new[] { typeof(float) }, propertiesObject: ScriptableObject.CreateInstance<Tuning>());

            // For a ScriptableObject, properties are listed directly after "(none)" with no
            // component folders.
            Assert.Equal(new[] { "(none)", "Gain" }, Rows(window));
            // Picking "(none)" calls back once with null.
            EditorHost.Click(Row(window, "(none)"));
            Assert.Null(Assert.Single(m_Picked));
        }

        [Fact]
        public void AnInvalidPropertiesObjectLogsTheErrorAndOpensNothing()
        {
            // A Texture2D is not accepted as a properties object: the error is logged and focus
            // stays on the source window.
            var window = Open(FilterWindow.FilterType.PropertiesObject, new[] { typeof(float) }, propertiesObject: new Texture2D());

            Assert.Same(m_Source, EditorWindow.focusedWindow);
            Assert.Contains(Errors, e => e.Contains("PropertiesObject must contain a property object"));
        }

        [Fact]
        public void TheWindowReopensAndClearCacheRebuildsTheTree()
        {
            // The first Open builds and caches the tree, so a favorite added afterwards stays
            // hidden on reopening until ClearCache forces a rebuild.
            var first = Open(FilterWindow.FilterType.AvailableTypes, new[] { typeof(Square) });
            Key(SearchInput(first), KeyCode.Escape);
            UnitOptions.AddFavoriteType(typeof(Kind));

            var second = Open(FilterWindow.FilterType.AvailableTypes, new[] { typeof(Square) });
            // Each Open creates a new window instance even while the tree comes from the cache.
            Assert.False(ReferenceEquals(first, second));
            Assert.DoesNotContain(Rows(second), r => r.StartsWith("Kind"));
            Key(SearchInput(second), KeyCode.Escape);

            FilterWindow.ClearCache();
            var third = Open(FilterWindow.FilterType.AvailableTypes, new[] { typeof(Square) });
            Assert.Contains(Rows(third), r => r.StartsWith("Kind"));
        }

        [Fact]
        public void PopupFieldOpensThePickerAndShowsThePick()
        {
            object selected = null;
            // The field starts as "(none)", and its callback stores the pick in selected.
            var field = FilterWindowPopupField.CreateFilterWindowPopupField(typeof(IShape), FilterWindow.FilterType.Class, "Shapes", false, null, obj => selected = obj);
            m_Source.rootVisualElement.Add(field);
            Frames();
            Assert.Equal("(none)", field.value);

            // A mouse down at the field's centre opens the picker, which becomes the focused
            // window.
            field.SendEvent(MouseDownEvent.GetPooled(field.worldBound.center));
            var window = (FilterWindow)EditorWindow.focusedWindow;
            Frames(2);
            EditorHost.Click(Row(window, "Square "));
            Assert.Equal(typeof(Square), selected);

            // The field text changes only through UpdateSelectedObject. Setting a Texture2D as
            // properties object disables the field and resets it to "(none)".
            field.UpdateSelectedObject(selected);
            Assert.Equal("Square", field.value);
            field.PropertiesObject = new Texture2D();
            Assert.False(field.enabledSelf);
            Assert.Equal("(none)", field.value);
        }
    }
}
