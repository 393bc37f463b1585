using System;
using Opsive.Shared.Editor.Controls.Attributes;
using UnityEngine;
using UnityEngine.UIElements;

namespace Opsive.Shared.Editor.UIElements.Controls.Types
{
    /// <summary>
    /// Shows Vector3 values.
    /// </summary>
    [ControlType(typeof(Vector3))]
    public class Vector3Control : TypeControlBase
    {
        /// <summary>
        /// Should the control display the label of the variable?
        /// </summary>
        public override bool UseLabel => true;

        /// <summary>
        /// Returns the control that will be displayed.
        /// </summary>
        /// <returns>The control that will be displayed for the object.</returns>
        protected override VisualElement GetControl(TypeControlBase.TypeControlInput input)
        {
            var controlField = new Vector3Field();
            controlField.value = (Vector3)input.Value;
            // Binding needs a field; with none the control only shows the initial value.
            if (input.Field != null) {
                var updateBindingEvent = new System.Action<object>((object newValue) => controlField.SetValueWithoutNotify((Vector3)newValue));
                // The updater holds the callback only between attach and detach.
                controlField.RegisterCallback<AttachToPanelEvent>(c => BindingUpdater.AddBinding(input.Field, input.ArrayIndex, input.Target, updateBindingEvent));
                controlField.RegisterCallback<DetachFromPanelEvent>(c => BindingUpdater.RemoveBinding(updateBindingEvent));
            }

            controlField.RegisterValueChangedCallback(c =>
            {
                // Don't change the value if the control wasn't successful.
                if (!input.OnChangeEvent(c.newValue)) {
                    // Reverts a refused edit quietly so it does not re-enter this callback.
                    controlField.SetValueWithoutNotify(c.previousValue);
                }
                // Stops the event so ancestors do not process the same change.
                c.StopPropagation();
            });

            return controlField;
        }
    }
}
