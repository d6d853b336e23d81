namespace EnCore
{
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
}
