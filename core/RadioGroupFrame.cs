/*
 * Keeps a radio group's item labels and the chosen item's index as frame properties, each set
 * through SetProperty as the other plain frames do.
 */
using System.Collections.Generic;

namespace EnCore
{
    /// <summary>
    /// Plain <see cref="IRadioGroupFrame"/>.
    /// </summary>
    public class RadioGroupFrame : Frame, IRadioGroupFrame
    {
        private IList<string> _items = new List<string>();
        /// <summary>
        /// Starts at -1, before any item is chosen.
        /// </summary>
        private int _selectedItemIndex = -1;

        public IList<string> Items
        {
            get => _items;
            set => SetProperty(ref _items, value);
        }

        public int SelectedItemIndex
        {
            get => _selectedItemIndex;
            set => SetProperty(ref _selectedItemIndex, value);
        }
    }
}
