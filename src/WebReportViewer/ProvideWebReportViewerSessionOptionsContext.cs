namespace evrilix.Reporting.Web.WebReportViewer
{
	/// <summary>
	/// Event args for ProvideWebReportViewerSessionOptions event.
	/// </summary>
	public class ProvideWebReportViewerSessionOptionsContext : ProvideInformationReadOnlyBase
	{
        /// <summary>
        /// Options starts as null; the handler is expected to assign or change it before the call
        /// returns.
        /// </summary>
        internal ProvideWebReportViewerSessionOptionsContext(string projectName, string instanceId, object customData, string clientCustomData, ILlLogger logger) : base(projectName, instanceId, customData, clientCustomData, logger)
        { }

		/// <summary>
		/// The WebReportViewerSessionOptions object. Should only be modified in the event.
		/// </summary>
		public WebReportViewerSessionOptions Options { get; set; }
	}
}
