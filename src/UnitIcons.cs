using Opsive.Shared.Editor.Utility;
using System;
using UnityEditor;
using UnityEngine;
using EditorUtility = Opsive.Shared.Editor.Utility.EditorUtility;

namespace Opsive.Shared.Editor.UIElements
{
    /// <summary>
    /// Contains a reference to the associated icon for all of the different units.
    /// </summary>
    public class UnitIcons
    {
        // These GUIDs are stored to prevent any recompile loops.
        private static string s_UnitsFolderGUID = "be67f8518a941b142afa835057491866";
        /// <summary>
        /// The textures are resolved by asset GUID and not by path, so moving or renaming the files
        /// doesn't break the lookup.
        /// </summary>
        private static string s_EnumTextureGUID = "8ca195a23e38ef24b835142f8e13e17a";
        private static string s_FolderTextureGUID = "616bcce9f5cac9642a3f9101c253e95d";
        private static string s_DefaultTextureGUID = "83a88036383179742b4839609f038374";

        /// <summary>
        /// Returns the icon that corresponds to the element.
        /// </summary>
        /// <param name="obj">The Object or Type of the icon.</param>
        /// <returns>The icon of the object.</returns>
        public static Texture GetIcon(object obj)
        {
            // A null object gets the folder icon.
            if (obj == null) {
                return EditorUtility.LoadAsset<Texture>(s_FolderTextureGUID);
            }
            Texture texture = null;
            // A Type gives its own icon, and any other object is looked up by its runtime type.
            var type = obj is Type ? obj as Type : obj.GetType();
            if (typeof(UnityEngine.Object).IsAssignableFrom(type)) {
                texture = AssetPreview.GetMiniTypeThumbnail(type);

                // If no thumbnail exists then get the thumbnail of the MonoScript if the type inherits from MonoBehaviour or ScriptableObject.
                if (texture == null) {
                    texture = GetMonoScriptTexture(type);
                }
            }

            if (texture == null) {
                var unitsFolder = AssetDatabase.GUIDToAssetPath(s_UnitsFolderGUID);
                if (!string.IsNullOrEmpty(unitsFolder)) {
                    // A per-type override is expected in the units folder, named after the full
                    // type name, for example "Namespace.MyType.png".
                    texture = AssetDatabase.LoadAssetAtPath<Texture>($"{unitsFolder}/{type.FullName}.png");
                }
            }
            // The enum icon is used only when no thumbnail, script icon or per-type file was
            // found.
            if (texture == null && type.IsEnum) {
                texture = EditorUtility.LoadAsset<Texture>(s_EnumTextureGUID);
            }
            if (texture == null) {
                // The default texture is the last fallback. Null is returned only when that asset
                // can't be loaded either.
                texture = EditorUtility.LoadAsset<Texture>(s_DefaultTextureGUID);
            }
            return texture;
        }

        /// <summary>
        /// Returns a MonoScript that matches the specified type.
        /// </summary>
        /// <param name="type">The type to search for.</param>
        /// <returns>The MonoScript that corresponds to the specified type. Can be null.</returns>
        private static Texture GetMonoScriptTexture(Type type)
        {
            if (!typeof(MonoBehaviour).IsAssignableFrom(type) && !typeof(ScriptableObject).IsAssignableFrom(type)) {
                return null;
            }
            // The search is by simple type name, so the first match wins when several scripts
            // share that name or contain it.
            var scriptGUIDs = AssetDatabase.FindAssets($"{type.Name} t:MonoScript");
            if (scriptGUIDs == null || scriptGUIDs.Length == 0) {
                return null;
            }
            string path = AssetDatabase.GUIDToAssetPath(scriptGUIDs[0]);
            return AssetDatabase.GetCachedIcon(path);
        }
    }
}
