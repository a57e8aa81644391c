using System.ComponentModel;
using System.Security.Principal;

namespace evrilix.Reporting.Web.WindowsClientWebDesigner.Server
{
    /// <summary>
    /// Keeps the sessions of the Windows client Web Designer.
    /// </summary>
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public interface IWebDesignerClientManager
    {
        /// <summary>
        /// Adds a new session.
        /// </summary>
        void AddClientInstance(IWebDesignerInstance instance);

        /// <summary>
        /// Gets a session by its id for the given user, or null.
        /// </summary>
        IWebDesignerInstance GetClientInstance(string designerInstanceID, IPrincipal userContext);

        /// <summary>
        /// Renews the lifetime of a session.
        /// </summary>
        /// <returns>true = session was found, false = session not found</returns>
        bool RenewClientInstanceLifetime(string designerInstanceID);

        /// <summary>
        /// The interval in which a client has to renew the lifetime of its session.
        /// </summary>
        int GetRequiredLifetimeRenewalInterval();
    }
}
