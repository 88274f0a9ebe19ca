/*
 * Adapts a provider of one item type into a provider of another by running a selector over each
 * fetched page. Counts, the filter, filter-change events and disposal pass straight through to the
 * inner provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalsanor.Common;

namespace Configuration.Management.Database.Data
{
    public class ItemsProviderConverter<TSource, TTarget> : IItemsProvider<TTarget>
    {
        #region Fields

        private readonly IItemsProvider<TSource> _innerProvider;
        private readonly Func<TSource, TTarget> _selector;

        #endregion // Fields

        #region Constructor

        public ItemsProviderConverter(IItemsProvider<TSource> provider, Func<TSource, TTarget> selector)
        {
            _innerProvider = provider;

            // Re-raises the inner provider's filter-change event with the original sender and
            // args, so listeners of the converter get the same notifications.
            _innerProvider.OnItemsProviderFilterChanged += (o, e) =>
            {
                if (OnItemsProviderFilterChanged != null)
                    OnItemsProviderFilterChanged.Invoke(o, e);
            };

            _selector = selector;

            Arg.IsNotNull(provider, "provider");
            Arg.IsNotNull(selector, "selector");
        }

        public int FetchCount(bool force)
        {
            return _innerProvider.FetchCount(force);
        }

        /// <summary>
        /// Converts only the requested page, running the selector once per item; overallCount comes
        /// unchanged from the inner provider.
        /// </summary>
        public IList<TTarget> FetchRange(int startIndex, int pageSize, out int overallCount)
        {
            // NOTE: Linq.ToList() very important here to make sure items are converted partially stable in a convenient way for the collection
            return _innerProvider.FetchRange(startIndex, pageSize, out overallCount).Select(_selector).ToList();
        }

        #endregion // Constructor

        #region IDisposable

        /// <summary>
        /// Disposing the converter disposes the inner provider, so that provider cannot be used by
        /// anything that outlives the converter.
        /// </summary>
        public void Dispose()
        {
            if (_innerProvider != null)
                _innerProvider.Dispose();
        }
        #endregion // IDisposable

        #region IItemsProvider

        public event ItemsProviderFilterChangedDelegate OnItemsProviderFilterChanged;

        public IItemsProviderFilter Filter
        {
            get
            {
                return _innerProvider.Filter;
            }
        }

        #endregion
    }
}
