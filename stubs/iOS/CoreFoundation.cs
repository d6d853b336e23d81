// Stand-in for the iOS SDK (CoreFoundation) on Linux: queues and logs as iOS does; renders nothing.
using System;
using System.Threading;
using Foundation;

namespace CoreFoundation
{
    /// <summary>Priority of a global dispatch queue.</summary>
    public enum DispatchQueuePriority
    {
        Default = 0,
    }

    /// <summary>A dispatch queue: the main queue runs work on the main run loop, a global one on the thread pool.</summary>
    public class DispatchQueue : NSObject
    {
        private static readonly DispatchQueue _global = new DispatchQueue(false);
        private readonly bool _main;

        private DispatchQueue(bool main)
        {
            _main = main;
        }

        public static DispatchQueue MainQueue { get; } = new DispatchQueue(true);

        public static DispatchQueue GetGlobalQueue(DispatchQueuePriority priority) => _global;

        public void DispatchAsync(Action action)
        {
            ArgumentNullException.ThrowIfNull(action);
            if (_main)
                MainLoop.Post(action);
            else
                ThreadPool.QueueUserWorkItem(_ => action());
        }
    }

    /// <summary>Level of a unified-logging message.</summary>
    public enum OSLogLevel : byte
    {
        Default = 0,
        Info = 1,
        Debug = 2,
        Error = 16,
        Fault = 17,
    }

    /// <summary>Unified logging: writes "level: message" lines to standard error.</summary>
    public class OSLog : NSObject
    {
        public static OSLog Default { get; } = new OSLog();

        public void Log(string message) => Log(OSLogLevel.Default, message);

        public void Log(OSLogLevel level, string message) => Console.Error.WriteLine($"{level}: {message}");
    }
}
