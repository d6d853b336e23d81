/*
 * Loads the bound string into a web view as an HTML document with no base URL, and needs no
 * unbinding.
 */
using WebKit;
using Foundation;

namespace EnCore
{
    public class StringWithWKWebViewBinder : BindingController<WKWebView, string>
    {
        protected override bool NeedUnbind { get { return false; } }

        protected override void Bind()
        {
            View.LoadHtmlString(Frame, null);
        }
    }
}
