namespace Opsive.Shared.Editor.UIElements.Controls.Types
{
    using System;
    using UnityEngine.UIElements;

    /// <summary>
    /// PropertyField control for Guid.
    /// </summary>
    [ControlType(typeof(Guid))]
    public class GuidControl : TypeControlBase
    {
        // Display the label as a typical Inspector. Derived controls can change this to false to use the more compact element label.
        public override bool UseLabel => true;

        /// <summary>
        /// Returns the control used to display the Guid.
        /// </summary>
        /// <param name="input">The input used to display the control.</param>
        /// <returns>The control used to display the Guid.</returns>
        protected override VisualElement GetControl(TypeControlInput input)
        {
            // A Guid is shown as text, and the text is parsed before it is passed to OnChangeEvent.
            var textField = new TextField();
            textField.value = ((Guid)input.Value).ToString();
            if (input.Field != null) {
                System.Action<object> onBindingUpdateEvent = ((object newValue) => {
                    // A bound Guid is shown in its default hyphenated ToString format and set
                    // silently to avoid calling the owner.
                    textField.SetValueWithoutNotify(((Guid)newValue).ToString());
                });
                // Register for transition changes (dragging and dropping, selecting element) in the Inspector.
                textField.RegisterCallback<AttachToPanelEvent>((evt) => {
                    BindingUpdater.AddBinding(input.Field, input.ArrayIndex, input.Target, onBindingUpdateEvent);
                });
                textField.RegisterCallback<DetachFromPanelEvent>((evt) => {
                    BindingUpdater.RemoveBinding(onBindingUpdateEvent);
                });
            }
            textField.RegisterValueChangedCallback((evt) => {
                // If the text is not a valid Guid, or the owner rejects the Guid, the previous text
                // is restored.
                if (!Guid.TryParse(evt.newValue, out var guid) || !input.OnChangeEvent.Invoke(guid)) {
                    textField.SetValueWithoutNotify(evt.previousValue);
                }
                evt.StopPropagation();
            });
            return textField;
        }
    }
}
