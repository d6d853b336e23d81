using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CoreGraphics;
using Foundation;
using WebKit;
using Xunit;

namespace EnCore.iOS.Tests
{
    /// <summary>
    /// Issue 9: an IWebFrame in a WKWebView, and IWebManager.
    /// </summary>
    public class WebTests : IDisposable
    {
        private readonly WebFrame _frame = new WebFrame();
        private readonly WKWebView _webView = new WKWebView(CGRect.Empty, new WKWebViewConfiguration());
        private readonly List<string> _events = new List<string>();

        public WebTests()
        {
            TestApp.Start();
            _frame.LoadingStarted += url => _events.Add($"started {url}");
            _frame.LoadingFinished += url => _events.Add($"finished {url}");
            _frame.LoadingFailed += (url, error) => _events.Add($"failed {url} {error.Message}");
        }

        public void Dispose()
        {
            NSHttpCookieStorage.SharedStorage.Cookies.ToList().ForEach(NSHttpCookieStorage.SharedStorage.DeleteCookie);
        }

        private NSHttpCookie[] ViewCookies()
        {
            NSHttpCookie[] cookies = null;
            _webView.Configuration.WebsiteDataStore.HttpCookieStore.GetAllCookies(c => cookies = c);
            return cookies;
        }

        [Fact]
        public void BindingCopiesTheCookiesThenLoadsTheContentAndReadsThePageBack()
        {
            NSHttpCookieStorage.SharedStorage.SetCookie(new NSHttpCookie("session", "42", "/", "example.org"));
            _frame.Content = "<html><head><title>Hello</title></head><body><p>Hi</p></body></html>";
            _frame.Url = new Uri("https://example.org/base/");

            _webView.BindFrame(_frame);
            TestApp.RunMainLoop();

            Assert.Equal("session", ViewCookies().Single().Name);
            Assert.Equal(new[] { "started https://example.org/base/", "finished https://example.org/base/" }, _events);
            Assert.Equal("<p>Hi</p>", _frame.Content);
            var manager = _frame.As<IWebManager>();
            Assert.Equal("Hello", manager.GetPageTitle());
            Assert.False(manager.IsLoading());
            Assert.False(manager.CanGoBack());
        }

        [Fact]
        public void AUrlAloneLoadsThePageAndAMissingFileFails()
        {
            var page = Path.GetTempFileName();
            File.WriteAllText(page, "<body>From file</body>");
            _frame.Url = new Uri(page);
            _webView.BindFrame(_frame);
            TestApp.RunMainLoop();
            Assert.Equal("From file", _frame.Content);

            var missing = new Uri(page + ".missing");
            _frame.Url = missing;
            TestApp.RunMainLoop();
            Assert.StartsWith($"failed {missing} ", _events.Last());
            File.Delete(page);
        }

        [Fact]
        public void SettingTheFrameLoadsNullLoadsAnEmptyPageAndTheManagerNavigates()
        {
            _frame.Content = "<title>One</title><body>1</body>";
            _webView.BindFrame(_frame);
            TestApp.RunMainLoop();
            _frame.Content = "<title>Two</title><body>2</body>";
            TestApp.RunMainLoop();
            var manager = _frame.As<IWebManager>();
            Assert.Equal("Two", manager.GetPageTitle());

            manager.GoBack();
            TestApp.RunMainLoop();
            Assert.Equal("1", _frame.Content);
            Assert.True(manager.CanGoForward());
            Assert.Equal("One", manager.EvaluateJavascript("document.title").Result);
            Assert.ThrowsAny<Exception>(() => manager.EvaluateJavascript("alert(1)").Result);

            _frame.Content = null;
            TestApp.RunMainLoop();
            Assert.True(string.IsNullOrEmpty(_frame.Content));
            Assert.True(string.IsNullOrEmpty(manager.GetPageTitle()));
        }

        [Fact]
        public void TheDelegateCancelsNonHttpResponsesCopiesCookiesBackAndDefaultsChallenges()
        {
            _webView.BindFrame(_frame);
            TestApp.RunMainLoop();
            var navigationDelegate = (WKNavigationDelegate)_webView.NavigationDelegate;
            var policies = new List<WKNavigationResponsePolicy>();
            var url = new NSUrl("https://example.org/");
            _webView.Configuration.WebsiteDataStore.HttpCookieStore.SetCookieAsync(new NSHttpCookie("token", "7", "/", "example.org")).Wait();

            navigationDelegate.DecidePolicy(_webView, new WKNavigationResponse(new NSUrlResponse(url)), policies.Add);
            Assert.Empty(NSHttpCookieStorage.SharedStorage.Cookies);
            navigationDelegate.DecidePolicy(_webView, new WKNavigationResponse(new NSHttpUrlResponse(url, 200)), policies.Add);
            TestApp.RunMainLoop();

            Assert.Equal(new[] { WKNavigationResponsePolicy.Cancel, WKNavigationResponsePolicy.Allow }, policies);
            Assert.Equal("token", NSHttpCookieStorage.SharedStorage.Cookies.Single().Name);
            NSUrlSessionAuthChallengeDisposition? disposition = null;
            navigationDelegate.DidReceiveAuthenticationChallenge(_webView, new NSUrlAuthenticationChallenge(), (d, credential) => disposition = d);
            Assert.Equal(NSUrlSessionAuthChallengeDisposition.PerformDefaultHandling, disposition);
        }
    }
}
