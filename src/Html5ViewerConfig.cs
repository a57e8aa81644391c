using System;

namespace evrilix.Reporting.Web
{
    /// <summary>
    /// Process-wide settings of the HTML5 viewer.
    /// </summary>
    public static class Html5ViewerConfig
    {
        private static ILlLogger _logger;

        /// <summary>
        /// Raised whenever a viewer needs a new ListLabel instance and its options have no
        /// <see cref="Html5ViewerOptions.OnListLabelRequestDelegate"/>. The handler sets
        /// <see cref="ListLabelRequestEventArgs.NewInstance"/> and <see cref="ListLabelRequestEventArgs.ExportPath"/>.
        /// </summary>
        public static event EventHandler<ListLabelRequestEventArgs> OnListLabelRequest
        {
            add { Html5ViewerController.OnListLabelRequest += value; }
            remove { Html5ViewerController.OnListLabelRequest -= value; }
        }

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
