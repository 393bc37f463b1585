namespace Opsive.Shared.Editor.UIElements.Controls.Types
{
    using UnityEngine.UIElements;

    /// <summary>
    /// PropertyField control for Booleans.
    /// </summary>
    [ControlType(typeof(bool))]
    public class BoolControl : TypeControlBase
    {
        // Display the label as a typical Inspector. Derived controls can change this to false to use the more compact element label.
        public override bool UseLabel => true;

        /// <summary>
        /// Returns the control used to display the boolean.
        /// </summary>
        /// <param name="input">The input used to display the control.</param>
        /// <returns>The control used to display the boolean.</returns>
        protected override VisualElement GetControl(TypeControlInput input)
        {
            // Toggle for a bool value; it follows bound-field updates and reverts the edit when
            // the owner rejects it.
            var toggle = new Toggle();
            toggle.value = (bool)input.Value;
            if (input.Field != null) {
                // A silent set avoids raising a change event and calling OnChangeEvent again for a
                // value that came from the data.
                System.Action<object> onBindingUpdateEvent = ((object newValue) => {
                    toggle.SetValueWithoutNotify((bool)newValue);
                });
                // Register for transition changes (dragging and dropping, selecting element) in the Inspector.
                toggle.RegisterCallback<AttachToPanelEvent>((evt) => {
                    BindingUpdater.AddBinding(input.Field, input.ArrayIndex, input.Target, onBindingUpdateEvent);
                });
                toggle.RegisterCallback<DetachFromPanelEvent>((evt) => {
                    BindingUpdater.RemoveBinding(onBindingUpdateEvent);
                });
            }
            toggle.RegisterValueChangedCallback((evt) => {
                // Rejected toggles snap back to the previous state, and the event is stopped so no
                // enclosing field reacts to it.
                if (!input.OnChangeEvent.Invoke(evt.newValue)) {
                    toggle.SetValueWithoutNotify(evt.previousValue);
                }
                evt.StopPropagation();
            });
            return toggle;
        }
    }
}
