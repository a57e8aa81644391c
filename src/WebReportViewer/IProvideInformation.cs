namespace evrilix.Reporting.Web.WebReportViewer
{
    /// <summary>
    /// Provides information about the current viewer session to the host's handlers.
    /// </summary>
    internal interface IProvideInformation
    {
        /// <summary>
        /// The folder the session exports into.
        /// </summary>
        string ExportPath { get; }

        /// <summary>
        /// The custom data of the session options.
        /// </summary>
        object CustomData { get; }

        /// <summary>
        /// The custom data sent by the client.
        /// </summary>
        string ClientCustomData { get; }

        /// <summary>
        /// The project of the session.
        /// </summary>
        string ProjectName { get; }

        /// <summary>
        /// The id of the viewer instance.
        /// </summary>
        string InstanceId { get; }

        /// <summary>
        /// The session's logger; may be null.
        /// </summary>
        ILlLogger Logger { get; }
    }
}
