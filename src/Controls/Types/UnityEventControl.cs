using Opsive.Shared.Editor.Controls.Attributes;
using UnityEditor;
using UnityEngine.UIElements;
using Event = UnityEngine.Event;

namespace Opsive.Shared.Editor.UIElements.Controls.Types
{
    /// <summary>
    /// Shows UnityEvent values.
    /// </summary>
    [ControlType(typeof(UnityEngine.Events.UnityEventBase))]
    public class UnityEventControl : TypeControlBase
    {
        /// <summary>
        /// Should the control display the label of the variable?
        /// </summary>
        public override bool UseLabel => false;

        /// <summary>
        /// Returns the control that will be displayed.
        /// </summary>
        /// <returns>The control that will be displayed for the object.</returns>
        protected override VisualElement GetControl(TypeControlBase.TypeControlInput input)
        {
            // Without a serialized property there is nothing for the IMGUI property drawer to bind
            // to, so a message naming the field is shown instead.
            if (input.SerializedProperty == null) {
                return new Label($"Unable to find property for field {input.Field.Name}.");
            }

            return new IMGUIContainer(() => {
                // The serialized object or its target can be destroyed while the container is
                // still on screen; drawing then would touch a dead object.
                if (input.SerializedProperty.serializedObject == null ||
                    input.SerializedProperty.serializedObject.targetObject == null)  {
                    return;
                }

                // Pulls the latest target state before drawing so edits made elsewhere are not
                // overwritten.
                input.SerializedProperty.serializedObject.Update();
                EditorGUI.BeginChangeCheck();
                EditorGUILayout.PropertyField(input.SerializedProperty);
                if (EditorGUI.EndChangeCheck()) {
                    // Changes must be applied before the handler runs so it sees the new event,
                    // not the previous one.
                    input.SerializedProperty.serializedObject.ApplyModifiedProperties();
                    input.OnChangeEvent?.Invoke(ControlUtility.GetTargetObjectOfProperty(input.SerializedProperty));
                }
            });
        }
    }
}
