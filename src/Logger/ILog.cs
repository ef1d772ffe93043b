namespace Obravel.Logger
{
    /// <summary>
    /// A log that takes debug, warning and error lines as string.Format templates with their args.
    /// </summary>
    public interface ILog
    {
        void d(string format, params object[] args);
        void w(string format, params object[] args);
        void e(string format, params object[] args);
        bool ShouldLog(LogLevel level);
    }
}
