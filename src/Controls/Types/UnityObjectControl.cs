using Opsive.Shared.Editor.Controls.Attributes;
using UnityEditor.UIElements;
using UnityEngine.UIElements;

namespace Opsive.Shared.Editor.UIElements.Controls.Types
{
    /// <summary>
    /// Shows a Unity object.
    /// </summary>
    [ControlType(typeof(UnityEngine.Object))]
    public class UnityObjectControl : TypeControlBase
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
            var controlField = new ObjectField();
            controlField.objectType = input.Type;
            controlField.style.flexShrink = 1;
            controlField.style.flexGrow = 1;
            // Setting without notify keeps the initial fill from firing the change handler.
            controlField.SetValueWithoutNotify((UnityEngine.Object)input.Value);
            if (input.Field != null) {
                // Bindings are only possible when a field is known; without one, outside changes
                // to the value are not reflected.
                var updateBindingEvent = new System.Action<object>((object newValue) => controlField.SetValueWithoutNotify((UnityEngine.Object)newValue));
                // Binding lives only while attached, so a detached field never receives updates
                // and is not kept reachable through the updater.
                controlField.RegisterCallback<AttachToPanelEvent>(c => BindingUpdater.AddBinding(input.Field, input.ArrayIndex, input.Target, updateBindingEvent));
                controlField.RegisterCallback<DetachFromPanelEvent>(c => BindingUpdater.RemoveBinding(updateBindingEvent));
            }

            controlField.RegisterValueChangedCallback(c =>
            {
                // Don't change the value if the control wasn't successful.
                if (!input.OnChangeEvent(c.newValue)) {
                    // A refused edit is rolled back silently so the rollback does not trigger the
                    // handler again.
                    controlField.SetValueWithoutNotify(c.previousValue);
                }
                // Stops the change from also reaching parent controls, which would otherwise
                // handle it a second time.
                c.StopPropagation();
            });

            return controlField;
        }
    }
}
