// Stand-in for the reporting engine: the repository of projects, folders and resources.
using System.Threading;

namespace evrilix.Reporting.Repository
{
    /// <summary>
    /// Store of repository items; the host supplies one.
    /// </summary>
    public interface IRepository
    {
        bool ContainsItem(string id);

        void CreateOrUpdateItem(RepositoryItem item, string importUserData, Stream sourceStream);

        void DeleteItem(string id);

        IEnumerable<RepositoryItem> GetAllItems();

        RepositoryItem GetItem(string id);

        void LoadItem(string id, Stream destinationStream, CancellationToken cancelToken);

        bool LockItem(string id);

        void UnlockItem(string id);
    }

    public static class RepositoryExtensions
    {
        /// <summary>
        /// Loads an item without cancellation.
        /// </summary>
        public static void LoadItem(this IRepository repository, string id, Stream destinationStream)
        {
            repository.LoadItem(id, destinationStream, CancellationToken.None);
        }
    }

    /// <summary>
    /// Metadata of one repository item. The descriptor holds the item's UI name and folder.
    /// </summary>
    public class RepositoryItem
    {
        public const string IdPrefix = "repository://";

        public RepositoryItem(string internalID, string descriptor, string type, DateTime lastModificationUTC)
        {
            InternalID = internalID;
            Descriptor = descriptor;
            Type = type;
            LastModificationUTC = lastModificationUTC;
            RepositoryItemDescriptor.SyncItemFromRepository(this);
        }

        public string InternalID { get; set; }

        public string Descriptor { get; set; }

        public string Type { get; set; }

        public DateTime LastModificationUTC { get; set; }

        /// <summary>
        /// True for an item without content.
        /// </summary>
        public bool IsEmpty { get; set; }

        /// <summary>
        /// Name shown in the designer, read from the descriptor.
        /// </summary>
        public string UIName { get; set; }

        /// <summary>
        /// Id of the parent folder, read from the descriptor; empty for the root.
        /// </summary>
        public string FolderId { get; set; }

        /// <summary>
        /// Name to show for the item: its UI name, else its id.
        /// </summary>
        public string ExtractDisplayName()
        {
            RepositoryItemDescriptor.SyncItemFromRepository(this, true);
            return string.IsNullOrEmpty(UIName) ? InternalID : UIName;
        }

        /// <summary>
        /// True for a non-empty id of at most 1000 characters without control characters.
        /// </summary>
        public static bool IsValidItemId(string id)
        {
            return !string.IsNullOrEmpty(id) && id.Length <= 1000 && !id.Any(char.IsControl);
        }

        internal static string NewId()
        {
            // "repository://{<guid>}": the web layer reads the guid between the braces (AutoBackupHelper).
            return IdPrefix + Guid.NewGuid().ToString("B");
        }
    }

    /// <summary>
    /// Reads and writes the descriptor of an item: "UIName" and "FolderId", each as
    /// key=value; values escaped with Uri.EscapeDataString.
    /// </summary>
    public static class RepositoryItemDescriptor
    {
        public static void SyncItemFromRepository(RepositoryItem item)
        {
            SyncItemFromRepository(item, false);
        }

        /// <summary>
        /// Sets UIName and FolderId from the descriptor. Without a name in the descriptor, the
        /// item's id is its name when <paramref name="keepExistingName"/> is false.
        /// </summary>
        public static void SyncItemFromRepository(RepositoryItem item, bool keepExistingName)
        {
            if (item == null)
            {
                return;
            }
            var values = Parse(item.Descriptor);
            if (values.TryGetValue("UIName", out var name))
            {
                item.UIName = name;
            }
            else if (!keepExistingName || item.UIName == null)
            {
                item.UIName = item.InternalID;
            }
            item.FolderId = values.TryGetValue("FolderId", out var folder) ? folder : string.Empty;
        }

        internal static string Build(string uiName, string folderId)
        {
            return "UIName=" + Uri.EscapeDataString(uiName ?? string.Empty) + ";FolderId=" + Uri.EscapeDataString(folderId ?? string.Empty);
        }

        internal static void WriteToDescriptor(RepositoryItem item)
        {
            item.Descriptor = Build(item.UIName, item.FolderId);
        }

        private static Dictionary<string, string> Parse(string descriptor)
        {
            var result = new Dictionary<string, string>(StringComparer.Ordinal);
            if (string.IsNullOrEmpty(descriptor))
            {
                return result;
            }
            foreach (var part in descriptor.Split(';'))
            {
                int eq = part.IndexOf('=');
                if (eq > 0)
                {
                    result[part.Substring(0, eq)] = Uri.UnescapeDataString(part.Substring(eq + 1));
                }
            }
            return result;
        }
    }

    /// <summary>
    /// The item types; <see cref="Value"/> is the type string of an item.
    /// </summary>
    public sealed class RepositoryItemType
    {
        public static readonly RepositoryItemType Folder = new RepositoryItemType("repos/folder");
        public static readonly RepositoryItemType ProjectList = new RepositoryItemType("repos/project/list");
        internal static readonly RepositoryItemType ProjectLabel = new RepositoryItemType("repos/project/label");
        internal static readonly RepositoryItemType ProjectCard = new RepositoryItemType("repos/project/card");
        public static readonly RepositoryItemType ProjectIndex = new RepositoryItemType("repos/project/index");
        public static readonly RepositoryItemType ProjectReverseSide = new RepositoryItemType("repos/project/reverseside");
        public static readonly RepositoryItemType ProjectTableOfContents = new RepositoryItemType("repos/project/toc");
        public static readonly RepositoryItemType PrinterConfig = new RepositoryItemType("repos/printerconfig");
        public static readonly RepositoryItemType SketchImage = new RepositoryItemType("repos/sketchimage");

        private RepositoryItemType(string value)
        {
            Value = value;
        }

        public string Value { get; }

        public static bool IsFolder(string type)
        {
            return type == Folder.Value;
        }

        /// <summary>
        /// True for a project type; with <paramref name="includeSubProjects"/> also for index,
        /// reverse side and table of contents projects.
        /// </summary>
        public static bool IsProjectType(string type, bool includeSubProjects)
        {
            if (type == ProjectList.Value || type == ProjectLabel.Value || type == ProjectCard.Value)
            {
                return true;
            }
            return includeSubProjects && (type == ProjectIndex.Value || type == ProjectReverseSide.Value || type == ProjectTableOfContents.Value);
        }

        internal static LlProject GetProjectType(string type)
        {
            if (type == ProjectLabel.Value)
            {
                return LlProject.Label;
            }
            if (type == ProjectCard.Value)
            {
                return LlProject.Card;
            }
            if (IsProjectType(type, true))
            {
                return LlProject.List;
            }
            throw new LL_Parameter_Exception("The item of type '" + type + "' is no project.");
        }

        internal static string FromProjectType(LlProject project)
        {
            switch (project)
            {
                case LlProject.Label:
                    return ProjectLabel.Value;
                case LlProject.Card:
                    return ProjectCard.Value;
                default:
                    return ProjectList.Value;
            }
        }

        /// <summary>
        /// Item type of a file by its extension: lst, lbl, crd are projects, picture files are image
        /// resources ("resource/image"), anything else "repos/file/" and the extension.
        /// </summary>
        internal static string FromFileExtension(string extension)
        {
            switch ((extension ?? string.Empty).TrimStart('.').ToLowerInvariant())
            {
                case "lst":
                    return ProjectList.Value;
                case "lbl":
                    return ProjectLabel.Value;
                case "crd":
                    return ProjectCard.Value;
                case "png":
                case "jpg":
                case "jpeg":
                case "gif":
                case "bmp":
                case "svg":
                    return "resource/image";
                default:
                    return "repos/file/" + (extension ?? string.Empty).TrimStart('.').ToLowerInvariant();
            }
        }
    }
}
