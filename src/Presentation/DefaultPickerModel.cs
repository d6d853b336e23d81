/*
 * Supplies a UIPickerView with fixed string lists, one list per component, and remembers the last
 * row the user picked. Component and row indexes outside the lists are ignored: counts give 0,
 * titles give an empty string, and the selection is left unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using UIKit;

namespace EnCore.Presentation
{
    public class DefaultPickerModel : UIPickerViewModel
    {
        private List<List<string>> _content;
        /// <summary>
        /// SelectedItem stays null and SelectedItemIndex stays 0 until a valid row is selected.
        /// </summary>
        public string SelectedItem { get; private set; }
        public int SelectedItemIndex { get; private set; }

        public DefaultPickerModel(params List<string>[] content)
        {
            // Only the array is copied, so the lists themselves are shared and changes to a passed
            // list change what later calls return.
            _content = content.ToList();
        }

        public override void Selected(UIPickerView pickerView, nint row, nint component)
        {
            var intComponent = (int)component;

            if (intComponent >= 0 && intComponent < _content.Count)
            {
                var componentList = _content.ElementAt(intComponent);
                var intRow = (int)row;

                if (intRow >= 0 && intRow < componentList.Count)
                {
                    // Only the row and its text are kept, not the component, so with several
                    // components the latest pick in any of them wins; picking row 2 of component 1
                    // sets SelectedItemIndex to 2.
                    SelectedItem = componentList.ElementAt(intRow);
                    SelectedItemIndex = intRow;
                }
            }
        }

        public override nint GetComponentCount(UIPickerView pickerView)
        {
            return _content.Count;
        }

        public override nint GetRowsInComponent(UIPickerView pickerView, nint component)
        {
            var intComponent = (int)component;

            if (intComponent >= 0 && intComponent < _content.Count)
            {
                return _content.ElementAt(intComponent).Count;
            }

            return 0;
        }

        public override string GetTitle(UIPickerView pickerView, nint row, nint component)
        {
            var intComponent = (int)component;

            if (intComponent >= 0 && intComponent < _content.Count)
            {
                var componentList = _content.ElementAt(intComponent);
                var intRow = (int)row;

                if (intRow >= 0 && intRow < componentList.Count)
                {
                    return componentList.ElementAt(intRow);
                }
            }

            return string.Empty;
        }
    }
}
