using System;
using UnityEditor;
using UnityEditor.UIElements;
using UnityEngine;
using UnityEngine.UIElements;

namespace Opsive.Shared.Editor.UIElements
{
    /// <summary>
    /// Contains a toolbar that allows an array of buttons to be selected.
    /// </summary>
    public class TabToolbar : VisualElement
    {
        public int Selected
        {
            get => m_Selected;
            set
            {
                // -1 means nothing is selected yet, so there is no previous button to clear on the
                // first assignment.
                if (m_Selected != -1) {
                    SelectButton(m_Selected, false);
                }

                m_Selected = value;
                // The setter does not check the range; an out-of-range value throws when indexing
                // m_Buttons.
                SelectButton(value, true);
            }
        }

        private ToolbarButton[] m_Buttons;

        private int m_Selected = -1;

        /// <summary>
        /// Initializes the toolbar.
        /// </summary>
        /// <param name="names">The names to show on the buttons.</param>
        /// <param name="selected">The initially selected button.</param>
        /// <param name="onSelection">The callback for the onSelection event.</param>
        /// <param name="expandToolbar">Should the toolbar expand to fit the width of the container?</param>
        public TabToolbar(string[] names, int selected, Action<int> onSelection, bool expandToolbar = false)
        {
            // With no names the toolbar is left empty and m_Buttons stays null, so Selected and
            // EnableButton must not be used on it.
            if (names == null || names.Length == 0) {
                return;
            }

            name = "tab-toolbar";

            m_Buttons = new ToolbarButton[names.Length];
            for (int i = 0; i < names.Length; i++) {
                var button = new ToolbarButton();
                button.text = names[i];
                // The index is stored on the button and read back in the click handler, not taken
                // from the loop variable.
                button.userData = i;
                // Allow the top and bottom border to be seen.
                button.style.borderTopWidth = button.style.borderBottomWidth = 1;
                button.focusable = false; // Do not allow the button to be automatically selected when pressing tab.
                button.clickable.clicked += () =>
                {
                    int index = (int)button.userData;
                    // Clicking the current tab does not invoke onSelection again.
                    if (index == Selected) {
                        return;
                    }

                    Selected = index;
                    onSelection.Invoke(index);
                };
                if (expandToolbar) {
                    button.style.flexGrow = 1;
                    button.style.unityTextAlign = TextAnchor.MiddleCenter;
                }

                m_Buttons[i] = button;
                Add(m_Buttons[i]);
            }

            // Setting Selected here only highlights the button; onSelection is not called for the
            // initial value.
            Selected = selected;
        }

        /// <summary>
        /// Selects or deselects the button with the specified index.
        /// </summary>
        /// <param name="index">The index of the button to select.</param>
        /// <param name="select">Select if true, deselect otherwise.</param>
        private void SelectButton(int index, bool select)
        {
            // The class name depends on the editor skin, so a selection made under one skin and
            // cleared under another would not be removed.
            var style = EditorGUIUtility.isProSkin ? "selected-dark-tab-button" : "selected-light-tab-button";
            if (select) {
                m_Buttons[index].AddToClassList(style);
            } else {
                m_Buttons[index].RemoveFromClassList(style);
            }
        }

        /// <summary>
        /// Enables or disables the button with the specified index.
        /// </summary>
        /// <param name="index">Index of the button to enable.</param>
        /// <param name="enable">Enable if true, disable otherwise.</param>
        public void EnableButton(int index, bool enable)
        {
            m_Buttons[index].SetEnabled(enable);
        }
    }
}
