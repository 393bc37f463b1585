// Stand-in for the Unity editor: editors, windows, menu items, the editor application and the host that runs frames.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UIElements;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class CustomEditor : Attribute
    {
        public Type inspectedType { get; }
        public bool editorForChildClasses { get; }
        public CustomEditor(Type inspectedType) : this(inspectedType, false) { }
        public CustomEditor(Type inspectedType, bool editorForChildClasses) { this.inspectedType = inspectedType; this.editorForChildClasses = editorForChildClasses; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class MenuItem : Attribute
    {
        public string menuItem;
        public bool validate;
        public int priority;
        public MenuItem(string itemName) : this(itemName, false, 1000) { }
        public MenuItem(string itemName, bool isValidateFunction, int priority) { menuItem = itemName; validate = isValidateFunction; this.priority = priority; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class InitializeOnLoadMethodAttribute : Attribute { }

    public enum PlayModeStateChange { EnteredEditMode, ExitingEditMode, EnteredPlayMode, ExitingPlayMode }

    public class Editor : ScriptableObject
    {
        private SerializedObject m_SerializedObject;

        public Object target { get; internal set; }
        public SerializedObject serializedObject => m_SerializedObject ??= new SerializedObject(target);

        public virtual VisualElement CreateInspectorGUI() { return null; }

        /// <summary>Creates the editor marked [CustomEditor] for the object's type (or a plain Editor).</summary>
        public static Editor CreateEditor(Object targetObject)
        {
            // When no custom editor matches, this stub gives a plain Editor whose
            // CreateInspectorGUI returns null, while Unity falls back to its generic inspector.
            Type editorType = null;
            for (var type = targetObject.GetType(); type != null && editorType == null; type = type.BaseType) {
                foreach (var candidate in EditorHost.AllTypes()) {
                    var attribute = candidate.GetCustomAttribute<CustomEditor>();
                    if (attribute != null && attribute.inspectedType == type && (type == targetObject.GetType() || attribute.editorForChildClasses)) {
                        editorType = candidate;
                        break;
                    }
                }
            }
            return CreateEditor(targetObject, editorType ?? typeof(Editor));
        }

        public static Editor CreateEditor(Object targetObject, Type editorType)
        {
            return (Editor)CreateInstance(editorType, editor => ((Editor)editor).target = targetObject);
        }
    }

    public class EditorWindow : ScriptableObject
    {
        private static readonly List<EditorWindow> s_OpenWindows = new List<EditorWindow>();
        private Panel m_Panel;
        private Rect m_Position = new Rect(0, 0, 400, 300);

        public static EditorWindow focusedWindow { get; private set; }

        public VisualElement rootVisualElement { get; } = new VisualElement { name = "rootVisualElement" };
        public GUIContent titleContent { get; set; } = new GUIContent();
        public Vector2 minSize { get; set; }
        public Vector2 maxSize { get; set; }

        public Rect position
        {
            get => m_Position;
            set { m_Position = value; if (m_Panel != null) { m_Panel.rect = value; } }
        }

        /// <summary>The windows that are shown.</summary>
        public static IList<EditorWindow> openWindows => s_OpenWindows.AsReadOnly();

        public void Show()
        {
            var size = m_Position.size;
            if (maxSize.x > 0) { size.x = Math.Min(size.x, maxSize.x); }
            if (maxSize.y > 0) { size.y = Math.Min(size.y, maxSize.y); }
            size.x = Math.Max(size.x, minSize.x);
            size.y = Math.Max(size.y, minSize.y);
            m_Position.size = size;
            if (m_Panel == null) {
                s_OpenWindows.Add(this);
                m_Panel = new Panel(rootVisualElement) { rect = m_Position };
            }
            m_Panel.rect = m_Position;
            Focus();
        }

        public void ShowAuxWindow() { Show(); }

        /// <summary>
        /// Unlike Unity, whose drop-down window closes when it loses focus, this one stays open
        /// until Close is called; it is placed just below buttonRect.
        /// </summary>
        public void ShowAsDropDown(Rect buttonRect, Vector2 windowSize)
        {
            m_Position = new Rect(buttonRect.x, buttonRect.yMax, windowSize.x, windowSize.y);
            Show();
        }

        public void Focus() { focusedWindow = this; }

        /// <summary>Detaches the root, calls OnDestroy and destroys the window.</summary>
        public void Close()
        {
            if (m_Panel != null) {
                s_OpenWindows.Remove(this);
                m_Panel.Dispose();
                m_Panel = null;
            }
            if (focusedWindow == this) { focusedWindow = null; }
            DestroyImmediate(this);
        }
    }

    public static class EditorApplication
    {
        public delegate void CallbackFunction();

        public static CallbackFunction update;
        public static CallbackFunction delayCall;
        public static event Action<PlayModeStateChange> playModeStateChanged;

        /// <summary>
        /// Always false in this stub, even after EditorHost.ChangePlayMode enters play mode; in
        /// Unity it is true while playing or about to switch to play mode.
        /// </summary>
        public static bool isPlayingOrWillChangePlaymode => false;

        /// <summary>Invokes the static method marked [MenuItem(path)] in the loaded assemblies.</summary>
        public static bool ExecuteMenuItem(string menuItemPath)
        {
            // Only [MenuItem] methods in the scanned assemblies are found, so the editor's own
            // built-in menu paths give false here, while Unity also runs those; validate functions
            // are never called.
            foreach (var type in EditorHost.AllTypes()) {
                foreach (var method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    var attribute = method.GetCustomAttribute<MenuItem>();
                    if (attribute != null && !attribute.validate && attribute.menuItem == menuItemPath) {
                        method.Invoke(null, null);
                        return true;
                    }
                }
            }
            return false;
        }

        internal static void RaisePlayModeStateChanged(PlayModeStateChange state) { playModeStateChanged?.Invoke(state); }
    }

    /// <summary>
    /// Stand-in host: EditorHost.RunFrame plays one editor frame. It advances the clock, runs the
    /// [InitializeOnLoadMethod] methods of each newly loaded assembly once, then the delay calls, update, scheduled items, IMGUI handlers and the layout.
    /// </summary>
    public static class EditorHost
    {
        private static readonly HashSet<Assembly> s_Initialized = new HashSet<Assembly>();
        private static Type[] s_Types;
        private static int s_AssemblyCount;

        public static void RunFrame(float seconds = 0.02f)
        {
            Time.realtimeSinceStartup += seconds;
            // Each loaded assembly's [InitializeOnLoadMethod] methods run once, on the first frame after it is loaded.
            foreach (var assemblyTypes in AllTypes().GroupBy(t => t.Assembly)) {
                if (!s_Initialized.Add(assemblyTypes.Key)) { continue; }
                foreach (var type in assemblyTypes) {
                    foreach (var method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                        if (method.GetCustomAttribute<InitializeOnLoadMethodAttribute>() != null) { method.Invoke(null, null); }
                    }
                }
            }
            var delayCall = EditorApplication.delayCall;
            EditorApplication.delayCall = null;
            delayCall?.Invoke();
            EditorApplication.update?.Invoke();
            Scheduler.RunDue();
            foreach (var container in IMGUIContainer.s_Attached.ToArray()) { container.onGUIHandler?.Invoke(); }
            foreach (var panel in Panel.s_Panels.ToArray()) { LayoutEngine.Run(panel); }
        }

        public static void RunFrames(int count, float seconds = 0.02f)
        {
            for (int i = 0; i < count; ++i) { RunFrame(seconds); }
        }

        /// <summary>Raises playModeStateChanged as the editor does when entering or leaving play mode; the editor plays from entering play mode until leaving it.</summary>
        public static void ChangePlayMode(PlayModeStateChange state)
        {
            Application.isPlaying = state == PlayModeStateChange.EnteredPlayMode || state == PlayModeStateChange.ExitingPlayMode;
            EditorApplication.RaisePlayModeStateChanged(state);
        }

        /// <summary>Sends a left mouse down and up at the centre of the element, as a click.</summary>
        public static void Click(VisualElement element, int button = 0)
        {
            var center = element.worldBound.center;
            element.SendEvent(MouseDownEvent.GetPooled(center, button));
            element.SendEvent(MouseUpEvent.GetPooled(center, button));
        }

        /// <summary>The types of the engine's assembly and of the loaded assemblies that reference it.</summary>
        internal static Type[] AllTypes()
        {
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            if (s_Types == null || assemblies.Length != s_AssemblyCount) {
                s_AssemblyCount = assemblies.Length;
                var types = new List<Type>();
                var engine = typeof(Object).Assembly;
                foreach (var assembly in assemblies) {
                    // Only the engine and the assemblies built against it hold editor code.
                    if (assembly.IsDynamic || (assembly != engine && !Array.Exists(assembly.GetReferencedAssemblies(), n => n.Name == engine.GetName().Name))) { continue; }
                    try { types.AddRange(assembly.GetTypes()); } catch (ReflectionTypeLoadException e) { types.AddRange(e.Types.Where(t => t != null)); }
                }
                s_Types = types.ToArray();
            }
            return s_Types;
        }

        /// <summary>The stand-in's text view of a subtree: one line per element, indented, hidden elements marked.</summary>
        public static string Print(VisualElement root)
        {
            var builder = new StringBuilder();
            Print(root, 0, builder);
            return builder.ToString();
        }

        private static void Print(VisualElement element, int depth, StringBuilder builder)
        {
            builder.Append(' ', depth * 2).Append(element.GetType().Name);
            if (!string.IsNullOrEmpty(element.name)) { builder.Append(" #").Append(element.name); }
            var text = Describe(element);
            if (!string.IsNullOrEmpty(text)) { builder.Append(' ').Append(text); }
            if (element.style.display.value == DisplayStyle.None) { builder.Append(" [hidden]"); }
            builder.AppendLine();
            if (element.style.display.value == DisplayStyle.None) { return; }
            foreach (var child in element.HierarchyChildren) {
                if (child is Label && FieldBase(element) != null && child.ClassListContains("unity-base-field__label")) { continue; }
                Print(child, depth + 1, builder);
            }
        }

        private static Type FieldBase(VisualElement element)
        {
            var type = element.GetType();
            while (type != null && !(type.IsGenericType && type.GetGenericTypeDefinition() == typeof(BaseField<>))) { type = type.BaseType; }
            return type;
        }

        private static string Describe(VisualElement element)
        {
            switch (element) {
                case TextElement textElement: return string.IsNullOrEmpty(textElement.text) ? null : "\"" + textElement.text + "\"";
                case Foldout foldout: return $"\"{foldout.text}\" = {(foldout.value ? "open" : "closed")}";
                case Image image: return image.image != null ? "[" + image.image.name + "]" : null;
            }
            var type = FieldBase(element);
            if (type == null) { return null; }
            var value = type.GetProperty("value").GetValue(element);
            var label = (string)type.GetProperty("label").GetValue(element);
            return (string.IsNullOrEmpty(label) ? string.Empty : "\"" + label + "\" ") + "= " + (value is Object unityObject ? (unityObject == null ? "None" : unityObject.name) : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
        }
    }
}
