// Stand-in for the iOS SDK (WebKit) on Linux: keeps pages, history and cookies and calls back as WebKit does; renders nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using CoreGraphics;
using Foundation;
using UIKit;

namespace WebKit
{
    /// <summary>Cookies of a web view's data store: a plain list.</summary>
    public class WKHttpCookieStore : NSObject
    {
        internal readonly List<NSHttpCookie> Cookies = new List<NSHttpCookie>();

        public Task SetCookieAsync(NSHttpCookie cookie)
        {
            lock (Cookies)
                NSHttpCookie.Store(Cookies, cookie);
            return Task.CompletedTask;
        }

        public void GetAllCookies(Action<NSHttpCookie[]> completionHandler)
        {
            NSHttpCookie[] cookies;
            lock (Cookies)
                cookies = Cookies.ToArray();
            completionHandler(cookies);
        }
    }

    /// <summary>Website data of web views; of the data types only cookies are kept.</summary>
    public class WKWebsiteDataStore : NSObject
    {
        private static readonly NSString _cookies = new NSString("WKWebsiteDataTypeCookies");

        public static WKWebsiteDataStore DefaultDataStore { get; } = new WKWebsiteDataStore();

        public static NSSet<NSString> AllWebsiteDataTypes { get; } = new NSSet<NSString>(_cookies, new NSString("WKWebsiteDataTypeDiskCache"), new NSString("WKWebsiteDataTypeMemoryCache"), new NSString("WKWebsiteDataTypeLocalStorage"));

        public WKHttpCookieStore HttpCookieStore { get; } = new WKHttpCookieStore();

        /// <summary>Removes the data of the types; cookies carry no date, so the date only has to be in the past.</summary>
        public Task RemoveDataOfTypesAsync(NSSet<NSString> dataTypes, NSDate date)
        {
            if (dataTypes.Items.Contains(_cookies) && date.SecondsSinceReferenceDate <= NSDate.Now.SecondsSinceReferenceDate)
            {
                lock (HttpCookieStore.Cookies)
                    HttpCookieStore.Cookies.Clear();
            }
            return Task.CompletedTask;
        }
    }

    /// <summary>Settings of a web view.</summary>
    public class WKWebViewConfiguration : NSObject
    {
        public WKWebsiteDataStore WebsiteDataStore { get; set; } = WKWebsiteDataStore.DefaultDataStore;
    }

    /// <summary>One navigation of a web view.</summary>
    public class WKNavigation : NSObject { }

    /// <summary>A response a navigation received.</summary>
    public class WKNavigationResponse : NSObject
    {
        public WKNavigationResponse(NSUrlResponse response)
        {
            Response = response;
        }

        public NSUrlResponse Response { get; }
    }

    /// <summary>Whether a navigation goes on after its response.</summary>
    public enum WKNavigationResponsePolicy : long
    {
        Cancel = 0,
        Allow = 1,
    }

    /// <summary>Told of a web view's navigations; the defaults do nothing.</summary>
    public class WKNavigationDelegate : NSObject
    {
        public virtual void DecidePolicy(WKWebView webView, WKNavigationResponse navigationResponse, Action<WKNavigationResponsePolicy> decisionHandler) { }

        public virtual void DidCommitNavigation(WKWebView webView, WKNavigation navigation) { }

        public virtual void DidFinishNavigation(WKWebView webView, WKNavigation navigation) { }

        public virtual void DidFailNavigation(WKWebView webView, WKNavigation navigation, NSError error) { }

        public virtual void DidReceiveAuthenticationChallenge(WKWebView webView, NSUrlAuthenticationChallenge challenge, Action<NSUrlSessionAuthChallengeDisposition, NSUrlCredential> completionHandler) { }
    }

    /// <summary>Result of a script run in a web view.</summary>
    public delegate void WKJavascriptEvaluationResult(NSObject result, NSError error);

    /// <summary>
    /// A web view. Loads are queued on the main queue: an HTML string, or a file: URL's file (an
    /// http(s) URL fails: there is no network). A load keeps the page, URL (about:blank for HTML
    /// without a base) and title, joins the history, then calls DidCommitNavigation and
    /// DidFinishNavigation; a failure calls DidFailNavigation. Scripts: document.body.innerHTML
    /// and document.title.
    /// </summary>
    public class WKWebView : UIView
    {
        private readonly List<(NSUrl Url, string Html)> _history = new List<(NSUrl, string)>();
        private int _current = -1, _pending, _generation;
        private string _html;

        public WKWebView(CGRect frame, WKWebViewConfiguration configuration) : base(frame)
        {
            Configuration = configuration;
        }

        public WKWebViewConfiguration Configuration { get; }

        /// <summary>The page last loaded, for tests.</summary>
        internal string LoadedHtml => _html;

        public WKNavigationDelegate NavigationDelegate { get; set; }

        public NSUrl Url { get; private set; }

        public string Title { get; private set; }

        public bool IsLoading => _pending > 0;

        public bool CanGoBack => _current > 0;

        public bool CanGoForward => _current < _history.Count - 1;

        public WKNavigation LoadHtmlString(string htmlString, NSUrl baseUrl)
        {
            ArgumentNullException.ThrowIfNull(htmlString);
            return Start(() => (baseUrl ?? new NSUrl("about:blank"), htmlString), null);
        }

        public WKNavigation LoadRequest(NSUrlRequest request) => Start(() => Fetch(request.Url), null);

        public WKNavigation GoBack() => CanGoBack ? Revisit(_current - 1) : null;

        public WKNavigation GoForward() => CanGoForward ? Revisit(_current + 1) : null;

        public WKNavigation Reload() => _current >= 0 ? Revisit(_current) : null;

        /// <summary>Drops the loads that have not run yet.</summary>
        public void StopLoading()
        {
            _generation++;
            _pending = 0;
        }

        /// <summary>Answers document.body.innerHTML (the whole page when it has no body) and document.title; any other script ends with an error.</summary>
        public void EvaluateJavaScript(string javascript, WKJavascriptEvaluationResult completionHandler)
        {
            var script = javascript?.Trim().TrimEnd(';').Trim();
            var body = Regex.Match(_html ?? "", @"<body[^>]*>(.*)</body>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            var result = script == "document.body.innerHTML" ? (body.Success ? body.Groups[1].Value : _html ?? "")
                : script == "document.title" ? Title ?? "" : null;
            if (result != null)
                completionHandler?.Invoke(new NSString(result), null);
            else
                completionHandler?.Invoke(null, Error("WKErrorDomain", 4, "A JavaScript exception occurred", null));
        }

        public Task<NSObject> EvaluateJavaScriptAsync(string javascript)
        {
            var done = new TaskCompletionSource<NSObject>();
            EvaluateJavaScript(javascript, (result, error) =>
            {
                if (error != null)
                    done.SetException(new NSErrorException(error));
                else
                    done.SetResult(result);
            });
            return done.Task;
        }

        /// <summary>Loads a history entry again, a file from the disk.</summary>
        private WKNavigation Revisit(int index)
        {
            var entry = _history[index];
            return Start(() => entry.Url.IsFileUrl ? Fetch(entry.Url) : entry, index);
        }

        /// <summary>Queues a load; the page is made when it runs, and an NSErrorException from that fails it.</summary>
        private WKNavigation Start(Func<(NSUrl Url, string Html)> page, int? historyIndex)
        {
            var navigation = new WKNavigation();
            var generation = _generation;
            _pending++;
            MainLoop.Post(() =>
            {
                if (generation != _generation)
                    return;
                (NSUrl Url, string Html) loaded;
                try
                {
                    loaded = page();
                }
                catch (NSErrorException e)
                {
                    _pending--;
                    NavigationDelegate?.DidFailNavigation(this, navigation, e.Error);
                    return;
                }
                if (historyIndex == null)
                {
                    _history.RemoveRange(_current + 1, _history.Count - _current - 1);
                    _history.Add(loaded);
                    _current = _history.Count - 1;
                }
                else
                {
                    _current = historyIndex.Value;
                }
                (Url, _html) = loaded;
                var title = Regex.Match(_html, @"<title[^>]*>(.*?)</title>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                Title = title.Success ? WebUtility.HtmlDecode(title.Groups[1].Value).Trim() : "";
                NavigationDelegate?.DidCommitNavigation(this, navigation);
                _pending--;
                NavigationDelegate?.DidFinishNavigation(this, navigation);
            });
            return navigation;
        }

        /// <summary>A file: URL's file; anything else fails, as there is no network.</summary>
        private static (NSUrl, string) Fetch(NSUrl url)
        {
            if (url.IsFileUrl && File.Exists(url.Path))
                return (url, File.ReadAllText(url.Path));
            throw new NSErrorException(url.IsFileUrl
                ? Error("NSURLErrorDomain", -1100, "The requested URL was not found on this server.", url)
                : Error("NSURLErrorDomain", -1009, "The Internet connection appears to be offline.", url));
        }

        private static NSError Error(string domain, nint code, string description, NSUrl url)
        {
            var keys = new List<NSObject> { new NSString("NSLocalizedDescription"), new NSString("NSLocalizedFailureReason") };
            var values = new List<NSObject> { new NSString(description), new NSString(description.TrimEnd('.')) };
            if (url != null)
            {
                keys.Add(new NSString("NSErrorFailingURLStringKey"));
                values.Add(new NSString(url.AbsoluteString));
            }
            return new NSError(new NSString(domain), code, NSDictionary.FromObjectsAndKeys(values.ToArray(), keys.ToArray()));
        }
    }
}
