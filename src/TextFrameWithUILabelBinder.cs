/*
 * Shows a text frame's DisplayText in a label. The text is set once at bind time and again on each
 * DisplayText change, and the subscription is removed in Unbind.
 */
using UIKit;

namespace EnCore
{
    public class TextFrameWithUILabelBinder : BindingController<UILabel, ITextFrame>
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
            // A null DisplayText is assigned as is, which leaves the label empty.
            View.Text = Frame.DisplayText;
        }
    }
}
