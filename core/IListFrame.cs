namespace EnCore
{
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
}
