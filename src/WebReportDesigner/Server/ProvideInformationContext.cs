using System.Security.Principal;

using evrilix.Reporting.Repository;

namespace evrilix.Reporting.Web.WebReportDesigner.Server
{
	/// <summary>
	/// Allows read only access to basic properties.
	/// </summary>
	public abstract class ProvideInformationReadOnlyBase : IProvideInformation
	{
		internal ProvideInformationReadOnlyBase() { }

		/// <summary>
		/// Fills the shared read-only properties; the derived context classes pass their arguments
		/// through unchanged.
		/// </summary>
		internal ProvideInformationReadOnlyBase(string instanceId, string repositoryItemId, string tempDirectory, string backupDirectory, int autoBackupInterval, object customData, string clientCustomData, ILlLogger logger)
		{

			this.InstanceId = instanceId;
			this.CustomData = customData;
			this.ClientCustomData = clientCustomData;
			this.RepositoryId = repositoryItemId;
			this.TempDirectory = tempDirectory;
			this.BackupDirectory = backupDirectory;
			this.AutoBackupInterval = autoBackupInterval;

			// The core debug-output logger is not exposed, so Logger stays null when that logger
			// is passed.
			if (logger != LoggingHelper.LlCoreDebugOutputLogger)
			{ // Disable setting of logging for backend frontend communication
				this.Logger = logger;
			}
		}

		/// <summary>
		/// Gets the temporary directory of the current designer instance.
		/// </summary>
		public string TempDirectory { get; private set; }

		/// <summary>
		/// Gets the backup directory of the current designer instance.
		/// </summary>
		public string BackupDirectory { get; private set; }

		/// <summary>
		/// Gets the intervall of the automatic backup.
		/// </summary>
		public int AutoBackupInterval { get; private set; }

		/// <summary>
		/// Gets the custom data.
		/// </summary>
		public object CustomData { get; private set; }

		/// <summary>
		/// Gets the client custom data.
		/// </summary>
		public string ClientCustomData { get; private set; }

		/// <summary>
		/// Gets the instance ID.
		/// </summary>
		public string InstanceId { get; private set; }

		/// <summary>
		/// Gets the id of the repository item that the web designer loaded.
		/// </summary>
		public string RepositoryId { get; private set; }

		/// <summary>
		/// Gets the <see cref="ILlLogger"/> instance that the engine of the web designer is using. This is the logger passed to the ListLabel instance the designer has been initialized with.
		/// </summary>
		public ILlLogger Logger { get; private set; }
	}

	/// <summary>
	/// Allows settting session options for the WebDesigner.
	/// </summary>
	public class ProvideWebReportDesignerSessionOptionsContext : ProvideInformationReadOnlyBase
	{
		private ProvideWebReportDesignerSessionOptionsContext() { }
		internal ProvideWebReportDesignerSessionOptionsContext(string instanceId, string repositoryId, string tempDirectory, string backupDirectory, int autoBackupInterval, object customData, string clientCustomData, ILlLogger logger, IPrincipal userContext) : base(instanceId, repositoryId, tempDirectory, backupDirectory, autoBackupInterval, customData, clientCustomData, logger)
		{
			UserContext = userContext;
		}

		/// <summary>
		/// If authentication is enabled, you can access the current principal to retrieve credentials, identity or any other authentication data used within the current request.
		/// </summary>
		public IPrincipal UserContext { get; }

		/// <summary>
		/// The session options that will be applied to the newly instanciated web designer object when at the end of the callback provided in the constructor of the <see cref="WebReportDesignerController"/>.
		/// </summary> 
		public WebReportDesignerSessionOptions Options { get; set; }
	}

	/// <summary>
	/// Callback context through which the host supplies the ListLabel engine instance for a
	/// session.
	/// </summary>
	public class ProvideListLabelContext : ProvideInformationReadOnlyBase
	{
		private ProvideListLabelContext() { }
		internal ProvideListLabelContext(string instanceId, string repositoryId, string tempDirectory, string backupDirectory, int autoBackupInterval, object customData, string clientCustomData, ILlLogger logger) : base(instanceId, repositoryId, tempDirectory, backupDirectory, autoBackupInterval, customData, clientCustomData, logger) { }

		/// <summary>
		/// The ListLabel object that is used while the session. If you pass in a fully initialized instance of a ListLabel object, you have full control over layout and logging.
		/// </summary>
		public ListLabel NewInstance { get; set; }
	}

	/// <summary>
	/// Callback context through which the host may supply its own repository for the session.
	/// </summary>
	public class ProvideRepositoryContext : ProvideInformationReadOnlyBase
	{
		private ProvideRepositoryContext() { }

		internal ProvideRepositoryContext(string instanceId, string repositoryId, string tempDirectory, string backupDirectory, int autoBackupInterval, object customData, string clientCustomData, ILlLogger logger) : base(instanceId, repositoryId, tempDirectory, backupDirectory, autoBackupInterval, customData, clientCustomData, logger)
		{ }

		/// <summary>
		/// Allows you to implement you own <see cref="IRepository"/> logic. When using this, you are responsible for writing to the output stream provided by the webdesigner.
		/// </summary>
		public IRepository FileRepository { get; set; }
	}
}
