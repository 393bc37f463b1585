using System;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;

namespace Opsive.Shared.Editor.UIElements
{
    /// <summary>
    /// Shows the inspector of a ScriptableObject nested within another inspector, or a Create button when there is no object.
    /// </summary>
    public class NestedScriptableObjectInspector<To, Ti> : VisualElement where To : ScriptableObject where Ti : UIElementsInspector
    {
        private Action<To> m_OnCreate;
        private Ti m_Editor;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="onCreate">Called with the new object when the Create button is pressed. No button is shown if null.</param>
        public NestedScriptableObjectInspector(Action<To> onCreate)
        {
            m_OnCreate = onCreate;
        }

        /// <summary>
        /// Redraws the inspector for the value.
        /// </summary>
        /// <param name="value">The object that should be inspected. Can be null.</param>
        public void Refresh(To value)
        {
            Clear();
            if (m_Editor != null) {
                UnityEngine.Object.DestroyImmediate(m_Editor);
                m_Editor = null;
            }

            if (value != null) {
                m_Editor = UnityEditor.Editor.CreateEditor(value, typeof(Ti)) as Ti;
                m_Editor.DrawElements(this, true);
            } else if (m_OnCreate != null) {
                var createButton = new Button(() =>
                {
                    var obj = ScriptableObject.CreateInstance<To>();
                    AssetDatabase.CreateAsset(obj, AssetDatabase.GenerateUniqueAssetPath("Assets/" + typeof(To).Name + ".asset"));
                    m_OnCreate(obj);
                });
                createButton.text = "Create";
                Add(createButton);
            }
        }
    }
}
