/*
 * Edits int, uint, byte, short and ushort values through a single IntegerField. When input.Field
 * is set, the field subscribes to BindingUpdater while it is attached to a panel, so outside
 * changes redraw it without raising a change event. Each user edit is passed to
 * input.OnChangeEvent, and a false return puts the previous number back. For every type except
 * int, the entry is first clamped into the target type's range, and that clamped value is both
 * reported and written back into the field.
 */
using System;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;

namespace Opsive.Shared.Editor.UIElements.Controls.Types
{
    /// <summary>
    /// Draws the control corresponding to an int.
    /// </summary>
    [ControlType(typeof(int))]
    [ControlType(typeof(uint))]
    [ControlType(typeof(byte))]
    [ControlType(typeof(short))]
    [ControlType(typeof(ushort))]
    public class IntControl : TypeControlBase
    {
        /// <summary>
        /// Returning true makes GetTypeControl wrap this field in a LabelControl whenever
        /// input.Label is non-empty.
        /// </summary>
        public override bool UseLabel { get { return true; } }

        protected override VisualElement GetControl(TypeControlInput input)
        {
            var intField = new IntegerField();

            if (input.Field != null) {
                // Convert.ToInt64 accepts every mapped integer type, and a uint above int.MaxValue
                // is clamped as on the initial draw.
                Action<object> onBindingUpdateEvent = (newValue) => intField.SetValueWithoutNotify((int)Math.Min(Convert.ToInt64(newValue), int.MaxValue));
                // The same delegate instance is added on attach and removed on detach, which lets
                // RemoveBinding find it; a field that is detached stops receiving updates.
                intField.RegisterCallback<AttachToPanelEvent>(c => {
                    BindingUpdater.AddBinding(input.Field, input.ArrayIndex, input.Target, onBindingUpdateEvent);
                });
                intField.RegisterCallback<DetachFromPanelEvent>(c => {
                    BindingUpdater.RemoveBinding(onBindingUpdateEvent);
                });
            }

            // For int, the boxed value can be unboxed directly, and edits are reported without any
            // clamping.
            if (input.Type == typeof(int)) {
                intField.value = (int)input.Value;
                intField.RegisterValueChangedCallback(c =>
                {
                    if (!input.OnChangeEvent(c.newValue)) {
                        intField.SetValueWithoutNotify(c.previousValue);
                    }
                    c.StopPropagation();
                });
            } else {
                // Exceeding the limits should clamp.
                if (input.Type == typeof(uint)) {
                    // IntegerField cannot show a uint above int.MaxValue, so for example
                    // 3000000000 is shown as 2147483647. This changes only this method's copy of
                    // the input, not the target value.
                    if ((uint)input.Value > int.MaxValue) {
                        input.Value = int.MaxValue;
                    }
                }

                // Convert.ToInt32 accepts a boxed byte, short, ushort or uint, where a direct
                // (int) unbox of those would throw InvalidCastException.
                intField.value = Convert.ToInt32(input.Value);
                intField.RegisterValueChangedCallback(c =>
                {
                    if (input.Type == typeof(uint)) {
                        // A negative entry becomes 0 for uint, so typing -5 reports 0 and the
                        // field is redrawn as 0.
                        var newValue = Convert.ToUInt32(Math.Max(c.newValue, 0));
                        if (!input.OnChangeEvent(newValue)) {
                            intField.SetValueWithoutNotify(c.previousValue);
                        } else {
                            intField.SetValueWithoutNotify((int)newValue);
                        }
                    } else if (input.Type == typeof(byte)) {
                        // For example, 300 is clamped to 255 and -4 to 0. On success the field is
                        // rewritten to the clamped number without raising a second change event.
                        var newValue = Convert.ToByte(Mathf.Clamp(c.newValue, byte.MinValue, byte.MaxValue));
                        if (!input.OnChangeEvent(newValue)) {
                            intField.SetValueWithoutNotify(c.previousValue);
                        } else {
                            intField.SetValueWithoutNotify(newValue);
                        }
                    } else if (input.Type == typeof(short)) {
                        var newValue = Convert.ToInt16(Mathf.Clamp(c.newValue, short.MinValue, short.MaxValue));
                        if (!input.OnChangeEvent(newValue)) {
                            intField.SetValueWithoutNotify(c.previousValue);
                        } else {
                            intField.SetValueWithoutNotify(newValue);
                        }
                    } else {
                        // This is the remaining mapped type, ushort, clamped to the range 0 to
                        // 65535.
                        var newValue = Convert.ToUInt16(Mathf.Clamp(c.newValue, ushort.MinValue, ushort.MaxValue));
                        if (!input.OnChangeEvent(newValue)) {
                            intField.SetValueWithoutNotify(c.previousValue);
                        } else {
                            intField.SetValueWithoutNotify(newValue);
                        }
                    }
                    // Stopping propagation keeps this change event from reaching value-changed
                    // handlers on parent elements.
                    c.StopPropagation();
                });
            }

            return intField;
        }
    }
}
