/*
 * Holds the inspector's shared UIElements style sheet, loaded by asset GUID, and the class names
 * for foldout headers and section backgrounds.
 */
using Opsive.Shared.Editor.Utility;
using UnityEditor;
using UnityEngine.UIElements;
using EditorUtility = Opsive.Shared.Editor.Utility.EditorUtility;

namespace Opsive.Shared.Editor.UIElements
{
    /// <summary>
    /// Contains all the UIElements styles for the inspector.
    /// </summary>
    public static class InspectorStyles
    {
        public static StyleSheet StyleSheet { get { return EditorUtility.LoadAsset<StyleSheet>("d08994b95de7e054496f53903dce4031"); } }

        public static string FoldoutHeader { get { return "foldout-header"; } }
        /// <summary>
        /// The Pro skin gets the dark background class; any other skin gets the light one.
        /// </summary>
        public static string SectionBackground { get { return EditorGUIUtility.isProSkin ? "background-dark" : "background-light"; } }
    }
}
