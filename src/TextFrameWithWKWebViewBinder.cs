/*
 * Shows a frame's Text as HTML in a WKWebView. Bind loads it once and subscribes, each Text change
 * reloads the whole page, and Unbind unsubscribes.
 */
using System.ComponentModel;
using WebKit;

namespace EnCore
{
    public class TextFrameWithWKWebViewBinder : BindingController<WKWebView, ITextFrame>
    {
        #region BindingController Members

        protected override void Bind()
        {
            UpdateContent();
            Frame.PropertyChanged += OnFramePropertyChanged;
        }

        protected override void Unbind()
        {
            Frame.PropertyChanged -= OnFramePropertyChanged;
            base.Unbind();
        }

        private void OnFramePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "Text")
            {
                UpdateContent();
            }
        }

        private void UpdateContent()
        {
            // With a null base URL, relative links in the HTML have nothing to resolve against.
            View.LoadHtmlString(Frame.Text, null);
        }

        #endregion
    }
}
