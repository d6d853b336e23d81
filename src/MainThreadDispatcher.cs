/*
 * Runs an action on the main thread: inline when the caller is already on it, otherwise queued
 * asynchronously on the main run loop.
 */
using System;
using Foundation;

namespace EnCore
{
    class MainThreadDispatcher : IMainThreadDispatcher
    {
        public bool IsMainThread => NSThread.IsMain;

        public virtual void BeginInvoke( Action action )
        {
            if (IsMainThread)
            {
                action();
            }
            else
            {
                NSRunLoop.Main.BeginInvokeOnMainThread( action );
            }
        }
    }
}
