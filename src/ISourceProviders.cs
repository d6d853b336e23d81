using UIKit;

namespace EnCore
{
    /// <summary>
    /// Given to a list frame with ExtendBy, supplies the table source its binder installs.
    /// </summary>
    public interface ITableViewSourceProvider
    {
        UITableViewSource CreateSource(IListFrame frame, UITableView view);
    }

    /// <summary>
    /// Given to a list frame with ExtendBy, supplies the collection source its binder installs.
    /// </summary>
    public interface ICollectionViewSourceProvider
    {
        UICollectionViewSource CreateSource(IListFrame frame, UICollectionView view);
    }

    /// <summary>
    /// Given to a list frame with ExtendBy, makes the views a stack view shows for its items.
    /// </summary>
    public interface IListFrameToStackViewAdapter
    {
        UIView CreateCellForType(string type);
    }
}
