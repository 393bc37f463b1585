/*
 * Builds a GameSettings instance, shows it through GameSettingsInspector in an inspector window,
 * then opens the Unit Options window from its menu item, printing each window's element tree to
 * the console. Main runs the two parts in order, calling EditorHost.RunFrames(3) after each window
 * is shown and before its tree is printed.
 */
using System;
using System.Collections.Generic;
using Opsive.Shared.Editor.UIElements;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;

namespace Example
{
    public enum Difficulty { Easy, Normal, Hard }

    /// <summary>
    /// Serializable is needed for Unity to serialize Spawn's public fields as part of
    /// GameSettings.m_Spawn.
    /// </summary>
    [Serializable]
    public class Spawn
    {
        public string Tag = "Enemy";
        public int Count = 3;
    }

    /// <summary>A small settings object, as a user of the library would write it.</summary>
    public class GameSettings : ScriptableObject
    {
        [Header("General")]
        [Tooltip("The name of the level.")]
        [SerializeField] protected string m_LevelName = "Forest";
        [SerializeField] protected int m_Lives = 3;
        [SerializeField] protected Difficulty m_Difficulty = Difficulty.Normal;
        [Range(0, 1)]
        [SerializeField] protected float m_Volume = 0.5f;
        [SerializeField] protected List<float> m_Checkpoints = new List<float> { 10, 20 };
        [SerializeField] protected Spawn m_Spawn = new Spawn();
    }

    /// <summary>
    /// CustomEditor ties this empty UIElementsInspector subclass to GameSettings, so
    /// Editor.CreateEditor(settings) in Main returns an instance of it.
    /// </summary>
    [CustomEditor(typeof(GameSettings))]
    public class GameSettingsInspector : UIElementsInspector { }

    /// <summary>Does the editor's part: shows an inspector and the Unit Options window, and prints them.</summary>
    public static class Program
    {
        public static void Main()
        {
            var settings = ScriptableObject.CreateInstance<GameSettings>();
            settings.name = "Game Settings";
            var editor = UnityEditor.Editor.CreateEditor(settings);
            var inspectorWindow = ScriptableObject.CreateInstance<EditorWindow>();
            inspectorWindow.titleContent = new GUIContent("Inspector");
            inspectorWindow.position = new Rect(0, 0, 400, 600);
            inspectorWindow.rootVisualElement.Add(new InspectorElement(editor));
            inspectorWindow.Show();
            EditorHost.RunFrames(3);
            Console.WriteLine("== Inspector: " + settings.name + " ==");
            Console.Write(EditorHost.Print(inspectorWindow.rootVisualElement));

            EditorApplication.ExecuteMenuItem("Tools/Opsive/Unit Options");
            EditorHost.RunFrames(3);
            // The title and tree come from whichever window has focus after the menu item runs;
            // with no focused window this line throws.
            Console.WriteLine("== " + EditorWindow.focusedWindow.titleContent.text + " ==");
            Console.Write(EditorHost.Print(EditorWindow.focusedWindow.rootVisualElement));
        }
    }
}
