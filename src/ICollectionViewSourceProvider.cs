using UIKit;

namespace EnCore
{
    /// <summary>
    /// Given to a list frame with ExtendBy, supplies the collection source its binder installs.
    /// </summary>
    public interface ICollectionViewSourceProvider
    {
        UICollectionViewSource CreateSource(IListFrame frame, UICollectionView view);
    }
}
