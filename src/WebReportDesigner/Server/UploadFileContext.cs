using Microsoft.AspNetCore.Http;

namespace evrilix.Reporting.Web.WebReportDesigner.Server
{
	/// <summary>
	/// Callback context for an upload request, carrying the posted files.
	/// </summary>
	public class UploadFileContext : ProvideInformationReadOnlyBase
	{
		private UploadFileContext() { }

		/// <summary>
		/// customData comes before backupDirectory here, unlike the other contexts, so positional
		/// callers must follow this order.
		/// </summary>
		internal UploadFileContext(string instanceId, string repositoryId, string tempDirectory, object customData, string backupDirectory, int autoBackupInterval, string clientCustomData, IFormFileCollection files, ILlLogger logger) : base(instanceId, repositoryId, tempDirectory, backupDirectory, autoBackupInterval, customData, clientCustomData, logger)
		{
			Files = files;
		}

		/// <summary>
		/// If set to <see langword="true"/> the requested file will be copied to the repository by the designer instance. Note that you have to handle the exceptions that might arise while copying.
		/// When you want to handle copying of the files yourself, leave this <see langword="false"/>.
		/// </summary>
		public bool UploadToRepository { get; set; }

		/// <summary>
		/// The <see cref="IFormFileCollection"/> transmitted by the http upload request.
		/// </summary>
		public IFormFileCollection Files { get; private set; }
	}
}
