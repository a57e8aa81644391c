namespace evrilix.Reporting.Web.WebReportDesigner.Server.Services
{
    /// <summary>
    /// Creates designer sessions and ends them. Sessions live in WebReportDesignerConfig.ClientManager,
    /// which also writes or removes a session's project backup when the session leaves its cache.
    /// </summary>
    internal class InstanceService : IInstanceService
    {
        /// <summary>
        /// The new session is registered with the client manager at once, so later requests find
        /// it by its ID. Repository, options and prohibitions are set by the caller afterwards.
        /// </summary>
        public IWebReportDesignerInstance InitializeInstance()
        {
            var instance = new WebReportDesignerInstance();
            WebReportDesignerConfig.ClientManager.AddClientInstance(instance);

            WebReportDesignerConfig.Logger.Debug(LogCategory.WebReportDesigner,
                "[WebReportDesigner] Created client instance " + instance.ID);

            return instance;
        }

        /// <summary>
        /// Either way the session is marked as ended by the client, so its backup is removed and not
        /// written when the session expires. With prepareForDeletionOnly the session stays until it
        /// expires; otherwise it is flagged for disposal, and the request filter removes it from the
        /// client manager as soon as its last running request has finished.
        /// </summary>
        public bool RemoveInstance(IWebReportDesignerInstance instance, bool prepareForDeletionOnly)
        {
            if (instance == null)
            {
                return false;
            }

            instance.DeletionRequested = true;

            if (!prepareForDeletionOnly)
            {
                instance.ToDispose = true;
            }

            WebReportDesignerConfig.Logger.Debug(LogCategory.WebReportDesigner,
                "[WebReportDesigner] Removal of client instance " + instance.ID + " requested, prepare only: " +
                prepareForDeletionOnly);

            return true;
        }
    }
}
