/*
 * Binds a text editor frame to a search bar in both directions. Bind subscribes to the frame's
 * property changes and pushes text, hint, keyboard type and return key into the bar. It wires the
 * bar's text, editing, search and cancel events back into the frame and binds the frame to the
 * bar's first UITextField subview as well. It also adds a tap recognizer on the topmost ancestor
 * view that ends editing. Editing start and end set Frame.Active, which switches the shown text
 * between Frame.Text and Frame.DisplayText. Unbind removes each handler and the recognizer before
 * the base unbinding runs.
 */
using System;
using UIKit;
using Foundation;

namespace EnCore
{
    internal class TextEditorFrameWithUISearchBarBinder : BindingController<UISearchBar, ITextEditorFrame>
    {

        private UITapGestureRecognizer _tap;
        private UIView _parent;
        private UITextFieldChange _changeHandler;

        protected override void Bind()
        {
            Frame.PropertyChanged += OnFramePropertyChanged;
            UpdateText();
            // The placeholder is set only when a hint exists, so a placeholder already on the view
            // is otherwise kept.
            if (Frame.DisplayHint != null)
                UpdateHint();
            View.TextChanged += OnViewTextChanged;
            View.OnEditingStarted += OnEditingDidBegin;
            View.OnEditingStopped += OnEditingDidEnd;
            View.SearchButtonClicked += OnSearchButtonClicked;
            View.CancelButtonClicked += OnViewCancelButtonClicked;
            UpdateKeyboardType();
            UpdateKeyboardReturnKey();
            // Only the first text-field subview gets the frame; the loop stops there.
            foreach (var subview in View.Subviews)
            {
                if (subview is UITextField)
                {
                    subview.BindFrame(Frame);
                    break;
                }
            }

            // Walks up to the view with no superview so taps anywhere in that hierarchy are seen.
            // If the bar has no superview, no recognizer is added.
            _parent = View.Superview;
            while (_parent != null && _parent.Superview != null)
                _parent = _parent.Superview;

            if (_parent != null)
            {
                _tap = new UITapGestureRecognizer();
                _tap.AddTarget(OnOutsideSearchBarTapped);
                // Taps still reach the views under them; the recognizer only ends editing
                // alongside.
                _tap.CancelsTouchesInView = false;
                _parent.AddGestureRecognizer(_tap);
            }
        }

        private void OnOutsideSearchBarTapped()
        {
            // Passing true forces whatever view in the hierarchy is first responder to resign,
            // closing the keyboard.
            _parent.EndEditing(true);
        }

        private void OnViewTextChanged(object sender, UISearchBarTextChangedEventArgs e)
        {
            if (View == null)
                return;
            
            // Equal text is skipped, so the frame is not written, and raises no change
            // notifications, when nothing changed.
            if (Frame.Text == View.Text)
                return;
            Frame.Text = View.Text;
        }

        private void OnViewCancelButtonClicked(object sender, EventArgs e)
        {
            // Cancel clears the frame's text rather than the bar's directly.
            Frame.Text = string.Empty;
        }

        private void UpdateKeyboardReturnKey()
        {
            // Values not listed here leave the current return key unchanged.
            switch (Frame.ReturnKeyType)
            {
                case EditorRequestType.Default:
                    View.ReturnKeyType = UIReturnKeyType.Default;
                    break;
                case EditorRequestType.Next:
                    View.ReturnKeyType = UIReturnKeyType.Next;
                    break;
                case EditorRequestType.Send:
                    View.ReturnKeyType = UIReturnKeyType.Send;
                    break;
                case EditorRequestType.Search:
                    View.ReturnKeyType = UIReturnKeyType.Search;
                    break;
                case EditorRequestType.Go:
                    View.ReturnKeyType = UIReturnKeyType.Go;
                    break;
                case EditorRequestType.Done:
                    View.ReturnKeyType = UIReturnKeyType.Done;
                    break;
            }
        }

        private void UpdateKeyboardType()
        {
            // Masking is reset first so that leaving TextPassword turns it off. An InputType not
            // listed keeps the current keyboard type, unmasked.
            View.SecureTextEntry = false;
            switch (Frame.InputType)
            {
                case InputType.Default:
                    View.KeyboardType = UIKeyboardType.Default;
                    break;
                case InputType.Email:
                    View.KeyboardType = UIKeyboardType.EmailAddress;
                    break;
                case InputType.Number:
                    // Number uses the decimal pad, so a decimal separator can be typed.
                    View.KeyboardType = UIKeyboardType.DecimalPad;
                    break;
                case InputType.Phone:
                    View.KeyboardType = UIKeyboardType.PhonePad;
                    break;
                case InputType.TextPassword:
                    View.KeyboardType = UIKeyboardType.Default;
                    View.SecureTextEntry = true;
                    break;
            }
        }

        protected override void Unbind()
        {
            Frame.PropertyChanged -= OnFramePropertyChanged;
            View.TextChanged -= OnViewTextChanged;
            View.OnEditingStarted -= OnEditingDidBegin;
            View.OnEditingStopped -= OnEditingDidEnd;
            View.SearchButtonClicked -= OnSearchButtonClicked;
            _changeHandler = null;
            View.CancelButtonClicked -= OnViewCancelButtonClicked;
            // If Bind found no superview there is no recognizer to remove.
            if (_parent != null)
            {
                _parent.RemoveGestureRecognizer(_tap);
            }    
            _tap = null;
            _parent = null;
            base.Unbind();
        }

        private void OnFramePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            // Property names are matched as literal strings; names not listed here are ignored.
            if (args.PropertyName == "DisplayText")
            {
                UpdateText();
                return;
            }

            if (args.PropertyName == "DisplayHint")
            {
                UpdateHint();
                return;
            }

            // Active decides which frame value UpdateText shows, so the text is refreshed when it
            // flips.
            if (args.PropertyName == "Active")
            {
                UpdateText();
                return;
            }

            if (args.PropertyName == "InputType")
            {
                UpdateKeyboardType();
                return;
            }

            if (args.PropertyName == "ReturnKeyType")
            {
                UpdateKeyboardReturnKey();
                return;
            }
        }

        private void OnViewTextChanged(object sender, EventArgs e)
        {
            Frame.Text = View.Text;
        }

        private void UpdateText()
        {
            // While editing, the raw Text is shown; otherwise the DisplayText is shown, with null
            // shown as empty.
            if (Frame.Active)
            {
                View.Text = Frame.Text ?? string.Empty;
            }
            else
            {
                View.Text = Frame.DisplayText ?? string.Empty;
            }
        }

        private void UpdateHint()
        {
            View.Placeholder = Frame.DisplayHint;
        }

        private void OnEditingDidBegin(object sender, EventArgs e)
        {
            Frame.Active = true;
        }

        private void OnEditingDidEnd(object sender, EventArgs e)
        {
            Frame.Active = false;
        }

        private void OnSearchButtonClicked(object sender, EventArgs e) {
            // The search button always requests the Search action, whatever ReturnKeyType is.
            Frame.RequestEditorAction(EditorRequestType.Search);
        }

        private bool OnChangeCharacter(UITextField textField, NSRange range, string replacementString)
        {
            if (_changeHandler != null)
            {
                var allow = _changeHandler(textField, range, replacementString);
                if (!allow)
                    return false;
            }

            if (Frame.MaxLength <= 0)
                return true;

            var textFieldLength = textField.Text.Length;
            var replacementStringLength = replacementString.Length;
            var rangeLength = range.Length;
            var newLength = textFieldLength - rangeLength + replacementStringLength;

            return newLength <= Frame.MaxLength;
        }
    }
}
