using System;
using UIKit;

namespace EnCore.Helpers
{
    /// <summary>
    /// Puts a toolbar with one button above a field's keyboard, and takes it away.
    /// </summary>
    public static class DoneToolbarHelper
    {
        public static void AddDoneToolbar(UITextField view, Action onDone, string buttonName)
        {
            view.InputAccessoryView = CreateToolbar(onDone, buttonName);
        }

        public static void AddDoneToolbar(UITextView view, Action onDone, string buttonName)
        {
            view.InputAccessoryView = CreateToolbar(onDone, buttonName);
        }

        public static void RemoveDoneToolbar(UITextField view)
        {
            view.InputAccessoryView = null;
        }

        public static void RemoveDoneToolbar(UITextView view)
        {
            view.InputAccessoryView = null;
        }

        /// <summary>
        /// The button is titled with the name given, "Done" when none, and calls onDone.
        /// </summary>
        private static UIToolbar CreateToolbar(Action onDone, string buttonName)
        {
            var toolbar = new UIToolbar();
            toolbar.Items = new[] { new UIBarButtonItem(buttonName.IsNullOrEmpty() ? "Done" : buttonName, UIBarButtonItemStyle.Done, (sender, args) => onDone()) };
            toolbar.SizeToFit();
            return toolbar;
        }
    }
}
