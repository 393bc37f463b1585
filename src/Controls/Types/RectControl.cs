using System;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;

namespace Opsive.Shared.Editor.UIElements.Controls.Types
{
    /// <summary>
    /// Draws the control corresponding to a Rect.
    /// </summary>
    [ControlType(typeof(Rect))]
    public class RectControl : TypeControlBase
    {
        /// <summary>
        /// The rect field is shown inside a LabelControl when a label is given.
        /// </summary>
        public override bool UseLabel { get { return true; } }

        /// <summary>
        /// Returns the control that represents the value.
        /// </summary>
        /// <param name="input">Contains information about the control.</param>
        /// <returns>Returns the control that represents the value.</returns>
        protected override VisualElement GetControl(TypeControlInput input)
        {
            var rectField = new RectField();
            rectField.value = (Rect)input.Value;

            if (input.Field != null) {
                // Bound updates are pushed without notify so a refresh is not treated as a user
                // edit.
                System.Action<object> onBindingUpdateEvent = (newValue) => rectField.SetValueWithoutNotify((Rect)newValue);
                rectField.RegisterCallback<AttachToPanelEvent>(c => {
                    BindingUpdater.AddBinding(input.Field, input.ArrayIndex, input.Target, onBindingUpdateEvent);
                });
                rectField.RegisterCallback<DetachFromPanelEvent>(c => {
                    BindingUpdater.RemoveBinding(onBindingUpdateEvent);
                });
            }

            // Update the value when the state changes.
            rectField.RegisterValueChangedCallback(c =>
            {
                // If the callback rejects the rect, the previous value is restored without raising
                // a new event.
                if (!input.OnChangeEvent(c.newValue)) {
                    rectField.SetValueWithoutNotify(c.previousValue);
                }
                // Stopping propagation keeps parent controls from handling this edit a second
                // time.
                c.StopPropagation();
            });

            return rectField;
        }
    }
}
