namespace XLog
{
    /// <summary>
    /// Logging from any object under its type's name.
    /// </summary>
    public static class LoggerExtensions
    {
        public static void Warn(this object source, string message)
        {
            LogManager.Default.GetLogger(source.GetType().Name).Warn(message);
        }
    }
}
