// Stand-in for the Unity editor's UI Toolkit controls: property field, inspector element, editor fields, toolbar and binding.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using Object = UnityEngine.Object;

namespace UnityEditor.UIElements
{
    /// <summary>A label showing the property's display name and one field showing its value.</summary>
    public class PropertyField : VisualElement
    {
        public static readonly string labelUssClassName = "unity-property-field__label";
        private readonly SerializedProperty m_Property;
        private VisualElement m_Field;

        public PropertyField() : this(null) { }

        public PropertyField(SerializedProperty property, string label = null)
        {
            AddToClassList("unity-property-field");
            m_Property = property;
            // The label and field are built at once from the property's current value, while Unity
            // builds a PropertyField's children only when it is bound; with no property, nothing
            // is ever built.
            if (property == null) { return; }
            var labelElement = new Label(label ?? property.displayName);
            labelElement.AddToClassList(labelUssClassName);
            Add(labelElement);
            m_Field = CreateField();
            Add(m_Field);
        }

        private VisualElement CreateField()
        {
            var type = m_Property.m_Type;
            var value = m_Property.GetValue();
            if (type == typeof(int)) { return Editable(new IntegerField(), (int)value); }
            if (type == typeof(float)) { return Editable(new FloatField(), (float)value); }
            if (type == typeof(string)) { return Editable(new TextField(), (string)value); }
            if (type == typeof(bool)) { return Editable(new Toggle(), (bool)value); }
            if (type.IsEnum) {
                var enumField = new EnumField((Enum)value);
                enumField.RegisterValueChangedCallback(evt => m_Property.SetValue(evt.newValue));
                return enumField;
            }
            // Types other than int, float, string, bool and enums show their value as a read-only
            // Label, where Unity draws an editable field.
            return new Label(Convert.ToString(value));
        }

        private BaseField<T> Editable<T>(BaseField<T> field, T value)
        {
            field.SetValueWithoutNotify(value);
            field.RegisterValueChangedCallback(evt => m_Property.SetValue(evt.newValue));
            return field;
        }

        /// <summary>Shows the property's current value.</summary>
        internal void Refresh()
        {
            if (m_Field == null) { return; }
            RemoveAt(1);
            m_Field = CreateField();
            Add(m_Field);
        }
    }

    public static class BindingExtensions
    {
        public static void Bind(this VisualElement element, SerializedObject obj)
        {
            // Only PropertyFields are rebuilt from their target's current values, and obj is
            // ignored; Unity binds every bindable element that has a binding path.
            element.Query<PropertyField>().ForEach(field => field.Refresh());
        }
    }

    /// <summary>Holds the editor's CreateInspectorGUI, as the editor's inspector does.</summary>
    public class InspectorElement : BindableElement
    {
        public static readonly string ussClassName = "unity-inspector-element";

        public InspectorElement(Editor editor)
        {
            AddToClassList(ussClassName);
            var gui = editor.CreateInspectorGUI();
            if (gui != null) { Add(gui); }
        }
    }

    public class ObjectField : BaseField<Object>
    {
        public Type objectType { get; set; } = typeof(Object);
        public bool allowSceneObjects { get; set; } = true;
        public ObjectField() : this(null) { }
        public ObjectField(string label) : base(label) { }
    }

    public class ColorField : BaseField<Color> { public ColorField() : this(null) { } public ColorField(string label) : base(label) { } }

    public class CurveField : BaseField<AnimationCurve> { public CurveField() : this(null) { } public CurveField(string label) : base(label) { } }

    public class LayerMaskField : BaseField<int> { public LayerMaskField() : this(null) { } public LayerMaskField(string label) : base(label) { } }

    public class MaskField : BaseField<int>
    {
        public List<string> choices { get; set; }

        public MaskField(List<string> choices, int defaultMask, Func<string, string> formatSelectedValueCallback = null, Func<string, string> formatListItemCallback = null) : base(null)
        {
            this.choices = choices;
            SetValueWithoutNotify(defaultMask);
        }
    }

    public class ToolbarButton : Button
    {
        public ToolbarButton() : this(null) { }
        public ToolbarButton(Action clickEvent) : base(clickEvent) { AddToClassList("unity-toolbar-button"); }
    }

    /// <summary>A search field holding a TextField; its value is the text field's.</summary>
    public class ToolbarSearchField : VisualElement, INotifyValueChanged<string>
    {
        private readonly TextField m_TextField = new TextField();

        public ToolbarSearchField()
        {
            AddToClassList("unity-toolbar-search-field");
            Add(m_TextField);
        }

        public string value { get => m_TextField.value; set => m_TextField.value = value; }

        public void SetValueWithoutNotify(string newValue) { m_TextField.SetValueWithoutNotify(newValue); }
    }
}
