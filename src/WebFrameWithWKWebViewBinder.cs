/*
 * Connects a WKWebView to a web frame in both directions and answers the frame's IWebManager
 * calls. Bind passes itself to Frame.ExtendBy as an IWebManager and installs a navigation
 * delegate. It then copies the shared cookie storage into the web view's data store and chains
 * UpdateView after that task. Navigation callbacks write the loaded Url and page body back to the
 * frame and raise its loading events, and _propertyChangedBlocked keeps those writes from starting
 * a new load. Frame changes to Content or Url load the new page.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Foundation;
using WebKit;
using UIKit;

namespace EnCore
{
    public class WebFrameWithWKWebViewBinder : BindingController<WKWebView, IWebFrame>, IWebManager
    {
        /// <summary>
        /// WORKAROUND: Volatile property to prevent possible endless loop when updating both Content 
        /// and Url properties (which will trigger the other property changed event again). 
        /// </summary>
        volatile bool _propertyChangedBlocked;

        #region BindingController Members

        protected override void Bind()
        {
            Frame.ExtendBy<IWebManager>(this);
            Frame.PropertyChanged += OnPropertyChanged;
            View.NavigationDelegate = new NavigationDelegate(this);

            UpdateCookies().OnFaultOnUI(ex => Log.Error(ex.Message)).OnContinueOnUI(UpdateView);
        }

        
        protected override void Unbind()
        {
            View.NavigationDelegate = null;
            Frame.PropertyChanged -= OnPropertyChanged;
            base.Unbind();
        }

        #endregion

        async Task UpdateCookies()
        {
            // Website data modified since the distant past, which is all of it, is removed first,
            // so the web view starts from the shared storage's cookies.
            await View.Configuration.WebsiteDataStore.RemoveDataOfTypesAsync(WKWebsiteDataStore.AllWebsiteDataTypes, NSDate.DistantPast);
            
            foreach (NSHttpCookie cookie in NSHttpCookieStorage.SharedStorage.Cookies)
            {
                // Each cookie is awaited in turn, so the task completes only after every cookie
                // has been set.
                await View.Configuration.WebsiteDataStore.HttpCookieStore.SetCookieAsync(cookie);
            }
        }

        void UpdateView()
        {
            // Content takes precedence, and Url then serves as the base URL for its relative
            // links.
            if (Frame.Content != null)
            {
                View.LoadHtmlString(Frame.Content, Frame.Url);
            }
            else if (Frame.Url != null)
            {
                View.LoadRequest(new NSUrlRequest(Frame.Url));
            }
        }

        #region WebManager Members

        void OnLoadStarted(object sender, EventArgs e)
        {
            // Writing Url back raises PropertyChanged, and the flag makes OnPropertyChanged ignore
            // it, so the committed page is not requested a second time.
            _propertyChangedBlocked = true;
            Uri url = new Uri(View.Url.AbsoluteString);
            Frame.Url = url;
            _propertyChangedBlocked = false;
            Frame.PageLoadingStarted(url);
        }

        void OnLoadFinished(object sender, EventArgs e)
        {
            // Only the body's inner HTML is read back, so after a load Content holds no head
            // element, and a null result sets Content to null.
            View.EvaluateJavaScript("document.body.innerHTML", (result, error) =>
            {
                _propertyChangedBlocked = true;
                Frame.Content = result?.ToString();
                _propertyChangedBlocked = false;
                Frame.PageLoadingFinished(View.Url.AbsoluteString == null ? null : new Uri(View.Url.AbsoluteString));
            });
        }

        void OnLoadError(object sender, UIWebErrorArgs e)
        {
            // The failing URL is read from the error's user info, and the message joins the
            // failure reason and the description.
            Frame.PageLoadingFailed(new Uri(e.Error.UserInfo["NSErrorFailingURLStringKey"].ToString()),
                new Exception(e.Error.LocalizedFailureReason + ". " + e.Error.LocalizedDescription));
        }

        #endregion

        void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_propertyChangedBlocked)
            {
                return;
            }

            switch (e.PropertyName)
            {
                case "Content":
                    // A null Content or Url loads an empty page, which clears the page shown
                    // before.
                    if (Frame.Content == null)
                    {
                        View.LoadHtmlString("", null);
                    }
                    else
                    {
                        View.LoadHtmlString(Frame.Content, null);
                    }
                    break;
                case "Url":

                    if (Frame.Url == null)
                    {
                        View.LoadHtmlString("", null);
                    }
                    else
                    {
                        View.LoadRequest(new NSUrlRequest(Frame.Url));
                    }
                    break;
            }
        }

        #region IWebManager implementation

        bool IWebManager.CanGoBack()
        {
            return View.CanGoBack;
        }

        bool IWebManager.CanGoForward()
        {
            return View.CanGoForward;
        }

        Task<string> IWebManager.EvaluateJavascript(string javascript)
        {   
            // A failing script faults the returned task; a script without a value gives null.
            return View.EvaluateJavaScriptAsync(javascript).ContinueWith(task => task.Result?.ToString());
        }

        string IWebManager.GetPageTitle()
        {
            return View.Title;
        }

        void IWebManager.GoBack()
        {
            View.GoBack();
        }

        void IWebManager.GoForward()
        {
            View.GoForward();
        }

        bool IWebManager.IsLoading()
        {
            return View.IsLoading;
        }

        void IWebManager.Reload()
        {
            View.Reload();
        }

        void IWebManager.StopLoading()
        {
            View.StopLoading();
        }

        /// <summary>
        /// Forwards WKWebView navigation callbacks to the binder: a commit is reported as a load
        /// start, a finish as a finished load and a failure as a load error.
        /// </summary>
        class NavigationDelegate : WKNavigationDelegate
        {
            private readonly WebFrameWithWKWebViewBinder _binder;

            public NavigationDelegate(WebFrameWithWKWebViewBinder binder)
            {
                _binder = binder;
            }

            /// <summary>
            /// Every response is allowed. HTTP responses first copy the web view's cookies back into
            /// the shared storage, so the native side sees cookies set by the page.
            /// </summary>
            public override void DecidePolicy(WKWebView webView, WKNavigationResponse navigationResponse, Action<WKNavigationResponsePolicy> decisionHandler)
            {
                if (!(navigationResponse.Response is NSHttpUrlResponse))
                {
                    decisionHandler?.Invoke(WKNavigationResponsePolicy.Allow);
                    return;
                }

                // The cookie copy runs asynchronously, and the response is allowed without waiting
                // for it.
                webView.Configuration.WebsiteDataStore.HttpCookieStore.GetAllCookies((cookies) =>
                {
                    cookies.Foreach((c) =>
                    {
                        NSHttpCookieStorage.SharedStorage.SetCookie(c);
                    });
                });

                decisionHandler?.Invoke(WKNavigationResponsePolicy.Allow);
            }

            public override void DidFinishNavigation(WKWebView webView, WKNavigation navigation)
            {
                _binder.OnLoadFinished(this, EventArgs.Empty);
            }

            public override void DidFailNavigation(WKWebView webView, WKNavigation navigation, NSError error)
            {
                _binder.OnLoadError(this, new UIWebErrorArgs(error));
            }

            public override void DidCommitNavigation(WKWebView webView, WKNavigation navigation)
            {
                _binder.OnLoadStarted(this, EventArgs.Empty);
            }

            public override void DidReceiveAuthenticationChallenge(WKWebView webView, NSUrlAuthenticationChallenge challenge, Action<NSUrlSessionAuthChallengeDisposition, NSUrlCredential> completionHandler)
            {
                // Every authentication challenge gets the system's default handling, and no
                // credential is supplied.
                completionHandler?.Invoke(NSUrlSessionAuthChallengeDisposition.PerformDefaultHandling, null);
            }
        }

        #endregion
    }
}
