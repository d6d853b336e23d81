using UIKit;

namespace EnCore
{
    /// <summary>
    /// What a collection cell binder is handed: the item, its cell and where it stands.
    /// </summary>
    public struct CollectionViewCellBindingArgs
    {
        public object Item;
        public string CellType;
        public UICollectionViewCell Cell;
        public ItemPositionEnum PositionInSection;
        public string Category;
    }
}
