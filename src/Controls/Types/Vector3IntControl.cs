using System;
using Opsive.Shared.Editor.Controls.Attributes;
using UnityEngine;
using UnityEngine.UIElements;

namespace Opsive.Shared.Editor.UIElements.Controls.Types
{
    /// <summary>
    /// Shows Vector3Int values.
    /// </summary>
    [ControlType(typeof(Vector3Int))]
    public class Vector3IntControl : TypeControlBase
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
            var controlField = new Vector3IntField();
            controlField.value = (Vector3Int)input.Value;
            // Binding needs a field; otherwise outside changes are not shown.
            if (input.Field != null) {
                var updateBindingEvent = new System.Action<object>((object newValue) => controlField.SetValueWithoutNotify((Vector3Int)newValue));
                // The callback is registered while attached and removed on detach.
                controlField.RegisterCallback<AttachToPanelEvent>(c => BindingUpdater.AddBinding(input.Field, input.ArrayIndex, input.Target, updateBindingEvent));
                controlField.RegisterCallback<DetachFromPanelEvent>(c => BindingUpdater.RemoveBinding(updateBindingEvent));
            }

            controlField.RegisterValueChangedCallback(c =>
            {
                // Don't change the value if the control wasn't successful.
                if (!input.OnChangeEvent(c.newValue)) {
                    // A refused edit is undone without notify, so no second handler call occurs.
                    controlField.SetValueWithoutNotify(c.previousValue);
                }
                // Stops parent controls from handling this change too.
                c.StopPropagation();
            });

            return controlField;
        }
    }
}
