using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEditor;
using Object = UnityEngine.Object;
using UnityEngine;
using Opsive.Shared.Editor.UIElements.Controls.Attributes;
using Opsive.Shared.Editor.UIElements.Controls.Types;

namespace Opsive.Shared.Editor.UIElements.Controls
{
    /// <summary>
    /// Indicates the control that the editor type should represent.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = true)]
    public class ControlType : Attribute
    {
        private Type m_Type;
        public Type Type { get { return m_Type; } }

        /// <summary>
        /// The type given here is the key PopulateControlObjects maps to the class carrying this
        /// attribute.
        /// </summary>
        public ControlType(Type type) { m_Type = type; }
    }

    /// <summary>
    /// Utility function for the inspector controls.
    /// </summary>
    public class ControlUtility
    {
        /// <summary>
        /// Built lazily on first lookup; maps a value type to its TypeControlBase class.
        /// </summary>
        private static Dictionary<Type, Type> s_TypeControlBaseMap;
        /// <summary>
        /// Maps an attribute type to its AttributeControlBase class, built together with the type
        /// map above.
        /// </summary>
        private static Dictionary<Type, Type> s_TypeAttributeControlBaseMap;

        /// <summary>
        /// Returns all of the attribute controls that correspond to the specified field.
        /// </summary>
        /// <param name="field">The field that may contain attributes.</param>
        /// <returns>The controls that control the specified attribute types.</returns>
        public static List<Attributes.AttributeControlBase> FindAttributeControls(FieldInfo field)
        {
            // Both maps are filled in one pass, so checking either one is enough.
            if (s_TypeAttributeControlBaseMap == null) {
                PopulateControlObjects();
            }

            var attributes = new List<Attribute>();
            foreach (var attribute in field.GetCustomAttributes()) {
                attributes.Add(attribute);
            }
            // Attributes on the field's declared type are gathered as well, so a control can come
            // from the type as well as the field.
            foreach (var attribute in field.FieldType.GetCustomAttributes()) {
                attributes.Add(attribute);
            }

            if (attributes != null) {
                Type controlType;
                var controls = new List<Attributes.AttributeControlBase>();
                foreach (var attribute in attributes) {
                    if (s_TypeAttributeControlBaseMap.TryGetValue(attribute.GetType(), out controlType)) {
                        // A new control is created per matching attribute, in the order field
                        // attributes then type attributes.
                        controls.Add(Activator.CreateInstance(controlType) as Attributes.AttributeControlBase);
                    }
                }
                return controls;
            }

            return null;
        }

        /// <summary>
        /// Finds the control that corresponds to the specified type.
        /// </summary>
        /// <param name="type">The type used to find the controls.</param>
        /// <param name="searchBaseTypes">Should the controls be searched on the base types of the specified type?</param>
        /// <param name="searchGenericType">Should the generic base type be searched?</param>
        /// <param name="searchInterfaces">Should the interfaces implemented by the type be searched?</param>
        /// <returns>The controls associated with the specified type.</returns>
        public static TypeControlBase FindTypeControl(Type type, bool searchBaseTypes, bool searchGenericType = true, bool searchInterfaces = false)
        {
            if (type == null) { return null; }

            if (s_TypeControlBaseMap == null) {
                PopulateControlObjects();
            }

            // Holds the original type, because the loop below walks type up through its bases.
            var currentType = type;
            Type controlType;
            do {
                // An exact type match wins over any interface match at the same level of the
                // hierarchy.
                if (s_TypeControlBaseMap.TryGetValue(type, out controlType)) {
                    return Activator.CreateInstance(controlType) as TypeControlBase;
                }
                if (searchInterfaces) {
                    var interfaces = type.GetInterfaces();
                    if (interfaces != null) {
                        for (int i = 0; i < interfaces.Length; ++i) {
                            if (s_TypeControlBaseMap.TryGetValue(interfaces[i], out controlType)) {
                                return Activator.CreateInstance(controlType) as TypeControlBase;
                            }
                        }
                    }
                }
                // Without searchBaseTypes the loop runs once and only checks the type itself.
                type = type.BaseType;
            } while (searchBaseTypes && type != typeof(object) && type != null);

            // If the object isn't null and implements a generic type then the generic control can be used.
            if (currentType.IsInterface) {
                // Any interface with no registered control falls back to InterfaceControl.
                return new InterfaceControl();
            }
            // The original type is tested, not the last one that the walk reached.
            if (currentType.IsGenericType && searchGenericType) {
                // Retries with the open generic definition, e.g. List<int> becomes List<>, with
                // generic and interface search turned off so it can't recurse again.
                return FindTypeControl(currentType.GetGenericTypeDefinition(), searchBaseTypes, false, false);
            }

            return null; // The control doesn't exist.
        }

        /// <summary>
        /// Populates the inspector objects using a hashmap.
        /// </summary>
        private static void PopulateControlObjects()
        {
            s_TypeControlBaseMap = new Dictionary<Type, Type>();
            s_TypeAttributeControlBaseMap = new Dictionary<Type, Type>();

            var editorTypes = UnitOptions.GetAllEditorTypes();
            for (int i = 0; i < editorTypes.Length; ++i) {
                // A class can carry several ControlType attributes, so one control can serve
                // several types.
                var controlAttributes = editorTypes[i].GetCustomAttributes<ControlType>();
                if (controlAttributes != null) {
                    foreach (var attribute in controlAttributes) {
                        if (typeof(TypeControlBase).IsAssignableFrom(editorTypes[i])) {
                            // The first registration of a type wins; later duplicates are logged
                            // and ignored.
                            if (s_TypeControlBaseMap.ContainsKey(attribute.Type)) {
                                Debug.LogError(string.Format("Error: Unable to add the control type {0} because it has already been added.", attribute.Type));
                            } else {
                                s_TypeControlBaseMap.Add(attribute.Type, editorTypes[i]);
                            }
                        } else if (typeof(AttributeControlBase).IsAssignableFrom(editorTypes[i])) {
                            if (s_TypeAttributeControlBaseMap.ContainsKey(attribute.Type)) {
                                Debug.LogError(string.Format("Error: Unable to add the attribute type {0} because it has already been added.", attribute.Type));
                            } else {
                                s_TypeAttributeControlBaseMap.Add(attribute.Type, editorTypes[i]);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the target object that is being drawn.
        /// </summary>
        /// <param name="property">The property being drawn.</param>
        /// <returns>The target object that the property is being drawn on.</returns>
        public static object GetTargetObjectOfProperty(SerializedProperty property)
        {
            if (property == null) { return null; }

            // Unity paths such as "list.Array.data[2].value" become "list[2].value" so each
            // segment can be handled on its own.
            var path = property.propertyPath.Replace(".Array.data[", "[");
            object obj = property.serializedObject.targetObject;
            var elements = path.Split('.');
            foreach (var element in elements) {
                if (element.Contains("[")) {
                    var elementName = element.Substring(0, element.IndexOf("["));
                    // Takes the number inside the brackets, e.g. "items[3]" gives elementName
                    // "items" and index 3.
                    var index = System.Convert.ToInt32(element.Substring(element.IndexOf("[")).Replace("[", "").Replace("]", ""));
                    obj = GetValue(obj, elementName, index);
                } else {
                    obj = GetValue(obj, element);
                }
            }
            return obj;
        }
        
        /// <summary>
        /// Returns the object value.
        /// </summary>
        /// <param name="source">The object that the name value is on.</param>
        /// <param name="name">The name of the value.</param>
        /// <param name="index">The index of the value.</param>
        /// <returns>The value at the specified index.</returns>
        private static object GetValue(object source, string name, int index)
        {
            // Returns null when the member is missing or isn't enumerable.
            if (!(GetValue(source, name) is System.Collections.IEnumerable enumerable)) { return null; }
            var enumerator = enumerable.GetEnumerator();
            // Move next to get the index-th element
            for (int i = 0; i <= index; i++) {
                if (!enumerator.MoveNext()) return null;
            }
            return enumerator.Current;
        }

        /// <summary>
        /// Returns the object name value.
        /// </summary>
        /// <param name="source">The object that the name value is on.</param>
        /// <param name="name">The name of the value.</param>
        /// <returns>The value at the specified name.</returns>
        private static object GetValue(object source, string name)
        {
            if (source == null) { return null; }

            // Walks up the base types because GetField doesn't return private fields declared on a
            // base class.
            for (var type = source.GetType(); type != null; type = type.BaseType) {
                var fieldInfo = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
                if (fieldInfo != null) { return fieldInfo.GetValue(source); }
                // Properties are matched ignoring case, but fields are matched exactly, and a
                // field is always preferred.
                var propertyInfo = type.GetProperty(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase);
                if (propertyInfo != null) { return propertyInfo.GetValue(source, null); }
            }
            return null;
        }
    }
}
