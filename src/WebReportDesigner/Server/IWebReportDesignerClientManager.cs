using evrilix.Reporting.Web.WebReportDesigner.Server;
using System.Collections.Generic;
using System.ComponentModel;

namespace evrilix.Reporting.Web.WebReportDesigner.Server
{
    /// <title>Interface IClientManager</title>
    /// <summary>The client manager stores instances to all active clients.</summary>
    /// <remarks>New clients have to be registered, and old/inactive clients are removed by a background process automatically.</remarks>
    [EditorBrowsableAttribute(EditorBrowsableState.Never),System.ComponentModel.Browsable(false)]
    public interface IWebReportDesignerClientManager
    {

        /// <summary>
        /// Gets the number of webdesigner instances.
        /// </summary>
        /// <returns>The number of webdesigner instances.</returns>
        int GetInstanceCount();


        /// <summary>
        /// Adds a new client instance.
        /// </summary>
        void AddClientInstance(IWebReportDesignerInstance instance);

        /// <summary>
        /// Removes an existing client instance.
        /// </summary>
        void RemoveClientInstance(IWebReportDesignerInstance instance);


        /// <summary>
        /// Get a client by id.
        /// </summary>
        IWebReportDesignerInstance GetClientInstance(string designerInstanceID);

        /// <summary>
        /// Finds the client instance that owns the given ListLabel object.
        /// </summary>
        IWebReportDesignerInstance GetClientInstanceFromListLabel(ListLabel ll);

        /// <summary>
        /// Several instances can share one restore token, so this returns a list rather than a
        /// single instance.
        /// </summary>
        List<IWebReportDesignerInstance> GetClientInstancesFromRestoreToken(string restoreToken);


        /// <summary>
        /// Get the lifetime renewal interval of a client in minutes.
        /// </summary>
        /// <remarks>Clients have to this interval to dispose their own instance</remarks>
        /// <returns>time renewal interval</returns>
        int GetRequiredLifetimeRenewalInterval();

        /// <summary>
        /// Renew the lifetime of a client instance.
        /// </summary>
        /// <returns>true = instance was found and lifetime was renewed, false = instance not found</returns>
        bool RenewClientInstanceLifetime(string designerInstanceID);
    }
}
