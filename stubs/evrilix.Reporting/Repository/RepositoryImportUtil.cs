// Stand-in for the reporting engine: creating, importing, renaming and moving repository items.
using System.Threading;

namespace evrilix.Reporting.Repository
{
    /// <summary>
    /// Writes new items and metadata changes into a repository.
    /// </summary>
    public sealed class RepositoryImportUtil : IDisposable
    {
        private readonly IRepository _repository;

        public RepositoryImportUtil(IRepository repository)
        {
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
        }

        /// <summary>
        /// Creates an empty project of the type in the folder and returns its id.
        /// </summary>
        public string CreateNewProject(LlProject projectType, string uiName, string folderId)
        {
            var item = new RepositoryItem(RepositoryItem.NewId(), RepositoryItemDescriptor.Build(uiName, folderId), RepositoryItemType.FromProjectType(projectType), DateTime.UtcNow);
            using (var empty = new MemoryStream())
            {
                _repository.CreateOrUpdateItem(item, null, empty);
            }
            return item.InternalID;
        }

        /// <summary>
        /// Creates a folder in the parent folder and returns its id.
        /// </summary>
        public string CreateFolder(ListLabel listLabel, string parentFolderId, string name)
        {
            var item = new RepositoryItem(RepositoryItem.NewId(), RepositoryItemDescriptor.Build(name, parentFolderId), RepositoryItemType.Folder.Value, DateTime.UtcNow);
            using (var empty = new MemoryStream())
            {
                _repository.CreateOrUpdateItem(item, null, empty);
            }
            return item.InternalID;
        }

        /// <summary>
        /// Imports a file into the folder; its type follows the file extension, its name is the
        /// file name without extension. Returns the new id.
        /// </summary>
        public string ImportFileByExtension(ListLabel listLabel, string filePath, string folderId)
        {
            var type = RepositoryItemType.FromFileExtension(Path.GetExtension(filePath));
            var item = new RepositoryItem(RepositoryItem.NewId(), RepositoryItemDescriptor.Build(Path.GetFileNameWithoutExtension(filePath), folderId), type, DateTime.UtcNow);
            using (var source = File.OpenRead(filePath))
            {
                _repository.CreateOrUpdateItem(item, null, source);
            }
            return item.InternalID;
        }

        public void SetItemUIName(string id, string uiName, int lcid)
        {
            Update(id, item => item.UIName = uiName);
        }

        public void SetItemFolderId(string id, string folderId)
        {
            Update(id, item => item.FolderId = folderId);
        }

        /// <summary>
        /// Changes the item's metadata and writes it back with its content.
        /// </summary>
        private void Update(string id, Action<RepositoryItem> change)
        {
            var item = _repository.GetItem(id) ?? throw new LL_Parameter_Exception("Unknown repository item '" + id + "'.");
            RepositoryItemDescriptor.SyncItemFromRepository(item);
            change(item);
            RepositoryItemDescriptor.WriteToDescriptor(item);
            item.LastModificationUTC = DateTime.UtcNow;
            using (var content = new MemoryStream())
            {
                if (!RepositoryItemType.IsFolder(item.Type))
                {
                    _repository.LoadItem(id, content, CancellationToken.None);
                    content.Position = 0;
                }
                _repository.CreateOrUpdateItem(item, null, content);
            }
        }

        public void Dispose()
        {
        }
    }
}
