/*
 * Builds one inspector over every public field of an Everything asset, then drives the generated
 * controls the way a user would and checks what reaches the asset. The constructor fills m_Root
 * through FieldInspectorView.AddFields and passes a validator that defers to m_Validate, so a test
 * can refuse or watch edits by setting that delegate before it edits. Control<T> finds a row by
 * the label text the inspector derives from the field name, which is split into words (UInt shows
 * as "U Int"). Because xUnit creates a new class instance for each test, every test starts from
 * Everything's field initialisers and a freshly built tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Opsive.Shared.Editor.Controls.Attributes;
using Opsive.Shared.Editor.UIElements;
using Opsive.Shared.Editor.UIElements.Controls;
using Opsive.Shared.Utility;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UIElements;
using Xunit;

namespace Opsive.Shared.Editor.Tests
{
    public interface IShape { }
    public enum Kind { A, B }
    [Flags] public enum Palette { None = 0, Red = 1, Green = 2, Blue = 4 }

    /// <summary>
    /// One field for each kind of control the inspector builds; the initial values are the baseline
    /// that the refusal test expects controls to revert to (Int 1, UInt 2, Text "a", an identity
    /// rotation and matrix).
    /// </summary>
    public class Everything : ScriptableObject
    {
        public int Int = 1;
        public uint UInt = 2;
        public byte Byte = 3;
        public short Short = 4;
        public ushort UShort = 5;
        public long Long = 6;
        public float Float = 1.5f;
        public double Double = 2.5;
        [Delayed] public string Text = "a";
        [Multiline] public string Notes = "";
        public char Letter = 'x';
        public bool Flag;
        public Kind Kind;
        public Vector2 Vector2;
        public Vector3 Vector3;
        public Vector4 Vector4;
        public Quaternion Rotation = Quaternion.identity;
        public Vector2Int Vector2Int;
        public Vector3Int Vector3Int;
        public Rect Rect;
        public RectInt RectInt;
        public Bounds Bounds;
        public BoundsInt BoundsInt;
        public Color Color = Color.white;
        public AnimationCurve Curve = new AnimationCurve();
        public Matrix4x4 Matrix = Matrix4x4.identity;
        public LayerMask Layers;
        public Settings Asset;
        public IShape Shape;
        public object Anything;
        public UnityEvent OnUse = new UnityEvent();
        public Guid Id = Guid.Empty;
        [LabelOverride("Renamed")] public int Overridden;
        [Range(0, 10)] public int RangeInt = 5;
        [Range(0, 1)] public float RangeFloat = 0.5f;
        [MinMaxRange(0, 10)] public MinMaxFloat MinMax = new MinMaxFloat(2, 8);
        [Space(12)] [Header("Group")] public int Spaced;
        public Palette Colors;
        [Layer] public int Layer = 4;
        [Layer] public float BadLayer;
    }

    public class ControlTests : EditorTest
    {
        private readonly Everything m_Target = ScriptableObject.CreateInstance<Everything>();
        private readonly VisualElement m_Root = new VisualElement();
        /// <summary>
        /// Null means every edit is accepted; a test sets it to refuse edits or to record the value
        /// that reaches validation.
        /// </summary>
        private Func<System.Reflection.FieldInfo, object, bool> m_Validate;

        public ControlTests()
        {
            FieldInspectorView.AddFields(m_Target, m_Target, MemberVisibility.Public, m_Root, null, null, (field, value) => m_Validate == null || m_Validate(field, value));
            Show(m_Root);
        }

        private T Control<T>(string label) where T : VisualElement
        {
            // A row is the LabelControl whose label text matches; rows without a label are skipped
            // through the null-conditional. LINQ First throws when no row matches, while Q<T>
            // takes the first T in tree order, including the control itself, and gives null when
            // there is none.
            return All<LabelControl>(m_Root).First(c => c.Label?.text == label).Control.Q<T>();
        }

        [Fact]
        public void IntegerControlsStoreTheFieldTypeClampedToItsRange()
        {
            Control<IntegerField>("Int").value = 42;
            // Each out-of-range write is clamped to the field type: -5 gives 0u, 300 gives byte
            // 255, 40000 gives short 32767, -1 gives ushort 0.
            Control<IntegerField>("U Int").value = -5;
            Control<IntegerField>("Byte").value = 300;
            Control<IntegerField>("Short").value = 40000;
            Control<IntegerField>("U Short").value = -1;
            Control<LongField>("Long").value = 1L << 40;

            Assert.Equal((42, 0u, (byte)255, (short)32767, (ushort)0, 1L << 40), (m_Target.Int, m_Target.UInt, m_Target.Byte, m_Target.Short, m_Target.UShort, m_Target.Long));
            // After the clamp the control shows the stored 255, not the 300 that was typed.
            Assert.Equal(255, Control<IntegerField>("Byte").value);
            // 16777217 is 2^24 + 1, the smallest positive integer a float cannot hold exactly, so
            // this assertion fails if the uint value passes through a float on its way to the
            // field.
            Control<IntegerField>("U Int").value = 16777217;
            Assert.Equal(16777217u, m_Target.UInt);
        }

        [Fact]
        public void RefusedEditsRevertTheControl()
        {
            // Refusing every edit must put each control back to the field's current value and
            // leave the asset unchanged.
            m_Validate = (field, value) => false;
            Control<IntegerField>("Int").value = 42;
            Control<IntegerField>("U Int").value = 9;
            Control<TextField>("Text").value = "b";
            Control<Toggle>("Flag").value = true;
            Control<Vector3Field>("Vector 3").value = new Vector3(1, 2, 3);
            Control<Vector4Field>("Vector 4").value = new Vector4(9, 8, 7, 6);
            // The quaternion is edited as a Vector4, so the identity rotation reverts to (0, 0, 0,
            // 1).
            Control<Vector4Field>("Rotation").value = new Vector4(0, 0, 1, 0);
            var matrixElements = All<FloatField>(All<Foldout>(m_Root).First(f => f.text == "Matrix"));
            // Element 1 of Matrix4x4.identity is 0, which is what the refused edit must revert to.
            matrixElements[1].value = 3;

            Assert.Equal(new object[] { 1, 2, "a", false, Vector3.zero, new Vector4(), new Vector4(0, 0, 0, 1), 0f }, new object[] { Control<IntegerField>("Int").value,
                Control<IntegerField>("U Int").value, Control<TextField>("Text").value, Control<Toggle>("Flag").value, Control<Vector3Field>("Vector 3").value,
                Control<Vector4Field>("Vector 4").value, Control<Vector4Field>("Rotation").value, matrixElements[1].value });
            Assert.Equal((1, 2u, "a"), (m_Target.Int, m_Target.UInt, m_Target.Text));

            // The refused matrix element is not kept for the next accepted edit.
            m_Validate = null;
            // If the refused 3 had been kept in a pending copy of the matrix, accepting this edit
            // would write it out as well, and Matrix[1] would read 3 instead of 0.
            matrixElements[2].value = 4;
            Assert.Equal((0f, 4f), (m_Target.Matrix[1], m_Target.Matrix[2]));
        }

        [Fact]
        public void FloatControlsShowTheValueAndWidenDoublesBack()
        {
            // The double field is shown through a FloatField; 2.5 and 4.75 are exact in both float
            // and double, so the widened value compares equal.
            Assert.Equal(2.5f, Control<FloatField>("Double").value);
            Control<FloatField>("Float").value = 3.25f;
            Control<FloatField>("Double").value = 4.75f;

            Assert.Equal(3.25f, m_Target.Float);
            Assert.Equal(4.75, m_Target.Double);
        }

        [Fact]
        public void TextControlsHandleStringsCharsMultilineAndDelayed()
        {
            // A char field keeps only the first character: "yz" stores 'y', and an empty string
            // stores '\0'. The control's maxLength is 1.
            Control<TextField>("Letter").value = "yz";
            Assert.Equal('y', m_Target.Letter);
            Control<TextField>("Letter").value = string.Empty;
            Assert.Equal('\0', m_Target.Letter);
            Control<TextField>("Notes").value = "line";

            Assert.Equal("line", m_Target.Notes);
            Assert.True(Control<TextField>("Notes").multiline);
            // The Delayed attribute makes Text delayed, while Multiline makes Notes multiline but
            // not delayed.
            Assert.True(Control<TextField>("Text").isDelayed);
            Assert.False(Control<TextField>("Notes").isDelayed);
            Assert.Equal(1, Control<TextField>("Letter").maxLength);
        }

        [Fact]
        public void BoolAndEnumControlsWriteTheirValue()
        {
            Control<Toggle>("Flag").value = true;
            Control<EnumField>("Kind").value = Kind.B;

            Assert.True(m_Target.Flag);
            Assert.Equal(Kind.B, m_Target.Kind);
        }

        [Fact]
        public void VectorAndGeometryControlsWriteTheirOwnTypes()
        {
            Control<Vector2Field>("Vector 2").value = new Vector2(1, 2);
            Control<Vector3Field>("Vector 3").value = new Vector3(1, 2, 3);
            Control<Vector4Field>("Vector 4").value = new Vector4(1, 2, 3, 4);
            Control<Vector4Field>("Rotation").value = new Vector4(0, 0, 1, 0);
            Control<Vector2IntField>("Vector 2 Int").value = new Vector2Int(1, 2);
            Control<Vector3IntField>("Vector 3 Int").value = new Vector3Int(1, 2, 3);
            Control<RectField>("Rect").value = new Rect(1, 2, 3, 4);
            Control<RectIntField>("Rect Int").value = new RectInt(1, 2, 3, 4);
            Control<BoundsField>("Bounds").value = new Bounds(Vector3.zero, new Vector3(1, 1, 1));
            Control<BoundsIntField>("Bounds Int").value = new BoundsInt(new Vector3Int(1, 1, 1), new Vector3Int(2, 2, 2));

            Assert.Equal(new Vector2(1, 2), m_Target.Vector2);
            Assert.Equal(new Vector3(1, 2, 3), m_Target.Vector3);
            Assert.Equal(new Vector4(1, 2, 3, 4), m_Target.Vector4);
            Assert.Equal(new Quaternion(0, 0, 1, 0), m_Target.Rotation);
            Assert.Equal(new Vector3Int(1, 2, 3), m_Target.Vector3Int);
            Assert.Equal(new Rect(1, 2, 3, 4), m_Target.Rect);
            Assert.Equal(new RectInt(1, 2, 3, 4), m_Target.RectInt);
            Assert.Equal(new Vector3(1, 1, 1), m_Target.Bounds.size);
            Assert.Equal(new Vector3Int(2, 2, 2), m_Target.BoundsInt.size);
            Assert.Equal(new Vector2Int(1, 2), m_Target.Vector2Int);
        }

        [Fact]
        public void ColorCurveAndMatrixControlsWriteTheirValue()
        {
            var curve = AnimationCurve.Linear(0, 0, 1, 1);
            Control<ColorField>("Color").value = Color.red;
            Control<CurveField>("Curve").value = curve;
            var matrix = All<Foldout>(m_Root).First(f => f.text == "Matrix");
            // The matrix is a foldout of 16 float fields; the one labelled E5 writes Matrix[5].
            All<FloatField>(matrix).First(f => f.label == "E5").value = 3;

            Assert.Equal(Color.red, m_Target.Color);
            // Assert.Same checks that the curve object itself is stored, not a copy of it.
            Assert.Same(curve, m_Target.Curve);
            Assert.Equal(3, m_Target.Matrix[5]);
            Assert.Equal(16, All<FloatField>(matrix).Count);
        }

        [Fact]
        public void ObjectInterfaceEventGuidAndLayerMaskControls()
        {
            var asset = ScriptableObject.CreateInstance<Settings>();
            Control<ObjectField>("Asset").value = asset;
            Control<LayerMaskField>("Layers").value = 5;
            Assert.Same(asset, m_Target.Asset);
            Assert.Equal(5, m_Target.Layers.value);
            // An interface-typed field still gets an ObjectField, limited to that interface; a
            // plain object field becomes a foldout, and the UnityEvent is drawn in an
            // IMGUIContainer.
            Assert.Equal(typeof(IShape), Control<ObjectField>("Shape").objectType);
            Assert.Contains(All<Foldout>(m_Root), f => f.text == "Anything");
            Assert.NotNull(m_Root.Q<IMGUIContainer>());
            // A Guid is edited as text in its ToString form.
            Assert.Equal(Guid.Empty.ToString(), Control<TextField>("Id").value);

            var id = new Guid("22222222-2222-2222-2222-222222222222");
            Control<TextField>("Id").value = id.ToString();
            Assert.Equal(id, m_Target.Id);

            object received = null;
            m_Validate = (field, value) => { received = value; return true; };
            // Text that does not parse as a Guid never reaches validation, so received stays null;
            // the control goes back to the last stored id and the field keeps it.
            Control<TextField>("Id").value = "not a guid";
            Assert.Null(received);
            Assert.Equal(id.ToString(), Control<TextField>("Id").value);
            Assert.Equal(id, m_Target.Id);
        }

        [Fact]
        public void UnityEventWithoutASerializedPropertyShowsAMessage()
        {
            var container = new VisualElement();
            // With null as the first argument no serialized property is found for the UnityEvent,
            // so the container gets a Label with the message in place of an event editor.
            FieldInspectorView.AddField(null, m_Target, "OnUse", container);

            Assert.Equal("Unable to find property for field OnUse.", container.Q<Label>().text);
        }

        [Fact]
        public void LabelOverrideReplacesTheLabel()
        {
            Assert.NotNull(Control<IntegerField>("Renamed"));
        }

        [Fact]
        public void RangeSlidersAndBoxesStayInStep()
        {
            var intRow = All<LabelControl>(m_Root).First(c => c.Label?.text == "Range Int");
            // The slider and the integer box in a Range row write the same field and update each
            // other, in both directions.
            intRow.Q<SliderInt>().value = 7;
            Assert.Equal((7, 7), (m_Target.RangeInt, intRow.Q<IntegerField>().value));
            intRow.Q<IntegerField>().value = 3;
            Assert.Equal((3, 3), (m_Target.RangeInt, intRow.Q<SliderInt>().value));

            var floatRow = All<LabelControl>(m_Root).First(c => c.Label?.text == "Range Float");
            floatRow.Q<Slider>().value = 0.25f;
            Assert.Equal((0.25f, 0.25f), (m_Target.RangeFloat, floatRow.Q<FloatField>().value));
            // The slider's limits come from the Range attribute, here 0 and 1.
            Assert.Equal((0f, 1f), (floatRow.Q<Slider>().lowValue, floatRow.Q<Slider>().highValue));
        }

        [Fact]
        public void MinMaxRangeBoxesAndSliderStayInStep()
        {
            var row = All<LabelControl>(m_Root).First(c => c.Label?.text == "Min Max");
            var boxes = All<FloatField>(row);
            var slider = row.Q<MinMaxSlider>();
            // The slider limits come from the MinMaxRange attribute, and the initial range is (2,
            // 8).
            Assert.Equal((0f, 10f), (slider.lowLimit, slider.highLimit));

            // Editing the lower box changes only the minimum: (2, 8) becomes (3, 8), and the
            // slider follows.
            boxes[0].value = 3;
            Assert.Equal((3f, 8f), (m_Target.MinMax.MinValue, m_Target.MinMax.MaxValue));
            Assert.Equal(new Vector2(3, 8), slider.value);
            // Moving the slider to (1, 9) updates both boxes and the field.
            slider.value = new Vector2(1, 9);
            Assert.Equal((1f, 9f), (boxes[0].value, boxes[1].value));
            Assert.Equal(9f, m_Target.MinMax.MaxValue);
            Assert.True(boxes[0].isDelayed && boxes[1].isDelayed);
        }

        [Fact]
        public void SpaceAndHeaderComeBeforeTheFieldsControl()
        {
            var children = m_Root.Children().ToList();
            var row = children.IndexOf(All<LabelControl>(m_Root).First(c => c.Label?.text == "Spaced"));
            var header = children.FindIndex(e => e is Label label && label.text == "Group");
            // The spacer is the sibling whose style height is 12, as given to the Space attribute.
            var space = children.FindIndex(e => e.style.height.value.value == 12);

            // Both the spacer and the header must sit within the two positions just before the
            // row, in either order.
            Assert.InRange(header, row - 2, row - 1);
            Assert.InRange(space, row - 2, row - 1);
        }

        [Fact]
        public void FlagsShowAMaskOfTheNonZeroNames()
        {
            var mask = Control<MaskField>("Colors");
            // The None member is 0 and is left out of the choices, so the mask lists only Red,
            // Green and Blue.
            Assert.Equal(new[] { "Red", "Green", "Blue" }, mask.choices);

            // Mask 5 is 1 | 4, which is Red | Blue.
            mask.value = 5;
            Assert.Equal(Palette.Red | Palette.Blue, m_Target.Colors);
        }

        [Fact]
        public void LayerShowsAPopupOfLayerNamesAndAMessageForANonIntField()
        {
            var popup = Control<PopupField<string>>("Layer");
            // The choices are the layer names, but the stored value is the layer number rather
            // than the list index: Layer 4 shows "Water", and choosing "UI", which is fourth in
            // the list, writes 5.
            Assert.Equal(new[] { "Default", "TransparentFX", "Ignore Raycast", "Water", "UI" }, popup.choices);
            Assert.Equal("Water", popup.value);

            popup.value = "UI";
            Assert.Equal(5, m_Target.Layer);
            // The Layer attribute on a float field gives a Label with the message in place of the
            // popup.
            Assert.Equal("The field BadLayer must be of type int.", Control<Label>("Bad Layer").text);
        }

        [Fact]
        public void ControlsFollowChangesMadeInCode()
        {
            // The first Frames call runs before the asset is changed, and the later calls show
            // that the controls pick up changes made in code on a following frame.
            Frames(1, 0.05f);
            m_Target.UInt = 7;
            m_Target.Rotation = new Quaternion(1, 0, 0, 0);
            m_Target.Layer = 0;
            m_Target.MinMax = new MinMaxFloat(4, 6);
            m_Target.Colors = Palette.Green;
            m_Target.Matrix = new Matrix4x4();
            Frames(1, 0.05f);
            // Matrix was set to all zeros. Editing element 0 from a control that still held the
            // old identity values would write 1 back into Matrix[5]; the later assertion that
            // Matrix[5] is 0 shows the matrix controls had refreshed before this edit.
            All<FloatField>(All<Foldout>(m_Root).First(f => f.text == "Matrix"))[0].value = -1;
            // 3000000000 exceeds int.MaxValue, so the IntegerField shows int.MaxValue while the
            // uint field keeps the larger value.
            m_Target.UInt = 3000000000;
            Frames(1, 0.05f);

            Assert.Equal(int.MaxValue, Control<IntegerField>("U Int").value);
            Assert.Equal(-1, m_Target.Matrix[0]);
            Assert.Equal(0, m_Target.Matrix[5]);
            Assert.Equal(new Vector4(1, 0, 0, 0), Control<Vector4Field>("Rotation").value);
            Assert.Equal("Default", Control<PopupField<string>>("Layer").value);
            Assert.Equal(new Vector2(4, 6), All<LabelControl>(m_Root).First(c => c.Label?.text == "Min Max").Q<MinMaxSlider>().value);
            // Palette.Green is 2, and the mask shows that same bit value.
            Assert.Equal(2, Control<MaskField>("Colors").value);
        }
    }
}
