using System.Collections.Concurrent;
using evrilix.Reporting.Repository;
using Newtonsoft.Json;

namespace evrilix.Reporting.Web.Example.Data;

/// <summary>
/// The example's repository: each item is a pair of files in one folder, "&lt;id&gt;.item.json" with the item's
/// metadata and "&lt;id&gt;.content" with its content (file names are the escaped item ids).
/// </summary>
public class FileSystemRepository : IRepository
{
    // Locks are shared by all repository objects of the process, keyed by the item's file (folder and id).
    private static readonly ConcurrentDictionary<string, bool> Locks = new();
    private readonly string _folder;

    public FileSystemRepository(string folder)
    {
        _folder = folder;
        Directory.CreateDirectory(folder);
    }

    private string MetaPath(string id) => Path.Combine(_folder, Uri.EscapeDataString(id) + ".item.json");

    private string ContentPath(string id) => Path.Combine(_folder, Uri.EscapeDataString(id) + ".content");

    public bool ContainsItem(string id) => File.Exists(MetaPath(id));

    public RepositoryItem GetItem(string id) =>
        ContainsItem(id) ? JsonConvert.DeserializeObject<RepositoryItem>(File.ReadAllText(MetaPath(id))) : null;

    public IEnumerable<RepositoryItem> GetAllItems() =>
        Directory.GetFiles(_folder, "*.item.json").Select(f => JsonConvert.DeserializeObject<RepositoryItem>(File.ReadAllText(f))).ToList();

    public void CreateOrUpdateItem(RepositoryItem item, string importUserData, Stream sourceStream)
    {
        item.LastModificationUTC = DateTime.UtcNow;
        File.WriteAllText(MetaPath(item.InternalID), JsonConvert.SerializeObject(item));
        if (sourceStream != null)
        {
            using var file = File.Create(ContentPath(item.InternalID));
            sourceStream.CopyTo(file);
        }
    }

    public void DeleteItem(string id)
    {
        File.Delete(MetaPath(id));
        File.Delete(ContentPath(id));
        Locks.TryRemove(MetaPath(id), out _);
    }

    public void LoadItem(string id, Stream destinationStream, CancellationToken cancelToken)
    {
        if (File.Exists(ContentPath(id)))
        {
            using var file = File.OpenRead(ContentPath(id));
            file.CopyTo(destinationStream);
        }
    }

    public bool LockItem(string id) => Locks.TryAdd(MetaPath(id), true);

    public void UnlockItem(string id) => Locks.TryRemove(MetaPath(id), out _);
}
