namespace evrilix.Reporting.Web.WebReportViewer
{
	/// <summary>
	/// Event args for ProvideListLabel event.
	/// </summary>
	public class ProvideListLabelContext : ProvideInformationReadOnlyBase
	{
        /// <summary>
        /// Initializing is fixed at construction and defaults to false, so only callers that pass
        /// init as true mark the initialization call.
        /// </summary>
        internal ProvideListLabelContext(string projectName, string instanceId, object customData, string clientCustomData, ILlLogger logger, bool init = false) : base(projectName, instanceId, customData, clientCustomData, logger)
		{ 
			// Initializing has a private setter, so this constructor is the only place it is ever
			// set.
			Initializing = init;
		}

		/// <summary>
		/// Gets or sets the ListLabel instance.
		/// </summary>
		public ListLabel NewInstance { get; set; }

		/// <summary>
		/// True if the event was called from the Initialize routine.
		/// </summary>
		public bool Initializing { get; private set; }
	}
}
