using System;
using System.Threading.Tasks;

namespace EnCore
{
    /// <summary>
    /// Loads a list's next page when its end is reached; given to a list with ExtendBy.
    /// </summary>
    public class VirtuallyScrollableFrame
    {
        private readonly Func<Task<bool>> _loadNextPage;

        /// <summary>
        /// Raised when a page has loaded, telling whether it brought new rows.
        /// </summary>
        public event Action<bool> NextPageLoaded;

        public VirtuallyScrollableFrame(Func<Task<bool>> loadNextPage)
        {
            _loadNextPage = loadNextPage;
        }

        public bool Enabled { get; set; } = true;

        public async Task RequestNextPage()
        {
            var hasNewRows = await _loadNextPage();
            NextPageLoaded?.Invoke(hasNewRows);
        }
    }
}
