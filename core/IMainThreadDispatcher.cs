using System;

namespace EnCore
{
    /// <summary>
    /// Runs actions on the UI's main thread.
    /// </summary>
    public interface IMainThreadDispatcher
    {
        bool IsMainThread { get; }

        void BeginInvoke(Action action);
    }
}
