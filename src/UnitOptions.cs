using Opsive.Shared.Editor.UIElements.Controls;
using Opsive.Shared.Editor.UIElements.Controls.Types;
using Opsive.Shared.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEditor;

namespace Opsive.Shared.Editor.UIElements
{
    /// <summary>
    /// The registry of the assemblies and types that the unit elements can use. Changes are kept in the EditorPrefs.
    /// </summary>
    public static class UnitOptions
    {
        private const string c_AddedAssembliesKey = "Opsive.Shared.Editor.UnitOptions.AddedAssemblies";
        private const string c_RemovedAssembliesKey = "Opsive.Shared.Editor.UnitOptions.RemovedAssemblies";
        private const string c_AddedTypesKey = "Opsive.Shared.Editor.UnitOptions.AddedTypes";
        private const string c_RemovedTypesKey = "Opsive.Shared.Editor.UnitOptions.RemovedTypes";
        private const string c_AddedFavoritesKey = "Opsive.Shared.Editor.UnitOptions.AddedFavorites";
        private const string c_RemovedFavoritesKey = "Opsive.Shared.Editor.UnitOptions.RemovedFavorites";
        private const char c_Seperator = ';';

        private static Dictionary<Type, string> s_PrimitiveNames = new Dictionary<Type, string> {
            { typeof(int), "int" }, { typeof(uint), "uint" }, { typeof(long), "long" }, { typeof(ulong), "ulong" }, { typeof(short), "short" },
            { typeof(ushort), "ushort" }, { typeof(byte), "byte" }, { typeof(sbyte), "sbyte" }, { typeof(float), "float" }, { typeof(double), "double" },
            { typeof(decimal), "decimal" }, { typeof(bool), "bool" }, { typeof(char), "char" }, { typeof(string), "string" }, { typeof(object), "object" } };

        /// <summary>
        /// Returns all of the loaded assemblies.
        /// </summary>
        public static Assembly[] GetAllAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToArray();
        }

        /// <summary>
        /// Returns the assemblies that are searched for types: by default the engine's assembly and every assembly that references it.
        /// </summary>
        public static Assembly[] GetAvailableAssemblies()
        {
            var engineAssembly = typeof(UnityEngine.Object).Assembly;
            var engineName = engineAssembly.GetName().Name;
            var added = GetList(c_AddedAssembliesKey);
            var removed = GetList(c_RemovedAssembliesKey);
            var assemblies = new List<Assembly>();
            foreach (var assembly in GetAllAssemblies()) {
                var isDefault = assembly == engineAssembly || assembly.GetReferencedAssemblies().Any(n => n.Name == engineName);
                if ((isDefault || added.Contains(assembly.FullName)) && !removed.Contains(assembly.FullName)) {
                    assemblies.Add(assembly);
                }
            }
            return assemblies.ToArray();
        }

        public static void AddAvailableAssembly(Assembly assembly) { Change(c_AddedAssembliesKey, c_RemovedAssembliesKey, assembly.FullName); }

        public static void RemoveAvailableAssembly(Assembly assembly) { Change(c_RemovedAssembliesKey, c_AddedAssembliesKey, assembly.FullName); }

        /// <summary>
        /// Returns the types of the available assemblies that can be picked: public and not open generic.
        /// </summary>
        public static Type[] GetAllTypes()
        {
            return GetAvailableAssemblies().SelectMany(GetTypes).Where(t => t.IsVisible && !t.ContainsGenericParameters).ToArray();
        }

        /// <summary>
        /// Returns every type of the loaded assemblies.
        /// </summary>
        public static Type[] GetAllEditorTypes()
        {
            return GetAllAssemblies().SelectMany(GetTypes).ToArray();
        }

        /// <summary>
        /// Returns the public static methods of the available types.
        /// </summary>
        public static MethodInfo[] GetAvailableMethods()
        {
            return GetAllTypes().SelectMany(t => t.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly)).ToArray();
        }

        /// <summary>
        /// Returns the types that can be used: the types with a type control, the AdditionalUnitOptions types and the added types,
        /// less the removed types. The UnityEngine.Object types are always available.
        /// </summary>
        public static Type[] GetAvailableTypes()
        {
            var types = new List<Type>();
            foreach (var type in GetAllEditorTypes()) {
                if (!typeof(TypeControlBase).IsAssignableFrom(type)) {
                    continue;
                }
                foreach (var controlType in type.GetCustomAttributes<ControlType>()) {
                    if (controlType.Type != typeof(Enum) && controlType.Type != typeof(UnityEngine.Object) && controlType.Type != typeof(UnityEngine.Events.UnityEventBase)) {
                        types.Add(controlType.Type);
                    }
                }
            }
            foreach (var options in GetAdditionalUnitOptions()) {
                AddTypes(types, options.AvailableTypes);
            }
            ApplyChanges(types, c_AddedTypesKey, c_RemovedTypesKey);
            types.AddRange(GetAllTypes().Where(t => typeof(UnityEngine.Object).IsAssignableFrom(t)));
            return types.Distinct().ToArray();
        }

        public static void AddAvailableType(Type type) { Change(c_AddedTypesKey, c_RemovedTypesKey, type.FullName); }

        public static void RemoveAvailableType(Type type) { Change(c_RemovedTypesKey, c_AddedTypesKey, type.FullName); }

        /// <summary>
        /// Returns the favorite types: the AdditionalUnitOptions favorites and the added favorites, less the removed favorites.
        /// </summary>
        public static Type[] GetFavoriteTypes()
        {
            var types = new List<Type>();
            foreach (var options in GetAdditionalUnitOptions()) {
                AddTypes(types, options.FavoriteTypes);
            }
            ApplyChanges(types, c_AddedFavoritesKey, c_RemovedFavoritesKey);
            return types.Distinct().ToArray();
        }

        public static void AddFavoriteType(Type type) { Change(c_AddedFavoritesKey, c_RemovedFavoritesKey, type.FullName); }

        public static void RemoveFavoriteType(Type type) { Change(c_RemovedFavoritesKey, c_AddedFavoritesKey, type.FullName); }

        /// <summary>
        /// Drops every change so the defaults are used again.
        /// </summary>
        public static void RestoreToDefaults()
        {
            foreach (var key in new[] { c_AddedAssembliesKey, c_RemovedAssembliesKey, c_AddedTypesKey, c_RemovedTypesKey, c_AddedFavoritesKey, c_RemovedFavoritesKey }) {
                EditorPrefs.DeleteKey(key);
            }
        }

        /// <summary>
        /// Returns the name that is shown for the type, such as List&lt;int&gt; or System.Int32[].
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="includeNamespace">Should the namespace be included?</param>
        /// <returns>The name of the type.</returns>
        public static string GetName(Type type, bool includeNamespace = false)
        {
            if (type.IsArray) {
                return GetName(type.GetElementType(), includeNamespace) + "[" + new string(',', type.GetArrayRank() - 1) + "]";
            }
            if (!includeNamespace && s_PrimitiveNames.TryGetValue(type, out var primitiveName)) {
                return primitiveName;
            }
            var name = type.Name;
            if (type.IsGenericType) {
                var tick = name.IndexOf('`');
                if (tick != -1) {
                    name = name.Substring(0, tick);
                }
                name += "<" + string.Join(", ", type.GetGenericArguments().Select(a => a.IsGenericParameter ? a.Name : GetName(a))) + ">";
            }
            if (includeNamespace && !string.IsNullOrEmpty(type.Namespace)) {
                name = type.Namespace + "." + name;
            }
            return name;
        }

        /// <summary>
        /// Returns the AdditionalUnitOptions assets.
        /// </summary>
        private static List<AdditionalUnitOptionsBase> GetAdditionalUnitOptions()
        {
            var options = new List<AdditionalUnitOptionsBase>();
            foreach (var guid in AssetDatabase.FindAssets("t:" + typeof(AdditionalUnitOptionsBase).Name)) {
                var asset = AssetDatabase.LoadAssetAtPath<AdditionalUnitOptionsBase>(AssetDatabase.GUIDToAssetPath(guid));
                if (asset != null) {
                    options.Add(asset);
                }
            }
            return options;
        }

        private static void AddTypes(List<Type> types, string[] names)
        {
            if (names == null) {
                return;
            }
            for (int i = 0; i < names.Length; ++i) {
                var type = TypeUtility.GetType(names[i]);
                if (type != null) {
                    types.Add(type);
                }
            }
        }

        /// <summary>
        /// Adds the types kept under the added key and removes the types kept under the removed key.
        /// </summary>
        private static void ApplyChanges(List<Type> types, string addedKey, string removedKey)
        {
            AddTypes(types, GetList(addedKey).ToArray());
            var removed = GetList(removedKey);
            types.RemoveAll(t => removed.Contains(t.FullName));
        }

        private static Type[] GetTypes(Assembly assembly)
        {
            try {
                return assembly.GetTypes();
            } catch (ReflectionTypeLoadException e) {
                return e.Types.Where(t => t != null).ToArray();
            }
        }

        private static List<string> GetList(string key)
        {
            return EditorPrefs.GetString(key, string.Empty).Split(new[] { c_Seperator }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        /// <summary>
        /// Adds the name to the list of the key and removes it from the opposite list.
        /// </summary>
        private static void Change(string addKey, string removeKey, string name)
        {
            var removeList = GetList(removeKey);
            removeList.Remove(name);
            EditorPrefs.SetString(removeKey, string.Join(c_Seperator.ToString(), removeList));
            var addList = GetList(addKey);
            if (!addList.Contains(name)) {
                addList.Add(name);
            }
            EditorPrefs.SetString(addKey, string.Join(c_Seperator.ToString(), addList));
        }
    }
}
