// Stand-in for the Unity engine: base objects, logging, application state and the clock.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    public class Object
    {
        private static int s_NextInstanceID;
        private readonly int m_InstanceID = ++s_NextInstanceID;
        private bool m_Destroyed;

        public string name { get; set; } = string.Empty;
        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() { return m_InstanceID; }

        internal bool IsDestroyed => m_Destroyed;

        private static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_Destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            var aNull = IsNull(a);
            var bNull = IsNull(b);
            if (aNull || bNull) { return aNull && bNull; }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return !IsNull(o); }

        public override bool Equals(object other) { return other is Object o ? this == o : (other == null && IsNull(this)); }

        public override int GetHashCode() { return m_InstanceID; }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        /// <summary>Destroys the object at once, calling its OnDestroy as the editor does.</summary>
        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj)) { return; }
            obj.Invoke("OnDestroy");
            // Marks only this object as destroyed. Destroying a GameObject here leaves its
            // components alive, whereas Unity destroys them with it.
            obj.m_Destroyed = true;
        }

        /// <summary>Calls a message method (any visibility) declared on the object's type or its bases.</summary>
        internal void Invoke(string message)
        {
            for (var type = GetType(); type != null && type != typeof(Object); type = type.BaseType) {
                var method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method != null) {
                    try {
                        method.Invoke(this, null);
                    } catch (TargetInvocationException e) {
                        System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    }
                    return;
                }
            }
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

        public static ScriptableObject CreateInstance(Type type) { return CreateInstance(type, null); }

        /// <summary>Constructs the object, lets the caller set it up, then calls Awake and OnEnable.</summary>
        internal static ScriptableObject CreateInstance(Type type, Action<ScriptableObject> setup)
        {
            var obj = (ScriptableObject)Activator.CreateInstance(type, true);
            obj.name = string.Empty;
            setup?.Invoke(obj);
            obj.Invoke("Awake");
            obj.Invoke("OnEnable");
            return obj;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour { }

    public sealed class GameObject : Object
    {
        /// <summary>
        /// The list starts empty, whereas a Unity GameObject always holds a Transform from the
        /// moment it is created.
        /// </summary>
        private readonly List<Component> m_Components = new List<Component>();

        public GameObject() : this("GameObject") { }

        public GameObject(string name) { this.name = name; }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            // The name is copied only once here, so renaming the GameObject later leaves the
            // component's name stale. In Unity, a component's name reads and writes its
            // GameObject's name.
            component.name = name;
            m_Components.Add(component);
            component.Invoke("Awake");
            component.Invoke("OnEnable");
            return component;
        }

        public T[] GetComponents<T>()
        {
            var components = new List<T>();
            foreach (var component in m_Components) {
                if (component is T typed && component != null) { components.Add(typed); }
            }
            return components.ToArray();
        }
    }

    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        public static void LogError(object message) { Application.Report(message, LogType.Error); }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        public static bool isPlaying { get; internal set; }
        /// <summary>
        /// Returns a fixed string here, not the version of the running editor or player as Unity
        /// does.
        /// </summary>
        public static string unityVersion => "2022.3.0f1";

        internal static void Report(object message, LogType type)
        {
            var text = message == null ? "Null" : message.ToString();
            if (type == LogType.Error) { Console.Error.WriteLine(text); }
            logMessageReceived?.Invoke(text, Environment.StackTrace, type);
        }
    }

    public static class Time
    {
        /// <summary>The stand-in clock, advanced by the editor host's frames.</summary>
        public static float realtimeSinceStartup { get; internal set; }
    }

    public enum IMECompositionMode { Auto = 0, On = 1, Off = 2 }

    public static class Input
    {
        public static IMECompositionMode imeCompositionMode { get; set; }
    }
}
