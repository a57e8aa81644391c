namespace evrilix.Reporting.Web.WebReportViewer
{
    /// <summary>
    /// One entry of the viewer's export menu.
    /// </summary>
    public class ViewerExportLink
    {
        /// <summary>
        /// Label shown in the export menu.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Export url, if the link opens one.
        /// </summary>
        public string Href { get; set; }

        /// <summary>
        /// Action to execute on click instead of opening <see cref="Href"/>.
        /// </summary>
        public string OnClick { get; set; }

        /// <summary>
        /// Link target, for example _blank.
        /// </summary>
        public string Target { get; set; }

        /// <summary>
        /// The export format of the link (such as "PDF"); null for a custom link.
        /// </summary>
        public string Format { get; set; }
    }
}
