/*
 * Keeps a web page's content and URL as frame properties and passes on page-load progress: each
 * Page method raises its matching event with the URL and, on failure, with the error as well.
 */
using System;

namespace EnCore
{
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

        /// <summary>
        /// Does nothing while no handler is subscribed, and the same holds for the two methods
        /// below.
        /// </summary>
        public void PageLoadingStarted(Uri url) => LoadingStarted?.Invoke(url);

        public void PageLoadingFinished(Uri url) => LoadingFinished?.Invoke(url);

        public void PageLoadingFailed(Uri url, Exception error) => LoadingFailed?.Invoke(url, error);
    }
}
