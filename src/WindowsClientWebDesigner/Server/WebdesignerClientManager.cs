using System.Security.Principal;
using evrilix.Reporting.Web.DataProviders;
using Microsoft.Extensions.Caching.Memory;

namespace evrilix.Reporting.Web.WindowsClientWebDesigner.Server
{
    class WebdesignerClientManager : IWebDesignerClientManager
    {
        /// <summary>
        /// Seconds without access before the instance expires: 300 s is five minutes.
        /// </summary>
        public const int DEFAULT_CLIENT_LIFETIME = 300; // the inactivity timeout
        /// <summary>
        /// With a 60 s renewal the client gets five chances to renew within one 300 s window.
        /// </summary>
        public const int DEFAULT_CLIENT_LIFETIME_RENEW_INTERVAL = 60; // the inactivity timeout renew interval that the client shall ensure

        public void AddClientInstance(IWebDesignerInstance instance)
        {
            WindowsClientWebDesignerConfig.Logger.Info(LogCategory.InternalCommunication, "[WindowsClientWebDesigner] AddClientInstance(instanceID: " + instance.ID + ") [AppGuid: " + WindowsClientWebDesignerConfig.ApplicationInstanceGuid + "]");

            // Setting an existing ID replaces the entry, and the replaced entry's eviction
            // callback disposes the old instance.
            MemoryCacheHelper.Default.Set(instance.ID, instance, new MemoryCacheEntryOptions()
            {
                SlidingExpiration = System.TimeSpan.FromSeconds(DEFAULT_CLIENT_LIFETIME),
                Priority = CacheItemPriority.NeverRemove,
                PostEvictionCallbacks =
                {
                    new PostEvictionCallbackRegistration()
                    {
                        // Runs for every eviction reason, including explicit removal and
                        // replacement, not only expiry.
                        EvictionCallback = delegate (object key, object value, EvictionReason reason, object state)
                        {
                            // ensure resources are freed if the cached instance expires => important e.g. if there is an open connection to a database where any time 
                            // the webdesigner will be opened again but the browser gets closed or freezes => the webdesigner UI wouldn't be able to free the resource.
                            // assumption: there are no other threads currently using the executed instance => we never change the remaining TTL (SlidingExpiration) once it was first set initially by AddClientInstance()
                            IWebDesignerInstance instanceToDispose = (IWebDesignerInstance)value;
                            WindowsClientWebDesignerConfig.Logger.Debug(LogCategory.InternalCommunication, "[WindowsClientWebDesigner] Removed client instance " + instanceToDispose.ID + " from cached, triggering dispose. RemoveReason: " + reason.ToString());
                            instanceToDispose.Dispose();
                        }
                    }
                }
            });
        }

        public IWebDesignerInstance GetClientInstance(string designerInstanceID, IPrincipal userContext)
        {
            // userContext is not used; returns null for unknown or expired IDs, and the read
            // resets the sliding expiration.
            return MemoryCacheHelper.Default.Get(designerInstanceID) as IWebDesignerInstance;
        }

        public bool RenewClientInstanceLifetime(string designerInstanceID)
        {
            // Reading the entry is what renews the sliding expiration; no other renewal step
            // exists.
            IWebDesignerInstance instance = MemoryCacheHelper.Default.Get(designerInstanceID) as IWebDesignerInstance;
            return instance != null; // just return value if still cached
        }

        public int GetRequiredLifetimeRenewalInterval()
        {
            return DEFAULT_CLIENT_LIFETIME_RENEW_INTERVAL;
        }
    }
}
