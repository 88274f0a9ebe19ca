/*
 * Two sequence helpers: a TimeSpan total over a selector, and a lazy depth-first walk of a tree.
 */
using System;
using System.Collections.Generic;

namespace Dalsanor.Common.Collections
{
    public static class EnumerableExtensions
    {
        public static TimeSpan Sum<T>(this IEnumerable<T> source, Func<T, TimeSpan> selector)
        {
            // An empty source gives TimeSpan.Zero.
            TimeSpan sum = TimeSpan.Zero;
            foreach (T item in source)
                sum += selector(item);
            return sum;
        }

        /// <summary>
        /// The items followed, each in turn, by all their descendants at any depth.
        /// </summary>
        public static IEnumerable<T> Flatten<T>(this IEnumerable<T> source, Func<T, IEnumerable<T>> children)
        {
            foreach (T item in source)
            {
                yield return item;
                // Pre-order: for A with children B and C, and B with child D, the order is A, B,
                // D, C.
                foreach (T descendant in children(item).Flatten(children))
                    yield return descendant;
            }
        }
    }
}
