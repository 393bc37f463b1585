/*
 * Builds an inspector row for a field marked with MinMaxRangeAttribute. The row holds a float
 * field for the lower value, a MinMaxSlider bounded by the attribute's limits, and a float field
 * for the upper value. Each control's change callback offers the combined MinMaxFloat to
 * input.OnChangeEvent. If the change is accepted, the callback copies the value into the other
 * controls with SetValueWithoutNotify; if it is rejected, the control goes back to its previous
 * value. While the slider is on a panel, a binding pushes external changes to the field into all
 * three controls.
 */
using System.Reflection;
using Opsive.Shared.Utility;
using UnityEngine;
using UnityEngine.UIElements;

namespace Opsive.Shared.Editor.UIElements.Controls.Attributes
{
    [ControlType(typeof(MinMaxRangeAttribute))]
    public class MinMaxRangeAttributeControl : AttributeControlBase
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
            var minMaxRangeAttribute = input.Field.GetCustomAttribute<MinMaxRangeAttribute>();
            if (minMaxRangeAttribute == null) {
                return null;
            }

            var minMaxRangeLayout = new VisualElement();
            minMaxRangeLayout.AddToClassList("horizontal-layout");

            var minMaxFloat = (MinMaxFloat)input.Value;
            // The slider starts at the field's current pair, and its draggable range is fixed by
            // the attribute's MinLimit and MaxLimit.
            var minMaxSlider = new MinMaxSlider(minMaxFloat.MinValue, minMaxFloat.MaxValue, minMaxRangeAttribute.MinLimit, minMaxRangeAttribute.MaxLimit);
            var minFloatField = new FloatField() { value = minMaxFloat.MinValue };
            var maxFloatField = new FloatField();
            minFloatField.RegisterValueChangedCallback(c => {
                // The new lower value is paired with the slider's current upper value, so typing 3
                // while the slider shows (2, 8) proposes (3, 8). SetValueWithoutNotify then moves
                // the slider without running the slider's own callback.
                if (input.OnChangeEvent(new MinMaxFloat(c.newValue, minMaxSlider.maxValue))) {
                    minMaxSlider.SetValueWithoutNotify(new Vector2(c.newValue, minMaxSlider.maxValue));
                } else {
                    minFloatField.SetValueWithoutNotify(c.previousValue);
                }
                c.StopPropagation();
            });
            // A delayed field reports a change only on Enter or loss of focus, so a half-typed
            // number is never sent to OnChangeEvent.
            minFloatField.isDelayed = true;
            minFloatField.style.width = 50;
            minMaxRangeLayout.Add(minFloatField);
            minMaxSlider.RegisterValueChangedCallback(c => {
                if (input.OnChangeEvent(new MinMaxFloat(c.newValue.x, c.newValue.y))) {
                    minFloatField.SetValueWithoutNotify(c.newValue.x);
                    maxFloatField.SetValueWithoutNotify(c.newValue.y);
                } else {
                    minMaxSlider.SetValueWithoutNotify(c.previousValue);
                }
                c.StopPropagation();
            });
            // The same delegate instance is passed to AddBinding and RemoveBinding, so the removal
            // on detach matches the registration made on attach.
            System.Action<object> onBindingUpdateEvent = (newValue) => {
                var newMinMaxFloat = (MinMaxFloat)newValue;
                minMaxSlider.SetValueWithoutNotify(new Vector2(newMinMaxFloat.MinValue, newMinMaxFloat.MaxValue));
                minFloatField.SetValueWithoutNotify(newMinMaxFloat.MinValue);
                maxFloatField.SetValueWithoutNotify(newMinMaxFloat.MaxValue);
            };
            minMaxSlider.RegisterCallback<AttachToPanelEvent>(c => BindingUpdater.AddBinding(input.Field, input.ArrayIndex, input.Target, onBindingUpdateEvent));
            minMaxSlider.RegisterCallback<DetachFromPanelEvent>(c => BindingUpdater.RemoveBinding(onBindingUpdateEvent));
            minMaxSlider.style.flexGrow = 1;
            minMaxRangeLayout.Add(minMaxSlider);
            // This value is assigned before the callback below is registered, so setting it fires
            // no change event.
            maxFloatField.value = minMaxFloat.MaxValue;
            maxFloatField.RegisterValueChangedCallback(c => {
                if (input.OnChangeEvent(new MinMaxFloat(minMaxSlider.minValue, c.newValue))) {
                    minMaxSlider.SetValueWithoutNotify(new Vector2(minMaxSlider.minValue, c.newValue));
                } else {
                    maxFloatField.SetValueWithoutNotify(c.previousValue);
                }
                c.StopPropagation();
            });
            maxFloatField.isDelayed = true;
            maxFloatField.style.width = 50;
            maxFloatField.style.marginRight = 0;
            minMaxRangeLayout.Add(maxFloatField);

            return minMaxRangeLayout;
        }
    }
}
