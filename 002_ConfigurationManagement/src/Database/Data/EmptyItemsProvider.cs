/*
 * A provider with nothing in it: counts are zero, pages are empty, and its filter hands out more
 * empty providers. Code that asks for attribute values or users keeps working without a database
 * behind it.
 */
using System;
using System.Collections.Generic;
using Configuration.Management.Database.SearchResult;
using Dapper;

namespace Configuration.Management.Database.Data
{
    /// <summary>
    /// A provider with no items, handed out once the database is disposed.
    /// </summary>
    public class EmptyItemsProvider<T> : IItemsProvider<T>
    {
        public IItemsProviderFilter Filter { get; } = new EmptyFilter();

        public event ItemsProviderFilterChangedDelegate OnItemsProviderFilterChanged;

        public int FetchCount(bool force)
        {
            // Zero whether or not a fresh count is forced.
            return 0;
        }

        public IList<T> FetchRange(int startIndex, int pageSize, out int overallCount)
        {
            overallCount = 0;
            // A new list on each call.
            return new List<T>();
        }

        public void Dispose()
        {
            // Disposing the provider also disposes its filter, which drops the filter's event
            // subscribers.
            Filter.Dispose();
        }

        private class EmptyFilter : BaseItemsProviderFilter
        {
            public override object Params => new DynamicParameters();

            public override IItemsProvider<string> GetStringValues(string attribute) => new EmptyItemsProvider<string>();

            public override IItemsProvider<DateTime> GetDateTimeValues(string attribute) => new EmptyItemsProvider<DateTime>();

            public override IItemsProvider<User> GetUsers(string attribute) => new EmptyItemsProvider<User>();
        }
    }
}
