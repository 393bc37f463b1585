using System;
using System.Collections.Generic;
using Opsive.Shared.Editor.Controls.Attributes;
using Opsive.Shared.Utility;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;

namespace Opsive.Shared.Editor.UIElements.Controls.Attributes
{
    /// <summary>
    /// Shows a dropdown of all of the layers.
    /// </summary>
    [ControlType(typeof(LayerAttribute))]
    public class LayerAttributeControl : AttributeControlBase
    {
        /// <summary>
        /// Should the attribute override the type control?
        /// For example, the Flags attribute should override the TypeControl with the Flags attribute so it displays a multiselect mask.
        /// </summary>
        public override bool OverrideTypeControl => true;

        /// <summary>
        /// Should the control display the label of the variable?
        /// </summary>
        public override bool UseLabel => true;

        /// <summary>
        /// Returns the control that will be displayed.
        /// </summary>
        /// <returns>The control that will be displayed for the object.</returns>
        protected override VisualElement GetControl(AttributeControlInput input)
        {
            // Layers are stored as ints, so any other field type gets an error message instead.
            if (input.Field.FieldType != typeof(int)) {
                return new Label($"The field {input.Field.Name} must be of type int.");
            }

            var options = new List<string>();
            // Unity has 32 layers; unnamed ones are left out of the list.
            for (int i = 0; i < 32; ++i) {
                var layerName = LayerMask.LayerToName(i);
                if (string.IsNullOrEmpty(layerName)) {
                    continue;
                }

                options.Add(layerName);
            }
            // The popup is keyed by layer name, which is converted back to an index on change.
            var popupField = new PopupField<string>(options, LayerMask.LayerToName((int)input.Value), null, null);
            var updateBindingEvent = new System.Action<object>((object newValue) => popupField.SetValueWithoutNotify(LayerMask.LayerToName((int)newValue)));
            popupField.RegisterCallback<AttachToPanelEvent>(c => BindingUpdater.AddBinding(input.Field, input.ArrayIndex, input.Target, updateBindingEvent));
            popupField.RegisterCallback<DetachFromPanelEvent>(c => BindingUpdater.RemoveBinding(updateBindingEvent));
            popupField.RegisterValueChangedCallback(c => {
                // NameToLayer maps the chosen name back to its index before the handler sees it; a
                // refusal restores the previous name.
                if (!input.OnChangeEvent(LayerMask.NameToLayer(c.newValue))) {
                    popupField.SetValueWithoutNotify(c.previousValue);
                }
                c.StopPropagation();
            });

            return popupField;
        }
    }
}
