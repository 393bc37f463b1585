using System;
using System.Collections.Generic;
using System.Linq;
using Opsive.Shared.Editor.UIElements;
using Opsive.Shared.Editor.UIElements.Controls;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

namespace Opsive.Shared.Editor.Tests
{
    public class Settings : ScriptableObject
    {
        [Tooltip("How fast.")]
        [SerializeField] protected float m_Speed = 2;
        [SerializeField] protected string m_Title = "Hero";
        public int Lives = 3;
        [HideInInspector] public int Hidden;
        private int m_Private = 0;

        public float Speed { get => m_Speed; set => m_Speed = value; }
        public string Title { get => m_Title; set => m_Title = value; }
    }

    [CustomEditor(typeof(Settings))]
    public class SettingsInspector : UIElementsInspector { }

    public class InspectorTests : EditorTest
    {
        [Fact]
        public void InspectorShowsScriptFieldAndAControlPerSerializedField()
        {
            var settings = ScriptableObject.CreateInstance<Settings>();
            var window = Show(new InspectorElement(UnityEditor.Editor.CreateEditor(settings)));

            var labels = All<LabelControl>(window.rootVisualElement).Select(c => c.Label.text).ToArray();
            Assert.Equal(new[] { "Speed", "Title", "Lives" }, labels);
            Assert.Equal("Script", window.rootVisualElement.Q<PropertyField>().Q<Label>().text);
            Assert.Equal(2f, window.rootVisualElement.Q<FloatField>().value);
        }
    }
}
