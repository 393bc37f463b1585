// Stand-in for the Unity editor: the asset database over the .meta files copied beside the app, and asset helpers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UIElements;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    /// <summary>GUIDs come from the *.meta files under the app's base folder; paths are relative to that folder.</summary>
    public static class AssetDatabase
    {
        private static Dictionary<string, string> s_GuidToPath;
        private static readonly Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>();
        private static readonly Dictionary<string, Object> s_Created = new Dictionary<string, Object>();

        /// <summary>How many times Refresh was called.</summary>
        public static int refreshCount { get; private set; }

        private static string BaseFolder => AppContext.BaseDirectory;

        private static Dictionary<string, string> GuidToPath
        {
            get {
                if (s_GuidToPath == null) {
                    s_GuidToPath = new Dictionary<string, string>();
                    foreach (var meta in Directory.GetFiles(BaseFolder, "*.meta", SearchOption.AllDirectories)) {
                        var match = Regex.Match(File.ReadAllText(meta), @"guid:\s*([0-9a-fA-F]{32})");
                        if (!match.Success) { continue; }
                        var path = Path.GetRelativePath(BaseFolder, meta).Replace('\\', '/');
                        s_GuidToPath[match.Groups[1].Value] = path.Substring(0, path.Length - ".meta".Length);
                    }
                }
                return s_GuidToPath;
            }
        }

        public static string GUIDToAssetPath(string guid)
        {
            return guid != null && GuidToPath.TryGetValue(guid, out var path) ? path : string.Empty;
        }

        public static string AssetPathToGUID(string path)
        {
            foreach (var pair in GuidToPath) {
                if (pair.Value == path) { return pair.Key; }
            }
            return string.Empty;
        }

        /// <summary>A StyleSheet for .uss, a Texture2D named after the file for .png, an object saved with CreateAsset; null for a missing path.</summary>
        public static T LoadAssetAtPath<T>(string assetPath) where T : Object
        {
            if (string.IsNullOrEmpty(assetPath)) { return null; }
            if (s_Created.TryGetValue(assetPath, out var created)) { return created as T; }
            if (!s_Loaded.TryGetValue(assetPath, out var loaded)) {
                var file = Path.Combine(BaseFolder, assetPath);
                if (!File.Exists(file)) { return null; }
                var name = Path.GetFileNameWithoutExtension(file);
                switch (Path.GetExtension(file).ToLowerInvariant()) {
                    case ".uss":
                        loaded = ScriptableObject.CreateInstance<StyleSheet>();
                        loaded.name = name;
                        break;
                    case ".png":
                        loaded = new Texture2D(name);
                        break;
                    default:
                        // Any other file type gives null in this stub, unlike Unity, which loads
                        // every imported asset, such as prefabs, materials or ScriptableObject
                        // assets.
                        return null;
                }
                s_Loaded[assetPath] = loaded;
            }
            return loaded as T;
        }

        /// <summary>Finds the GUIDs of the assets matching "name" terms and "t:Type" terms.</summary>
        public static string[] FindAssets(string filter)
        {
            var names = new List<string>();
            var types = new List<string>();
            foreach (var term in filter.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)) {
                if (term.StartsWith("t:")) { types.Add(term.Substring(2)); } else { names.Add(term); }
            }
            var guids = new List<string>();
            foreach (var pair in GuidToPath) {
                if (Matches(pair.Value, AssetType(pair.Value), names, types)) { guids.Add(pair.Key); }
            }
            return guids.ToArray();
        }

        private static Type AssetType(string path)
        {
            if (s_Created.TryGetValue(path, out var created)) { return created.GetType(); }
            switch (Path.GetExtension(path).ToLowerInvariant()) {
                case ".uss": return typeof(StyleSheet);
                case ".png": return typeof(Texture2D);
                case ".cs": return typeof(MonoScript);
                default: return null;
            }
        }

        private static bool Matches(string path, Type type, List<string> names, List<string> types)
        {
            var name = Path.GetFileNameWithoutExtension(path);
            foreach (var term in names) {
                if (name.IndexOf(term, StringComparison.OrdinalIgnoreCase) < 0) { return false; }
            }
            foreach (var typeName in types) {
                var found = false;
                for (var t = type; t != null && !found; t = t.BaseType) { found = t.Name == typeName; }
                if (!found) { return false; }
            }
            return true;
        }

        /// <summary>
        /// The stub keeps the asset in memory only, writes no file and accepts any path, whereas
        /// Unity writes the asset to disk and rejects paths outside the project's Assets folder.
        /// </summary>
        public static void CreateAsset(Object asset, string path)
        {
            s_Created[path] = asset;
            asset.name = Path.GetFileNameWithoutExtension(path);
            GuidToPath[Guid.NewGuid().ToString("N")] = path;
        }

        public static bool DeleteAsset(string path)
        {
            var guid = AssetPathToGUID(path);
            // Only assets made with CreateAsset can be deleted here; a path to a file on disk
            // returns false, unlike Unity, which deletes the file and its .meta file.
            if (!s_Created.Remove(path)) { return false; }
            GuidToPath.Remove(guid);
            return true;
        }

        public static string GenerateUniqueAssetPath(string path)
        {
            var directory = Path.GetDirectoryName(path)?.Replace('\\', '/');
            var name = Path.GetFileNameWithoutExtension(path);
            var extension = Path.GetExtension(path);
            var candidate = path;
            for (int i = 1; Exists(candidate); ++i) {
                candidate = (string.IsNullOrEmpty(directory) ? string.Empty : directory + "/") + name + " " + i + extension;
            }
            return candidate;
        }

        private static bool Exists(string path) { return s_Created.ContainsKey(path) || File.Exists(Path.Combine(BaseFolder, path)); }

        /// <summary>
        /// Refresh only counts calls in this stub; Unity reimports assets that changed on disk.
        /// </summary>
        public static void Refresh() { refreshCount++; }

        /// <summary>A blank placeholder named after the file for a path the asset database holds, else null.</summary>
        public static Texture GetCachedIcon(string path) { return GuidToPath.ContainsValue(path) ? new Texture2D(Path.GetFileName(path)) : null; }
    }

    public static class AssetPreview
    {
        /// <summary>The engine's own Object types have a built-in icon: a blank placeholder named after the type. Other types have none.</summary>
        public static Texture2D GetMiniTypeThumbnail(Type type)
        {
            return type.Assembly == typeof(Object).Assembly && typeof(Object).IsAssignableFrom(type) ? new Texture2D(type.Name) : null;
        }
    }

    public static class EditorUtility
    {
        private static readonly HashSet<Object> s_Dirty = new HashSet<Object>();

        public static void SetDirty(Object target) { if (target != null) { s_Dirty.Add(target); } }
        public static bool IsDirty(Object target) { return s_Dirty.Contains(target); }
    }
}
