using UIKit;

namespace EnCore
{
    /// <summary>
    /// Given to a list frame with ExtendBy, makes the views a stack view shows for its items.
    /// </summary>
    public interface IListFrameToStackViewAdapter
    {
        UIView CreateCellForType(string type);
    }
}
