/*
 * Defines a filter for item providers that holds include and exclude sets per column, value
 * ranges, like patterns and sort directions.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Configuration.Management.Database.Data
{
    public delegate void CollectionChangedDelegate(object sender, NotifyCollectionChangedEventArgs e);

    public delegate void FilterChangedDelegate(object sender, EventArgs args);

    public interface IItemsProviderFilter : IDisposable
    {
        bool Enabled { get; set; }

        bool Distinct { get; set; }

        /// <summary>
        /// Each call sets both the include and the exclude sets for one column.
        /// </summary>
        void FilterBy(String column, HashSet<string> include, HashSet<string> exclude);

        /// <summary>
        /// Each pair in the set is one range of values for the column.
        /// </summary>
        void Between(String column, HashSet<KeyValuePair<string, string>> values);

        void SetLike(String field, String value);

        string GetLike(String field);

        /// <summary>
        /// These methods return providers of the values of one attribute, for use in building
        /// filter choices.
        /// </summary>
        IItemsProvider<string> GetStringValues(string attribute);

        IItemsProvider<DateTime> GetDateTimeValues(string attribute);

        IItemsProvider<Configuration.Management.Database.SearchResult.User> GetUsers(string attribute);

        /// <summary>
        /// A null direction means the field has no sort order.
        /// </summary>
        void SetSortOrder(String field, ListSortDirection? dir);

        ListSortDirection? GetSortOrder(String field);

        Object Params { get; }

        event FilterChangedDelegate OnFilterChanged;

        event CollectionChangedDelegate OnCollectionChanged;
    }
}
