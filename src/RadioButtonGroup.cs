using UnityEditor;
using UnityEngine.UIElements;

namespace Opsive.Shared.Editor.UIElements
{
    /// <summary>
    /// Creates radio buttons belonging to a group which only allows one to be selected at a time.
    /// </summary>
    public class RadioButtonGroup : VisualElement
    {
        /// <summary>
        /// Represents a radio button.
        /// </summary>
        private class RadioToggle : Toggle
        {
            public RadioToggle(string label) : base(label)
            {
                // Reuses the toggle's built-in checkmark element and swaps its class so it draws
                // as a radio mark in the matching editor skin.
                var checkmark = this.Q("unity-checkmark");
                checkmark.name = "radio-checkmark";
                checkmark.RemoveFromClassList("unity-toggle__checkmark");
                checkmark.AddToClassList(EditorGUIUtility.isProSkin ? "dark-radio-checkmark" : "light-radio-checkmark");
            }
        }

        private RadioToggle[] m_ToggleElements = null;
        private int m_SelectedIndex = 0;
        private System.Action<int> m_OnChange = null;

        /// <summary>
        /// The selected index of the toggles.
        /// </summary>
        public int SelectedIndex
        {
            get => m_SelectedIndex;
            set => UpdateSelectedIndex(value);
        }

        /// <summary>
        /// Radio button group constructor.
        /// </summary>
        /// <param name="labelText">The label and tooltip of the group.</param>
        /// <param name="elements">The label and tooltips of the toggles (re-used underlying label).</param>
        /// <param name="selectedIndex">The index which should be selected.</param>
        /// <param name="onChange">A callback when that value changes.</param>
        public RadioButtonGroup(string labelText, string[] elements, int selectedIndex, System.Action<int> onChange)
        {
            if (!string.IsNullOrEmpty(labelText))
            {
                var label = new Label(labelText);
                label.AddToClassList("unity-toggle__label");
                label.AddToClassList("unity-base-field__label");
                label.AddToClassList("unity-base-field");
                label.style.marginRight = 0;
                Add(label);
            }

            // Lays the group label and toggles out in one row.
            style.flexDirection = FlexDirection.Row;

            m_ToggleElements = new RadioToggle[elements.Length];
            // Stored as given and not range-checked; if it matches no index, no toggle starts
            // checked.
            m_SelectedIndex = selectedIndex;
            m_OnChange = onChange;

            for (int i = 0; i < elements.Length; ++i)
            {
                int index = i;
                m_ToggleElements[index] = new RadioToggle(elements[i]);
                // First toggle sits flush with the label; each later one is offset by 3.
                m_ToggleElements[index].style.marginLeft = i == 0 ? 0 : 3;
                m_ToggleElements[index].Q<Label>().style.minWidth = 0;

                // Copy of the loop variable so each callback captures its own index. Any value
                // change, including a click that unchecks, selects this index.
                m_ToggleElements[index].RegisterValueChangedCallback(c => { UpdateSelectedIndex(index); });

                if (index == m_SelectedIndex)
                {
                    // Without notify, so building the group never invokes onChange.
                    m_ToggleElements[index].SetValueWithoutNotify(true);
                }

                Add(m_ToggleElements[index]);
            }
        }

        /// <summary>
        /// Update the selected index, ensuring the correct toggles are enabled/disabled, and subsequently invoking
        /// the OnChange callback if one is set.
        /// </summary>
        /// <param name="selectedIndex"></param>
        private void UpdateSelectedIndex(int selectedIndex)
        {
            // Clicking the already selected toggle would uncheck it; forcing it back on keeps
            // exactly one checked. onChange is not invoked. The value is not range-checked here,
            // so an out-of-range index throws.
            if (selectedIndex == m_SelectedIndex)
            {
                m_ToggleElements[selectedIndex].SetValueWithoutNotify(true);
                return;
            }

            m_SelectedIndex = selectedIndex;

            for (int i = 0; i < m_ToggleElements.Length; ++i)
            {
                // Without notify so updating the other toggles does not re-enter this method
                // through their callbacks.
                m_ToggleElements[i].SetValueWithoutNotify(selectedIndex == i);
            }

            // Invoked only when the selection actually changed.
            m_OnChange?.Invoke(m_SelectedIndex);
        }
    }
}
