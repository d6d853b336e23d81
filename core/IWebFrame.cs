using System;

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
}
