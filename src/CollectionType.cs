namespace Opsive.Shared.Editor.UIElements
{
    using System;

    /// <summary>
    /// Provides static methods to determine the collection type. Common types are Singular, Array, and List.
    /// </summary>
    public static class CollectionType
    {
        /// <summary>
        /// The backing type of the obejct.
        /// </summary>
        public enum Collection
        {
            Singular,   // A non-collection object (for example float or int).
            Array,      // An array.
            List,       // A System.List.
        }

        /// <summary>
        /// Returns the collection type by checking to see if it is an array, list, or is singular.
        /// </summary>
        /// <param name="obj">The object to check the type of.</param>
        /// <returns>The collection type.</returns>
        public static Collection GetCollectionType(object obj)
        {
            if (obj == null) {
                return Collection.Singular;
            }

            // Accepts either an instance or a Type, so callers can classify a field type without
            // having an instance.
            var type = obj is Type ? (Type)obj : obj.GetType();
            // Only List<T> counts as a list; other generic collections fall through to the array
            // check and then Singular.
            if (type.IsGenericType && type.GetGenericTypeDefinition().IsAssignableFrom(typeof(System.Collections.Generic.List<>))) {
                return Collection.List;
            }
            if (type.IsArray) {
                return Collection.Array;
            }
            return Collection.Singular;
        }

        /// <summary>
        /// Returns the singular type of the collection object.
        /// </summary>
        /// <param name="obj">The collection object.</param>
        /// <returns>The singular type.</returns>
        public static Type GetSingularCollectionType(object obj)
        {
            if (obj == null) {
                return null;
            }

            var collectionType = GetCollectionType(obj);
            if (collectionType == Collection.Singular) {
                // A singular instance that is not a Type gives its own type.
                return obj is Type ? (Type)obj : obj.GetType();
            }

            var type = obj is Type ? (Type)obj : obj.GetType();
            if (collectionType == Collection.Array) {
                return type.GetElementType();
            }
            // Only reached for List<T>, so the first generic argument is the element type.
            return type.GetGenericArguments()[0];
        }
    }
}
