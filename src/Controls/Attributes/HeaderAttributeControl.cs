using System.Reflection;
using Opsive.Shared.Editor.Controls.Attributes;
using UnityEngine;
using UnityEngine.UIElements;

namespace Opsive.Shared.Editor.UIElements.Controls.Attributes
{
    /// <summary>
    /// Shows a header attribute.
    /// </summary>
    [ControlType(typeof(HeaderAttribute))]
    public class HeaderAttributeControl : AttributeControlBase
    {
        /// <summary>
        /// Should the attribute override the type control?
        /// For example, the Flags attribute should override the TypeControl with the Flags attribute so it displays a multiselect mask.
        /// </summary>
        public override bool OverrideTypeControl => false;

        /// <summary>
        /// Should the control display the label of the variable?
        /// </summary>
        public override bool UseLabel => false;

        /// <summary>
        /// Returns the control that will be displayed.
        /// </summary>
        /// <returns>The control that will be displayed for the object.</returns>
        protected override VisualElement GetControl(AttributeControlInput input)
        {
            // Returns no control when the field has no header attribute.
            var headerAttribute = input.Field.GetCustomAttribute<HeaderAttribute>();
            if (headerAttribute == null) {
                return null;
            }

            // Only the header text is shown; UseLabel is false so it is not wrapped in a field
            // label.
            var label = new Label();
            label.text = headerAttribute.header;
            return label;
        }
    }
}
