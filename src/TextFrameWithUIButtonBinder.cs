/*
 * Shows a text frame's DisplayText as a button's normal-state title, refreshing it on each
 * DisplayText change and unsubscribing in Unbind.
 */
using EnCore;
using UIKit;
using CoreGraphics;
using Foundation;

namespace EnCore
{
    public class TextFrameWithUIButtonBinder : BindingController<UIButton, ITextFrame>
    {
        protected override void Bind()
        {
            UpdateText();
            Frame.PropertyChanged += OnFramePropertyChanged;
        }

        protected override void Unbind()
        {
            Frame.PropertyChanged -= OnFramePropertyChanged;
            base.Unbind();
        }

        private void OnFramePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "DisplayText")
            {
                UpdateText();
            }
        }

        private void UpdateText()
        {
            // A null DisplayText leaves the current title in place instead of clearing it.
            if (Frame.DisplayText == null)
                return;
            
            View.SetTitle(Frame.DisplayText, UIControlState.Normal);
        }
    }
}
