/*
 * Callers always get a value back: a failed count becomes 0, and a failed fetch becomes an empty
 * list with an overall count of 0, after the exception is passed to the handler. Filter and
 * filter-change events come from the wrapped provider, and disposing the wrapper disposes it.
 */
using System;
using System.Collections.Generic;
using Dalsanor.Common;

namespace Configuration.Management.Database.Data
{
    /// <summary>
    /// This class proxies the real ItemsProvider implementation.
    /// Wherever exception is raised in the Provider call, this class catches it and transfers to the provided handler.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class ItemsProviderExceptionCatcher<T> : IItemsProvider<T>
    {
        #region Fields

        private readonly IItemsProvider<T> _provider;
        private readonly Action<Exception> _handler;

        #endregion // Fields

        #region Constructor

        public ItemsProviderExceptionCatcher(IItemsProvider<T> provider, Action<Exception> handler)
        {
            // Both arguments are checked before the event subscription, which would otherwise fail
            // on a null provider.
            Arg.IsNotNull(provider, "provider");
            Arg.IsNotNull(handler, "handler");

            _provider = provider;

            // Re-raises the wrapped provider's filter-change event with the original sender and
            // args.
            _provider.OnItemsProviderFilterChanged += (o, e) =>
            {
                if (OnItemsProviderFilterChanged != null)
                    OnItemsProviderFilterChanged.Invoke(o, e);
            };

            _handler = handler;
        }

        public int FetchCount(bool force)
        {
            try
            {
                return _provider.FetchCount(force);
            }
            catch (Exception exception)
            {
                // The handler runs on the calling thread before 0 is returned, so a collection
                // asking for its count sees an empty set.
                _handler.Invoke(exception);
                return 0;
            }
        }

        public IList<T> FetchRange(int startIndex, int pageSize, out int overallCount)
        {
            try
            {
                return _provider.FetchRange(startIndex, pageSize, out overallCount);
            }
            catch (Exception exception)
            {
                _handler.Invoke(exception);
                // overallCount is reset and a new empty list returned, so the result is never
                // null.
                overallCount = 0;
                return new List<T>();
            }
        }

        #endregion // Constructor

        #region IDisposable

        public void Dispose()
        {
            // Only the fetch calls are guarded; an exception from Dispose reaches the caller.
            if (_provider != null)
                _provider.Dispose();
        }

        #endregion // IDisposable

        #region IItemsProvider

        public event ItemsProviderFilterChangedDelegate OnItemsProviderFilterChanged;

        public IItemsProviderFilter Filter
        {
            get
            {
                return _provider.Filter;
            }
        }

        #endregion
    }
}
