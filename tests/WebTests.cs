/*
 * Checks binding a WebFrame to a WKWebView: cookie copying, load events, reading the page content
 * and title back, and navigation through IWebManager, including loads that fail. Each test
 * instance starts the app, runs its own HttpListener on a free loopback port, and records the
 * frame's started, finished and failed events as strings in _events. Serve answers requests on a
 * pool thread while the test pumps the main run loop, and Dispose closes the listener, which ends
 * Serve, then clears the shared cookie storage so no cookies carry over to the next test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using CoreGraphics;
using Foundation;
using WebKit;
using Xunit;

namespace EnCore.iOS.Tests
{
    /// <summary>
    /// An IWebFrame in a WKWebView, and IWebManager; pages come from a server of the test's own.
    /// </summary>
    public class WebTests : IDisposable
    {
        private readonly WebFrame _frame = new WebFrame();
        private readonly WKWebView _webView = new WKWebView(CGRect.Empty, new WKWebViewConfiguration());
        private readonly List<string> _events = new List<string>();
        private readonly HttpListener _server = new HttpListener();
        private readonly List<string> _cookiesSent = new List<string>();
        private readonly string _root;
        /// <summary>
        /// Counts every response served, so a body such as "two 5" shows how many requests came
        /// before it.
        /// </summary>
        private int _visits;

        public WebTests()
        {
            TestApp.Start();
            // Binding to port 0 lets the system pick a free port, and the listener is stopped
            // again so HttpListener can take that port.
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            _root = $"http://127.0.0.1:{((IPEndPoint)port.LocalEndpoint).Port}/";
            port.Stop();
            _server.Prefixes.Add(_root);
            _server.Start();
            Task.Run(Serve);
            _frame.LoadingStarted += url => _events.Add($"started {url}");
            _frame.LoadingFinished += url => _events.Add($"finished {url}");
            _frame.LoadingFailed += (url, error) => _events.Add($"failed {url}");
        }

        public void Dispose()
        {
            _server.Close();
            NSHttpCookieStorage.SharedStorage.Cookies.ToList().ForEach(NSHttpCookieStorage.SharedStorage.DeleteCookie);
        }

        /// <summary>
        /// Answers each request with a page named by its path and a cookie of that name, counting the
        /// visits: "missing" is a 404, "private" a 401 asking for a password, and "broken" breaks off
        /// its body.
        /// </summary>
        private async Task Serve()
        {
            try
            {
                // Ends only when closing the listener makes GetContextAsync throw, which the
                // filter below catches.
                while (true)
                {
                    var context = await _server.GetContextAsync();
                    var (page, response) = (context.Request.Url.AbsolutePath.Trim('/'), context.Response);
                    // Holds null when the request sent no cookies.
                    _cookiesSent.Add(context.Request.Headers["Cookie"]);
                    response.StatusCode = page == "missing" ? 404 : page == "private" ? 401 : 200;
                    if (page == "private")
                        response.AddHeader("WWW-Authenticate", "Basic realm=\"test\"");
                    // Every response sets visited to the page name, so tests can see cookies flow
                    // from the web view back into shared storage.
                    response.AppendCookie(new Cookie("visited", page));
                    var body = Encoding.UTF8.GetBytes($"<title>{page}</title><body>{page} {++_visits}</body>");
                    // "broken" promises 100 bytes more than it writes and then aborts, so the
                    // connection breaks after the response has started.
                    response.ContentLength64 = body.Length + (page == "broken" ? 100 : 0);
                    response.OutputStream.Write(body);
                    if (page == "broken")
                        response.Abort();
                    else
                        response.Close();
                }
            }
            catch (Exception) when (!_server.IsListening)
            {
                // The test has ended.
            }
        }

        /// <summary>
        /// Resolves the page against the server root and pumps the main loop once, 0.1 s by
        /// default, so the load can finish.
        /// </summary>
        private void Load(string page)
        {
            _frame.Url = new Uri(new Uri(_root), page);
            TestApp.RunMainLoop();
        }

        [Fact]
        public void BindingCopiesTheCookiesThenLoadsTheContentAndReadsThePageBack()
        {
            // A cookie set in shared storage before binding is expected to be copied into the web
            // view's own cookie store.
            NSHttpCookieStorage.SharedStorage.SetCookie(new NSHttpCookie("session", "42", "/", "example.org"));
            // Content is loaded with Url as its base, and Content is read back as just the body's
            // inner HTML, "<p>Hi</p>".
            _frame.Content = "<html><head><title>Hello</title></head><body><p>Hi</p></body></html>";
            _frame.Url = new Uri("https://example.org/base/");

            _webView.BindFrame(_frame);
            TestApp.RunMainLoop();

            NSHttpCookie[] viewCookies = null;
            _webView.Configuration.WebsiteDataStore.HttpCookieStore.GetAllCookies(c => viewCookies = c);
            Assert.Equal("session", viewCookies.Single().Name);
            Assert.Equal(new[] { "started https://example.org/base/", "finished https://example.org/base/" }, _events);
            Assert.Equal("<p>Hi</p>", _frame.Content);
            var manager = _frame.As<IWebManager>();
            Assert.Equal("Hello", manager.GetPageTitle());
            Assert.False(manager.IsLoading());
            Assert.False(manager.CanGoBack());
        }

        [Fact]
        public void AUrlLoadsFromTheServer_WithTheCookiesGoingBothWays()
        {
            NSHttpCookieStorage.SharedStorage.SetCookie(new NSHttpCookie("session", "42", "/", "127.0.0.1"));
            _frame.Url = new Uri(_root + "page");

            _webView.BindFrame(_frame);
            TestApp.RunMainLoop();

            // The server received the shared session cookie, and the visited cookie it set came
            // back into shared storage.
            Assert.Equal("session=42", _cookiesSent.Single());
            Assert.Equal(new[] { $"started {_root}page", $"finished {_root}page" }, _events);
            Assert.Equal(("page 1", "page"), (_frame.Content, _frame.As<IWebManager>().GetPageTitle()));
            Assert.Equal("page", NSHttpCookieStorage.SharedStorage.Cookies.Single(c => c.Name == "visited").Value);
        }

        [Fact]
        public void HttpAndFilePagesLoad_A404AndAPasswordPageToo_AndALoadWithNoResponseKeepsThePage()
        {
            var file = Path.GetTempFileName();
            File.WriteAllText(file, "<body>From file</body>");
            _webView.BindFrame(_frame);
            TestApp.RunMainLoop();

            var fileUrl = new Uri(file).AbsoluteUri;
            // The .gone file gives no response and adds no events, so Content keeps "From file".
            // The 404 and 401 pages still count as finished.
            foreach (var page in new[] { "missing", "private", fileUrl, new Uri(file + ".gone").AbsoluteUri })
                Load(page);
            File.Delete(file);

            Assert.Equal(new[] { $"started {_root}missing", $"finished {_root}missing", $"started {_root}private", $"finished {_root}private",
                $"started {fileUrl}", $"finished {fileUrl}" }, _events);
            Assert.Equal("From file", _frame.Content);
        }

        [Fact]
        public void TheManagerGoesBackForwardAndReloads_AndNullLoadsAnEmptyPage()
        {
            _frame.Url = new Uri(_root + "one");
            _webView.BindFrame(_frame);
            TestApp.RunMainLoop();
            Load("two");
            var manager = _frame.As<IWebManager>();

            manager.GoBack();
            TestApp.RunMainLoop();
            // Visits run one 1 and two 2. Going back fetches one again as "one 3", forward gives
            // "two 4", and the reload gives "two 5".
            Assert.Equal(("one 3", true), (_frame.Content, manager.CanGoForward()));
            manager.GoForward();
            TestApp.RunMainLoop();
            manager.Reload();
            TestApp.RunMainLoop();
            Assert.Equal(("two 5", false), (_frame.Content, manager.CanGoForward()));
            Assert.Equal("two 5", manager.EvaluateJavascript("document.body.innerHTML").Result);
            // A script with no result to return makes the task fault, and Result rethrows the
            // error.
            Assert.ThrowsAny<Exception>(() => manager.EvaluateJavascript("alert(1)").Result);

            // A null Content loads an empty page, which also has an empty title.
            _frame.Content = null;
            TestApp.RunMainLoop();
            Assert.True(string.IsNullOrEmpty(_frame.Content));
            Assert.True(string.IsNullOrEmpty(manager.GetPageTitle()));
        }

        [Fact]
        public void ABodyThatBreaksOffAfterCommitFailsWithItsUrl()
        {
            _webView.BindFrame(_frame);
            TestApp.RunMainLoop();

            Load("broken");

            // The failed event carries the same URL as the started event, and no finished event is
            // raised.
            Assert.Equal(new[] { $"started {_root}broken", $"failed {_root}broken" }, _events);
        }
    }
}
