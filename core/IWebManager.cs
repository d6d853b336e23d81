using System.Threading.Tasks;

namespace EnCore
{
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
