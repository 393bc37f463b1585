using System;
using System.Collections.Generic;

namespace Opsive.Shared.Utility
{
    /// <summary>
    /// Keeps returned objects so they can be reused instead of created again.
    /// </summary>
    public static class GenericObjectPool
    {
        private static Dictionary<Type, Stack<object>> s_Pools = new Dictionary<Type, Stack<object>>();

        /// <summary>
        /// Returns a pooled object of the type, or a new one when the pool is empty.
        /// </summary>
        public static T Get<T>() where T : new()
        {
            if (s_Pools.TryGetValue(typeof(T), out var pool) && pool.Count > 0) {
                return (T)pool.Pop();
            }
            return new T();
        }

        /// <summary>
        /// Returns the object to the pool.
        /// </summary>
        public static void Return<T>(T obj)
        {
            if (obj == null) {
                return;
            }
            if (!s_Pools.TryGetValue(typeof(T), out var pool)) {
                pool = new Stack<object>();
                s_Pools.Add(typeof(T), pool);
            }
            pool.Push(obj);
        }
    }
}
