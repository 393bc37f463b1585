using System;
using System.Collections;
using System.Collections.Generic;

namespace Opsive.Shared.Utility
{
    /// <summary>
    /// Type helpers for serialized collections.
    /// </summary>
    public static class Serializer
    {
        /// <summary>
        /// Returns the element type of a collection type: T for T[], List&lt;T&gt; and any other IList&lt;T&gt;.
        /// </summary>
        /// <param name="type">The collection type.</param>
        /// <param name="nullIfUnknown">Should null be returned when the element type can't be determined? Otherwise object is returned.</param>
        /// <returns>The element type of the collection.</returns>
        public static Type GetElementType(Type type, bool nullIfUnknown)
        {
            if (type.IsArray) {
                return type.GetElementType();
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) {
                return type.GetGenericArguments()[0];
            }
            var interfaces = type.GetInterfaces();
            for (int i = 0; i < interfaces.Length; ++i) {
                if (interfaces[i].IsGenericType && interfaces[i].GetGenericTypeDefinition() == typeof(IList<>)) {
                    return interfaces[i].GetGenericArguments()[0];
                }
            }
            return nullIfUnknown ? null : typeof(object);
        }
    }
}
