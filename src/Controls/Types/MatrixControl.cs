using System;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;

namespace Opsive.Shared.Editor.UIElements.Controls.Types
{
    /// <summary>
    /// Draws the control corresponding to a matrix.
    /// </summary>
    [ControlType(typeof(Matrix4x4))]
    public class MatrixControl : TypeControlBase
    {
        public override bool UseLabel { get { return true; } }

        /// <summary>
        /// Returns the control that represents the value.
        /// </summary>
        /// <param name="input">Contains information about the control.</param>
        /// <returns>Returns the control that represents the value.</returns>
        protected override VisualElement GetControl(TypeControlInput input)
        {
            // Matrix4x4 is a struct, so each element edit changes this local copy, and the whole
            // matrix is passed on every change.
            var matrix = (Matrix4x4)input.Value;
            var wrapper = new Foldout();
            // The fields are kept so a bound update can refresh all 16 elements.
            var elements = new FloatField[16];

            // Add the float fields for each element within the matrix.
            for (int i = 0; i < 16; ++i) {
                var elementVE = new FloatField();
                // Labels follow Matrix4x4 flat indexing, so E0 to E15 map to matrix[0] to
                // matrix[15].
                elementVE.label = string.Format("E{0}", i);
                elementVE.value = matrix[i];
                // A per-iteration copy of the index is captured so each callback edits its own
                // element.
                var elementIndex = i;
                elementVE.RegisterValueChangedCallback(c =>
                {
                    matrix[elementIndex] = c.newValue;
                    // A rejected element edit is reverted in the copy and in the field.
                    if (!input.OnChangeEvent(matrix)) {
                        matrix[elementIndex] = c.previousValue;
                        elementVE.SetValueWithoutNotify(c.previousValue);
                    }
                    c.StopPropagation();
                });
                elements[i] = elementVE;
                wrapper.Add(elementVE);
            }

            if (input.Field != null) {
                System.Action<object> onBindingUpdateEvent = (newValue) =>
                {
                    // The copy follows the bound value so the next edit starts from the shown values.
                    matrix = (Matrix4x4)newValue;
                    for (int i = 0; i < 16; ++i) {
                        elements[i].SetValueWithoutNotify(matrix[i]);
                    }
                };
                // The binding is attached to the foldout so all 16 fields share one registration.
                wrapper.RegisterCallback<AttachToPanelEvent>(c => {
                    BindingUpdater.AddBinding(input.Field, input.ArrayIndex, input.Target, onBindingUpdateEvent);
                });
                wrapper.RegisterCallback<DetachFromPanelEvent>(c => {
                    BindingUpdater.RemoveBinding(onBindingUpdateEvent);
                });
            }

            return wrapper;
        }
    }
}
