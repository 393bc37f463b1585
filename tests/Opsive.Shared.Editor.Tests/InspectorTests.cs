/*
 * Tests UIElementsInspector, FieldInspectorView, LabelControl and BindingUpdater by drawing the
 * Settings and Collections fixtures, editing controls, and checking both the target objects and
 * the drawn elements. Inspect wraps a Unity-created editor in an InspectorElement shown in its own
 * window, and Labels reads the label text of each LabelControl. Several tests depend on Undo, on
 * frames advanced by a given number of seconds for the binding updater's polling, and on play mode
 * changes that EditorTest.Dispose reverts. SettingsInspector.Delayed is static and is reset in
 * Dispose, so one test's setting can't reach the next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Emit = System.Reflection.Emit;
using Opsive.Shared.Editor.UIElements;
using Opsive.Shared.Editor.UIElements.Controls;
using Opsive.Shared.Utility;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

namespace Opsive.Shared.Editor.Tests
{
    /// <summary>
    /// Only m_Speed and m_Title are expected as controls, labelled Speed and Title.
    /// SettingsInspector excludes Lives, Hidden has HideInInspector, and m_Private has no
    /// SerializeField.
    /// </summary>
    public class Settings : ScriptableObject
    {
        [Tooltip("How fast.")]
        [SerializeField] protected float m_Speed = 2;
        [SerializeField] protected string m_Title = "Hero";
        public int Lives = 3;
        [HideInInspector] public int Hidden;
        private int m_Private = 0;

        public float Speed { get => m_Speed; set => m_Speed = value; }
        public string Title { get => m_Title; set => m_Title = value; }
    }

    [CustomEditor(typeof(Settings))]
    public class SettingsInspector : UIElementsInspector
    {
        /// <summary>
        /// Static so a test can turn delayed drawing on before Unity creates the editor. Dispose
        /// sets it back to false.
        /// </summary>
        public static bool Delayed;
        protected override bool DelayedDraw => Delayed;
        /// <summary>
        /// Excludes the public Lives field by its name.
        /// </summary>
        protected override List<string> ExcludedFields => new List<string> { "Lives" };
        protected override void ShowHeaderElements(VisualElement container) { container.Add(new Label("Header")); }
        protected override void ShowFooterElements(VisualElement container) { container.Add(new Label("Footer")); }
    }

    [Serializable]
    public class Node
    {
        /// <summary>
        /// Node refers to its own type through Child, which the nested-object test uses to check
        /// that drawing stops instead of recursing forever.
        /// </summary>
        public int Value;
        public Node Child;
    }

    /// <summary>
    /// Each field covers one case. Nodes holds one Node with Value 1, Numbers starts as 4 and 5,
    /// Assets takes dropped Settings, Shapes starts with a null element, and Root is a null nested
    /// object.
    /// </summary>
    public class Collections : ScriptableObject
    {
        public List<Node> Nodes = new List<Node> { new Node { Value = 1 } };
        public int[] Numbers = { 4, 5 };
        public List<Settings> Assets = new List<Settings>();
        public List<IShape> Shapes = new List<IShape> { null };
        public Node Root;
    }

    /// <summary>Started by the [InitializeOnLoadMethod] of an assembly loaded after the first frame.</summary>
    public static class LateBinding
    {
        public static readonly Settings Settings = ScriptableObject.CreateInstance<Settings>();
        public static readonly List<object> Updates = new List<object>();

        public static void Start()
        {
            // Binds the private m_Title field of Settings, with each change reported to
            // Updates.Add. The test later removes the binding with an equal Updates.Add delegate.
            BindingUpdater.AddBinding(typeof(Settings).GetField("m_Title", BindingFlags.Instance | BindingFlags.NonPublic), -1, Settings, Updates.Add);
        }
    }

    public class InspectorTests : EditorTest
    {
        private static VisualElement Inspect(ScriptableObject obj)
        {
            // CreateEditor picks SettingsInspector for a Settings object through its CustomEditor
            // attribute.
            return Show(new InspectorElement(UnityEditor.Editor.CreateEditor(obj))).rootVisualElement;
        }

        private static string[] Labels(VisualElement root) { return All<LabelControl>(root).Select(c => c.Label.text).ToArray(); }

        public override void Dispose()
        {
            // Resets the static flag before the base cleanup, so a delayed-draw test can't leave
            // it on for later tests.
            SettingsInspector.Delayed = false;
            base.Dispose();
        }

        [Fact]
        public void InspectorShowsScriptFieldHooksAndAControlPerSerializedField()
        {
            var root = Inspect(ScriptableObject.CreateInstance<Settings>());

            // Only Speed and Title get LabelControls. The Script field is a PropertyField, the
            // Header label comes before the fields, and the Footer label comes after them.
            Assert.Equal(new[] { "Speed", "Title" }, Labels(root));
            Assert.Equal("Script", root.Q<PropertyField>().Q<Label>().text);
            var texts = All<Label>(root).Select(l => l.text).ToList();
            Assert.True(texts.IndexOf("Header") < texts.IndexOf("Speed") && texts.IndexOf("Footer") > texts.IndexOf("Title"));
            // 2 is the default value of m_Speed.
            Assert.Equal(2f, root.Q<FloatField>().value);
        }

        [Fact]
        public void DelayedDrawDrawsAndBindsOnTheNextFrame()
        {
            // With Delayed on, no LabelControl exists before the window is shown.
            SettingsInspector.Delayed = true;
            var settings = ScriptableObject.CreateInstance<Settings>();
            var window = ScriptableObject.CreateInstance<EditorWindow>();
            window.rootVisualElement.Add(new InspectorElement(UnityEditor.Editor.CreateEditor(settings)));
            Assert.Empty(Labels(window.rootVisualElement));

            // The title set between creation and the first frame is what the TextField shows, so
            // binding happens when the delayed draw runs.
            settings.Title = "Bound";
            window.Show();
            Frames();
            Assert.Equal(new[] { "Speed", "Title" }, Labels(window.rootVisualElement));
            Assert.Equal("Bound", window.rootVisualElement.Q<TextField>().value);
        }

        [Fact]
        public void PropertyFromNameCachesAndLogsMissingNames()
        {
            var editor = (UIElementsInspector)UnityEditor.Editor.CreateEditor(ScriptableObject.CreateInstance<Settings>());

            // A repeated name returns the same cached SerializedProperty instance. An unknown name
            // gives null and logs the error.
            Assert.Same(editor.PropertyFromName("m_Speed"), editor.PropertyFromName("m_Speed"));
            Assert.Null(editor.PropertyFromName("m_Missing"));
            Assert.Contains("Unable to find property m_Missing.", Errors);
        }

        [Fact]
        public void PropertiesFoldoutGroupsPropertiesAndExtendsTheExclusions()
        {
            var editor = (UIElementsInspector)UnityEditor.Editor.CreateEditor(ScriptableObject.CreateInstance<Settings>());
            var container = new VisualElement();
            var excluded = new List<string> { "Lives" };

            // The foldout is added to the container and draws the properties that exist. Every
            // given name is appended to the exclusions, even the missing one, and exactly one
            // error is logged for m_Nope.
            var foldout = editor.PropertiesFoldout(container, "Movement", excluded, new[] { "m_Speed", "m_Nope", "m_Title" });

            Assert.Same(foldout, container.ElementAt(0));
            Assert.Equal("Movement", foldout.text);
            Assert.Equal(new[] { "Speed", "Title" }, All<PropertyField>(foldout).Select(p => p.name));
            Assert.Equal(new[] { "Lives", "m_Speed", "m_Nope", "m_Title" }, excluded);
            Assert.Equal(new[] { "Unable to find property m_Nope." }, Errors);
        }

        [Fact]
        public void UndoRedrawsTheInspectorOnceWithTheRestoredValue()
        {
            var settings = ScriptableObject.CreateInstance<Settings>();
            var root = Inspect(settings);

            // The edit is written to the object at once. After Undo and one frame, the inspector
            // shows the restored 2 with the same two labels.
            root.Q<FloatField>().value = 7;
            Assert.Equal(7, settings.Speed);
            Undo.PerformUndo();
            Frames();

            Assert.Equal(2, settings.Speed);
            Assert.Equal(new[] { "Speed", "Title" }, Labels(root));
            Assert.Equal(2f, root.Q<FloatField>().value);

            // While playing the elements are left as they are.
            var field = root.Q<FloatField>();
            field.value = 5;
            // Play mode is turned off again by EditorTest.Dispose.
            EditorHost.ChangePlayMode(PlayModeStateChange.EnteredPlayMode);
            Undo.PerformUndo();
            Frames();
            Assert.Equal(2, settings.Speed);
            // The same FloatField instance shows that nothing was redrawn while playing, though
            // the value was still undone.
            Assert.Same(field, root.Q<FloatField>());
        }

        [Fact]
        public void EditIsValidatedRecordedWrittenAndReportedWithItsTarget()
        {
            var settings = ScriptableObject.CreateInstance<Settings>();
            var container = new VisualElement();
            var reported = new List<object>();
            // The validator rejects negative floats and lets every other value through.
            FieldInspectorView.AddFields(settings, settings, MemberVisibility.Public, container, reported.Add, null, (field, value) => !(value is float f) || f >= 0);
            Show(container);
            var speed = container.Q<FloatField>();

            // A rejected value is put back in the field, the object keeps 2, and no change is
            // reported.
            speed.value = -1;
            Assert.Equal(2f, speed.value);
            Assert.Equal(2, settings.Speed);
            Assert.Empty(reported);

            // An accepted value is written, reported once with the settings object as target, and
            // can be undone.
            speed.value = 5;
            Assert.Equal(5, settings.Speed);
            Assert.Same(settings, Assert.Single(reported));
            Undo.PerformUndo();
            Assert.Equal(2, settings.Speed);
        }

        [Fact]
        public void ListSizeFieldResizesTheCollection()
        {
            var collections = ScriptableObject.CreateInstance<Collections>();
            var container = new VisualElement();
            var changes = 0;
            // The callback counts each reported change.
            FieldInspectorView.AddFields(collections, collections, MemberVisibility.Public, container, o => changes++);
            Show(container);
            var numbersFoldout = All<Foldout>(container).First(f => f.text == "Numbers");
            var size = numbersFoldout.Q<IntegerField>();
            Assert.Equal("Size", size.label);

            // Growing Numbers from two to three elements pads it with 0 and draws three element
            // rows.
            size.value = 3;
            Assert.Equal(new[] { 4, 5, 0 }, collections.Numbers);
            Assert.Equal(3, All<LabelControl>(numbersFoldout).Count);

            size.value = 1;
            Assert.Equal(new[] { 4 }, collections.Numbers);
            // Two changes so far, one for each size edit.
            Assert.Equal(2, changes);

            // A negative size is clamped to 0, empties the array, draws no element rows, and
            // counts as a third change.
            size.value = -1;
            Assert.Equal(0, size.value);
            Assert.Empty(collections.Numbers);
            Assert.Empty(All<LabelControl>(numbersFoldout));
            Assert.Equal(3, changes);
        }

        private static IntegerField Element(VisualElement foldout, int index)
        {
            // Finds the row labelled "Element n" and returns its integer field.
            return All<LabelControl>(foldout).First(c => c.Label.text == "Element " + index).Control.Q<IntegerField>();
        }

        [Fact]
        public void ListElementEditsAreValidatedAndRecordedAsTheWholeList()
        {
            var collections = ScriptableObject.CreateInstance<Collections>();
            var container = new VisualElement();
            // The first check rejects negative int elements, and the second rejects any int array
            // containing 666.
            FieldInspectorView.AddFields(collections, collections, MemberVisibility.Public, container, null, null, (field, value) => !(value is int number && number < 0) && !(value is int[] numbers && numbers.Contains(666)));
            Show(container);
            var numbersFoldout = All<Foldout>(container).First(f => f.text == "Numbers");

            Element(numbersFoldout, 1).value = 77;
            Assert.Equal(new[] { 4, 77 }, collections.Numbers);
            // One Undo restores the whole array to 4 and 5.
            Undo.PerformUndo();
            Assert.Equal(new[] { 4, 5 }, collections.Numbers);

            Frames(3, 0.05f);
            // 666 passes the int check, so its rejection shows that the validator also receives
            // the whole new array.
            Element(numbersFoldout, 0).value = 666;
            Assert.Equal(new[] { 4, 5 }, collections.Numbers);
            // After the rejection, both element fields still show the unchanged 4 and 5.
            Assert.Equal((4, 5), (Element(numbersFoldout, 0).value, Element(numbersFoldout, 1).value));

            // -5 fails the element check, so the array is unchanged and the field returns to 4.
            Element(numbersFoldout, 0).value = -5;
            Assert.Equal(new[] { 4, 5 }, collections.Numbers);
            Assert.Equal(4, Element(numbersFoldout, 0).value);
        }

        [Fact]
        public void AListReplacedInCodeIsKeptAndShown()
        {
            var collections = ScriptableObject.CreateInstance<Collections>();
            var container = new VisualElement();
            FieldInspectorView.AddFields(collections, collections, MemberVisibility.Public, container, null);
            Show(container);
            var numbersFoldout = All<Foldout>(container).First(f => f.text == "Numbers");
            Element(numbersFoldout, 1).value = 77;
            Frames(1, 0.05f);

            // After an edit made through the UI, an array replaced in code is kept rather than
            // overwritten, and the frames bring the Size field to 5.
            collections.Numbers = new[] { 1, 2, 3, 4, 5 };
            Frames(3, 0.05f);
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, collections.Numbers);
            Assert.Equal(5, numbersFoldout.Q<IntegerField>().value);

            // Element edits then go into the new array, here its fifth element.
            Element(numbersFoldout, 4).value = 50;
            Assert.Equal(new[] { 1, 2, 3, 4, 50 }, collections.Numbers);
        }

        [Fact]
        public void GrowingAListClonesTheLastElementsTypeAndElementEditsWriteTheElement()
        {
            var collections = ScriptableObject.CreateInstance<Collections>();
            var container = new VisualElement();
            FieldInspectorView.AddFields(collections, collections, MemberVisibility.Public, container, null);
            Show(container);
            var nodesFoldout = All<Foldout>(container).First(f => f.text == "Nodes");

            // Growing Nodes to two adds a new Node rather than a second reference to the first.
            nodesFoldout.Q<IntegerField>().value = 2;
            Assert.Equal(2, collections.Nodes.Count);
            Assert.NotSame(collections.Nodes[0], collections.Nodes[1]);

            // Editing Element 1 writes only that node, so the first keeps its Value of 1.
            All<Foldout>(nodesFoldout).First(f => f.text == "Element 1").Q<IntegerField>().value = 9;
            Assert.Equal(9, collections.Nodes[1].Value);
            Assert.Equal(1, collections.Nodes[0].Value);

            // A null last element leaves the new slots null.
            All<Foldout>(container).First(f => f.text == "Shapes").Q<IntegerField>().value = 2;
            Assert.Equal(new IShape[] { null, null }, collections.Shapes);
        }

        [Fact]
        public void DroppingUnityObjectsAppendsThoseOfTheElementType()
        {
            var collections = ScriptableObject.CreateInstance<Collections>();
            var container = new VisualElement();
            FieldInspectorView.AddFields(collections, collections, MemberVisibility.Public, container, null);
            Show(container);
            var assetsFoldout = All<Foldout>(container).First(f => f.text == "Assets");
            var first = ScriptableObject.CreateInstance<Settings>();
            var second = ScriptableObject.CreateInstance<Settings>();
            // The drop places a Collections object between two Settings, and only the two Settings
            // are appended, in their order.
            DragAndDrop.objectReferences = new UnityEngine.Object[] { first, ScriptableObject.CreateInstance<Collections>(), second };

            // The drop event is sent straight to the foldout.
            assetsFoldout.SendEvent(DragPerformEvent.GetPooled(Vector2.zero));

            Assert.Equal(new[] { first, second }, collections.Assets);
            Assert.Equal(2, assetsFoldout.Q<IntegerField>().value);
        }

        [Fact]
        public void NestedObjectsDrawInFoldoutsWithoutEndlessRecursion()
        {
            var collections = ScriptableObject.CreateInstance<Collections>();
            var container = new VisualElement();
            // Root is null but still drawn as a foldout with one nested Child foldout, and drawing
            // goes no deeper.
            FieldInspectorView.AddField(collections, collections, "Root", container);
            Show(container);

            Assert.Equal(new[] { "Root", "Child" }, All<Foldout>(container).Select(f => f.text));
            Assert.Null(collections.Root);
            // Editing the Value field creates the Root object and writes 4 into it.
            container.Q<IntegerField>().value = 4;
            Assert.Equal(4, collections.Root.Value);
        }

        [Fact]
        public void FoldoutStateComesBackWhenDrawnAgain()
        {
            var collections = ScriptableObject.CreateInstance<Collections>();
            collections.name = "Persisted";
            var first = new VisualElement();
            FieldInspectorView.AddField(collections, collections, "Root", first);
            Show(first);
            // Collapsing Root in the first drawing makes a second drawing of the same field start
            // collapsed.
            first.Q<Foldout>().value = false;

            var second = new VisualElement();
            FieldInspectorView.AddField(collections, collections, "Root", second);
            Assert.False(second.Q<Foldout>().value);
        }

        [Fact]
        public void AddFieldByNameDrawsOneFieldAndNothingForAnUnknownName()
        {
            var settings = ScriptableObject.CreateInstance<Settings>();
            var container = new VisualElement();
            // The overload that takes a name draws m_Title as Title, while the unknown name adds
            // nothing.
            FieldInspectorView.AddField(settings, "m_Title", container);
            FieldInspectorView.AddField(settings, "m_Unknown", container);
            Show(container);

            Assert.Equal(new[] { "Title" }, Labels(container));
            // The edit writes through to the object and marks it dirty.
            container.Q<TextField>().value = "Changed";
            Assert.Equal("Changed", settings.Title);
            Assert.True(UnityEditor.EditorUtility.IsDirty(settings));
        }

        [Fact]
        public void UnityDefaultLabelWidthFollowsTheInspectorWidthAndRowOffset()
        {
            var inspector = new VisualElement();
            inspector.AddToClassList("unity-inspector-element");
            var indented = new VisualElement();
            indented.style.paddingLeft = 0;
            var row = new LabelControl("Speed", null, new FloatField());
            var nested = new LabelControl("Nested", null, new FloatField());
            var spacer = new VisualElement();
            spacer.style.width = 15;
            var offsetRow = new VisualElement();
            offsetRow.style.flexDirection = FlexDirection.Row;
            offsetRow.Add(spacer);
            offsetRow.Add(nested);
            inspector.Add(row);
            inspector.Add(offsetRow);
            Show(inspector, 400);
            Frames();

            // The row's label width is (400 + 1) × 0.45 − 37 = 180.45 − 37 = 143.45. The nested
            // row is 15 narrower at 128.45, and its minimum width is 123 − 15 = 108.
            Assert.Equal((400 + 1) * 0.45f - 37, row.Label.style.width.value.value, 3);
            Assert.Equal((400 + 1) * 0.45f - 37 - 15, nested.Label.style.width.value.value, 3);
            Assert.Equal(123 - 15, nested.Label.style.minWidth.value.value, 3);
        }

        [Fact]
        public void LabelWidthFallsBackToTheParentWidthOutsideAnInspector()
        {
            var parent = new VisualElement();
            var row = new LabelControl("Speed", null, new FloatField());
            parent.Add(row);
            Show(parent, 300);
            Frames();

            // Outside an inspector element, the 300 wide parent gives 120. After the main
            // container narrows to 200 it gives 80, and both equal 0.4 of the width.
            Assert.Equal(120, row.Label.style.width.value.value, 3);

            // In the main container with no Inspector element the width follows each resize.
            parent.AddToClassList("unity-inspector-main-container");
            // Resizing to 250 and then to 200 checks that the width follows each resize, not only
            // the first.
            parent.style.width = 250;
            Frames();
            parent.style.width = 200;
            Frames();
            Assert.Equal(80, row.Label.style.width.value.value, 3);
        }

        [Fact]
        public void FlexibleMarginRestoresTheRightMarginAndNoneLeavesIt()
        {
            var flexible = new LabelControl("A", null, new FloatField(), LabelControl.WidthAdjustment.FlexibleMargin);
            var none = new LabelControl("B", null, new FloatField(), LabelControl.WidthAdjustment.None);
            flexible.Label.style.marginRight = -5;
            none.Label.style.marginRight = -5;
            var container = new VisualElement();
            container.Add(flexible);
            container.Add(none);
            Show(container);

            // FlexibleMargin resets the negative right margin to 0, while None keeps -5.
            Assert.Equal(0, flexible.Label.style.marginRight.value.value);
            Assert.Equal(-5, none.Label.style.marginRight.value.value);
        }

        [Fact]
        public void BindingUpdaterShowsOutsideChangesAtItsRateUntilTheControlIsDetached()
        {
            var settings = ScriptableObject.CreateInstance<Settings>();
            var root = Inspect(settings);
            var title = root.Q<TextField>();
            // After a 0.05 s frame, an outside change is not yet shown after a 0.01 s frame but is
            // shown after a further 0.05 s one, so updates follow elapsed time.
            Frames(1, 0.05f);

            settings.Title = "Outside";
            Frames(1, 0.01f);
            Assert.Equal("Hero", title.value);
            Frames(1, 0.05f);
            Assert.Equal("Outside", title.value);

            // Once the field is removed from the hierarchy, later changes no longer reach it.
            title.RemoveFromHierarchy();
            settings.Title = "Later";
            Frames(2, 0.05f);
            Assert.Equal("Outside", title.value);
        }

        [Fact]
        public void AnAssemblyLoadedAfterTheFirstFrameStartsItsBindings()
        {
            // Builds an in-memory assembly whose private static method, marked
            // InitializeOnLoadMethod, calls LateBinding.Start, then loads it from the saved bytes.
            var builder = new Emit.PersistedAssemblyBuilder(new AssemblyName("LateEditorCode"), typeof(object).Assembly);
            var type = builder.DefineDynamicModule("LateEditorCode").DefineType("LateStart", TypeAttributes.Abstract | TypeAttributes.Sealed);
            var method = type.DefineMethod("Initialize", MethodAttributes.Private | MethodAttributes.Static);
            method.SetCustomAttribute(new Emit.CustomAttributeBuilder(typeof(InitializeOnLoadMethodAttribute).GetConstructor(Type.EmptyTypes), new object[0]));
            var il = method.GetILGenerator();
            il.Emit(Emit.OpCodes.Call, typeof(LateBinding).GetMethod(nameof(LateBinding.Start)));
            il.Emit(Emit.OpCodes.Ret);
            type.CreateType();
            var stream = new MemoryStream();
            builder.Save(stream);
            Assembly.Load(stream.ToArray());

            // One frame after the load, the binding is expected to be in place and to report the
            // next change.
            Frames();
            LateBinding.Settings.Title = "Late";
            Frames(1, 0.05f);
            // Exactly one update carrying "Late" is expected.
            BindingUpdater.RemoveBinding(LateBinding.Updates.Add);
            Assert.Equal(new object[] { "Late" }, LateBinding.Updates);
        }

        [Fact]
        public void EnteringPlayModePollsTheBindingsAtOnce()
        {
            var settings = ScriptableObject.CreateInstance<Settings>();
            var root = Inspect(settings);
            Frames(1, 0.05f);

            settings.Speed = 9;
            // Entering play mode makes the field show 9 after a frame of only 0.001 s, much
            // shorter than the 0.05 s waits in the other binding tests.
            EditorHost.ChangePlayMode(PlayModeStateChange.EnteredPlayMode);
            Frames(1, 0.001f);

            Assert.Equal(9f, root.Q<FloatField>().value);
        }
    }
}
