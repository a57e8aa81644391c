using System;

namespace evrilix.Reporting.Web
{
    /// <summary>
    /// Options of one HTML5 viewer (the obsolete predecessor of the WebReportViewer).
    /// </summary>
    public class Html5ViewerOptions
    {
        private ILlLogger _logger;

        /// <summary>
        /// The jQuery Mobile theme letter of the viewer's bars and boxes.
        /// </summary>
        public string DataTheme { get; set; } = "c";

        /// <summary>
        /// If true, error boxes show the details (stack trace) of the error.
        /// </summary>
        public bool ShowDetailedErrorMessages { get; set; } = true;

        /// <summary>
        /// If true, error messages of a failed print carry the stack trace.
        /// </summary>
        public bool ShowStacktrace { get; set; }

        /// <summary>
        /// If true, the urls of pictures referenced in reports are taken unchanged.
        /// </summary>
        public bool UseOriginalURLsForImages { get; set; }

        /// <summary>
        /// A culture name (for example "de-DE") whose short date pattern report parameter dates
        /// use; empty uses the pattern of the engine's language.
        /// </summary>
        public string ReportParameterDateFormatCulture { get; set; } = string.Empty;

        /// <summary>
        /// Custom data passed to the ListLabel request handler.
        /// </summary>
        public object CustomData { get; set; }

        /// <summary>
        /// Handler that provides the ListLabel instance and export path for this viewer.
        /// </summary>
        public EventHandler<ListLabelRequestEventArgs> OnListLabelRequestDelegate { get; set; }

        /// <summary>
        /// Called once when the viewer's main instance is disposed.
        /// </summary>
        public Action OnDisposeCallback { get; set; }

        /// <summary>
        /// The logger of this viewer; falls back to <see cref="Html5ViewerConfig.Logger"/>.
        /// </summary>
        public ILlLogger Logger
        {
            get => _logger ?? Html5ViewerConfig.Logger;
            set => _logger = value;
        }
    }
}
