using System;
using System.Collections.Generic;
using System.Collections;
using System.Reflection.Emit;
using System.Reflection;
using UnityEditor;
using UnityEngine;

namespace Opsive.Shared.Editor.UIElements
{
    /// <summary>
    /// Helper utility which allows to bind an object to a field and update the object if the field updates.
    /// </summary>
    public static class BindingUpdater
    {
        private const float c_UpdateRate = 0.04f; // 25 FPS.

        private static List<Binding> s_Bindings = new List<Binding>();
        private static float s_LastUpdateTime;
        
        public static float UpdateRate { get => c_UpdateRate; }

        /// <summary>
        /// Adds a binding. A binding is considered valid if the field is not null, the target is not null and the field can return a value.
        /// </summary>
        /// <param name="field">The field of the target to be bound.</param>
        /// <param name="arrayIndex">If greater than -1 then the field should be a list or array and the binding will be applied to the element at the specified index.</param>
        /// <param name="target">The operator being bound to the field.</param>
        /// <param name="onBindingUpdateEvent">Event called when the bound field updates its value and the UI should be updated.</param>
        public static void AddBinding(FieldInfo field, int arrayIndex, object target, Action<object> onBindingUpdateEvent)
        {
            // A binding whose field or target is null has no getter and is silently dropped rather
            // than added.
            var binding = new Binding(field, arrayIndex, target, onBindingUpdateEvent);
            if (binding.IsValid) {
                s_Bindings.Add(binding);
            }
        }

        /// <summary>
        /// Finds and removes the first binding that matches the specified callbacks.
        /// </summary>
        /// <param name="onBindingUpdateEvent">The callback set inside of <see cref="AddBinding"/></param>.
        public static void RemoveBinding(Action<object> onBindingUpdateEvent)
        {
            // Only the first binding with a matching callback is removed; a callback added twice
            // needs two calls.
            if (s_Bindings.Count == 0 || onBindingUpdateEvent == null) {
                return;
            }

            for (int i = 0; i < s_Bindings.Count; ++i)
            {
                if (s_Bindings[i].OnBindingUpdateEvent == onBindingUpdateEvent) {
                    s_Bindings.RemoveAt(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Initialize when the editor has been recompiled.
        /// </summary>
        [InitializeOnLoadMethod]
        private static void Initialize()
        {
            EditorApplication.playModeStateChanged += OnPlayModeStateChanged;
            EditorApplication.update += UpdateBindings;
            // Starting at float.MinValue makes the first editor update poll the bindings straight
            // away.
            s_LastUpdateTime = float.MinValue;
        }

        /// <summary>
        /// The play mode state has changed.
        /// </summary>
        /// <param name="playModeState">The new state.</param>
        private static void OnPlayModeStateChanged(PlayModeStateChange playModeState)
        {
            if (playModeState == PlayModeStateChange.EnteredPlayMode) {
                // Getters are cached per field and target hash, and target instances change across
                // play mode, so the cache is dropped on both transitions.
                Binding.ClearMappings(); 
                // Resetting the timestamp forces an immediate poll after entering play mode.
                s_LastUpdateTime = float.MinValue;
            } else if (playModeState == PlayModeStateChange.ExitingPlayMode) {
                Binding.ClearMappings();
            }
        }

        /// <summary>
        /// Updates the bindings.
        /// </summary>
        private static void UpdateBindings()
        {
            // Throttles the editor update callback so bindings are polled at most once per update
            // rate, roughly every 0.04 seconds.
            if (s_LastUpdateTime + c_UpdateRate > Time.realtimeSinceStartup) {
                return;
            }

            s_LastUpdateTime = Time.realtimeSinceStartup;
            for (int i = 0; i < s_Bindings.Count; ++i)
            {
                s_Bindings[i].Update();
            }
        }

        /// <summary>
        /// A bound object has a field.
        /// </summary>
        private class Binding : IEquatable<Binding>
        {
            private static Dictionary<int, Func<object, object>> s_FieldFunctionMap = new Dictionary<int, Func<object, object>>();

            public static int HashMultiplier { get { return 397; } } // Large prime.

            public bool IsValid { get { return m_Getter != null; } }
            public Action<object> OnBindingUpdateEvent { get => m_OnBindingUpdateEvent; }

            private int m_ArrayIndex;
            private object m_Target;
            private Action<object> m_OnBindingUpdateEvent;
            private Func<object, object> m_Getter;
            private object m_PreviousValue;
            private int m_PreviousValueCount;

            /// <summary>
            /// Constructor for the Binding class.
            /// </summary>
            /// <param name="field">The field being bound.</param>
            /// <param name="arrayIndex">The index of the array (if greater than -1).</param>
            /// <param name="target">The target that has the field.</param>
            /// <param name="onBindingUpdateEvent">Event called when the bound field updates its value and the UI should be updated.</param>
            public Binding(FieldInfo field, int arrayIndex, object target, Action<object> onBindingUpdateEvent)
            {
                if (field == null || target == null) {
                    return;
                }

                m_ArrayIndex = arrayIndex;
                m_Target = target;
                m_OnBindingUpdateEvent = onBindingUpdateEvent;
                m_Getter = CreateGetter(field, target);
                // The initial value is read now so the first Update only fires the callback when
                // something actually changes.
                m_PreviousValue = m_Getter(m_Target);
                // An element binding starts from the element, as Update compares it.
                var elements = m_PreviousValue as IList;
                if (m_ArrayIndex != -1 && elements != null && m_ArrayIndex < elements.Count) {
                    m_PreviousValue = elements[m_ArrayIndex];
                }
                var collection = m_PreviousValue as ICollection;
                if (collection != null) {
                    m_PreviousValueCount = collection.Count;
                } else {
                    // A count of -1 marks a value that is not a collection, so the count check in
                    // Update never matches it.
                    m_PreviousValueCount = -1;
                }
            }

            /// <summary>
            /// Creates the getter method based off of the specified field and target.
            /// </summary>
            /// <param name="field">The field used to create the getter method.</param>
            /// <param name="target">The target of the field.</param>
            /// <returns>The getter method.</returns>
            private static Func<object, object> CreateGetter(FieldInfo field, object target)
            {
                // Do not create an entirely new getter if the collection has already been mapped.
                if (s_FieldFunctionMap.TryGetValue(GetHash(field, target), out var getter)) {
                    return getter;
                }

                // Create the getter.
                var methodName = field.ReflectedType.FullName + ".get_" + field.Name;
                // The dynamic method is owned by the target type with visibility checks skipped,
                // which lets the IL read private fields.
                var getterMethod = new DynamicMethod(methodName, field.FieldType, new Type[] { target.GetType() }, target.GetType(), true);
                var generator = getterMethod.GetILGenerator();
                if (field.IsStatic) {
                    generator.Emit(OpCodes.Ldsfld, field);
                } else {
                    generator.Emit(OpCodes.Ldarg_0);
                    generator.Emit(OpCodes.Ldfld, field);
                }
                generator.Emit(OpCodes.Ret);

                // Sometimes CreateDelegate fails so try to fix the issue. If the issue still persists then it will throw an exception.
                var type = typeof(Func<,>).MakeGenericType(target.GetType(), field.FieldType);
                Delegate getterDelegate;
                try {
                    getterDelegate = getterMethod.CreateDelegate(type);
                } catch (Exception) {
                    // The fallback rebuilds the method once more, reading the field value as the
                    // first attempt does.
                    getterMethod = new DynamicMethod(methodName, field.FieldType, new Type[] { target.GetType() }, target.GetType(), true);
                    generator = getterMethod.GetILGenerator();
                    if (field.IsStatic) {
                        generator.Emit(OpCodes.Ldsfld, field);
                    } else {
                        generator.Emit(OpCodes.Ldarg_0);
                        generator.Emit(OpCodes.Ldfld, field);
                    }
                    generator.Emit(OpCodes.Ret);
                    getterDelegate = getterMethod.CreateDelegate(type);
                }

                // CastFunction is found by name through reflection; renaming it would make this
                // return null and throw below.
                var castMethod = typeof(Binding).GetMethod("CastFunction", BindingFlags.Static | BindingFlags.NonPublic);
                castMethod = castMethod.MakeGenericMethod(target.GetType(), field.FieldType);
                getter = (Func<object, object>)castMethod.Invoke(null, new object[] { getterDelegate });
                s_FieldFunctionMap.Add(GetHash(field, target), getter);
                return getter;
            }

            /// <summary>
            /// Return the full hash for the field and target.
            /// </summary>
            /// <param name="field">The field to get the hash of.</param>
            /// <param name="target">The target to get the hash of.</param>
            /// <returns>The unique hash for the specific field and target.</returns>
            private static int GetHash(FieldInfo field, object target)
            {
                // The field hash is multiplied by 397 before the XOR so that swapping field and
                // target hashes does not produce the same key; distinct pairs can still collide
                // and share a getter.
                return field.GetHashCode() * HashMultiplier ^ target.GetHashCode();
            }

            /// <summary>
            /// Cast the delegate to a Func and return the object.
            /// </summary>
            /// <param name="d">The delegate to return.</param>
            /// <typeparam name="S">The target type.</typeparam>
            /// <typeparam name="T">The field type.</typeparam>
            /// <returns>The Func delegate.</returns>
            private static Func<object, object> CastFunction<S, T>(Delegate d)
            {
                var function = (Func<S, T>)d;
                return new Func<object, object>(obj =>
                {
                    // The cast to S throws if a target of another type reaches a cached getter
                    // through a hash collision.
                    return function((S)obj);
                });
            }

            /// <summary>
            /// Updates the bindings.
            /// </summary>
            public void Update()
            {
                // Determine if the field value has changed.
                var value = m_Getter(m_Target);
                // When the index is outside the list, or the value is not a list, the whole field
                // value is compared instead of an element.
                if (m_ArrayIndex != -1) { // -1 means a collection is not being bound.
                    var list = value as IList;
                    if (list != null && m_ArrayIndex < list.Count) {
                        value = list[m_ArrayIndex];
                    }
                }

                // If the value is different the UI needs to be updated.
                if (!object.Equals(m_PreviousValue, value)) {
                    m_PreviousValue = value;
                    var collection = value as ICollection;
                    m_PreviousValueCount = collection != null ? collection.Count : -1;
                    m_OnBindingUpdateEvent(value);
                } else {
                    // Even though the values have the same reference the collection count could have changed. Only update if a different value has been set.
                    var list = value as ICollection;
                    if (list != null && list.Count != m_PreviousValueCount) {
                        m_PreviousValue = value;
                        m_PreviousValueCount = list.Count;
                        m_OnBindingUpdateEvent(value);
                    }
                }
            }

            /// <summary>
            /// Clears all of the field mapings.
            /// </summary>
            public static void ClearMappings()
            {
                s_FieldFunctionMap.Clear();
            }

            /// <summary>
            /// Determines whether the current object is equal to another object of the same type.
            /// </summary>
            /// <param name="other">An object to compare with this object.</param>
            /// <returns>
            /// <c>true</c> if the current object is equal to the other parameter; otherwise, <c>false</c>.
            /// </returns>
            bool IEquatable<Binding>.Equals(Binding other)
            {
                if (other == null) {
                    return false;
                }

                // Equality only compares the callback, matching how RemoveBinding finds a binding.
                return m_OnBindingUpdateEvent == other.m_OnBindingUpdateEvent;
            }
        }
    }
}
