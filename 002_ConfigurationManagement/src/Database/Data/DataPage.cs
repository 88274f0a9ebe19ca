using System;
using System.Collections.Generic;
using System.Linq;

namespace Configuration.Management.Database.Data
{
    /// <summary>
    /// One page of a VirtualizingCollection: a wrapper per slot, filled when the page's items arrive.
    /// </summary>
    public class DataPage<T> where T : class
    {
        private readonly int _firstIndex;

        public DataPage(int firstIndex, int size)
        {
            _firstIndex = firstIndex;
            Items = new List<DataWrapper<T>>(size);
            for (int i = 0; i < size; i++)
                Items.Add(new DataWrapper<T>(firstIndex + i));
            TouchTime = DateTime.Now;
        }

        public IList<DataWrapper<T>> Items { get; }

        public DateTime TouchTime { get; set; }

        /// <summary>
        /// True while anyone listens to one of the page's wrappers.
        /// </summary>
        public bool IsInUse => Items.Any(w => w.IsInUse);

        /// <summary>
        /// Fills the slots with the loaded items; the page grows or shrinks to the number loaded.
        /// </summary>
        public void Populate(IList<T> newItems)
        {
            for (int i = 0; i < newItems.Count; i++)
            {
                if (i < Items.Count)
                    Items[i].Data = newItems[i];
                else
                    Items.Add(new DataWrapper<T>(_firstIndex + i) { Data = newItems[i] });
            }
            while (Items.Count > newItems.Count)
                Items.RemoveAt(Items.Count - 1);
            TouchTime = DateTime.Now;
        }
    }
}
