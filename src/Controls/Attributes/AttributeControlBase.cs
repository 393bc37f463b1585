using System;
using System.Reflection;
using Opsive.Shared.Editor.Controls.Attributes;
using Opsive.Shared.Utility;
using UnityEngine;
using UnityEngine.UIElements;

namespace Opsive.Shared.Editor.UIElements.Controls.Attributes
{
    /// <summary>
    /// Base class for attribute controls.
    /// </summary>
    public abstract class AttributeControlBase : ControlBase
    {
        /// <summary>
        /// The attribute input.
        /// </summary>
        public struct AttributeControlInput
        {
            /// <summary>
            /// Input passed to attribute controls. Field is read unconditionally by the label step
            /// and by the shown controls, so it must be set.
            /// </summary>
            public UnityEngine.Object UnityObject;
            public object Target;
            public FieldInfo Field;
            public int ArrayIndex;
            public string Label;
            public string Tooltip;
            public LabelControl.WidthAdjustment WidthAdjustment;
            public object Value;
            public VisualElement Container;
            public Func<object, bool> OnChangeEvent;
            public object UserData;
        }

        /// <summary>
        /// Should the attribute override the type control?
        /// For example, the Flags attribute should override the TypeControl with the Flags attribute so it displays a multiselect mask.
        /// </summary>
        public abstract bool OverrideTypeControl { get; }

        /// <summary>
        /// Returns the control that will be displayed.
        /// </summary>
        /// <returns>The control that will be displayed for the object.</returns>
        protected abstract VisualElement GetControl(AttributeControlInput input);

        /// <summary>
        /// Returns the attribute control, wrapped within a label when a label should be shown.
        /// </summary>
        /// <returns>The control that will be displayed for the attribute.</returns>
        public VisualElement GetAttributeControl(AttributeControlInput input)
        {
            // A control may return null, for example when the field type does not fit; null passes
            // through unwrapped.
            var control = GetControl(input);
            if (control != null && UseLabel) {
                // With no label text the control is returned bare, even when UseLabel is true.
                if (!string.IsNullOrEmpty(input.Label)) {
                    // The left margin is cleared because the label wrapper supplies the spacing.
                    control.style.marginLeft = 0;

                    // A LabelOverride on the field replaces the given label text.
                    var overrideAttribute = input.Field.GetCustomAttribute<LabelOverride>();
                    if (overrideAttribute != null) {
                        input.Label = overrideAttribute.Text;
                    }
                    control = new LabelControl(input.Label, input.Tooltip, control, input.WidthAdjustment);
                }
            }
            return control;
        }
    }
}
