using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace EnCore
{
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
}
