/*
 * Puts the bound string into a label, keeping any existing styling. Mutable attributed text is
 * copied, its characters are replaced and the copy is assigned back; other labels just get plain
 * text.
 */
using UIKit;
using Foundation;
using CoreGraphics;

namespace EnCore
{
    public class StringWithUILabelBinder : BindingController<UILabel, string>
    {
        protected override bool NeedUnbind { get { return false; } }

        protected override void Bind()
        {
            // On this path a null string is written as empty; the plain-text path below assigns it
            // as is.
            if (View.AttributedText != null && View.AttributedText is NSMutableAttributedString)
            {
                //save attributes
                NSMutableAttributedString attributedText = (NSMutableAttributedString)View.AttributedText.MutableCopy();
                //change text
                attributedText.MutableString.SetString(new NSString(Frame ?? string.Empty));
                View.AttributedText = attributedText;
            }
            else
            {
                View.Text = Frame;
            }
        }
    }
}
