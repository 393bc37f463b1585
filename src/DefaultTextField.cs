using UnityEngine.UIElements;

namespace Opsive.Shared.Editor.UIElements
{
    /// <summary>
    /// Displays a default label when the field is empty.
    /// </summary>
    public class DefaultTextField : TextField
    {
        private Label m_DefaultLabel;

        public override string value
        {
            get => base.value;
            set
            {
                base.value = value;
                // The hint label is shown only while the text is null or empty.
                m_DefaultLabel.style.display = string.IsNullOrEmpty(value) ? DisplayStyle.Flex : DisplayStyle.None;
            }
        } // PropertyField uses this method to get/set the value.
        public string DefaultLabelText { get => m_DefaultLabel.text;  set => m_DefaultLabel.text = value; }

        /// <summary>
        /// Constructor for the DefaultTextField.
        /// </summary>
        /// <param name="defaultText">The default text that is shown if the field is empty.</param>
        public DefaultTextField(string defaultText)
        {
            // A zero width lets flex growth decide the size instead of the text length.
            style.width = 0.0f; // Stretch to fill up the room.
            m_DefaultLabel = new Label(defaultText);
            m_DefaultLabel.style.justifyContent = Justify.FlexEnd;
            m_DefaultLabel.style.opacity = 0.6f; // Make the label lighter than the text.
            m_DefaultLabel.style.display = string.IsNullOrEmpty(this.value) ? DisplayStyle.Flex : DisplayStyle.None;
            // The label is placed inside the text input element so it overlays the typed text
            // area.
            this.Q<TextInputBaseField<string>.TextInputBase>().Add(m_DefaultLabel);
        }

        /// <summary>
        /// Shows the label if the field is empty.
        /// </summary>
        /// <param name="newValue">The new value in the TextField.</param>
        public override void SetValueWithoutNotify(string newValue)
        {
            base.SetValueWithoutNotify(newValue);
            // The base constructor can call this before the label exists, so the null check is
            // needed.
            if (m_DefaultLabel != null) {
                m_DefaultLabel.style.display = string.IsNullOrEmpty(newValue) ? DisplayStyle.Flex : DisplayStyle.None;
            }
        }
    }
}
