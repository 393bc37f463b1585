using System;
using System.Collections.Generic;
using Opsive.Shared.Editor.Controls.Attributes;
using UnityEditor.UIElements;
using UnityEngine.UIElements;

namespace Opsive.Shared.Editor.UIElements.Controls.Attributes
{
    /// <summary>
    /// Shows a multiselect mask.
    /// </summary>
    [ControlType(typeof(FlagsAttribute))]
    public class FlagsAttributeControl : AttributeControlBase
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
            // Only enum fields can be shown as a mask; returning null leaves no control.
            if (!input.Field.FieldType.IsEnum) {
                return null;
            }

            // An enum with no members yields no control.
            var values = Enum.GetValues(input.Field.FieldType);
            if (values == null || values.Length == 0) {
                return null;
            }

            var names = new List<string>();
            for (int i = 0; i < values.Length; ++i) {
                var value = values.GetValue(i);
                // Zero members are skipped because an empty mask already means none; the cast to
                // int assumes an int-backed enum.
                if ((int)value == 0) {
                    continue;
                }

                // Add the name to the field.
                names.Add(Enum.GetName(input.Field.FieldType, value));
            }

            // Names are listed in enum order with zero skipped; the mask bits are taken from the
            // field's int value.
            var maskField = new MaskField(names, (int)input.Value, null, null);
            // Convert is used so any boxed integral value from the updater is accepted.
            var updateBindingEvent = new System.Action<object>((object newValue) => maskField.SetValueWithoutNotify(Convert.ToInt32(newValue)));
            maskField.RegisterCallback<AttachToPanelEvent>(c => BindingUpdater.AddBinding(input.Field, input.ArrayIndex, input.Target, updateBindingEvent));
            maskField.RegisterCallback<DetachFromPanelEvent>(c => BindingUpdater.RemoveBinding(updateBindingEvent));
            maskField.RegisterValueChangedCallback(c => {
                // A refused mask is put back without notify, so the handler is not called again.
                if (!input.OnChangeEvent(c.newValue)) {
                    maskField.SetValueWithoutNotify(c.previousValue);
                }
                c.StopPropagation();
            });

            return maskField;
        }
    }
}
