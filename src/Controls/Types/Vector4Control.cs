/*
 * Edits a Vector4 or Quaternion field through one Vector4Field, mapping a quaternion's x, y, z and
 * w straight onto the four components. While the field is attached to a panel, outside changes to
 * the bound field are pushed in without raising a change event. Edits made in the field are
 * converted back to the field's own type and passed to OnChangeEvent, and the field reverts to its
 * previous value when that call returns false.
 */
using System;
using Opsive.Shared.Editor.Controls.Attributes;
using UnityEngine;
using UnityEngine.UIElements;

namespace Opsive.Shared.Editor.UIElements.Controls.Types
{
    /// <summary>
    /// Shows Vector4 and Quaternion values.
    /// </summary>
    [ControlType(typeof(Vector4))]
    [ControlType(typeof(Quaternion))]
    public class Vector4Control : TypeControlBase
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
            var controlField = new Vector4Field();
            if (input.Field != null) {
                // The conversion is chosen on each update by input.Type, so a Quaternion value of
                // (0, 0, 0, 1) is shown as the Vector4 (0, 0, 0, 1).
                var updateBindingEvent = new System.Action<object>((object newValue) => {
                    if (input.Type == typeof(Vector4)) {
                        controlField.SetValueWithoutNotify((Vector4)newValue);
                    } else {
                        var v = (Quaternion)newValue;
                        controlField.SetValueWithoutNotify(new Vector4(v.x, v.y, v.z, v.w));
                    }
                });
                controlField.RegisterCallback<AttachToPanelEvent>(c => BindingUpdater.AddBinding(input.Field, input.ArrayIndex, input.Target, updateBindingEvent));
                controlField.RegisterCallback<DetachFromPanelEvent>(c => BindingUpdater.RemoveBinding(updateBindingEvent));
            }

            // Each branch sets the initial value before registering its ChangeEvent callback, so
            // that assignment never reaches OnChangeEvent.
            if (input.Type == typeof(Vector4)) {
                controlField.value = (Vector4)input.Value;
                controlField.RegisterCallback<ChangeEvent<Vector4>>(evt => {
                    if (!input.OnChangeEvent(evt.newValue)) {
                        controlField.SetValueWithoutNotify(evt.previousValue);
                    }
                    evt.StopPropagation();
                });
            } else {
                var q = (Quaternion)input.Value;
                controlField.value = new Vector4(q.x, q.y, q.z, q.w);
                controlField.RegisterCallback<ChangeEvent<Vector4>>(evt => {
                    // Any type other than Vector4 is treated as a Quaternion, and its components
                    // are rebuilt exactly as typed, without normalizing.
                    if (!input.OnChangeEvent(new Quaternion(evt.newValue.x, evt.newValue.y, evt.newValue.z, evt.newValue.w))) {
                        controlField.SetValueWithoutNotify(evt.previousValue);
                    }
                    evt.StopPropagation();
                });
            }

            return controlField;
        }
    }
}
