namespace evrilix.Reporting.Web.WebReportDesigner.Server
{
    /// <summary>
    /// Provides information about the current designer session.
    /// </summary>
    internal interface IProvideInformation
    {
        /// <summary>
        /// Gets the temporary directory.
        /// </summary>
        string TempDirectory { get; }

        /// <summary>
        /// Gets the backup directory.
        /// </summary>
        string BackupDirectory { get; }

        /// <summary>
        /// Gets the interval for automatic backups.
        /// </summary>
        int AutoBackupInterval { get; }

        /// <summary>
        /// Gets the custom data.
        /// </summary>
        object CustomData { get; }

        /// <summary>
        /// Gets the instance ID.
        /// </summary>
        string InstanceId { get; }

        /// <summary>
        /// Gets the repository ID.
        /// </summary>
        string RepositoryId { get; }

        /// <summary>
        /// Gets the logger.
        /// </summary>
        ILlLogger Logger { get; }
    }
}
