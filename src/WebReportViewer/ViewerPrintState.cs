/*
 * Keeps the print state of one web report viewer instance. It gets ListLabel instances from the
 * viewer options' provider delegate, runs print and export jobs on background threads, and records
 * each exported page's file in a page map that request threads wait on. TriggerPrint and
 * StartExportAndWaitForPage start a job and then block in WaitForPage until the wanted page
 * exists, the job ends or an error is recorded; the page and parameter callbacks signal the shared
 * AutoResetEvent. A history stack of page and drilldown states lets callers step back, swapping in
 * the saved page map and report parameters. Dispose aborts the job, waits for running threads and
 * exports, deletes the export folder and closes the wait handles.
 */
using evrilix.Reporting.Dom;
using evrilix.Reporting.Web.Helper;
using evrilix.Reporting.Web.Html5Viewer;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace evrilix.Reporting.Web.WebReportViewer
{
    /// <summary>
    /// Owns three wait handles and two worker threads (print and export); several fields are
    /// written by those threads and read by request threads, so reads of _ll always go through a
    /// local copy.
    /// </summary>
    internal class ViewerPrintState : IDisposable
    {
        [DebuggerDisplay("Data: {Data} , HistoryType: {HistoryType}, PageNumber: {PageNumber}")]
        internal class HistoryItem
        {
            public string Data { get; set; }
            public ConcurrentDictionary<int, string> PageLinks { get; set; }
            public HistoryItemType HistoryType { get; set; }
            public int PageNumber { get; set; }
            public Dictionary<string, IEnumerable> ReportParameterDependencies { get; set; }
            public List<ReportParameterWithData> ReportParameters { get; set; }
        }

        /// <summary>
        /// Drilldown items switch ExportPath to a subfolder and are never pushed onto the stack by
        /// HistoryPush; Page items only update the current state's page number.
        /// </summary>
        internal enum HistoryItemType
        {
            Drilldown,
            Page
        }

        /// <summary>
        /// 3 * 60 * 60 * 1000 = 10,800,000 ms; used as the timeout for the export thread's cleanup
        /// wait and for the thread joins in Dispose.
        /// </summary>
        private const int _timeBeforeCleanup = 3 * 60 * 60 * 1000; // 3 hours
        /// <summary>
        /// Passed as the target to TriggerPrint, as the extension name for the LlXSetParameter
        /// calls, and as the Export.CustomTarget value of the XHTML export.
        /// </summary>
        private const string _html5ExportTarget = "HTML5";
        /// <summary>
        /// Name of the full report inside ExportPath; GetPagePath(-1) returns it and
        /// GetFullReportPath swaps its extension per export target.
        /// </summary>
        private const string _fullReportFileName = "report.html";

        /// <summary>
        /// Guards _exportingToFile and serves as the monitor through which Dispose waits for a
        /// running TriggerExport.
        /// </summary>
        private readonly object _exportLocker = new object();

        /// <summary>
        /// Cleared by every GetNewInstance so that user parameters are written into each new job
        /// exactly once, in ReportParametersCollected.
        /// </summary>
        private bool _areReportParamsSet = false;
        /// <summary>
        /// True while a waiter wants the whole report (page -1); PageExportFinished then never
        /// signals, so only the job's end releases the wait.
        /// </summary>
        private bool _waitFull = false;
        /// <summary>
        /// Lowest page number that makes PageExportFinished wake the waiter.
        /// </summary>
        private int _neededPage = 0;
        /// <summary>
        /// Used by TriggerPrint in place of a data value of "undefined".
        /// </summary>
        private string _lastTriggerPrintID;
        private string _exportPath;
        private Dictionary<string, string> _reportParamsBackup;

        /// <summary>
        /// States below _currentState; HistoryPop restores from here.
        /// </summary>
        private readonly ConcurrentStack<HistoryItem> _history = new ConcurrentStack<HistoryItem>();
        /// <summary>
        /// State objects that ListLabel saves and restores by StateId; it lives on this object, so
        /// a later job with a fresh ListLabel instance can restore what an earlier job saved.
        /// </summary>
        private readonly ConcurrentDictionary<string, object> _llState = new ConcurrentDictionary<string, object>();
        /// <summary>
        /// Page number to exported file name for the current state; a drilldown replaces the map
        /// instead of clearing it, so the parent's map held in its history item stays intact.
        /// </summary>
        private ConcurrentDictionary<int, string> _pageLinks = new ConcurrentDictionary<int, string>();
        private readonly ConcurrentDictionary<string, string> _userReportParameters = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// Starts set; the export thread resets it while it runs and sets it when done, and
        /// non-drilldown TriggerPrint calls and Dispose wait on it.
        /// </summary>
        private readonly ManualResetEvent _exportFinishedWaitHandle = new ManualResetEvent(true);
        /// <summary>
        /// Woken by each page at or past _neededPage, by a parameter error and by each job's end;
        /// WaitForPage blocks on it.
        /// </summary>
        private readonly AutoResetEvent _waitForNeededPageWaitHandle = new AutoResetEvent(false);
        /// <summary>
        /// Keeps the export thread, with its ListLabel instance, alive after the export until
        /// Dispose or a failure sets it or the three-hour timeout passes.
        /// </summary>
        private readonly AutoResetEvent _closeMainListLabelWaitHandle = new AutoResetEvent(false);
        /// <summary>
        /// The shown state; it is not on _history itself.
        /// </summary>
        private HistoryItem _currentState;
        /// <summary>
        /// Instance of the running job, set and cleared by the worker threads; Abort and IsPrinting
        /// read it.
        /// </summary>
        private ListLabel _ll;
        private Thread _printingThread;
        private Thread _exportThread;
        private bool _exportingToFile = false;
        private IReportParameterRenderer _reportParamRenderer;
        private Dictionary<uint, string> _localizedStrings;

        /// <summary>
        /// Set by the export thread from its instance's handle and passed to ListLabel's
        /// TriggerPrint in later print and file export jobs.
        /// </summary>
        public int LlHandle { get; private set; }
        public Dictionary<string, IEnumerable> ReportParameterDependencies { get; private set; }
        public List<ReportParameterWithData> ReportParameters { get; private set; }
        public bool ExportFinished { get; private set; }
        public string ProjectName { get; private set; }
        public string InstanceId { get; private set; }
        public string InstanceIdDrillDown { get; private set; }
        public string ErrorMessage { get; private set; }
        public string ErrorMessageClient { get; private set; }
        public ReadOnlyCollection<string> SupportedExportFormats { get; private set; }
        public KeyValuePair<string, string> LlLanguagei18n { get; private set; }
        public object PrintLocker { get; private set; }
        public bool GlobalAborted { get; private set; }
        public bool PrintAborted { get; private set; }
        public WebReportViewerSessionOptions ViewerOptions { get; private set; }
        public string CurrentBackendUrl { get; private set; }

        public IReportParameterRenderer ReportParameterRenderer => _reportParamRenderer;

        internal ListLabel ListLabelInstance { get; private set; }

        /// <summary>
        /// Builds the backend URL, e.g. subUrlPath "/app" gives "/app/&lt;RoutePrefix&gt;/", while
        /// null, "" or "/" give "/&lt;RoutePrefix&gt;/"; the Length &gt; 1 test keeps "/" from
        /// yielding a double slash.
        /// </summary>
        public ViewerPrintState(string projectName, string instanceId, string instanceIdDrillDown, WebReportViewerSessionOptions viewerOptions, string subUrlPath)
        {
            viewerOptions.Logger.Debug(LogCategory.Viewer, "WebReportViewer({0}): ViewerPrintState.ctor(report: '{1}', drilldownInstance: {2})", instanceId, projectName, instanceIdDrillDown);

            PrintLocker = new object();
            InstanceId = instanceId;
            InstanceIdDrillDown = instanceIdDrillDown;
            ProjectName = projectName;
            ViewerOptions = viewerOptions;
            var backendUrl = string.Empty;

            if (!string.IsNullOrEmpty(subUrlPath) && subUrlPath.Length > 1)
            {
                backendUrl = subUrlPath + "/" + WebReportViewerConfig.RoutePrefix + "/";
            }
            else
            {
                backendUrl = "/" + WebReportViewerConfig.RoutePrefix + "/";
            }

            CurrentBackendUrl = backendUrl;
            // Only reads settings (formats, ExportPath, language, strings and the parameter
            // renderer) and returns null; no job instance is kept.
            GetNewInstance(true);
        }

        internal ViewerPrintState(ViewerPrintState printState, string instanceId, string instanceIdDrillDown) : this(printState.ProjectName, instanceId, instanceIdDrillDown, printState.ViewerOptions, printState.CurrentBackendUrl)
        {
            // A drilldown instance reuses the parent's handle, so its TriggerPrint calls run
            // against the parent's export.
            LlHandle = printState.LlHandle;
            // The parent's backend URL already holds the route prefix, so it is taken as it is.
            CurrentBackendUrl = printState.CurrentBackendUrl;
        }

        /// <summary>
        /// Aborts the running instance.
        /// </summary>
        public void Abort()
        {
            // Copied to a local because the worker's finally block sets _ll to null at any time;
            // the copy cannot turn null between the check and the call.
            var ll = _ll;
            if (ll != null)
            {
                ViewerOptions.Logger.Debug(LogCategory.Viewer, "WebReportViewer({0}): Aborting running LL job.", InstanceId);
                ll.Core.LlPrintAbort();
            }
        }

        /// <summary>
        /// Returns a new LL instance with initial html5 settings.
        /// </summary>
        /// <returns></returns>
        private ListLabel GetNewInstance(bool init = false)
        {
            // Each new instance starts with user parameters not yet applied, so
            // ReportParametersCollected writes them into this job.
            _areReportParamsSet = false;
            ViewerOptions.Logger.Debug(LogCategory.Viewer, "WebReportViewer({0}): >ViewerPrintState.GetNewInstance(init: {1})", InstanceId, init);

            var printEventArgs = new ProvideListLabelEventArgs(ProjectName, InstanceId, ViewerOptions.CustomData, ViewerOptions.ClientCustomData, ViewerOptions.Logger, init);
            // The delegate supplies NewInstance and ExportPath in the event args.
            ViewerOptions.OnProvideListLabelDelegate(null, printEventArgs);

            if (init)
            {
                // Upper-cased and split on ';', e.g. "pdf;xlsx" gives ["PDF", "XLSX"]; the next
                // line keeps the ExportHelper formats found there, in ExportHelper's order.
                string[] vecFormats = printEventArgs.NewInstance.Core.LlGetOptionString(LlOptionString.SupportedPrintFormats).ToUpperInvariant().Split(';');

                SupportedExportFormats = ExportHelper.ExportFormats.Where(x => vecFormats.Contains(x)).ToList().AsReadOnly();
                // Sets the base folder: the provider's export path plus the drilldown ID if
                // present, else the instance ID; the getter then adds the current drilldown
                // folder.
                ExportPath = Path.Combine(printEventArgs.ExportPath, (InstanceIdDrillDown ?? InstanceId));

                /*IR2389 needed for reportparameters via resourcestrings*/
                LlLanguage llLanguage = (LlLanguage)(printEventArgs.NewInstance.Core.LlGetOption(LlOption.ActiveUiLanguage).ToInt32());
                LlLanguagei18n = ReportParametersHelper.GetLanguagei18n(llLanguage, ViewerOptions.ReportParameterDateFormatCulture);

                // Must run before the renderer is built, because GetTranslatedString reads
                // _localizedStrings and would otherwise return placeholder text.
                LoadStringResources(printEventArgs.NewInstance);
                _reportParamRenderer = new Html5Viewer.DefaultReportParameterRenderer(
                    new Html5ViewerOptions(),
                                LlLanguagei18n.Key,
                                ReportParametersHelper.GetDatePattern(llLanguage, ViewerOptions.ReportParameterDateFormatCulture),
                                GetTranslatedString(16121u), // ToolbarTooltipTabClose
                                GetTranslatedString(33164u), // ToolbarTooltipButtonSubmit
                                GetTranslatedString(33167u), // ToolbarTooltipCheckboxTrue
                                GetTranslatedString(33168u), // ToolbarTooltipCheckboxFalse
                                GetTranslatedString(33169u), // ToolbarTooltipDropdownAll
                                GetTranslatedString(16118u), // LL00016118_REPORT_PREVIEW_CLOSE
                                GetTranslatedString(802u),
                                GetTranslatedString(803u),
                                GetTranslatedString(800u),
                                GetTranslatedString(801u)
                        );


                // The setup instance is only read from, so it is disposed here and the constructor
                // gets null.
                printEventArgs.NewInstance.Dispose();
                return null;
            }
            else
            {
                // ExportPath includes the current drilldown folder, so a drilldown job gets its
                // own subfolder.
                Directory.CreateDirectory(ExportPath);

                printEventArgs.NewInstance.PageExportFinished += LlInstance_PageExportFinished;

                printEventArgs.NewInstance.Core.LlSetOption(LlOption.Intermediate, 1);
                printEventArgs.NewInstance.Core.LlSetOption(LlOption.AutoSqlTransaction, 1);
                printEventArgs.NewInstance.Core.LlSetOption(LlOption.MaxIterations, ViewerOptions.MaxIterations);

                printEventArgs.NewInstance.Core.LlXSetParameter(LlExtensionType.Export, _html5ExportTarget, "XHTML.ToolbarType", "0"); // Uniform
                // Picture URLs point at the backend's Picture route for this instance; tst is
                // seconds since the Unix epoch times 100000, e.g. 1.5 s gives 150000, so each new
                // instance yields different picture URLs.
                printEventArgs.NewInstance.Core.LlXSetParameter(LlExtensionType.Export, _html5ExportTarget, "HTML5.PicturePrefix", CurrentBackendUrl + "Picture?instanceId=" + InstanceId + "&tst=" + ((DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds) * 100000d).ToString() + "&picName=");

                printEventArgs.NewInstance.ReportParametersCollected += LlInstance_ReportParametersCollected;
                printEventArgs.NewInstance.ReportParametersCollectionFinished += LlInstance_ReportParametersCollectionFinished;

                printEventArgs.NewInstance.SaveReportStateItem += LlInstance_SaveReportStateItem;
                printEventArgs.NewInstance.RestoreReportStateItem += LlInstance_RestoreReportStateItem;
                // A job counts as finished only when no error message was recorded during it.
                printEventArgs.NewInstance.PrintingFinished += (c, d) => { ExportFinished = string.IsNullOrWhiteSpace(ErrorMessage); };

                // Appends HTML5 so the viewer's own target is accepted besides the formats read at
                // startup.
                printEventArgs.NewInstance.Core.LlSetOptionString(LlOptionString.SupportedPrintFormats, string.Join(";", SupportedExportFormats) + ";HTML5");
                ViewerOptions.Logger.Debug(LogCategory.Viewer, "WebReportViewer({0}): <ViewerPrintState.GetNewInstance()  --->  LL Handle: {1}", InstanceId, printEventArgs.NewInstance.Core.Handle.ToString());

                // Remains set after the job's using block disposes the instance.
                ListLabelInstance = printEventArgs.NewInstance;
                return printEventArgs.NewInstance;
            }
        }

        /// <summary>
        /// Skips while user parameters are still to be applied; ReportParametersCollected writes
        /// them and triggers a new search, and the lists are taken on a later pass.
        /// </summary>
        private void LlInstance_ReportParametersCollectionFinished(object sender, ReportParametersCollectedEventArgs e)
        {
            // we already did this
            if (!_userReportParameters.IsEmpty && !_areReportParamsSet)
            {
                return;
            }
            // The ?? keeps the first lists collected; they are only replaced after HistoryPush
            // sets them to null or HistoryPop restores saved ones.
            ReportParameters = ReportParameters ?? e.ReportParameters;
            ReportParameterDependencies = ReportParameterDependencies ?? e.ReportParameterDependencies;
        }

        public string ExportPath
        {
            get
            {
                // E.g. base "exp\abc" with a current drilldown state whose Data is "x_1" gives
                // "exp\abc\x_1".
                if (_currentState != null && _currentState.HistoryType == HistoryItemType.Drilldown)
                {
                    return Path.Combine(_exportPath, _currentState.Data);
                }
                else
                {
                    return _exportPath;
                }
            }
            private set
            {
                _exportPath = value;
            }
        }

        /// <summary>
        /// Blocks the request thread until the given page has been exported, the job stops, or a
        /// parameter error is recorded; -1 means wait for the whole report.
        /// </summary>
        private void WaitForPage(int pageNumber)
        {
            ViewerOptions.Logger.Debug(LogCategory.Viewer, "WebReportViewer({0}): >ViewerPrintState.WaitForPage(page: {1})", InstanceId, pageNumber);

            // Export finished already. Do not wait.
            if (ExportFinished)
            {
                ViewerOptions.Logger.Debug(LogCategory.Viewer, "WebReportViewer({0}): <ViewerPrintState.WaitForPage(page: {1})  -->  ExportFinished=true", InstanceId, pageNumber);
                return;
            }
            // Stored in a field because PageExportFinished runs on the print thread and reads it
            // to decide whether to signal.
            _waitFull = (pageNumber == -1);

            if (!_waitFull)
            {
                // A page already exported needs no wait.
                if (_pageLinks.ContainsKey(pageNumber))
                {
                    ViewerOptions.Logger.Debug(LogCategory.Viewer, "WebReportViewer({0}): <ViewerPrintState.WaitForPage(page: {1})  -->   found in _pageLinks, returning.", InstanceId, pageNumber);
                    return;
                }
                _neededPage = pageNumber;
            }

            ViewerOptions.Logger.Debug(LogCategory.Viewer, "WebReportViewer({0}): ViewerPrintState._neededPage = {2}, waiting for page...", InstanceId, pageNumber, _neededPage);
            // AutoResetEvent: exactly one waiter is released per Set, so only one WaitForPage call
            // should be waiting at a time. A Set left by a page that no request waited for releases
            // the wait early, so it goes on while the job prints and has not reached the page.
            do
                _waitForNeededPageWaitHandle.WaitOne();
            while (!_waitFull && IsPrinting() && !_pageLinks.Keys.Any(page => page >= pageNumber));
            ViewerOptions.Logger.Debug(LogCategory.Viewer, "WebReportViewer({0}): <ViewerPrintState.WaitForPage(page: {1}) -->  waiting is over.", InstanceId, pageNumber, _neededPage);
        }

        private void LlInstance_RestoreReportStateItem(object sender, ReportStateItemEventArgs e)
        {
            // Leaves StateObject untouched when nothing was saved under that ID.
            if (_llState.TryGetValue(e.StateId, out var stateObject))
            {
                e.StateObject = stateObject;
            }
        }

        private void LlInstance_SaveReportStateItem(object sender, ReportStateItemEventArgs e)
        {
            // Overwrites an existing entry and adds a new one otherwise, so the latest saved
            // object wins.
            if (_llState.ContainsKey(e.StateId))
            {
                _llState[e.StateId] = e.StateObject;
            }
            else
            {
                _llState.TryAdd(e.StateId, e.StateObject);
            }
        }

        private void LlInstance_PageExportFinished(object sender, PageExportFinishedEventArgs e)
        {
            ViewerOptions.Logger.Debug(LogCategory.Viewer, "WebReportViewer({0}): >ViewerPrintState.LlInstance_PageExportFinished() [_waitFull: {1}, e.Page: {2}, _neededPage: {3}]", InstanceId, _waitFull, e.Page, _neededPage);
            // Recorded before signalling, so a woken waiter finds the page in the map.
            _pageLinks[e.Page] = e.FileName;

            // E.g. with _neededPage 3, pages 1 and 2 only record their files and page 3 sets the
            // event; later pages set it too, since they are also at or past 3.
            if (!_waitFull && e.Page >= _neededPage)
            {
                ViewerOptions.Logger.Debug(LogCategory.Viewer, "WebReportViewer({0}): ViewerPrintState: Setting _waitForNeededPageWaitHandle at page {1}.", InstanceId, e.Page);
                _waitForNeededPageWaitHandle.Set();
            }

            ViewerOptions.Logger.Debug(LogCategory.Viewer, "WebReportViewer({0}): <ViewerPrintState.LlInstance_PageExportFinished()", InstanceId);
        }

        private void LlInstance_ReportParametersCollected(object sender, ReportParametersCollectedEventArgs e)
        {
            // Kept so a later TriggerPrint with data "undefined" can reuse this ID.
            _lastTriggerPrintID = e.TriggerPrintID;

            //If we found a set of report parameters, overwrite all instead of just the ones that we know
            if (!_userReportParameters.IsEmpty && !_areReportParamsSet)
            {
                // Set report params from user
                using (var projects = new ProjectList(_ll))
                {
                    projects.GetFromParent();
                    foreach (var item in projects.ReportParameters)
                    {
                        foreach (var reportParam in _userReportParameters)
                        {
                            if (item.Id.Trim(new char[] { '{', '}' }) == reportParam.Key)
                            {
                                item.CurrentContents = reportParam.Value;
                                break;
                            }
                        }
                    }
                }
                _areReportParamsSet = true;
                e.ReturnType = ReportParametersCollectedReturnType.ReSearchReportParameters;
            }
            else if (e.ReturnType != ReportParametersCollectedReturnType.ReSearchReportParameters)
            {
                // Takes the latest error texts on every pass, so an empty error clears an earlier
                // one.
                ErrorMessage = e.NeedDataError;
                ErrorMessageClient = e.ParameterToErrorTextMapping;

                if (!string.IsNullOrWhiteSpace(ErrorMessage))
                {
                    // Line breaks become HTML breaks; the event wakes the waiter so the request
                    // returns with the error, and the job is cancelled.
                    ErrorMessage = ErrorMessage.Replace("\n", "</br>");
                    _waitForNeededPageWaitHandle.Set();
                    e.ReturnType = ReportParametersCollectedReturnType.CancelPreviewOrExport;
                }

                ReportParameters = ReportParameters ?? e.ReportParameters;
                ReportParameterDependencies = ReportParameterDependencies ?? e.ReportParameterDependencies;
            }
        }

        /// <summary>
        /// Prints data (a drilldown ID or a trigger ID) into HTML5 pages on a new thread and
        /// returns after the page pageNum is available; returns false when the state is being
        /// disposed or the job was aborted without an error message.
        /// </summary>
        public bool TriggerPrint(string data, bool isDrillDown, int pageNum, int flags)
        {
            ViewerOptions.Logger.Debug(LogCategory.Viewer, "WebReportViewer({0}): >ViewerPrintState.TriggerPrint(data: {1}, isDrilldown: {2}, pageNum: {3}, flags: {4})", InstanceId, data, isDrillDown, pageNum, flags);

            if (isDrillDown)
            {
                // A drilldown does not wait for the export handle; setting it lets other waiters
                // on it continue too.
                _exportFinishedWaitHandle.Set();
            }
            else
            {
                // We only want one call to LL's TriggerPrint at a time. Wait for the current job to finish.
                _exportFinishedWaitHandle.WaitOne();
            }

            if (_printingThread != null)
            {
                // Only one print thread per state: the previous one must end first, and Dispose's
                // GlobalAborted is checked after it has.
                _printingThread.Join();

                if (GlobalAborted)
                {
                    ViewerOptions.Logger.Debug(LogCategory.Viewer, "WebReportViewer({0}): <ViewerPrintState.TriggerPrint() --->  GlobalAborted", InstanceId);
                    return false;
                }
            }

            // Clears a signal left by an earlier job, so WaitForPage cannot return on it.
            _waitForNeededPageWaitHandle.Reset();
            // Set on the print thread; the value returned is whatever it holds when WaitForPage
            // returns.
            var printAborted = false;

            if (data == "undefined")
            {
                data = _lastTriggerPrintID;
            }

            ExportFinished = false;

            if (isDrillDown)
            {
                // E.g. "a:b/c" becomes folder "a_b_c".
                var drillDownFolder = GetDrillDownFolderName(data);

                // Pushed before the new map is created, so HistoryPush stores the parent's map in
                // the current state.
                HistoryPush(drillDownFolder, HistoryItemType.Drilldown, pageNum);
                _pageLinks = new ConcurrentDictionary<int, string>();
            }
            else if (pageNum != -1)
            {
                // A page request with a number restarts from an empty map and folder; pageNum -1
                // keeps both.
                _pageLinks.Clear();
                ClearCurrentResults();
            }

            _printingThread = new Thread(() =>
            {
                try
                {
                    using (var ll = GetNewInstance())
                    {
                        try
                        {
                            ViewerOptions.Logger.Debug(LogCategory.Viewer, "WebReportViewer({0}): ViewerPrintState.TriggerPrint():  Calling LL.TriggerPrint in child thread.", InstanceId);
                            _ll = ll;
                            ll.ForceSingleThread = true;
                            ll.TriggerPrint(LlHandle, data, _html5ExportTarget, ExportPath, _fullReportFileName, flags);
                        }
                        catch (LL_User_Aborted_Exception)
                        {
                            // An abort while an error message is recorded is not reported as
                            // aborted, so the caller returns and shows the error instead.
                            printAborted = string.IsNullOrWhiteSpace(ErrorMessage);
                        }
                        finally
                        {
                            _ll = null;
                            // Runs on every ending, so a waiting request thread always wakes when
                            // the job stops.
                            _waitForNeededPageWaitHandle.Set();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors from creating the instance or printing end the thread quietly;
                    // callers see them only through ErrorMessage.
                    ErrorMessage = ex.Message;
                    ViewerOptions.Logger.Error(LogCategory.Viewer, "WebReportViewer.ViewerPrintState[{0}].TriggerPrint()   -->  Error: {1}", InstanceId, ex.ToString());
                }
            });
            _printingThread.IsBackground = true;
            _printingThread.Start();
            WaitForPage(pageNum);

            ViewerOptions.Logger.Debug(LogCategory.Viewer, "WebReportViewer({0}): <ViewerPrintState.TriggerPrint()   -->  printAborted: {1}", InstanceId, printAborted);
            return !printAborted;
        }

        /// <summary>
        /// Turns drilldown data into a folder name: ':' and every character invalid in file names
        /// become '_', and a name of only dots such as ".." becomes "__" so it cannot name the same
        /// or the parent folder; an empty string stays empty.
        /// </summary>
        private static string GetDrillDownFolderName(string data)
        {
            var folder = data.Replace(":", "_");
            foreach (var c in Path.GetInvalidFileNameChars())
            {
                folder = folder.Replace(c, '_');
            }
            if (folder.Length > 0 && folder.Trim('.').Length == 0)
            {
                folder = folder.Replace('.', '_');
            }
            return folder;
        }

        /// <summary>
        /// Runs the full export into ExportPath on its own thread, unless a job already prints,
        /// then waits for page waitForPageNum; an export that already finished returns true at
        /// once.
        /// </summary>
        public bool StartExportAndWaitForPage(int waitForPageNum)
        {
            if (ExportFinished)
            {
                return true;
            }

            ViewerOptions.Logger.Debug(LogCategory.Viewer, "WebReportViewer({0}): >ViewerPrintState.StartExportAndWaitForPage(waitForPageNum: {1})", InstanceId, waitForPageNum);

            var printAborted = false;
            Exception exportException = null;
            if (!IsPrinting())
            {
                // From here until the thread ends, non-drilldown TriggerPrint calls and Dispose
                // block on this handle.
                _exportFinishedWaitHandle.Reset();

                _pageLinks.Clear();
                ClearCurrentResults();

                _exportThread = new Thread(() =>
                {
                    try
                    {
                        using (var ll = GetNewInstance())
                        {
                            try
                            {
                                _ll = ll;
                                var exportFilePath = Path.Combine(ExportPath, _fullReportFileName);
                                // Falls back to the viewer's project name when the provider left
                                // no project file set.
                                if (string.IsNullOrEmpty(ll.AutoProjectFile))
                                {
                                    ll.AutoProjectFile = ProjectName;
                                }
                                var exportConfig = new ExportConfiguration(LlExportTarget.XHTML, exportFilePath, ll.AutoProjectFile);
                                exportConfig.ShowResult = false;
                                exportConfig.BoxType = LlBoxType.Frame;
                                exportConfig.ExportOptions.Add("Export.CustomTarget", _html5ExportTarget);
                                exportConfig.ExportOptions.Add(LlExportOption.ExportQuality, "300");
                                if (ViewerOptions.UseOriginalURLsForImages)
                                {
                                    exportConfig.ExportOptions.Add("XHTML.UseOriginalURLsForImages", "1");
                                }
                                // Stored so later print and file export jobs run against this
                                // export's handle.
                                this.LlHandle = ll.Core.Handle;
                                ll.Export(exportConfig);
                            }
                            catch (LL_User_Aborted_Exception)
                            {
                                ViewerOptions.Logger.Debug(LogCategory.Viewer, "WebReportViewer({0}): ViewerPrintState.StartExportAndWaitForPage() was aborted", InstanceId);
                                printAborted = true;
                                PrintAborted = true;
                            }
                            catch (Exception exc)
                            {
                                // Captured for the request thread, then rethrown so the outer
                                // catch logs it and records ErrorMessage.
                                exportException = exc;
                                throw;
                            }
                            finally
                            {
                                // Both handles are set before the long cleanup wait below, so
                                // waiters are released as soon as the export ends.
                                _waitForNeededPageWaitHandle.Set();
                                _exportFinishedWaitHandle.Set();

                                if (exportException != null)
                                {
                                    ViewerOptions.Logger.Debug(LogCategory.Viewer, "Aborting StartExportAndWaitForPage of Instance " + InstanceId + " due to exception");
                                    // Later TriggerPrint calls then return false and TriggerExport
                                    // returns at once; the close handle is set so nothing waits
                                    // for this thread.
                                    GlobalAborted = true;
                                    _closeMainListLabelWaitHandle.Set();
                                }
                                else
                                {
                                    // Free resources after 3 hours or if the session for this export ends.
                                    _closeMainListLabelWaitHandle.WaitOne(_timeBeforeCleanup);
                                }
                                // Cleared only after the wait, so during that time the instance,
                                // and the handle held in LlHandle, remain undisposed.
                                _ll = null;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ViewerOptions.Logger.Error(LogCategory.Viewer, "WebReportViewer.ViewerPrintState[{0}].StartExportAndWaitForPage() --->  Error: {1}", InstanceId, ex.ToString());
                        ErrorMessage = ex.Message;

                        _waitForNeededPageWaitHandle.Set();
                        _exportFinishedWaitHandle.Set();
                    }
                    finally
                    {
                        // Cleared so Dispose does not join a thread that has ended.
                        _exportThread = null;
                    }
                });
                _exportThread.IsBackground = true;
                _exportThread.Start();
            }
            WaitForPage(waitForPageNum);
            // The catch assigns exportException before the finally sets the wait handle, so a
            // waiter released by that Set sees it here.
            if (exportException != null)
            {
                ViewerOptions.Logger.Error(LogCategory.Viewer, "WebReportViewer({0}): ViewerPrintState.StartExportAndWaitForPage() failed: {1}", InstanceId, exportException);
                throw exportException;
            }

            ViewerOptions.Logger.Debug(LogCategory.Viewer, "WebReportViewer({0}): <ViewerPrintState.StartExportAndWaitForPage(waitForPageNum: {1})  --->  printAborted: {2}", InstanceId, waitForPageNum, printAborted);
            return !printAborted;
        }

        /// <summary>
        /// -1 gives the full report path; an unexported page throws in the indexer, is logged and
        /// yields "".
        /// </summary>
        public string GetPagePath(int pageNum)
        {
            if (pageNum == -1)
            {
                return Path.Combine(ExportPath, _fullReportFileName);
            }

            ViewerOptions.Logger.Debug(LogCategory.Viewer, "WebReportViewer({0}): >ViewerPrintState.GetPagePath(pageNum: {1})", InstanceId, pageNum);

            var pagePath = "";
            try
            {
                pagePath = _pageLinks[pageNum];
            }
            catch (Exception exc)
            {
                ViewerOptions.Logger.Debug(LogCategory.Viewer, "WebReportViewer({0}): ViewerPrintState.GetPagePath exception: {1}", InstanceId, exc.Message);
            }

            ViewerOptions.Logger.Debug(LogCategory.Viewer, "WebReportViewer({0}): <ViewerPrintState.GetPagePath(pageNum: {1})   ---> {2}", InstanceId, pageNum, pagePath);
            return pagePath;
        }

        public int GetPageNumberById(string pageId)
        {
            IEnumerable<KeyValuePair<int, string>> pages;
            while (true)
            {
                // Matches the file name without extension, e.g. the value "page_3.html" matches ID
                // "page_3"; the query is deferred, so each Any and First reads the map anew.
                pages = _pageLinks.Where(i => Path.GetFileNameWithoutExtension(i.Value) == pageId);
                if (pages.Any() || !IsPrinting())
                {
                    break;
                }
                // Polls every 500 ms until the page has been rendered or no job prints any more;
                // an ID that never appeared then fails in First().
                System.Threading.Thread.Sleep(500);
            }
            return pages.First().Key;
        }

        /// <summary>
        /// Deletes the current ExportPath recursively, which is the drilldown subfolder while a
        /// drilldown state is current; an IOException, e.g. from a file still in use, is followed
        /// by a 500 ms pause, for at most five attempts.
        /// </summary>
        private void ClearCurrentResults()
        {
            ViewerOptions.Logger.Debug(LogCategory.Viewer, "WebReportViewer({0}): >ViewerPrintState.ClearCurrentResults()", InstanceId);

            // Delete current instance's export folder.
            if (Directory.Exists(ExportPath))
            {
                int maxAttempts = 5;
                for (int attempt = 0; attempt < maxAttempts; attempt++)
                {
                    try
                    {
                        Directory.Delete(ExportPath, true);
                    }
                    catch (System.IO.IOException)
                    {
                        if (attempt < maxAttempts)
                        {
                            System.Threading.Thread.Sleep(500);
                            continue;
                        }
                        else
                        {
                            throw;
                        }
                    }
                    break;
                }
            }
            ViewerOptions.Logger.Debug(LogCategory.Viewer, "WebReportViewer({0}): <ViewerPrintState.ClearCurrentResults()", InstanceId);
        }

        public List<ReportParameterError> SetReportParameters(Dictionary<string, string> reportParams)
        {
            // Compared by reference: a new dictionary counts as a change even with the same
            // contents, and clears ExportFinished so the next StartExportAndWaitForPage exports
            // again.
            if (_reportParamsBackup != reportParams)
            {
                _reportParamsBackup = reportParams;
                ExportFinished = false; //set report params again
            }
            // Fills _userReportParameters, which ReportParametersCollected writes into the next
            // job, and returns the errors found.
            return ReportParametersHelper.SetReportParameters(reportParams, _userReportParameters, ReportParameters, _reportParamRenderer);
        }

        /// <summary>
        /// Drilldown states never go onto the stack here; a page state does, so it can be restored
        /// after a drilldown.
        /// </summary>
        public void HistoryPushCurrentState()
        {
            if (_currentState != null && _currentState.HistoryType != HistoryItemType.Drilldown)
            {
                _history.Push(_currentState);
            }
        }

        /// <summary>
        /// Records a navigation step: a Page step only updates the current page number, a Drilldown
        /// step saves the parent's parameters and page map into the current state, and the current
        /// state is pushed only for non-drilldown items.
        /// </summary>
        public void HistoryPush(string data, HistoryItemType type, int pageNum)
        {
            ViewerOptions.Logger.Debug(LogCategory.Viewer, "WebReportViewer({0}): >ViewerPrintState.HistoryPush(data: {1}, type: {2}, pageNum: {3})", InstanceId, data, type, pageNum);
            if (type == HistoryItemType.Page && _currentState != null)
            {
                _currentState.PageNumber = pageNum;
                return;
            }

            var item = new HistoryItem()
            {
                Data = data,
                HistoryType = type,
                PageNumber = pageNum
            };

            // Skipped while an error is recorded, so a failed state is neither saved nor pushed.
            if (_currentState != null && string.IsNullOrWhiteSpace(ErrorMessage))
            {
                if (item.HistoryType == HistoryItemType.Drilldown)
                {
                    if (ReportParameters != null)
                    {
                        // Copies go into the parent state; the live lists are then nulled so the
                        // drilldown job's callbacks fill them through their ?? assignments.
                        _currentState.ReportParameters = new List<ReportParameterWithData>(ReportParameters);
                    }

                    if (ReportParameterDependencies != null)
                    {
                        _currentState.ReportParameterDependencies = new Dictionary<string, IEnumerable>(ReportParameterDependencies);
                    }

                    ReportParameters = null;
                    ReportParameterDependencies = null;
                }

                _currentState.PageLinks = _pageLinks;
                if (item.HistoryType != HistoryItemType.Drilldown)
                {
                    _history.Push(_currentState);
                }
            }

            // A current drilldown state is never replaced here; only HistoryPop leaves it.
            if (_currentState == null || (_currentState != null && _currentState.HistoryType != HistoryItemType.Drilldown))
            {
                _currentState = item;
            }

            ViewerOptions.Logger.Debug(LogCategory.Viewer, "WebReportViewer({0}): <ViewerPrintState.HistoryPush()", InstanceId);
        }

        /// <summary>
        /// Steps back one state; with an empty stack the current state stays and is returned.
        /// </summary>
        public HistoryItem HistoryPop()
        {
            ViewerOptions.Logger.Debug(LogCategory.Viewer, "WebReportViewer({0}): >ViewerPrintState.HistoryPop()   [History.Count = {1}]", InstanceId, _history.Count);

            if (_history.IsEmpty)
            {
                return _currentState;
            }

            // Runs before _currentState changes, so ExportPath still points at the drilldown
            // folder that gets deleted.
            if (_currentState.HistoryType == HistoryItemType.Drilldown)
            {
                ClearCurrentResults();
            }

            if (_history.TryPop(out var lastState))
            {
                // restore report parameters from history, if main report
                if (_currentState.HistoryType == HistoryItemType.Drilldown)
                {
                    ReportParameters = lastState.ReportParameters;
                    ReportParameterDependencies = lastState.ReportParameterDependencies;
                }
                _pageLinks = lastState.PageLinks;

                _currentState = lastState;
                ViewerOptions.Logger.Debug(LogCategory.Viewer, "WebReportViewer({0}): <ViewerPrintState.HistoryPop()", InstanceId);
                return lastState;
            }

            return _currentState;
        }

        public bool IsHistoryEmpty
        {
            get
            {
                return _history.IsEmpty;
            }
        }

        /// <summary>
        /// Pages exported so far in the current map; grows while a job still runs.
        /// </summary>
        public int PageCount
        {
            get
            {
                return _pageLinks.Count;
            }
        }

        public bool IsDrillDownInstance
        {
            get
            {
                return !string.IsNullOrEmpty(InstanceIdDrillDown);
            }
        }

        /// <summary>
        /// False when no job instance is set, including after a job's finally has cleared it.
        /// </summary>
        private bool IsPrinting()
        {
            var ll = _ll;
            return ll != null && ll.Core.IsPrinting;
        }

        /// <summary>
        /// IDs read by LoadStringResources; a duplicate ID is stored once.
        /// </summary>
        public static readonly uint[] _resourceStringIDs = {
            2602,  // LL00002602_GRID_MESSAGE_CLOSEBUTTON
            2002,	// LL00002002_GRID_MESSAGE_ENTERFILTERTEXT
            2802,	// LL00002802_GRID_MESSAGE_ENTERFILTERTEXT
            2402,	// LL00002402_GRID_MESSAGE_HEADERSORTEDASC
            2404,	// LL00002404_GRID_MESSAGE_HEADERNOSORTABLE
            2405,	// LL00002405_GRID_MESSAGE_HEADERSORTINACTIVE
            2406,	// LL00002406_GRID_MESSAGE_HEADERSORTEVENTRAL
            2403,	// LL00002403_GRID_MESSAGE_HEADERSORTEDDESC
            2407,	// LL00002407_GRID_MESSAGE_HEADERSORTEDNEUTRAL
            2702,	// LL00002702_GRID_MESSAGE_INVALIDPATTERN
            2892,	// LL00002892_GRID_MESSAGE_MODALWAITTEXT
            2102,	// LL00002102_GRID_MESSAGE_NOMATCHINGELEMENTS
            2668,	// LL00002668_GRID_MESSAGE_PROGRESSMODE
            2684,	// LL00002684_GRID_MESSAGE_SEARCHMODE
            2302,	// LL00002302_GRID_MESSAGE_SUBITEMSEXPAND
            2902,   // LL00002902_GRID_MESSAGE_TOOLTIPEDIT
            2908,   // LL00002908_GRID_MESSAGE_TOOLTIPRESET
            2872,	// LL00002872_GRID_MESSAGE_WAITTEXT
            2691,   // LL00002691_GRID_MESSAGE_MULTICOLUMNFILTER_TITLE
            16038,  // LL00016038_RESTEXT_SUBREPORT_RESULTS
            16118,  // LL00016118_REPORT_PREVIEW_CLOSE
            33165,  // LL00033165_RESTEXT_ERROR_MESSAGE_DIALOG_TITEL
            2680,	// LL00002680_GRID_MESSAGE_RECORDSETFULLMSG
            5,  // NO_DATA_AVAILABLE
            2010,	// LL00002010_GRID_MESSAGE_ROWSELECTIONINACTIVE
            4453,  // OK
            9059,   // Custom Preview Language
            33164,      // ToolbarTooltipButtonSubmit
            16121,      // ToolbarTooltipTabClose
            3582,       // GridTooltipPivotStandardAreaHint
            33167,      // ToolbarTooltipCheckboxTrue
            33168,      // ToolbarTooltipCheckboxFalse
            33169,      // ToolbarTooltipDropdownAll
            30400,  // ToolbarTooltipButtonTableOfContents
            33181,  // ToolbarTooltipParameterLastPage
            32025,  // ToolbarTooltipFieldParameterInput
            33180,  // ToolbarTooltipParameterFirstPage
            30602,  // ToolbarTooltipToolbarButtonHideThumbnails
            30600,  // ToolbarToolTipToolbarButtonShowThumbnails
            30601,  // ToolbarTooltipToolbarButtonHideToc
            32175,  // ToolbarTooltipFieldParameterToC
            9060,   // ToolbarTooltipFieldParameterFrom
            33179,  // ToolbarTooltipFieldParameterFromDate
            17321,  // DeviceInfoFeedback_ExportFormats
            33536,  // AuxiliarWebviewer_AssumingAIsPinYin
            16170, // EditColumns
            800,    // AuxiliarWebviewer_NumberBetween_FieldFrom
            801,    // AuxiliarWebviewer_NumberBetween_FieldTo
            802,	// AuxiliarWebviewer_StartPattern_Checkbox
            803,    // AuxiliarWebviewer_EndPattern_Checkbox
            2909    // LL00002909_GRID_MESSAGE_EXPORTTITLE
        };

        /// <summary>
        /// Loads each ID's text with the native LoadString from the module handle of
        /// LlOption.Instance into a reused 1024-capacity buffer; a failed load returns 0, is logged
        /// and not stored.
        /// </summary>
        private void LoadStringResources(ListLabel ll)
        {
            _localizedStrings = new Dictionary<uint, string>(_resourceStringIDs.Length);
            var hInstance = ll.Core.LlGetOption(LlOption.Instance);
            var sb = new StringBuilder(1024);
            foreach (var id in _resourceStringIDs)
            {
                var len = NativeMethods.LoadString(hInstance, id, sb, sb.Capacity + 1);
                if (len == 0)
                {
                    ViewerOptions.Logger.Error(LogCategory.Viewer, "WebReportViewer({0}): LoadString of translation failed for String ID {1}", InstanceId, id);
                }
                if (len != 0 && !_localizedStrings.ContainsKey(id))
                {
                    _localizedStrings.Add(id, sb.ToString());
                }

                sb.Clear();
            }
        }

        internal string GetTranslatedString(uint stringRessourceID)
        {
            // A missing ID yields placeholder text, e.g. "[non-loaded resource: 802]".
            if (_localizedStrings != null && _localizedStrings.TryGetValue(stringRessourceID, out var ret))
            {
                return ret;
            }
            else
            {
                return "[non-loaded resource: " + stringRessourceID.ToString() + "]";
            }
        }

        internal string GetFullReportPath(string target)
        {
            var filePath = Path.Combine(ExportPath, _fullReportFileName);
            // The full report path with its extension swapped by ExportHelper for the given
            // target.
            return ExportHelper.ChangeExtensionFromExportTarget(filePath, ExportEnumHelper.GetTargetFromString(target));
        }

        /// <summary>
        /// Starts the preview thread through which the complete report is exported.
        /// </summary>
        public void TriggerExport(string target, string data)
        {
            if (GlobalAborted)
            {
                return;
            }

            lock (_exportLocker)
            {
                // Tells Dispose an export runs, so it waits before releasing the main handle.
                _exportingToFile = true;
            }

            try
            {
                var fullReportPath = GetFullReportPath(target);
                var exportFileName = Path.GetFileName(fullReportPath);

                var exportEventArgs = new ProvideListLabelEventArgs(ProjectName, InstanceId, ViewerOptions.CustomData, ViewerOptions.ClientCustomData, ViewerOptions.Logger, false);
                ViewerOptions.OnProvideListLabelDelegate(null, exportEventArgs);

                using (var ll = exportEventArgs.NewInstance)
                {
                    var exportTarget = ExportEnumHelper.GetTargetFromString(target);
                    // With the web view option set to "1", a PDF request becomes HTML5.
                    if (ll.ExportOptions[LlExportOption.UseWebView] == "1" && exportTarget == LlExportTarget.PDF)
                    {
                        exportTarget = LlExportTarget.HTML5;
                    }

                    if (exportTarget == LlExportTarget.JSON)
                    {
                        ll.Core.LlXSetParameter(LlExtensionType.Export, target, "XHTML.ToolbarType", "0"); // Uniform
                    }

                    // Handle zip exports
                    if (exportFileName.EndsWith(".zip"))
                    {
                        ll.ExportOptions.Add(LlExportOption.ExportZipHandling, "1");
                        ll.ExportOptions.Add(LlExportOption.ExportZipFileName, exportFileName);
                        ll.ExportOptions.Add(LlExportOption.ExportZipAssetRoot, ExportPath);
                    }

                    // The file name takes the extension of the final target, so a PDF switched to
                    // HTML5 gets the HTML5 extension.
                    exportFileName = Path.ChangeExtension(exportFileName, ExportEnumHelper.GetExtensionFromExportTarget(exportTarget));
                    ll.ForceSingleThread = true;
                    ll.TriggerPrint(LlHandle, data, target, ExportPath, exportFileName);
                }
            }
            finally
            {
                lock (_exportLocker)
                {
                    _exportingToFile = false;
                    // When Dispose ran during this export, this pulse releases Dispose's wait inside
                    // the lock.
                    if (GlobalAborted)
                    {
                        Monitor.Pulse(_exportLocker);
                    }
                }
            }
        }

        /// <summary>
        /// Logs the main fields for diagnosis.
        /// </summary>
        internal void DebugDump()
        {
            ViewerOptions.Logger.Debug(LogCategory.Viewer, "ProjectName: " + ProjectName);
            ViewerOptions.Logger.Debug(LogCategory.Viewer, "InstanceId: " + InstanceId);
            ViewerOptions.Logger.Debug(LogCategory.Viewer, "InstanceIdDrillDown: " + InstanceIdDrillDown);
            ViewerOptions.Logger.Debug(LogCategory.Viewer, "IsPrinting: " + IsPrinting().ToString());
            ViewerOptions.Logger.Debug(LogCategory.Viewer, "ExportPath: " + ExportPath);
            ViewerOptions.Logger.Debug(LogCategory.Viewer, "_history.Count: " + _history.Count.ToString());
        }

        #region dispose

        private bool disposed = false;

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~ViewerPrintState()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Runs its body once; from the finalizer only the flag is set, and all cleanup happens on
        /// the disposing path.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            ViewerOptions.Logger.Debug(LogCategory.Viewer, "WebReportViewer({0}): ViewerPrintState.Dispose() - already disposed: {1}", InstanceId, this.disposed);
            if (!this.disposed)
            {
                this.disposed = true;

                if (disposing)
                {
                    // Set before anything else so a TriggerPrint that joins the print thread
                    // returns false, TriggerExport returns at once, and a running TriggerExport
                    // pulses the monitor.
                    GlobalAborted = true;
                    Abort();

                    if (_printingThread != null)
                    {
                        ViewerOptions.Logger.Debug(LogCategory.Viewer, "WebReportViewer({0}): Waiting for printingThread", InstanceId);
                        // Waits at most three hours for the print thread to end after the abort.
                        _printingThread.Join(_timeBeforeCleanup);
                    }

                    lock (_exportLocker)
                    {
                        if (_exportingToFile)
                        {
                            // An export running against the main handle must finish before that
                            // handle is released; the wait gives up the lock, so TriggerExport's
                            // finally can take it and signal this.
                            Monitor.Wait(_exportLocker);
                        }

                        // Releases the export thread from its cleanup wait so it can dispose its
                        // instance and end.
                        _closeMainListLabelWaitHandle.Set();
                    }

                    // Blocks while an export runs; the handle starts set, so without any export
                    // started this wait returns at once.
                    _exportFinishedWaitHandle.WaitOne();

                    Thread exportThread = this._exportThread;
                    if (exportThread != null)
                    {
                        ViewerOptions.Logger.Debug(LogCategory.Viewer, "WebReportViewer({0}): Waiting for exportThread", InstanceId);
                        exportThread.Join(_timeBeforeCleanup);
                    }
                    // Deletes the folder only after both threads have been waited for.
                    ClearCurrentResults();

                    ViewerOptions.Logger.Debug(LogCategory.Viewer, "WebReportViewer({0}): Closing wait handles.", InstanceId);
                    _waitForNeededPageWaitHandle.Close();
                    _exportFinishedWaitHandle.Close();
                    _closeMainListLabelWaitHandle.Close();

                    // Disposes an instance still set by a worker thread that has not cleared it.
                    if (_ll != null)
                    {
                        _ll.Dispose();
                        _ll = null;
                    }

                    if (!IsDrillDownInstance) //drilldown instances don't have an instance callback
                    {
                        ViewerOptions.OnDisposeCallback?.Invoke();
                    }
                }
            }
        }

        #endregion
    }
}
