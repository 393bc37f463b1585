using System;
using Opsive.Shared.Editor.Controls.Attributes;
using UnityEngine;
using UnityEngine.UIElements;

namespace Opsive.Shared.Editor.UIElements.Controls.Types
{
    /// <summary>
    /// Shows Vector2 values.
    /// </summary>
    [ControlType(typeof(Vector2))]
    public class Vector2Control : TypeControlBase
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
            var controlField = new Vector2Field();
            controlField.value = (Vector2)input.Value;
            // Only a known field can be bound for outside updates; the value is still editable
            // without one.
            if (input.Field != null) {
                var updateBindingEvent = new System.Action<object>((object newValue) => controlField.SetValueWithoutNotify((Vector2)newValue));
                // Added on attach and removed on detach so the updater holds the callback only
                // while the field is on screen.
                controlField.RegisterCallback<AttachToPanelEvent>(c => BindingUpdater.AddBinding(input.Field, input.ArrayIndex, input.Target, updateBindingEvent));
                controlField.RegisterCallback<DetachFromPanelEvent>(c => BindingUpdater.RemoveBinding(updateBindingEvent));
            }

            controlField.RegisterValueChangedCallback(c =>
            {
                // Don't change the value if the control wasn't successful.
                if (!input.OnChangeEvent(c.newValue)) {
                    // Restores the old value without notify when the handler refuses, avoiding a
                    // second call.
                    controlField.SetValueWithoutNotify(c.previousValue);
                }
                // Keeps parent containers from reacting to this field's change as well.
                c.StopPropagation();
            });

            return controlField;
        }
    }
}
