// Stand-in for the Unity editor: serialized objects and properties over the target's fields, undo and editor prefs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    public class MonoScript : Object { }

    public class SerializedObject
    {
        private const BindingFlags c_Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public Object targetObject { get; }

        public SerializedObject(Object obj) { targetObject = obj; }

        /// <summary>A serialized field (public or [SerializeField], not static or [NonSerialized]), m_Script, else null.</summary>
        public SerializedProperty FindProperty(string propertyPath)
        {
            if (propertyPath == "m_Script") { return new SerializedProperty(this, "m_Script", "m_Script", typeof(MonoScript)); }
            // The whole path is looked up as one field name, so a dotted path to a child field
            // gives null here, while Unity follows such paths.
            var field = FindSerializedField(targetObject.GetType(), propertyPath);
            return field == null ? null : new SerializedProperty(this, propertyPath, field.Name, field.FieldType);
        }

        /// <summary>
        /// Does nothing: values are read straight from the target each time.
        /// </summary>
        public void Update() { }

        /// <summary>
        /// Always false; PropertyField edits write the target's fields at once through SetValue,
        /// while Unity applies the buffered changes here and returns true when any were applied.
        /// </summary>
        public bool ApplyModifiedProperties() { return false; }

        internal static FieldInfo FindSerializedField(Type type, string name)
        {
            for (; type != null && type != typeof(object); type = type.BaseType) {
                var field = type.GetField(name, c_Flags);
                if (field != null) { return IsSerialized(field) ? field : null; }
            }
            return null;
        }

        internal static bool IsSerialized(FieldInfo field)
        {
            if (field.IsStatic || field.IsNotSerialized || field.IsInitOnly) { return false; }
            return field.IsPublic || field.GetCustomAttribute<SerializeField>() != null;
        }

        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (; type != null && type != typeof(object); type = type.BaseType) {
                foreach (var field in type.GetFields(c_Flags)) {
                    if (IsSerialized(field)) { yield return field; }
                }
            }
        }
    }

    public class SerializedProperty
    {
        internal readonly Type m_Type;

        public SerializedObject serializedObject { get; }
        public string propertyPath { get; }
        public string name { get; }
        public string displayName { get; }

        internal SerializedProperty(SerializedObject serializedObject, string propertyPath, string name, Type type)
        {
            this.serializedObject = serializedObject;
            this.propertyPath = propertyPath;
            this.name = name;
            m_Type = type;
            displayName = name == "data" && propertyPath.EndsWith("]") ? "Element " + propertyPath.Substring(propertyPath.LastIndexOf('[') + 1).TrimEnd(']') : ObjectNames.NicifyVariableName(name);
        }

        public SerializedProperty FindPropertyRelative(string relativePropertyPath)
        {
            var field = SerializedObject.FindSerializedField(m_Type, relativePropertyPath);
            return field == null ? null : new SerializedProperty(serializedObject, propertyPath + "." + relativePropertyPath, field.Name, field.FieldType);
        }

        public SerializedProperty GetArrayElementAtIndex(int index)
        {
            var elementType = m_Type.IsArray ? m_Type.GetElementType() : (m_Type.IsGenericType ? m_Type.GetGenericArguments()[0] : typeof(object));
            return new SerializedProperty(serializedObject, propertyPath + ".Array.data[" + index + "]", "data", elementType);
        }

        /// <summary>The value at the property's path.</summary>
        internal object GetValue()
        {
            // m_Script gives the target's class name as a string, not a MonoScript reference as in
            // Unity, so PropertyField shows it as a Label.
            if (propertyPath == "m_Script") { return serializedObject.targetObject.GetType().Name; }
            object obj = serializedObject.targetObject;
            foreach (var segment in propertyPath.Replace(".Array.data[", "[").Split('.')) {
                obj = Step(obj, segment, null, false);
            }
            return obj;
        }

        internal void SetValue(object value)
        {
            var segments = propertyPath.Replace(".Array.data[", "[").Split('.');
            object obj = serializedObject.targetObject;
            for (int i = 0; i < segments.Length - 1; ++i) { obj = Step(obj, segments[i], null, false); }
            Step(obj, segments[segments.Length - 1], value, true);
        }

        private static object Step(object obj, string segment, object value, bool set)
        {
            if (obj == null) { return null; }
            var bracket = segment.IndexOf('[');
            var fieldName = bracket == -1 ? segment : segment.Substring(0, bracket);
            var field = SerializedObject.FindSerializedField(obj.GetType(), fieldName);
            if (field == null) { return null; }
            if (bracket == -1) {
                if (set) { field.SetValue(obj, value); }
                return field.GetValue(obj);
            }
            var list = field.GetValue(obj) as IList;
            var index = int.Parse(segment.Substring(bracket + 1).TrimEnd(']'));
            if (list == null || index >= list.Count) { return null; }
            if (set) { list[index] = value; }
            return list[index];
        }
    }

    public static class Undo
    {
        public delegate void UndoRedoCallback();

        public static UndoRedoCallback undoRedoPerformed;

        private static readonly Stack<KeyValuePair<Object, Dictionary<FieldInfo, object>>> s_Records = new Stack<KeyValuePair<Object, Dictionary<FieldInfo, object>>>();

        /// <summary>Keeps a copy of the object's serialized field values.</summary>
        public static void RecordObject(Object objectToUndo, string name)
        {
            // Field values are copied at once, with arrays and lists copied one level deep;
            // PerformUndo restores one record per call, and there is no redo.
            var values = new Dictionary<FieldInfo, object>();
            foreach (var field in SerializedObject.SerializedFields(objectToUndo.GetType())) { values[field] = Copy(field.GetValue(objectToUndo)); }
            s_Records.Push(new KeyValuePair<Object, Dictionary<FieldInfo, object>>(objectToUndo, values));
        }

        /// <summary>Puts the last copy back and raises undoRedoPerformed.</summary>
        public static void PerformUndo()
        {
            if (s_Records.Count == 0) { return; }
            var record = s_Records.Pop();
            if (record.Key == null) { return; }
            foreach (var pair in record.Value) { pair.Key.SetValue(record.Key, Copy(pair.Value)); }
            undoRedoPerformed?.Invoke();
        }

        private static object Copy(object value)
        {
            if (value is Array array) { return array.Clone(); }
            if (value is IList list && !(value is Object)) {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (var item in list) { copy.Add(item); }
                return copy;
            }
            return value;
        }
    }

    /// <summary>Editor preferences, kept in memory.</summary>
    public static class EditorPrefs
    {
        /// <summary>
        /// Values last only while the process runs, unlike Unity, which keeps them across editor
        /// sessions.
        /// </summary>
        private static readonly Dictionary<string, object> s_Values = new Dictionary<string, object>();

        public static void DeleteKey(string key) { s_Values.Remove(key); }
        public static bool GetBool(string key, bool defaultValue = false) { return s_Values.TryGetValue(key, out var value) && value is bool b ? b : defaultValue; }
        public static void SetBool(string key, bool value) { s_Values[key] = value; }
        public static string GetString(string key, string defaultValue = "") { return s_Values.TryGetValue(key, out var value) && value is string s ? s : defaultValue; }
        public static void SetString(string key, string value) { s_Values[key] = value; }
    }
}
