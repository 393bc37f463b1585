// Stand-in for Unity's UI Toolkit: inline styles, style values, resolved style and transform.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    /// <summary>
    /// Imitates UI Toolkit's style values: each Style struct holds a value or a keyword and counts
    /// as set only with the keyword Undefined, InlineStyle starts every property at Null, and
    /// ResolvedStyle reads an element's inline style and layout.
    /// </summary>
    public enum StyleKeyword { Undefined, Null, Auto, None, Initial }
    public enum LengthUnit { Pixel, Percent }
    public enum DisplayStyle { Flex = 0, None = 1 }
    public enum Position { Relative, Absolute }
    public enum FlexDirection { Column, ColumnReverse, Row, RowReverse }
    public enum Justify { FlexStart, Center, FlexEnd, SpaceBetween, SpaceAround }
    public enum Align { Auto, FlexStart, Center, FlexEnd, Stretch }
    public enum Overflow { Visible, Hidden }
    public enum WhiteSpace { Normal, NoWrap }

    public struct Length
    {
        public float value;
        public LengthUnit unit;
        public Length(float value) { this.value = value; unit = LengthUnit.Pixel; }
        public static implicit operator Length(float value) { return new Length(value); }
        public override string ToString() { return value.ToString(); }
    }

    public struct StyleLength
    {
        private Length m_Value;
        private StyleKeyword m_Keyword;
        public StyleLength(float v) { m_Value = new Length(v); m_Keyword = StyleKeyword.Undefined; }
        public StyleLength(Length v) { m_Value = v; m_Keyword = StyleKeyword.Undefined; }
        public StyleLength(StyleKeyword keyword) { m_Value = default; m_Keyword = keyword; }
        public Length value { get => m_Keyword == StyleKeyword.Undefined ? m_Value : default; set { m_Value = value; m_Keyword = StyleKeyword.Undefined; } }
        public StyleKeyword keyword { get => m_Keyword; set => m_Keyword = value; }
        internal bool IsSet => m_Keyword == StyleKeyword.Undefined;
        public static implicit operator StyleLength(float v) { return new StyleLength(v); }
        public static implicit operator StyleLength(Length v) { return new StyleLength(v); }
        public static implicit operator StyleLength(StyleKeyword keyword) { return new StyleLength(keyword); }
        /// <summary>
        /// Units are not compared in this stub, so 50 pixels equals 50 percent; Unity's length
        /// comparison also compares units.
        /// </summary>
        public static bool operator ==(StyleLength a, StyleLength b) { return a.m_Keyword == b.m_Keyword && a.m_Value.value == b.m_Value.value; }
        public static bool operator !=(StyleLength a, StyleLength b) { return !(a == b); }
    }

    public struct StyleFloat
    {
        private float m_Value;
        private StyleKeyword m_Keyword;
        public StyleFloat(float v) { m_Value = v; m_Keyword = StyleKeyword.Undefined; }
        public StyleFloat(StyleKeyword keyword) { m_Value = 0; m_Keyword = keyword; }
        public float value { get => m_Keyword == StyleKeyword.Undefined ? m_Value : 0; set { m_Value = value; m_Keyword = StyleKeyword.Undefined; } }
        public StyleKeyword keyword { get => m_Keyword; set => m_Keyword = value; }
        internal bool IsSet => m_Keyword == StyleKeyword.Undefined;
        public static implicit operator StyleFloat(float v) { return new StyleFloat(v); }
        public static implicit operator StyleFloat(StyleKeyword keyword) { return new StyleFloat(keyword); }
        public static bool operator ==(StyleFloat a, StyleFloat b) { return a.m_Keyword == b.m_Keyword && a.m_Value == b.m_Value; }
        public static bool operator !=(StyleFloat a, StyleFloat b) { return !(a == b); }
    }

    public struct StyleEnum<T> where T : struct, IConvertible
    {
        private T m_Value;
        private StyleKeyword m_Keyword;
        public StyleEnum(T v) { m_Value = v; m_Keyword = StyleKeyword.Undefined; }
        public StyleEnum(StyleKeyword keyword) { m_Value = default; m_Keyword = keyword; }
        public T value { get => m_Keyword == StyleKeyword.Undefined ? m_Value : default; set { m_Value = value; m_Keyword = StyleKeyword.Undefined; } }
        public StyleKeyword keyword { get => m_Keyword; set => m_Keyword = value; }
        internal bool IsSet => m_Keyword == StyleKeyword.Undefined;
        public static implicit operator StyleEnum<T>(T v) { return new StyleEnum<T>(v); }
        public static implicit operator StyleEnum<T>(StyleKeyword keyword) { return new StyleEnum<T>(keyword); }
        public static bool operator ==(StyleEnum<T> a, StyleEnum<T> b) { return a.m_Keyword == b.m_Keyword && EqualityComparer<T>.Default.Equals(a.m_Value, b.m_Value); }
        public static bool operator !=(StyleEnum<T> a, StyleEnum<T> b) { return !(a == b); }
    }

    /// <summary>The inline style of an element. Unset values have the keyword Null.</summary>
    public interface IStyle
    {
        StyleLength width { get; set; }
        StyleLength height { get; set; }
        StyleLength minWidth { get; set; }
        StyleLength minHeight { get; set; }
        StyleLength maxWidth { get; set; }
        StyleLength maxHeight { get; set; }
        StyleLength top { get; set; }
        StyleLength left { get; set; }
        StyleLength right { get; set; }
        StyleLength bottom { get; set; }
        StyleLength marginLeft { get; set; }
        StyleLength marginRight { get; set; }
        StyleLength marginTop { get; set; }
        StyleLength marginBottom { get; set; }
        StyleLength paddingLeft { get; set; }
        StyleLength paddingRight { get; set; }
        StyleLength paddingTop { get; set; }
        StyleLength paddingBottom { get; set; }
        StyleFloat borderTopWidth { get; set; }
        StyleFloat borderBottomWidth { get; set; }
        StyleFloat flexGrow { get; set; }
        StyleFloat flexShrink { get; set; }
        StyleFloat opacity { get; set; }
        StyleEnum<DisplayStyle> display { get; set; }
        StyleEnum<Position> position { get; set; }
        StyleEnum<FlexDirection> flexDirection { get; set; }
        StyleEnum<Justify> justifyContent { get; set; }
        StyleEnum<Align> alignSelf { get; set; }
        StyleEnum<Overflow> overflow { get; set; }
        StyleEnum<WhiteSpace> whiteSpace { get; set; }
        StyleEnum<TextAnchor> unityTextAlign { get; set; }
    }

    internal class InlineStyle : IStyle
    {
        public StyleLength width { get; set; } = StyleKeyword.Null;
        public StyleLength height { get; set; } = StyleKeyword.Null;
        public StyleLength minWidth { get; set; } = StyleKeyword.Null;
        public StyleLength minHeight { get; set; } = StyleKeyword.Null;
        public StyleLength maxWidth { get; set; } = StyleKeyword.Null;
        public StyleLength maxHeight { get; set; } = StyleKeyword.Null;
        public StyleLength top { get; set; } = StyleKeyword.Null;
        public StyleLength left { get; set; } = StyleKeyword.Null;
        public StyleLength right { get; set; } = StyleKeyword.Null;
        public StyleLength bottom { get; set; } = StyleKeyword.Null;
        public StyleLength marginLeft { get; set; } = StyleKeyword.Null;
        public StyleLength marginRight { get; set; } = StyleKeyword.Null;
        public StyleLength marginTop { get; set; } = StyleKeyword.Null;
        public StyleLength marginBottom { get; set; } = StyleKeyword.Null;
        public StyleLength paddingLeft { get; set; } = StyleKeyword.Null;
        public StyleLength paddingRight { get; set; } = StyleKeyword.Null;
        public StyleLength paddingTop { get; set; } = StyleKeyword.Null;
        public StyleLength paddingBottom { get; set; } = StyleKeyword.Null;
        public StyleFloat borderTopWidth { get; set; } = StyleKeyword.Null;
        public StyleFloat borderBottomWidth { get; set; } = StyleKeyword.Null;
        public StyleFloat flexGrow { get; set; } = StyleKeyword.Null;
        public StyleFloat flexShrink { get; set; } = StyleKeyword.Null;
        public StyleFloat opacity { get; set; } = StyleKeyword.Null;
        public StyleEnum<DisplayStyle> display { get; set; } = StyleKeyword.Null;
        public StyleEnum<Position> position { get; set; } = StyleKeyword.Null;
        public StyleEnum<FlexDirection> flexDirection { get; set; } = StyleKeyword.Null;
        public StyleEnum<Justify> justifyContent { get; set; } = StyleKeyword.Null;
        public StyleEnum<Align> alignSelf { get; set; } = StyleKeyword.Null;
        public StyleEnum<Overflow> overflow { get; set; } = StyleKeyword.Null;
        public StyleEnum<WhiteSpace> whiteSpace { get; set; } = StyleKeyword.Null;
        public StyleEnum<TextAnchor> unityTextAlign { get; set; } = StyleKeyword.Null;
    }

    /// <summary>The inline value, else the laid-out size, else 0.</summary>
    public interface IResolvedStyle
    {
        float width { get; }
        float height { get; }
        float marginLeft { get; }
        float marginRight { get; }
        float paddingLeft { get; }
        DisplayStyle display { get; }
    }

    internal class ResolvedStyle : IResolvedStyle
    {
        private readonly VisualElement m_Element;
        public ResolvedStyle(VisualElement element) { m_Element = element; }
        private static float Of(StyleLength length) { return length.IsSet ? length.value.value : 0; }
        /// <summary>
        /// This stub returns the inline width or height before falling back to the layout, even
        /// where a min or max clamps the laid-out size; Unity's resolved width and height report
        /// the laid-out size.
        /// </summary>
        public float width => m_Element.style.width.IsSet ? m_Element.style.width.value.value : m_Element.layout.width;
        public float height => m_Element.style.height.IsSet ? m_Element.style.height.value.value : m_Element.layout.height;
        /// <summary>
        /// Unset margins and padding give 0 in this stub; Unity resolves them from the computed
        /// style, which includes style sheets.
        /// </summary>
        public float marginLeft => Of(m_Element.style.marginLeft);
        public float marginRight => Of(m_Element.style.marginRight);
        public float paddingLeft => Of(m_Element.style.paddingLeft);
        public DisplayStyle display => m_Element.style.display.value;
    }

    public interface ITransform
    {
        Vector3 position { get; set; }
        Quaternion rotation { get; set; }
    }

    internal class ElementTransform : ITransform
    {
        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.identity;
    }
}
