using evrilix.Reporting.Web.WebReportDesigner.Server.Helper;
using Microsoft.Extensions.Caching.Memory;
using System;
using System.Collections.Generic;

namespace evrilix.Reporting.Web.WebReportDesigner.Server
{
    /// <summary>
    /// This class is registered as a singleton service for the designer and manages the lifetime of clients.
    /// </summary>
    [System.ComponentModel.Browsable(false)]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public class WebReportDesignerClientManager : IWebReportDesignerClientManager
    {
        /// <summary>
        /// Lifetime of a client instance in seconds.
        /// </summary>
        public const int DEFAULT_CLIENT_LIFETIME = 300;

        /// <summary>
        /// Interval in seconds at which the client should renew its lifetime.
        /// </summary>
        public const int DEFAULT_CLIENT_LIFETIME_RENEW_INTERVAL = 60;

        /// <summary>
        /// IDs of instances added to the cache, kept beside it because the memory cache cannot be
        /// enumerated. This list is also the lock object for every read and write of it.
        /// </summary>
        private List<string> _activeInstances = new List<string>();


        #region ThreadSafe List Handling

        /// <summary>
        /// Returns the total amount of instances.
        /// </summary>
        /// <returns>The number of desginer client instances.</returns>
        public int GetInstanceCount()
        {
            // The count is copied under the lock so the value returned is a consistent snapshot.
            int count;

            lock (_activeInstances)
            {
                count = _activeInstances.Count;
            }

            return count;
        }

        // Adds a new instance to the list of active instances.
        private void RegisterNewInstance(string id)
        {
            lock (_activeInstances)
            {
                _activeInstances.Add(id);
            }
        }

        /// <summary>
        /// Removes an instance from the list of active instances which stores all current designer instance GUIDs.
        /// </summary>
        /// <param name="id">ID of the instance to remove.</param>
        private void UnregisterInstance(string id)
        {
            lock (_activeInstances)
            {
                _activeInstances.Remove(id);
            }
        }

        /// <summary>
        /// Returns all currently active designer client instances.
        /// </summary>
        /// <returns>Array of IDs of all currently active designer client instances.</returns>
        private string[] GetActiveInstanceIDs()
        {
            string[] result;

            lock(_activeInstances)
            {
                // A copy is returned so callers can iterate without holding the lock while the
                // eviction callback removes IDs concurrently.
                result = _activeInstances.ToArray();
            }

            return result;
        }

        #endregion
        #region Cache Handling

        /// <summary>
        /// Registers a new instance.
        /// </summary>
        /// <param name="instance">The new instance to register.</param>
        public void AddClientInstance(IWebReportDesignerInstance instance)
        {
            // A null instance is ignored silently, so nothing is registered or cached.
            if (instance != null)
            {
                // Register new instance.
                RegisterNewInstance(instance.ID);
                
                // Add new item to MemoryCache.
                MemoryCacheHelper.Default.Set(instance.ID, instance, new Microsoft.Extensions.Caching.Memory.MemoryCacheEntryOptions
                {
                    SlidingExpiration = TimeSpan.FromSeconds(DEFAULT_CLIENT_LIFETIME),
                    Priority = Microsoft.Extensions.Caching.Memory.CacheItemPriority.NeverRemove,
                    PostEvictionCallbacks =
                    {
                        new Microsoft.Extensions.Caching.Memory.PostEvictionCallbackRegistration()
                        {
                            // Runs for every eviction reason, including explicit Remove from
                            // RemoveClientInstance and replacement by a Set with the same ID. The
                            // instance is then always unregistered and disposed.
                            EvictionCallback = (key, value, reason, state) =>
                            {
                                // This lambda parameter shadows the method's instance on purpose,
                                // so the value that was actually evicted is the one handled.
                                var instance = (IWebReportDesignerInstance)value;
                                // Instance is disposed when it is evicted from the cache
                                WebReportDesignerConfig.Logger.Debug(LogCategory.WebReportDesigner, "[WebReportDesigner] Removed client instance " + instance.ID + " from cached, triggering dispose. RemoveReason: " + reason.ToString());
                                // Backups are only touched on sliding expiry. On an explicit
                                // removal RemoveClientInstance has already deleted the backup
                                // before the eviction.
                                if (reason == Microsoft.Extensions.Caching.Memory.EvictionReason.Expired)
                                {
                                    // Backup failures are logged and swallowed so that
                                    // unregistering and disposing below still happen.
                                    try
                                    {
                                        // Cleanup backup file if an instance has already been deleted or save a new backup for restoring
                                        if (instance.DeletionRequested)
                                        {
                                            AutoBackupHelper.RemoveInstanceProjectBackup(instance);
                                        }
                                        else
                                        {
                                            AutoBackupHelper.CreateProjectBackup(instance);
                                        }
                                    }
                                    catch
                                    {
                                        if (instance.DeletionRequested)
                                        {
                                            WebReportDesignerConfig.Logger.Debug(LogCategory.WebReportDesigner, $"[WebReportDesigner] Deleting the backup file for {instance.RestoreToken} failed.");
                                        }
                                        else
                                        {
                                            WebReportDesignerConfig.Logger.Debug(LogCategory.WebReportDesigner, $"[WebReportDesigner] Creating a new backup file for {instance.RestoreToken} failed.");
                                        }
                                    }
                                }
                                // Unregistering comes before Dispose, so ID scans stop returning
                                // this instance before it is torn down.
                                UnregisterInstance(instance.ID);
                                instance.Dispose();
                            }
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Gets an existing instance based on the clients Web Report Designer ID.
        /// </summary>
        /// <param name="designerInstanceID">Designer instance ID</param>
        /// <returns>Requested instance or null.</returns>
        public IWebReportDesignerInstance GetClientInstance(string designerInstanceID)
        {
            // Returns null for an unknown or evicted ID, or when the cached value is not a
            // designer instance. Reading also resets the sliding expiry.
            return MemoryCacheHelper.Default.Get(designerInstanceID) as IWebReportDesignerInstance;
        }

        /// <summary>
        /// Gets an existing instance based on the internal ListLabel C.A.L. object reference.
        /// </summary>
        /// <param name="ll">ListLabel C.A.L. object reference.</param>
        /// <returns>Requested instance or null.</returns>
        public IWebReportDesignerInstance GetClientInstanceFromListLabel(ListLabel ll)
        {
            if (ll != null)
            {
                string[] activeInstancesCopy = GetActiveInstanceIDs();
                // Each cache Get here also renews that instance's sliding expiry, so a lookup
                // keeps every scanned session alive.
                foreach (string id in activeInstancesCopy)
                {
                    object item = MemoryCacheHelper.Default.Get(id);
                    // An ID may still be listed while its entry is already gone from the cache, so
                    // a missing item is skipped.
                    if (item != null)
                    {
                        var possibleInstance = item as IWebReportDesignerInstance;

                        // Matches either the main Ll object or the one used for validation, and
                        // returns the first hit in registration order.
                        if (possibleInstance != null && ((possibleInstance.Ll == ll) || (possibleInstance.ValidationLL == ll)))
                        {
                            return possibleInstance;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets existing instances based on a restore token.
        /// </summary>
        /// <param name="restoreToken">Restore Token</param>
        /// <returns>List of stored instances with a certain restore token.</returns>
        public List<IWebReportDesignerInstance> GetClientInstancesFromRestoreToken(string restoreToken)
        {
            var result = new List<IWebReportDesignerInstance>();
            // A null or empty token matches nothing and gives an empty list, not null.
            if (!string.IsNullOrEmpty(restoreToken))
            {
                string[] activeInstancesCopy = GetActiveInstanceIDs();
                // More than one instance can share a restore token, for example several sessions
                // restoring the same project, so all matches are collected.
                foreach (string id in activeInstancesCopy)
                {
                    object item = MemoryCacheHelper.Default.Get(id);
                    if (item != null)
                    {
                        var possibleInstance = item as IWebReportDesignerInstance;
                        if (possibleInstance != null)
                        {
                            if (possibleInstance.RestoreToken == restoreToken)
                            {
                                result.Add(possibleInstance);
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// The standard interval at which the lifetime of an instance should be updated through HTTP requests from the client.
        /// </summary>
        /// <returns>RenewLifetimeIntervalInSeconds</returns>
        public int GetRequiredLifetimeRenewalInterval()
        {
            // Sixty seconds against a 300 second lifetime allows about four missed renewals before
            // the session expires.
            return DEFAULT_CLIENT_LIFETIME_RENEW_INTERVAL;
        }

        /// <summary>
        /// Renews the lifetime of the specified instance.
        /// </summary>
        /// <param name="designerInstanceID">Instance ID to renew.</param>
        /// <returns>True if lifetime could be renewed.</returns>
        public bool RenewClientInstanceLifetime(string designerInstanceID)
        {
            // Get the existing MemoryCacheEntry calling Get resets the SlidingExpirationTime
            var item = MemoryCacheHelper.Default.Get(designerInstanceID);
            // False means the instance has already expired or never existed, so the client cannot
            // revive it.
            return (item as IWebReportDesignerInstance) != null;
        }

        /// <summary>
        /// Removes the specified client instance from the client manager and disposes it.
        /// </summary>
        /// <param name="instance">Instance to remove.</param>
        public void RemoveClientInstance(IWebReportDesignerInstance instance)
        {
            // The backup is deleted here because the eviction callback only handles backups for
            // Expired, not for Removed.
            if (instance != null)
            {
                // Cleanup file backup on removal
                try
                {
                    // A failed delete is only logged, and the cache entry is still removed.
                    AutoBackupHelper.RemoveInstanceProjectBackup(instance);
                }
                catch
                {
                    WebReportDesignerConfig.Logger.Debug(LogCategory.WebReportDesigner, $"[WebReportDesigner] Deleting the backup file for {instance.RestoreToken} failed.");
                }
                
                // Removes item from memory cache which automatically triggers callback (see AddClientInstance())
                MemoryCacheHelper.Default.Remove(instance.ID);
            }
        }


        #endregion
    }
}
