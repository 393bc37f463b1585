namespace Opsive.Shared.Editor.UIElements.Controls.Types
{
    using System;
    using UnityEngine.UIElements;

    /// <summary>
    /// PropertyField control for floats.
    /// </summary>
    [ControlType(typeof(float))]
    [ControlType(typeof(double))]
    public class FloatControl : TypeControlBase
    {
        // Display the label as a typical Inspector. Derived controls can change this to false to use the more compact element label.
        public override bool UseLabel => true;

        /// <summary>
        /// Returns the control used to display the float.
        /// </summary>
        /// <param name="input">The input used to display the control.</param>
        /// <returns>The control used to display the float.</returns>
        protected override VisualElement GetControl(TypeControlInput input)
        {
            // One FloatField serves both float and double; a double is narrowed to float for
            // display, so precision beyond float is lost.
            var floatField = new FloatField();
            if (input.Field != null) {
                System.Action<object> onBindingUpdateEvent = ((object newValue) => {
                    // Convert.ToSingle accepts float or double, so one binding callback covers
                    // both types.
                    floatField.SetValueWithoutNotify(Convert.ToSingle(newValue));
                });
                // Register for transition changes (dragging and dropping, selecting element) in the Inspector.
                floatField.RegisterCallback<AttachToPanelEvent>((evt) => {
                    BindingUpdater.AddBinding(input.Field, input.ArrayIndex, input.Target, onBindingUpdateEvent);
                });
                floatField.RegisterCallback<DetachFromPanelEvent>((evt) => {
                    BindingUpdater.RemoveBinding(onBindingUpdateEvent);
                });
            }
            // The initial value and the change callback are set up after the binding, and they
            // differ by type so the owner receives the type it stores.
            if (input.Type == typeof(float)) {
                floatField.value = Convert.ToSingle(input.Value);
                floatField.RegisterValueChangedCallback((evt) => {
                    if (!input.OnChangeEvent.Invoke(evt.newValue)) {
                        floatField.SetValueWithoutNotify(evt.previousValue);
                    }
                    evt.StopPropagation();
                });
            } else {
                floatField.value = Convert.ToSingle((double)input.Value);
                floatField.RegisterValueChangedCallback((evt) => {
                    // Widened back to double before reaching the owner, so a double field is never
                    // handed a float.
                    if (!input.OnChangeEvent.Invoke(Convert.ToDouble(evt.newValue))) {
                        floatField.SetValueWithoutNotify(evt.previousValue);
                    }
                    evt.StopPropagation();
                });                
            } 
            return floatField;
        }
    }
}
