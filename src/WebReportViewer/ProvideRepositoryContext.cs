using evrilix.Reporting.Repository;

namespace evrilix.Reporting.Web.WebReportViewer
{
    /// <summary>
    /// Event args for ProvideRepositoryContext event.
    /// </summary>
    public class ProvideRepositoryContext : ProvideInformationReadOnlyBase
    {

        /// <summary>
        /// As in the ListLabel context, Initializing is fixed at construction and defaults to false.
        /// </summary>
        internal ProvideRepositoryContext(string projectName, string instanceId, object customData, string clientCustomData, ILlLogger logger, bool init = false) : base(projectName, instanceId, customData, clientCustomData, logger)
        {
            Initializing = init;
        }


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
