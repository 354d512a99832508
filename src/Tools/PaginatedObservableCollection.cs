using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace RtmsApp.Tools
{
    /// <summary>
    /// Shows one page of DataSet: the collection itself holds the items of CurrentPage, so a table
    /// binds to it while the whole list stays in DataSet. Changes to DataSet refresh the page.
    /// </summary>
    public class PaginatedObservableCollection<T> : ObservableCollection<T>
    {
        private ObservableCollection<T> _dataSet;
        private const int PageSize = 10;
        private int _currentPage = 1;

        /// <summary>
        /// The whole list; null shows an empty page. A new list keeps the current page number
        /// where it still exists.
        /// </summary>
        public ObservableCollection<T> DataSet
        {
            get => _dataSet;
            set
            {
                if (_dataSet != null)
                    _dataSet.CollectionChanged -= DataSet_CollectionChanged;
                _dataSet = value;
                if (_dataSet != null)
                    _dataSet.CollectionChanged += DataSet_CollectionChanged;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(DataSet)));
                RefreshPage();
            }
        }

        /// <summary>
        /// One-based page number, kept within 1 … PageCount.
        /// </summary>
        public int CurrentPage
        {
            get => _currentPage;
            set
            {
                _currentPage = value;
                RefreshPage();
            }
        }

        /// <summary>
        /// At least 1, so an empty list still shows page 1 of 1.
        /// </summary>
        public int PageCount => Math.Max(1, ((_dataSet?.Count ?? 0) + PageSize - 1) / PageSize);

        /// <summary>
        /// Switches to the page that holds the item; an item not in DataSet leaves the page as it
        /// is.
        /// </summary>
        public void ChangePageToShowItem(T item)
        {
            int index = _dataSet?.IndexOf(item) ?? -1;
            if (index >= 0)
                CurrentPage = index / PageSize + 1;
        }

        private void DataSet_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RefreshPage();
        }

        private void RefreshPage()
        {
            _currentPage = Math.Min(Math.Max(1, _currentPage), PageCount);

            Items.Clear();
            if (_dataSet != null)
            {
                for (int i = (_currentPage - 1) * PageSize; i < _dataSet.Count && i < _currentPage * PageSize; i++)
                    Items.Add(_dataSet[i]);
            }

            OnPropertyChanged(new PropertyChangedEventArgs(nameof(CurrentPage)));
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(PageCount)));
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
