namespace evrilix.Reporting.Web.WebReportViewer
{
	/// <summary>
	/// Context for a touched WebReportViewer session.
	/// </summary>
	public class WebReportViewerSessionTouchedContext : ProvideInformationReadOnlyBase
	{
        /// <summary>
        /// Client custom data is always passed as null here, so ClientCustomData is never set for a
        /// touched session.
        /// </summary>
        internal WebReportViewerSessionTouchedContext(string projectName, string instanceId, object customData, ILlLogger logger) : base(projectName, instanceId, customData, null, logger)
        { }
    }
}
