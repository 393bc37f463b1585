namespace Opsive.Shared.Editor.UIElements.Controls.Types
{
    using UnityEngine;
    using UnityEngine.UIElements;

    /// <summary>
    /// PropertyField control for Bounds.
    /// </summary>
    [ControlType(typeof(Bounds))]
    public class BoundsControl : TypeControlBase
    {
        // Display the label as a typical Inspector. Derived controls can change this to false to use the more compact element label.
        public override bool UseLabel => true;

        /// <summary>
        /// Returns the control used to display the bounds.
        /// </summary>
        /// <param name="input">The input used to display the control.</param>
        /// <returns>The control used to display the bounds.</returns>
        protected override VisualElement GetControl(TypeControlInput input)
        {
            // Bounds editor; input.Value must unbox to Bounds, otherwise the cast throws.
            var boundsField = new BoundsField();
            boundsField.value = (Bounds)input.Value;
            if (input.Field != null) {
                // Updates from the bound field set the value silently, so the owner is not called
                // again for data it already holds.
                System.Action<object> onBindingUpdateEvent = ((object newValue) => {
                    boundsField.SetValueWithoutNotify((Bounds)newValue);
                });
                // Register for transition changes (dragging and dropping, selecting element) in the Inspector.
                boundsField.RegisterCallback<AttachToPanelEvent>((evt) => {
                    BindingUpdater.AddBinding(input.Field, input.ArrayIndex, input.Target, onBindingUpdateEvent);
                });
                boundsField.RegisterCallback<DetachFromPanelEvent>((evt) => {
                    BindingUpdater.RemoveBinding(onBindingUpdateEvent);
                });
            }
            boundsField.RegisterValueChangedCallback((evt) => {
                // When the owner refuses the edit, the last accepted bounds are shown again;
                // propagation is stopped so enclosing controls do not see the change.
                if (!input.OnChangeEvent.Invoke(evt.newValue)) {
                    boundsField.SetValueWithoutNotify(evt.previousValue);
                }
                evt.StopPropagation();
            });
            return boundsField;
        }
    }
}
