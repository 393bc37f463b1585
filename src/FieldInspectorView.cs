using Opsive.Shared.Editor.UIElements.Controls;
using Opsive.Shared.Editor.UIElements.Controls.Attributes;
using Opsive.Shared.Editor.UIElements.Controls.Types;
using Opsive.Shared.Editor.Utility;
using Opsive.Shared.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using UnityEditor;
using UnityEngine;
using UnityEngine.UIElements;
using Object = UnityEngine.Object;
using EditorUtility = Opsive.Shared.Editor.Utility.EditorUtility;

namespace Opsive.Shared.Editor.UIElements
{
    /// <summary>
    /// Generates the inspector down the inspector chain.
    /// </summary>
    public static class FieldInspectorView
    {
        /// <summary>
        /// Guards against infinite recursion in nested objects. Each entry combines the hash of the
        /// field type's full name with the hash of the label. It is added before a nested object's
        /// members are drawn and removed afterwards, so it only holds the types currently being
        /// drawn along one path.
        /// </summary>
        private static HashSet<long> s_DrawnObjects = new HashSet<long>();

        /// <summary>
        /// Creates a custom inspector view.
        /// </summary>
        /// <param name="unityObject">The Unity object that the field exists on.</param>
        /// <param name="target">The Object to inspect.</param>
        /// <param name="visibility">The visibility field at which fields should be drawn.</param>
        /// <param name="container">The container which should contain the custom views.</param>
        /// <param name="onChangeEvent">Callback event when a change has been made.</param>
        /// <param name="serializedProperty">An optional serializedProperty for child lookups.</param>
        /// <param name="onValidateChange">A function to determine if the change is valid. The function parameters are the field getting modified and the value it is getting modified to.</param>
        /// <param name="searchBaseTypes">Should the base types be searched?</param>
        /// <param name="onResizeEvent">Callback event when the inspector has been resized.</param>
        /// <param name="widthAdjustment">Determines how the Label adjusts its width.</param>
        /// <param name="ignoredFieldNames">A list of fields which shouldn't be drawn.</param>
        /// <param name="userData">The object which should be passed to the label's tooltip guid.</param>
        public static void AddFields(Object unityObject, object target, MemberVisibility visibility, VisualElement container, Action<object> onChangeEvent, SerializedProperty serializedProperty = null, Func<FieldInfo, object, bool> onValidateChange = null, bool searchBaseTypes = false, Action onResizeEvent = null, LabelControl.WidthAdjustment widthAdjustment = LabelControl.WidthAdjustment.None, HashSet<string> ignoredFieldNames = null, object userData = null)
        {
            // Elements are appended straight to the container in the order they are created.
            AddFields(unityObject, target, visibility, container, (element, field) => container.Add(element), onChangeEvent, serializedProperty, onValidateChange, searchBaseTypes, onResizeEvent, widthAdjustment, ignoredFieldNames, userData);
        }

        /// <summary>
        /// Creates a custom inspector view.
        /// </summary>
        /// <param name="unityObject">The Unity object that the field exists on.</param>
        /// <param name="target">The Object to inspect.</param>
        /// <param name="visibility">The visibility field at which fields should be drawn.</param>
        /// <param name="container">The container which should contain the custom views.</param>
        /// <param name="onChangeEvent">Callback event when a change has been made.</param>
        /// <param name="serializedProperty">An optional serializedProperty for child lookups.</param>
        /// <param name="onValidateChange">A function to determine if the change is valid. The function parameters are the field getting modified and the value it is getting modified to.</param>
        /// <param name="searchBaseTypes">Should the base types be searched?</param>
        /// <param name="onResizeEvent">Callback event when the inspector has been resized.</param>
        /// <param name="adjustWidth">Should the label adjust the width?</param>
        [Obsolete("The adjustWidth parameter has been deprecated. Use LabelControler.WidthAdjustment instead.")]
        public static void AddFields(Object unityObject, object target, MemberVisibility visibility, VisualElement container, Action<object> onChangeEvent, SerializedProperty serializedProperty, Func<FieldInfo, object, bool> onValidateChange, bool searchBaseTypes, Action onResizeEvent, bool adjustWidth)
        {
            // Maps the old boolean onto the enum: true becomes UnityDefault and false becomes
            // None. Ignored field names and user data are not forwarded by this overload.
            AddFields(unityObject, target, visibility, container, (element, field) => container.Add(element), onChangeEvent, serializedProperty, onValidateChange, searchBaseTypes, onResizeEvent, adjustWidth ? LabelControl.WidthAdjustment.UnityDefault : LabelControl.WidthAdjustment.None);
        }

        /// <summary>
        /// Creates a custom inspector view.
        /// </summary>
        /// <param name="unityObject">The Unity object that the field exists on.</param>
        /// <param name="target">The Object to inspect.</param>
        /// <param name="visibility">The visibility field at which fields should be drawn.</param>
        /// <param name="container">The container which should contain the custom views.</param>
        /// <param name="onAddElement">Callback event when an element has been created.</param>
        /// <param name="onChangeEvent">Callback event when a change has been made.</param>
        /// <param name="serializedProperty">An optional serializedProperty for child lookups.</param>
        /// <param name="onValidateChange">A function to determine if the change is valid. The function parameters are the field getting modified and the value it is getting modified to.</param>
        /// <param name="searchBaseTypes">Should the base types be searched?</param>
        /// <param name="onResizeEvent">Callback event when the inspector has been resized.</param>
        /// <param name="widthAdjustment">Determines how the Label adjusts its width.</param>
        /// <param name="ignoredFieldNames">A list of fields which shouldn't be drawn.</param>
        /// <param name="userData">The object which should be passed to the label's tooltip guid.</param>
        public static void AddFields(Object unityObject, object target, MemberVisibility visibility, VisualElement container, Action<VisualElement, FieldInfo> onAddElement, Action<object> onChangeEvent, SerializedProperty serializedProperty = null, Func<FieldInfo, object, bool> onValidateChange = null, bool searchBaseTypes = false, Action onResizeEvent = null, LabelControl.WidthAdjustment widthAdjustment = LabelControl.WidthAdjustment.None, HashSet<string> ignoredFieldNames = null, object userData = null)
        {
            // A null target has no fields to reflect over and no type to look up a control for.
            if (target == null) {
                return;
            }

            // The target might be able to be drawn without iterating through the fields.
            if (AddTypeControl(unityObject, target, null, serializedProperty, -1, target.GetType(), string.Empty, string.Empty, LabelControl.WidthAdjustment.None, target, container,  searchBaseTypes, onAddElement, (value) => {
                // The validator receives a null field because the change replaces the whole target
                // rather than one member.
                if (onValidateChange != null && !onValidateChange(null, value)) {
                    return false;
                }
                onChangeEvent?.Invoke(value);
                return true;
            }, onResizeEvent, userData)) {
                return;
            }

            // Count the number of types within the inheritence tree.
            var count = 1;
            var baseType = target.GetType();
            while (baseType != typeof(object)) {
                count++;
                baseType = baseType.BaseType;
            }

            // Create a list of all types within the inheritance tree.
            var inheritedTypes = new Type[count - 1];
            // The counter is reused as the write index into the array.
            count = 0;

            baseType = target.GetType();
            while (baseType != typeof(object)) {
                inheritedTypes[count] = baseType;
                count++;
                baseType = baseType.BaseType;
            }

            // Use reflection to inspect each field in each inheritance tree.
            var fieldFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            // One SerializedObject is shared by every top-level field lookup. When a
            // serializedProperty is given, lookups go through it instead.
            var serializedObject = unityObject != null ? new SerializedObject(unityObject) : null;

            // Walks from the most basic type to the most derived, so base class fields are drawn
            // above subclass fields.
            for (int i = inheritedTypes.Length - 1; i >= 0; --i) {
                var fields = inheritedTypes[i].GetFields(fieldFlags);
                for (int j = 0; j < fields.Length; ++j) {

                    // Do not draw the element if it should not be drawn.
                    var field = fields[j];
                    // In Public mode, private and protected fields are shown only when marked
                    // SerializeField. Internal fields are not filtered by this check.
                    if (visibility == MemberVisibility.Public && (field.IsPrivate || field.IsFamily) &&
                                TypeUtility.GetAttribute(field, typeof(SerializeField)) == null) {
                        continue;
                    }
                    if (TypeUtility.GetAttribute(field, typeof(HideInInspector)) != null) {
                        continue;
                    }
                    if (ignoredFieldNames != null && ignoredFieldNames.Contains(field.Name)) {
                        continue;
                    }

                    // Draw the field.
                    var property = serializedProperty == null ? serializedObject?.FindProperty(field.Name) : serializedProperty.FindPropertyRelative(field.Name);
                    AddField(unityObject, target, field, property, onAddElement, onChangeEvent, onValidateChange, container, searchBaseTypes, onResizeEvent, widthAdjustment, ignoredFieldNames, userData);
                }
            }
        }

        /// <summary>
        /// Creates a custom inspector view.
        /// </summary>
        /// <param name="unityObject">The Unity object that the field exists on.</param>
        /// <param name="fieldName">The name of the field.</param>
        /// <param name="container">The container which should contain the custom views.</param>
        public static void AddField(Object unityObject, string fieldName, VisualElement container)
        {
            // Without a custom callback, a change to a Unity object only marks it dirty so the
            // editor saves it.
            AddField(unityObject, unityObject, fieldName, container, (o) => {
                if (o is Object uo) {
                    EditorUtility.SetDirty(uo);
                }
            });
        }

        /// <summary>
        /// Creates a custom inspector view.
        /// </summary>
        /// <param name="unityObject">The Unity object that the field exists on.</param>
        /// <param name="target">The object that the field belongs to.</param>
        /// <param name="fieldName">The name of the field.</param>
        /// <param name="container">The container which should contain the custom views.</param>
        /// <param name="onChangeEvent">An event that is sent when an object value/reference has changed.</param>
        /// <param name="onValidateChange">A function to determine if the change is valid. The function parameters are the field getting modified and the value it is getting modified to.</param>
        /// <param name="searchBaseTypes">Should the base types be searched?</param>
        /// <param name="onResizeEvent">An event which is sent when the inspector has been resized.</param>
        /// <param name="widthAdjustment">Determines how the Label adjusts its width.</param>
        /// <param name="ignoredFieldNames">A list of fields which shouldn't be drawn.</param>
        /// <param name="serializedProperty">An optional serializedProperty for child lookups.</param>
        /// <param name="userData">The object which should be passed to the label's tooltip guid.</param>
        public static void AddField(Object unityObject, object target, string fieldName, VisualElement container, Action<object> onChangeEvent = null, Func<FieldInfo, object, bool> onValidateChange = null, bool searchBaseTypes = false, Action onResizeEvent = null, LabelControl.WidthAdjustment widthAdjustment = LabelControl.WidthAdjustment.UnityDefault, HashSet<string> ignoredFieldNames = null, SerializedProperty serializedProperty = null, object userData = null)
        {
            // The FieldInfo argument of the add callback is unused here; every element goes
            // straight into the container.
            AddField(unityObject, target, fieldName, (element, addField) => container.Add(element), onChangeEvent, onValidateChange, searchBaseTypes, container, onResizeEvent, widthAdjustment, ignoredFieldNames, serializedProperty, userData);
        }

        /// <summary>
        /// Creates a custom inspector view.
        /// </summary>
        /// <param name="unityObject">The Unity object that the field exists on.</param>
        /// <param name="target">The object that the field belongs to.</param>
        /// <param name="fieldName">The name of the field.</param>
        /// <param name="onAddElement">Callback event when an element has been created.</param>
        /// <param name="onChangeEvent">An event that is sent when an object value/reference has changed.</param>
        /// <param name="onValidateChange">A function to determine if the change is valid. The function parameters are the field getting modified and the value it is getting modified to.</param>
        /// <param name="searchBaseTypes">Should the base types be searched?</param>
        /// <param name="container">An optional container which could have other elements added to it.</param>
        /// <param name="onResizeEvent">An event which is sent when the inspector has been resized.</param>
        /// <param name="widthAdjustment">Determines how the Label adjusts its width.</param>
        /// <param name="ignoredFieldNames">A list of fields which shouldn't be drawn.</param>
        /// <param name="serializedProperty">An optional serializedProperty for child lookups.</param>
        /// <param name="userData">The object which should be passed to the label's tooltip guid.</param>
        public static void AddField(Object unityObject, object target, string fieldName, Action<VisualElement, FieldInfo> onAddElement, Action<object> onChangeEvent = null, Func<FieldInfo, object, bool> onValidateChange = null, bool searchBaseTypes = false, VisualElement container = null, Action onResizeEvent = null, LabelControl.WidthAdjustment widthAdjustment = LabelControl.WidthAdjustment.UnityDefault, HashSet<string> ignoredFieldNames = null, SerializedProperty serializedProperty = null, object userData = null)
        {
            if (target == null) {
                return;
            }

            // Find the field.
            var targetType = target.GetType();
            FieldInfo field;
            // Search the inheritance tree if the field doesn't exist.
            do {
                field = targetType.GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                targetType = targetType.BaseType;
            } while (searchBaseTypes && targetType != typeof(object) && targetType != null && field == null);

            // An unknown name is silently ignored.
            if (field == null) {
                return;
            }

            // Draw the field.
            var serializedObject = unityObject == null ? null : new SerializedObject(unityObject);
            // An explicitly passed property takes priority over a lookup by field name on the
            // object.
            AddField(unityObject, target, field, serializedProperty ?? serializedObject?.FindProperty(field.Name), onAddElement, onChangeEvent, onValidateChange, container, searchBaseTypes, onResizeEvent, widthAdjustment, ignoredFieldNames, userData);
        }

        /// <summary>
        /// Creates a custom inspector view.
        /// </summary>
        /// <param name="unityObject">The Unity object that the field exists on.</param>
        /// <param name="target">The object that the field belongs to.</param>
        /// <param name="field">The field which is being created.</param>
        /// <param name="serializedProperty">The SerializedProperty which is linked to the field.</param>
        /// <param name="onAddElement">Callback event when an element has been created.</param>
        /// <param name="onChangeEvent">An event that is sent when an object value/reference has changed.</param>
        /// <param name="onValidateChange">A function to determine if the change is valid. The function parameters are the field getting modified and the value it is getting modified to.</param>
        /// <param name="container">An optional container which could have other elements added to it.</param>
        /// <param name="searchBaseTypes">Should the base types be searched?</param>
        /// <param name="onResizeEvent">An event which is sent when the inspector has been resized.</param>
        /// <param name="widthAdjustment">Determines how the Label adjusts its width.</param>
        /// <param name="ignoredFieldNames">A list of fields which shouldn't be drawn.</param>
        /// <param name="userData">The object which should be passed to the label's tooltip guid.</param>
        public static void AddField(Object unityObject, object target, FieldInfo field, SerializedProperty serializedProperty, Action<VisualElement, FieldInfo> onAddElement, Action<object> onChangeEvent, Func<FieldInfo, object, bool> onValidateChange = null, VisualElement container = null, bool searchBaseTypes = false, Action onResizeEvent = null, LabelControl.WidthAdjustment widthAdjustment = LabelControl.WidthAdjustment.UnityDefault, HashSet<string> ignoredFieldNames = null, object userData = null)
        {
            var label = ObjectNames.NicifyVariableName(field.Name);
            var tooltip = EditorUtility.GetTooltip(field);

            // The array index of -1 marks the field itself rather than an element of a collection.
            AddField(new InspectorInput {
                UnityObject = unityObject,
                Target = target,
                Field = field,
                SerializedProperty = serializedProperty,
                ArrayIndex = -1,
                FieldType = field.FieldType,
                Label = label,
                Tooltip = tooltip,
                WidthAdjustment = widthAdjustment,
                Container = container,
                Value = field.GetValue(target),
                OnAddElement = onAddElement,
                OnChangeEvent = value => {
                    // A rejected value is dropped before anything is recorded or written, so no
                    // undo step is created for it.
                    if (onValidateChange != null && !onValidateChange(field, value)) {
                        return;
                    }

                    if (unityObject != null) {
                        // Recorded before SetValue so the undo step captures the value prior to
                        // the change.
                        Undo.RecordObject(unityObject, "Change " + ObjectNames.NicifyVariableName(field.Name));
                    }
                    // Writes through reflection on the target, which may be a nested plain object
                    // rather than the Unity object.
                    field.SetValue(target, value);
                    if (serializedProperty != null) {
                        // Applies and then refreshes, keeping the serialized copy in step with the
                        // value just written by reflection.
                        serializedProperty.serializedObject.ApplyModifiedProperties();
                        serializedProperty.serializedObject.Update();
                    }
                    // Listeners receive the owning target, not the new field value. Parent
                    // collections and objects rely on this to propagate the whole changed object
                    // upward.
                    onChangeEvent?.Invoke(target);
                },
                OnValidateChange = onValidateChange,
                SearchBaseTypes = searchBaseTypes,
                OnResizeEvent = () => { onResizeEvent?.Invoke(); },
                IgnoredFieldNames = ignoredFieldNames,
                UserData = userData
            });
        }

        /// <summary>
        /// Creates a custom inspector view.
        /// </summary>
        /// <param name="unityObject">The Unity object that the field exists on.</param>
        /// <param name="target">The object that the field belongs to.</param>
        /// <param name="field">The field which is being created.</param>
        /// <param name="serializedProperty">The SerializedProperty which is linked with the field.</param>
        /// <param name="arrayIndex">If the object is an array, the index within the array.</param>
        /// <param name="fieldType">The Type of the field.</param>
        /// <param name="label">The label of the field.</param>
        /// <param name="tooltip">The tooltip of the field.</param>
        /// <param name="widthAdjustment">Determines how the Label adjusts its width.</param>
        /// <param name="value">The value of the field.</param>
        /// <param name="container">An optional container which could have other elements added to it.</param>
        /// <param name="onChangeEvent">An event that is sent when an object value/reference has changed.</param>
        /// <param name="onValidateChange">A function to determine if the change is valid. The function parameters are the field getting modified and the value it is getting modified to.</param>
        /// <param name="searchBaseTypes">Should the base types be searched?</param>
        /// <param name="onResizeEvent">An event which is sent when the inspector has been resized.</param>
        /// <param name="ignoredFieldNames">A list of fields which shouldn't be drawn.</param>
        /// <param name="userData">The object which should be passed to the label's tooltip guid.</param>
        public static void AddField(Object unityObject, object target, FieldInfo field, SerializedProperty serializedProperty, int arrayIndex, Type fieldType, string label, string tooltip, LabelControl.WidthAdjustment widthAdjustment, object value, VisualElement container, Action<object> onChangeEvent, Func<FieldInfo, object, bool> onValidateChange = null, bool searchBaseTypes = false, Action onResizeEvent = null, HashSet<string> ignoredFieldNames = null, object userData = null)
        {
            // New elements are added directly to the given container. The container is captured by
            // the callback rather than stored on the input.
            AddField(new InspectorInput {
                UnityObject = unityObject,
                Target = target,
                Field = field,
                SerializedProperty = serializedProperty,
                ArrayIndex = arrayIndex,
                FieldType = fieldType,
                Label = label,
                Tooltip = tooltip,
                WidthAdjustment = widthAdjustment,
                Value = value,
                OnAddElement = (element, addField) => container.Add(element),
                OnChangeEvent = onChangeEvent,
                OnValidateChange = onValidateChange,
                SearchBaseTypes = searchBaseTypes,
                OnResizeEvent = onResizeEvent,
                IgnoredFieldNames = ignoredFieldNames,
                UserData = userData
            });
        }

        /// <summary>
        /// Adds the specified field to the input.
        /// </summary>
        /// <param name="input">The field information.</param>
        public static void AddField(InspectorInput input)
        {
            // An optional attribute may exist which is responsible for creating the UIElement.
            if (AddAttributeControl(input.UnityObject, input.Target, input.Field, input.ArrayIndex, input.Label, input.Tooltip, input.WidthAdjustment, input.Value, input.Container, input.OnAddElement, changedValue => {
                // Returning false tells the control that the value was rejected.
                if (input.OnValidateChange != null && !input.OnValidateChange(input.Field, changedValue)) {
                    return false;
                }

                input.OnChangeEvent?.Invoke(changedValue);
                return true;
            }, input.UserData)) {
                return;
            }

            // A custom type control may exist which is responsible for drawing the object object.
            if (AddTypeControl(input.UnityObject, input.Target, input.Field, input.SerializedProperty, input.ArrayIndex,
                       input.FieldType, input.Label, input.Tooltip, input.WidthAdjustment, input.Value, input.Container, true,
                       input.OnAddElement, changedValue => {
                           if (input.OnValidateChange != null && !input.OnValidateChange(input.Field, changedValue)) {
                               return false;
                           }

                           input.OnChangeEvent?.Invoke(changedValue);
                           return true;
                       }, input.OnResizeEvent, input.UserData)) {
                return;
            }

            // The two different types of objects draw differently.
            if (typeof(IList).IsAssignableFrom(input.FieldType) && input.FieldType != typeof(IList)) {
                AddIListField(input);
            } else {
                AddSingleField(input);
            }
        }

        /// <summary>
        /// Draws the object field for a collection object.
        /// </summary>
        /// <param name="input">The field information.</param>
        private static void AddIListField(InspectorInput input)
        {
            IList list;
            var elementType = Serializer.GetElementType(input.FieldType, false);
            // A null collection is replaced by an empty one of the matching kind so the size field
            // and drag-and-drop have something to work on. It is written back to the field only
            // when a change is made.
            if (input.Value == null) {
                if (input.FieldType.IsArray) {
                    list = Array.CreateInstance(elementType, 0);
                } else if (input.FieldType.IsGenericType) {
                    list = Activator.CreateInstance(typeof(List<>).MakeGenericType(new[] { elementType }), true) as IList;
                } else {
                    list = Activator.CreateInstance(input.FieldType, true) as IList;
                }
            } else {
                list = (IList)input.Value;
            }

            // Create a new foldout Element which will contain each element.
            var foldout = new Foldout(){text = input.Label};
            foldout.tooltip = input.Tooltip;
            // A short left margin will take up less space but must exist for foldout control clicking.
            var toggleField = typeof(Foldout).GetField("m_Toggle", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (toggleField != null) {
                (toggleField.GetValue(foldout) as Toggle).style.marginLeft = 0;
            }
            
            // Restores the saved expanded state before the foldout is added, so it opens in its
            // remembered state.
            PersistFoldout(foldout, input.UnityObject, input.Target, input.Field, input.OnResizeEvent);
            input.OnAddElement(foldout, input.Field);

            // Add a way to view the number of elements.
            var sizeField = new IntegerField("Size", 1000);
            sizeField.isDelayed = true;
            sizeField.value = list.Count;
            Action<object> onBindingUpdateEvent = newValue => {
                // A collection set or resized in code replaces the one that the callbacks change,
                // and its size and rows are shown. A null collection in the data is shown as size 0.
                if (newValue == list && list.Count == sizeField.value) {
                    return;
                }
                list = newValue as IList ?? ResizeList(list, input.FieldType, elementType, 0);
                sizeField.SetValueWithoutNotify(list.Count);
                AddListElements(input, list, elementType, foldout, sizeField);
            };
            // Bindings live only while the field is attached to a panel. This stops detached
            // inspectors from receiving updates and stops the binding list from growing.
            sizeField.RegisterCallback<AttachToPanelEvent>(c => {
                BindingUpdater.AddBinding(input.Field, -1, input.Target, onBindingUpdateEvent);
            });
            sizeField.RegisterCallback<DetachFromPanelEvent>(c => {
                BindingUpdater.RemoveBinding(onBindingUpdateEvent);
            });

            // Drag-and-drop is only offered when the element type is a Unity object, since only
            // those can come from the editor's drag selection.
            if (typeof(Object).IsAssignableFrom(elementType)) {
                foldout.RegisterCallback<DragUpdatedEvent>(evt =>
                {
                    DragAndDrop.visualMode = DragAndDropVisualMode.Copy;
                });
                foldout.RegisterCallback<DragPerformEvent>((evt) =>
                {
                    if (DragAndDrop.objectReferences != null && DragAndDrop.objectReferences.Length > 0)
                    {
                        // The old length is captured before resizing because the dropped objects
                        // are written starting at that index.
                        var oldLength = list.Count;
                        // Include all objects that can be added to the collection.
                        var objectCount = 0;
                        // The valid objects are counted first so the collection is resized only
                        // once. For example, with 3 existing elements and a drop of 2 matching
                        // objects and 1 non-matching object, the size becomes 5 and the matching
                        // objects go to indices 3 and 4.
                        for (int i = 0; i < DragAndDrop.objectReferences.Length; ++i)
                        {
                            // Null references and objects not assignable to the element type are
                            // skipped. This test must match the one in the fill loop below, or the
                            // indices would be off.
                            if (DragAndDrop.objectReferences[i] == null || !elementType.IsAssignableFrom(DragAndDrop.objectReferences[i].GetType()))
                            {
                                continue;
                            }
                            objectCount++;
                        }
                        if (objectCount > 0)
                        {
                            // ResizeList returns a new collection, so the captured variable is
                            // replaced and every later closure sees the new one.
                            list = ResizeList(list, input.FieldType, elementType, list.Count + objectCount);
                            sizeField.value = oldLength + objectCount;
                            int index = 0;
                            for (int i = 0; i < DragAndDrop.objectReferences.Length; ++i)
                            {
                                if (DragAndDrop.objectReferences[i] == null || !elementType.IsAssignableFrom(DragAndDrop.objectReferences[i].GetType()))
                                {
                                    continue;
                                }
                                list[oldLength + index] = DragAndDrop.objectReferences[i];
                                index++;
                            }
                            input.OnChangeEvent?.Invoke(list);
                            // The element rows are rebuilt so the new entries get their own
                            // controls.
                            AddListElements(input, list, elementType, foldout, sizeField);
                            input.OnResizeEvent?.Invoke();
                        }
                    }
                });
            }

            // The rows report a changed copy of the list, which replaces the list that the size field
            // and drag and drop change.
            var onChangeEvent = input.OnChangeEvent;
            input.OnChangeEvent = changedList => {
                list = (IList)changedList;
                onChangeEvent?.Invoke(changedList);
            };
            AddListElements(input, list, elementType, foldout, sizeField);

            // AddListElements will be called whenever the inspector window is modified.
            sizeField.RegisterValueChangedCallback(c => {
                // Negative sizes are reset to 0 without firing another change, and the collection
                // is emptied as for a size of 0.
                if (c.newValue < 0) {
                    sizeField.SetValueWithoutNotify(0);
                }

                // The list is reassigned because ResizeList never changes the existing collection
                // in place.
                list = ResizeList(list, input.FieldType, elementType, Math.Max(c.newValue, 0));
                // The parent receives the new collection instance, which replaces the field value.
                input.OnChangeEvent(list);
                input.OnResizeEvent?.Invoke();

                AddListElements(input, list, elementType, foldout, sizeField);
            });
        }

        /// <summary>
        /// Draws the field for each element in the collection.
        /// </summary>
        /// <param name="input">The field information.</param>
        /// <param name="list">The list of elements within the array.</param>
        /// <param name="elementType">The type of the elements within the array.</param>
        /// <param name="foldout">The VisualElement that the fields should be drawn on.</param>
        /// <param name="sizeField">The field which shows how many elements there are within the collection.</param>
        private static void AddListElements(InspectorInput input, IList list, Type elementType, VisualElement foldout, VisualElement sizeField)
        {
            // Clear the elements.
            foldout.Clear();
            foldout.Add(sizeField);

            for (int i = 0; i < list.Count; ++i) {
                // The element will be null if the collection was resized with new elements.
                if (list[i] == null && !typeof(Object).IsAssignableFrom(elementType) && elementType != typeof(string) && !elementType.IsInterface && !elementType.IsAbstract) {
                    list[i] = Activator.CreateInstance(elementType);
                }

                // A per-iteration copy of the index for the closure. Capturing i directly would
                // make every callback write to the final value of i.
                var elementIndex = i;
                // An element edit is validated and reported as a copy of the list holding the new
                // value, so a refused edit leaves the list as it was and the parent records the
                // list for undo before it changes.
                Func<object, IList> withElement = changedValue => {
                    var changedList = ResizeList(list, input.FieldType, elementType, list.Count);
                    changedList[elementIndex] = changedValue;
                    return changedList;
                };
                // Each element reuses the parent field, so attribute and type controls see the
                // collection's field together with the ArrayIndex.
                AddField(new InspectorInput {
                    UnityObject = input.UnityObject,
                    Target = input.Target,
                    Field = input.Field,
                    SerializedProperty = input.SerializedProperty?.GetArrayElementAtIndex(i),
                    ArrayIndex = i,
                    FieldType = elementType,
                    Label = $"Element {i}",
                    Tooltip = input.Tooltip,
                    WidthAdjustment = input.WidthAdjustment,
                    Value = list[i],
                    Container = input.Container,
                    OnAddElement = (element, field) => foldout.Add(element),
                    OnChangeEvent = changedValue => {
                        // The whole list is reported upward, since the field holds the collection
                        // rather than the element. The copy becomes the list that the rows change.
                        list = withElement(changedValue);
                        input.OnChangeEvent(list);
                    },
                    // The element's value is validated, and for the list's own field the list that
                    // holds it too; the fields of a nested element with their own values only.
                    OnValidateChange = input.OnValidateChange == null ? null : (field, changedValue) => input.OnValidateChange(field, changedValue) && (field != input.Field || input.OnValidateChange(field, withElement(changedValue))),
                    SearchBaseTypes = input.SearchBaseTypes,
                    OnResizeEvent = input.OnResizeEvent,
                    IgnoredFieldNames = input.IgnoredFieldNames,
                    UserData = input.UserData
                });
            }
        }

        /// <summary>
        /// The list has been resized.
        /// </summary>
        /// <param name="list">The list of elements within the array.</param>
        /// <param name="fieldType">The type of field.</param>
        /// <param name="elementType">The type of the elements within the array.</param>
        /// <param name="newSize">The new size of the collection.</param>
        /// <returns>The new collection.</returns>
        private static IList ResizeList(IList list, Type fieldType, Type elementType, int newSize)
        {
            // Adding or subtracting elements from an existing collection is tedious. Create a new array and then set the value from the old object.
            // The first field may be null if being resized on the chance that there isn't an element. It can still be used as a template.
            var newArray = Array.CreateInstance(elementType, newSize);
            // Tracks the last index that exists in the old list. Once the new size passes the old
            // count, it stays at the last existing element, and that element is used as the
            // template for the new slots.
            var templateIndex = -1;
            for (int i = 0; i < newSize; ++i) {
                if (i < list.Count) {
                    templateIndex = i;
                }
                // An empty source list leaves the new array at its defaults (null for reference
                // types) because there is no template to copy.
                if (templateIndex == -1) {
                    break;
                }
                // The new element might not be null if the collection is a string.
                var newElement = list[templateIndex];
                // New slots get a fresh instance of the template's runtime type, so subclasses are
                // preserved. Unity objects and strings are shared by reference instead, and a null
                // template leaves the new slots null. For example, growing [a, b] to 4 adds two
                // new instances of b's type.
                if (i >= list.Count && newElement != null && !typeof(Object).IsAssignableFrom(elementType) && !typeof(string).IsAssignableFrom(elementType)) {
                    newElement = Activator.CreateInstance(newElement.GetType(), true);
                }
                newArray.SetValue(newElement, i);
            }

            // Force the field to use the first element value.
            if (fieldType.IsArray) {
                // Arrays use the new array directly. Other collections are rebuilt element by
                // element into a new instance.
                list = newArray;
            } else {
                if (fieldType.IsGenericType) {
                    // Generic collections are rebuilt as List<T> of the element type, not as the
                    // field's own generic type.
                    list = Activator.CreateInstance(typeof(List<>).MakeGenericType(new[] { elementType }), true) as IList;
                } else {
                    list = Activator.CreateInstance(fieldType, true) as IList;
                }
                for (int i = 0; i < newArray.Length; ++i) {
                    list.Add(newArray.GetValue(i));
                }
            }
            return list;
        }

        /// <summary>
        /// Draws the object field for a single object.
        /// </summary>
        /// <param name="input">The field information.</param>
        private static void AddSingleField(InspectorInput input)
        {
            // Only classes, interfaces and non-primitive value types will be drawn.
            if (!(input.FieldType.IsClass || (input.FieldType.IsValueType && !input.FieldType.IsPrimitive) || input.FieldType.IsInterface)) {
                return;
            }
            // Delegates can't be directly drawn. They will have to be controlled through a type control.
            if (typeof(Delegate).IsAssignableFrom(input.FieldType)) {
                return;
            }
            // If the field has been already declared it shouldn't be declared again else it is possible to infinitely draw the same field.
            var drawnObjectKey = Serialization.StringHash(input.FieldType.FullName) + Serialization.StringHash(input.Label);
            // The same type and label is already being drawn further up this path, so drawing it
            // again would recurse without end.
            if (s_DrawnObjects.Contains(drawnObjectKey)) {
                return;
            }
            // A new instance should be created if the field doesn't exist.
            if (input.Value == null && !typeof(Object).IsAssignableFrom(input.FieldType)) {
                // A parameterless constructor is preferred. Otherwise the object is created
                // without running any constructor, so its fields keep default values. Abstract
                // types stay null, and the AddFields call below then draws nothing.
                if (input.FieldType.GetConstructor(Type.EmptyTypes) != null) {
                    input.Value = Activator.CreateInstance(input.FieldType, true);
                } else if (!input.FieldType.IsAbstract) {
                    input.Value = FormatterServices.GetUninitializedObject(input.FieldType);
                }
            }
            // Create a new foldout Element which will contain each element.
            var foldout = new Foldout(){text = input.Label};
            foldout.tooltip = input.Tooltip;
            // The foldout is added even when the value is still null.
            PersistFoldout(foldout, input.UnityObject, input.Target, input.Field, input.OnResizeEvent);
            input.OnAddElement(foldout, input.Field);

            // Draw each member of the class.
            s_DrawnObjects.Add(drawnObjectKey);
            // Nested members are always filtered by public or serialized visibility, whatever
            // visibility the caller used.
            AddFields(input.UnityObject, input.Value, MemberVisibility.Public, foldout, input.OnChangeEvent, input.SerializedProperty, input.OnValidateChange, input.SearchBaseTypes, input.OnResizeEvent, input.WidthAdjustment, input.IgnoredFieldNames, input.UserData);
            s_DrawnObjects.Remove(drawnObjectKey);
        }

        /// <summary>
        /// An optional attribute may exist which is responsible for creating the UIElement.
        /// </summary>
        /// <param name="unityObject">The Unity object that the field exists on.</param>
        /// <param name="target">The Object to inspect.</param>
        /// <param name="field">The field which is being displayed.</param>
        /// <param name="arrayIndex">If the object is an array, the index within the array.</param>
        /// <param name="label">The label of the field.</param>
        /// <param name="tooltip">The tooltip of the field.</param>
        /// <param name="widthAdjustment">Determines how the Label adjusts its width.</param>
        /// <param name="value">The value of the field.</param>
        /// <param name="container"> An optional parent container for any setup.</param>
        /// <param name="onAddElement">Callback event when an added to the container.</param>
        /// <param name="onChangeEvent">A function to determine if the change is valid. The function parameters are the value that will change.</param>
        /// <param name="userData">The object which should be passed to the label's tooltip guid.</param>
        /// <returns>True if the attribute control was added.</returns>
        private static bool AddAttributeControl(Object unityObject, object target, FieldInfo field, int arrayIndex, string label, string tooltip, LabelControl.WidthAdjustment widthAdjustment, object value, VisualElement container, Action<VisualElement, FieldInfo> onAddElement, Func<object, bool> onChangeEvent, object userData)
        {
            // With no field, as when the whole target is drawn, there are no attributes to look
            // up.
            if (field != null) {
                var attributeControls = ControlUtility.FindAttributeControls(field);
                if (attributeControls != null) {
                    for (int i = 0; i < attributeControls.Count; ++i) {
                        var attributeControl = attributeControls[i].GetAttributeControl(new AttributeControlBase.AttributeControlInput
                        {
                            UnityObject = unityObject,
                            Target = target,
                            Field = field,
                            ArrayIndex = arrayIndex,
                            Label = label,
                            Tooltip = tooltip,
                            WidthAdjustment = widthAdjustment,
                            Value = value,
                            OnChangeEvent = onChangeEvent,
                            Container = container,
                            UserData = userData,
                        });
                        // A control may return no element and still claim the field through
                        // OverrideTypeControl.
                        if (attributeControl != null) {
                            onAddElement(attributeControl, field);
                        }
                        // Stops at the first attribute control that overrides the type control.
                        // Controls before it may already have added elements. If none overrides,
                        // false is returned and the normal drawing also runs.
                        if (attributeControls[i].OverrideTypeControl) {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// A custom type control may exist which is responsible for drawing the object object.
        /// </summary>
        /// <param name="unityObject">The Unity object that the field exists on.</param>
        /// <param name="target">The Object to inspect.</param>
        /// <param name="field">The field which the type control is linked to.</param>
        /// <param name="serializedProperty">The SerializedProperty which is linked to the field.</param>
        /// <param name="arrayIndex">If the object is an array, the index within the array.</param>
        /// <param name="type">The Type of the control.</param>
        /// <param name="label">The label of the control.</param>
        /// <param name="tooltip">The tooltip of the control.</param>
        /// <param name="widthAdjustment">Determines how the Label adjusts its width.</param>
        /// <param name="value">The value of the field.</param>
        /// <param name="container">An optional container which could have other elements added to it.</param>
        /// <param name="searchBaseTypes">Should the base types be searched?</param>
        /// <param name="onAddElement">Callback event when an element has been created.</param>
        /// <param name="onChangeEvent">Callback event when an element has changed.</param>
        /// <param name="onResizeEvent">An event which is sent when the inspector has been resized.</param>
        /// <param name="userData">The object which should be passed to the label's tooltip guid.</param>
        /// <returns>True if the type control was added.</returns>
        private static bool AddTypeControl(Object unityObject, object target, FieldInfo field, SerializedProperty serializedProperty, int arrayIndex, Type type, string label, string tooltip, LabelControl.WidthAdjustment widthAdjustment, object value, VisualElement container, bool searchBaseTypes, Action<VisualElement, FieldInfo> onAddElement, Func<object, bool> onChangeEvent, Action onResizeEvent, object userData)
        {
            // The last argument tells the lookup whether the control is for a field or for a whole
            // target.
            var typeControl = ControlUtility.FindTypeControl(type, searchBaseTypes, true, field != null);
            if (typeControl != null) {
                var element = typeControl.GetTypeControl(new TypeControlBase.TypeControlInput(){
                    UnityObject = unityObject, Target = target, Field = field, SerializedProperty = serializedProperty,
                    ArrayIndex = arrayIndex, Type = type, Label = label, Tooltip = tooltip,
                    WidthAdjustment = widthAdjustment, Value = value, Container = container, OnChangeEvent = onChangeEvent,
                    OnResizeEvent = onResizeEvent, UserData = userData});
                // A type control counts as handled only when it actually produced an element.
                // Otherwise drawing falls through to the default path.
                if (element != null) {
                    onAddElement(element, field);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Persists the foldout changes so the foldouts will remain collapsed or expanded when the value has changed.
        /// </summary>
        /// <param name="foldout">The foldout that should persist.</param>
        /// <param name="unityObject">The Unity object that the field exists on.</param>
        /// <param name="target">The object that the field belongs to.</param>
        /// <param name="field">The field which is being created.</param>
        /// <param name="onResizeEvent">An event that is sent when the label is resized.</param>
        public static void PersistFoldout(Foldout foldout, Object unityObject, object target, FieldInfo field, Action onResizeEvent)
        {
            // The key is computed once, so the saved state follows this foldout's identity at
            // creation time.
            var name = GetPersistantFoldoutKey(foldout, unityObject, target, field);
            // Foldouts default to expanded. SetValueWithoutNotify keeps the restore from writing
            // the preference back or firing a resize.
            foldout.SetValueWithoutNotify(EditorPrefs.GetBool(name, true));
            foldout.RegisterValueChangedCallback(c => {
                EditorPrefs.SetBool(name, foldout.value);
                // Expanding or collapsing changes the content height, so the owner is told to
                // re-layout.
                onResizeEvent?.Invoke();
            });
        }

        /// <summary>
        /// Return the key that is used by EditorPrefs.
        /// </summary>
        /// <param name="foldout">The foldout that should persist.</param>
        /// <param name="unityObject">The Unity object that the field exists on.</param>
        /// <param name="target">The object that the field belongs to.</param>
        /// <param name="field">The field which is being created.</param>
        /// <returns>The key that is used by EditorPrefs.</returns>
        public static string GetPersistantFoldoutKey(Foldout foldout, Object unityObject, object target, FieldInfo field)
        {
            // The key is built from the object name, the target's ToString, the field type and
            // name, and the foldout name, ending in "Value". For example:
            // "Opsive.Foldout.Player.<target>.System.Int32[].m_Values.Value". Any part that is
            // null or empty is left out.
            var keyBuilder = new StringBuilder("Opsive.Foldout.");
            if (unityObject != null) {
                keyBuilder.Append(unityObject.name).Append(".");
            }
            if (target != null) {
                // Appends the target's ToString result, so targets whose string forms are
                // identical share one saved state.
                keyBuilder.Append(target).Append(".");
            }
            if (field != null) {
                keyBuilder.Append(field.FieldType).Append(".").Append(field.Name).Append(".");
            }
            if (!string.IsNullOrEmpty(foldout.name)) {
                keyBuilder.Append(foldout.name).Append(".");
            }
            keyBuilder.Append("Value");
            return keyBuilder.ToString();
        }

        /// <summary>
        /// The object contains all of the information for the inspector.
        /// </summary>
        public struct InspectorInput
        {
            public Object UnityObject;
            public object Target;
            public FieldInfo Field;
            public Type FieldType;
            public SerializedProperty SerializedProperty;
            public string Label;
            public string Tooltip;
            /// <summary>
            /// -1 means the whole field. A value of 0 or more is the element index within a
            /// collection.
            /// </summary>
            public int ArrayIndex;
            /// <summary>
            /// May be replaced with a new instance before drawing when the field holds null.
            /// </summary>
            public object Value;
            public Action<VisualElement, FieldInfo> OnAddElement;
            /// <summary>
            /// Called with the new value after it has passed validation. Nested levels use it to
            /// propagate changes upward.
            /// </summary>
            public Action<object> OnChangeEvent;
            public Func<FieldInfo, object, bool> OnValidateChange;
            public bool SearchBaseTypes;
            public VisualElement Container;
            public Action OnResizeEvent;
            public LabelControl.WidthAdjustment WidthAdjustment;
            public HashSet<string> IgnoredFieldNames;
            public object UserData;
        }
    }
}
