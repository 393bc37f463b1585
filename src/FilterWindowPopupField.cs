/*
 * Shows a popup field whose one visible choice names the current selection, and opens a
 * FilterWindow on mouse down instead of the usual dropdown. The static factory builds that
 * one-entry choice list from the selected object, or from the null element name when there is
 * none. The constructor stores the filter settings that ShowFilterWindow later passes on. A pick
 * in the window only reaches the onSelection callback, so the displayed text changes only when the
 * owner calls UpdateSelectedObject. Setting PropertiesObject enables the field according to that
 * object's validity and resets the shown selection to null.
 */
using Opsive.Shared.Editor.Utility;
using System;
using System.Collections.Generic;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;

namespace Opsive.Shared.Editor.UIElements
{
    /// <summary>
    /// Displays a PopupField with the ability to show the FilterWindow. This class allows for setting the selected object to the parent
    /// field without it being copied.
    /// </summary>
    public class FilterWindowPopupField : PopupField<string>
    {
        private Type m_BaseType;
        private FilterWindow.FilterType m_FilterType;
        private string m_FilterWindowTitle;
        private bool m_ShowCollectionType;
        /// <summary>
        /// Passed to the filter window as its current selection and replaced by
        /// UpdateSelectedObject.
        /// </summary>
        private object m_SelectedObject;
        private Action<object> m_OnSelection;
        private UnityEngine.Object m_PropertiesObject;

        public Type BaseType { set { m_BaseType = value; } }
        public object SelectedObject { set { m_SelectedObject = value; } }
        public UnityEngine.Object PropertiesObject
        {
            set
            {
                m_PropertiesObject = value;
                // The enabled state is set before the reset, so a field with an invalid object
                // also shows the null element name.
                SetEnabled(FilterWindow.IsValidPropertiesObject(m_PropertiesObject));
                UpdateSelectedObject(null);
            }
        }

        /// <summary>
        /// Creates the filter window popup field.
        /// </summary>
        public static FilterWindowPopupField CreateFilterWindowPopupField(Type baseType, FilterWindow.FilterType filterType, string filterWindowTitle, bool showCollectionType, object selectedObject, Action<object> onSelection, UnityEngine.Object propertiesObject = null)
        {
            // Create the initial choices list.
            var list = new List<string>();
            if (selectedObject == null) {
                list.Add(FilterWindow.NullElementName);
            } else {
                // A Type argument is named directly; any other object is named by its runtime
                // type, so passing typeof(int) names int, not the Type class.
                list.Add(selectedObject is Type ? UnitOptions.GetName(selectedObject as Type) : UnitOptions.GetName(selectedObject.GetType()));
            }

            return new FilterWindowPopupField(list, baseType, filterType, filterWindowTitle, showCollectionType, selectedObject, onSelection, propertiesObject);
        }

        /// <summary>
        /// FilterWindowPopupField constructor.
        /// </summary>
        public FilterWindowPopupField(List<string> choices, Type baseType, FilterWindow.FilterType filterType, string filterWindowTitle, bool showCollectionType, object selectedObject, Action<object> onSelection, UnityEngine.Object propertiesObject = null) : base(choices, 0)
        {
            m_BaseType = baseType;
            m_FilterType = filterType;
            m_FilterWindowTitle = filterWindowTitle;
            m_ShowCollectionType = showCollectionType;
            m_SelectedObject = selectedObject;
            m_OnSelection = onSelection;
            m_PropertiesObject = propertiesObject;

            // The validity check only applies to the PropertiesObject filter; other filter types
            // leave the field enabled.
            if (m_FilterType == FilterWindow.FilterType.PropertiesObject) {
                SetEnabled(FilterWindow.IsValidPropertiesObject(m_PropertiesObject));
            }

            UIElementsUtility.SetPopupFieldChoices(this, null);
        }

        private void ShowFilterWindow()
        {
            // The window is anchored below the field's horizontal center, in screen space: the
            // focused window's position plus the field's world position plus half its width and
            // its full height. This relies on a focused editor window.
            FilterWindow.ShowFilterWindow(EditorWindow.focusedWindow, 
                                            new SearchWindowContext(EditorWindow.focusedWindow.position.position + worldBound.position + new Vector2(layout.width / 2, layout.height)),
                                            new Type[] { m_BaseType },
                                            m_FilterType,
                                            m_FilterWindowTitle,
                                            m_ShowCollectionType,
                                            m_SelectedObject,
                                            OnSelected,
                                            null,
                                            m_PropertiesObject);
        }

        protected override void ExecuteDefaultActionAtTarget(EventBase evt)
        {
            // Only mouse down is intercepted and kept from the base class, so the built-in popup
            // menu never opens; every other event keeps the default handling.
            if (!(evt is MouseDownEvent)) {
                base.ExecuteDefaultActionAtTarget(evt);
                return;
            }

            ShowFilterWindow();
        }

        /// <summary>
        /// The window's base type and position are not used; only the chosen object is forwarded.
        /// </summary>
        private void OnSelected(object selectedObject, Type baseType, Vector2 windowPosition)
        {
            m_OnSelection(selectedObject);
        }

        public void UpdateSelectedObject(object selectedObject)
        {
            var choices = new List<string>();
            var selectedValue = selectedObject == null ? FilterWindow.NullElementName : UnitOptions.GetName(selectedObject is Type ? selectedObject as Type : selectedObject.GetType());
            choices.Add(selectedValue);

            // The choices are replaced before the value is assigned, so the new value is the
            // field's only choice.
            UIElementsUtility.SetPopupFieldChoices(this, choices);
            value = selectedValue;
            SelectedObject = selectedObject;

            choices.Clear();
        }
    }
}
