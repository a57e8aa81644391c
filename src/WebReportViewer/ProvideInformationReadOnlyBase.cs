    
namespace evrilix.Reporting.Web.WebReportViewer
{
    /// <summary>
    /// Base class for implementing IProvideInformation that should not be modified.
    /// </summary>
	public abstract class ProvideInformationReadOnlyBase : IProvideInformation
	{
        /// <summary>
        /// Internal constructors mean only this assembly can create these contexts; host code
        /// receives them and fills in the settable members.
        /// </summary>
        internal ProvideInformationReadOnlyBase() { }
        internal ProvideInformationReadOnlyBase(string projectName, string instanceId, object customData, string clientCustomData, ILlLogger logger)
		{
			CustomData = customData;
			ClientCustomData = clientCustomData;
			ProjectName = projectName;
			InstanceId = instanceId;

			// The shared default debug logger is never stored, so Logger stays null unless the
			// caller passed a different logger.
			if (logger != LoggingHelper.LlCoreDebugOutputLogger)
				Logger = logger;
		}

		/// <summary>
		/// The StreamExportPath determined by the viewer configuration.
		/// Can be used for StreamExport and manually executed LlPrints.
		/// </summary>
		public string ExportPath { get; set; }

		/// <summary>
		/// The CustomData object (internal use only).
		/// </summary>
		public object CustomData { get; internal set; }

		/// <summary>
		/// The ClientCustomData property returns a string containing the client custom data.
		/// </summary>
		public string ClientCustomData { get; internal set; }

		/// <summary>
		/// Project name of current initialization or command.
		/// </summary>
		public string ProjectName { get; private set; }

		/// <summary>
		/// Instance id of current command or instance.
		/// </summary>
		public string InstanceId { get; private set; }

		/// <summary>
		/// The Logger instance.
		/// </summary>
		public ILlLogger Logger { get; private set; }
	}
}
