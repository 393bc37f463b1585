/*
 * Builds an inspector row for a field marked with RangeAttribute: a slider bounded by the
 * attribute's min and max, next to a numeric entry field. Int fields get a SliderInt and an
 * IntegerField, and every other field type gets a Slider and a FloatField. Both controls send
 * edits through input.OnChangeEvent. An accepted value is copied into the partner control without
 * notification, and a rejected one puts the edited control back to its previous value. While the
 * slider is attached to a panel, a binding keeps both controls in step with external changes to
 * the field.
 */
using System.Reflection;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;

namespace Opsive.Shared.Editor.UIElements.Controls.Attributes
{
    [ControlType(typeof(RangeAttribute))]
    public class RangeAttributeControl : AttributeControlBase
    {
        public override bool OverrideTypeControl => true;
        public override bool UseLabel => true;

        /// <summary>
        /// Returns the control associated with the attribute.
        /// </summary>
        /// <param name="input">The input of the control.</param>
        /// <returns>The control.</returns>
        protected override VisualElement GetControl(AttributeControlInput input)
        {
            var rangeAttribute = input.Field.GetCustomAttribute<RangeAttribute>();
            if (rangeAttribute == null) {
                return null;
            }

            var rangeLayout = new VisualElement();
            rangeLayout.AddToClassList("horizontal-layout");
            if (input.Field.FieldType == typeof(int)) {
                // The attribute's float bounds are cast to int, which truncates toward zero, so
                // Range(0.5f, 10.9f) on an int field gives a slider from 0 to 10.
                var intValueSlider = new SliderInt((int)rangeAttribute.min, (int)rangeAttribute.max) { value = (int)input.Value };
                var intValueField = new IntegerField() { value = (int)input.Value };

                // SetValueWithoutNotify on the partner prevents a loop in which each control's
                // change would fire the other's callback. StopPropagation keeps the event from
                // reaching parent elements.
                intValueSlider.RegisterValueChangedCallback(c => {
                    if (input.OnChangeEvent(c.newValue)) {
                        intValueField.SetValueWithoutNotify(c.newValue);
                    } else {
                        intValueSlider.SetValueWithoutNotify(c.previousValue);
                    }
                    c.StopPropagation();
                });
                intValueSlider.style.flexGrow = 1;
                rangeLayout.Add(intValueSlider);
                intValueField.RegisterValueChangedCallback(c => {
                    if (input.OnChangeEvent(c.newValue)) {
                        intValueSlider.SetValueWithoutNotify(c.newValue);
                    } else {
                        intValueField.SetValueWithoutNotify(c.previousValue);
                    }
                    c.StopPropagation();
                });
                intValueField.style.width = 50;
                intValueField.style.marginRight = 0;
                rangeLayout.Add(intValueField);

                // The binding is added on AttachToPanelEvent and removed on DetachFromPanelEvent
                // with the same delegate, so it lives only while the slider is displayed.
                if (input.Field != null) {
                    System.Action<object> onBindingUpdateEvent = (newValue) => {
                        // Updates arrive as object and are unboxed to int for both controls, and
                        // neither control's change callback fires.
                        intValueSlider.SetValueWithoutNotify((int)newValue);
                        intValueField.SetValueWithoutNotify((int)newValue);
                    };
                    intValueSlider.RegisterCallback<AttachToPanelEvent>(c => BindingUpdater.AddBinding(input.Field, input.ArrayIndex, input.Target, onBindingUpdateEvent));
                    intValueSlider.RegisterCallback<DetachFromPanelEvent>(c => BindingUpdater.RemoveBinding(onBindingUpdateEvent));
                }
            } else {
                // In this branch the value is unboxed as float, to match the Slider and FloatField
                // types.
                var valueSlider = new Slider(rangeAttribute.min, rangeAttribute.max) { value = (float)input.Value };
                var floatValueField = new FloatField() { value = (float)input.Value };

                valueSlider.RegisterValueChangedCallback(c => {
                    if (input.OnChangeEvent(c.newValue)) {
                        floatValueField.SetValueWithoutNotify(c.newValue);
                    } else {
                        valueSlider.SetValueWithoutNotify(c.previousValue);
                    }
                    c.StopPropagation();
                });
                valueSlider.style.flexGrow = 1;
                rangeLayout.Add(valueSlider);
                floatValueField.RegisterValueChangedCallback(c => {
                    if (input.OnChangeEvent(c.newValue)) {
                        valueSlider.SetValueWithoutNotify(c.newValue);
                    } else {
                        floatValueField.SetValueWithoutNotify(c.previousValue);
                    }
                    c.StopPropagation();
                });
                // The fixed 50-pixel width leaves the rest of the row to the slider, whose
                // flexGrow is 1.
                floatValueField.style.width = 50;
                floatValueField.style.marginRight = 0;
                rangeLayout.Add(floatValueField);

                if (input.Field != null) {
                    System.Action<object> onBindingUpdateEvent = (newValue) => {
                        valueSlider.SetValueWithoutNotify((float)newValue);
                        floatValueField.SetValueWithoutNotify((float)newValue);
                    };
                    valueSlider.RegisterCallback<AttachToPanelEvent>(c => BindingUpdater.AddBinding(input.Field, input.ArrayIndex, input.Target, onBindingUpdateEvent));
                    valueSlider.RegisterCallback<DetachFromPanelEvent>(c => BindingUpdater.RemoveBinding(onBindingUpdateEvent));
                }
            }

            return rangeLayout;
        }
    }
}
