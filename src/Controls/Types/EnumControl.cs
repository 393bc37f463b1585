namespace Opsive.Shared.Editor.UIElements.Controls.Types
{
    using System;
    using UnityEngine.UIElements;

    /// <summary>
    /// PropertyField control for enums.
    /// </summary>
    [ControlType(typeof(Enum))]
    public class EnumControl : TypeControlBase
    {
        // Display the label as a typical Inspector. Derived controls can change this to false to use the more compact element label.
        public override bool UseLabel => true;

        /// <summary>
        /// Returns the control used to display the enum.
        /// </summary>
        /// <param name="input">The input used to display the control.</param>
        /// <returns>The control used to display the enum.</returns>
        protected override VisualElement GetControl(TypeControlInput input)
        {
            var enumField = new EnumField();
            // Init fixes the field's enum type from the current value, so the value must be a
            // non-null Enum, or the field has no choices to offer.
            enumField.Init((Enum)input.Value);
            enumField.SetValueWithoutNotify((Enum)input.Value);
            if (input.Field != null) {
                Action<object> onBindingUpdateEvent = ((object newValue) => {
                    // A value that is not an Enum becomes null through the "as" cast instead of
                    // throwing.
                    enumField.SetValueWithoutNotify(newValue as Enum);
                });
                // Register for transition changes (dragging and dropping, selecting element) in the Inspector.
                enumField.RegisterCallback<AttachToPanelEvent>((evt) => {
                    BindingUpdater.AddBinding(input.Field, input.ArrayIndex, input.Target, onBindingUpdateEvent);
                });
                enumField.RegisterCallback<DetachFromPanelEvent>((evt) => {
                    BindingUpdater.RemoveBinding(onBindingUpdateEvent);
                });
            }
            enumField.RegisterValueChangedCallback((evt) => {
                // A refused choice restores the previous enum value, and the event is stopped from
                // reaching parent fields.
                if (!input.OnChangeEvent.Invoke(evt.newValue)) {
                    enumField.SetValueWithoutNotify(evt.previousValue);
                }
                evt.StopPropagation();
            });
            return enumField;
        }
    }
}
