using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;

namespace Opsive.Shared.Editor.UIElements.Controls.Types
{
    /// <summary>
    /// Draws the control corresponding to an interface.
    /// </summary>
    public class InterfaceControl : TypeControlBase
    {
        /// <summary>
        /// The object field is shown inside a LabelControl when a label is given.
        /// </summary>
        public override bool UseLabel { get { return true; } }

        /// <summary>
        /// Returns the control that represents the value.
        /// </summary>
        /// <param name="input">Contains information about the control.</param>
        /// <returns>Returns the control that represents the value.</returns>
        protected override VisualElement GetControl(TypeControlInput input)
        {
            var objectField = new ObjectField();
            // Limiting the object type to the interface type restricts which objects can be
            // assigned.
            objectField.objectType = input.Type;
            objectField.style.flexShrink = objectField.style.flexGrow = 1;
            // The value is set without notify so building the control does not call the change
            // callback.
            objectField.SetValueWithoutNotify((Object)input.Value);

            if (input.Field != null) {
                // The bound value is cast to a Unity Object, so only Unity objects or null can be
                // pushed into this field.
                System.Action<object> onBindingUpdateEvent = (newValue) => objectField.SetValueWithoutNotify((Object)newValue);
                objectField.RegisterCallback<AttachToPanelEvent>(c => {
                    BindingUpdater.AddBinding(input.Field, input.ArrayIndex, input.Target, onBindingUpdateEvent);
                });
                objectField.RegisterCallback<DetachFromPanelEvent>(c => {
                    BindingUpdater.RemoveBinding(onBindingUpdateEvent);
                });
            }

            // Update the value when the state changes.
            objectField.RegisterValueChangedCallback(c =>
            {
                // If the callback rejects the object, the previous reference is shown again
                // without raising a new event.
                if (!input.OnChangeEvent(c.newValue)) {
                    objectField.SetValueWithoutNotify(c.previousValue);
                }
                c.StopPropagation();
            });

            return objectField;
        }
    }
}
