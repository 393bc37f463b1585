namespace Opsive.Shared.Editor.UIElements.Controls.Types
{
    using UnityEditor.UIElements;
    using UnityEngine;
    using UnityEngine.UIElements;

    /// <summary>
    /// PropertyField control for AnimationCurves.
    /// </summary>
    [ControlType(typeof(AnimationCurve))]
    public class AnimationCurveControl : TypeControlBase
    {
        // Display the label as a typical Inspector. Derived controls can change this to false to use the more compact element label.
        public override bool UseLabel => true;

        /// <summary>
        /// Returns the control used to display the AnimationCurve.
        /// </summary>
        /// <param name="input">The input used to display the control.</param>
        /// <returns>The control used to display the AnimationCurve.</returns>
        protected override VisualElement GetControl(TypeControlInput input)
        {
            // Builds a curve field that follows the owner's curve and reverts any edit the owner
            // refuses.
            var curveField = new CurveField();
            curveField.value = (AnimationCurve)input.Value;
            if (input.Field != null) {
                // External changes to the bound field are applied without notify, so they do not
                // echo back through OnChangeEvent.
                System.Action<object> onBindingUpdateEvent = ((object newValue) => {
                    curveField.SetValueWithoutNotify((AnimationCurve)newValue);
                });
                // Register for transition changes (dragging and dropping, selecting element) in the Inspector.
                curveField.RegisterCallback<AttachToPanelEvent>((evt) => {
                    // Bindings exist only while attached, so a detached field receives no updates
                    // and leaves no callback behind.
                    BindingUpdater.AddBinding(input.Field, input.ArrayIndex, input.Target, onBindingUpdateEvent);
                });
                curveField.RegisterCallback<DetachFromPanelEvent>((evt) => {
                    BindingUpdater.RemoveBinding(onBindingUpdateEvent);
                });
            }
            curveField.RegisterValueChangedCallback((evt) => {
                // If the owner rejects the edit, the previous curve is shown again; the event is
                // stopped so parent fields do not also handle it.
                if (!input.OnChangeEvent.Invoke(evt.newValue)) {
                    curveField.SetValueWithoutNotify(evt.previousValue);
                }
                evt.StopPropagation();
            });
            return curveField;
        }
    }
}
