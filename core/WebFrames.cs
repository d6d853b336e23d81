using System;
using System.Threading.Tasks;

namespace EnCore
{
    /// <summary>
    /// A web page: HTML Content (with Url as its base), or else the page at Url.
    /// </summary>
    public interface IWebFrame : IFrame
    {
        string Content { get; set; }

        Uri Url { get; set; }

        void PageLoadingStarted(Uri url);

        void PageLoadingFinished(Uri url);

        void PageLoadingFailed(Uri url, Exception error);
    }

    /// <summary>
    /// Plain <see cref="IWebFrame"/>: raises an event for each loading step.
    /// </summary>
    public class WebFrame : Frame, IWebFrame
    {
        private string _content;
        private Uri _url;

        public event Action<Uri> LoadingStarted;

        public event Action<Uri> LoadingFinished;

        public event Action<Uri, Exception> LoadingFailed;

        public string Content
        {
            get => _content;
            set => SetProperty(ref _content, value);
        }

        public Uri Url
        {
            get => _url;
            set => SetProperty(ref _url, value);
        }

        public void PageLoadingStarted(Uri url) => LoadingStarted?.Invoke(url);

        public void PageLoadingFinished(Uri url) => LoadingFinished?.Invoke(url);

        public void PageLoadingFailed(Uri url, Exception error) => LoadingFailed?.Invoke(url, error);
    }

    /// <summary>
    /// Drives a bound web view; its binder registers itself on the frame.
    /// </summary>
    public interface IWebManager
    {
        bool CanGoBack();

        bool CanGoForward();

        void GoBack();

        void GoForward();

        void Reload();

        void StopLoading();

        bool IsLoading();

        string GetPageTitle();

        Task<string> EvaluateJavascript(string javascript);
    }
}
