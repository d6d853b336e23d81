using System;
using EnCore.IOC;

namespace EnCore
{
    /// <summary>
    /// The registered service of type T.
    /// </summary>
    public static class Service<T> where T : class
    {
        public static T GetInstance() => Container.Resolve<T>();
    }

    /// <summary>
    /// A set of registrations that an app or a platform makes at start.
    /// </summary>
    public abstract class Module
    {
        public abstract void Load();
    }

    /// <summary>
    /// Loads modules in the order given.
    /// </summary>
    public class BootstrapperRunner
    {
        public void Run(Module[] modules)
        {
            foreach (var module in modules)
                module.Load();
        }
    }

    /// <summary>
    /// Runs actions on the UI's main thread.
    /// </summary>
    public interface IMainThreadDispatcher
    {
        bool IsMainThread { get; }

        void BeginInvoke(Action action);
    }

    /// <summary>
    /// The kind of a log message.
    /// </summary>
    public enum LogMessageType
    {
        Unknown,
        Finer,
        Debug,
        Info,
        Warning,
        Error,
        Assert,
    }

    /// <summary>
    /// Writes log messages where the platform keeps them.
    /// </summary>
    public interface ILogService
    {
        void Message(string message);

        void Message(string message, LogMessageType messageType);

        void Debug(string message);

        void Info(string message);

        void Warn(string message);

        void Error(string message);

        void Assert(string message);
    }

    /// <summary>
    /// Logs through the registered <see cref="ILogService"/>.
    /// </summary>
    public static class Log
    {
        public static void Error(string message) => Service<ILogService>.GetInstance().Error(message);
    }
}
