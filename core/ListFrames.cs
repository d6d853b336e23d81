using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace EnCore
{
    /// <summary>
    /// Where a list scrolls an item to.
    /// </summary>
    public enum ScrollPosition
    {
        None = 0,
        Top = 1,
        CenteredVertically = 2,
        Bottom = 3,
    }

    /// <summary>
    /// Where an item stands in its section or list.
    /// </summary>
    public enum ItemPositionEnum
    {
        Single,
        First,
        Middle,
        Last,
        Top = First,
        Bottom = Last,
    }

    /// <summary>
    /// Holds the items a list shows.
    /// </summary>
    public interface IDataSourceProvider : INotifyPropertyChanged
    {
        IEnumerable DataSource { get; }
    }

    /// <summary>
    /// A list of items, grouped into categories, with a selection.
    /// </summary>
    public interface IListFrame : IFrame, IDataSourceProvider
    {
        int[] SelectedItemsIndexes { get; set; }

        int ItemsCount { get; }

        object GetItemAtIndex(int index);

        /// <summary>
        /// The index of the first item equal to the one given; -1 when there is none.
        /// </summary>
        int IndexOf(object item);

        string GetItemCategory(object item);

        /// <summary>
        /// The kind of view that shows the item; lists use it as the cell's reuse identifier.
        /// </summary>
        string GetItemType(object item);

        object GetCategoryModel(string category);

        string GetCategoryStyle(string category);

        void ItemClick(object item);

        void ItemLongClick(object item);
    }

    /// <summary>
    /// A list of T. The app says how items are typed and grouped through the selectors; without
    /// them an item's type is its class name, it has no category, a category's model is its name
    /// and its style is "header".
    /// </summary>
    public class ListFrame<T> : Frame, IListFrame where T : class
    {
        private IEnumerable<T> _dataSource = new List<T>();
        private int[] _selectedItemsIndexes = new int[0];

        public event Action<T> ItemClicked;

        public event Action<T> ItemLongClicked;

        public Func<T, string> ItemTypeSelector { get; set; }

        public Func<T, string> CategorySelector { get; set; }

        public Func<string, object> CategoryModelSelector { get; set; }

        public Func<string, string> CategoryStyleSelector { get; set; }

        public IEnumerable<T> DataSource
        {
            get => _dataSource;
            set => SetProperty(ref _dataSource, value ?? new List<T>());
        }

        IEnumerable IDataSourceProvider.DataSource => _dataSource;

        /// <summary>
        /// Null is kept as no selection.
        /// </summary>
        public int[] SelectedItemsIndexes
        {
            get => _selectedItemsIndexes;
            set => SetProperty(ref _selectedItemsIndexes, value ?? new int[0]);
        }

        public int ItemsCount => _dataSource.Count();

        public object GetItemAtIndex(int index) => _dataSource.ElementAt(index);

        public int IndexOf(object item)
        {
            var index = 0;
            foreach (var x in _dataSource)
            {
                if (Equals(x, item))
                    return index;
                index++;
            }
            return -1;
        }

        public string GetItemCategory(object item) => CategorySelector?.Invoke((T)item);

        public string GetItemType(object item) => ItemTypeSelector != null ? ItemTypeSelector((T)item) : item?.GetType().Name;

        public object GetCategoryModel(string category) => CategoryModelSelector != null ? CategoryModelSelector(category) : category;

        public string GetCategoryStyle(string category) => CategoryStyleSelector != null ? CategoryStyleSelector(category) : "header";

        public void ItemClick(object item) => ItemClicked?.Invoke(item as T);

        public void ItemLongClick(object item) => ItemLongClicked?.Invoke(item as T);
    }

    /// <summary>
    /// Loads a list's next page when its end is reached; given to a list with ExtendBy.
    /// </summary>
    public class VirtuallyScrollableFrame
    {
        private readonly Func<Task<bool>> _loadNextPage;

        /// <summary>
        /// Raised when a page has loaded, telling whether it brought new rows.
        /// </summary>
        public event Action<bool> NextPageLoaded;

        public VirtuallyScrollableFrame(Func<Task<bool>> loadNextPage)
        {
            _loadNextPage = loadNextPage;
        }

        public bool Enabled { get; set; } = true;

        public async Task RequestNextPage()
        {
            var hasNewRows = await _loadNextPage();
            NextPageLoaded?.Invoke(hasNewRows);
        }
    }

    /// <summary>
    /// Scrolls a bound list; the list's binder registers itself on the frame.
    /// </summary>
    public interface IScrollManager
    {
        void ScrollToItem(object item, ScrollPosition position, bool animated);

        void ScrollToItem(int index, ScrollPosition position, bool animated);

        bool IsItemVisible(object item);

        bool IsScrolledToEnd();

        bool IsScrolledToStart();

        object[] GetVisibleItems();

        void ScrollToOffsetAnimated(int offset, float duration);

        float ScrollOffset { get; set; }

        float MaxScrollOffset { get; }
    }
}
