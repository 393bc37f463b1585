using System;
using Opsive.Shared.Editor.Controls.Attributes;
using UnityEngine;
using UnityEngine.UIElements;

namespace Opsive.Shared.Editor.UIElements.Controls.Types
{
    /// <summary>
    /// Shows Vector2Int values.
    /// </summary>
    [ControlType(typeof(Vector2Int))]
    public class Vector2IntControl : TypeControlBase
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
            var controlField = new Vector2IntField();
            controlField.value = (Vector2Int)input.Value;
            // Without a field there is nothing to bind; outside changes then won't refresh this
            // control.
            if (input.Field != null) {
                var updateBindingEvent = new System.Action<object>((object newValue) => controlField.SetValueWithoutNotify((Vector2Int)newValue));
                // Binding follows the panel lifetime: registered on attach, dropped on detach.
                controlField.RegisterCallback<AttachToPanelEvent>(c => BindingUpdater.AddBinding(input.Field, input.ArrayIndex, input.Target, updateBindingEvent));
                controlField.RegisterCallback<DetachFromPanelEvent>(c => BindingUpdater.RemoveBinding(updateBindingEvent));
            }

            controlField.RegisterValueChangedCallback(c =>
            {
                // Don't change the value if the control wasn't successful.
                if (!input.OnChangeEvent(c.newValue)) {
                    // A refused edit is reverted without notify so the handler is not called for
                    // the rollback.
                    controlField.SetValueWithoutNotify(c.previousValue);
                }
                // Prevents the change event from bubbling to parent controls.
                c.StopPropagation();
            });

            return controlField;
        }
    }
}
