/*
 * Shows a text frame's DisplayText in a text view, refreshing it through the base class's
 * DisplayText subscription helper; this binder adds no unbinding of its own.
 */
using UIKit;

namespace EnCore
{
    public class TextFrameWithUITextViewBinder : BindingController<UITextView, ITextFrame>
    { 
        protected override void Bind()
        {
            SubscribeOnPropertyChanged(Frame, "DisplayText", UpdateText);
            UpdateText();
        }

        private void UpdateText()
        {
            View.Text = Frame.DisplayText;
        }
    }
}
