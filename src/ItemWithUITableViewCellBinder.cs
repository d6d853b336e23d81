/*
 * Passes the bound object to a table cell's BindItem; it binds only cells implementing
 * IBindableCell, and does no unbinding.
 */
using EnCore;
using UIKit;

namespace EnCore
{
    public class ItemWithUITableViewCellBinder : BindingController<UITableViewCell, object>
    {
        protected override bool NeedUnbind => false;

        protected override bool CanBind => View is IBindableCell;

        protected override void Bind()
        {
            if (View is IBindableCell cell)
            {
                cell.BindItem(Frame);
            }
        }
    }
}
