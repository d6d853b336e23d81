/*
 * Binds a text editor frame to a multi-line text view. Bind shows the frame's DisplayText, sets
 * editability from the frame's state, and applies the keyboard type and return key. It installs a
 * text-change filter that turns a newline into an editor action and enforces Frame.MaxLength,
 * sends every edit to Frame.Text, and sets Frame.Active when editing begins or ends. The begin and
 * end editing conditions are set only if the view has none, and Unbind clears them only if they
 * are still this binder's. A Done toolbar is added when the frame asks for one.
 */
using System;
using UIKit;
using Foundation;
using EnCore.Helpers;

namespace EnCore
{
    public class TextEditorFrameWithUITextViewBinder : BindingController<UITextView, ITextEditorFrame>
    {
        protected override void Bind()
        {
            Frame.PropertyChanged += OnFramePropertyChanged;
            UpdateText();
            UpdateHint();
            UpdateState();
            View.ShouldChangeText = OnChangeText;
            View.Changed += OnViewTextChanged;
			// An existing condition is kept; Frame.Active is still set through the Started and
			// Ended events below.
			if (View.ShouldBeginEditing == null)
            	View.ShouldBeginEditing = ShouldBeginEditing;
			if (View.ShouldEndEditing == null)
            	View.ShouldEndEditing = ShouldEndEditing;
			View.Started += OnEditingStarted;
			View.Ended += OnEditingEnded;
            UpdateKeyboardType();
            UpdateKeyboardReturnKey();                       
            if(Frame.DoneToolbarRequired)
                UpdateDoneToolbar();
        }

        private bool ShouldBeginEditing(UITextView textView)
        {
            Frame.Active = true;
            return true;
        }

        private bool ShouldEndEditing(UITextView textView)
        {
            Frame.Active = false;
            return true;
        }
            
		protected override void Unbind()
		{
			// Delegate equality compares target and method, so a new delegate over the same method
			// matches the one set in Bind; a condition installed by other code is left alone.
			if (View.ShouldBeginEditing == new UITextViewCondition(ShouldBeginEditing))
				View.ShouldBeginEditing = null;
			if (View.ShouldEndEditing == new UITextViewCondition(ShouldEndEditing))
				View.ShouldEndEditing = null;
			
            Frame.PropertyChanged -= OnFramePropertyChanged;
            View.Changed -= OnViewTextChanged;
            // Bind replaced any earlier filter, so it is cleared here, not restored.
            View.ShouldChangeText = null;
			View.Started -= OnEditingStarted;
			View.Ended -= OnEditingEnded;
            if (Frame.DoneToolbarRequired)
                DoneToolbarHelper.RemoveDoneToolbar(View);
            base.Unbind();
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

        private void OnFramePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "DisplayText")
            {
                UpdateText();
                return;
            }

            if (args.PropertyName == "Hint")
            {
                UpdateHint();
                return;
            }

            if (args.PropertyName == "State")
            {
                UpdateState();
                return;
            }
                
            if (args.PropertyName == "InputType") {
                UpdateKeyboardType();
                return;
            }
            
            // A return-key change also rebuilds the toolbar, whose callback requests the frame's
            // current ReturnKeyType.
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
            // Unlike the single-line binders, this view always shows DisplayText, whether or not
            // the frame is active.
            View.Text = Frame.DisplayText ?? string.Empty;
        }

        private void UpdateHint()
        {
        }

        private void UpdateState()
        {
            // The view is editable only while the frame reports FrameState.Valid as enabled.
            View.Editable = Frame.IsEnabled(FrameState.Valid);
        }

        private void UpdateDoneToolbar()
        {
            if (Frame.DoneToolbarRequired)
            {
                DoneToolbarHelper.AddDoneToolbar(View, () => Frame.RequestEditorAction(Frame.ReturnKeyType), Frame.DoneToolbarButtonName);
            }
            else
            {
                DoneToolbarHelper.RemoveDoneToolbar(View);
            }        
        }

        private bool OnChangeText(UITextView textView, NSRange range, string text)
        {
            // A lone newline always requests the return-key action, and it is kept out of the text
            // unless ReturnKeyType is Default.
            if (text == "\n")
            {
                Frame.RequestEditorAction(Frame.ReturnKeyType);
                if (Frame.ReturnKeyType != EditorRequestType.Default)
                {
                    return false;
                }
            }

            // A newline under the Default return key falls through and counts toward the length
            // like other text; a MaxLength of zero or less means no limit.
            if (Frame.MaxLength <= 0)
                return true;

            var textFieldLength = textView.Text.Length;
            var replacementStringLength = text.Length;
            var rangeLength = range.Length;
            // For example, 10 characters with a 3-character selection replaced by 1 character
            // gives 10 - 3 + 1 = 8.
            var newLength = textFieldLength - rangeLength + replacementStringLength;

            return newLength <= Frame.MaxLength;
        }

        private void OnEditingStarted(object sender, EventArgs e)
        {
            Frame.Active = true;
        }

        private void OnEditingEnded(object sender, EventArgs e)
        {
            Frame.Active = false;
        }
    }
}
