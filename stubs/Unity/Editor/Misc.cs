// Stand-in for the Unity editor: names, skin, array helpers, drag and drop, menus, highlighter, IMGUI checks and the colour picker.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    public static class ObjectNames
    {
        /// <summary>"m_MaxSpeed" becomes "Max Speed".</summary>
        public static string NicifyVariableName(string name)
        {
            if (string.IsNullOrEmpty(name)) { return string.Empty; }
            if (name.StartsWith("m_")) { name = name.Substring(2); }
            else if (name.Length > 1 && name[0] == 'k' && char.IsUpper(name[1])) { name = name.Substring(1); }
            name = name.TrimStart('_');
            var builder = new StringBuilder();
            for (int i = 0; i < name.Length; ++i) {
                var c = name[i];
                if (i > 0 && char.IsUpper(c) && (char.IsLower(name[i - 1]) || char.IsDigit(name[i - 1]) || (i + 1 < name.Length && char.IsLower(name[i + 1]) && char.IsUpper(name[i - 1])))) {
                    builder.Append(' ');
                } else if (i > 0 && char.IsDigit(c) && !char.IsDigit(name[i - 1])) {
                    builder.Append(' ');
                }
                builder.Append(i == 0 ? char.ToUpperInvariant(c) : c);
            }
            return builder.ToString();
        }
    }

    public static class EditorGUIUtility
    {
        /// <summary>
        /// Always false here; in Unity it is true while the dark editor skin is in use.
        /// </summary>
        public static bool isProSkin => false;
    }

    public static class ArrayUtility
    {
        public static void Add<T>(ref T[] array, T item)
        {
            Array.Resize(ref array, array == null ? 1 : array.Length + 1);
            array[array.Length - 1] = item;
        }

        public static void RemoveAt<T>(ref T[] array, int index)
        {
            var list = new List<T>(array);
            list.RemoveAt(index);
            array = list.ToArray();
        }

        public static bool Contains<T>(T[] array, T item) { return array != null && Array.IndexOf(array, item) != -1; }
    }

    public enum DragAndDropVisualMode { None = 0, Copy = 1, Link = 2, Move = 16, Generic = 4, Rejected = 32 }

    public static class DragAndDrop
    {
        public static Object[] objectReferences { get; set; } = new Object[0];
        public static DragAndDropVisualMode visualMode { get; set; }
    }

    /// <summary>A context menu; the shown menu is kept so the host can pick an item by its text.</summary>
    public class GenericMenu
    {
        public delegate void MenuFunction();
        public delegate void MenuFunction2(object userData);

        private readonly List<KeyValuePair<string, Action>> m_Items = new List<KeyValuePair<string, Action>>();

        /// <summary>The menu last shown with ShowAsContext.</summary>
        public static GenericMenu shown { get; private set; }

        public IList<string> itemTexts => m_Items.ConvertAll(item => item.Key);

        /// <summary>
        /// The on flag, which puts a check mark by the item in Unity, is ignored in this stub.
        /// </summary>
        public void AddItem(GUIContent content, bool on, MenuFunction func) { m_Items.Add(new KeyValuePair<string, Action>(content.text, () => func())); }

        public void AddItem(GUIContent content, bool on, MenuFunction2 func, object userData) { m_Items.Add(new KeyValuePair<string, Action>(content.text, () => func(userData))); }

        public void ShowAsContext() { shown = this; }

        /// <summary>Picks the item with the text, as a user would; false when there is none.</summary>
        public bool Pick(string text)
        {
            foreach (var item in m_Items) {
                if (item.Key == text) {
                    if (shown == this) { shown = null; }
                    item.Value();
                    return true;
                }
            }
            return false;
        }
    }

    public static class Highlighter
    {
        public static bool HighlightIdentifier(Rect position, string identifier) { return false; }
    }

    /// <summary>There is no IMGUI in the stand-in: nothing is drawn and nothing changes.</summary>
    public static class EditorGUI
    {
        public static void BeginChangeCheck() { }
        /// <summary>
        /// Always false in this stub, where Unity reports whether a control changed since
        /// BeginChangeCheck.
        /// </summary>
        public static bool EndChangeCheck() { return false; }
    }

    public static class EditorGUILayout
    {
        public static bool PropertyField(SerializedProperty property, params GUILayoutOption[] options) { return false; }
    }

    public sealed class GUILayoutOption { }

    /// <summary>A small window holding a ColorField set to the colour; a change calls the callback.</summary>
    internal class ColorPicker : EditorWindow
    {
        /// <summary>
        /// showAlpha, hdr and ignoredAlpha are ignored; the window holds only a ColorField.
        /// </summary>
        public static void Show(Action<Color> colorChangedCallback, Color col, bool showAlpha, bool hdr, bool ignoredAlpha)
        {
            var picker = CreateInstance<ColorPicker>();
            picker.titleContent = new GUIContent("Color");
            var field = new ColorField { value = col };
            field.RegisterValueChangedCallback(evt => colorChangedCallback?.Invoke(evt.newValue));
            picker.rootVisualElement.Add(field);
            picker.position = new Rect(0, 0, 230, 60);
            picker.ShowAuxWindow();
        }
    }
}
