namespace Opsive.Shared.Editor.UIElements.Controls.Types
{
    using UnityEngine;
    using UnityEngine.UIElements;

    /// <summary>
    /// PropertyField control for BoundsInts.
    /// </summary>
    [ControlType(typeof(BoundsInt))]
    public class BoundsIntControl : TypeControlBase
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
            // Integer bounds editor; input.Value must unbox to BoundsInt, otherwise the cast
            // throws.
            var boundsIntField = new BoundsIntField();
            boundsIntField.value = (BoundsInt)input.Value;
            if (input.Field != null) {
                // A silent set keeps bound-field updates from calling OnChangeEvent again.
                System.Action<object> onBindingUpdateEvent = ((object newValue) => {
                    boundsIntField.SetValueWithoutNotify((BoundsInt)newValue);
                });
                // Register for transition changes (dragging and dropping, selecting element) in the Inspector.
                boundsIntField.RegisterCallback<AttachToPanelEvent>((evt) => {
                    BindingUpdater.AddBinding(input.Field, input.ArrayIndex, input.Target, onBindingUpdateEvent);
                });
                boundsIntField.RegisterCallback<DetachFromPanelEvent>((evt) => {
                    BindingUpdater.RemoveBinding(onBindingUpdateEvent);
                });
            }
            boundsIntField.RegisterValueChangedCallback((evt) => {
                // A refused edit restores the previous integer bounds. The event is stopped so any
                // parent value callback is not triggered.
                if (!input.OnChangeEvent.Invoke(evt.newValue)) {
                    boundsIntField.SetValueWithoutNotify(evt.previousValue);
                }
                evt.StopPropagation();
            });
            return boundsIntField;
        }
    }
}
