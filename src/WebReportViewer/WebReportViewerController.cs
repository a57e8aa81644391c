/*
 * Serves the browser-side report viewer over HTTP. Each viewer session gets a GUID and a stack of
 * ViewerPrintState objects in a shared memory cache; drill-down views are pushed on top and popped
 * when the user goes back. Subclasses supply the print instance and the project source through
 * OnProvideListLabel and OnProvideRepository, and the internal OnProvideListLabel checks that
 * result, clears old WRV_ export folders and restricts the instance before a state uses it. A
 * session starts with InitWRV, stays alive through TouchWRV or PreventViewerPrintCacheExpiration,
 * renders through TriggerPrint and Page/Pages, exports through TriggerExport then Download, and
 * ends with Cleanup or by cache expiry, which disposes every state on its stack. Most actions look
 * up the top state by instance ID and answer null, an empty model or HTTP 410 when the session no
 * longer exists.
 */
namespace evrilix.Reporting.Web.WebReportViewer
{
    using Helper;
    using JsonModels;
    using Microsoft.AspNetCore.Http.Features;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Filters;
    using Microsoft.AspNetCore.StaticFiles;
    using Microsoft.Extensions.Caching.Memory;
    using Newtonsoft.Json;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Text;
    using System.Web;

    /// <summary>
    /// Hosts derive from this abstract controller and must implement OnProvideListLabel and
    /// OnProvideRepository; the other On... hooks are virtual and have defaults. Routes use the
    /// strings given in ActionName, so renaming a method does not change its route, but editing an
    /// ActionName string does.
    /// </summary>
    [JsonExceptionFilter]
    [JsonFormatterConfig]
    /// <summary>
    /// Provides an API controller for WebReportViewer.cshtml.
    /// </summary>
    public abstract class WebReportViewerController : ControllerBase
    {
        /// <summary>
        /// Both services are created along with each controller object, and nothing in this class
        /// replaces them afterwards.
        /// </summary>
        WebReportDesigner.Server.Services.ILicensesService _licensesService = new Services.LicensesService();
        WebReportDesigner.Server.Services.ILocalizationService _localizationService = new Services.LocalizationService();


        /// <summary>
        /// Raised whenever a new ListLabel core instance is needed.
        /// </summary>
        [NonAction]
        public abstract void OnProvideListLabel(ProvideListLabelContext provideListLabelContext);

        /// <summary>
        /// Raised to specify the project source.
        /// </summary>
        [NonAction]
        public abstract void OnProvideRepository(ProvideRepositoryContext provideRepositoryContext);

        /// <summary>
        /// Returns license text from the licenses service in the UI language. That language comes
        /// from ResourcesWRV, which provides, uses and disposes a second instance of its own.
        /// </summary>
        [HttpGet]
        [ActionName("FetchLicenseWRV")]
        public string FetchLicenseWRV(string licenseName, WebReportDesigner.Server.LicenseProjectType project)
        {
            // The blank args (no project, instance ID or custom data, not initializing) still go
            // through the internal OnProvideListLabel. The subclass checks, the WRV_ folder sweep
            // and the project-source requirement therefore apply here too, and only NewInstance is
            // used afterwards.
            var providePrintDocumentContext = new ProvideListLabelEventArgs("", "", "", "", null, false);
            OnProvideListLabel(providePrintDocumentContext);

            LlLanguage llLanguage = ResourcesWRV().Language;
            string result = _licensesService.FetchLicense(licenseName, project, llLanguage);

            // The instance exists only for this call and is disposed before the result is
            // returned.
            providePrintDocumentContext.NewInstance.Dispose();
            return result;
        }

        /// <summary>
        /// Parent folders whose WRV_* subfolders have already been deleted. The list is static and
        /// guarded by a lock in OnProvideListLabel, so each parent folder is swept at most once per
        /// process, however many controllers or sessions follow.
        /// </summary>
        static List<string> _cleanedParentFolders = new List<string>();

        /// <summary>
        /// Resource info comes from the localization service applied to a freshly provided
        /// instance, which is disposed right after. FetchLicenseWRV relies on this action for its
        /// language.
        /// </summary>
        [HttpGet]
        [ActionName("ResourcesWRV")]
        public WebReportDesigner.Server.Services.IResourceInfo ResourcesWRV()
        {
            var providePrintDocumentContext = new ProvideListLabelEventArgs("", "", "", "", null, false);
            OnProvideListLabel(providePrintDocumentContext);

            var result = _localizationService.GetResources(providePrintDocumentContext.NewInstance);

            providePrintDocumentContext.NewInstance.Dispose();
            return result;
        }

        /// <summary>
        /// Same provide, use and dispose pattern as ResourcesWRV, returning the hash the
        /// localization service computes for the instance.
        /// </summary>
        [HttpGet]
        [ActionName("HashWRV")]
        public string HashWRV()
        {
            var providePrintDocumentContext = new ProvideListLabelEventArgs("", "", "", "", null, false);
            OnProvideListLabel(providePrintDocumentContext);

            string result = _localizationService.Hash(providePrintDocumentContext.NewInstance);

            providePrintDocumentContext.NewInstance.Dispose();
            return result;
        }

        /// <summary>
        /// Drill-down depth for this request. Because it lives on the controller object,
        /// TriggerPrint reloads it from the session's ViewerStack before incrementing it.
        /// </summary>
        private int drillDownLevel = 0;
        internal int DrillDownLevel
        {
            get => this.drillDownLevel;
            set => this.drillDownLevel = value;
        }

        /// <summary>
        /// Suffix for drill-down state IDs: level 0 gives an empty suffix and level 2 gives "_2",
        /// so the level-2 state of session g is built with g_2.
        /// </summary>
        internal string GetDrillDownLevel() => DrillDownLevel == 0 ? "" : "_" + DrillDownLevel.ToString();

        /// <summary>
        /// Raised for rendering the export links of a WebReportViewer control.
        /// </summary>
        [NonAction]
        public virtual void OnRenderExportLinks(RenderExportLinksContext renderExportLinksContext)
        {
        }

        /// <summary>
        /// Raised when the instance is about to be created. 
        /// Can be used to customize the session options.
        /// </summary>
        [NonAction]
        public virtual void OnProvideWebReportViewerSessionOptions(ProvideWebReportViewerSessionOptionsContext provideWebReportViewerSessionOptionsContext)
        {
            // Default options. An override must leave Options set, because InitWRV subscribes to
            // its OnProvideListLabel event and stores it without checking.
            provideWebReportViewerSessionOptionsContext.Options = new WebReportViewerSessionOptions();
        }

        /// <summary>
        /// Raised when the lifetime of the instance is upheld.
        /// </summary>
        [NonAction]
        public virtual void OnInstanceTouched(WebReportViewerSessionTouchedContext webReportViewerSessionTouchedContext)
        {
        }

        /// <summary>
        /// Creates the cache entry for a new session: a ViewerStack holding one root
        /// ViewerPrintState for the project, keyed by the instance ID. It returns the ID it was
        /// given.
        /// </summary>
        internal static string CreateInstance(string instanceId, string projectName, WebReportViewerSessionOptions viewerOptions, string subUrlPath)
        {
            viewerOptions.Logger.Debug(LogCategory.WebReportViewerControl, "WebReportViewer({0}): >Controller:CreateInstance(report_ '{1}')", new object[] { instanceId, projectName });

            IMemoryCache cache = GetCache();
            var viewerPrintStateStack = new ViewerStack<ViewerPrintState>();
            var viewerPrintState = new ViewerPrintState(projectName, instanceId, null, viewerOptions, subUrlPath);
            viewerPrintStateStack.Push(viewerPrintState);

            // The entry expires 30 minutes after its last access. NeverRemove keeps
            // memory-pressure compaction from evicting it early. Whenever it leaves the cache, for
            // any reason, OnViewerPrintStateStackRemoved disposes its states.
            cache.Set(instanceId, viewerPrintStateStack,
                new MemoryCacheEntryOptions()
                {
                    SlidingExpiration = new TimeSpan(0, 30, 0),
                    Priority = CacheItemPriority.NeverRemove,
                    PostEvictionCallbacks = { new PostEvictionCallbackRegistration() { EvictionCallback = OnViewerPrintStateStackRemoved, } }
                });
            viewerOptions.Logger.Debug(LogCategory.WebReportViewerControl, "WebReportViewer({0}): <Controller:CreateInstance()", new object[] { instanceId });
            return instanceId;
        }

        /// <summary>
        /// All sessions share the one cache from MemoryCacheHelper.Default, so instance IDs must be
        /// unique across the process; InitWRV gets this by using a new GUID.
        /// </summary>
        internal static IMemoryCache GetCache() => MemoryCacheHelper.Default;

        /// <summary>
        /// Reading the entry counts as an access, which restarts its 30-minute sliding expiration.
        /// The result tells whether the session still exists.
        /// </summary>
        internal static bool RenewInstanceLifetime(string viewerInstanceID)
        {
            IMemoryCache cache = GetCache();
            return cache.Get(viewerInstanceID) is ViewerStack<ViewerPrintState>;
        }

        /// <summary>
        /// Eviction callback: pops and disposes every state on the stack, deepest drill-down first
        /// and the root last. It runs after an explicit Remove in RemoveInstance as well as after
        /// expiry.
        /// </summary>
        private static void OnViewerPrintStateStackRemoved(object key, object value, EvictionReason reason, object cacheState)
        {
            ViewerStack<ViewerPrintState> viewerPrintStateStack = (ViewerStack<ViewerPrintState>)value;
            WebReportViewerConfig.Logger.Debug(LogCategory.WebReportViewerControl, "WebReportViewer:OnViewerPrintStateStackRemoved(" + key + ")");

            while (viewerPrintStateStack.Count > 0)
            {
                ViewerPrintState vps = viewerPrintStateStack.Pop();
                vps.Dispose();
            }
        }
        
        /// <summary>
        /// Attached to the session options in InitWRV, so code that holds only the options can ask
        /// this controller for a new instance. Because the handler refers to this controller, the
        /// cached options keep it reachable for as long as the session lives.
        /// </summary>
        private void Options_OnProvideListLabel(object sender, ProvideListLabelEventArgs e)
        {
            OnProvideListLabel(e);
        }

        /// <summary>
        /// Wraps the abstract OnProvideListLabel. It copies the request data into a
        /// ProvideListLabelContext, lets the subclass fill it, checks NewInstance and ExportPath,
        /// writes both back into args, settles the project source and then restricts the instance.
        /// It throws ListLabelException when NewInstance is null, ExportPath is blank, or no
        /// repository and no AutoProjectFile are given.
        /// </summary>
        internal void OnProvideListLabel(ProvideListLabelEventArgs args)
        {
            WebReportViewerConfig.Logger.Debug(LogCategory.WebReportViewerControl, "WebReportViewer({0}): Controller.GetNewListLabel()", new object[] { args.InstanceId });
            var provideListLabelContext = new ProvideListLabelContext(args.ProjectName, args.InstanceId, args.CustomData, args.ClientCustomData, args.Logger, args.Initializing);
            OnProvideListLabel(provideListLabelContext);
            if (provideListLabelContext.NewInstance == null)
            {
                throw new ListLabelException("Please set the NewInstance in OnProvideListLabel(...)");
            }

            if (string.IsNullOrWhiteSpace(provideListLabelContext.ExportPath))
            {
                throw new ListLabelException("Please set the ExportPath in OnProvideListLabel(...)");
            }

            // Only export paths whose last folder name starts with WRV_ trigger the sweep.
            // Example: ExportPath C:\exp\WRV_1 gives parent C:\exp, and on the first such call
            // every C:\exp\WRV_* folder present at that moment is deleted recursively.
            if (new DirectoryInfo(provideListLabelContext.ExportPath).Name.StartsWith("WRV_"))
            {
                string parentFolder = Path.GetFullPath(Path.Combine(provideListLabelContext.ExportPath, ".."));
                lock (_cleanedParentFolders)
                {
                    if (!_cleanedParentFolders.Contains(parentFolder))
                    {
                        // A parent folder that does not exist yet is not recorded, so the next
                        // call checks it again.
                        if (Directory.Exists(parentFolder))
                        {
                            var oldInstanceFolders = Directory.GetDirectories(parentFolder, "WRV_*", SearchOption.TopDirectoryOnly);
                            foreach (var folder in oldInstanceFolders)
                            {
                                Directory.Delete(folder, true);
                            }
                            _cleanedParentFolders.Add(parentFolder);
                        }
                    }
                }
            }

            // Callers read the instance and export path from args, not from the context object.
            args.NewInstance = provideListLabelContext.NewInstance;
            args.ExportPath = provideListLabelContext.ExportPath;

            var context = new ProvideRepositoryContext(args.ProjectName, args.InstanceId, args.CustomData, args.ClientCustomData, args.Logger, args.Initializing);
            OnProvideRepository(context);
            // At least one project source is required: a repository from OnProvideRepository, a
            // repository already on the instance, or an AutoProjectFile.
            if (context.FileRepository == null && args.NewInstance.FileRepository == null && string.IsNullOrEmpty(args.NewInstance.AutoProjectFile))
            {
                throw new ListLabelException("No project source was specified. Please make sure that you provide a repository with OnProvideRepository() or specify an AutoProjectFile in OnProvideListLabel().");
            }
            if (context.FileRepository != null && args.NewInstance.FileRepository != null)
            {
                WebReportViewerConfig.Logger.Warn(LogCategory.WebReportViewerControl, "WebReportViewer({0}): The instance already has a repository assigned, using this one and ignoring the repository from OnProvideRepository.", new object[] { args.InstanceId });
            }
            // A repository set on the instance in OnProvideListLabel takes precedence. The one
            // from OnProvideRepository is used only when the instance has none.
            if (args.NewInstance.FileRepository == null)
            {
                args.NewInstance.FileRepository = context.FileRepository;
            }
            // Turns off the automatic progress box, the print-options dialog and the
            // file-selection dialog, so a print run needs no interaction.
            args.NewInstance.AutoBoxType = LlBoxType.Undefined;
            args.NewInstance.AutoShowPrintOptions = false;
            args.NewInstance.AutoShowSelectFile = false;

            // These engine options are set directly on the core, before any print run uses the
            // instance.
            args.NewInstance.Core.LlSetOption(LlOption.DesignerUseSortableView, 1);
            args.NewInstance.Core.LlSetOption(304, 1);
            args.NewInstance.Core.LlSetOption(321, 1);

            // Prohibit security-relevant designer functions.
            var prohibitedFunctions = new List<string>
            {
                "AskString$",
                "AskStringChoice$",
                "LibraryPath$",
                "ProjectPath$",
                "ApplicationPath$",
                "LoadFile$",
            };
            // The names are added to whatever the subclass already put in ProhibitedFunctions.
            // PassProhibitions is called only after the list is complete, so it receives both sets
            // together.
            args.NewInstance.DesignerWorkspace.ProhibitedFunctions.AddRange(prohibitedFunctions.ToArray());
            args.NewInstance.DesignerWorkspace.PassProhibitions();
        }

        /// <summary>
        /// Returns the top of the session's stack, which is the deepest drill-down level currently
        /// open. It returns null when the ID is unknown, has expired, or its stack is empty.
        /// </summary>
        internal static ViewerPrintState GetViewerPrintState(string instanceId)
        {
            IMemoryCache cache = GetCache();
            if ((cache.Get(instanceId) is ViewerStack<ViewerPrintState> viewerPrintStateStack) && viewerPrintStateStack.Count > 0)
            {
                // Always return the last characteristic state.
                return viewerPrintStateStack.Peek();
            }

            return null;
        }

        /// <summary>
        /// Records the new drill-down level on the stack, then pushes the state. The session must
        /// still be cached: for an unknown ID the as-cast yields null and the level assignment
        /// throws NullReferenceException.
        /// </summary>
        internal static void PushState(string instanceId, ViewerPrintState state, int drillDownLevel)
        {
            WebReportViewerConfig.Logger.Debug(LogCategory.WebReportViewerControl, "WebReportViewer({0}): Controller.PushState()", instanceId);
            IMemoryCache cache = GetCache();
            var viewerPrintStateStack = cache.Get(instanceId) as ViewerStack<ViewerPrintState>;
            viewerPrintStateStack.DrillDownLevel = drillDownLevel;
            viewerPrintStateStack.Push(state);
        }

        /// <summary>
        /// Removes and returns the top state without disposing it; ownership passes to the caller,
        /// and GetPage disposes what it pops. The stack's DrillDownLevel is left unchanged. It
        /// returns null for an unknown session or an empty stack.
        /// </summary>
        internal static ViewerPrintState PopState(string instanceId)
        {
            WebReportViewerConfig.Logger.Debug(LogCategory.WebReportViewerControl, "WebReportViewer({0}): Controller.PopState()", instanceId);
            IMemoryCache cache = GetCache();
            var viewerPrintStateStack = cache.Get(instanceId) as ViewerStack<ViewerPrintState>;
            if (viewerPrintStateStack != null && viewerPrintStateStack.Count > 0)
            {
                return viewerPrintStateStack.Pop();
            }
            else
            {
                WebReportViewerConfig.Logger.Debug(LogCategory.WebReportViewerControl, "WebReportViewer({0}): Controller.PopState()   -->  Stack is empty, return null", instanceId);
                return null;
            }
        }

        /// <summary>
        /// Starts a session. It builds a GUID instance ID, lets
        /// OnProvideWebReportViewerSessionOptions choose the options, hooks the options to this
        /// controller, records the client's custom data and caches the root state. The returned
        /// Instance carries the ID the client must send with every later call.
        /// </summary>
        [HttpGet]
        [ActionName("InitWRV")]
        public Instance InitWRV(string projectName, string customData)
        {
            var instanceId = Guid.NewGuid().ToString();
            var webReportViewerContext = new ProvideWebReportViewerSessionOptionsContext(projectName, instanceId, null, customData, WebReportViewerConfig.Logger);
            OnProvideWebReportViewerSessionOptions(webReportViewerContext);
            webReportViewerContext.Options.OnProvideListLabel += Options_OnProvideListLabel;
            webReportViewerContext.Options.ClientCustomData = customData;

            string urlPath = string.Empty;
            // Scheme, host and PathBase of this request joined into the application's base URL,
            // with any trailing slash trimmed; with an empty PathBase it ends at the host.
            urlPath = $"{HttpContext.Request.Scheme}://{HttpContext.Request.Host}{HttpContext.Request.PathBase}".TrimEnd('/');
            string id = CreateInstance(instanceId, projectName, webReportViewerContext.Options, urlPath);
            return new Instance
            {
                InstanceID = id,
                Options = webReportViewerContext.Options
            };
        }

        /// <summary>
        /// Keep-alive call. OnInstanceTouched is raised only for a live session, and the cache read
        /// in RenewInstanceLifetime restarts the sliding expiration. It returns false once the
        /// session is gone.
        /// </summary>
        [HttpGet]
        [ActionName("TouchWRV")]
        public bool TouchWRV(string instanceId)
        {
            ViewerPrintState viewerPrintState = GetViewerPrintState(instanceId);
            if (viewerPrintState != null)
            {
                var webReportViewerContext = new WebReportViewerSessionTouchedContext(viewerPrintState.ProjectName, viewerPrintState.InstanceId, viewerPrintState.ViewerOptions.CustomData, WebReportViewerConfig.Logger);
                OnInstanceTouched(webReportViewerContext);
            }
            return RenewInstanceLifetime(instanceId);
        }

        /// <summary>
        /// Compares the client's version string with the one embedded in the server's script
        /// resource. The server version is the text between the first two single quotes, so content
        /// like v = 'abc'; yields abc. The comparison is exact and case-sensitive.
        /// </summary>
        [HttpGet]
        [ActionName("FrontendVersionWRV")]
        public bool FrontendVersionWRV(string frontendVersion)
        {
            string jsContent = BaseHtmlRenderer.EmbeddedResourceAsString("evrilix.Reporting.Web.Scripts.WebReportViewer.WebReportViewerVersion.js");

            int indexStart = jsContent.IndexOf("'", 0);
            int indexEnd = jsContent.IndexOf("'", indexStart + 1);
            if (indexStart != 0 && indexEnd != 0)
            {
                string jsVersion = jsContent.Substring(indexStart + 1, indexEnd - indexStart - 1);

                if (frontendVersion == jsVersion)
                {
                    return true;
                }
            }

            return false;
        }

        // route /GetExportTargets
        [HttpGet]
        [ActionName("GetExportTargets")]
        public IEnumerable<IGrouping<int, ExportTarget>> GetExportTargets(string instanceId)
        {
            ViewerPrintState viewerPrintState = GetViewerPrintState(instanceId);
            if (viewerPrintState == null)
            {
                // OnNonExistingInstance
                return null;
            }

            // Links configured in ViewerOptions.ExportLinks are used as they are, and
            // OnRenderExportLinks is not raised for them. Otherwise one link is generated for each
            // supported format, and the hook may then edit the list.
            IList<ViewerExportLink> exportLinks;
            if (viewerPrintState.ViewerOptions.ExportLinks != null)
            {
                exportLinks = viewerPrintState.ViewerOptions.ExportLinks;
            }
            else
            {
                ReadOnlyCollection<string> supportedExportFormats = GetSupportedExportFormats(instanceId);

                var renderExportLinksContext = new RenderExportLinksContext(viewerPrintState.ViewerOptions);

                foreach (var format in supportedExportFormats)
                {
                    // Each generated link gets the localized format name as its text and a client
                    // call for its format; for example, pdf yields llExport('pdf'); return false;.
                    renderExportLinksContext
                        .AddExportLink(GetExportFormatNameForExtension(instanceId, format), null, $"llExport('{format}'); return false;")
                        .Format = format;
                }

                OnRenderExportLinks(renderExportLinksContext);
                exportLinks = renderExportLinksContext.ExportLinks;
            }

            var list = new List<ExportTarget>();

            // Links are flattened into ExportTarget records for the client. OnClick is sent empty
            // and Target repeats Format.
            foreach (var exportTargetInfo in exportLinks)
            {
                var group = 0;
                // A link without a Format, such as a custom link added in the hook, falls into
                // group 0. Otherwise the group comes from the link's export target.
                if (!string.IsNullOrEmpty(exportTargetInfo.Format))
                {
                    group = Helper.ExportHelper.GetExportGroupFromExportTarget(ExportEnumHelper.GetTargetFromString(exportTargetInfo.Format));
                }

                var wrvExportTarget = new ExportTarget
                {
                    Format = exportTargetInfo.Format,
                    Href = exportTargetInfo.Href,
                    OnClick = "",
                    Target = exportTargetInfo.Format,
                    Text = exportTargetInfo.Text,
                    Group = group
                };

                list.Add(wrvExportTarget);
            }

            // Targets are grouped by Group number in order of first appearance. An empty link list
            // gives null, the same answer as a missing session.
            if (exportLinks.Count > 0)
            {
                return list.GroupBy(x => x.Group);
            }

            // OnNonExistingInstance
            return null;
        }

        /// <summary>
        /// Localized display name for an export format string. Known targets map to a fixed string
        /// resource ID that is looked up through the session's top state, and Excel and Excel12
        /// share one ID. The text comes back HTML-encoded from GetTranslatedString, so known
        /// targets need a live session.
        /// </summary>
        internal static string GetExportFormatNameForExtension(string instanceId, string extension)
        {
            // NOTE: "extension" may be a custom export target.
            // Only provide this special case, fallback will just return the "extension" string.
            switch (ExportEnumHelper.GetTargetFromString(extension))
            {
                case LlExportTarget.Pdf:
                    return GetTranslatedString(instanceId, 2602);
                case LlExportTarget.Bitmap:
                    return GetTranslatedString(instanceId, 2002);
                case LlExportTarget.Rtf:
                    return GetTranslatedString(instanceId, 2802);
                case LlExportTarget.Csv:
                    return GetTranslatedString(instanceId, 2402);
                case LlExportTarget.CsvS:
                    return GetTranslatedString(instanceId, 2404);
                case LlExportTarget.CsvT:
                    return GetTranslatedString(instanceId, 2405);
                case LlExportTarget.CsvC:
                    return GetTranslatedString(instanceId, 2406);
                case LlExportTarget.CsvF:
                    return GetTranslatedString(instanceId, 2403);
                case LlExportTarget.CsvQ:
                    return GetTranslatedString(instanceId, 2407);
                case LlExportTarget.Excel:
                    return GetTranslatedString(instanceId, 2702);
                case LlExportTarget.Excel12:
                    return GetTranslatedString(instanceId, 2702);
                case LlExportTarget.TiffFax:
                    return GetTranslatedString(instanceId, 2892);
                case LlExportTarget.Html:
                    return GetTranslatedString(instanceId, 2102);
                case LlExportTarget.Word:
                    return GetTranslatedString(instanceId, 2010);
                case LlExportTarget.Emf:
                    return GetTranslatedString(instanceId, 2668);
                case LlExportTarget.Svg:
                    return GetTranslatedString(instanceId, 2680);
                case LlExportTarget.Xml:
                    return GetTranslatedString(instanceId, 2684);
                case LlExportTarget.QrCode:
                    return GetTranslatedString(instanceId, 5);
                case LlExportTarget.Text:
                    return GetTranslatedString(instanceId, 2302);
                case LlExportTarget.HoloDevControl:
                    return GetTranslatedString(instanceId, 2902);
                case LlExportTarget.Application:
                    return GetTranslatedString(instanceId, 2908);
                case LlExportTarget.Dif:
                    return GetTranslatedString(instanceId, 2872);
                case LlExportTarget.EmbeddedHtml:
                    return GetTranslatedString(instanceId, 2691);
                case LlExportTarget.MobiPocket5:
                    return GetTranslatedString(instanceId, 2909);
                default:
                    return extension;
            }
        }

        /// <summary>
        /// Ends a session. It aborts the top state's work, then removes the cache entry, which
        /// raises OnViewerPrintStateStackRemoved to dispose every state. An unknown ID is ignored.
        /// </summary>
        [HttpGet]
        [ActionName("Cleanup")]
        public void RemoveInstance(string instanceId)
        {
            WebReportViewerConfig.Logger.Debug(LogCategory.WebReportViewerControl, "WebReportViewer({0}): Controller.RemoveInstance()", new object[] { instanceId });
            ViewerPrintState state = GetViewerPrintState(instanceId);
            if (state != null)
                state.Abort();
            IMemoryCache cache = GetCache();
            cache.Remove(instanceId);
        }

        /// <summary>
        /// Only checks whether any entry exists for the ID. The read also restarts its sliding
        /// expiration, as TouchWRV does, but without raising OnInstanceTouched.
        /// </summary>
        [HttpGet]
        [ActionName("PreventViewerPrintCacheExpiration")]
        public bool PreventViewerPrintCacheExpiration(string instanceId)
        {
            IMemoryCache cache = GetCache();
            if (cache.Get(instanceId) != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns false only when a live top state has PrintAborted or GlobalAborted set.
        /// </summary>
        [HttpGet]
        [ActionName("PrintNotAborted")]
        public bool PrintNotAborted(string instanceId)
        {
            ViewerPrintState state = GetViewerPrintState(instanceId);
            if (state != null)
            {
                if (state.PrintAborted || state.GlobalAborted)
                {
                    return false;
                }
            }

            // failsafe if state is null
            return true;
        }

        /// <summary>
        /// Aborts the top state's current work and answers 200 with the header Aborted: True; an
        /// unknown session gets 410 Gone. isDrillDown is only logged, and the state stays on the
        /// stack.
        /// </summary>
        [HttpGet]
        [ActionName("CancelPrint")]
        public IActionResult CancelPrint(string instanceId, bool isDrillDown)
        {
            ViewerPrintState state = GetViewerPrintState(instanceId);
            if (state == null)
            {
                return WebControllerHelper.ResultValue(HttpStatusCode.Gone);
            }
            state.ViewerOptions.Logger.Debug(LogCategory.WebReportViewerControl, "WebReportViewer({0}): Controller.CancelPrint(isDrilldown: {1}):  Going back", instanceId, isDrillDown);
            state.Abort();

            IActionResult res = WebControllerHelper.ResultValue(HttpStatusCode.OK);
            WebControllerHelper.AddHeaders(this, res, "Aborted", "True");
            return res;
        }

        /// <summary>
        /// Returns one rendered page as HTML. A back request (not for thumbnails) first leaves the
        /// current drill-down level, then takes the page to show from the history of the state it
        /// returns to. Any other full-page request is pushed onto the history.
        /// StartExportAndWaitForPage decides whether the page can be produced, and false yields
        /// Aborted.
        /// </summary>
        [HttpGet]
        [ActionName("Page")]
        public ObjectPageModel GetPage(string instanceId, int pageNum, bool isBack, bool isThumbnail = false)
        {
            if (isBack && !isThumbnail)
            {
                // Pop state from stack as we are "going back"; the popped state is released.
                PopState(instanceId)?.Dispose();
            }

            // After a pop this is the parent state. If the pop emptied the stack or the session
            // has expired, the client gets null.
            ViewerPrintState state = GetViewerPrintState(instanceId);
            if (state == null)
            {
                // OnNonExistingInstance
                return null;
            }

            state.ViewerOptions.Logger.Debug(LogCategory.WebReportViewerControl, "WebReportViewer({0}): Controller.GetPage(pageNum: {1}, isBack: {2}, isTN: {3})", new object[] { instanceId, pageNum, isBack, isThumbnail });

            // state is known to be non-null here. The flag marks a drill-down state, so the client
            // enables its back button.
            bool isDrillDownInstance = state != null && state.IsDrillDownInstance;
            try
            {
                // Thumbnails neither read nor write the history, so building the thumbnail strip
                // does not disturb back navigation.
                if (!isThumbnail)
                {
                    if (isBack)
                    {
                        // Example: the history holds page 12 but the state now has 10 pages, so
                        // page 10 is shown. An empty history keeps the requested pageNum.
                        var lastHistoryItem = state.HistoryPop();
                        state.ViewerOptions.Logger.Debug(LogCategory.WebReportViewerControl, "WebReportViewer({0}): Controller.GetPage():  Going back", instanceId);
                        state.ViewerOptions.Logger.Debug(LogCategory.WebReportViewerControl, "WebReportViewer({0}): Controller.GetPage():  historyItem.Data: {1}", instanceId, lastHistoryItem?.Data);
                        state.ViewerOptions.Logger.Debug(LogCategory.WebReportViewerControl, "WebReportViewer({0}): Controller.GetPage():  historyItem.PageNumber: {1}", instanceId, lastHistoryItem?.PageNumber);

                        if (lastHistoryItem != null)
                        {
                            pageNum = lastHistoryItem.PageNumber;
                            if (pageNum > state.PageCount)
                                pageNum = state.PageCount;
                        }
                    }
                    else
                        state.HistoryPush(string.Empty, ViewerPrintState.HistoryItemType.Page, pageNum);
                }

                var page = new ObjectPageModel { PageNumber = pageNum };
                page.EnableBackButton = isDrillDownInstance;

                if (!state.StartExportAndWaitForPage(pageNum))
                {
                    page.Aborted = true;
                }
                else
                {
                    // An error the state recorded during export surfaces as an ArgumentException,
                    // which the catch below logs and rethrows.
                    if (!string.IsNullOrWhiteSpace(state?.ErrorMessage))
                    {
                        throw new ArgumentException(state.ErrorMessage);
                    }

                    // Page numbers past the end are clamped again here, after the export, when the
                    // page count is known.
                    if (pageNum > state.PageCount)
                        pageNum = state.PageCount;

                    string path = state.GetPagePath(pageNum);
                    using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read))
                    using (StreamReader streamReader = new StreamReader(fileStream, Encoding.UTF8))
                    {
                        // Thumbnails are served as standalone documents, so a doctype and a UTF-8
                        // meta tag are put in front. Full pages return the stored fragment as it
                        // is.
                        if (isThumbnail)
                        {
                            page.PageHtml = "<!DOCTYPE html><head><meta http-equiv=\"Content-type\" content=\"text/html;charset=UTF-8\"></head>" + streamReader.ReadToEnd();
                        }
                        else
                        {
                            page.PageHtml = streamReader.ReadToEnd();
                        }
                    }
                }
                return page;
            }
            catch (Exception ex)
            {
                state.ViewerOptions.Logger.Error(LogCategory.WebReportViewerControl, "Error im WebReportViewer({0}): Controller.GetPage(pageNum: {1}, isBack: {2}, isTN: {3} - exception: {4})", new object[] { instanceId, pageNum, isBack, isThumbnail, ex.ToString() });
                throw;
            }
        }

        /// <summary>
        /// Fetches pages fromPage to toPage inclusive, each through GetPage; if fromPage is greater
        /// than toPage, the list is empty. Every non-back call adds a history entry, so pages 3 to
        /// 5 without isBack push three entries.
        /// </summary>
        [HttpGet]
        [ActionName("Pages")]
        public List<ObjectPageModel> GetPages(string instanceId, int fromPage, int toPage, bool isBack)
        {
            var listOfPageHtmls = new List<ObjectPageModel>();
            for (int i = fromPage; i <= toPage; i++)
            {
                // Only the first page goes back; the others are pages of the state it returns to.
                listOfPageHtmls.Add(GetPage(instanceId, i, isBack && i == fromPage, false));
            }

            return listOfPageHtmls;
        }

        /// <summary>
        /// Starts an export of the top state to the given target and returns the resulting file
        /// name for a later Download call. When XlsOpensInExcel is "1", an xls target (any letter
        /// case) whose file name does not end in .xlsx is reported with .xlsx instead; for example,
        /// report.xls becomes report.xlsx.
        /// </summary>
        [HttpGet]
        [ActionName("TriggerExport")]
        public IActionResult TriggerExport(string instanceId, string target, string data)
        {
            ViewerPrintState state = GetViewerPrintState(instanceId);
            if (state == null)
            {
                return WebControllerHelper.ResultValue(HttpStatusCode.Gone);
            }
            state.ViewerOptions.Logger.Debug(LogCategory.WebReportViewerControl, "WebReportViewer({0}): Controller.TriggerExport(data: {2}, target: {1})", new object[] { instanceId, target, data });
            state.TriggerExport(target, data);

            string localFullPath = state.GetFullReportPath(target);

            string fileName = Path.GetFileName(localFullPath);
            if (state.ListLabelInstance.ExportOptions[LlExportOption.XlsOpensInExcel] == "1" && target.ToLower() == "xls" && !fileName.EndsWith(".xlsx"))
            {
                string oldFileName = fileName;
                fileName = fileName.Replace(".xls", ".xlsx");
                localFullPath = localFullPath.Replace(oldFileName, fileName);
            }

            return WebControllerHelper.ResultValue(fileName);
        }

        /// <summary>
        /// Streams the exported file as application/octet-stream under its file name. The same
        /// xls-to-xlsx renaming as in TriggerExport is applied to both the name and the path, so
        /// they match the name the client was given. The response allows public caching for one
        /// day.
        /// </summary>
        [HttpGet]
        [ActionName("Download")]
        public IActionResult DownloadExported(string instanceId, string target)
        {
            ViewerPrintState state = GetViewerPrintState(instanceId);
            if (state == null)
            {
                return WebControllerHelper.ResultValue(HttpStatusCode.Gone);
            }
            state.ViewerOptions.Logger.Debug(LogCategory.WebReportViewerControl, "WebReportViewer({0}): Controller.DownloadExported(target: {1})", new object[] { instanceId, target });

            string localFullPath = state.GetFullReportPath(target);

            string fileName = Path.GetFileName(localFullPath);
            if (state.ListLabelInstance.ExportOptions[LlExportOption.XlsOpensInExcel] == "1" && target.ToLower() == "xls" && !fileName.EndsWith(".xlsx"))
            {
                string oldFileName = fileName;
                fileName = fileName.Replace(".xls", ".xlsx");
                localFullPath = localFullPath.Replace(oldFileName, fileName);
            }

            FileStream fs = new FileStream(localFullPath, FileMode.Open, FileAccess.Read);
            IActionResult res = WebControllerHelper.ResultValue(HttpStatusCode.OK);
            res = WebControllerHelper.SetStreamContent(res, fs, new MediaTypeHeaderValue("application/octet-stream"), fileName);
            WebControllerHelper.SetCacheControl(this, res, new CacheControlHeaderValue { Public = true, MaxAge = new TimeSpan(1, 0, 0, 0) });
            return res;
        }

        /// <summary>
        /// Polling view of the top state: its page count and whether its export has finished. A
        /// missing session reads as zero pages, not finished.
        /// </summary>
        [HttpGet]
        [ActionName("PrintState")]
        public PrintStateModel PrintState(string instanceId)
        {
            ViewerPrintState state = GetViewerPrintState(instanceId);
            if (state == null)
            {
                return new PrintStateModel(0, false);
            }
            return new PrintStateModel(state.PageCount, state.ExportFinished);
        }

        /// <summary>
        /// Prints or reprints the report and returns the requested page. A drill-down request
        /// pushes a new state derived from the current one, so its result lives one level deeper;
        /// any other request aborts the current state's work and reprints it in place. Report
        /// parameters posted in the body are converted and applied before printing.
        /// </summary>
        [HttpPost]
        [ActionName("TriggerPrint")]
        public ObjectPageModel TriggerPrint(string instanceId, string data, int pageNum, bool isDrillDown, [FromBody] TriggerPrintModel model, int flags = 0)
        {
            ViewerPrintState state = GetViewerPrintState(instanceId);
            if (state == null)
            {
                // OnNonExistingInstance
                return null;
            }
            state.ViewerOptions.Logger.Debug(LogCategory.WebReportViewerControl, "WebReportViewer({0}): Controller.TriggerPrint(data: {1}, pageNum: {2}, isDrillDown: {3}, flags: {4}, ...)", new object[] { instanceId, data, pageNum, isDrillDown, flags });

            if (isDrillDown)
            {
                var orig = state;
                var cache = GetCache();

                // Only use stack as well as DrillDownLevel to make jumping between different instances and levels possible.
                if (cache.Get(instanceId) is ViewerStack<ViewerPrintState> viewerPrintStateStack &&
                    viewerPrintStateStack.Count > 0)
                {
                    // The level stored on the stack decides, because the field on a new controller
                    // object starts at 0.
                    DrillDownLevel = viewerPrintStateStack.DrillDownLevel;
                }

                // Example: stack level 1 makes this call level 2; the new state is built with
                // instanceId_2, and PushState records level 2 on the stack.
                DrillDownLevel += 1;

                // The new state is built from the current top state, orig, which stays below it
                // for back navigation.
                state = new ViewerPrintState(orig, instanceId, instanceId + GetDrillDownLevel());

                PushState(instanceId, state, DrillDownLevel);
            }

            try
            {
                // Only non-drill-down prints abort the current work; a drill-down leaves its
                // parent state untouched.
                if (!isDrillDown)
                    state?.Abort();

                // PrintLocker serializes print runs on this state. A state that was globally
                // aborted while the call waited for the lock returns null.
                lock (state.PrintLocker)
                {
                    if (state.GlobalAborted)
                    {
                        return null;
                    }

                    var pageResult = new ObjectPageModel { PageNumber = pageNum };

                    // Parameters arrive as a JSON object mapping each parameter Guid to a value
                    // string. Only entries for parameters the state knows are converted, and the
                    // whole dictionary then goes to SetReportParameters.
                    if (!string.IsNullOrEmpty(model.Parameters))
                    {
                        var deserializedRps = JsonConvert.DeserializeObject<Dictionary<string, string>>(model.Parameters, new JsonConverter[] { new Helpers.DictionaryJsonConverter() });

                        foreach (var rp in state.ReportParameters)
                        {
                            if (deserializedRps.ContainsKey(rp.Guid))
                            {
                                if (rp.MultipleChoice && !string.IsNullOrEmpty(deserializedRps[rp.Guid]))
                                {
                                    // Multiple-choice values arrive as JSON arrays and are stored
                                    // joined with semicolons; for example, ["A","B"] becomes A;B.
                                    deserializedRps[rp.Guid] = string.Join(";", JsonConvert.DeserializeObject<string[]>(deserializedRps[rp.Guid]));
                                }

                                if (rp.SourceType == ReportParameterSourceType.Askfield && !deserializedRps[rp.Guid].StartsWith("var://"))
                                {
                                    if (rp.ControlType == ReportParameterControlType.DateWithTime)
                                        deserializedRps[rp.Guid] = DateTime.Parse(deserializedRps[rp.Guid]).ToString(state.ReportParameterRenderer.DatePattern + state.ReportParameterRenderer.TimePattern, CultureInfo.InvariantCulture);
                                    else
                                        deserializedRps[rp.Guid] = DateTime.Parse(deserializedRps[rp.Guid]).ToString(state.ReportParameterRenderer.DatePattern, CultureInfo.InvariantCulture);
                                }
                            }
                        }

                        // Validation errors from the state are combined into one ArgumentException
                        // message.
                        var errors = state?.SetReportParameters(deserializedRps);
                        if (errors.Count > 0)
                        {
                            throw new ArgumentException(ReportParametersHelper.GetSingleErrorsString(errors));
                        }
                    }

                    // A false result is reported to the client as Aborted rather than as an error.
                    if (!state.TriggerPrint(data, isDrillDown, pageNum, flags))
                    {
                        pageResult.Aborted = true;
                        return pageResult;
                    }

                    if (!string.IsNullOrWhiteSpace(state.ErrorMessage))
                    {
                        throw new ArgumentException(state.ErrorMessage);
                    }

                    // Zero pages also yields Aborted. Otherwise the page is clamped: pageNum 7
                    // with 5 pages returns page 5 with PageNumber 5.
                    if (state.PageCount > 0)
                    {
                        if (pageNum > state.PageCount)
                            pageNum = state.PageCount;

                        string path = state.GetPagePath(pageNum);

                        pageResult.PageNumber = pageNum;
                        using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read))
                        using (StreamReader streamReader = new StreamReader(fileStream))
                        {
                            pageResult.PageHtml = streamReader.ReadToEnd();
                        }

                        pageResult.EnableBackButton = state.IsDrillDownInstance;
                    }
                    else
                    {
                        pageResult.Aborted = true;
                    }

                    return pageResult;
                }
            }
            catch (Exception ex)
            {
                state.ViewerOptions.Logger.Error(LogCategory.WebReportViewerControl, "Error im WebReportViewer({0}): Controller.TriggerPrint(data: {1}, pageNum: {2}, isDrillDown: {3}, - exception: {4})", new object[] { instanceId, data, pageNum, isDrillDown, ex.ToString() });
                throw;
            }
        }

        [HttpGet]
        [ActionName("InitReportParameters")]
        /// <summary>
        /// Inits the report parameters and returns the corresponding report data parameters.
        /// </summary>
        /// <param name="instanceId">The instance ID.</param>
        public IEnumerable<ReportDataParameter> InitReportParameters(string instanceId)
        {
            ViewerPrintState state = GetViewerPrintState(instanceId);
            if (state == null)
            {
                // OnNonExistingInstance
                return null;
            }

            state.ViewerOptions.Logger.Debug(LogCategory.WebReportViewerControl, "WebReportViewer({0}): Controller.InitReportParameters()", new object[] { instanceId });

            // Returns null both for a project without report parameters and for a missing session.
            if (state.ReportParameters != null && state.ReportParameters.Count > 0)
            {
                var returnValues = new List<ReportDataParameter>();

                foreach (var rp in state.ReportParameters)
                {
                    // IsVisible requires visibility in both the control group and the preview
                    // pane. An empty ParentGuid is sent as null, which marks a root parameter.
                    var rdp = new ReportDataParameter
                    {
                        InternalName = rp.Name,
                        Name = rp.Label,
                        Guid = rp.Guid,
                        HelpText = rp.Tooltip,
                        ParentGuid = string.IsNullOrEmpty(rp.ParentGuid) ? null : rp.ParentGuid,
                        SelectMultiple = rp.MultipleChoice,
                        MayBeNull = rp.MayBeNull,
                        NullKey = rp.NullKey,
                        MayBeEmpty = rp.MayBeEmpty,
                        SourceMode = rp.SourceMode,
                        SourceType = rp.SourceType,
                        ControlType = rp.ControlType,
                        IsVisible = rp.VisibleInControlGroup && rp.VisibleInPreviewPane,
                        MatchPattern = rp.MatchPattern,
                        ValidationFailedHint = rp.ValidationFailedHint
                    };

                    rdp.Selection.AddRange(rp.Selection);

                    // Choices are filled only for root parameters. Dependent ones stay empty until
                    // the client calls RefreshReportParameter with the parent's selection.
                    if (rdp.ParentGuid == null)
                    {
                        rdp.Choices.AddRange(GetChoicesOfDict(rp.Choices, rdp.Selection));
                    }

                    // Only the first selection entry of an editable field is converted. The date
                    // branch casts the decoded value to DateTime and writes it in the round-trip O
                    // format, so a stored value of another type throws InvalidCastException.
                    if (rdp.SourceMode == ReportDataParameterSourceMode.EditableText && rdp.Selection.Any())
                    {
                        if (rdp.ControlType == ReportDataParameterControlType.String)
                        {
                            // Unquote the string, because the initializer writes a quoted string.
                            rdp.Selection[0] = LlCore.GetVariantFromProfContents(rdp.Selection[0]).ToString();
                        }
                        else if (rdp.ControlType == ReportDataParameterControlType.Date || rdp.ControlType == ReportDataParameterControlType.DateWithTime)
                        {
                            // Initialize with selection without format, because the initializer writes a formatted date.
                            rdp.Selection[0] = ((DateTime)LlCore.GetVariantFromProfContents(rdp.Selection[0])).ToString("O");
                        }
                    }

                    returnValues.Add(rdp);
                }

                return returnValues;
            }

            return null;
        }

        [NonAction]
        public static List<Choice> GetChoicesOfDict(IEnumerable<KeyValuePair<string, string>> choices, List<string> selection)
        {
            return choices
                  .Where(choice => choice.Value != "<NULL>")
                  .Select<KeyValuePair<string, string>, Choice>(pair => new Choice
                  {
                      Key = pair.Key.Replace("var://", "[LLVar]"),
                      Value = pair.Value,
                      IsSelected = selection.Contains(pair.Key)
                  }
              ).ToList();
        }

        /// <summary>
        /// Recomputes the choices of a dependent parameter after its parent's selection changed on
        /// the client. The new parent selection arrives as one string separated by {-}, so a{-}b
        /// gives [a, b], and a blank string clears it. Both parameters must exist, since First
        /// otherwise throws InvalidOperationException. Multiple-choice parameters are refreshed
        /// with every remaining choice selected.
        /// </summary>
        [HttpGet]
        [ActionName("RefreshReportParameter")]
        public IEnumerable<Choice> RefreshReportParameter(string instanceId, string parameterId, string selection)
        {
            ViewerPrintState state = GetViewerPrintState(instanceId);
            if (state == null)
            {
                // OnNonExistingInstance
                return null;
            }

            state.ViewerOptions.Logger.Debug(LogCategory.WebReportViewerControl, "WebReportViewer({0}): Controller.RefreshReportParameter(rpId: {1})", new object[] { instanceId, parameterId });

            var reportParameters = state.ReportParameters;

            var currentRp = reportParameters.Where(i => i.Guid == parameterId).First();
            var parentRp = reportParameters.Where(i => i.Guid == currentRp.ParentGuid).First();
            if (!string.IsNullOrWhiteSpace(selection))
            {
                parentRp.Selection = selection.Split(new string[] { "{-}" }, StringSplitOptions.None).ToList();
            }
            else
            {
                parentRp.Selection.Clear();
            }

            var currentChoices = UpdateParameters(currentRp, currentRp.MultipleChoice, state.ReportParameters, state.ReportParameterDependencies);

            return GetChoicesOfDict(currentChoices, currentRp.Selection);
        }

        /// <summary>
        /// Filters the choices of rpToRefresh through the dependency tree. With no dependencies, or
        /// none registered for its Guid, it returns the full choice set and leaves the selection
        /// alone. With an empty parent selection, both choices and selection end up empty.
        /// Otherwise the ancestor chain is built from the root down, and the tree stored under
        /// chain[1]'s Guid is narrowed level by level by each ancestor's selection until a list of
        /// allowed keys remains.
        /// </summary>
        private static Dictionary<string, string> UpdateParameters(ReportParameterWithData rpToRefresh, bool selectAll, List<ReportParameterWithData> reportParameters, Dictionary<string, IEnumerable> reportParameterDependencies)
        {
            var currentChoices = rpToRefresh.Choices
                .ToDictionary(k => k.Key, v => v.Value);

            if (reportParameterDependencies != null)
            {
                if (reportParameterDependencies.ContainsKey(rpToRefresh.Guid))
                {
                    var parentRp = reportParameters.Where(i => i.Guid == rpToRefresh.ParentGuid).First();

                    if (parentRp.Selection.Count == 0)
                    {
                        // No parent selection, therefore no current selections.
                        currentChoices.Clear();

                        rpToRefresh.Selection.Clear();
                    }
                    else
                    {
                        // Find RP chain to rpToRefresh
                        var chain = new List<ReportParameterWithData>();
                        chain.Add(rpToRefresh);
                        // Follows ParentGuid links upward, inserting each parent at the front,
                        // until a ParentGuid matches no parameter. chain[0] ends as the root and
                        // the last element is rpToRefresh; for example, Country, Region and City
                        // give [Country, Region, City].
                        while (true)
                        {
                            var rp = reportParameters.Where(i => i.Guid == chain[0].ParentGuid).FirstOrDefault();
                            if (rp == null)
                            {
                                break;
                            }
                            chain.Insert(0, rp);
                        }

                        // chain holds at least the parent and rpToRefresh here, because the parent
                        // lookup above throws otherwise. The tree for the whole chain is
                        // registered under the first dependent parameter below the root.
                        var currentDepends = reportParameterDependencies[chain[1].Guid];
                        for (int rpIndex = 0; rpIndex < chain.Count; rpIndex++)
                        {
                            if (rpIndex != chain.Count - 1)
                            {
                                // Only one root RP
                                IEnumerable filteredDepends;
                                // At each ancestor, only entries matching its selection are kept:
                                // list items for a list, keys for a dictionary. Example: {DE:
                                // [Berlin, Bonn], FR: [Paris]} with selection [DE] keeps {DE:
                                // [Berlin, Bonn]}.
                                if (currentDepends is List<string> dependsList)
                                {
                                    filteredDepends = dependsList.Where(i => chain[rpIndex].Selection.Contains(i)).ToList();
                                }
                                else
                                {
                                    filteredDepends = (currentDepends as Dictionary<string, IEnumerable>).Where(i => chain[rpIndex].Selection.Contains(i.Key)).ToDictionary(i => i.Key, i => i.Value);
                                }

                                // will be either a list or another dictionary, just prepare it to find something in it at the next iteration
                                if (currentDepends is List<string>)
                                {
                                    currentDepends = filteredDepends;
                                }
                                else
                                {
                                    var firstCurrentDepend = (currentDepends as Dictionary<string, IEnumerable>).First();
                                    if (firstCurrentDepend.Value.GetType().IsAssignableFrom(typeof(List<string>)))
                                    {
                                        var currentDependsFlat = new List<string>();
                                        var dic = filteredDepends as Dictionary<string, IEnumerable>;
                                        foreach (var part in dic)
                                        {
                                            var list = part.Value as List<string>;
                                            currentDependsFlat.AddRange(list);
                                        }
                                        currentDepends = currentDependsFlat;
                                    }
                                    else
                                    {
                                        currentDepends = new Dictionary<string, IEnumerable>();

                                        var dic = filteredDepends as Dictionary<string, IEnumerable>;
                                        foreach (var part in dic)
                                        {
                                            var dicValue = part.Value as Dictionary<string, IEnumerable>;
                                            foreach (var part2 in dicValue)
                                            {
                                                var key = part2.Key;
                                                var value = part2.Value;
                                                (currentDepends as Dictionary<string, IEnumerable>).Add(key, value);
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // do actual work
                                currentChoices = rpToRefresh.Choices
                                    .Where(i => (currentDepends as List<string>).Contains(i.Key))
                                    .ToDictionary(i => i.Key, i => i.Value);
                                // If the first selected key is no longer offered, the selection is
                                // cut down to the keys still offered. If nothing survives,
                                // selectAll is forced; for example, selection [Paris] against
                                // choices {Berlin, Bonn} empties and then becomes [Berlin, Bonn].
                                if (currentChoices.Count > 0 && rpToRefresh.Selection.Count > 0 && !currentChoices.Any(i => i.Key == rpToRefresh.Selection[0]))
                                {
                                    rpToRefresh.Selection = rpToRefresh.Selection.Where(i => currentChoices.ContainsKey(i)).ToList();
                                    if (rpToRefresh.Selection.Count == 0)
                                    {
                                        selectAll = true;
                                    }
                                }
                            }
                        }
                    }
                    // With selectAll, the selection becomes every remaining choice key; after an
                    // empty parent selection this is an empty list.
                    if (selectAll)
                        rpToRefresh.Selection = currentChoices.Select(x => x.Key).ToList();
                }
            }

            return currentChoices;
        }

        /// <summary>
        /// Serves an image file from the state's export folder, with headers that forbid caching.
        /// The requested name is resolved against that folder, and the request gets 404 unless the
        /// full path stays inside it. A missing session gives 410.
        /// </summary>
        [HttpGet]
        [ActionName("Picture")]
        public IActionResult GetPicture(string instanceId, string picName)
        {
            ViewerPrintState state = GetViewerPrintState(instanceId);
            if (state == null)
            {
                // OnNonExistingInstance
                return WebControllerHelper.ResultValue(HttpStatusCode.Gone);
            }
            state.ViewerOptions.Logger.Debug(LogCategory.WebReportViewerControl, "WebReportViewer({0}): Controller.GetPicture(picName: {1})", new object[] { instanceId, picName });

            string exportFolder = Path.GetFullPath(state.ExportPath);
            // The trailing separator keeps the prefix test from matching a sibling folder whose
            // name merely starts the same, such as WRV_12 against WRV_1.
            if (!exportFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                exportFolder += Path.DirectorySeparatorChar;
            }

            // Example: folder C:\exp\WRV_1\ and picName ..\WRV_2\a.png resolve to
            // C:\exp\WRV_2\a.png, which fails the prefix test and gets 404.
            string path = Path.GetFullPath(Path.Combine(exportFolder, picName ?? string.Empty));
            if (!path.StartsWith(exportFolder, StringComparison.Ordinal))
            {
                return WebControllerHelper.ResultValue(HttpStatusCode.NotFound);
            }

            IActionResult result = WebControllerHelper.ResultValue(HttpStatusCode.OK);
            WebControllerHelper.AddHeaders(this, result, "Pragma-directive", "no-cache");
            WebControllerHelper.AddHeaders(this, result, "Cache-directive", "no-cache");
            WebControllerHelper.SetCacheControl(this, result, new CacheControlHeaderValue { NoCache = true, NoStore = true, MaxAge = TimeSpan.Zero });
            WebControllerHelper.AddHeaders(this, result, "Pragma", "no-cache");

            FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);

            // The content type is chosen by MimeUtility from the resolved path.
            result = WebControllerHelper.SetStreamContent(result, fs, new MediaTypeHeaderValue(Helper.MimeUtility.GetMimeMapping(path)));
            return result;
        }

        /// <summary>
        /// Turns a page ID into its page number through the top state and returns it as the body
        /// text with content type text/html. A missing session gives 410.
        /// </summary>
        [HttpGet]
        [ActionName("PageIdToNumber")]
        public IActionResult PageIdToNumber(string instanceId, string pageId)
        {
            ViewerPrintState state = GetViewerPrintState(instanceId);
            if (state == null)
            {
                // OnNonExistingInstance
                return WebControllerHelper.ResultValue(HttpStatusCode.Gone);
            }

            IActionResult result = WebControllerHelper.ResultValue(HttpStatusCode.OK);
            result = WebControllerHelper.SetContent(result, state.GetPageNumberById(pageId).ToString());
            WebControllerHelper.SetContentType(this, result, new MediaTypeHeaderValue("text/html"));
            return result;
        }

        #region javascript resource localizer
        /// <summary>
        /// Button captions keep only the text before the first tab and drop every &amp;, then are
        /// HTML-encoded. For example, &amp;Print followed by a tab and Ctrl+P gives Print.
        /// </summary>
        internal static string GetTranslatedStringFromButton(string instanceId, uint stringRessourceID)
        {
            return GetTranslatedStringFromButton(instanceId, stringRessourceID, "\t", "&");
        }

        internal static string GetTranslatedStringFromButton(string instanceId, uint stringRessourceID, string splitString, string removeString)
        {
            ViewerPrintState state = GetViewerPrintState(instanceId);
            var unsplittedValue = state.GetTranslatedString(stringRessourceID);

            return HttpUtility.HtmlEncode(unsplittedValue.Split(new string[] { splitString }, StringSplitOptions.None)[0].Replace(removeString, ""));
        }

        /// <summary>
        /// Translated string in the session's language, encoded for a JavaScript string literal
        /// when asked and for HTML otherwise. Every helper in this region reads the top state, so
        /// each one needs a live session.
        /// </summary>
        internal static string GetTranslatedString(string instanceId, uint stringRessourceID, bool javaScriptEncode = false)
        {
            ViewerPrintState state = GetViewerPrintState(instanceId);

            if (javaScriptEncode)
                return HttpUtility.JavaScriptStringEncode(state.GetTranslatedString(stringRessourceID));

            return HttpUtility.HtmlEncode(state.GetTranslatedString(stringRessourceID));
        }

        internal static KeyValuePair<string, string> GetLanguage(string instanceId)
        {
            ViewerPrintState state = GetViewerPrintState(instanceId);

            return state.LlLanguagei18n;
        }

        /// <summary>
        /// Formats offered by the top state; GetExportTargets builds its default links from this
        /// list.
        /// </summary>
        internal static ReadOnlyCollection<string> GetSupportedExportFormats(string instanceId)
        {
            ViewerPrintState state = GetViewerPrintState(instanceId);
            return state.SupportedExportFormats;
        }
        #endregion
    }
}
