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
}
