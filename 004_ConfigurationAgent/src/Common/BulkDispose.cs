using System;
using System.Collections.Generic;

namespace Dalsanor.Common
{
    /// <summary>
    /// Collects disposables as they are made and disposes them in reverse order, so a reader made
    /// over a stream is closed before the stream.
    /// </summary>
    public sealed class BulkDispose : IDisposable
    {
        private readonly Stack<IDisposable> _items = new Stack<IDisposable>();

        public T This<T>(T item) where T : IDisposable
        {
            _items.Push(item);
            return item;
        }

        public void Dispose()
        {
            while (_items.Count > 0)
            {
                var item = _items.Pop();
                if (item != null)
                    item.Dispose();
            }
        }
    }
}
