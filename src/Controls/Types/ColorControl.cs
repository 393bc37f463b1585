namespace Opsive.Shared.Editor.UIElements.Controls.Types
{
    using UnityEditor.UIElements;
    using UnityEngine;
    using UnityEngine.UIElements;

    /// <summary>
    /// PropertyField control for Colors.
    /// </summary>
    [ControlType(typeof(Color))]
    public class ColorControl : TypeControlBase
    {
        // Display the label as a typical Inspector. Derived controls can change this to false to use the more compact element label.
        public override bool UseLabel => true;

        /// <summary>
        /// Returns the control used to display the Color.
        /// </summary>
        /// <param name="input">The input used to display the control.</param>
        /// <returns>The control used to display the Color.</returns>
        protected override VisualElement GetControl(TypeControlInput input)
        {
            // Colour editor; it follows the bound field and reverts when the owner refuses the
            // edit.
            var colorField = new ColorField();
            colorField.value = (Color)input.Value;
            if (input.Field != null) {
                // Data-driven updates set the value silently, so they do not loop back through the
                // change callback.
                System.Action<object> onBindingUpdateEvent = ((object newValue) => {
                    colorField.SetValueWithoutNotify((Color)newValue);
                });
                // Register for transition changes (dragging and dropping, selecting element) in the Inspector.
                colorField.RegisterCallback<AttachToPanelEvent>((evt) => {
                    BindingUpdater.AddBinding(input.Field, input.ArrayIndex, input.Target, onBindingUpdateEvent);
                });
                colorField.RegisterCallback<DetachFromPanelEvent>((evt) => {
                    BindingUpdater.RemoveBinding(onBindingUpdateEvent);
                });
            }
            colorField.RegisterValueChangedCallback((evt) => {
                // A rejected colour returns to the previous value; the event is stopped so parent
                // fields ignore it.
                if (!input.OnChangeEvent.Invoke(evt.newValue)) {
                    colorField.SetValueWithoutNotify(evt.previousValue);
                }
                evt.StopPropagation();
            });
            return colorField;
        }
    }
}
