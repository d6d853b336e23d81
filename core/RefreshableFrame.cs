using System;

namespace EnCore
{
    /// <summary>
    /// Runs the app's refresh when asked and tells when it has ended.
    /// </summary>
    public class RefreshableFrame : Frame
    {
        private readonly Func<System.Threading.Tasks.Task<RefreshResultEnum>> _refresh;

        public event Action<RefreshResultEnum> OnRefreshed;

        public RefreshableFrame(Func<System.Threading.Tasks.Task<RefreshResultEnum>> refresh)
        {
            _refresh = refresh;
        }

        public async System.Threading.Tasks.Task StartRefresh()
        {
            var result = await _refresh();
            OnRefreshed?.Invoke(result);
        }
    }
}
