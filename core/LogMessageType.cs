namespace EnCore
{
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
}
