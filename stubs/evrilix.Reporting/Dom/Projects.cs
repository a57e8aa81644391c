// Stand-in for the reporting engine: the projects of the Dom (list, label and card projects) and their
// plain storage format (JSON of the Dom) in the engine's repository or in a file.
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace evrilix.Reporting.Dom
{
    /// <summary>
    /// How a project file is opened.
    /// </summary>
    public enum LlDomFileMode
    {
        Open = 0,
        Create = 1
    }

    /// <summary>
    /// Whether an opened project may be saved.
    /// </summary>
    public enum LlDomAccessMode
    {
        ReadOnly = 0,
        ReadWrite = 1
    }

    /// <summary>
    /// The project-wide settings.
    /// </summary>
    public class ProjectSettings : DomItem
    {
        public ProjectSettings()
        {
            DefaultFont = new PropertyFont(this);
        }

        public string Decimals { get; set; } = "2";
        public PropertyFont DefaultFont { get; }
    }

    /// <summary>
    /// A report project: its objects, layers, regions, variables, parameters and settings.
    /// </summary>
    public abstract class ProjectBase : DomItem, IDisposable
    {
        private static readonly ConditionalWeakTable<ListLabel, ProjectBase> ActiveProjects = new ConditionalWeakTable<ListLabel, ProjectBase>();
        private static readonly ConditionalWeakTable<ListLabel, ProjectBase> OpenedProjects = new ConditionalWeakTable<ListLabel, ProjectBase>();

        private ListLabel _parent;
        private string _repositoryId;
        private LlDomAccessMode _accessMode = LlDomAccessMode.ReadWrite;

        /// <summary>
        /// An empty project (used when a project is read back from its storage).
        /// </summary>
        protected ProjectBase()
        {
            Objects = new CollectionObjectBases(this);
            Layers = new CollectionLayers(this);
            Regions = new CollectionRegions(this);
            ReportParameters = new CollectionReportParameters(this);
            SumVariables = new CollectionSumVariables(this);
            UserVariables = new CollectionUserVariables(this);
            CollectionVariables = new CollectionCollectionVariables(this);
            ProjectParameters = new CollectionProjectParameters(this);
            Settings = new ProjectSettings { ParentComponent = this };
            Layout = new PropertyLayoutBase(this);
        }

        /// <summary>
        /// A new project of the given engine with the default layers, one region and the standard
        /// project parameters.
        /// </summary>
        protected ProjectBase(ListLabel parent)
            : this()
        {
            _parent = parent;
            var baseLayer = Layers.AddNew();
            baseLayer.Name = "Base";
            var firstPage = Layers.AddNew();
            firstPage.Name = "First page";
            firstPage.Condition = "Page() = 1";
            var followingPages = Layers.AddNew();
            followingPages.Name = "Following pages";
            followingPages.Condition = "Page() > 1";
            Regions.AddNew();
            ProjectParameters.AddNew("LL.ProjectDescription", "");
            ProjectParameters.AddNew("LL.DesignScheme", ProjectParameter.DefaultDesignScheme);
        }

        /// <summary>
        /// The engine the project belongs to.
        /// </summary>
        internal ListLabel Parent => _parent;

        [JsonProperty]
        public CollectionObjectBases Objects { get; private set; }
        [JsonProperty]
        public CollectionLayers Layers { get; private set; }
        [JsonProperty]
        public CollectionRegions Regions { get; private set; }
        [JsonProperty]
        public CollectionReportParameters ReportParameters { get; private set; }
        [JsonProperty]
        public CollectionSumVariables SumVariables { get; private set; }
        [JsonProperty]
        public CollectionUserVariables UserVariables { get; private set; }
        [JsonProperty]
        public CollectionCollectionVariables CollectionVariables { get; private set; }
        [JsonProperty]
        public CollectionProjectParameters ProjectParameters { get; private set; }
        [JsonProperty]
        public ProjectSettings Settings { get; private set; }
        [JsonProperty]
        public PropertyLayoutBase Layout { get; private set; }

        #region storage

        private static JsonSerializerSettings StorageSettings => new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            ObjectCreationHandling = ObjectCreationHandling.Auto,
            Formatting = Formatting.Indented
        };

        /// <summary>
        /// Writes the project in the stand-in's storage format (JSON of the Dom).
        /// </summary>
        internal void WriteTo(Stream stream)
        {
            using var writer = new StreamWriter(stream, new System.Text.UTF8Encoding(false), 4096, leaveOpen: true);
            writer.Write(JsonConvert.SerializeObject(this, typeof(ProjectBase), StorageSettings));
        }

        /// <summary>
        /// Reads a project written by <see cref="WriteTo"/>; the kind of project is stored with it.
        /// </summary>
        internal static ProjectBase ReadFrom(Stream stream, ListLabel parent)
        {
            using var reader = new StreamReader(stream, System.Text.Encoding.UTF8, true, 4096, leaveOpen: true);
            var project = JsonConvert.DeserializeObject<ProjectBase>(reader.ReadToEnd(), StorageSettings);
            if (project == null)
                throw new ListLabelException("The project is empty.");
            project._parent = parent;
            return project;
        }

        /// <summary>
        /// Takes over the contents of another project (same collections, not copies).
        /// </summary>
        private void TakeContentsOf(ProjectBase other)
        {
            InternalId = other.InternalId;
            Objects = other.Objects;
            Layers = other.Layers;
            Regions = other.Regions;
            ReportParameters = other.ReportParameters;
            SumVariables = other.SumVariables;
            UserVariables = other.UserVariables;
            CollectionVariables = other.CollectionVariables;
            ProjectParameters = other.ProjectParameters;
            Settings = other.Settings;
            Layout = other.Layout;
        }

        /// <summary>
        /// Opens a project item of the engine's repository. An item without content (a project just
        /// created in the repository) opens as a new project.
        /// </summary>
        public void Open(string repositoryId, LlDomFileMode fileMode, LlDomAccessMode accessMode)
        {
            var repository = _parent?.FileRepository ?? throw new ListLabelException("The engine has no repository to open " + repositoryId + " from.");
            if (!repository.ContainsItem(repositoryId))
                throw new ListLabelException("The repository has no item " + repositoryId + ".");
            using (var content = new MemoryStream())
            {
                repository.LoadItem(repositoryId, content, CancellationToken.None);
                if (content.Length > 0)
                {
                    content.Position = 0;
                    ProjectBase stored;
                    try
                    {
                        stored = ReadFrom(content, _parent);
                    }
                    catch (JsonException ex)
                    {
                        throw new ListLabelException("The item " + repositoryId + " is not a project: " + ex.Message);
                    }
                    TakeContentsOf(stored);
                }
            }
            _repositoryId = repositoryId;
            _accessMode = accessMode;
            OpenedProjects.AddOrUpdate(_parent, this);
        }

        /// <summary>
        /// The project last opened with the engine: its report parameters and variables are known to
        /// the engine's expressions. Null when none was opened.
        /// </summary>
        internal static ProjectBase GetOpenedProject(ListLabel parent)
        {
            return parent != null && OpenedProjects.TryGetValue(parent, out var project) ? project : null;
        }

        /// <summary>
        /// Saves the project into the repository item <paramref name="repositoryId"/>.
        /// </summary>
        public void Save(string repositoryId, bool overwrite)
        {
            if (_accessMode == LlDomAccessMode.ReadOnly && repositoryId == _repositoryId)
                throw new LL_InvalidOperation_Exception("The project was opened read-only.");
            var repository = _parent?.FileRepository ?? throw new ListLabelException("The engine has no repository to save " + repositoryId + " to.");
            if (!overwrite && repository.ContainsItem(repositoryId))
                throw new LL_InvalidOperation_Exception("The item " + repositoryId + " exists already.");
            var item = repository.GetItem(repositoryId);
            using (var content = new MemoryStream())
            {
                WriteTo(content);
                content.Position = 0;
                repository.CreateOrUpdateItem(item, null, content);
            }
            _repositoryId = repositoryId;
        }

        /// <summary>
        /// Writes a copy of the project to a file; the project stays bound to its repository item.
        /// </summary>
        public void SaveCopyAs(string fileName)
        {
            using var file = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None);
            WriteTo(file);
        }

        /// <summary>
        /// Makes the project the one the engine is printing (for <see cref="GetFromParent"/>).
        /// </summary>
        internal static void SetActiveProject(ListLabel parent, ProjectBase project)
        {
            ActiveProjects.AddOrUpdate(parent, project);
        }

        /// <summary>
        /// Attaches to the project the engine is currently printing; changes go to that project.
        /// </summary>
        public void GetFromParent()
        {
            if (_parent == null || !ActiveProjects.TryGetValue(_parent, out var active))
                throw new LL_InvalidOperation_Exception("The engine is not printing a project.");
            TakeContentsOf(active);
            _repositoryId = active._repositoryId;
        }

        #endregion

        public void Dispose()
        {
            _parent = null;
            GC.SuppressFinalize(this);
        }
    }

    public class ProjectList : ProjectBase
    {
        private ProjectList()
        {
        }

        public ProjectList(ListLabel parent)
            : base(parent)
        {
        }
    }

    public class ProjectLabel : ProjectBase
    {
        private ProjectLabel()
        {
        }

        public ProjectLabel(ListLabel parent)
            : base(parent)
        {
        }
    }

    public class ProjectCard : ProjectBase
    {
        private ProjectCard()
        {
        }

        public ProjectCard(ListLabel parent)
            : base(parent)
        {
        }
    }
}
