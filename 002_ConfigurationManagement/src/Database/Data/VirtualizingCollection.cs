/*
 * Presents a large result set as a read-only list of DataWrapper items while keeping only pages
 * loaded on demand. Indexing splits an index into page number and offset, evicts stale pages,
 * loads the page if it is missing or too short, and returns the wrapper at that offset. Count is
 * fetched lazily on first read and replaced by the overall count each page load reports. Loading,
 * reset and cleanup are virtual so subclasses can change them; in this class everything runs on
 * the caller's thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NLog;
using Dalsanor.Common;

namespace Configuration.Management.Database.Data
{
    public class VirtualizingCollection<T> : IDisposable, IList<DataWrapper<T>>, IList
        where T : class
    {
        private readonly Logger Log = LogManager.GetCurrentClassLogger();

        private IItemsProvider<T> _itemsProvider;

        /// <summary>
        /// Defaults of 100 items per page and a 10000 ms page timeout apply when a constructor does
        /// not set them.
        /// </summary>
        private readonly int _pageSize = 100;
        private readonly long _pageTimeout = 10000;

        /// <summary>
        /// -1 means not loaded yet; the Count getter sets 0 before loading so a read during the
        /// load does not start a second one.
        /// </summary>
        private int _count = -1;

        private bool _disposed = false;

        /// <summary>
        /// Loaded pages keyed by page number; each page was created with its starting item index.
        /// </summary>
        private Dictionary<int, DataPage<T>> _pages = new Dictionary<int, DataPage<T>>();

        /// <summary>
        /// LoadCount here reads only Force, which goes to the provider's FetchCount; ResetModel and
        /// NewCount are not read in this class.
        /// </summary>
        public class LoadCountWorkOptions
        {
            public bool Force { get; set; }
            public bool ResetModel { get; set; }
            public int NewCount { get; set; }
        }

        public VirtualizingCollection(IItemsProvider<T> itemsProvider, int pageSize, int pageTimeout)
        {
            _itemsProvider = itemsProvider;
            _pageSize = pageSize;
            _pageTimeout = pageTimeout;

            // A filter change calls Reset, which does nothing in this class; subclasses override
            // it to reload.
            _itemsProvider.Filter.OnFilterChanged += Filter_OnFilterChanged;
        }

        public virtual void Reset()
        {
        }

        private void Filter_OnFilterChanged(object sender, EventArgs args)
        {
            Reset();
        }

        /// <summary>
        /// With false, the indexer evicts stale pages itself on every read; a subclass returning
        /// true takes eviction elsewhere.
        /// </summary>
        public virtual bool IsAsyncCleanup()
        {
            return false;
        }

        public VirtualizingCollection(IItemsProvider<T> itemsProvider, int pageSize)
        {
            _itemsProvider = itemsProvider;
            _pageSize = pageSize;
        }


        public VirtualizingCollection(IItemsProvider<T> itemsProvider)
        {
            _itemsProvider = itemsProvider;
        }


        /// <summary>
        /// The underlying IItemsProvider
        /// </summary>
        public IItemsProvider<T> ItemsProvider
        {
            get { return _itemsProvider; }
        }

        public IItemsProviderFilter Filter
        {
            get { return _itemsProvider.Filter; }
        }

        /// <summary>
        /// The number of items to fetch per page
        /// </summary>
        public int PageSize
        {
            get { return _pageSize; }
        }


        public long PageTimeout
        {
            get { return _pageTimeout; }
        }

        public int Count
        {
            get
            {
                if (_count == -1)
                {
                    _count = 0;
                    LoadCount(new LoadCountWorkOptions());
                }
                return _count;
            }
            protected set
            {
                _count = value;
            }
        }

        public DataWrapper<T> this[int index]
        {
            get
            {
                // With a page size of 100, index 250 is page 2, offset 50.
                int pageIndex = index / PageSize;
                int pageOffset = index % PageSize;

                if (!IsAsyncCleanup())
                    CleanUpPages(); // unsafe

                RequestPage(pageIndex, pageOffset);

                return _pages[pageIndex].Items[pageOffset];
            }
            set { throw new NotSupportedException(); }
        }

        #region IList<DataWrapper<T>> Members (NotImplemented)

        object IList.this[int index]
        {
            get { return this[index]; }
            set { throw new NotSupportedException(); }
        }

        public IEnumerator<DataWrapper<T>> GetEnumerator()
        {
            for (var i = 0; i < Count; i++)
            {
                yield return this[i];
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Add(DataWrapper<T> item)
        {
            throw new NotSupportedException();
        }

        int IList.Add(object value)
        {
            throw new NotSupportedException();
        }

        bool IList.Contains(object value)
        {
            return Contains((DataWrapper<T>)value);
        }

        /// <summary>
        /// Searches only pages currently loaded, so an item on an evicted or unloaded page is
        /// reported as absent.
        /// </summary>
        public bool Contains(DataWrapper<T> item)
        {
            return
                _pages.Values.Any(
                    dataPage => dataPage.Items.Contains(item));
        }

        public void Clear()
        {
            throw new NotSupportedException();
        }

        int IList.IndexOf(object value)
        {
            return IndexOf((DataWrapper<T>)value);
        }

        public int IndexOf(DataWrapper<T> item)
        {
            foreach (var kvp in _pages)
            {
                var innerIndex = kvp.Value.Items.IndexOf(item);
                // The dictionary key is the page number: page 3, offset 7, page size 100 gives
                // 307.
                if (innerIndex != -1)
                    return (PageSize * kvp.Key) + innerIndex; // we have the page number avaliable via the dictionary's key, so use to calculate the global index
            }
            return -1;
        }

        public void Insert(int index, DataWrapper<T> item)
        {
            throw new NotSupportedException();
        }

        void IList.Insert(int index, object value)
        {
            Insert(index, (DataWrapper<T>)value);
        }

        public void RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        void IList.Remove(object value)
        {
            throw new NotSupportedException();
        }

        public bool Remove(DataWrapper<T> item)
        {
            throw new NotSupportedException();
        }

        public void CopyTo(DataWrapper<T>[] array, int arrayIndex)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Copies by indexing each element, which loads every page in turn.
        /// </summary>
        void ICollection.CopyTo(Array array, int index)
        {
            for (var i = 0; i < Count; i++)
            {
                array.SetValue(this[i], i + index);
            }
        }

        public object SyncRoot
        {
            get { return this; }
        }

        public bool IsSynchronized
        {
            get { return false; }
        }

        public bool IsReadOnly { get { return true; } }

        public bool IsFixedSize { get { return false; } }

        #endregion

        /// <summary>
        /// Removes least recent used pages in to evade too much memory usage
        /// </summary>
        /// <returns></returns>
        public bool CleanUpPages()
        {
            bool removed = false;
            foreach (var key in _pages.Keys.ToArray())
            {
                if (key == 0) continue; // Don't remove first page as it's holding the Count value
                // A page is stale when untouched for longer than PageTimeout; with 10000 ms, a
                // page last read 12 seconds ago qualifies.
                if ((DateTime.Now - _pages[key].TouchTime).TotalMilliseconds > PageTimeout)
                {
                    bool okToRemove = true;
                    DataPage<T> tempVal;
                    // A page still marked in use is kept even when stale.
                    if (_pages.TryGetValue(key, out tempVal))
                        okToRemove = !tempVal.IsInUse;
                    if (okToRemove)
                    {
                        _pages.Remove(key);
                        removed = true;
                        Log.Trace("Removed Page: " + key);
                    }
                }
            }
            return removed;
        }

        /// <summary>
        /// This  method is thread unsafe.
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageOffset"></param>
        protected virtual void RequestPage(int pageIndex, int pageOffset)
        {
            DataPage<T> page;
            // A page is (re)created when absent or when it holds fewer items than the offset
            // needs, for example one built while Count was smaller.
            if (!_pages.TryGetValue(pageIndex, out page) || page.Items.Count <= pageOffset)
            {
                // The last page is shorter: with Count 250 and page size 100, page 2 gets min(100,
                // 50) = 50 items.
                int size = Math.Min(PageSize, Count - pageIndex * PageSize);

                page = new DataPage<T>(pageIndex * PageSize, size);
                // The page is stored before loading so PopulatePage can find it by number.
                _pages[pageIndex] = page;

                Log.Trace("Added page: " + pageIndex);
                LoadPage(pageIndex, size);
            }
            else
                _pages[pageIndex].TouchTime = DateTime.Now;
        }

        protected virtual void PopulatePage(int pageIndex, IList<T> dataItems)
        {
            Log.Trace("Page populated: " + pageIndex);
            DataPage<T> page;
            // If the page was evicted or the cache emptied before data arrived, the items are
            // dropped.
            if (_pages.TryGetValue(pageIndex, out page))
                page.Populate(dataItems);
        }

        protected void EmptyCache()
        {
            _pages = new Dictionary<int, DataPage<T>>();
        }

        protected virtual void LoadCount(LoadCountWorkOptions options)
        {
            Count = FetchCount(options.Force);
        }

        protected virtual void LoadPage(int pageIndex, int pageLength)
        {
            var totalCount = 0;
            PopulatePage(pageIndex, FetchPage(pageIndex, pageLength, out totalCount));
            // Each page load also refreshes Count from the provider's overall count.
            Count = totalCount;
        }

        protected IList<T> FetchPage(int pageIndex, int pageLength, out int count)
        {
            if (_itemsProvider != null)
                return _itemsProvider.FetchRange(pageIndex * PageSize, pageLength, out count);
            count = 0;
            return new List<T>();
        }

        protected int FetchCount(bool force)
        {
            return _itemsProvider != null ? _itemsProvider.FetchCount(force) : 0;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (this._disposed)
            {
                return;
            }
            if (disposing)
            {
                // The collection owns its provider and disposes it here.
                this._itemsProvider.Dispose();
                this._itemsProvider = null;
            }
            this._disposed = true;
        }

        public void Dispose()
        {
            this.Dispose(true);
        }
    }
}
