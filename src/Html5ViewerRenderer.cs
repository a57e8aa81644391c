namespace evrilix.Reporting.Web
{
    /// <summary>
    /// Page-level data of the HTML5 viewer.
    /// </summary>
    internal static class Html5ViewerRenderer
    {
        /// <summary>
        /// Scheme, host and path base of the application without a trailing slash (for example
        /// "http://127.0.0.1:5080"); the picture urls of exported pages start with it. Empty gives
        /// urls relative to the site root.
        /// </summary>
        internal static string BaseUrl { get; set; } = string.Empty;
    }
}
