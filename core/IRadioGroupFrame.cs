using System.Collections.Generic;

namespace EnCore
{
    /// <summary>
    /// A choice of one of Items; a negative index means none.
    /// </summary>
    public interface IRadioGroupFrame : IFrame
    {
        IList<string> Items { get; }

        int SelectedItemIndex { get; set; }
    }
}
