using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;

namespace Opsive.Shared.Editor.UIElements
{
    /// <summary>
    /// Builds a <see cref="VisualElement"/> which contains an <see cref="ObjectField"/> that will contain <see cref="NestedScriptableObjectInspector{To,Ti}"/>s.
    /// </summary>
    public class NestedInspectedObjectField<To, Ti> : VisualElement where To : ScriptableObject where Ti : UIElementsInspector
    {
        private ObjectField m_ObjectField;
        private NestedScriptableObjectInspector<To, Ti> m_NestedInspector;
        private System.Action<To> m_OnValueChanged;

        /// <summary>
        /// Expose the underlying <see cref="ObjectField"/>. 
        /// </summary>
        public ObjectField ObjectField => m_ObjectField;

        /// <summary>
        /// The selected and nested inspected value. 
        /// </summary>
        public To value
        {
            // Returns null when the field holds an object that is not a To.
            get => m_ObjectField.value as To;
            set
            {
                // Reference comparison; assigning the current object again raises no callback and
                // no refresh.
                if (value == m_ObjectField.value)
                {
                    return;
                }

                // Set without notify so the registered callback does not fire; the callback and
                // refresh are then run once, directly below.
                m_ObjectField.SetValueWithoutNotify(value);
                m_OnValueChanged?.Invoke(value);
                m_NestedInspector?.Refresh(value);
            }
        }

        /// <summary>
        /// <see cref="ObjectField"/> with nested <see cref="NestedInspectedObjectField{To,Ti}"/>s constructor.
        /// </summary>
        /// <param name="fieldLabel">The label for the <see cref="ObjectField"/>.</param>
        /// <param name="defaultValue">The default value if set.</param>
        /// <param name="onValueChanged">An optional callback when that <see cref="ObjectField"/> value change.</param>
        /// <param name="addCreateButton">Should a create button be added to the nested <see cref="UIElementsInspector"/> element</param>
        public NestedInspectedObjectField(string fieldLabel, To defaultValue, string tooltip, System.Action<To> onValueChanged, bool addCreateButton = true)
        {
            m_OnValueChanged = onValueChanged;

            m_ObjectField = new ObjectField(fieldLabel);
            m_ObjectField.tooltip = tooltip;
            m_ObjectField.objectType = typeof(To);
            // Fires only on changes that notify, such as a user pick or the assignment below;
            // SetValueWithoutNotify bypasses it.
            m_ObjectField.RegisterValueChangedCallback(evt =>
            {
                m_OnValueChanged?.Invoke(evt.newValue as To);
                m_NestedInspector.Refresh(evt.newValue as To);
            });
            // Runs before the nested inspector is created. If this raises the callback,
            // m_NestedInspector is still null at that point, so the refresh inside it is reached
            // before the inspector exists.
            m_ObjectField.value = defaultValue;
            Add(m_ObjectField);

            if (addCreateButton)
            {
                // The delegate gets the newly created object and mirrors the value setter: field
                // updated silently, then callback, then refresh.
                m_NestedInspector = new NestedScriptableObjectInspector<To, Ti>(obj =>
                {
                    m_ObjectField.SetValueWithoutNotify(obj);
                    m_OnValueChanged?.Invoke(obj);
                    m_NestedInspector?.Refresh(obj);
                });
            }
            else
            {
                m_NestedInspector = new NestedScriptableObjectInspector<To, Ti>(null);
            }

            // Explicit refresh so the nested inspector shows defaultValue whether or not the
            // assignment above notified.
            m_NestedInspector.Refresh(defaultValue);
            Add(m_NestedInspector);
        }
    }
}
