using Opsive.Shared.Utility;
using System;
using System.Reflection;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;

namespace Opsive.Shared.Editor.UIElements.Controls.Types
{
    /// <summary>
    /// The base class for the typed controls.
    /// </summary>
    public abstract class TypeControlBase : ControlBase
    {
        /// <summary>
        /// Contains the input for the GetControl method.
        /// </summary>
        public struct TypeControlInput
        {
            public UnityEngine.Object UnityObject;         // The Unity object that the instance belongs to.
            public object Target;                          // The object that the FieldInfo belongs to.
            public FieldInfo Field;                         // The FieldInfo.
            public SerializedProperty SerializedProperty;   // The SerializedProperty being drawn.
            public int ArrayIndex;                          // The element being drawn with an array.
            public Type Type;                               // The type of control.
            public string Label;                            // The label of the control.
            public string Tooltip;                          // The tooltip shown in the control.
            public LabelControl.WidthAdjustment WidthAdjustment;    // The width to use within the LabelControl.
            public object Value;                            // The current value of the control.
            /// <summary>
            /// Reserved for the element the control is added to; the shown code does not read it.
            /// </summary>
            public VisualElement Container;                 // The container that the control is being added to.
            /// <summary>
            /// Returns false to reject the value, and most controls then restore the previous
            /// value.
            /// </summary>
            public Func<object, bool> OnChangeEvent;        // The function to call when the value changes.
            public Action OnResizeEvent;                    // The function to call when the control changes its size.
            public object UserData;                         // Any additional user data necessary to draw the control.
        }

        /// <summary>
        /// Returns the control that represents the value.
        /// </summary>
        /// <param name="input">Contains information about the control.</param>
        /// <returns>Returns the control that represents the value.</returns>
        protected abstract VisualElement GetControl(TypeControlInput input);

        /// <summary>
        /// Returns the type that should be used to display the control.
        /// </summary>
        /// <param name="input">Contains information about the control.</param>
        /// <returns>Returns the type that should be used to display the control.</returns>
        public VisualElement GetTypeControl(TypeControlInput input)
        {
            // The raw control is built first so the label wrapping and delayed settings below can
            // apply to it.
            var visualElement = GetControl(input);

            // Some controls are inside of a custom LabelControl.
            if (UseLabel && !string.IsNullOrEmpty(input.Label)) {

                // The label needs to be set to 0 so the width controls properly.
                visualElement.style.marginLeft = 0;

                // The field may contain a LabelOverride.
                if (input.Field != null) {
                    var labelOverride = input.Field.GetCustomAttribute<LabelOverride>();
                    if (labelOverride != null) {
                        // Only the local copy of the input struct is changed, so the caller's
                        // label stays the same.
                        input.Label = labelOverride.Text;
                    }
                }
                visualElement = new LabelControl(input.Label, input.Tooltip, visualElement, input.WidthAdjustment);
            }

            // Allow any delayed values to adjust to delayed only.
            if (input.Field != null && input.Field.GetCustomAttribute<DelayedAttribute>() != null) {
                // The query also reaches fields nested inside the LabelControl and matrix
                // foldouts.
                visualElement.Query<FloatField>().ForEach((FloatField floatField) =>
                {
                    floatField.isDelayed = true;
                });
                visualElement.Query<IntegerField>().ForEach((IntegerField integerField) =>
                {
                    integerField.isDelayed = true;
                });
                visualElement.Query<TextField>().ForEach((TextField textField) =>
                {
                    textField.isDelayed = true;
                });
            }

            // Foldout state is remembered only when a resize callback is given, since expanding a
            // foldout changes the layout height.
            if (input.OnResizeEvent != null && visualElement != null) {
                visualElement.Query<Foldout>().ForEach((Foldout foldout) =>
                {
                    FieldInspectorView.PersistFoldout(foldout, input.UnityObject, input.Target, input.Field, input.OnResizeEvent);
                });
            }
            return visualElement;
        }
    }
}
