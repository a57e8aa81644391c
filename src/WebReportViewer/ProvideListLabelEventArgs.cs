using System;
using evrilix.Reporting;

namespace evrilix.Reporting.Web.WebReportViewer
{
    /// <summary>
    /// Event args for ProvideListLabel event.
    /// </summary>
	internal class ProvideListLabelEventArgs : EventArgs, IProvideInformation
	{
		/// <summary>
		/// Initializes a new instance of ProvideListLabelEventArgs with the specified project, instance and custom data.
		/// </summary>
		public ProvideListLabelEventArgs(string projectName, string instanceId, object customData, string clientCustomData, ILlLogger logger, bool init = false)
		{
			// Keeps the same members as ProvideListLabelContext but carries them as EventArgs.
			ProjectName = projectName;
			InstanceId = instanceId;
			Initializing = init;
			
            CustomData = customData;
            ClientCustomData = clientCustomData;

			// As in the context base class, the default debug logger is not stored, so Logger
			// stays null when that logger is passed.
			if (logger != LoggingHelper.LlCoreDebugOutputLogger)
				Logger = logger;
		}

		/// <summary>
		/// Gets or sets the ListLabel instance.
		/// </summary>
		public ListLabel NewInstance { get; set; }

		/// <summary>
		/// The StreamExportPath determined by the viewer configuration.
		/// Can be used for StreamExport and manually executed LlPrints.
		/// </summary>
		public string ExportPath { get; set;}

		/// <summary>
		/// The CustomData object
		/// </summary>
		public object CustomData { get; private set; }

		/// <summary>
		/// The ClientCustomData object
		/// </summary>
		public string ClientCustomData { get; private set; }

		/// <summary>
		/// Project name of current initialization or command.
		/// </summary>
		public string ProjectName { get; private set; }

		/// <summary>
		/// Instance id of current command or instance.
		/// </summary>
		public string InstanceId { get; private set; }

		/// <summary>
		/// True if the event was called from the Initialize routine.
		/// </summary>
		public bool Initializing { get; private set; }

		/// <summary>
		/// May be null; callers should use a fallback when it is.
		/// </summary>
		public ILlLogger Logger { get; private set; }
	}
}
