// Stand-in for the reporting engine: logging interface, categories and helpers.
namespace evrilix.Reporting
{
    /// <summary>
    /// Category of a log message.
    /// </summary>
    public enum LogCategory
    {
        Default,
        Controller,
        DataProvider,
        DataProviders,
        InternalCommunication,
        JsonHandling,
        Remote,
        Startup,
        Viewer,
        WebApi,
        WebDesignerRESTCalls,
        WebReportDesigner,
        WebReportViewerControl,
        WebService,
    }

    /// <summary>
    /// Logger the engine and the web layer write to.
    /// </summary>
    public interface ILlLogger
    {
        void Debug(LogCategory category, string format, params object[] args);

        void Info(LogCategory category, string format, params object[] args);

        void Warn(LogCategory category, string format, params object[] args);

        void Error(LogCategory category, string format, params object[] args);
    }

    /// <summary>
    /// An object that accepts a logger.
    /// </summary>
    public interface ISupportsLogger
    {
        void SetLogger(ILlLogger logger, bool overrideExisting = false);
    }

    /// <summary>
    /// Logger that writes to System.Diagnostics.Debug.
    /// </summary>
    public sealed class LlDebugOutputLogger : ILlLogger
    {
        public static LlDebugOutputLogger Instance { get; } = new LlDebugOutputLogger();

        private LlDebugOutputLogger()
        {
        }

        public void Debug(LogCategory category, string format, params object[] args)
        {
            Write("DEBUG", category, format, args);
        }

        public void Info(LogCategory category, string format, params object[] args)
        {
            Write("INFO", category, format, args);
        }

        public void Warn(LogCategory category, string format, params object[] args)
        {
            Write("WARN", category, format, args);
        }

        public void Error(LogCategory category, string format, params object[] args)
        {
            Write("ERROR", category, format, args);
        }

        private static void Write(string level, LogCategory category, string format, object[] args)
        {
            System.Diagnostics.Debug.WriteLine(level + " [" + category + "] " + LoggingHelper.Format(format, args));
        }
    }

    /// <summary>
    /// Logger that drops every message.
    /// </summary>
    internal sealed class DummyLogger : ILlLogger
    {
        public void Debug(LogCategory category, string format, params object[] args)
        {
        }

        public void Info(LogCategory category, string format, params object[] args)
        {
        }

        public void Warn(LogCategory category, string format, params object[] args)
        {
        }

        public void Error(LogCategory category, string format, params object[] args)
        {
        }
    }

    /// <summary>
    /// Access to the engine's default loggers.
    /// </summary>
    public static class LoggingHelper
    {
        public static ILlLogger LlCoreDebugOutputLogger => LlDebugOutputLogger.Instance;

        public static ILlLogger DummyLogger { get; } = new DummyLogger();

        public static void LogExceptionDetails(Exception ex)
        {
            LlCoreDebugOutputLogger.Error(LogCategory.Default, "{0}", ex);
        }

        /// <summary>
        /// Formats a message; a message without arguments is taken as it is.
        /// </summary>
        internal static string Format(string format, object[] args)
        {
            if (args == null || args.Length == 0)
            {
                return format;
            }
            try
            {
                return string.Format(format, args);
            }
            catch (FormatException)
            {
                return format + " " + string.Join(", ", args);
            }
        }
    }
}
