using System;
using System.Collections.Generic;

namespace NasuniMonitor
{
    /// <summary>
    /// Orders keys but never reports two of them as equal, so a SortedList can hold several
    /// entries with the same key (equal keys keep their insertion order).
    /// </summary>
    public class DuplicateKeyComparer<TKey> : IComparer<TKey> where TKey : IComparable
    {
        public int Compare(TKey x, TKey y)
        {
            int result = x.CompareTo(y);
            return result == 0 ? 1 : result;
        }
    }
}
