// Stand-in for the iOS SDK (WebKit) on Linux: keeps pages, history and cookies and calls back as WebKit does; renders nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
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

        /// <summary>The Cookie header of a request to the URI: the cookies whose domain and path match it.</summary>
        internal string HeaderFor(Uri uri)
        {
            var jar = new CookieContainer();
            lock (Cookies)
            {
                foreach (var cookie in Cookies.Where(c => c.Domain != null))
                    jar.Add(new Cookie(cookie.Name, cookie.Value, cookie.Path, cookie.Domain));
            }
            return jar.GetCookieHeader(uri);
        }

        /// <summary>Keeps the cookies of a response's Set-Cookie headers.</summary>
        internal void Receive(Uri uri, IEnumerable<string> setCookies)
        {
            var jar = new CookieContainer();
            foreach (var header in setCookies)
                jar.SetCookies(uri, header);
            lock (Cookies)
            {
                foreach (Cookie cookie in jar.GetAllCookies())
                    NSHttpCookie.Store(Cookies, new NSHttpCookie(cookie.Name, cookie.Value, cookie.Path, cookie.Domain));
            }
        }
    }

    /// <summary>Website data of web views; of the data types only cookies are kept.</summary>
    public class WKWebsiteDataStore : NSObject
    {
        private static readonly NSString _cookies = new NSString("WKWebsiteDataTypeCookies");

        internal static WKWebsiteDataStore DefaultDataStore { get; } = new WKWebsiteDataStore();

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
        internal WKNavigationResponse(NSUrlResponse response)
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
    /// A web view. A URL load fetches the page: a file: URL's file, or an http(s) request carrying
    /// the cookie store's cookies for the host, whose Set-Cookie headers go into that store (a 401
    /// asking for a password first goes to DidReceiveAuthenticationChallenge). With the response
    /// DecidePolicy is asked: Cancel ends the load; Allow commits it (URL, history,
    /// DidCommitNavigation), then the page read in full is kept with its title and
    /// DidFinishNavigation is called, while a body that breaks off calls DidFailNavigation. A load
    /// with no response keeps the old page: WebKit tells only didFailProvisionalNavigation, which
    /// nothing here overrides. An HTML string commits and finishes with no response. A new load
    /// replaces one still going; the callbacks come on the main queue.
    /// </summary>
    public class WKWebView : UIView
    {
        private static readonly HttpClient _client = new HttpClient(new SocketsHttpHandler { UseCookies = false });
        private readonly List<(NSUrl Url, string Html)> _history = new List<(NSUrl, string)>();
        private int _current = -1;
        private WKNavigation _loading;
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

        public bool IsLoading => _loading != null;

        public bool CanGoBack => _current > 0;

        public bool CanGoForward => _current < _history.Count - 1;

        public WKNavigation LoadHtmlString(string htmlString, NSUrl baseUrl)
        {
            ArgumentNullException.ThrowIfNull(htmlString);
            return Show(baseUrl ?? new NSUrl("about:blank"), htmlString, null);
        }

        public WKNavigation LoadRequest(NSUrlRequest request) => Request(request.Url, null);

        public WKNavigation GoBack() => CanGoBack ? Revisit(_current - 1) : null;

        public WKNavigation GoForward() => CanGoForward ? Revisit(_current + 1) : null;

        public WKNavigation Reload() => _current >= 0 ? Revisit(_current) : null;

        /// <summary>Ends the load that is going; it calls nothing more.</summary>
        public void StopLoading() => _loading = null;

        /// <summary>Answers document.body.innerHTML from the page (the whole page when it has no body); any other script ends with an error.</summary>
        public void EvaluateJavaScript(string javascript, WKJavascriptEvaluationResult completionHandler)
        {
            var body = Regex.Match(_html ?? "", @"<body[^>]*>(.*)</body>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            if (javascript?.Trim().TrimEnd(';').Trim() == "document.body.innerHTML")
                completionHandler?.Invoke(new NSString(body.Success ? body.Groups[1].Value : _html ?? ""), null);
            else
                completionHandler?.Invoke(null, Error("A JavaScript exception occurred", null));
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

        /// <summary>Loads a history entry again: a requested page is fetched anew.</summary>
        private WKNavigation Revisit(int index)
        {
            var (url, html) = _history[index];
            return html == null ? Request(url, index) : Show(url, html, index);
        }

        /// <summary>An HTML string: commits and finishes on the main queue.</summary>
        private WKNavigation Show(NSUrl url, string html, int? historyIndex)
        {
            var navigation = _loading = new WKNavigation();
            MainLoop.Post(() =>
            {
                if (_loading == navigation && Commit(navigation, url, html, historyIndex))
                    Finish(navigation, html);
            });
            return navigation;
        }

        /// <summary>A URL: fetched, then the challenge and the policy are asked on the main queue.</summary>
        private WKNavigation Request(NSUrl url, int? historyIndex)
        {
            var navigation = _loading = new WKNavigation();
            MainLoop.When(Fetch(url, Configuration.WebsiteDataStore.HttpCookieStore), fetched =>
            {
                if (_loading != navigation)
                    return;
                if (!fetched.IsCompletedSuccessfully)
                {
                    _loading = null;
                    return;
                }
                var (response, body, challenged) = fetched.Result;
                var decide = () => Decide(new WKNavigationResponse(response), policy =>
                {
                    if (_loading != navigation)
                        return;
                    if (policy != WKNavigationResponsePolicy.Allow)
                        _loading = null;
                    else if (Commit(navigation, response.Url, null, historyIndex))
                        MainLoop.When(body, read => Read(navigation, read));
                });
                if (challenged && NavigationDelegate != null)
                    NavigationDelegate.DidReceiveAuthenticationChallenge(this, new NSUrlAuthenticationChallenge(), (disposition, credential) => decide());
                else
                    decide();
            });
            return navigation;
        }

        /// <summary>The delegate decides; with none the response is allowed.</summary>
        private void Decide(WKNavigationResponse response, Action<WKNavigationResponsePolicy> decisionHandler)
        {
            if (NavigationDelegate == null)
                decisionHandler(WKNavigationResponsePolicy.Allow);
            else
                NavigationDelegate.DecidePolicy(this, response, decisionHandler);
        }

        /// <summary>Makes the URL the current page (a history entry's, or a new entry); false when a callback started another load.</summary>
        private bool Commit(WKNavigation navigation, NSUrl url, string html, int? historyIndex)
        {
            if (historyIndex == null)
            {
                _history.RemoveRange(_current + 1, _history.Count - _current - 1);
                _history.Add((url, html));
                _current = _history.Count - 1;
            }
            else
            {
                _current = historyIndex.Value;
            }
            (Url, _html, Title) = (url, "", "");
            NavigationDelegate?.DidCommitNavigation(this, navigation);
            return _loading == navigation;
        }

        private void Read(WKNavigation navigation, Task<string> read)
        {
            if (_loading != navigation)
                return;
            if (read.IsCompletedSuccessfully)
            {
                Finish(navigation, read.Result);
                return;
            }
            _loading = null;
            NavigationDelegate?.DidFailNavigation(this, navigation, Error("The network connection was lost.", Url));
        }

        private void Finish(WKNavigation navigation, string html)
        {
            _html = html;
            var title = Regex.Match(html, @"<title[^>]*>(.*?)</title>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            Title = title.Success ? WebUtility.HtmlDecode(title.Groups[1].Value).Trim() : "";
            _loading = null;
            NavigationDelegate?.DidFinishNavigation(this, navigation);
        }

        /// <summary>
        /// The response, its body as it is read, and whether it asks for a password: a file: URL's
        /// file, else an http(s) request with NSURLRequest's 60-second timeout. A missing file or a
        /// refused connection faults.
        /// </summary>
        private static async Task<(NSUrlResponse, Task<string>, bool)> Fetch(NSUrl url, WKHttpCookieStore cookies)
        {
            if (url.IsFileUrl)
                return (new NSUrlResponse(url), Task.FromResult(await File.ReadAllTextAsync(url.Path)), false);
            var uri = new Uri(url.AbsoluteString);
            var request = new HttpRequestMessage(HttpMethod.Get, uri);
            var cookieHeader = cookies.HeaderFor(uri);
            if (cookieHeader.Length > 0)
                request.Headers.Add("Cookie", cookieHeader);
            var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(60));
            var response = await _client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, timeout.Token);
            var answered = response.RequestMessage.RequestUri;
            cookies.Receive(answered, response.Headers.TryGetValues("Set-Cookie", out var set) ? set : Array.Empty<string>());
            return (new NSHttpUrlResponse(answered, (int)response.StatusCode), ReadBody(response, timeout),
                response.StatusCode == HttpStatusCode.Unauthorized && response.Headers.WwwAuthenticate.Count > 0);
        }

        private static async Task<string> ReadBody(HttpResponseMessage response, CancellationTokenSource timeout)
        {
            using (response)
            using (timeout)
                return await response.Content.ReadAsStringAsync(timeout.Token);
        }

        private static NSError Error(string description, NSUrl url)
        {
            var keys = new List<NSObject> { new NSString("NSLocalizedDescription"), new NSString("NSLocalizedFailureReason") };
            var values = new List<NSObject> { new NSString(description), new NSString(description.TrimEnd('.')) };
            if (url != null)
            {
                keys.Add(new NSString("NSErrorFailingURLStringKey"));
                values.Add(new NSString(url.AbsoluteString));
            }
            return new NSError(NSDictionary.FromObjectsAndKeys(values.ToArray(), keys.ToArray()));
        }
    }
}
