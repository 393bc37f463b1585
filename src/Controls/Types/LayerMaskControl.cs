using Opsive.Shared.Utility;
using System;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;

namespace Opsive.Shared.Editor.UIElements.Controls.Types
{
    /// <summary>
    /// Draws the control within the inspector corresponding to a LayerMask.
    /// </summary>
    [ControlType(typeof(LayerMask))]
    public class LayerMaskControl : TypeControlBase
    {
        /// <summary>
        /// The mask field is shown inside a LabelControl when a label is given.
        /// </summary>
        public override bool UseLabel { get { return true; } }

        /// <summary>
        /// Returns the control that represents the value.
        /// </summary>
        /// <param name="input">Contains information about the control.</param>
        /// <returns>Returns the control that represents the value.</returns>
        protected override VisualElement GetControl(TypeControlInput input)
        {
            var layerMaskField = new LayerMaskField();
            layerMaskField.value = (LayerMask)input.Value;

            if (input.Field != null) {
                // Bound updates are pushed without notify so a refresh is not treated as a user
                // edit.
                System.Action<object> onBindingUpdateEvent = (newValue) => layerMaskField.SetValueWithoutNotify((LayerMask)newValue);
                layerMaskField.RegisterCallback<AttachToPanelEvent>(c => {
                    BindingUpdater.AddBinding(input.Field, input.ArrayIndex, input.Target, onBindingUpdateEvent);
                });
                layerMaskField.RegisterCallback<DetachFromPanelEvent>(c => {
                    BindingUpdater.RemoveBinding(onBindingUpdateEvent);
                });
            }

            // Update the value when the state changes.
            layerMaskField.RegisterValueChangedCallback(evt =>
            {
                // The new value is passed as a LayerMask rather than a raw int so the callback
                // receives the field's declared type.
                if (!input.OnChangeEvent((LayerMask)evt.newValue)) {
                    // A rejected mask is reverted silently so the change callback is not called
                    // again.
                    layerMaskField.SetValueWithoutNotify(evt.previousValue);
                }
                evt.StopPropagation();
            });

            return layerMaskField;
        }
    }
}
