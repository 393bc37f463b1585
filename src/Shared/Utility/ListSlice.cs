using System;
using System.Collections;
using System.Collections.Generic;

namespace Opsive.Shared.Utility
{
    /// <summary>
    /// A read only window over a list or array.
    /// </summary>
    public struct ListSlice<T> : IReadOnlyList<T>
    {
        private IList<T> m_List;
        private int m_Start;
        private int m_End;

        public int Count => m_End - m_Start;
        public T this[int index]
        {
            get {
                if (index < 0 || index >= Count) {
                    throw new IndexOutOfRangeException();
                }
                return m_List[m_Start + index];
            }
        }

        /// <summary>
        /// Slice of the whole list.
        /// </summary>
        /// <param name="list">The list or array.</param>
        public ListSlice(IList<T> list) : this(list, 0, list == null ? 0 : list.Count) { }

        /// <summary>
        /// Slice from the start index up to (not including) the end index.
        /// </summary>
        /// <param name="list">The list or array.</param>
        /// <param name="start">The first index of the slice.</param>
        /// <param name="end">The index after the last element of the slice.</param>
        public ListSlice(IList<T> list, int start, int end)
        {
            m_List = list;
            m_Start = start;
            m_End = end;
        }

        public static implicit operator ListSlice<T>(T[] array) { return new ListSlice<T>(array); }
        public static implicit operator ListSlice<T>(List<T> list) { return new ListSlice<T>(list); }

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = m_Start; i < m_End; ++i) {
                yield return m_List[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
