/*
 * Defines a paged item source along with its filter and a filter-changed event.
 */
using System;
using System.Collections.Generic;

namespace Configuration.Management.Database.Data
{
    public delegate void ItemsProviderFilterChangedDelegate(object sender, EventArgs e);

    public interface IItemsProvider<T> : IDisposable
    {
        int FetchCount(bool force);

        /// <summary>
        /// Returns one page of items and also reports the total item count through the out
        /// parameter.
        /// </summary>
        IList<T> FetchRange(int startIndex, int pageSize, out int overallCount);

        IItemsProviderFilter Filter { get; }

        event ItemsProviderFilterChangedDelegate OnItemsProviderFilterChanged;
    }
}
