namespace evrilix.Reporting.Web
{
    /// <summary>
    /// Process-wide settings of the HTML5 viewer.
    /// </summary>
    public static class Html5ViewerConfig
    {
        private static ILlLogger _logger;

        /// <summary>
        /// Logger of the HTML5 viewer; never null, the engine's debug output logger is used when
        /// none is set.
        /// </summary>
        internal static ILlLogger Logger
        {
            get => _logger ?? LoggingHelper.LlCoreDebugOutputLogger;
            set => _logger = value;
        }
    }
}
