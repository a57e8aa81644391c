// Stand-in for the reporting engine: a repository that lives behind HTTP calls.
using System.Reflection;
using System.Threading;
using Newtonsoft.Json;

namespace evrilix.Reporting.Repository
{
    /// <summary>
    /// Repository whose items are listed, loaded, stored, deleted and locked through URLs.
    /// The options object supplies the URLs as string properties GetItemListUrl,
    /// GetItemMetadataUrl, LoadItemContentUrl, StoreItemContentUrl, DeleteItemUrl and
    /// SetLockStateUrl; a "{0}" in a URL receives the escaped item id.
    /// </summary>
    public abstract class RemoteRepositoryBase<T> : IRepository where T : RepositoryItem
    {
        private readonly object _options;

        protected RemoteRepositoryBase(object options)
        {
            _options = options ?? throw new ArgumentNullException(nameof(options));
        }

        /// <summary>
        /// Items known from the last listing or load, by id.
        /// </summary>
        protected Dictionary<string, T> RepoItems { get; } = new Dictionary<string, T>();

        protected ILlLogger Logger => LoggingHelper.LlCoreDebugOutputLogger;

        protected abstract bool TryHttpGet<TResponse>(string url, out TResponse responseBody) where TResponse : class;

        protected abstract bool TryHttpPost<TResponse>(string url, string requestBody, bool isJsonContent, out TResponse responseBody) where TResponse : class;

        public virtual IEnumerable<RepositoryItem> GetAllItems()
        {
            if (!TryHttpGet<string>(Url("GetItemListUrl", null), out var json) || json == null)
            {
                return RepoItems.Values.ToList();
            }
            var items = JsonConvert.DeserializeObject<List<T>>(json) ?? new List<T>();
            lock (RepoItems)
            {
                RepoItems.Clear();
                foreach (var item in items)
                {
                    RepositoryItemDescriptor.SyncItemFromRepository(item);
                    RepoItems[item.InternalID] = item;
                }
            }
            return items.Cast<RepositoryItem>().ToList();
        }

        public virtual RepositoryItem GetItem(string id)
        {
            if (TryHttpGet<string>(Url("GetItemMetadataUrl", id), out var json) && json != null)
            {
                var item = JsonConvert.DeserializeObject<T>(json);
                if (item != null)
                {
                    RepositoryItemDescriptor.SyncItemFromRepository(item);
                    lock (RepoItems)
                    {
                        RepoItems[item.InternalID] = item;
                    }
                    return item;
                }
            }
            lock (RepoItems)
            {
                return RepoItems.TryGetValue(id, out var known) ? known : null;
            }
        }

        public virtual bool ContainsItem(string id)
        {
            return GetItem(id) != null;
        }

        public virtual void LoadItem(string id, Stream destinationStream, CancellationToken cancelToken)
        {
            if (TryHttpGet<byte[]>(Url("LoadItemContentUrl", id), out var content) && content != null)
            {
                destinationStream.Write(content, 0, content.Length);
            }
        }

        /// <summary>
        /// Sends metadata and content (base64 in "Payload") to the store URL.
        /// </summary>
        public virtual void CreateOrUpdateItem(RepositoryItem modifiedItem, string importUserData, Stream sourceStream)
        {
            byte[] payload = null;
            if (sourceStream != null)
            {
                using (var buffer = new MemoryStream())
                {
                    sourceStream.CopyTo(buffer);
                    payload = buffer.ToArray();
                }
            }
            var body = JsonConvert.SerializeObject(new
            {
                modifiedItem.InternalID,
                modifiedItem.Descriptor,
                modifiedItem.Type,
                modifiedItem.LastModificationUTC,
                Payload = payload,
            });
            if (TryHttpPost<string>(Url("StoreItemContentUrl", modifiedItem.InternalID), body, true, out _) && modifiedItem is T known)
            {
                lock (RepoItems)
                {
                    RepoItems[known.InternalID] = known;
                }
            }
        }

        public virtual void DeleteItem(string id)
        {
            if (TryHttpPost<string>(Url("DeleteItemUrl", id), string.Empty, false, out _))
            {
                lock (RepoItems)
                {
                    RepoItems.Remove(id);
                }
            }
        }

        public virtual bool LockItem(string id)
        {
            if (!TryHttpPost<string>(Url("SetLockStateUrl", id), JsonConvert.SerializeObject(new { AquireLock = true }), true, out var json) || json == null)
            {
                return false;
            }
            var result = JsonConvert.DeserializeAnonymousType(json, new { WasLocked = false });
            return result != null && result.WasLocked;
        }

        public virtual void UnlockItem(string id)
        {
            TryHttpPost<string>(Url("SetLockStateUrl", id), JsonConvert.SerializeObject(new { AquireLock = false }), true, out _);
        }

        private string Url(string optionName, string id)
        {
            var property = _options.GetType().GetProperty(optionName, BindingFlags.Public | BindingFlags.Instance);
            var url = property?.GetValue(_options) as string ?? throw new InvalidOperationException("The remote repository options have no " + optionName + ".");
            return id == null ? url : url.Replace("{0}", Uri.EscapeDataString(id));
        }
    }
}
