/*
 * Binds any IUnbindable view to any frame: binding does nothing, and unbinding calls the view's
 * own Unbind before the base cleanup.
 */
using EnCore.IOC;

namespace EnCore
{
    public class UnbindableViewBinder : BindingController<IUnbindable, object>
    {
        #region BindingController Members

        protected override void Bind()
        {
        }

        protected override void Unbind()
        {
            View.Unbind();
            base.Unbind();
        }

        #endregion
    }
}
