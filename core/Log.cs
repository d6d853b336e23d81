namespace EnCore
{
    /// <summary>
    /// Logs through the registered <see cref="ILogService"/>.
    /// </summary>
    public static class Log
    {
        public static void Error(string message) => Service<ILogService>.GetInstance().Error(message);
    }
}
