using System;

namespace Opsive.Shared.Utility
{
    /// <summary>
    /// Limits a MinMaxFloat field to a range.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class MinMaxRangeAttribute : Attribute
    {
        private float m_MinLimit;
        private float m_MaxLimit;
        public float MinLimit { get { return m_MinLimit; } }
        public float MaxLimit { get { return m_MaxLimit; } }

        public MinMaxRangeAttribute(float minLimit, float maxLimit) { m_MinLimit = minLimit; m_MaxLimit = maxLimit; }
    }

    /// <summary>
    /// Replaces the label that is shown for the field.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class LabelOverride : Attribute
    {
        private string m_Text;
        public string Text { get { return m_Text; } }

        public LabelOverride(string text) { m_Text = text; }
    }

    /// <summary>
    /// The category path ("A/B") that the type is shown under within the filter window.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class Category : Attribute
    {
        private string m_Name;
        public string Name { get { return m_Name; } }

        public Category(string name) { m_Name = name; }
    }

    /// <summary>
    /// The description of the type that is shown within the filter window details.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class Description : Attribute
    {
        private string m_Text;
        public string Text { get { return m_Text; } }

        public Description(string text) { m_Text = text; }
    }

    /// <summary>
    /// The name that a base type's group is shown with.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
    public class DisplayName : Attribute
    {
        private string m_Name;
        public string Name { get { return m_Name; } }

        public DisplayName(string name) { m_Name = name; }
    }

    /// <summary>
    /// The name of the object that the type represents.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
    public class ObjectName : Attribute
    {
        private string m_Name;
        public string Name { get { return m_Name; } }

        public ObjectName(string name) { m_Name = name; }
    }

    /// <summary>
    /// The type is not shown within the filter window.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class HideInFilterWindow : Attribute { }

    /// <summary>
    /// The type's namespace is not shown within the filter window.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum)]
    public class HideFilterWindowNamespace : Attribute { }

    /// <summary>
    /// The base type can also be created from codebase methods that return the specified type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
    public class ReflectedTypeAttribute : Attribute
    {
        private Type m_ReturnType;
        /// <summary>
        /// The return type of the methods. Null allows any return type.
        /// </summary>
        public Type ReturnType { get { return m_ReturnType; } }

        public ReflectedTypeAttribute(Type returnType) { m_ReturnType = returnType; }
    }
}
