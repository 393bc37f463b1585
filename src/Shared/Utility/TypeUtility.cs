using System;
using System.Collections.Generic;
using System.Reflection;

namespace Opsive.Shared.Utility
{
    /// <summary>
    /// Helper methods for types, fields and their attributes.
    /// </summary>
    public static class TypeUtility
    {
        private static Dictionary<string, Type> s_TypeLookup = new Dictionary<string, Type>();

        /// <summary>
        /// Returns the attribute of the specified type on the field.
        /// </summary>
        /// <param name="field">The field that may contain the attribute. Can be null.</param>
        /// <returns>The attribute, or null if the field is null or doesn't have the attribute.</returns>
        public static T GetAttribute<T>(FieldInfo field) where T : Attribute
        {
            return GetAttribute(field, typeof(T)) as T;
        }

        /// <summary>
        /// Returns the attribute of the specified type on the field.
        /// </summary>
        /// <param name="field">The field that may contain the attribute. Can be null.</param>
        /// <param name="attributeType">The type of attribute.</param>
        /// <returns>The attribute, or null if the field is null or doesn't have the attribute.</returns>
        public static Attribute GetAttribute(FieldInfo field, Type attributeType)
        {
            if (field == null) {
                return null;
            }
            return field.GetCustomAttribute(attributeType, true);
        }

        /// <summary>
        /// Returns the type with the specified full name, searching every loaded assembly. Non-public types are found as well.
        /// </summary>
        /// <param name="name">The full name of the type.</param>
        /// <returns>The type, or null if no loaded assembly contains it.</returns>
        public static Type GetType(string name)
        {
            if (string.IsNullOrEmpty(name)) {
                return null;
            }
            lock (s_TypeLookup) {
                if (s_TypeLookup.TryGetValue(name, out var type)) {
                    return type;
                }
                type = Type.GetType(name);
                if (type == null) {
                    var assemblies = AppDomain.CurrentDomain.GetAssemblies();
                    for (int i = 0; i < assemblies.Length && type == null; ++i) {
                        type = assemblies[i].GetType(name);
                    }
                }
                // Only found types are cached so an assembly loaded later can still provide the type.
                if (type != null) {
                    s_TypeLookup.Add(name, type);
                }
                return type;
            }
        }
    }
}
