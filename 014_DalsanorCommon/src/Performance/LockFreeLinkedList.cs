/*
 * Prepend-only singly linked list that Profiler uses for its child profilers. GetOrAdd finds or
 * inserts an item without locks by retrying a compare-and-swap on the head, and enumeration walks
 * from whichever head it reads first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace Dalsanor.Common.Performance
{
    internal class LockFreeLinkedList<T> : IEnumerable<T>
    {
        private Node _head;

        public T GetOrAdd(Func<T, bool> predicate, Func<T> valueFactory)
        {
            Node newItem = null;
            do
            {
                var head = _head;

                for (var node = head; node != null; node = node.Next)
                {
                    if (predicate(node.Value)) return node.Value;
                }

                if (newItem == null)
                {
                    // Created at most once per call and reused across retries, so valueFactory can
                    // still run for an item that is dropped when another thread adds a match
                    // first.
                    newItem = new Node { Value = valueFactory() };
                }
                // The swap succeeds only if the head is still the one scanned; otherwise the loop
                // rescans from the new head and returns a match added meanwhile.
                newItem.Next = head;
            }
            while (Interlocked.CompareExchange(ref _head, newItem, newItem.Next) != newItem.Next);

            return newItem.Value;
        }

        public IEnumerator<T> GetEnumerator()
        {
            var current = _head;
            while (current != null)
            {
                yield return current.Value;
                current = current.Next;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private class Node
        {
            public Node Next;
            public T Value;
        }
    }
}
