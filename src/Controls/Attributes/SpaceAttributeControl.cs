/*
 * Supplies the inspector element for a field marked with SpaceAttribute: an empty VisualElement
 * whose height equals the attribute's height, which makes a vertical gap.
 */
using System.Reflection;
using UnityEngine;
using UnityEngine.UIElements;

namespace Opsive.Shared.Editor.UIElements.Controls.Attributes
{
    [ControlType(typeof(SpaceAttribute))]
    public class SpaceAttributeControl : AttributeControlBase
    { 
        public override bool OverrideTypeControl => false;
        public override bool UseLabel => false;

        /// <summary>
        /// Returns the control associated with the attribute.
        /// </summary>
        /// <param name="input">The input of the control.</param>
        /// <returns>The control.</returns>
        protected override VisualElement GetControl(AttributeControlInput input)
        {
            var spaceAttribute = input.Field.GetCustomAttribute<SpaceAttribute>();
            if (spaceAttribute == null) {
                return null;
            }

            var space = new VisualElement();
            // The float height is applied as a length in pixels, so [Space(10)] gives a 10-pixel
            // gap.
            space.style.height = spaceAttribute.height;
            return space;
        }
    }
}
