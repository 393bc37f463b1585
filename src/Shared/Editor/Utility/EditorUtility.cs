using System.Reflection;
using UnityEditor;
using UnityEngine;

namespace Opsive.Shared.Editor.Utility
{
    /// <summary>
    /// Editor helpers for assets and fields.
    /// </summary>
    public static class EditorUtility
    {
        /// <summary>
        /// Loads the asset with the specified GUID.
        /// </summary>
        /// <param name="guid">The GUID of the asset.</param>
        /// <returns>The asset at the GUID's path. Null if there is none.</returns>
        public static T LoadAsset<T>(string guid) where T : Object
        {
            var path = AssetDatabase.GUIDToAssetPath(guid);
            if (string.IsNullOrEmpty(path)) {
                return null;
            }
            return AssetDatabase.LoadAssetAtPath<T>(path);
        }

        /// <summary>
        /// Returns the text of the field's Tooltip attribute.
        /// </summary>
        /// <param name="field">The field.</param>
        /// <returns>The tooltip text. An empty string if the field has no tooltip.</returns>
        public static string GetTooltip(FieldInfo field)
        {
            var tooltip = field?.GetCustomAttribute<TooltipAttribute>();
            return tooltip != null ? tooltip.tooltip : string.Empty;
        }

        /// <summary>
        /// Marks the object as changed so the editor saves it.
        /// </summary>
        /// <param name="obj">The changed object.</param>
        public static void SetDirty(Object obj)
        {
            UnityEditor.EditorUtility.SetDirty(obj);
        }
    }
}
