/*
 * Base class for the xUnit editor tests that follow. The constructor subscribes to Unity's log and
 * runs one EditorHost frame. The helpers open an EditorWindow around an element, advance frames,
 * wait for a FilterWindow load, query descendants and send key presses. Dispose removes the log
 * subscription, leaves play mode, closes each open window and restores UnitOptions. The assembly
 * attribute turns off parallel runs, so tests that share windows, static caches and play mode run
 * one after another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Opsive.Shared.Editor.UIElements;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Opsive.Shared.Editor.Tests
{
    /// <summary>Shows elements in editor windows as the editor does, records logged errors and closes every window afterwards.</summary>
    public abstract class EditorTest : IDisposable
    {
        /// <summary>
        /// Collects the text of Error-type log messages only, so tests can assert on errors they
        /// expect.
        /// </summary>
        protected readonly List<string> Errors = new List<string>();

        protected EditorTest()
        {
            Application.logMessageReceived += OnLog;
            EditorHost.RunFrame();
        }

        private void OnLog(string condition, string stackTrace, LogType type)
        {
            if (type == LogType.Error) { Errors.Add(condition); }
        }

        protected static EditorWindow Show(VisualElement element, float width = 400, float height = 600)
        {
            var window = ScriptableObject.CreateInstance<EditorWindow>();
            window.position = new Rect(0, 0, width, height);
            window.rootVisualElement.Add(element);
            window.Show();
            EditorHost.RunFrame();
            return window;
        }

        protected static void Frames(int count = 1, float seconds = 0.02f) { EditorHost.RunFrames(count, seconds); }

        /// <summary>Runs frames until the filter window's background load has completed.</summary>
        protected static void WaitForLoad(FilterWindow window)
        {
            // The loop ends once the load completes, or at once if the window is null. Otherwise
            // it gives up after 500 tries of a 5 ms sleep plus one frame, and the test's own
            // asserts then decide.
            for (int i = 0; window != null && i < 500 && !window.LoadComplete; ++i) {
                System.Threading.Thread.Sleep(5);
                Frames();
            }
        }

        protected static List<T> All<T>(VisualElement root) where T : VisualElement { return root.Query<T>().ToList(); }

        protected static void Key(VisualElement element, KeyCode keyCode) { element.SendEvent(KeyDownEvent.GetPooled('\0', keyCode, EventModifiers.None)); }

        public virtual void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            if (Application.isPlaying) { EditorHost.ChangePlayMode(PlayModeStateChange.EnteredEditMode); }
            foreach (var window in EditorWindow.openWindows.ToArray()) { window.Close(); }
            UnitOptions.RestoreToDefaults();
        }
    }
}
