/*
 * Edits a string, or a single char, through a TextField. Multiline mode is turned on when the
 * field carries MultilineAttribute, or when UserData is one or is an array containing one. While
 * the TextField is attached, it follows BindingUpdater if input.Field is set, turns IME
 * composition on while focused, and switches it back to Auto on focus out. A char value is limited
 * to one character, and clearing the text reports '\0'.
 */
using Opsive.Shared.Utility;
using System.Reflection;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;

namespace Opsive.Shared.Editor.UIElements.Controls.Types
{
    /// <summary>
    /// Draws the control within the inspector corresponding to a string or char.
    /// </summary>
    [ControlType(typeof(string))]
    [ControlType(typeof(char))]
    public class StringControl : TypeControlBase
    {
        public override bool UseLabel { get { return true; } }

        /// <summary>
        /// Returns the control that represents the value.
        /// </summary>
        /// <param name="input">Contains information about the control.</param>
        /// <returns>Returns the control that represents the value.</returns>
        protected override VisualElement GetControl(TypeControlInput input)
        {
            var textField = new TextField();
            // UserData is checked only when the field has no MultilineAttribute of its own,
            // including when there is no field at all.
            if (input.Field != null && input.Field.GetCustomAttribute<MultilineAttribute>() != null) {
                textField.multiline = true;
            } else if (input.UserData != null) {
                if (input.UserData is MultilineAttribute) {
                    textField.multiline = true;
                } else if (input.UserData is object[] attributes) {
                    for (int i = 0; i < attributes.Length; ++i) {
                        if (!(attributes[i] is MultilineAttribute)) {
                            continue;
                        }
                        textField.multiline = true;
                        break;
                    }
                }
            }

            // Any changes while the value is being displayed should be updated.
            System.Action<object> onBindingUpdateEvent = (newValue) => textField.SetValueWithoutNotify(System.Convert.ToString(newValue));
            // Binding updates go through Convert.ToString, so a bound char is shown as a
            // one-character string. The focus handlers added here are paired with the
            // unregistration on detach.
            textField.RegisterCallback<AttachToPanelEvent>(c => {
                if (input.Field != null) {
                    BindingUpdater.AddBinding(input.Field, input.ArrayIndex, input.Target, onBindingUpdateEvent);
                }
                // Input.imeCompositionMode is a global setting, so it is turned on only while this
                // field has focus and is reset to Auto when focus leaves.
                textField.RegisterCallback<FocusInEvent>(EnableInputComposition);
                textField.RegisterCallback<FocusOutEvent>(AutoInputComposition);
            });
            textField.RegisterCallback<DetachFromPanelEvent>(c => {
                if (input.Field != null) {
                    BindingUpdater.RemoveBinding(onBindingUpdateEvent);
                }
                textField.UnregisterCallback<FocusInEvent>(EnableInputComposition);
                textField.UnregisterCallback<FocusOutEvent>(AutoInputComposition);
            });

            if (input.Type == typeof(string)) {
                // The as cast yields null when the value is not a string, and the field is then
                // shown empty.
                textField.value = input.Value as string;
                textField.RegisterValueChangedCallback(c =>
                {
                    if (!input.OnChangeEvent(c.newValue)) {
                        textField.SetValueWithoutNotify(c.previousValue);
                    }
                    c.StopPropagation();
                });
            } else {
                // Setting maxLength to 1 keeps char entry to a single character.
                textField.maxLength = 1;
                // A null value is shown as empty text; otherwise the value is unboxed as a char,
                // which requires it to be a boxed char.
                textField.value = (input.Value != null) ? char.ToString((char)input.Value) : string.Empty;
                textField.RegisterValueChangedCallback(c =>
                {
                    // Typing "a" reports 'a', while clearing the field reports '\0' instead of
                    // failing on an index into an empty string.
                    if (!input.OnChangeEvent(string.IsNullOrEmpty(c.newValue) ? '\0' : c.newValue[0])) {
                        textField.SetValueWithoutNotify(c.previousValue);
                    }
                    c.StopPropagation();
                });
            }

            return textField;
        }

        /// <summary>
        /// Enables the character input composition.
        /// </summary>
        /// <param name="evt">The input event.</param>
        private void EnableInputComposition(FocusInEvent evt) { Input.imeCompositionMode = IMECompositionMode.On; }

        /// <summary>
        /// Switches the input composition to use the system default value.
        /// </summary>
        /// <param name="evt">The input event.</param>
        private void AutoInputComposition(FocusOutEvent evt) { Input.imeCompositionMode = IMECompositionMode.Auto; }
    }
}
