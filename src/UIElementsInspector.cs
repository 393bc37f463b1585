using System.Collections.Generic;
using Opsive.Shared.Editor.Utility;
using Opsive.Shared.Utility;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;

namespace Opsive.Shared.Editor.UIElements
{
    /// <summary>
    /// Custom inspector that UIElement based inspectors can override from.
    /// </summary>
    public abstract class UIElementsInspector : UnityEditor.Editor
    {
        private const string c_EditorPrefsFoldoutKey = "Opsive.Shared.Editor.Foldout.";

        private Dictionary<string, SerializedProperty> m_PropertyStringMap = new Dictionary<string, SerializedProperty>();
        private VisualElement m_Container;

        /// <summary>
        /// Draws the UIElement Inspector GUI.
        /// </summary>
        /// <returns>The root VisualElement.</returns>
        public override VisualElement CreateInspectorGUI()
        {
            // Paired with the removal in OnDestroy; a repeated call keeps a single handler.
            Undo.undoRedoPerformed -= OnUndoRedo;
            Undo.undoRedoPerformed += OnUndoRedo;

            m_Container = new VisualElement();
            AddStyleSheets(m_Container);

            if (DelayedDraw) {
                // Deferred drawing binds explicitly afterwards, since the elements do not exist
                // yet when the container is returned.
                EditorApplication.delayCall += () =>
                {
                    DrawElements(m_Container);
                    m_Container.Bind(serializedObject);
                };
            } else {
                DrawElements(m_Container);
            }
            // Runs before any delayed drawing, so the container's rect may still be empty here.
            Highlighter.HighlightIdentifier(m_Container.contentRect, "CustomIdentifier" + target.GetInstanceID().ToString());
            return m_Container;
        }

        /// <summary>
        /// Adds the style sheets to the root container.
        /// </summary>
        /// <param name="container">The root container.</param>
        protected virtual void AddStyleSheets(VisualElement container)
        {
            // Add the base style sheets.
            container.styleSheets.Add(Utility.EditorUtility.LoadAsset<StyleSheet>("e70f56fae2d84394b861a2013cb384d0"));
            // The custom sheets are added after the base ones so their rules take precedence.
            container.styleSheets.Add(Opsive.Shared.Editor.UIElements.InspectorStyles.StyleSheet);
                
            // More style sheets can be added below.
            var customStyleSheet = Utility.EditorUtility.LoadAsset<StyleSheet>("a243b2a2fb9cc0d45a2aac464a7a3ba3");
            // The custom style sheets are optional and skipped when the asset cannot be loaded.
            if (customStyleSheet != null) {
                container.styleSheets.Add(customStyleSheet);
            }

            var darkCustomStyleSheet = Utility.EditorUtility.LoadAsset<StyleSheet>("a46bc2a887de04846a522116cc71dd3b");
            if (darkCustomStyleSheet != null) {
                container.styleSheets.Add(darkCustomStyleSheet);
            }
        }

        /// <summary>
        /// Should the UI elements be drawn in a delayed call?
        /// </summary>
        protected virtual bool DelayedDraw => false;

        /// <summary>
        /// Any initialization code.
        /// </summary>
        protected virtual void InitializeInspector() { }

        /// <summary>
        /// All Inspector UI elements are drawn here.
        /// </summary>
        /// <param name="container">The root container.</param>
        /// <param name="nested">Is the Inspector nested within another?</param>
        public virtual void DrawElements(VisualElement container, bool nested = false)
        {
            if (target == null) {
                return;
            }

            InitializeInspector();

            // The script field renders at the top of the Inspector when the Inspector is not nested. The script field is not
            // rendered if the inspector is nested - the script property would be shown multiple times if ShowScriptField is
            // called for every nested inspector.
            if (!nested) {
                container.Add(new PropertyField(serializedObject.FindProperty("m_Script")));
            }

            ShowHeaderElements(container);
            if (!ExcludeAllFields) {
                container.Add(UIElementsUtility.CreateUIElementInspectorGUI(serializedObject, ExcludedFields));
            }

            ShowFooterElements(container);
            ShowElementsEnd(container);
        }

        /// <summary>
        /// Shows any elements before the fields are drawn.
        /// </summary>
        /// <param name="container">The root container.</param>
        protected virtual void ShowHeaderElements(VisualElement container) { }

        /// <summary>
        /// Shows any elements after the fields are drawn.
        /// </summary>
        /// <param name="container">The root container.</param>
        protected virtual void ShowFooterElements(VisualElement container) { }

        /// <summary>
        /// Shows any elements at the end of the Inspector. This element is drawn after ShowFoorterElements.
        /// </summary>
        /// <param name="container">The root container.</param>
        protected virtual void ShowElementsEnd(VisualElement container) { }

        /// <summary>
        /// Should all fields be excluded from rendering?
        /// </summary>
        protected virtual bool ExcludeAllFields { get { return false; } }

        /// <summary>
        /// Returns all of the fields that should be excluded.
        /// </summary>
        protected virtual List<string> ExcludedFields { get { return null; } }

        /// <summary>
        /// Returns the SerializedProperty based on the specified name.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        /// <returns>The SerializedProperty of the property with the specified name. Null will be returned if the property doesn't exist.</returns>
        public SerializedProperty PropertyFromName(string propertyName)
        {
            return PropertyFromName(serializedObject, propertyName);
        }

        /// <summary>
        /// Returns the SerializedProperty based on the specified name and SerializedObject.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        /// <returns>The SerializedProperty of the property with the specified name. Null will be returned if the property doesn't exist.</returns>
        public SerializedProperty PropertyFromName(SerializedObject propertySerializedObject, string propertyName)
        {
            SerializedProperty property;
            // Cached by name only, so a call with a different SerializedObject but the same name
            // gets the first property back.
            if (m_PropertyStringMap.TryGetValue(propertyName, out property)) {
                return property;
            }

            property = propertySerializedObject.FindProperty(propertyName);
            if (property == null) {
                // A missing property is not cached, so the lookup and the error repeat on every
                // call.
                Debug.LogError("Unable to find property " + propertyName + ".");
                return null;
            }

            m_PropertyStringMap.Add(propertyName, property);

            return property;
        }

        /// <summary>
        /// Returns the PropertyField which represents the serialized property.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        /// <returns>The PropertyField of the specified property name.</returns>
        public PropertyField GetPropertyField(string propertyName)
        {
            return UIElementsUtility.GetPropertyField(PropertyFromName(propertyName), null);
        }

        /// <summary>
        /// Draws a foldout containing the specified properties.
        /// </summary>
        /// <param name="container">The container that the foldout is added to.</param>
        /// <param name="title">The title of the foldout.</param>
        /// <param name="excludeFields">The fields to exclude from the nested inspector display.</param>
        /// <param name="propertyNames">The properties within the foldout.</param>
        /// <returns>The created foldout.</returns>
        public UnityEngine.UIElements.Foldout PropertiesFoldout(VisualElement container, string title, List<string> excludeFields, ListSlice<string> propertyNames)
        {
            if (excludeFields != null) {
                // The caller's exclusion list is changed in place, so these properties are kept
                // out of a generic field pass and are not drawn twice.
                excludeFields.AddRange(propertyNames);
            }

            var foldout = new UnityEngine.UIElements.Foldout();
            foldout.text = title;
            for (int i = 0; i < propertyNames.Count; ++i) {
                // A name without a property has its error logged and is left out.
                if (PropertyFromName(propertyNames[i]) != null) {
                    foldout.Add(GetPropertyField(propertyNames[i]));
                }
            }
            if (container != null) {
                container.Add(foldout);
            }

            return foldout;
        }

        /// <summary>
        /// On undo/redo, the UI elements must be recreated - otherwise the elements may be destroyed.
        /// </summary>
        private void OnUndoRedo()
        {
            // During play mode the existing elements are left as they are.
            if (Application.isPlaying) {
                return;
            }

            // Clearing before redrawing keeps a second copy of the elements from being appended.
            // The new elements are bound as the delayed draw binds them.
            m_Container.Clear();
            DrawElements(m_Container);
            m_Container.Bind(serializedObject);
        }

        /// <summary>
        /// Remove bindings and callbacks.
        /// </summary>
        protected virtual void OnDestroy()
        {
            Undo.undoRedoPerformed -= OnUndoRedo;
        }
    }
}
