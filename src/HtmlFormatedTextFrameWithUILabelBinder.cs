/*
 * Shows HTML text from a frame in a UILabel. The HTML is parsed into an attributed string, then
 * each font run is moved to the label's font family and point size while its bold and italic
 * traits are kept. Bind clears the label, renders once and subscribes to PropertyChanged. Each
 * DisplayText change renders again, and Unbind unsubscribes.
 */
using System;
using System.ComponentModel;
using UIKit;
using Foundation;

namespace EnCore
{
    public class HtmlFormatedTextFrameWithUILabelBinder : BindingController<UILabel, HtmlFormatedTextFrame>
    {
        #region BindingController Members
        
        protected override void Bind()
        {
            // Starts from an empty attributed string, so the label shows nothing if the first
            // render fails.
            View.AttributedText = new NSAttributedString();
            RecreateToken();
            UpdateText();
            Frame.PropertyChanged += OnFramePropertyChanged;
        }

        protected override void Unbind()
        {
            Frame.PropertyChanged -= OnFramePropertyChanged;
            base.Unbind();
        }

        private void OnFramePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "DisplayText")
            {
                RecreateToken();
                UpdateText();
            }
        }

        private void UpdateText()
        {
            // A failed render is only written to the console, and the label keeps its previous
            // text.
            try
            {
                View.AttributedText = GetAttributedString();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"{ex.Message}\n{ex.StackTrace}");
            }
        }

        private NSMutableAttributedString GetAttributedString()
        {
            var attributedOptions = new NSAttributedStringDocumentAttributes();
            NSError outError = null;
            attributedOptions.DocumentType = NSDocumentType.HTML;
            // The display text is encoded as UTF-16 and parsed as an HTML document, and parse
            // errors come back through outError.
            var styledAttributedString = new NSAttributedString(NSData.FromString(Frame.DisplayText, NSStringEncoding.Unicode), attributedOptions, ref outError);

            if (outError != null)
            {
                // Turning the parse error into an exception makes UpdateText leave the label
                // unchanged.
                throw new Exception(outError.LocalizedFailureReason);
            }
                
            var mutableString = new NSMutableAttributedString(styledAttributedString);

            var range = new NSRange(0, mutableString.Length);
                
            // Only runs that carry a font attribute are changed, because a null value fails the
            // UIFont cast and is skipped.
            mutableString.EnumerateAttribute(UIStringAttributeKey.Font, range,
                NSAttributedStringEnumeration.LongestEffectiveRangeNotRequired, (NSObject value, NSRange r, ref bool stop) =>
                {
                    var font = value as UIFont;
                            
                    if (font != null)
                    {
                        var symbolicTraits = font.FontDescriptor.SymbolicTraits;
                        // The run's family is replaced by the label's, and bold and italic are
                        // then set again from the traits the parsed font had.
                        var descriptor = font.FontDescriptor.CreateWithFamily(View.Font.FamilyName);
                        
                        if (symbolicTraits.HasFlag(UIFontDescriptorSymbolicTraits.Bold))
                        {
                            descriptor = descriptor.CreateWithTraits(UIFontDescriptorSymbolicTraits.Bold);
                        }
                        if (symbolicTraits.HasFlag(UIFontDescriptorSymbolicTraits.Italic))
                        {
                            // CreateWithTraits sets the whole trait set, so bold is kept with italic.
                            descriptor = descriptor.CreateWithTraits(descriptor.SymbolicTraits | UIFontDescriptorSymbolicTraits.Italic);
                        }
                        // A null descriptor leaves the run with the font that came from the HTML.
                        if (descriptor != null)
                        {
                            // Every converted run takes the label's point size, so an HTML heading
                            // and body text end up the same size.
                            mutableString.AddAttribute(UIStringAttributeKey.Font, UIFont.FromDescriptor(descriptor, View.Font.PointSize), r);
                        }
                    }
                });

            return mutableString;
        }

        #endregion
    }
}
