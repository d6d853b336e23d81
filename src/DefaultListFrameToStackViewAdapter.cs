namespace EnCore
{
    /// <summary>
    /// Adapter adding support for default implementation of <see cref="IListFrameToStackViewAdapter"/>
    /// </summary>
    internal class DefaultListFrameToStackViewAdapter : IListFrameToStackViewAdapter
    {
        /// <inheritdoc />
        public UIKit.UIView CreateCellForType(string type)
        {
            // In default implementation, we use one view type as one identifier for a cell
            return Service<IViewFactory>.GetInstance()
                .CreateView(type, "cell") as UIKit.UIView;
        }
    }
}
