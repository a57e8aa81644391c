/*
 * Exposes the web report designer's HTTP actions as an abstract ASP.NET Core controller that a
 * host application subclasses by implementing OnProvideListLabel and OnProvideRepository. InitWRD
 * creates a session whose options, repository, prohibited actions and restore token later actions
 * read through _currentInstance. Most other actions pass that session straight to a service object
 * and return its result. When an action needs a fresh instance or repository, it builds a context
 * from the session options, calls the host hook through an _Internal wrapper that checks the
 * result, and fills a missing FileRepository from the session or the repository hook.
 */
#region Imports

using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.AspNetCore.Mvc;
using evrilix.Reporting.Dom;
using evrilix.Reporting.Repository;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using System.Linq;
using System.IO;
using System;
using evrilix.Reporting.Web.Helper;
using evrilix.Reporting.Web.WebReportDesigner.Server.Enums;
using evrilix.Reporting.Web.WebReportDesigner.Server.Helper;
using evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels;
using evrilix.Reporting.Web.WebReportDesigner.Server.Services;
using evrilix.Reporting.Web.WebReportDesigner.Server.Services.Interfaces;
using evrilix.Reporting.Web.WindowsClientWebDesigner.Server;
using evrilix.Reporting.Web.WebReportViewer;
using evrilix.Reporting.Web.WebReportViewer.JsonModels;
using Instance = evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels.Instance;

#endregion

namespace evrilix.Reporting.Web.WebReportDesigner.Server
{
    /// <summary>
    /// Abstract, so a host application must subclass it and implement the two abstract hooks below.
    /// The attributes on the class apply to every action it declares. It derives from
    /// WebReportViewerController, and further down it overrides that controller's hooks so that
    /// viewer callbacks pick up the matching designer session's data.
    /// </summary>
    [JsonFormatterConfig]
    [JsonExceptionFilter]
    [SetClientInstance]
    [ThreadSafeInstance]
    [AllowCompression]
    [EnterpriseOnly]
    public abstract class WebReportDesignerController : WebReportViewerController
    {
        /// <summary>
        /// Static, so one FormulaEditorService is shared by every controller object for the life of
        /// the process. The object list service below receives this same editor twice: once
        /// directly and once inside its own EvaluationManagerService.
        /// </summary>
        private static readonly IFormulaEditorService _objectListFormulaEditorService = new FormulaEditorService();
        /// <summary>
        /// Static like the editor above, so the output formatter actions of all requests and
        /// sessions go through one shared service object, with the session passed in on each call.
        /// </summary>
        private static readonly IOutputFormatterService _outputFormatterService = new OutputFormatterService();

        /// <summary>
        /// Instance fields, created anew with each controller object. ASP.NET Core normally
        /// activates a new controller per request, so anything held in these service objects
        /// themselves does not outlive the request.
        /// </summary>
        private readonly IBarcodeService _barcodeService = new BarcodeService();
        private readonly IChartService _chartService = new ChartService();
        private readonly IDataGraphicService _dataGraphicService = new DataGraphicService();
        private readonly IDesignSchemeService _designSchemeService = new DesignSchemeService();
        private readonly IDrawingObjectService _drawingObjectService = new DrawingObjectService();
        private readonly IExportService _exportService = new ExportService();
        private readonly IGaugeService _gaugeService = new GaugeService();
        /// <summary>
        /// Used only by InitWRD to create a session and by RemoveInstance to remove one.
        /// </summary>
        private readonly IInstanceService _instanceService = new InstanceService();

        /// <summary>
        /// Serves the four conditional formatter actions; each call receives the session
        /// explicitly.
        /// </summary>
        private readonly IConditionalFormatterService _conditionalFormatterService =
            new ConditionalFormatterService();

        /// <summary>
        /// Used by GetDocumentationConfig and GetLoadedModules. GetLoadedModules may first create
        /// Ll on the session.
        /// </summary>
        private readonly IConfigurationService _configurationService = new ConfigurationService();
        private readonly IDataStructureService _dataStructureService = new DataStructureService();
        private readonly IDesignSpaceService _designSpaceService = new DesignSpaceService();

        /// <summary>
        /// Gets its own FormulaEditorService rather than _formulaEditorService. Formula evaluation
        /// and the formula editor actions therefore work with separate editor objects.
        /// </summary>
        private readonly IEvaluationManagerService _evaluationManagerService =
            new EvaluationManagerService(new FormulaEditorService());

        /// <summary>
        /// Serves GetFormulaMethods, the two format description actions and GetExpressionType. It
        /// is a different object from both the static editor and the one inside
        /// _evaluationManagerService.
        /// </summary>
        private readonly IFormulaEditorService _formulaEditorService = new FormulaEditorService();
        private readonly IGenericService _genericService = new GenericService();
        private readonly ILayersService _layersService = new LayersService();
        /// <summary>
        /// Both this service and the localization service come from the viewer's Services
        /// namespace. FetchLicense, ResourcesWRD and HashWRD are their only users here.
        /// </summary>
        private readonly ILicensesService _licensesService = new WebReportViewer.Services.LicensesService();
        private readonly ILocalizationService _localizationService = new WebReportViewer.Services.LocalizationService();

        /// <summary>
        /// This is an instance field initializer, yet it may reference
        /// _objectListFormulaEditorService because that field is static. Both constructor arguments
        /// end up using that one shared editor.
        /// </summary>
        private readonly IObjectListService _objectListService = new ObjectListService(
            new EvaluationManagerService(_objectListFormulaEditorService),
            _objectListFormulaEditorService);

        private readonly IProjectAssistantService _projectAssistantService = new ProjectAssistantService();

        /// <summary>
        /// Static: the project parameter and project settings actions share these services across
        /// all controller objects and sessions, with the session passed in on each call.
        /// </summary>
        private static readonly IProjectParametersService _projectParametersService = new ProjectParametersService();
        private static readonly IProjectSettingsService _projectSettingsService = new ProjectSettingsService();
        /// <summary>
        /// Used by the three property grid actions. ReportParameterService below receives a
        /// separate PropertyGridService of its own.
        /// </summary>
        private readonly IPropertyGridService _propertyGridService = new PropertyGridService();
        private readonly IRegionService _regionService = new RegionService();

        /// <summary>
        /// The report container and report parameter services each get a newly created helper
        /// service, not the fields declared in this class.
        /// </summary>
        private readonly IReportContainerService _reportContainerService =
            new ReportContainerService(new FormulaEditorService());

        private readonly IReportParameterService _reportParameterService =
            new ReportParameterService(new PropertyGridService());

        /// <summary>
        /// Used by all repository actions except those that only need the host's repository hook.
        /// Some calls receive the session, some a freshly provided repository or instance.
        /// </summary>
        private readonly IRepositoryService _repositoryService = new RepositoryService();
        private readonly ISumVariableService _sumVariableService = new SumVariableService();
        private readonly ITextObjectService _textObjectService = new TextObjectService();
        private readonly IUserVariableService _userVariableService = new UserVariableService();

        #region Office Designer Server Setup

        /// <summary>
        /// This method must be implemented by the application, from within it the call to OnProvideListLabel(ProvideListLabelContext provideListLabelContext) must be eventually performed.
        /// </summary>
        /// <param name="provideListLabelContext">This methods required parameter of type <see cref="ProvideListLabelContext"/></param>
        [NonAction]
        public abstract void OnProvideListLabel(ProvideListLabelContext provideListLabelContext);

        /// <summary>
        /// This method must be implemented by the application, from within it the call to OnProvideRepository(ProvideRepositoryContext provideRepositoryContext) must be eventually performed.
        /// </summary>
        /// <param name="provideRepositoryContext">This methodss required parameter of type <see cref="ProvideRepositoryContext"/></param>
        [NonAction]
        public abstract void OnProvideRepository(ProvideRepositoryContext provideRepositoryContext);

        #endregion Office Designer Server Setup

        #region ControllerBarcodeActions

        /// <summary>
        /// Passes the session, the barcode's internal ID and the chosen type to the barcode
        /// service, and returns the PropertyBarcodeSource that the service builds for the new type.
        /// </summary>
        [HttpGet]
        [ActionName("UpdateBarcodeType")]
        public PropertyBarcodeSource
            UpdateBarcodeType(string internalId, LlBarcodeType newBarcodeType) => _barcodeService.UpdateBarcodeType(
            _currentInstance, internalId, newBarcodeType);

        /// <summary>
        /// The data structure model posted by the client goes to the service unchanged. The new
        /// ObjectBarcode is returned as the service created it.
        /// </summary>
        [HttpPost]
        [ActionName("CreateNewBarcodeObjectFromDataStructure")]
        public ObjectBarcode CreateNewBarcodeObjectFromDataStructure(
            CreateObjectFromDataStructureModel newBarcodeObjectInfo) =>
            _barcodeService.CreateNewBarcodeObjectFromDataStructure(_currentInstance, newBarcodeObjectInfo);

        /// <summary>
        /// Hands the initial source back to the service. forceSaveInvalidFormula is passed through,
        /// so the service decides whether an invalid formula is still stored.
        /// </summary>
        [HttpPost]
        [ActionName("RevertBarcodeSource")]
        public bool
            RevertBarcodeSource(string internalId, PropertyBarcodeSource initialBarcodeSource,
                bool forceSaveInvalidFormula) =>
            _barcodeService.RevertBarcodeSource(_currentInstance, internalId, initialBarcodeSource,
                forceSaveInvalidFormula);

        /// <summary>
        /// Same flag as in RevertBarcodeSource. Here the new formula arrives as a GET argument
        /// rather than in a request body.
        /// </summary>
        [HttpGet]
        [ActionName("UpdateBarcodeFormula")]
        public PropertyBarcodeSource UpdateBarcodeFormula(string internalId, string newBarcodeFormula,
            bool forceSaveInvalidFormula) => _barcodeService.UpdateBarcodeFormula(_currentInstance, internalId,
            newBarcodeFormula, forceSaveInvalidFormula);

        #endregion ControllerBarcodeActions

        #region ControllerBase

        /// <summary>
        /// Default upload policy: the upload goes to the repository.
        /// UploadFile(WebReportDesignerAction, ...) calls this before it checks prohibitions. An
        /// override that sets UploadToRepository to false makes plain file uploads answer 405,
        /// while project uploads ignore the flag.
        /// </summary>
        [NonAction]
        public virtual void OnUploadFile(UploadFileContext uploadFileContext)
        {
            uploadFileContext.UploadToRepository = true;
        }

        /// <summary>
        /// Default session options, built from the context's temp and backup directories, auto
        /// backup interval and ClientCustomData. InitWRD reads Options right after this call, so an
        /// override must leave Options set. Any other option property keeps the value a newly
        /// constructed WebReportDesignerSessionOptions has.
        /// </summary>
        [NonAction]
        public virtual void OnProvideWebReportDesignerSessionOptions(
            ProvideWebReportDesignerSessionOptionsContext provideWebReportDesignerSessionOptionsContext)
        {
            provideWebReportDesignerSessionOptionsContext.Options = new WebReportDesignerSessionOptions
            {
                TempDirectory = provideWebReportDesignerSessionOptionsContext.TempDirectory,
                BackupDirectory = provideWebReportDesignerSessionOptionsContext.BackupDirectory,
                AutoBackupInterval = provideWebReportDesignerSessionOptionsContext.AutoBackupInterval,
                ClientCustomData = provideWebReportDesignerSessionOptionsContext.ClientCustomData
            };
        }

        /// <summary>
        /// Empty by default, so no action is prohibited unless an override fills the context's
        /// ProhibitedActions. InitWRD hands that collection to SetProhibitedActions, and the 405
        /// checks in the actions below consult the result.
        /// </summary>
        [NonAction]
        public virtual void OnProvideProhibitedActions(
            ProvideProhibitedActionsContext provideProhibitedActionsContext)
        {
        }

        /// <summary>
        /// Every repository lookup in this class goes through here. The host hook runs first, and a
        /// null FileRepository becomes a ListLabelException. Callers can therefore read
        /// FileRepository without their own null check.
        /// </summary>
        internal void OnProvideRepository_Internal(ProvideRepositoryContext provideRepositoryContext)
        {
            OnProvideRepository(provideRepositoryContext);

            // Only the repository is checked; other context values the hook leaves unset are
            // passed on as they are.
            if (provideRepositoryContext.FileRepository == null)
            {
                throw new ListLabelException(
                    "The required Repository is null. Please make sure that OnProvideRepository(...) is overwritten correctly.");
            }
        }

        /// <summary>
        /// Checks and prepares host-created instances. The hook must set NewInstance and non-blank
        /// temp and backup directories; a whitespace-only directory fails like an empty one. The
        /// instance then gets the designer host flag (only when requested), six extra prohibited
        /// formula functions, and a value for option 338. Designer actions pass true; the viewer
        /// override and ExportAs pass false.
        /// </summary>
        [NonAction]
        internal void OnProvideListLabel_Internal(ProvideListLabelContext provideListLabelContext,
            bool isWebReportDesignerHost)
        {
            OnProvideListLabel(provideListLabelContext);

            // Checked before the directories, so a hook that sets nothing reports the missing
            // NewInstance first.
            if (provideListLabelContext.NewInstance == null)
            {
                throw new ListLabelException(
                    "Please set the NewInstance in OnProvideListLabel(...)");
            }

            if (string.IsNullOrWhiteSpace(provideListLabelContext.TempDirectory))
            {
                throw new ListLabelException(
                    "Please set the TempDirectory in OnProvideListLabel(...)");
            }

            if (string.IsNullOrWhiteSpace(provideListLabelContext.BackupDirectory))
            {
                throw new ListLabelException(
                    "Please set the BackupDirectory in OnProvideListLabel(...)");
            }

            // Only ever set, never cleared. With false, the flag keeps whatever value the hook
            // left on the instance.
            if (isWebReportDesignerHost)
            {
                provideListLabelContext.NewInstance.Core.IsWebReportDesignerHost = true;
            }

            // These names are appended to whatever the hook already put into ProhibitedFunctions.
            // A host can add to the list, but nothing in this path removes these entries.
            var prohibitedFunctions = new List<string>
            {
                "AskString$",
                "AskStringChoice$",
                "LibraryPath$",
                "ProjectPath$",
                "ApplicationPath$",
                "LoadFile$"
            };

            // AddRange runs before PassProhibitions, so the pass sees both the host's entries and
            // these six names.
            provideListLabelContext.NewInstance.DesignerWorkspace.ProhibitedFunctions.AddRange(
                prohibitedFunctions.ToArray());
            provideListLabelContext.NewInstance.DesignerWorkspace.PassProhibitions();

            // Looked up by the context's InstanceId. Contexts created with an empty ID, such as in
            // ResourcesWRD or the viewer override, may find no session, in which case the fallback
            // below applies.
            var webReportDesignerInstance =
                WebReportDesignerConfig.ClientManager.GetClientInstance(provideListLabelContext.InstanceId);
            // The value written is the session's MaxIterations when the session, its options and
            // the value all exist, otherwise 100. For example, a session whose options leave
            // MaxIterations null gets 100, and so does a lookup that found no session.
            provideListLabelContext.NewInstance.Core.LlSetOption(
                338,
                webReportDesignerInstance?.Options?.MaxIterations ??
                100);
        }

        #endregion ControllerBase

        #region OverriddenControllerBase

        /// <summary>
        /// Adapts the viewer's hook to the designer's. The designer session is looked up with the
        /// viewer's ClientCustomData as key. A designer context is built with an empty instance ID,
        /// the resolved global directories, and the session's CustomData and ClientCustomData where
        /// present, falling back to the viewer's own values.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [NonAction]
        public override void OnProvideListLabel(WebReportViewer.ProvideListLabelContext provideListLabelContext)
        {
            var webReportDesignerInstance =
                WebReportDesignerConfig.ClientManager.GetClientInstance(provideListLabelContext.ClientCustomData);

            var modifiedProvideListLabelContext = new ProvideListLabelContext(
                "",
                provideListLabelContext.ProjectName,
                WebReportDesignerConfig.ResolvedTempDirectory,
                WebReportDesignerConfig.ResolvedBackupDirectory,
                WebReportDesignerConfig.AutoBackupInterval,
                webReportDesignerInstance?.Options?.CustomData ?? provideListLabelContext.CustomData,
                webReportDesignerInstance?.Options?.ClientCustomData ?? provideListLabelContext.ClientCustomData,
                WebReportDesignerConfig.Logger);

            // false leaves IsWebReportDesignerHost untouched for instances created for the viewer.
            // The validation in the internal wrapper still applies and throws on a missing
            // instance or directory.
            OnProvideListLabel_Internal(modifiedProvideListLabelContext, false);
            provideListLabelContext.NewInstance = modifiedProvideListLabelContext.NewInstance;
            // Viewer exports go to a WRV subdirectory of the resolved temp directory; for a temp
            // directory of /tmp/wrd the export path is /tmp/wrd/WRV.
            provideListLabelContext.ExportPath = Path.Combine(WebReportDesignerConfig.ResolvedTempDirectory, "WRV");

            // The repository is replaced with one built on the session only when the hook supplied
            // a repository and a session was found. Otherwise the instance keeps what the hook
            // set, including null.
            if (provideListLabelContext.NewInstance.FileRepository != null && webReportDesignerInstance != null)
            {
                provideListLabelContext.NewInstance.FileRepository =
                    new ClientInstanceFileRepository(webReportDesignerInstance);
            }
        }

        /// <summary>
        /// Runs the host's repository hook even when a session exists, so its null check still
        /// applies. With a session, however, the viewer receives a ClientInstanceFileRepository
        /// over that session instead of the host's repository.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [NonAction]
        public override void OnProvideRepository(WebReportViewer.ProvideRepositoryContext provideRepositoryContext)
        {
            var webReportDesignerInstance =
                WebReportDesignerConfig.ClientManager.GetClientInstance(provideRepositoryContext.ClientCustomData);

            var modifiedProvideRepositoryContext = new ProvideRepositoryContext(
                "",
                provideRepositoryContext.ProjectName,
                WebReportDesignerConfig.ResolvedTempDirectory,
                WebReportDesignerConfig.ResolvedBackupDirectory,
                WebReportDesignerConfig.AutoBackupInterval,
                webReportDesignerInstance?.Options?.CustomData ?? provideRepositoryContext.CustomData,
                webReportDesignerInstance?.Options?.ClientCustomData ?? provideRepositoryContext.ClientCustomData,
                WebReportDesignerConfig.Logger);

            OnProvideRepository_Internal(modifiedProvideRepositoryContext);

            if (webReportDesignerInstance != null)
            {
                provideRepositoryContext.FileRepository = new ClientInstanceFileRepository(
                    webReportDesignerInstance);
            }
            else
            {
                // Without a session, the viewer gets exactly the repository the host provided.
                provideRepositoryContext.FileRepository = modifiedProvideRepositoryContext.FileRepository;
            }
        }

        /// <summary>
        /// The session's CustomData and ClientCustomData replace the viewer's values before base
        /// runs, so the options base produces are built from them. Without a session, the viewer's
        /// own values stay.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [NonAction]
        public override void OnProvideWebReportViewerSessionOptions(
            ProvideWebReportViewerSessionOptionsContext provideWebReportViewerSessionOptionsContext)
        {
            var webReportDesignerInstance =
                WebReportDesignerConfig.ClientManager.GetClientInstance(
                    provideWebReportViewerSessionOptionsContext.ClientCustomData);

            provideWebReportViewerSessionOptionsContext.ClientCustomData =
                webReportDesignerInstance?.Options?.ClientCustomData ??
                provideWebReportViewerSessionOptionsContext.ClientCustomData;
            provideWebReportViewerSessionOptionsContext.CustomData =
                webReportDesignerInstance?.Options?.CustomData ??
                provideWebReportViewerSessionOptionsContext.CustomData;

            // MaxIterations is applied after base because it writes into the Options that base
            // leaves on the context. A null session value keeps base's choice.
            base.OnProvideWebReportViewerSessionOptions(
                provideWebReportViewerSessionOptionsContext);

            if (webReportDesignerInstance?.Options?.MaxIterations != null)
            {
                provideWebReportViewerSessionOptionsContext.Options.MaxIterations =
                    webReportDesignerInstance.Options.MaxIterations;
            }
        }

        /// <summary>
        /// Same substitution as above, done on the options carried by the render context before
        /// base renders the export links.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [NonAction]
        public override void OnRenderExportLinks(RenderExportLinksContext renderExportLinksContext)
        {
            var webReportDesignerInstance =
                WebReportDesignerConfig.ClientManager.GetClientInstance(
                    renderExportLinksContext.Options.ClientCustomData);

            renderExportLinksContext.Options.ClientCustomData =
                webReportDesignerInstance?.Options?.ClientCustomData ??
                renderExportLinksContext.Options.ClientCustomData;
            renderExportLinksContext.Options.CustomData =
                webReportDesignerInstance?.Options?.CustomData ??
                renderExportLinksContext.Options.CustomData;

            base.OnRenderExportLinks(renderExportLinksContext);
        }

        #endregion OverriddenControllerBase

        #region ControllerChartActions

        /// <summary>
        /// Creates a chart object of the requested creation type inside the given rectangle. The
        /// service returns it typed as ObjectBase.
        /// </summary>
        [HttpPost]
        [ActionName("CreateNewChart")]
        public ObjectBase
            CreateNewChart(EnumChartCreationType chartCreationType, PropertyRect rectValue) =>
            _chartService.CreateNewChart(_currentInstance, chartCreationType, rectValue);

        /// <summary>
        /// chartId, isTableField and chartType are passed to the chart service unchanged, and the
        /// DomItem it rebuilds is returned.
        /// </summary>
        [HttpGet]
        [ActionName("UpdateChartEngine")]
        public DomItem
            UpdateChartEngine(string chartId, bool isTableField, LlChartType chartType) =>
            _chartService.UpdateChartEngine(_currentInstance, chartId, isTableField, chartType);

        #endregion ControllerChartActions

        #region ControllerDataGraphicActions

        /// <summary>
        /// The data graphic range actions return the whole updated ObjectDataGraphic as built by
        /// the service, not only the item that was added or removed.
        /// </summary>
        [HttpGet]
        [ActionName("AddIconRangeItem")]
        public ObjectDataGraphic AddIconRangeItem(string dataGraphicId) =>
            _dataGraphicService.AddIconRangeItem(_currentInstance, dataGraphicId);

        /// <summary>
        /// Removes one icon range entry by its ID from the data graphic named by dataGraphicId.
        /// </summary>
        [HttpGet]
        [ActionName("RemoveIconRangeItem")]
        public ObjectDataGraphic RemoveIconRangeItem(string dataGraphicId, string iconRangeItemId) =>
            _dataGraphicService.RemoveIconRangeItem(_currentInstance, dataGraphicId, iconRangeItemId);

        /// <summary>
        /// Color range counterpart of AddIconRangeItem.
        /// </summary>
        [HttpGet]
        [ActionName("AddColorRangeItem")]
        public ObjectDataGraphic AddColorRangeItem(string dataGraphicId) =>
            _dataGraphicService.AddColorRangeItem(_currentInstance, dataGraphicId);

        [HttpGet]
        [ActionName("RemoveColorRangeItem")]
        public ObjectDataGraphic RemoveColorRangeItem(string dataGraphicId, string colorRangeItemId) =>
            _dataGraphicService.RemoveColorRangeItem(_currentInstance, dataGraphicId, colorRangeItemId);

        #endregion ControllerDataGraphicActions

        #region ControllerDesignSchemeActions

        /// <summary>
        /// The schemes are returned as dropdown values for the property grid.
        /// </summary>
        [HttpGet]
        [ActionName("GetDesignSchemes")]
        public List<PropertyGridItemDropdownValue> GetDesignSchemes() =>
            _designSchemeService.GetDesignSchemes(_currentInstance);

        #endregion ControllerDesignSchemeActions

        #region ControllerDrawingObjectActions

        /// <summary>
        /// Drawing object counterpart of the barcode creation from a data structure; the model goes
        /// to the service unchanged.
        /// </summary>
        [HttpPost]
        [ActionName("CreateNewDrawingObjectFromDataStructure")]
        public ObjectDrawing CreateNewDrawingObjectFromDataStructure(
            CreateObjectFromDataStructureModel newDrawingObjectInfo) =>
            _drawingObjectService.CreateNewDrawingObjectFromDataStructure(_currentInstance, newDrawingObjectInfo);

        #endregion ControllerDrawingObjectActions

        #region ControllerExportActions

        /// <summary>
        /// Answers 405 when the session prohibits ExportAs, the same check ExportAs makes, so a
        /// prohibited session gets neither the list nor the export.
        /// </summary>
        [HttpGet]
        [ActionName("GetDesignerExportTargets")]
        public ActionResult GetDesignerExportTargets()
        {
            if (_currentInstance.ActionIsProhibited(WebReportDesignerAction.ExportAs))
            {
                return StatusCode(405);
            }

            // Tokens are uppercased before matching. For example, an option string of pdf;XLSX
            // yields PDF and XLSX, and an empty string yields a single empty token.
            var formats = _currentInstance.Ll.Core.LlGetOptionString(LlOptionString.ExportsAvailable)
                .ToUpperInvariant()
                .Split(';');

            // Iterates ExportHelper.ExportFormats rather than the tokens. The result follows that
            // list's order and drops tokens it does not contain, and a token repeated in the
            // option string still gives one entry.
            var filteredFormats =
                ExportHelper.ExportFormats.Where(x => formats.Contains(x))
                    .ToList();

            var exports = new List<ExportTarget>();

            foreach (var format in filteredFormats)
            {
                var exportTarget = ExportEnumHelper.GetTargetFromString(format);
                var displayName = ExportHelper.GetDisplayNameFromExportTarget(exportTarget,
                    _currentInstance.Ll);
                var groupIndex = ExportHelper.GetExportGroupFromExportTarget(exportTarget);
                // Href and OnClick are left empty and Target repeats the format string. Text is
                // the localized display name, and Group is the export group used for sorting.
                var newExportTarget = new ExportTarget
                {
                    Format = format,
                    Href = "",
                    OnClick = "",
                    Target = format,
                    Text = displayName,
                    Group = groupIndex
                };
                exports.Add(newExportTarget);
            }

            // OrderBy is stable, so targets within one group keep the ExportFormats order.
            return Ok(exports.OrderBy(x => x.Group));
        }

        /// <summary>
        /// Exports with a freshly provided instance rather than the session's own. The list hook
        /// supplies the instance (without the host flag). The repository hook supplies a
        /// repository, used only when the instance has none. The export service then works from
        /// both the session and that instance.
        /// </summary>
        [HttpPost]
        [ActionName("ExportAs")]
        public ActionResult ExportAs(ExportAsModel exportAsModel)
        {
            if (_currentInstance.ActionIsProhibited(WebReportDesignerAction.ExportAs))
            {
                return StatusCode(405);
            }

            var modifiedProvideListLabelContext = new ProvideListLabelContext(_currentInstance.ID,
                _currentInstance.CurrentRepositoryItemID,
                _currentInstance.Options.TempDirectory, _currentInstance.Options.BackupDirectory,
                _currentInstance.Options.AutoBackupInterval, _currentInstance.Options.CustomData,
                _currentInstance.Options.ClientCustomData, _currentInstance.Options.Logger);

            OnProvideListLabel_Internal(modifiedProvideListLabelContext, false);

            var modifiedProvideRepositoryContext = new ProvideRepositoryContext(_currentInstance.ID,
                _currentInstance.CurrentRepositoryItemID,
                _currentInstance.Options.TempDirectory, _currentInstance.Options.BackupDirectory,
                _currentInstance.Options.AutoBackupInterval, _currentInstance.Options.CustomData,
                _currentInstance.Options.ClientCustomData, WebReportDesignerConfig.Logger);

            OnProvideRepository_Internal(modifiedProvideRepositoryContext);

            // A repository set by the list hook takes precedence; the repository hook's result
            // only fills the gap.
            if (modifiedProvideListLabelContext.NewInstance.FileRepository == null)
            {
                modifiedProvideListLabelContext.NewInstance.FileRepository =
                    modifiedProvideRepositoryContext.FileRepository;
            }

            var resultFilePath = _exportService.Export(_currentInstance, modifiedProvideListLabelContext.NewInstance,
                exportAsModel);
            // The whole exported file is read into memory before the response is built.
            var byteArray = System.IO.File.ReadAllBytes(resultFilePath);

            // The file name travels in a custom header as Base64 of its UTF-8 bytes, which keeps
            // non-ASCII names intact. For example, Report.pdf becomes UmVwb3J0LnBkZg==.
            var filenameBase64 =
                Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(Path.GetFileName(resultFilePath)));

            Response.Headers.Add("X-Filename", filenameBase64);
            // Without this CORS header, browser scripts running on another origin cannot read
            // X-Filename.
            Response.Headers.Add("Access-Control-Expose-Headers", "X-Filename");

            return File(byteArray, "application/octet-stream");
        }

        #endregion ControllerExportActions

        #region ControllerGaugeActions

        /// <summary>
        /// The gauge actions return the updated ObjectGauge after adding or removing a signal or
        /// label item.
        /// </summary>
        [HttpGet]
        [ActionName("AddSignalItem")]
        public ObjectGauge AddSignalItem(string gaugeId) => _gaugeService.AddSignalItem(_currentInstance, gaugeId);

        /// <summary>
        /// Removes the signal item with signalItemId from the gauge gaugeId.
        /// </summary>
        [HttpGet]
        [ActionName("RemoveSignalItem")]
        public ObjectGauge RemoveSignalItem(string gaugeId, string signalItemId) =>
            _gaugeService.RemoveSignalItem(_currentInstance, gaugeId, signalItemId);

        [HttpGet]
        [ActionName("AddLabelItem")]
        public ObjectGauge AddLabelItem(string gaugeId) => _gaugeService.AddLabelItem(_currentInstance, gaugeId);


        /// <summary>
        /// Label counterpart of RemoveSignalItem.
        /// </summary>
        [HttpGet]
        [ActionName("RemoveLabelItem")]
        public ObjectGauge RemoveLabelItem(string gaugeId, string labelItemId) =>
            _gaugeService.RemoveLabelItem(_currentInstance, gaugeId, labelItemId);

        #endregion ControllerGaugeActions

        #region ControllerInstanceActions

        /// <summary>
        /// Creates a session, so it runs without one (NoXInstanceRequired). The session options
        /// hook runs first, and its Options feed the repository hook and the prohibited actions
        /// hook. Prohibitions must be stored before the backup check, which consults
        /// AutomaticBackup. The request's customData goes into the slot that other contexts here
        /// use for ClientCustomData, and User is the request's principal.
        /// </summary>
        [NoXInstanceRequired]
        [HttpGet]
        [ActionName("InitWRD")]
        public Instance InitWRD(string customData, string restoreToken)
        {
            var currentInstance = _instanceService.InitializeInstance();
            var provideWebReportDesignerSessionOptionsContext = new ProvideWebReportDesignerSessionOptionsContext(
                currentInstance.ID, "", WebReportDesignerConfig.TempDirectory,
                WebReportDesignerConfig.BackupDirectory, WebReportDesignerConfig.AutoBackupInterval,
                null, customData,
                WebReportDesignerConfig.Logger,
                User);
            OnProvideWebReportDesignerSessionOptions(provideWebReportDesignerSessionOptionsContext);

            var provideRepositoryContext = new ProvideRepositoryContext(currentInstance.ID, "",
                provideWebReportDesignerSessionOptionsContext.Options.TempDirectory,
                provideWebReportDesignerSessionOptionsContext.Options.BackupDirectory,
                provideWebReportDesignerSessionOptionsContext.Options.AutoBackupInterval,
                provideWebReportDesignerSessionOptionsContext.Options.CustomData,
                provideWebReportDesignerSessionOptionsContext.Options.ClientCustomData,
                WebReportDesignerConfig.Logger);

            // Throws when the host leaves FileRepository null, after InitializeInstance has
            // already run.
            OnProvideRepository_Internal(provideRepositoryContext);

            // From here on, the other actions read this repository and these options from
            // _currentInstance.
            currentInstance.FileRepository = provideRepositoryContext.FileRepository;
            currentInstance.Options = provideWebReportDesignerSessionOptionsContext.Options;

            var provideProhibitedActionsContext = new ProvideProhibitedActionsContext(currentInstance.ID, "",
                provideWebReportDesignerSessionOptionsContext.Options.TempDirectory,
                provideWebReportDesignerSessionOptionsContext.Options.BackupDirectory,
                provideWebReportDesignerSessionOptionsContext.Options.AutoBackupInterval,
                provideWebReportDesignerSessionOptionsContext.Options.CustomData,
                provideWebReportDesignerSessionOptionsContext.Options.ClientCustomData,
                WebReportDesignerConfig.Logger,
                User);
            OnProvideProhibitedActions(provideProhibitedActionsContext);

            // Stored before the AutomaticBackup check below, which depends on it.
            currentInstance.SetProhibitedActions(provideProhibitedActionsContext.ProhibitedActions);

            var localRestoreToken = restoreToken;
            List<FileInformationModel> availableInstanceBackups = null;
            // Backups are looked up only when AutomaticBackup is allowed and the client sent a
            // restore token; otherwise availableInstanceBackups stays null.
            if (!currentInstance.ActionIsProhibited(WebReportDesignerAction.AutomaticBackup) &&
                !string.IsNullOrEmpty(localRestoreToken))
            {
                availableInstanceBackups =
                    AutoBackupHelper.CheckForProjectBackup(currentInstance, localRestoreToken);

                // Other sessions sharing the same restore token may still have projects open. A
                // backup of such a project is dropped from the list offered to the client.
                var instancesToCheck =
                    WebReportDesignerConfig.ClientManager.GetClientInstancesFromRestoreToken(localRestoreToken);

                foreach (var instanceToCheck in instancesToCheck)
                {
                    if (instanceToCheck.CurrentRepositoryItemID != null)
                    {
                        // Sessions without an open item are skipped. For the others, the
                        // repository path is reduced to an ID before it is compared with the
                        // backups' ProjectID.
                        var itemIdOnly =
                            AutoBackupHelper.GetRepositoryIDFromRepositoryPath(
                                instanceToCheck.CurrentRepositoryItemID);

                        // Find returns only the first match, so each session checked removes at
                        // most one backup entry.
                        var duplicateItem = availableInstanceBackups.Find(singleFile =>
                            singleFile.ProjectID == itemIdOnly);

                        if (duplicateItem != null)
                        {
                            availableInstanceBackups.Remove(
                                duplicateItem);
                        }
                    }
                }
            }
            else if (string.IsNullOrEmpty(localRestoreToken))
            {
                // With no token sent, the client receives a new GUID string in the 8-4-4-4-12 hex
                // format inside the returned Instance.
                localRestoreToken = Guid.NewGuid().ToString();
            }

            // Stored on the session so that a later InitWRD with the same token finds it through
            // GetClientInstancesFromRestoreToken.
            currentInstance.RestoreToken = localRestoreToken;

            // availableInstanceBackups is null when no backup check ran. It can be empty when a
            // check ran but found nothing, or when every backup found was removed as open
            // elsewhere.
            return new Instance(currentInstance.ID, localRestoreToken, currentInstance.Options.AutoBackupInterval,
                availableInstanceBackups);
        }

        /// <summary>
        /// prepareForDeletionOnly is passed to the instance service unchanged, and its boolean
        /// result is returned.
        /// </summary>
        [HttpGet]
        [ActionName("RemoveInstance")]
        public bool RemoveInstance(bool prepareForDeletionOnly) =>
            _instanceService.RemoveInstance(_currentInstance, prepareForDeletionOnly);

        #endregion ControllerInstanceActions

        #region ControllerConditionalFormatterActions

        /// <summary>
        /// The conditional formatter actions address the owning object by mainObjectId and, where
        /// used, a sub object by subObjectId. The new item is built from the condition text.
        /// </summary>
        [HttpGet]
        [ActionName("AddNewConditionalFormatterItem")]
        public ConditionalFormatterItem AddNewConditionalFormatterItem(string mainObjectId, string subObjectId,
            string condition) => _conditionalFormatterService.AddNewConditionalFormatterItem(_currentInstance,
            mainObjectId, subObjectId, condition);


        /// <summary>
        /// The locally held items are sent with the request and passed to the service as they are.
        /// </summary>
        [HttpPost]
        [ActionName("RemoveLocalConditionalFormatterItems")]
        public bool RemoveLocalConditionalFormatterItems(string mainObjectId, string subObjectId,
            List<ConditionalFormatterItem> localConditionalFormatterItems) =>
            _conditionalFormatterService.RemoveLocalConditionalFormatterItems(_currentInstance, mainObjectId,
                subObjectId, localConditionalFormatterItems);

        /// <summary>
        /// Returns one property grid item rebuilt for propertyToUpdate on the formatter
        /// conditionalFormatterId, with objectType passed through.
        /// </summary>
        [HttpGet]
        [ActionName("FetchUpdatedConditionalFormatterPropertyGridItem")]
        public PropertyGridItem FetchUpdatedConditionalFormatterPropertyGridItem(string propertyToUpdate,
            string mainObjectId, string subObjectId, string conditionalFormatterId, EnumPropertyGridObjectType objectType) =>
            _conditionalFormatterService.FetchUpdatedConditionalFormatterPropertyGridItem(_currentInstance, propertyToUpdate,
                mainObjectId, subObjectId, conditionalFormatterId, objectType);

        /// <summary>
        /// Inserts a copy of the pasted item into the formatter list of the addressed object and
        /// returns the inserted item.
        /// </summary>
        [HttpPost]
        [ActionName("PasteNewConditionalFormatterItem")]
        public ConditionalFormatterItem PasteNewConditionalFormatterItem(string mainObjectId, string subObjectId,
            ConditionalFormatterItem itemToPaste) =>
            _conditionalFormatterService.PasteNewConditionalFormatterItem(_currentInstance, mainObjectId,
                subObjectId, itemToPaste);

        #endregion ControllerConditionalFormatterActions

        #region ControllerConfigurationActions

        /// <summary>
        /// Returns the documentation settings for the session as the configuration service builds
        /// them.
        /// </summary>
        [HttpGet]
        [ActionName("GetDocumentationConfig")]
        public DocumentationConfig GetDocumentationConfig() => _configurationService.GetDocumentationConfig(_currentInstance);

        /// <summary>
        /// Needs Ll, so it creates it on demand. When the session has none and is a
        /// WebReportDesignerInstance, a new instance from the host hook (with the host flag) is
        /// stored in Ll. Other IWebReportDesignerInstance implementations are left as they are and
        /// reach the service unchanged.
        /// </summary>
        [HttpGet]
        [ActionName("GetLoadedModules")]
        public string GetLoadedModules()
        {
            if (_currentInstance.Ll == null)
            {
                if (_currentInstance is WebReportDesignerInstance instance)
                {
                    var modifiedProvideListLabelContext = new ProvideListLabelContext(_currentInstance.ID,
                        _currentInstance.CurrentRepositoryItemID,
                        _currentInstance.Options.TempDirectory, _currentInstance.Options.BackupDirectory,
                        _currentInstance.Options.AutoBackupInterval,
                        _currentInstance.Options.CustomData, _currentInstance.Options.ClientCustomData,
                        _currentInstance.Options.Logger);

                    OnProvideListLabel_Internal(modifiedProvideListLabelContext, true);

                    instance.Ll = modifiedProvideListLabelContext.NewInstance;
                }
            }

            return _configurationService.GetLoadedModules(_currentInstance);
        }

        #endregion ControllerConfigurationActions

        #region ControllerDataStructureActions

        /// <summary>
        /// A null currentGuid selects the overload without a GUID; an empty string still goes to
        /// the GUID overload.
        /// </summary>
        [HttpGet]
        [ActionName("GetDelayedDataStructures")]
        public DataStructureListItem GetDelayedDataStructures(string currentGuid = null) =>
            currentGuid == null
                ? _dataStructureService.GetDelayedDataStructures(_currentInstance)
                : _dataStructureService.GetDelayedDataStructures(_currentInstance, currentGuid);

        /// <summary>
        /// Same pattern: a null tableToExpand uses the overload without a table, while any other
        /// value, including an empty string, goes to the expanding overload.
        /// </summary>
        [HttpGet]
        [ActionName("GetDataSourceDataStructures")]
        public IEnumerable<DataSourceStructureItem> GetDataSourceDataStructures(string tableToExpand = null) =>
            tableToExpand == null
                ? _dataStructureService.GetDataSourceDataStructures(_currentInstance)
                : _dataStructureService.GetDataSourceDataStructures(_currentInstance, tableToExpand);

        /// <summary>
        /// Returns the relation string the service picks for the given parent and child table IDs.
        /// </summary>
        [HttpGet]
        [ActionName("GetFittingRelation")]
        public string GetFittingRelation(string parentTableId, string childTableId) =>
            _dataStructureService.GetFittingRelation(_currentInstance, parentTableId, childTableId);

        #endregion ControllerDataStructureActions

        #region ControllerDesignSpaceActions

        /// <summary>
        /// The design space actions produce SVG renderings of project objects for the client's
        /// canvas.
        /// </summary>
        [HttpGet]
        [ActionName("GetSVGsForProject")]
        public IEnumerable<ObjectSVGModel> GetSVGsForProject() => _designSpaceService.GetSVGsForProject(_currentInstance);

        /// <summary>
        /// objectIsSubItem and objectID are passed to the service unchanged, together with the
        /// session.
        /// </summary>
        [HttpGet]
        [ActionName("SetSVGRenderLayer")]
        public bool SetSVGRenderLayer(bool objectIsSubItem, string objectID) =>
            _designSpaceService.SetSVGRenderLayer(_currentInstance, objectIsSubItem, objectID);

        /// <summary>
        /// resetSVGLayer is handed to the service along with the object ID and sub item flag.
        /// </summary>
        [HttpGet]
        [ActionName("GetSVGForObject")]
        public ObjectSVGModel GetSVGForObject(string objectID, bool objectIsSubItem, bool resetSVGLayer) =>
            _designSpaceService.GetSVGForObject(_currentInstance, objectID, objectIsSubItem, resetSVGLayer);

        [HttpGet]
        [ActionName("GetDesignSpaceLayout")]
        public PropertyLayoutBase GetDesignSpaceLayout() => _designSpaceService.GetDesignSpaceLayout(_currentInstance);

        /// <summary>
        /// Takes an array of SVG request models and returns the SVGs the service produces for them.
        /// </summary>
        [HttpPost]
        [ActionName("GetMultipleSVGs")]
        public IReadOnlyCollection<ObjectSVGModel> GetMultipleSVGs(ObjectSVGModel[] svgObjects) =>
            _designSpaceService.GetMultipleSVGs(_currentInstance, svgObjects);

        /// <summary>
        /// Addresses a table inside a report container by both container and sub container IDs.
        /// </summary>
        [HttpGet]
        [ActionName("GetTableFieldSVGsFromReportContainer")]
        public IReadOnlyCollection<ObjectSVGModel> GetTableFieldSVGsFromReportContainer(string reportContainerId,
            string subContainerId) =>
            _designSpaceService.GetTableFieldSVGsFromReportContainer(_currentInstance, reportContainerId,
                subContainerId);

        /// <summary>
        /// Fetches a single table field SVG from the given report container.
        /// </summary>
        [HttpGet]
        [ActionName("GetTableFieldSVG")]
        public ObjectSVGModel GetTableFieldSVG(string reportContainerId, string tableFieldId) =>
            _designSpaceService.GetTableFieldSVG(_currentInstance, reportContainerId, tableFieldId);

        #endregion ControllerDesignSpaceActions

        #region ControllerFormulaEditorActions

        /// <summary>
        /// The formula editor actions evaluate and describe expressions in the context of the
        /// session's project.
        /// </summary>
        [HttpPost]
        [ActionName("CompareFormulaExpressionAndReturnType")]
        public EvaluationExpressionModel CompareFormulaExpressionAndReturnType(
            ExpressionToEvaluateModel expressionToEvaluate) =>
            _evaluationManagerService.CompareFormulaExpressionAndReturnType(_currentInstance, expressionToEvaluate);


        /// <summary>
        /// Evaluates a batch of posted expressions in one call.
        /// </summary>
        [HttpPost]
        [ActionName("EvaluateExpressionFormulas")]
        public IEnumerable<EvaluationExpressionModel> EvaluateExpressionFormulas(
            ExpressionToEvaluateModel[] expressionsToEvaluate) => _evaluationManagerService.EvaluateExpressionFormulas(
            _currentInstance, expressionsToEvaluate);

        /// <summary>
        /// Returns the service's answer on whether the expression text is constant.
        /// </summary>
        [HttpGet]
        [ActionName("ExpressionIsConstant")]
        public bool ExpressionIsConstant(string expression) =>
            _evaluationManagerService.ExpressionIsConstant(_currentInstance, expression);

        [HttpGet]
        [ActionName("GetFormulaMethods")]
        public IEnumerable<FunctionModel> GetFormulaMethods() => _formulaEditorService.GetFormulaMethods(_currentInstance);

        /// <summary>
        /// The format strings are posted as a list, and their descriptions come back in the
        /// sequence the service returns.
        /// </summary>
        [HttpPost]
        [ActionName("GetDateFormatDescriptions")]
        public IEnumerable<string> GetDateFormatDescriptions(List<string> formats) =>
            _formulaEditorService.GetDateFormatDescriptions(_currentInstance, formats);

        [HttpPost]
        [ActionName("GetNumberFormatDescriptions")]
        public IEnumerable<string> GetNumberFormatDescriptions(List<string> formats) =>
            _formulaEditorService.GetNumberFormatDescriptions(_currentInstance, formats);

        /// <summary>
        /// A PlatformNotSupportedException from the service is mapped to LlExprType.Undefined; any
        /// other exception leaves the action.
        /// </summary>
        [HttpGet]
        [ActionName("GetExpressionType")]
        public LlExprType GetExpressionType(string content)
        {
            try
            {
                return _formulaEditorService.GetExpressionType(_currentInstance, content);
            }
            catch (PlatformNotSupportedException)
            {
                return LlExprType.Undefined;
            }
        }

        /// <summary>
        /// Reads the option from Ll directly, without any service, and casts the option value to
        /// int for the response.
        /// </summary>
        [HttpGet]
        [ActionName("GetRetRepresentationCode")]
        public int GetRetRepresentationCode() =>
            (int) _currentInstance.Ll.Core.LlGetOption(LlOption.RetRepresentationCode);

        #endregion ControllerFormulaEditorActions

        #region ControllerGenericActions

        /// <summary>
        /// Session for the current request. Nothing in this class assigns it, so every action that
        /// dereferences it depends on it being set before the action runs. None of the
        /// NoXInstanceRequired actions read it.
        /// </summary>
        internal IWebReportDesignerInstance _currentInstance { get; set; }

        /// <summary>
        /// Removes the backup first and captures the item ID before closing, so the unlock uses the
        /// ID that was open even if closing changes the session's current item. The item is
        /// unlocked only when the service reports success.
        /// </summary>
        [HttpGet]
        [ActionName("CloseListLabelRepositoryProject")]
        public bool CloseListLabelRepositoryProject()
        {
            AutoBackupHelper.RemoveInstanceProjectBackup(_currentInstance);
            var repositoryItemID = _currentInstance.CurrentRepositoryItemID;
            var closeListLabelRepositoryProject = _genericService.CloseListLabelRepositoryProject(_currentInstance);

            if (closeListLabelRepositoryProject)
            {
                _currentInstance.FileRepository.UnlockItem(repositoryItemID);
            }

            return closeListLabelRepositoryProject;
        }


        /// <summary>
        /// Switches the session to another repository project. The previous item is unlocked before
        /// the new lock is tried, so a failed lock (409 Conflict) leaves the session holding no
        /// lock. On success, a new instance comes from the host hook with the host flag, and the
        /// service loads the project with false as its last argument.
        /// </summary>
        [HttpGet]
        [ActionName("LoadListLabelRepositoryProject")]
       
        public ActionResult LoadListLabelRepositoryProject(string repositoryItemID, bool printerless)
        {
            if (_currentInstance.CurrentRepositoryItemID != null)
            {
                _currentInstance.FileRepository.UnlockItem(_currentInstance.CurrentRepositoryItemID);
            }

            var locked = _currentInstance.FileRepository.LockItem(repositoryItemID);

            if (locked)
            {
                var modifiedProvideListLabelContext = new ProvideListLabelContext(_currentInstance.ID,
                    repositoryItemID,
                    _currentInstance.Options.TempDirectory, _currentInstance.Options.BackupDirectory,
                    _currentInstance.Options.AutoBackupInterval, _currentInstance.Options.CustomData,
                    _currentInstance.Options.ClientCustomData, _currentInstance.Options.Logger);

                OnProvideListLabel_Internal(modifiedProvideListLabelContext, true);


                // Printerless is applied only when true; with false, the instance keeps whatever
                // the hook set.
                if (printerless)
                {
                    modifiedProvideListLabelContext.NewInstance.Printerless = printerless;
                }


                // A repository set by the hook takes precedence; otherwise the session's
                // repository is used.
                if (modifiedProvideListLabelContext.NewInstance.FileRepository == null)
                {
                    modifiedProvideListLabelContext.NewInstance.FileRepository =
                        _currentInstance.FileRepository;
                }


                var loadedResult = _genericService.LoadListLabelRepositoryProject(_currentInstance,
                    repositoryItemID,
                    modifiedProvideListLabelContext.NewInstance, false);
                return Ok(loadedResult);
            }

            return StatusCode(409);
        }


        /// <summary>
        /// Like LoadListLabelRepositoryProject, but loads with true as the last argument. It then
        /// builds a second, separate instance from the session's CurrentRepositoryItemID as read
        /// after the load, for the expression error check.
        /// </summary>
        [HttpGet]
        [ActionName("LoadListLabelRepositoryProjectWithExpressionErrors")]
        public ActionResult LoadListLabelRepositoryProjectWithExpressionErrors(string repositoryItemID, bool printerless)
        {
            if (_currentInstance.CurrentRepositoryItemID != null)
            {
                _currentInstance.FileRepository.UnlockItem(_currentInstance.CurrentRepositoryItemID);
            }

            var locked = _currentInstance.FileRepository.LockItem(repositoryItemID);

            if (locked)
            {
                // Start value, replaced by the service's load result before it is returned.
                var loadedResult = ProjectLoadedResult.ProjectNotLoaded;
                var hasExpressionErrors = false;

                var modifiedProvideListLabelContextInit = new ProvideListLabelContext(_currentInstance.ID,
                    repositoryItemID,
                    _currentInstance.Options.TempDirectory, _currentInstance.Options.BackupDirectory,
                    _currentInstance.Options.AutoBackupInterval, _currentInstance.Options.CustomData,
                    _currentInstance.Options.ClientCustomData, _currentInstance.Options.Logger);


                OnProvideListLabel_Internal(modifiedProvideListLabelContextInit, true);

                if (printerless)
                {
                    modifiedProvideListLabelContextInit.NewInstance.Printerless = printerless;
                }

                if (modifiedProvideListLabelContextInit.NewInstance.FileRepository == null)
                {
                    modifiedProvideListLabelContextInit.NewInstance.FileRepository =
                        _currentInstance.FileRepository;
                }

                loadedResult = _genericService.LoadListLabelRepositoryProject(_currentInstance,
                    repositoryItemID,
                    modifiedProvideListLabelContextInit.NewInstance, true);


                // Unlike the first context, this one uses the session's current item ID rather
                // than the requested repositoryItemID.
                var modifiedProvideListLabelContext = new ProvideListLabelContext(_currentInstance.ID,
                    _currentInstance.CurrentRepositoryItemID,
                    _currentInstance.Options.TempDirectory, _currentInstance.Options.BackupDirectory,
                    _currentInstance.Options.AutoBackupInterval, _currentInstance.Options.CustomData,
                    _currentInstance.Options.ClientCustomData, _currentInstance.Options.Logger);

                OnProvideListLabel_Internal(modifiedProvideListLabelContext, true);


                if (modifiedProvideListLabelContext.NewInstance.FileRepository == null)
                {
                    modifiedProvideListLabelContext.NewInstance.FileRepository =
                        _currentInstance.FileRepository;
                }


                hasExpressionErrors = _genericService.GetHasExpressionErrorsForCurrentProject(_currentInstance,
                    modifiedProvideListLabelContext.NewInstance);

                return Ok(loadedResult);
            }

            return StatusCode(409);
        }

        /// <summary>
        /// Each call provides a fresh instance for the current item, fills a missing repository
        /// from the session, and returns the service's result with 200.
        /// </summary>
        [HttpGet]
        [ActionName("GetHasExpressionErrorsForCurrentProject")]
        public ActionResult GetHasExpressionErrorsForCurrentProject()
        {
            var modifiedProvideListLabelContext = new ProvideListLabelContext(_currentInstance.ID,
                _currentInstance.CurrentRepositoryItemID,
                _currentInstance.Options.TempDirectory, _currentInstance.Options.BackupDirectory,
                _currentInstance.Options.AutoBackupInterval, _currentInstance.Options.CustomData,
                _currentInstance.Options.ClientCustomData,
                _currentInstance.Options.Logger);

            OnProvideListLabel_Internal(modifiedProvideListLabelContext, true);


            if (modifiedProvideListLabelContext.NewInstance.FileRepository == null)
            {
                modifiedProvideListLabelContext.NewInstance.FileRepository = _currentInstance.FileRepository;
            }


            var expressionErrors = _genericService.GetHasExpressionErrorsForCurrentProject(_currentInstance,
                modifiedProvideListLabelContext.NewInstance);

            return Ok(expressionErrors);
        }


        /// <summary>
        /// Unlocks whatever ID the client names, without comparing it to the session's own item,
        /// and returns true unless UnlockItem throws.
        /// </summary>
        [HttpGet]
        [ActionName("ForceUnlockRepositoryItem")]
        public bool ForceUnlockRepositoryItem(string repositoryItemID)
        {
            _currentInstance.FileRepository.UnlockItem(repositoryItemID);
            return true;
        }

        /// <summary>
        /// Returns the generic service's result for touching the session.
        /// </summary>
        [HttpGet]
        [ActionName("TouchWRD")]
        public bool TouchWRD() => _genericService.TouchInstance(_currentInstance);


        /// <summary>
        /// Asks the generic service to write a backup of the session's project and returns its
        /// result.
        /// </summary>
        [HttpGet]
        [ActionName("CreateBackup")]
        public bool CreateBackup() => _genericService.CreateBackup(_currentInstance);


        /// <summary>
        /// A null prohibition list from the service becomes 400 Bad Request; otherwise the list is
        /// returned with 200.
        /// </summary>
        [HttpGet]
        [ActionName("GetActionProhibitions")]
        public ActionResult GetActionProhibitions()
        {
            var prohibitedActions = _genericService.GetProhibitedActions(_currentInstance);

            if (prohibitedActions == null)
            {
                return BadRequest();
            }

            return Ok(prohibitedActions);
        }

        /// <summary>
        /// Returns the collection the generic service builds for the session's current project.
        /// </summary>
        [HttpGet]
        [ActionName("GetExpressionErrorList")]
        public System.Collections.ObjectModel.Collection<FileExpressionErrorModel> GetExpressionErrorList() =>
            _genericService.GetExpressionErrorList(_currentInstance);


        /// <summary>
        /// Checks the client's version string without touching any session, so it can run under
        /// NoXInstanceRequired.
        /// </summary>
        [NoXInstanceRequired]
        [HttpGet]
        [ActionName("FrontendVersionWRD")]
        public bool FrontendVersionWRD(string frontendVersion) =>
            _genericService.IsCorrectFrontendVersion(frontendVersion);


        /// <summary>
        /// Not an HTTP action. It logs the requested ID at debug level and returns the client
        /// manager's session; callers elsewhere in this class treat such lookups as possibly null.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [NonAction]
        public IWebReportDesignerInstance GetClientInstance(string instanceID)
        {
            WebReportDesignerConfig.Logger.Debug(LogCategory.WebReportDesigner,
                "[WebReportDesigner] Get client instance: " + instanceID);
            return WebReportDesignerConfig.ClientManager.GetClientInstance(instanceID);
        }

        /// <summary>
        /// Renders a viewer page as HTML for a repository item, pointing its backend at this
        /// designer's routes.
        /// </summary>
        [NoXInstanceRequired]
        [HttpGet]
        [ActionName("GetViewer")]
        public IActionResult GetViewer(string repositoryId, string instanceId, string authType,
            string authToken)
        {
            var path = string.Empty;
            var request = HttpContext.Request;

            path = request.GetApplicationPath();

            var backendUrl = string.Empty;

            // The application path is used as a prefix only when it is longer than one character,
            // so a root path of / does not produce a double slash. With path /reports and a route
            // prefix of wrd the URL is /reports/wrd/; with / or an empty path it is /wrd/.
            if (!string.IsNullOrEmpty(path) && path.Length > 1)
            {
                backendUrl = path + "/" + WebReportDesignerConfig.WebReportDesignerRoutePrefix + "/";
            }
            else
            {
                backendUrl = "/" + WebReportDesignerConfig.WebReportDesignerRoutePrefix + "/";
            }

            var options = new WebReportViewerMVCOptions(repositoryId);

            options.BackendUrl = backendUrl;
            // The designer instance ID is handed to the viewer as its CustomData.
            options.CustomData = instanceId;
            options.AuthToken = authToken;

            // Enum.TryParse here is case-sensitive and also accepts numeric strings. It fails on
            // null or unknown text, in which case AuthType keeps the options' default.
            if (Enum.TryParse(authType, out WebReportAuthenticationType enumResult))
            {
                options.AuthType = enumResult;
            }

            var renderer = new WebReportViewerRenderer(options, false);
            var html = renderer.Render();

            var result = WebControllerHelper
                .ResultValue(System.Net.HttpStatusCode.OK)
                .SetContent(html.ToString());
            // The response is declared as text/html with charset utf-8, the WebName of UTF-8.
            WebControllerHelper.SetContentType(
                this,
                result,
                new System.Net.Http.Headers.MediaTypeHeaderValue("text/html")
                {
                    CharSet = System.Text.Encoding.UTF8.WebName
                });

            return result;
        }


        /// <summary>
        /// Returns the generic service's result for removing every auto backup of the session.
        /// </summary>
        [HttpGet]
        [ActionName("RemoveAllAutoBackupFiles")]
        public bool RemoveAllAutoBackupFiles() => _genericService.RemoveAllAutoBackupFiles(_currentInstance);

        /// <summary>
        /// Removes the auto backup of a single project by its project ID.
        /// </summary>
        [HttpGet]
        [ActionName("RemoveAutoBackupFile")]
        public bool RemoveAutoBackupFile(string projectID) =>
            _genericService.RemoveAutoBackupFile(_currentInstance, projectID);

        /// <summary>
        /// Creates Ll on demand, as GetLoadedModules does, before the service restores the backup
        /// under newFileName.
        /// </summary>
        [HttpGet]
        [ActionName("RestoreAutoBackupFile")]
        public bool RestoreAutoBackupFile(string projectID, string newFileName)
        {
            if (_currentInstance.Ll == null)
            {
                if (_currentInstance is WebReportDesignerInstance instance)
                {
                    var modifiedProvideListLabelContext = new ProvideListLabelContext(_currentInstance.ID,
                        _currentInstance.CurrentRepositoryItemID,
                        _currentInstance.Options.TempDirectory, _currentInstance.Options.BackupDirectory,
                        _currentInstance.Options.AutoBackupInterval,
                        _currentInstance.Options.CustomData, _currentInstance.Options.ClientCustomData,
                        _currentInstance.Options.Logger);

                    OnProvideListLabel_Internal(modifiedProvideListLabelContext, true);

                    instance.Ll = modifiedProvideListLabelContext.NewInstance;
                }
            }

            return _genericService.RestoreAutoBackupFile(_currentInstance, projectID, newFileName);
        }

        #endregion ControllerGenericActions

        #region ControllerLayerActions

        /// <summary>
        /// The layer actions read and change the layers of the session's project through the layer
        /// service.
        /// </summary>
        [HttpGet]
        [ActionName("GetLayers")]
        public CollectionLayers GetLayers() => _layersService.GetLayers(_currentInstance);

        /// <summary>
        /// The full updated collection is posted. forceSaveInvalidFormula is passed through as in
        /// the other update actions.
        /// </summary>
        [HttpPost]
        [ActionName("UpdateLayers")]
        public CollectionLayers
            UpdateLayers(CollectionLayers updatedLayers, bool forceSaveInvalidFormula) =>
            _layersService.UpdateLayers(_currentInstance, updatedLayers, forceSaveInvalidFormula);

        [HttpGet]
        [ActionName("AddDefaultLayer")]
        public Layer AddDefaultLayer() => _layersService.AddDefaultLayer(_currentInstance);

        /// <summary>
        /// Pastes a layer copied on the client. The service returns the layer as inserted.
        /// </summary>
        [HttpPost]
        [ActionName("PasteNewLayer")]
        public Layer PasteNewLayer(Layer layer, bool forceSaveInvalidFormula) =>
            _layersService.PasteNewLayer(_currentInstance, layer, forceSaveInvalidFormula);

        /// <summary>
        /// Removes the layers the client still holds locally from the project.
        /// </summary>
        [HttpPost]
        [ActionName("RemoveLocalLayers")]
        public bool RemoveLocalLayers(System.Collections.ObjectModel.Collection<Layer> localLayers) =>
            _layersService.RemoveLocalLayers(_currentInstance, localLayers);

        #endregion ControllerLayerActions

        #region ControllerLicenseActions

        /// <summary>
        /// The locale comes from ResourcesWRD, so each call also provides a new instance through
        /// the host hook just to read the resource language.
        /// </summary>
        [HttpGet]
        [ActionName("FetchLicense")]
        public string FetchLicense(string licenseName, LicenseProjectType project)
        {
            var localeResource = ResourcesWRD().Language;
            return _licensesService.FetchLicense(licenseName, project, localeResource);
        }

        #endregion ControllerLicenseActions

        #region ControllerLocalizationActions

        /// <summary>
        /// Runs without a session. The context has empty instance and project IDs, the resolved
        /// global directories and no custom data, so the host hook cannot tell sessions apart here.
        /// A new instance is provided on every call.
        /// </summary>
        [NoXInstanceRequired]
        [HttpGet]
        [ActionName("ResourcesWRD")]
        public IResourceInfo ResourcesWRD()
        {
            var provideListLabelContext = new ProvideListLabelContext("",
                "",
                WebReportDesignerConfig.ResolvedTempDirectory, WebReportDesignerConfig.ResolvedBackupDirectory,
                WebReportDesignerConfig.AutoBackupInterval,
                null, null, WebReportDesignerConfig.Logger);

            OnProvideListLabel_Internal(provideListLabelContext, true);

            return _localizationService.GetResources(provideListLabelContext.NewInstance);
        }

        /// <summary>
        /// Uses the same context as ResourcesWRD; the localization service computes the hash from
        /// the freshly provided instance.
        /// </summary>
        [NoXInstanceRequired]
        [HttpGet]
        [ActionName("HashWRD")]
        public string HashWRD()
        {
            var provideListLabelContext = new ProvideListLabelContext("",
                "",
                WebReportDesignerConfig.ResolvedTempDirectory, WebReportDesignerConfig.ResolvedBackupDirectory,
                WebReportDesignerConfig.AutoBackupInterval,
                null, null, WebReportDesignerConfig.Logger);

            OnProvideListLabel_Internal(provideListLabelContext, true);

            return _localizationService.Hash(provideListLabelContext.NewInstance);
        }

        #endregion ControllerLocalizationActions

        #region ControllerObjectListActions

        /// <summary>
        /// The object list actions all go through _objectListService, whose formula editor is the
        /// static one shared across controller objects.
        /// </summary>
        [HttpGet]
        [ActionName("GetObjectList")]
        public IEnumerable<ObjectListItem> GetObjectList() =>
            _objectListService.GetObjectList(_currentInstance);

        /// <summary>
        /// Returns prefetched models of the session's objects as built by the object list service.
        /// </summary>
        [HttpGet]
        [ActionName("PrefetchObjects")]
        public IEnumerable<PrefetchedObjectModel> PrefetchObjects() =>
            _objectListService.PrefetchObjects(_currentInstance);

        /// <summary>
        /// Returns a single object by ID as a DomItem.
        /// </summary>
        [HttpGet]
        [ActionName("GetObject")]
        public DomItem GetObject(string objectID) => _objectListService.GetObject(_currentInstance, objectID);


        /// <summary>
        /// The IDs are posted as an array, and the matching objects come back in one response.
        /// </summary>
        [HttpPost]
        [ActionName("GetMultipleObjects")]
        public IEnumerable<ObjectBase> GetMultipleObjects(string[] objectIDs) =>
            _objectListService.GetMultipleObjects(_currentInstance, objectIDs);


        [HttpGet]
        [ActionName("GetProject")]
        public IEnumerable<ObjectListItem> GetProject() => _objectListService.GetProject(_currentInstance);


        /// <summary>
        /// Creates an object of the given type inside the posted rectangle.
        /// </summary>
        [HttpPost]
        [ActionName("CreateNewObject")]
        public ObjectBase CreateNewObject(EnumObjectType objectType, PropertyRect rectValue) =>
            _objectListService.CreateNewObject(_currentInstance, objectType, rectValue);


        /// <summary>
        /// overwriteInternalIDs and forceSaveInvalidFormula are passed to the service, which
        /// decides how the copy's IDs and invalid formulas are handled.
        /// </summary>
        [HttpPost]
        [ActionName("CreateCopyFromObject")]
        public ObjectBase CreateCopyFromObject(EnumObjectType objectType, bool overwriteInternalIDs,
            ObjectBase copyFromObject,
            bool forceSaveInvalidFormula) =>
            _objectListService.CreateCopyFromObject(_currentInstance, objectType, overwriteInternalIDs, copyFromObject,
                forceSaveInvalidFormula);

        /// <summary>
        /// Returns the service's result for removing the object with objectID from the list.
        /// </summary>
        [HttpGet]
        [ActionName("RemoveObjectFromList")]
        public bool RemoveObjectFromList(string objectID) =>
            _objectListService.RemoveObjectFromList(_currentInstance, objectID);


        /// <summary>
        /// Writes the posted object back into the project and returns the object as the service
        /// rebuilds it.
        /// </summary>
        [HttpPost]
        [ActionName("UpdateObject")]
        public ObjectBase UpdateObject(ObjectBase obj, bool forceSaveInvalidFormula) =>
            _objectListService.UpdateObject(_currentInstance, obj, forceSaveInvalidFormula);


        /// <summary>
        /// Variant of UpdateObject that returns only the service's boolean outcome;
        /// ignoreCollections is passed through.
        /// </summary>
        [HttpPost]
        [ActionName("UpdateObjectBooleanFeedback")]
        public bool UpdateObjectBooleanFeedback(ObjectBase obj, bool ignoreCollections, bool forceSaveInvalidFormula) =>
            _objectListService.UpdateObjectBooleanFeedback(_currentInstance, obj, ignoreCollections,
                forceSaveInvalidFormula);


        /// <summary>
        /// Batch counterpart of UpdateObject with the same two flags.
        /// </summary>
        [HttpPost]
        [ActionName("UpdateObjects")]
        public IEnumerable<ObjectBase> UpdateObjects(ObjectBase[] objects, bool ignoreCollections,
            bool forceSaveInvalidFormula) =>
            _objectListService.UpdateObjects(_currentInstance, objects, ignoreCollections, forceSaveInvalidFormula);


        /// <summary>
        /// The posted change model names the sub item and its new content; the changed item comes
        /// back as a DomItem.
        /// </summary>
        [HttpPost]
        [ActionName("ChangeContentOfSubItem")]
        public DomItem ChangeContentOfSubItem(SubItemContentChangeModel contentChangeModel) =>
            _objectListService.ChangeContentOfSubItem(_currentInstance, contentChangeModel);


        /// <summary>
        /// Assigns the layer with the numeric layerId to one object and returns the service's
        /// result.
        /// </summary>
        [HttpGet]
        [ActionName("AssignLayerToObject")]
        public bool AssignLayerToObject(string objId, int layerId) =>
            _objectListService.AssignLayerToObject(_currentInstance, objId, layerId);


        /// <summary>
        /// Batch variant: returns the objects the service changed.
        /// </summary>
        [HttpPost]
        [ActionName("AssignLayerToObjects")]
        public IReadOnlyCollection<ObjectBase> AssignLayerToObjects(string[] objIds, int layerId) =>
            _objectListService.AssignLayerToObjects(_currentInstance, objIds, layerId);


        /// <summary>
        /// oldIndex and newIndex go to the service unchanged, and the reordered list is returned.
        /// </summary>
        [HttpGet]
        [ActionName("MoveObject")]
        public IEnumerable<ObjectListItem> MoveObject(int oldIndex, int newIndex) =>
            _objectListService.MoveObject(_currentInstance, oldIndex, newIndex);


        /// <summary>
        /// Applies a whole set of tree moves in one call.
        /// </summary>
        [HttpPost]
        [ActionName("MoveObjects")]
        public IEnumerable<ObjectListItem> MoveObjects(MoveTreeObjectModel[] treeObjects) =>
            _objectListService.MoveObjects(_currentInstance, treeObjects);

        #endregion ControllerObjectListActions

        #region ControllerOutputFormatterActions

        /// <summary>
        /// The output formatter actions use the static service shared by all controller objects.
        /// The sub DomItem is posted along with the IDs.
        /// </summary>
        [HttpPost]
        [ActionName("FetchUpdatedOututFormatterPropertyGridItem")]
        public PropertyGridItem FetchUpdatedOututFormatterPropertyGridItem(string mainItemId, string subItemId,
            string propertyToUpdate,
            string outputFormatterId, EnumPropertyGridObjectType objectType,
            DomItem subDomItem)
        {
            return _outputFormatterService.FetchUpdatedOututFormatterPropertyGridItem(_currentInstance,
                mainItemId,
                subItemId,
                propertyToUpdate,
                outputFormatterId,
                objectType, subDomItem);
        }

        /// <summary>
        /// Returns the output formatter of the addressed main and sub item as a DomItem.
        /// </summary>
        [HttpGet]
        [ActionName("GetUpdatedOutputFormatter")]
        public DomItem GetUpdatedOutputFormatter(string mainItemId, string subItemId,
            EnumPropertyGridObjectType objectType)
        {
            return _outputFormatterService.GetUpdatedOutputFormatter(_currentInstance, mainItemId, subItemId,
                objectType);
        }

        /// <summary>
        /// Writes the posted sub DomItem's formatter settings and returns the updated item.
        /// </summary>
        [HttpPost]
        [ActionName("SetOutputFormatterPropertyAndGetDomItem")]
        public DomItem SetOutputFormatterPropertyAndGetDomItem(string mainItemId, string subItemId,
            EnumPropertyGridObjectType objectType, DomItem subDomItem)
        {
            return _outputFormatterService.SetOutputFormatterPropertyAndGetDomItem(_currentInstance,
                mainItemId,
                subItemId, objectType,
                subDomItem);
        }

        #endregion ControllerOutputFormatterActions

        #region ControllerProjectAssistantActions

        /// <summary>
        /// Each assistant action builds the objects of a new label, list or card project from the
        /// posted model and returns them as prefetched models.
        /// </summary>
        [HttpPost]
        [ActionName("CreateNewLabelObjects")]
        public IEnumerable<PrefetchedObjectModel> CreateNewLabelObjects(
            CreateStartUpLabelObjects createStartUpLabelObjectsModel)
            => _projectAssistantService.CreateNewLabelObjects(_currentInstance,
                createStartUpLabelObjectsModel);


        [HttpPost]
        [ActionName("CreateNewListObjects")]
        public IEnumerable<PrefetchedObjectModel> CreateNewListObjects(
            CreateStartUpListObjects createStartUpListObjectsModel)
            => _projectAssistantService.CreateNewListObjects(_currentInstance,
                createStartUpListObjectsModel);


        [HttpPost]
        [ActionName("CreateNewCardObjects")]
        public IEnumerable<PrefetchedObjectModel> CreateNewCardObjects(
            CreateStartUpCardObjects createStartUpCardObjectsModel)
            => _projectAssistantService.CreateNewCardObjects(_currentInstance,
                createStartUpCardObjectsModel);

        #endregion ControllerProjectAssistantActions

        #region ControllerProjectParametersActions

        /// <summary>
        /// The project parameter actions use the static service, with the session passed in on each
        /// call.
        /// </summary>
        [HttpGet]
        [ActionName("GetProjectObject")]
        public ProjectObjectItem GetProjectObject() => _projectParametersService.GetProjectObject(_currentInstance);

        /// <summary>
        /// The whole parameter collection is posted and replaces the project's parameters through
        /// the service.
        /// </summary>
        [HttpPost]
        [ActionName("UpdateProjectObject")]
        public bool
            UpdateProjectObject(CollectionProjectParameters updatedProjectParameters) =>
            _projectParametersService.UpdateProjectObject(_currentInstance, updatedProjectParameters);

        [HttpPost]
        [ActionName("UpdateProjectParameter")]
        public bool UpdateProjectParameter(ProjectParameter updatedParameter) =>
            _projectParametersService.UpdateProjectParameter(_currentInstance, updatedParameter);

        #endregion ControllerProjectParametersActions

        #region ControllerProjectSettingsActions

        /// <summary>
        /// Answers 405 when saving is prohibited for the session; otherwise the service's save
        /// result is returned with 200.
        /// </summary>
        [HttpGet]
        [ActionName("SaveProject")]
        public ActionResult SaveProject()
        {
            if (_currentInstance.ActionIsProhibited(WebReportDesignerAction.SaveProject))
            {
                return StatusCode(405);
            }

            return Ok(_projectSettingsService.SaveProject(_currentInstance));
        }

        /// <summary>
        /// Returns the project options as the static settings service reads them.
        /// </summary>
        [HttpGet]
        [ActionName("GetProjectOptions")]
        public ProjectOptions GetProjectOptions() => _projectSettingsService.GetProjectOptions(_currentInstance);

        [HttpPost]
        [ActionName("UpdateProjectOptions")]
        public bool UpdateProjectOptions(ProjectOptions updatedProjectOptions) =>
            _projectSettingsService.UpdateProjectOptions(_currentInstance, updatedProjectOptions);

        /// <summary>
        /// Returns the identifiers found in the session's project.
        /// </summary>
        [HttpGet]
        [ActionName("GetIdentifiersInProject")]
        public IEnumerable<IdentifierObject> GetIdentifiersInProject() =>
            _projectSettingsService.GetIdentifiersInProject(_currentInstance);

        [HttpGet]
        [ActionName("GetLabelDefinitionsHash")]
        public string GetLabelDefinitionsHash() => _projectSettingsService.GetLabelDefinitionsHash(_currentInstance);

        /// <summary>
        /// Definitions and hash come from two separate service calls; the hash is the same value
        /// GetLabelDefinitionsHash returns.
        /// </summary>
        [HttpGet]
        [ActionName("GetLabelDefinitions")]
        public LabelDefinitionsTransferObject GetLabelDefinitions()
        {
            var labelDefinitions = _projectSettingsService.GetLabelDefinitions(_currentInstance);

            return new LabelDefinitionsTransferObject
            {
                LabelDefinitions = labelDefinitions,
                Hash = _projectSettingsService.GetLabelDefinitionsHash(_currentInstance)
            };
        }

        /// <summary>
        /// Wraps the service's settings in a 200 result.
        /// </summary>
        [HttpGet]
        [ActionName("GetLLSettings")]
        public ActionResult GetLLSettings()
        {
            return Ok(_projectSettingsService.GetLLSettings(_currentInstance));
        }

        /// <summary>
        /// Ruler guide actions change the project's guides through the static settings service.
        /// </summary>
        [HttpPost]
        [ActionName("UpdateAllRulerGuides")]
        public PropertyRulerGuides UpdateAllRulerGuides(RulerGuideListModel guideLists) =>
            _projectSettingsService.UpdateAllRulerGuides(_currentInstance, guideLists);

        /// <summary>
        /// guideList and useVertical are passed through, and the resulting guide property is
        /// returned.
        /// </summary>
        [HttpPost]
        [ActionName("UpdateRulerGuides")]
        public PropertyRulerGuides UpdateRulerGuides(List<RulerGuideModel> guideList, bool useVertical) =>
            _projectSettingsService.UpdateRulerGuides(_currentInstance, guideList, useVertical);

        [HttpPost]
        [ActionName("SetProjectPropertyRulerGuides")]
        public bool SetProjectPropertyRulerGuides(PropertyRulerGuides propertyRulerGuideObject) =>
            _projectSettingsService.SetProjectPropertyRulerGuides(_currentInstance, propertyRulerGuideObject);

        #endregion ControllerProjectSettingsActions

        #region ControllerPropertyGridActions

        /// <summary>
        /// The property grid actions describe editable properties of an object or sub object chosen
        /// by ID and type.
        /// </summary>
        [HttpGet]
        [ActionName("GetPropertyGridDefinition")]
        public PropertyGridDefinition GetPropertyGridDefinition(string objectID, EnumPropertyGridObjectType objectType,
            EnumPropertyGridSubObjectType subItemType) =>
            _propertyGridService.GetPropertyGridDefinition(_currentInstance, objectID, objectType, subItemType);

        /// <summary>
        /// Fetches one grid item, addressed by the object, the property name and the property's
        /// internal ID.
        /// </summary>
        [HttpGet]
        [ActionName("FetchSinglePropertyGridItem")]
        public PropertyGridItem FetchSinglePropertyGridItem(
            string objectInternalId,
            string propertyName,
            string propertyInternalId,
            EnumPropertyGridObjectType objectType,
            EnumPropertyGridSubObjectType subObjectType) =>
            _propertyGridService.FetchSinglePropertyGridItem(_currentInstance, objectInternalId, propertyName,
                propertyInternalId, objectType, subObjectType);

        /// <summary>
        /// Returns the grid definition for a barcode source of the given type; isSubItem is passed
        /// through.
        /// </summary>
        [HttpGet]
        [ActionName("GetBarcodeSourcePropertyGridDefinition")]
        public PropertyGridDefinition
            GetBarcodeSourcePropertyGridDefinition(string internalId, bool isSubItem, LlBarcodeType barcodeSourceType) =>
            _propertyGridService.GetBarcodeSourcePropertyGridDefinition(_currentInstance, internalId, isSubItem,
                barcodeSourceType);

        #endregion ControllerPropertyGridActions

        #region ControllerRegionActions

        /// <summary>
        /// The region actions read and change the regions of the session's project.
        /// </summary>
        [HttpGet]
        [ActionName("GetRegions")]
        public CollectionRegions GetRegions() => _regionService.GetRegions(_currentInstance);

        [HttpGet]
        [ActionName("AddDefaultRegion")]
        public Region AddDefaultRegion() => _regionService.AddDefaultRegion(_currentInstance);

        /// <summary>
        /// Returns the service's result for deleting the region with the given ID.
        /// </summary>
        [HttpGet]
        [ActionName("RemoveRegion")]
        public bool RemoveRegion(string regionIDToDelete) =>
            _regionService.RemoveRegion(_currentInstance, regionIDToDelete);

        /// <summary>
        /// Reorders regions by position and returns the resulting collection.
        /// </summary>
        [HttpGet]
        [ActionName("MoveRegion")]
        public CollectionRegions MoveRegion(int oldIndex, int newIndex) =>
            _regionService.MoveRegion(_currentInstance, oldIndex, newIndex);

        [HttpPost]
        [ActionName("UpdateRegions")]
        public RegionObjectModel UpdateRegions(RegionObjectModel updatedRegionObjectModel) =>
            _regionService.UpdateRegions(_currentInstance, updatedRegionObjectModel);

        /// <summary>
        /// forceSaveInvalidFormula is passed through as in the other update actions.
        /// </summary>
        [HttpPost]
        [ActionName("UpdateCurrentRegion")]
        public Region UpdateCurrentRegion(Region updatedRegion, bool forceSaveInvalidFormula) =>
            _regionService.UpdateCurrentRegion(_currentInstance, updatedRegion, forceSaveInvalidFormula);

        #endregion ControllerRegionActions

        #region ControllerReportContainerActions

        /// <summary>
        /// The table line and field actions return the table or line that changed, as the report
        /// container service builds it.
        /// </summary>
        [HttpGet]
        [ActionName("MoveTableLine")]
        public SubItemTableBase
            MoveTableLine(string destinationTableID, int oldLineIndex, int newLineIndex,
                EnumTableLineType objectType) => _reportContainerService.MoveTableLine(_currentInstance,
            destinationTableID,
            oldLineIndex, newLineIndex,
            objectType);

        [HttpGet]
        [ActionName("DeleteTableLine")]
        public SubItemTableBase
            DeleteTableLine(string destinationTableID, string objectID, EnumTableLineType objectType) =>
            _reportContainerService.DeleteTableLine(_currentInstance, destinationTableID,
                objectID, objectType);

        /// <summary>
        /// The new line's columns are posted as a list of names, with the insert position given by
        /// newLineIndex.
        /// </summary>
        [HttpPost]
        [ActionName("CreateNewTableLine")]
        public SubItemTableBase CreateNewTableLine(List<string> columns, string destinationTableID,
            string lineName,
            EnumTableLineType objectType, int newLineIndex) =>
            _reportContainerService.CreateNewTableLine(_currentInstance, columns,
                destinationTableID, lineName, objectType, newLineIndex);

        [HttpPost]
        [ActionName("CreateCopyFromTableLine")]
        public SubItemTableBase CreateCopyFromTableLine(string destinationTableID,
            EnumTableLineType objectType, TableLineBase copyFromLine, bool forceSaveInvalidFormula
            , int newLineIndex) =>
            _reportContainerService.CreateCopyFromTableLine(_currentInstance, destinationTableID,
                objectType,
                copyFromLine, forceSaveInvalidFormula, newLineIndex);

        [HttpGet]
        [ActionName("MoveTableField")]
        public TableLineBase
            MoveTableField(string destinationLineID, int oldFieldIndex, int newFieldIndex) =>
            _reportContainerService.MoveTableField(_currentInstance, destinationLineID, oldFieldIndex,
                newFieldIndex);

        /// <summary>
        /// Moves the field at oldFieldIndex to newFieldIndex in every listed line of the table.
        /// </summary>
        [HttpPost]
        [ActionName("MoveMultipleTableFields")]
        public SubItemTableBase MoveMultipleTableFields(string tableId, List<string> lineIds,
            int oldFieldIndex,
            int newFieldIndex) =>
            _reportContainerService.MoveMultipleTableFields(_currentInstance, tableId, lineIds,
                oldFieldIndex,
                newFieldIndex);

        /// <summary>
        /// Removes the listed field IDs from the given line.
        /// </summary>
        [HttpPost]
        [ActionName("DeleteTableField")]
        public TableLineBase DeleteTableField(string destinationLineID, List<string> objectIDs) =>
            _reportContainerService.DeleteTableField(_currentInstance, destinationLineID, objectIDs);

        [HttpGet]
        [ActionName("CreateNewTableField")]
        public TableLineBase CreateNewTableField(string destinationLineID, EnumTableFieldType objectType,
            string objectContent,
            string objectContentMode, int fieldIndex) =>
            _reportContainerService.CreateNewTableField(_currentInstance, destinationLineID,
                objectType,
                objectContent, objectContentMode, fieldIndex);

        /// <summary>
        /// Creates a chart field; the creation result type returned comes from the report container
        /// service.
        /// </summary>
        [HttpGet]
        [ActionName("CreateNewTableFieldChart")]
        public ReportContainerObjectCreationChartResult
            CreateNewTableFieldChart(string destinationLineID, EnumChartCreationType objectType,
                int fieldIndex) =>
            _reportContainerService.CreateNewTableFieldChart(_currentInstance, destinationLineID,
                objectType,
                fieldIndex);

        [HttpPost]
        [ActionName("CreateCopyFromTableFieldList")]
        public TableLineBase
            CreateCopyFromTableFieldList(string destinationLineID, int fieldIndex,
                List<TableField> fieldsToCopy,
                bool forceSaveInvalidFormula) => _reportContainerService.CreateCopyFromTableFieldList(
            _currentInstance, destinationLineID, fieldIndex, fieldsToCopy,
            forceSaveInvalidFormula);

        /// <summary>
        /// Builds fields from the posted column names at fieldIndex of the given line.
        /// </summary>
        [HttpPost]
        [ActionName("CreateTableFieldsFromDataStructures")]
        public TableLineBase
            CreateTableFieldsFromDataStructures(string destinationLineID, List<string> columns,
                int fieldIndex) => _reportContainerService.CreateTableFieldsFromDataStructures(
            _currentInstance, destinationLineID, columns, fieldIndex);

        [HttpPost]
        [ActionName("UpdateReportContainerSubItem")]
        public DomItem UpdateReportContainerSubItem(DomItem subItem, bool forceSaveInvalidFormula) =>
            _reportContainerService.UpdateReportContainerSubItem(_currentInstance, subItem, forceSaveInvalidFormula);

        /// <summary>
        /// Variant of UpdateReportContainerSubItem that returns only the service's boolean outcome.
        /// </summary>
        [HttpPost]
        [ActionName("UpdateReportContainerSubItemBooleanFeedback")]
        public bool UpdateReportContainerSubItemBooleanFeedback(DomItem subItem, bool ignoreCollections,
            bool forceSaveInvalidFormula) =>
            _reportContainerService.UpdateReportContainerSubItemBooleanFeedback(_currentInstance, subItem,
                ignoreCollections,
                forceSaveInvalidFormula);

        [HttpGet]
        [ActionName("DeleteSubItem")]
        public DomItem DeleteSubItem(string objectID) =>
            _reportContainerService.DeleteSubItem(_currentInstance, objectID);

        [HttpPost]
        [ActionName("CreateCopyFromSubItem")]
        public DomItem
            CreateCopyFromSubItem(string destinationID, DomItem subItem, bool forceSaveInvalidFormula) =>
            _reportContainerService.CreateCopyFromSubItem(_currentInstance, destinationID, subItem,
                forceSaveInvalidFormula);

        /// <summary>
        /// filterCondition and parentID are passed through with the posted table model and line
        /// name.
        /// </summary>
        [HttpPost]
        [ActionName("CreateNewTable")]
        public DomItem CreateNewTable(CreateNewTableModel createNewTableModel, string lineName,
            string filterCondition,
            string parentID) => _reportContainerService.CreateNewTable(_currentInstance, createNewTableModel,
            lineName, filterCondition,
            parentID);

        [HttpPost]
        [ActionName("CreateNewSubItem")]
        public DomItem CreateNewSubItem(CreateNewSubItemBaseModel createNewSubItemBaseModel, string filterCondition,
            string parentID) =>
            _reportContainerService.CreateNewSubItem(_currentInstance, createNewSubItemBaseModel,
                filterCondition,
                parentID);

        /// <summary>
        /// Moves a sub item of the parent from oldIndex to newIndex and returns the parent.
        /// </summary>
        [HttpGet]
        [ActionName("ChangeOrderOfSubItems")]
        public DomItem ChangeOrderOfSubItems(string parentID, int oldIndex, int newIndex) =>
            _reportContainerService.ChangeOrderOfSubItems(_currentInstance, parentID, oldIndex, newIndex);

        [HttpPost]
        [ActionName("CreateReportContainerWithFields")]
        public ObjectReportContainer
            CreateReportContainerWithFields(CreateObjectFromDataStructureModel newObjectInformation) =>
            _reportContainerService.CreateReportContainerWithFields(_currentInstance, newObjectInformation);

        [HttpPost]
        [ActionName("CreateNewSubItemFromDataStructure")]
        public ObjectReportContainer
            CreateNewSubItemFromDataStructure(string reportContainerInternalId, string parentTableId,
                CreateObjectFromDataStructureModel newSubItemInfo) =>
            _reportContainerService.CreateNewSubItemFromDataStructure(_currentInstance, reportContainerInternalId,
                parentTableId, newSubItemInfo);

        /// <summary>
        /// Assigns newTableId to the sub item and returns the changed sub item.
        /// </summary>
        [HttpGet]
        [ActionName("ChangeTableId")]
        public SubItemBase ChangeTableId(string subItemInternalId, string newTableId) =>
            _reportContainerService.ChangeTableId(_currentInstance, subItemInternalId, newTableId);

        #endregion ControllerReportContainerActions

        #region ControllerReportParameterActions

        /// <summary>
        /// The report parameter actions use a service that holds its own PropertyGridService.
        /// </summary>
        [HttpGet]
        [ActionName("GetReportParameters")]
        public CollectionReportParameters GetReportParameters() => _reportParameterService.GetReportParameters(_currentInstance);

        [HttpPost]
        [ActionName("UpdateReportParameters")]
        public CollectionReportParameters
            UpdateReportParameters(CollectionReportParameters updatedReportParameters) =>
            _reportParameterService.UpdateReportParameters(_currentInstance, updatedReportParameters);

        [HttpGet]
        [ActionName("AddDefaultReportParameter")]
        public ReportParameter AddDefaultReportParameter() =>
            _reportParameterService.AddDefaultReportParameter(_currentInstance);

        [HttpPost]
        [ActionName("PasteNewReportparameter")]
        public ReportParameter PasteNewReportparameter(ReportParameter parameterToPaste) =>
            _reportParameterService.PasteNewReportparameter(_currentInstance, parameterToPaste);

        /// <summary>
        /// Rebuilds the parameter's grid definition after propertyToUpdate changes, with the flag
        /// passed through.
        /// </summary>
        [HttpPost]
        [ActionName("FetchUpdatedReportParameterPropertyGridDefinition")]
        public PropertyGridDefinition FetchUpdatedReportParameterPropertyGridDefinition(
            string propertyToUpdate, string reportParameterId, DomItem subDomItem, bool forceSaveInvalidFormula) =>
            _reportParameterService.FetchUpdatedReportParameterPropertyGridDefinition(_currentInstance,
                propertyToUpdate,
                reportParameterId, subDomItem, forceSaveInvalidFormula);

        [HttpGet]
        [ActionName("GetUpdatedReportParameter")]
        public ReportParameter GetUpdatedReportParameter(string reportParameterIdentifier) =>
            _reportParameterService.GetUpdatedReportParameter(_currentInstance, reportParameterIdentifier);

        [HttpPost]
        [ActionName("UpdateReportParameter")]
        public ReportParameter UpdateReportParameter(ReportParameter updatedReportParameter,
            bool forceSaveInvalidFormula) =>
            _reportParameterService.UpdateReportParameter(_currentInstance, updatedReportParameter,
                forceSaveInvalidFormula);

        /// <summary>
        /// Returns the parameter as the service leaves it after validating and setting the
        /// identifier.
        /// </summary>
        [HttpPost]
        [ActionName("ValidateAndSetReportParameterIdentifier")]
        public ReportParameter ValidateAndSetReportParameterIdentifier(string propertyToUpdate,
            string reportParameterId, DomItem subDomitem) =>
            _reportParameterService.ValidateAndSetReportParameterIdentifier(_currentInstance, propertyToUpdate,
                reportParameterId, subDomitem);

        [HttpGet]
        [ActionName("RemoveReportParameter")]
        public bool RemoveReportParameter(string reportParameterId) =>
            _reportParameterService.RemoveReportParameter(_currentInstance, reportParameterId);

        #endregion ControllerReportParameterActions

        #region ControllerRepositoryActions

        /// <summary>
        /// Provides a repository through the host hook with defaultProjectId as project ID and asks
        /// the service for the active item in it. Any exception, including the hook's
        /// ListLabelException for a null repository, becomes a bare 400 Bad Request.
        /// </summary>
        [HttpGet]
        [ActionName("GetActiveRepositoryItemInformation")]
        
        public ActionResult GetActiveRepositoryItemInformation(string defaultProjectId = "")
        {
            try
            {
                var modifiedProvideRepositoryContext = new ProvideRepositoryContext(_currentInstance.ID,
                    defaultProjectId,
                    _currentInstance.Options.TempDirectory, _currentInstance.Options.BackupDirectory,
                    _currentInstance.Options.AutoBackupInterval, _currentInstance.Options.CustomData,
                    _currentInstance.Options.ClientCustomData,
                    WebReportDesignerConfig.Logger);

                OnProvideRepository_Internal(modifiedProvideRepositoryContext);


                var activeRepositoryResult = _repositoryService.GetActiveRepositoryItem(_currentInstance, modifiedProvideRepositoryContext.FileRepository, defaultProjectId);
                
                return Ok(activeRepositoryResult);
            }
            catch
            {
                return BadRequest();
            }
        }

        /// <summary>
        /// Answers 405 when browsing is prohibited. The listing uses a repository freshly provided
        /// by the hook, not the session's stored FileRepository; folderId defaults to empty.
        /// </summary>
        [HttpPost]
        [ActionName("GetSpecificRepositoryItems")]

        public ActionResult GetSpecificRepositoryItems(List<string> repoItemTypes, string folderId = "")
        {
            if (_currentInstance.ActionIsProhibited(WebReportDesignerAction.BrowseProjects))
            {
                return StatusCode(405);
            }

            var modifiedProvideRepositoryContextInit = new ProvideRepositoryContext(_currentInstance.ID,
                "",
                _currentInstance.Options.TempDirectory, _currentInstance.Options.BackupDirectory,
                _currentInstance.Options.AutoBackupInterval, _currentInstance.Options.CustomData,
                _currentInstance.Options.ClientCustomData, WebReportDesignerConfig.Logger);
            OnProvideRepository_Internal(modifiedProvideRepositoryContextInit);

            return Ok(_repositoryService.GetSpecificRepositoryItems(modifiedProvideRepositoryContextInit.FileRepository, repoItemTypes, folderId));
        }


        /// <summary>
        /// The project comes from the request body via FromBody. Answers 405 when creating projects
        /// is prohibited.
        /// </summary>
        [HttpPost]
        [ActionName("CreateNewItem")]
        public ActionResult CreateNewItem([FromBody] RepositoryProject project, string parentFolderId, bool overwrite)
        {
            if (_currentInstance.ActionIsProhibited(WebReportDesignerAction.CreateNewProject))
            {
                return StatusCode(405);
            }

            return Ok(_repositoryService.CreateNewItem(_currentInstance, project, parentFolderId, overwrite));
        }


        /// <summary>
        /// DeleteItems and DeleteProjects call the same service method and differ only in the
        /// prohibition they check: DeleteFile here, DeleteProject below.
        /// </summary>
        [HttpPost]
        [ActionName("DeleteItems")]
        
        public ActionResult DeleteItems(string[] itemIds)
        {
            if (_currentInstance.ActionIsProhibited(WebReportDesignerAction.DeleteFile))
            {
                return StatusCode(405);
            }

            return Ok(_repositoryService.DeleteItems(_currentInstance, itemIds));
        }

        [HttpPost]
        [ActionName("DeleteProjects")]

        public ActionResult DeleteProjects(string[] itemIds)
        {
            if (_currentInstance.ActionIsProhibited(WebReportDesignerAction.DeleteProject))
            {
                return StatusCode(405);
            }

            return Ok(_repositoryService.DeleteItems(_currentInstance, itemIds));
        }


        /// <summary>
        /// Shared by UploadFile and UploadProject. OnUploadFile runs before the prohibition check,
        /// so the hook sees every attempt. For plain file uploads, UploadToRepository false counts
        /// as prohibited: an allowed UploadFile with the flag set to false answers 405, while
        /// UploadProject only checks its own prohibition.
        /// </summary>
        [NonAction]
        public ActionResult UploadFile(WebReportDesignerAction designerAction, IFormFileCollection files,
            string parentId)
        {
            var fileUploadContext = new UploadFileContext(_currentInstance.ID,
                _currentInstance.CurrentRepositoryItemID, _currentInstance.Options.TempDirectory,
                _currentInstance.Options.CustomData, _currentInstance.Options.BackupDirectory,
                _currentInstance.Options.AutoBackupInterval, _currentInstance.Options.ClientCustomData, files,
                WebReportDesignerConfig.Logger);

            OnUploadFile(fileUploadContext);

            var actionIsProhibited = _currentInstance.ActionIsProhibited(designerAction);

            if (designerAction == WebReportDesignerAction.UploadFile)
            {
                actionIsProhibited = _currentInstance.ActionIsProhibited(designerAction) ||
                                     fileUploadContext.UploadToRepository == false;
            }

            if (actionIsProhibited)
            {
                return StatusCode(405);
            }


            // Ll is created on demand for WebReportDesignerInstance sessions before the repository
            // service stores the files.
            if (_currentInstance.Ll == null)
            {
                if (_currentInstance is WebReportDesignerInstance instance)
                {
                    var modifiedProvideListLabelContext = new ProvideListLabelContext(_currentInstance.ID,
                        _currentInstance.CurrentRepositoryItemID,
                        _currentInstance.Options.TempDirectory, _currentInstance.Options.BackupDirectory,
                        _currentInstance.Options.AutoBackupInterval,
                        _currentInstance.Options.CustomData, _currentInstance.Options.ClientCustomData,
                        _currentInstance.Options.Logger);

                    OnProvideListLabel_Internal(modifiedProvideListLabelContext, true);

                    instance.Ll = modifiedProvideListLabelContext.NewInstance;
                }
            }

            return Ok(_repositoryService.UploadFile(_currentInstance, files, parentId));
        }


        /// <summary>
        /// The files are read from the request's multipart form; parentId names the target folder.
        /// </summary>
        [HttpPost]
        [ActionName("UploadFile")]
        
        public ActionResult UploadFile(string parentId)
        {
            var request = HttpContext.Request;

            var files = request.Form.Files;
            return UploadFile(WebReportDesignerAction.UploadFile, files, parentId);
        }


        /// <summary>
        /// Same as UploadFile, but checked against the UploadProject prohibition.
        /// </summary>
        [HttpPost]
        [ActionName("UploadProject")]
        
        public ActionResult UploadProject(string parentId)
        {
            var request = HttpContext.Request;

            var files = request.Form.Files;
            return UploadFile(WebReportDesignerAction.UploadProject, files, parentId);
        }


        /// <summary>
        /// Answers 405 when downloading is prohibited. Otherwise it provides a new instance and a
        /// repository for the requested item, fills the instance's repository from the hook's when
        /// it has none, and then exports the item's content.
        /// </summary>
        [HttpPost]
        [ActionName("DownloadFile")]
        
        public ActionResult DownloadFile(string repositoryId)
        {
            if (_currentInstance.ActionIsProhibited(WebReportDesignerAction.DownloadProject))
            {
                return StatusCode(405);
            }

            var modifiedProvideListLabelContext = new ProvideListLabelContext(
                _currentInstance.ID,
                repositoryId,
                _currentInstance.Options.TempDirectory, _currentInstance.Options.BackupDirectory,
                _currentInstance.Options.AutoBackupInterval,
                _currentInstance.Options.CustomData, _currentInstance.Options.ClientCustomData,
                _currentInstance.Options.Logger);

            OnProvideListLabel_Internal(modifiedProvideListLabelContext, true);

            var modifiedProvideRepositoryContext = new ProvideRepositoryContext(
                _currentInstance.ID,
                repositoryId,
                _currentInstance.Options.TempDirectory, _currentInstance.Options.BackupDirectory,
                _currentInstance.Options.AutoBackupInterval,
                _currentInstance.Options.CustomData, _currentInstance.Options.ClientCustomData,
                WebReportDesignerConfig.Logger);

            OnProvideRepository_Internal(modifiedProvideRepositoryContext);

            if (modifiedProvideListLabelContext.NewInstance.FileRepository == null)
            {
                modifiedProvideListLabelContext.NewInstance.FileRepository =
                    modifiedProvideRepositoryContext.FileRepository;
            }

            var repositoryItemData = _repositoryService.ExportFile(modifiedProvideListLabelContext.NewInstance,
                repositoryId);

            // Every character that is invalid in file names on the server's platform is replaced
            // by an underscore; for example, a/b.lst becomes a_b.lst. The result is then Base64
            // encoded as in ExportAs.
            var filename = String.Join("_", repositoryItemData.FileName.Split(Path.GetInvalidFileNameChars()));
            filename = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(filename));

            Response.Headers.Add("X-Filename", filename);
            Response.Headers.Add("Access-Control-Expose-Headers", "X-Filename");

            return File(repositoryItemData.Content, "application/octet-stream");
        }


        [HttpGet]
        [ActionName("GetItemBase64String")]
        
        public ActionResult GetItemBase64String(string repositoryId)
        {
            // A null or empty result becomes 422 Unprocessable Entity.
            var repositoryItemBase64String = _repositoryService.GetItemBase64String(_currentInstance, repositoryId);

            if (string.IsNullOrEmpty(repositoryItemBase64String))
            {
                return StatusCode(422);
            }

            return Ok(repositoryItemBase64String);
        }


        /// <summary>
        /// Returns the IDs the service reports for folders holding locked items.
        /// </summary>
        [HttpPost]
        [ActionName("AnyFolderContainsLockedRepositoryItems")]
        
        public List<string> AnyFolderContainsLockedRepositoryItems(string[] folderIds) =>
            _repositoryService.AnyFolderContainsLockedRepositoryItems(_currentInstance, folderIds);


        [HttpPost]
        [ActionName("MoveRepositoryItemsToFolder")]
       
        public bool MoveRepositoryItemsToFolder(string[] repoItemIds, string folderId) =>
            _repositoryService.MoveRepositoryItemsToFolder(_currentInstance, repoItemIds, folderId);


        [HttpPost]
        [ActionName("CopyRepositoryItemsToFolder")]
        
        public bool CopyRepositoryItemsToFolder(string[] repoItemIds, string folderId)
        {
            // When the session has no Ll, falls back to a fresh instance built from global
            // configuration and no custom data. Unlike GetLoadedModules, this instance is not
            // stored on the session, so the next call provides another one.
            var ll = _currentInstance.Ll;
            if (ll == null)
            {
                var modifiedProvideListLabelContext = new ProvideListLabelContext("",
                    "",
                    WebReportDesignerConfig.ResolvedTempDirectory,
                    WebReportDesignerConfig.ResolvedBackupDirectory,
                    WebReportDesignerConfig.AutoBackupInterval,
                    null,
                    null,
                    WebReportDesignerConfig.Logger);

                OnProvideListLabel_Internal(modifiedProvideListLabelContext, true);

                ll = modifiedProvideListLabelContext.NewInstance;
            }

            return _repositoryService.CopyRepositoryItemsToFolder(_currentInstance, ll, repoItemIds,
                folderId);
        }


        /// <summary>
        /// Same fallback as CopyRepositoryItemsToFolder; merge is passed to the service.
        /// </summary>
        [HttpGet]
        [ActionName("CreateNewFolder")]
        
        public bool CreateNewFolder(string newFolderName, string parentFolderId, bool merge)
        {
            var ll = _currentInstance.Ll;
            if (ll == null)
            {
                var modifiedProvideListLabelContext = new ProvideListLabelContext("",
                    "",
                    WebReportDesignerConfig.ResolvedTempDirectory,
                    WebReportDesignerConfig.ResolvedBackupDirectory,
                    WebReportDesignerConfig.AutoBackupInterval,
                    null,
                    null,
                    WebReportDesignerConfig.Logger);

                OnProvideListLabel_Internal(modifiedProvideListLabelContext, true);

                ll = modifiedProvideListLabelContext.NewInstance;
            }

            return _repositoryService.CreateNewFolder(_currentInstance, ll, newFolderName,
                parentFolderId, merge);
        }


        /// <summary>
        /// merge and duplicates are passed through to the rename together with the target folder.
        /// </summary>
        [HttpPost]
        [ActionName("RenameRepositoryItem")]
        
        public bool RenameRepositoryItem(string repositoryItemNewName, string repositoryItemInternalID,
            string parentFolderId, bool merge, string[] duplicates) =>
            _repositoryService.RenameRepositoryItem(_currentInstance, repositoryItemNewName,
                repositoryItemInternalID, parentFolderId, merge, duplicates);


        /// <summary>
        /// Answers 405 when Save As is prohibited. A non-empty service result is returned with 200;
        /// a null or empty one becomes 400.
        /// </summary>
        [HttpGet]
        [ActionName("SaveProjectAs")]
        
        public ActionResult SaveProjectAs(string projectName, string parentId, bool overwrite)
        {
            if (_currentInstance.ActionIsProhibited(WebReportDesignerAction.SaveAsProject))
            {
                return StatusCode(405);
            }

            var result = _repositoryService.SaveProjectAs(_currentInstance, projectName, parentId, overwrite);

            if (!string.IsNullOrEmpty(result))
            {
                return Ok(result);
            }

            return BadRequest();
        }


        /// <summary>
        /// Returns those of the given IDs that the service reports as locked.
        /// </summary>
        [HttpPost]
        [ActionName("GetLockedRepositoryItems")]
        
        public List<string> GetLockedRepositoryItems(string[] repositoryItemIds) =>
            _repositoryService.GetLockedRepositoryItems(_currentInstance, repositoryItemIds);


        /// <summary>
        /// Lists the items that would clash with the new name in the parent folder.
        /// </summary>
        [HttpGet]
        [ActionName("CheckForMergeDuplicates")]
        
        public List<RepositoryItem> CheckForMergeDuplicates(string repositoryItemNewName, string repoItemId, string parentId)
            => _repositoryService.CheckForMergeDuplicates(_currentInstance, repositoryItemNewName, repoItemId, parentId);

        #endregion ControllerRepositoryActions

        #region ControllerSumVariableActions

        /// <summary>
        /// The sum variable actions edit the session's project through the sum variable service.
        /// </summary>
        [HttpGet]
        [ActionName("GetSumVariables")]
        public CollectionSumVariables GetSumVariables() => _sumVariableService.GetSumVariables(_currentInstance);

        [HttpPost]
        [ActionName("UpdateSumVariables")]
        public CollectionSumVariables
            UpdateSumVariables(List<SumVariable> updatedSumVariables) =>
            _sumVariableService.UpdateSumVariables(_currentInstance, updatedSumVariables);

        [HttpGet]
        [ActionName("AddDefaultSumVariable")]
        public SumVariable AddDefaultSumVariable() => _sumVariableService.AddDefaultSumVariable(_currentInstance);

        [HttpPost]
        [ActionName("RemoveSumVariable")]
        public bool RemoveSumVariable(SumVariable variableToRemove) =>
            _sumVariableService.RemoveSumVariable(_currentInstance, variableToRemove);

        /// <summary>
        /// cutFlag is passed to the service with the pasted variable.
        /// </summary>
        [HttpPost]
        [ActionName("PasteNewSumVariable")]
        public SumVariable PasteNewSumVariable(SumVariable sumVarToPaste, bool cutFlag) =>
            _sumVariableService.PasteNewSumVariable(_currentInstance, sumVarToPaste, cutFlag);

        #endregion ControllerSumVariableActions

        #region ControllerTextObjectActions

        /// <summary>
        /// The text object actions add, remove and change paragraphs of the object named by
        /// objectID.
        /// </summary>
        [HttpGet]
        [ActionName("AddNewParagraph")]
        public Paragraph AddNewParagraph(string objectID, string paragraphContent) =>
            _textObjectService.AddNewParagraph(_currentInstance, objectID, paragraphContent);

        [HttpGet]
        [ActionName("RemoveParagraph")]
        public ObjectText RemoveParagraph(string objectID, string paragraphID) =>
            _textObjectService.RemoveParagraph(_currentInstance, objectID, paragraphID);

        /// <summary>
        /// overwriteInternalId and forceSaveInvalidFormula are passed through, and the whole
        /// updated text object is returned.
        /// </summary>
        [HttpPost]
        [ActionName("PasteParagraph")]
        public ObjectText PasteParagraph(string objectID, Paragraph paragraphInClipboard,
            bool overwriteInternalId, bool forceSaveInvalidFormula) =>
            _textObjectService.PasteParagraph(_currentInstance, objectID, paragraphInClipboard, overwriteInternalId,
                forceSaveInvalidFormula);

        [HttpPost]
        [ActionName("ModifyParagraph")]
        public ObjectText ModifyParagraph(string objectID, Paragraph updatedParagraph, bool forceSaveInvalidFormula) =>
            _textObjectService.ModifyParagraph(_currentInstance, objectID, updatedParagraph, forceSaveInvalidFormula);

        /// <summary>
        /// Creates a text object with paragraphs from the posted data structure model.
        /// </summary>
        [HttpPost]
        [ActionName("CreateTextObjectWithParagraphs")]
        public ObjectText CreateTextObjectWithParagraphs(CreateObjectFromDataStructureModel newObjectInformation) =>
            _textObjectService.CreateTextObjectWithParagraphs(_currentInstance, newObjectInformation);

        #endregion ControllerTextObjectActions

        #region ControllerUserVariableActions

        /// <summary>
        /// The user variable actions mirror the sum variable actions, using the user variable
        /// service.
        /// </summary>
        [HttpGet]
        [ActionName("GetUserVariables")]
        public CollectionUserVariables GetUserVariables() => _userVariableService.GetUserVariables(_currentInstance);

        [HttpPost]
        [ActionName("UpdateUserVariables")]
        public CollectionUserVariables UpdateUserVariables(List<UserVariable> updatedUserVariables) =>
            _userVariableService.UpdateUserVariables(_currentInstance, updatedUserVariables);

        [HttpGet]
        [ActionName("AddDefaultUserVariable")]
        public UserVariable AddDefaultUserVariable() => _userVariableService.AddDefaultUserVariable(_currentInstance);

        [HttpPost]
        [ActionName("RemoveUserVariable")]
        public bool RemoveUserVariable(UserVariable variableToRemove) =>
            _userVariableService.RemoveUserVariable(_currentInstance, variableToRemove);

        /// <summary>
        /// cutFlag is passed to the service with the pasted variable.
        /// </summary>
        [HttpPost]
        [ActionName("PasteNewUserVariable")]
        public UserVariable PasteNewUserVariable(UserVariable userVarToPaste, bool cutFlag) =>
            _userVariableService.PasteNewUserVariable(_currentInstance, userVarToPaste, cutFlag);

        #endregion ControllerUserVariableActions
    }
}
