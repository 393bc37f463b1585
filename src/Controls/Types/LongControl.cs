/*
 * Shows a long in a LongField and reports each edit through input.OnChangeEvent, restoring the
 * previous value when that call returns false. When input.Field is set, the field also follows
 * BindingUpdater while it is attached to a panel.
 */
using System;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;

namespace Opsive.Shared.Editor.UIElements.Controls.Types
{
    /// <summary>
    /// Draws the control corresponding to a long.
    /// </summary>
    [ControlType(typeof(long))]
    public class LongControl : TypeControlBase
    {
        public override bool UseLabel { get { return true; } }

        protected override VisualElement GetControl(TypeControlInput input)
        {
            var longField = new LongField();
            // The unboxing cast needs input.Value to be a boxed long; any other boxed integer type
            // throws InvalidCastException here.
            longField.value = (long)input.Value;

            if (input.Field != null) {
                // Binding updates use SetValueWithoutNotify, so a value pushed from outside is not
                // reported back through OnChangeEvent.
                System.Action<object> onBindingUpdateEvent = (newValue) => longField.SetValueWithoutNotify((long)newValue);
                longField.RegisterCallback<AttachToPanelEvent>(c => {
                    BindingUpdater.AddBinding(input.Field, input.ArrayIndex, input.Target, onBindingUpdateEvent);
                });
                longField.RegisterCallback<DetachFromPanelEvent>(c => {
                    BindingUpdater.RemoveBinding(onBindingUpdateEvent);
                });
            }

            // Update the value when the state changes.
            longField.RegisterValueChangedCallback(c =>
            {
                if (!input.OnChangeEvent(c.newValue)) {
                    longField.SetValueWithoutNotify(c.previousValue);
                }
                c.StopPropagation();
            });

            return longField;
        }
    }
}
