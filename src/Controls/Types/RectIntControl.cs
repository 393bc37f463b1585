using System;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;

namespace Opsive.Shared.Editor.UIElements.Controls.Types
{
    /// <summary>
    /// Draws the control corresponding to a RectInt.
    /// </summary>
    [ControlType(typeof(RectInt))]
    public class RectIntControl : TypeControlBase
    {
        /// <summary>
        /// The field is shown inside a LabelControl when a label is given.
        /// </summary>
        public override bool UseLabel { get { return true; } }

        /// <summary>
        /// Returns the control that represents the value.
        /// </summary>
        /// <param name="input">Contains information about the control.</param>
        /// <returns>Returns the control that represents the value.</returns>
        protected override VisualElement GetControl(TypeControlInput input)
        {
            var rectIntField = new RectIntField();
            rectIntField.value = (RectInt)input.Value;

            if (input.Field != null) {
                // Bound updates are pushed without notify so a refresh is not treated as a user
                // edit.
                System.Action<object> onBindingUpdateEvent = (newValue) => rectIntField.SetValueWithoutNotify((RectInt)newValue);
                rectIntField.RegisterCallback<AttachToPanelEvent>(c => {
                    BindingUpdater.AddBinding(input.Field, input.ArrayIndex, input.Target, onBindingUpdateEvent);
                });
                rectIntField.RegisterCallback<DetachFromPanelEvent>(c => {
                    BindingUpdater.RemoveBinding(onBindingUpdateEvent);
                });
            }

            // Update the value when the state changes.
            rectIntField.RegisterValueChangedCallback(c =>
            {
                // If the callback rejects the value, the previous RectInt is restored without
                // raising a new event.
                if (!input.OnChangeEvent(c.newValue)) {
                    rectIntField.SetValueWithoutNotify(c.previousValue);
                }
                // Stopping propagation keeps parent controls from handling this edit a second
                // time.
                c.StopPropagation();
            });

            return rectIntField;
        }
    }
}
