/*
 * Binds a text editor frame to a text field in both directions. Bind pushes the frame's text,
 * hint, keyboard type and return key into the field. It keeps the field's existing
 * ShouldChangeCharacters handler and installs one that consults it first and then enforces
 * Frame.MaxLength. It also sends each edit to Frame.Text, sets Frame.Active on editing start and
 * end, and adds a Done toolbar when the frame asks for one. Return-key presses and toolbar taps
 * both request the frame's ReturnKeyType action. Unbind restores the saved handler and undoes the
 * rest before the base unbinding runs.
 */
using System;
using UIKit;
using Foundation;
using EnCore.Helpers;

namespace EnCore
{
    internal class TextEditorFrameWithUITextFieldBinder : BindingController<UITextField, ITextEditorFrame>
    {
        private UITextFieldChange _changeHandler;

        protected override void Bind()
        {
            Frame.PropertyChanged += OnFramePropertyChanged;
            UpdateText();
            if (Frame.DisplayHint != null)
                UpdateHint();
            // The field's earlier handler is kept so OnChangeCharacter can chain to it and Unbind
            // can put it back.
            _changeHandler = View.ShouldChangeCharacters;
            View.ShouldChangeCharacters = OnChangeCharacter;
            View.EditingChanged += OnViewTextChanged;
            View.EditingDidBegin += OnEditingDidBegin;
            View.EditingDidEnd += OnEditingDidEnd;
            View.ShouldReturn = OnViewShouldReturn;
            UpdateKeyboardType();
            UpdateKeyboardReturnKey();
            // At bind time the toolbar is only added; with DoneToolbarRequired false nothing is
            // removed.
            if(Frame.DoneToolbarRequired)
                UpdateDoneToolbar();
        }

        private bool OnViewShouldReturn(UITextField textField)
        {
            // The action is requested for every return press; the method then answers false only
            // when ReturnKeyType is Default.
            Frame.RequestEditorAction(Frame.ReturnKeyType);
            if (Frame.ReturnKeyType == EditorRequestType.Default)
                return false;
            return true;
        }

        private void UpdateKeyboardReturnKey()
        {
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
            // Masking is reset first so that leaving TextPassword turns it off; an InputType not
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

        private void UpdateDoneToolbar()
        {
            if (Frame.DoneToolbarRequired)
            {
                // The callback reads Frame.ReturnKeyType when tapped, so it requests whatever
                // action is current at that moment.
                DoneToolbarHelper.AddDoneToolbar(View, () => Frame.RequestEditorAction(Frame.ReturnKeyType), Frame.DoneToolbarButtonName);
            }
            else
            {
                DoneToolbarHelper.RemoveDoneToolbar(View);
            }
        }

        protected override void Unbind()
        {
            Frame.PropertyChanged -= OnFramePropertyChanged;
            View.EditingDidBegin -= OnEditingDidBegin;
            View.EditingDidEnd -= OnEditingDidEnd;
            View.EditingChanged -= OnViewTextChanged;
            // Puts back the handler saved in Bind so the field filters input as it did before
            // binding.
            View.ShouldChangeCharacters = _changeHandler;
            _changeHandler = null;
            View.ShouldReturn = null;
            if (Frame.DoneToolbarRequired)
                DoneToolbarHelper.RemoveDoneToolbar(View);
            base.Unbind();
        }

        private void OnFramePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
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
            
            // A return-key change also rebuilds the toolbar.
            if (args.PropertyName == "ReturnKeyType") {
                UpdateKeyboardReturnKey();
                UpdateDoneToolbar();
                return;
            }
                
            // These two checks have no return, but a name can match only one of them, so at most
            // one rebuild happens.
            if (args.PropertyName == nameof(Frame.DoneToolbarRequired)) {
                UpdateDoneToolbar();
            }
            
            if (args.PropertyName == nameof(Frame.DoneToolbarButtonName)) {
                UpdateDoneToolbar();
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

        private bool OnChangeCharacter(UITextField textField, NSRange range, string replacementString)
        {
            // A veto from the handler saved in Bind wins before any length check.
            if (_changeHandler != null)
            {
                var allow = _changeHandler(textField, range, replacementString);
                if (!allow)
                    return false;
            }

            // A MaxLength of zero or less means no limit.
            if (Frame.MaxLength <= 0)
                return true;

            var textFieldLength = textField.Text.Length;
            var replacementStringLength = replacementString.Length;
            var rangeLength = range.Length;
            // This is the length after the edit: the current length minus the replaced range plus
            // the inserted text. For example, "hello" (5) with a 2-character range replaced by
            // "abc" (3) gives 5 - 2 + 3 = 6, which is rejected when MaxLength is 5.
            var newLength = textFieldLength - rangeLength + replacementStringLength;

            return newLength <= Frame.MaxLength;
        }
    }
}
