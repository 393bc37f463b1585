using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Opsive.Shared.Utility;
using Opsive.Shared.Editor.UIElements.Controls;
using UnityEngine;
using UnityEngine.UIElements;
using UnityEditor;
using UnityEditor.UIElements;

namespace Opsive.Shared.Editor.UIElements
{
    /// <summary>
    /// Editor helpers that reach UI Toolkit and editor members by reflection, so each one logs an
    /// error and returns instead of throwing when the member can't be found.
    /// </summary>
    public static class UIElementsUtility
    {
        /// <summary>
        /// Moves the item in the specified list.
        /// </summary>
        /// <param name="list">The containing list.</param>
        /// <param name="startIndex">The item's start index.</param>
        /// <param name="finalIndex">The item's end index.</param>
        /// <returns>True if the item was successfully moved.</returns>
        public static bool MoveItemInList(IList list, int startIndex, int finalIndex)
        {
            // Equal indices count as a failed move, so the caller gets false and the list is left
            // untouched.
            if (list == null || startIndex == finalIndex || startIndex < 0 || finalIndex < 0 || startIndex >= list.Count ||
                finalIndex >= list.Count) {
                return false;
            }

            // Adjacent swaps shift every item between the two indices by one place. Moving index 1
            // to 3 in [a,b,c,d] gives [a,c,d,b].
            if (startIndex < finalIndex) {
                for (int i = startIndex; i < finalIndex; i++) {
                    var tempItem = list[i];
                    list[i] = list[i + 1];
                    list[i + 1] = tempItem;
                }
            } else {
                for (int i = startIndex; i > finalIndex; i--) {
                    var tempItem = list[i];
                    list[i] = list[i - 1];
                    list[i - 1] = tempItem;
                }
            }

            return true;
        }

        /// <summary>
        /// Sets the choices for the PopupField.
        /// </summary>
        /// <param name="popupField">The popup field to set the choices on.</param>
        /// <param name="choices">The new popup choices.</param>
        public static void SetPopupFieldChoices(BindableElement popupField, List<string> choices)
        {
            // A null list can't go through the choices setter, so the backing field is cleared
            // directly on the control's own runtime type.
            if (choices == null) {
                var choicesField = popupField.GetType().GetField("m_Choices", BindingFlags.NonPublic | BindingFlags.Instance);
                if (choicesField == null) {
                    Debug.LogError("Error: Unable to find the choices field on the PopupField. Please email support@vendor.example with your Unity version.");
                    return;
                }
                choicesField.SetValue(popupField, null);
                return;
            }

            // The setter is looked up on PopupField<string> and invoked on the passed element, so
            // the element must be a PopupField<string> or a subclass of it.
            var choicesProperty = typeof(PopupField<string>).GetProperty("choices", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (choicesProperty == null) {
                Debug.LogError("Error: Unable to find the choices property on the PopupField. Please email support@vendor.example with your Unity version.");
                return;
            }
            // GetSetMethod(true) also returns a non-public setter. It returns null when the
            // property has no setter, and the call would then throw.
            choicesProperty.GetSetMethod(true).Invoke(popupField, new object[] { choices });
        }

        /// <summary>
        /// Sets the choices for the MaskField.
        /// </summary>
        /// <param name="maskField">The mask field to set the choices on.</param>
        /// <param name="choices">The new mask choices.</param>
        public static void SetMaskFieldChoices(MaskField maskField, List<string> choices)
        {
            var choicesProperty = typeof(MaskField).GetProperty("choices", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (choicesProperty == null) {
                Debug.LogError("Error: Unable to find the choices property on the MaskField. Please email support@vendor.example with your Unity version.");
                return;
            }
            choicesProperty.GetSetMethod(true).Invoke(maskField, new object[] { choices });
        }

        /// <summary>
        /// Sets the choices for the DropdownField.
        /// </summary>
        /// <param name="dropdownField">The popup field to set the choices on.</param>
        /// <param name="choices">The new DropdownField choices.</param>
        public static void SetDropdownFieldChoices(object dropdownField, List<string> choices)
        {
            // The type is resolved at runtime, so any object whose type has a settable "choices"
            // property works here, not only a DropdownField.
            var choicesProperty = dropdownField.GetType().GetProperty("choices", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (choicesProperty == null) {
                Debug.LogError("Error: Unable to find the choices property on the DropdownField. Please email support@vendor.example with your Unity version.");
                return;
            }
            choicesProperty.GetSetMethod(true).Invoke(dropdownField, new object[] { choices });
        }

        /// <summary>
        /// Sets the visibility of the vertical scrollbar.
        /// </summary>
        /// <param name="scrollView">The scrollview to set the value on.</param>
        /// <param name="show">Should the vertical scrollbar be shown?</param>
        public static void SetScrollViewShowVertical(ScrollView scrollView, bool show)
        {
            // The newer visibility property is tried first and the older showVertical boolean is
            // the fallback, so only one of the two is ever set.
            var visibilityProperty = typeof(ScrollView).GetProperty("verticalScrollerVisibility", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (visibilityProperty != null) {
                visibilityProperty.GetSetMethod(true).Invoke(scrollView, new object[] { show ? ScrollerVisibility.AlwaysVisible : ScrollerVisibility.Hidden });
                return;
            }

            var showVerticalProperty = typeof(ScrollView).GetProperty("showVertical", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (showVerticalProperty != null) {
                showVerticalProperty.GetSetMethod(true).Invoke(scrollView, new object[] { show });
                return;
            }

            Debug.LogError("Error: Unable to find the showVertical property on the ScrollView. Please email support@vendor.example with your Unity version.");
        }

        /// <summary>
        /// Adds the serialized properties to the inspector.
        /// </summary>
        /// <param name="serializedObject">The SerializedObject that should be added.</param>
        /// <param name="excludedFieldNames">Any field names that shouldn't appear within the inspector.</param>
        /// <returns>The inspector view.</returns>
        public static VisualElement CreateUIElementInspectorGUI(SerializedObject serializedObject, List<string> excludedFieldNames)
        {
            var inspectorView = new VisualElement();
            // A shrink of zero keeps the inspector at its full height when its parent runs out of
            // space.
            inspectorView.style.flexShrink = 0f;
            // A null serialized object still returns an empty container, so the caller can always
            // add the result to a hierarchy.
            if (serializedObject == null) {
                return inspectorView;
            }

            var targetObject = serializedObject.targetObject;
            // Only public members are shown. Any edit marks the target object dirty so the change
            // is saved.
            FieldInspectorView.AddFields(targetObject, targetObject, MemberVisibility.Public, inspectorView, (obj) =>
            {
                EditorUtility.SetDirty(targetObject);
            }, null, null, false, null, LabelControl.WidthAdjustment.None, excludedFieldNames != null ? new HashSet<string>(excludedFieldNames) : null, null);
            return inspectorView;
        }

        /// <summary>
        /// Returns a new property field which can be used to display the SerializedProperty.
        /// </summary>
        /// <param name="property">The property to retrieve the field for.</param>
        /// <param name="field">The field info that corresponds to the field.</param>
        /// <returns>The PropertyField element.</returns>
        public static PropertyField GetPropertyField(SerializedProperty property, FieldInfo field = null)
        {
            var propertyField = new PropertyField(property) {
                name = property.displayName,
            };
            if (field == null) {
                var fieldType = property.serializedObject.targetObject.GetType();
                // Private fields declared on a base class aren't returned by GetField on a derived
                // type, so each base type is searched in turn up to object.
                while (field == null && fieldType != typeof(object)) {
                    // The property path is used as a field name, so only top-level fields can
                    // match. A nested path such as "a.b" finds nothing.
                    field = fieldType.GetField(property.propertyPath, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    fieldType = fieldType.BaseType;
                }
                if (field == null) {
                    // A missing field is logged but not fatal, and the field is returned without a
                    // tooltip.
                    Debug.LogError("Error: Unable to find field " + property.propertyPath + ".");
                }
            }
            var tooltipAttribute = TypeUtility.GetAttribute<TooltipAttribute>(field);
            if (tooltipAttribute != null) {
                // PropertyField doesn't support tooltips directly. Set the label's tooltip once its enabled.
                propertyField.tooltip = tooltipAttribute.tooltip;
                // The label only exists after the PropertyField builds its children, so it is
                // looked up on every geometry change and not at construction.
                propertyField.RegisterCallback<GeometryChangedEvent>((evt) => {
                    var label = propertyField?.Q<Label>(null, "unity-property-field__label");
                    if (label != null) {
                        label.tooltip = tooltipAttribute.tooltip;
                    }
                });
            }
            return propertyField;
        }

        /// <summary>
        /// Shows the Color Picker.
        /// </summary>
        /// <param name="color">The color to be selected.</param>
        /// <param name="onColorChange">A callback method when the color has changed.</param>
        public static void ShowColorPicker(Color color, Action<Color> onColorChange)
        {
            // Opening is deferred to the next editor update so the picker isn't shown in the
            // middle of the current event or layout pass.
            EditorApplication.delayCall += () => ShowColorPickerInternal(color, onColorChange);
        }

        /// <summary>
        /// Shows the Color Picker.
        /// </summary>
        /// <param name="color">The color to be selected.</param>
        /// <param name="onColorChange">A callback method when the color has changed.</param>
        private static void ShowColorPickerInternal(Color color, Action<Color> onColorChange)
        {
            var colorPickerType = TypeUtility.GetType("UnityEditor.ColorPicker");
            if (colorPickerType == null) {
                Debug.LogError("Error: Unable to find the ColorPicker type. Please email support@vendor.example with your Unity version.");
                return;
            }

            // There are two Show methods - Unity 2019.3+ and pre- Unity 2019.3.
            var isUnity2019_3 = false;
            // The four-argument overload is tried first. If it is missing, the five-argument form
            // is used, and the extra argument is passed as true.
            var showMethodInfo = colorPickerType.GetMethod("Show", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null,
                                                           new Type[] { typeof(Action<Color>), typeof(Color), typeof(bool), typeof(bool) }, null);
            if (showMethodInfo == null) {
                showMethodInfo = colorPickerType.GetMethod("Show", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null,
                                                           new Type[] { typeof(Action<Color>), typeof(Color), typeof(bool), typeof(bool), typeof(bool) }, null);
                if (showMethodInfo == null) {
                    Debug.LogError("Error: Unable to find the the Show method of the ColorPicker type. Please email support@vendor.example with your Unity version.");
                    return;
                }
                isUnity2019_3 = true;
            }

            if (isUnity2019_3) {
                showMethodInfo.Invoke(null, new object[] { onColorChange, color, false, false, true } );
            } else {
                showMethodInfo.Invoke(null, new object[] { onColorChange, color, false, false } );
            }
        }
    }
}
