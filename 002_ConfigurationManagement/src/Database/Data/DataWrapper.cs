/*
 * A slot a list can bind to before its item is fetched: it starts as loading, turns loaded once
 * Data is set, and raises PropertyChanged for each change so a bound view updates.
 */
using System.ComponentModel;

namespace Configuration.Management.Database.Data
{
    /// <summary>
    /// One slot of a DataPage: its index and, once loaded, its item.
    /// </summary>
    public class DataWrapper<T> : INotifyPropertyChanged where T : class
    {
        private T _data;
        private bool _isLoading = true;

        public DataWrapper(int index)
        {
            Index = index;
        }

        public int Index { get; }

        /// <summary>
        /// One-based position for display: index 0 shows as item 1.
        /// </summary>
        public int ItemNumber => Index + 1;

        public bool IsLoading
        {
            get { return _isLoading; }
            private set
            {
                _isLoading = value;
                OnPropertyChanged(nameof(IsLoading));
            }
        }

        public T Data
        {
            get { return _data; }
            internal set
            {
                _data = value;
                OnPropertyChanged(nameof(Data));
                // Cleared after Data's own notification, so a listener that sees IsLoading turn
                // false reads the new Data; assigning null also ends loading.
                IsLoading = false;
            }
        }

        /// <summary>
        /// True while at least one handler is subscribed.
        /// </summary>
        public bool IsInUse => PropertyChanged != null;

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
