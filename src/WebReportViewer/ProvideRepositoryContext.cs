using evrilix.Reporting.Repository;

namespace evrilix.Reporting.Web.WebReportViewer
{
    /// <summary>
    /// Event args for ProvideRepositoryContext event.
    /// </summary>
    public class ProvideRepositoryContext : ProvideInformationReadOnlyBase
    {

        /// <summary>
        /// Unlike the ListLabel context, this constructor takes no init flag, so Initializing here
        /// always stays false.
        /// </summary>
        internal ProvideRepositoryContext(string projectName, string instanceId, object customData, string clientCustomData, ILlLogger logger) : base(projectName, instanceId, customData, clientCustomData, logger)
        { }


        /// <summary>
        /// Gets or sets the FileRepository instance.
        /// </summary>
        public IRepository FileRepository { get; set; }

        /// <summary>
        /// True if the event was called from the Initialize routine.
        /// </summary>
        public bool Initializing { get; private set; }
    }
}
