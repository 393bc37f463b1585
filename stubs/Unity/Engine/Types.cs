// Stand-in for the Unity engine: assets, layers, content, key codes, field attributes and UnityEvent.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        public float time, value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys;
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
        }
        public override string ToString() { return $"AnimationCurve ({keys.Length} keys)"; }
    }

    /// <summary>A layer mask with the engine's built-in layers.</summary>
    [Serializable]
    public struct LayerMask
    {
        /// <summary>
        /// Only these built-in layers are known. A user layer defined in a project's settings gives
        /// an empty name and -1 here, while Unity returns its defined name and index.
        /// </summary>
        private static readonly Dictionary<int, string> s_Layers = new Dictionary<int, string> {
            { 0, "Default" }, { 1, "TransparentFX" }, { 2, "Ignore Raycast" }, { 4, "Water" }, { 5, "UI" } };

        [SerializeField] private int m_Mask;

        public int value { get => m_Mask; set => m_Mask = value; }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
        public static implicit operator LayerMask(int intVal) { return new LayerMask { m_Mask = intVal }; }

        public static string LayerToName(int layer) { return s_Layers.TryGetValue(layer, out var layerName) ? layerName : string.Empty; }

        public static int NameToLayer(string layerName)
        {
            foreach (var pair in s_Layers) {
                if (pair.Value == layerName) { return pair.Key; }
            }
            return -1;
        }
    }

    public class Texture : Object { }

    public class Texture2D : Texture
    {
        public Texture2D() { }
        internal Texture2D(string name) { this.name = name; }
    }

    public class GUIContent
    {
        public string text;
        public GUIContent() { }
        public GUIContent(string text) { this.text = text; }
    }

    /// <summary>IMGUI event; there is no IMGUI in the stand-in.</summary>
    public sealed class Event { }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    [Flags]
    public enum EventModifiers { None = 0, Shift = 1, Control = 2, Alt = 4, Command = 8 }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        A = 97, B = 98, C = 99, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public abstract class PropertyAttribute : Attribute { }

    public sealed class TooltipAttribute : PropertyAttribute
    {
        public readonly string tooltip;
        public TooltipAttribute(string tooltip) { this.tooltip = tooltip; }
    }

    public sealed class RangeAttribute : PropertyAttribute
    {
        public readonly float min, max;
        public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class SpaceAttribute : PropertyAttribute
    {
        public readonly float height;
        public SpaceAttribute() : this(8) { }
        public SpaceAttribute(float height) { this.height = height; }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : PropertyAttribute
    {
        public readonly string header;
        public HeaderAttribute(string header) { this.header = header; }
    }

    public sealed class MultilineAttribute : PropertyAttribute
    {
        public readonly int lines;
        public MultilineAttribute() : this(3) { }
        public MultilineAttribute(int lines) { this.lines = lines; }
    }

    public sealed class DelayedAttribute : PropertyAttribute { }
}

namespace UnityEngine.Events
{
    [Serializable]
    public abstract class UnityEventBase { }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        /// <summary>
        /// Holds only runtime listeners; Unity's UnityEvent also calls the persistent listeners set
        /// in the Inspector.
        /// </summary>
        private event Action m_Calls;
        public void AddListener(Action call) { m_Calls += call; }
        public void Invoke() { m_Calls?.Invoke(); }
    }
}
