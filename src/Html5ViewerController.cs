/*
 * Serves an HTML5 report viewer over HTTP: each viewer instance is keyed by a GUID and backed by a
 * cached stack of ViewerPrintState objects. The bottom entry is the root report, and each
 * drill-down pushes a child state on top. CreateInstance builds the root state and caches the
 * stack. The action methods then look up the top state by instance id to trigger prints, stream
 * page HTML, pictures and exports, and render report parameter controls. Back navigation pops and
 * disposes the child states. Removing or expiring the cache entry disposes every state left on the
 * stack.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using Microsoft.Extensions.Caching.Memory;
using System.Collections.ObjectModel;
using System.Net.Http.Headers;
using evrilix.Reporting.Repository;
using evrilix.Reporting.Web.Helper;
using evrilix.Reporting.Web.WebReportViewer;

namespace evrilix.Reporting.Web
{
    /// <summary>
    /// Holds no per-viewer data of its own: every action resolves its state from the shared memory
    /// cache, so any controller instance can serve any viewer id.
    /// </summary>
    public class Html5ViewerController : ControllerBase
    {
        /// <summary>
        /// Raw option ids passed straight to Core.LlSetOption in GetNewListLabel, next to the named
        /// LlOption.NoPageLength value.
        /// </summary>
        private const int LlOptionNoEjectAfterPrintJob = 304;
        private const int LlOptionNoCurrentPrinterFontDpi = 321;

        /// <summary>
        /// Per-controller counter used only in the drill-down branch of TriggerPrint. There it is
        /// first reloaded from the cached stack's DrillDownLevel and then incremented, so its
        /// starting value does not carry the real depth.
        /// </summary>
        private int drillDownLevel;
        internal int DrillDownLevel
        {
            get { return this.drillDownLevel; }
            set { this.drillDownLevel = value; }
        }

        /// <summary>
        /// Builds the suffix for a drill-down state id. Level 0 gives an empty string and level 3
        /// gives "_3", so the child id becomes instanceId + "_3".
        /// </summary>
        internal string GetDrillDownLevel()
        {
            if (this.DrillDownLevel == 0)
                return "";

            return "_" + this.DrillDownLevel;
        }

        /// <summary>
        /// Static fallback used by GetNewListLabel only when no per-call handler is supplied; it
        /// must have a subscriber or that path throws.
        /// </summary>
        internal static event EventHandler<ListLabelRequestEventArgs> OnListLabelRequest;

        [Obsolete("The HTML5 viewer is obsolete. Please switch to the WebReportViewer for browser based viewing. This class will be removed in future versions.")]
        public Html5ViewerController()
        {
        }

        /// <summary>
        /// Creates a viewer instance and returns its id, which the client must send back on every
        /// later action. The stack starts with exactly one root ViewerPrintState that has no
        /// parent.
        /// </summary>
        internal static string CreateInstance(string reportName, Html5ViewerOptions viewerOptions)
        {
            string instanceId = System.Guid.NewGuid().ToString();
            viewerOptions.Logger.Debug(LogCategory.Viewer, "Html5Viewer({0}): >Controller:CreateInstance(report_ '{1}')", instanceId, reportName);
            IMemoryCache cache = Html5ViewerController.GetCache();
            ViewerStack<ViewerPrintState> viewerPrintStateStack = new ViewerStack<ViewerPrintState>();
            ViewerPrintState viewerPrintState = new ViewerPrintState(reportName, instanceId, null, viewerOptions);
            viewerPrintStateStack.Push(viewerPrintState);

            // Sliding expiration of 30 minutes means each cache read of this key pushes eviction
            // back. NeverRemove keeps the entry through memory-pressure compaction, so only expiry
            // or an explicit Remove ends it. Either way the eviction callback disposes the states.
            cache.Set(instanceId, viewerPrintStateStack, new MemoryCacheEntryOptions()
            {
                SlidingExpiration = new TimeSpan(0, 30, 0),
                Priority = CacheItemPriority.NeverRemove,
                PostEvictionCallbacks =
                {
                    new PostEvictionCallbackRegistration { EvictionCallback = OnViewerPrintStateStackRemoved }
                }
            });

            viewerOptions.Logger.Debug(LogCategory.Viewer, "Html5Viewer({0}): <Controller:CreateInstance()", instanceId);
            return instanceId;
        }

        internal static IMemoryCache GetCache()
        {
            return MemoryCacheHelper.Default;
        }

        /// <summary>
        /// Pops until empty, so drill-down states are disposed before the root (last pushed, first
        /// disposed).
        /// </summary>
        static void OnViewerPrintStateStackRemoved(object key, object value, EvictionReason reason, object cacheState)
        {
            ViewerStack<ViewerPrintState> viewerPrintStateStack = (ViewerStack<ViewerPrintState>)value;
            Html5ViewerConfig.Logger.Debug(LogCategory.Viewer, "Html5ViewerController:OnViewerPrintStateStackRemoved(" + key + ")");
            while (viewerPrintStateStack.Count > 0)
            {
                ViewerPrintState state = viewerPrintStateStack.Pop();
                state.Dispose();
            }
        }

        /// <summary>
        /// Obtains and configures a fresh ListLabel for a print. A handler passed by the caller
        /// takes precedence over the static OnListLabelRequest event. Whichever one runs must set
        /// both NewInstance and a non-blank ExportPath, otherwise a ListLabelException is thrown
        /// before any configuration happens.
        /// </summary>
        internal static void GetNewListLabel(ListLabelRequestEventArgs args, EventHandler<ListLabelRequestEventArgs> onListLabelRequestHandler, string instanceId)
        {
            Html5ViewerConfig.Logger.Debug(LogCategory.Viewer, "Html5Viewer({0}): Controller.GetNewListLabel()", instanceId);

            if (onListLabelRequestHandler != null)
            {
                onListLabelRequestHandler(null, args);

                if (args.NewInstance == null)
                    throw new ListLabelException("Please set the NewInstance in OnListLabelRequestDelegate");
                if (string.IsNullOrWhiteSpace(args.ExportPath))
                    throw new ListLabelException("Please set the ExportPath in OnListLabelRequestDelegate");
            }
            else
            {
                if (Html5ViewerController.OnListLabelRequest == null)
                    throw new ListLabelException("The OnListLabelRequest event must be handled");

                Html5ViewerController.OnListLabelRequest(null, args);
                if (args.NewInstance == null)
                    throw new ListLabelException("Please handle the OnListLabelRequest event and set the NewInstance there");
                if (string.IsNullOrWhiteSpace(args.ExportPath))
                    throw new ListLabelException("Please handle the OnListLabelRequest event and set the ExportPath there");
            }

            // Turns off the automatic progress box, print options dialog and file selection, since
            // no user can answer a dialog on the server. It also sets the no-page-length option
            // and the two raw options above to 1.
            args.NewInstance.AutoBoxType = LlBoxType.Undefined;
            args.NewInstance.AutoShowPrintOptions = false;
            args.NewInstance.AutoShowSelectFile = false;
            args.NewInstance.Core.LlSetOption(LlOption.NoPageLength, 1);
            args.NewInstance.Core.LlSetOption(LlOptionNoEjectAfterPrintJob, 1);
            args.NewInstance.Core.LlSetOption(LlOptionNoCurrentPrinterFontDpi, 1);
        }

        /// <summary>
        /// Returns the top of the stack, which is the deepest open drill-down or the root when none
        /// is open. It returns null when the id is unknown, the entry has expired or been removed,
        /// or the stack is empty. Every action maps that null to 410 Gone.
        /// </summary>
        internal static ViewerPrintState GetViewerPrintState(string instanceId)
        {
            IMemoryCache cache = Html5ViewerController.GetCache();
            ViewerStack<ViewerPrintState> viewerPrintStateStack = cache.Get(instanceId) as ViewerStack<ViewerPrintState>;
            if (viewerPrintStateStack != null && viewerPrintStateStack.Count > 0)
            {
                return viewerPrintStateStack.Peek();
            }
            return null;
        }

        /// <summary>
        /// Records the new depth on the stack itself, so the next TriggerPrint can read the current
        /// level back even though it runs on a different controller instance.
        /// </summary>
        internal static void PushState(string instanceId, ViewerPrintState state, int drillDownLevel)
        {
            Html5ViewerConfig.Logger.Debug(LogCategory.Viewer, "Html5Viewer({0}): Controller.PushState()", instanceId);

            IMemoryCache cache = Html5ViewerController.GetCache();
            ViewerStack<ViewerPrintState> viewerPrintStateStack = cache.Get(instanceId) as ViewerStack<ViewerPrintState>;
            viewerPrintStateStack.DrillDownLevel = drillDownLevel;
            if (viewerPrintStateStack != null)
            {
                viewerPrintStateStack.Push(state);
            }
        }

        /// <summary>
        /// Removes and returns the top state without disposing it; the caller owns the returned
        /// state and must dispose it.
        /// </summary>
        internal static ViewerPrintState PopState(string instanceId)
        {
            Html5ViewerConfig.Logger.Debug(LogCategory.Viewer, "Html5Viewer({0}): Controller.PopState()", instanceId);

            IMemoryCache cache = Html5ViewerController.GetCache();
            ViewerStack<ViewerPrintState> viewerPrintStateStack = cache.Get(instanceId) as ViewerStack<ViewerPrintState>;
            if (viewerPrintStateStack != null && viewerPrintStateStack.Count > 0)
            {
                return viewerPrintStateStack.Pop();
            }
            else
            {
                Html5ViewerConfig.Logger.Debug(LogCategory.Viewer, "Html5Viewer({0}): Controller.PopState()   -->  Stack is empty, return null", instanceId);
                return null;
            }
        }

        /// <summary>
        /// Removing the key fires OnViewerPrintStateStackRemoved, which disposes all states of this
        /// instance.
        /// </summary>
        [HttpGet]
        [ActionName("Cleanup")]
        public void RemoveInstance(string instanceId)
        {
            Html5ViewerConfig.Logger.Debug(LogCategory.Viewer, "Html5Viewer({0}): Controller.RemoveInstance()", instanceId);

            IMemoryCache cache = Html5ViewerController.GetCache();
            cache.Remove(instanceId);
        }

        /// <summary>
        /// Exists so the client can keep the instance alive: the Get call counts as an access and
        /// restarts the 30-minute sliding window. It returns false once the entry is gone.
        /// </summary>
        [HttpGet]
        [ActionName("PreventViewerPrintCacheExpiration")]
        public bool PreventViewerPrintCacheExpiration(string instanceId)
        {
            IMemoryCache cache = Html5ViewerController.GetCache();
            return (cache.Get(instanceId) != null);
        }

        /// <summary>
        /// Returns true when no state exists, so a missing instance is not reported as aborted.
        /// </summary>
        [HttpGet]
        [ActionName("PrintNotAborted")]
        public bool PrintNotAborted(string instanceId)
        {
            ViewerPrintState state = GetViewerPrintState(instanceId);
            if (state != null)
            {
                if (state.PrintAborted || state.GlobalAborted)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Aborts only the top state, meaning the current drill-down level, or the root when no
        /// drill-down is open. The client learns of this through the Aborted header.
        /// </summary>
        [HttpGet]
        [ActionName("CancelPrint")]
        public IActionResult CancelPrint(string instanceId, bool isDrillDown)
        {
            ViewerPrintState state = GetViewerPrintState(instanceId);
            if (state == null)
                return WebControllerHelper.ResultValue(HttpStatusCode.Gone);

            state.ViewerOptions.Logger.Debug(LogCategory.Viewer, "Html5Viewer({0}): Controller.CancelPrint(isDrilldown: {1}):  Going back", instanceId, isDrillDown);

            state.Abort();

            IActionResult result = WebControllerHelper.ResultValue(HttpStatusCode.OK);
            WebControllerHelper.AddHeaders(this, result, "Aborted", "True");
            return result;
        }

        /// <summary>
        /// Plain page request; it is the same as the thumbnail action with isTN false.
        /// </summary>
        [HttpGet]
        [ActionName("Page")]
        public IActionResult GetPage(string instanceId, int pageNum, bool isBack)
        {
            return GetPage(instanceId, pageNum, isBack, false);
        }

        /// <summary>
        /// Serves one page as HTML, or as a thumbnail when isTN is true. For normal pages it also
        /// keeps the navigation history. Thumbnails never touch the history or the stack.
        /// </summary>
        [HttpGet]
        [ActionName("PageThumbnail")]
        public IActionResult GetPage(string instanceId, int pageNum, bool isBack, bool isTN)
        {
            // Going back first discards the current drill-down state, so the lookup below sees the
            // parent. If only the root is left, this pop empties the stack and the lookup returns
            // Gone.
            if (isBack && isTN == false)
                PopState(instanceId)?.Dispose();

            ViewerPrintState state = GetViewerPrintState(instanceId);
            if (state == null)
                return WebControllerHelper.ResultValue(HttpStatusCode.Gone);

            state.ViewerOptions.Logger.Debug(LogCategory.Viewer, "Html5Viewer({0}): Controller.GetPage(pageNum: {1}, isBack: {2}, isTN: {3})", instanceId, pageNum, isBack, isTN);
            // The back button is offered only while the top state is a drill-down child.
            // TriggerPrint always sends False for its first page.
            bool enableBackButton = state != null && state.IsDrillDownInstance == true;
            try
            {
                IActionResult result = WebControllerHelper.ResultValue(HttpStatusCode.OK);
                if (isTN == false)
                {
                    if (isBack)
                    {
                        // The page number from the client is replaced by the one stored in
                        // history. PageCount is sent as -1 while the export is still running, so
                        // the client cannot yet treat the count as final.
                        ViewerPrintState.HistoryItem historyItem = state.HistoryPop();
                        state.ViewerOptions.Logger.Debug(LogCategory.Viewer, "Html5Viewer({0}): Controller.GetPage():  Going back", instanceId);
                        state.ViewerOptions.Logger.Debug(LogCategory.Viewer, "Html5Viewer({0}): Controller.GetPage():  historyItem.Data: {1}", instanceId, historyItem?.Data);
                        state.ViewerOptions.Logger.Debug(LogCategory.Viewer, "Html5Viewer({0}): Controller.GetPage():  historyItem.PageNumber: {1}", instanceId, historyItem?.PageNumber);
                        if (historyItem != null)
                        {
                            pageNum = historyItem.PageNumber;

                            // Clamps to pages produced so far. For example, a history page of 12
                            // with PageCount 10 serves page 10 and reports CurrentPage 10.
                            if (pageNum > state.PageCount)
                                pageNum = state.PageCount;

                            WebControllerHelper.AddHeaders(this, result, "CurrentPage", pageNum.ToString());
                            if (state.ExportFinished)
                                WebControllerHelper.AddHeaders(this, result, "PageCount", state.PageCount.ToString());
                            else
                                WebControllerHelper.AddHeaders(this, result, "PageCount", "-1");
                        }
                        else
                        {
                            // With an empty history the client is told it is on page 1, but
                            // pageNum itself keeps the requested value for the lookup below.
                            WebControllerHelper.AddHeaders(this, result, "CurrentPage", "1");
                        }
                    }
                    else
                    {
                        // Forward navigation records the page with empty data, so a later back
                        // request can return to it.
                        state.HistoryPush(string.Empty, ViewerPrintState.HistoryItemType.Page, pageNum);
                    }
                }

                WebControllerHelper.AddHeaders(this, result, "EnableBackButton", enableBackButton.ToString());

                // Starts the export if needed and blocks until the page exists. A false result
                // means the print was aborted: only the Aborted header is sent and there is no
                // body.
                if (state.StartExportAndWaitForPage(pageNum) == false)
                {
                    WebControllerHelper.AddHeaders(this, result, "Aborted", "True");
                }
                else
                {
                    // An error recorded by the export replaces the page with the formatted error
                    // HTML. Translated string 9059 is the caption, and the client-side error text
                    // goes in the rp-errors header.
                    if (!string.IsNullOrWhiteSpace(state?.ErrorMessage))
                    {
                        result = GetFormattedErrorMessage(state.GetTranslatedString(9059), state.ErrorMessage, state);
                        if (!string.IsNullOrWhiteSpace(state.ErrorMessageClient))
                            WebControllerHelper.AddHeaders(this, result, "rp-errors", state.ErrorMessageClient);
                        return result;
                    }

                    // The wait can finish with fewer pages than requested, so the number is
                    // clamped again before building the file path.
                    if (pageNum > state.PageCount)
                        pageNum = state.PageCount;

                    string fileName = state.GetPagePath(pageNum);
                    FileStream pageStream = new FileStream(fileName, FileMode.Open, FileAccess.Read);

                    // The thumbnail is read fully into a string, and the StreamReader disposes
                    // pageStream when it is done.
                    if (isTN)
                    {
                        // we need to embed the thumbnail data into the html, because
                        // jquery mobile always expects the contents to be in HTML format
                        // in the listview where the custom page browser is located

                        string tnHtmlContent = string.Empty;
                        using (StreamReader tnSr = new StreamReader(pageStream, Encoding.UTF8))
                        {
                            tnHtmlContent = tnSr.ReadToEnd();
                        }
                        // Wraps the raw page markup in a minimal UTF-8 HTML document head.
                        result = WebControllerHelper.SetContent(result, "<!DOCTYPE html><head><meta http-equiv=\"Content-type\" content=\"text/html;charset=UTF-8\"></head>" + tnHtmlContent);
                    }
                    else
                    {
                        result = WebControllerHelper.SetStreamContent(result, pageStream, new MediaTypeHeaderValue("text/html"), null);
                    }

                    // Applied after either branch, so both thumbnail and full-page responses are
                    // labelled text/html with UTF-8.
                    MediaTypeHeaderValue contentType = new MediaTypeHeaderValue("text/html") { CharSet = "UTF-8" };
                    WebControllerHelper.SetContentType(this, result, contentType);
                }

                return result;
            }
            catch (Exception ex)
            {
                // state cannot be null here, because the Gone check above returns first.
                state.ViewerOptions.Logger.Error(LogCategory.Viewer, "Error im Html5Viewer({0}): Controller.GetPage(pageNum: {1}, isBack: {2}, isTN: {3} - exception: {4})", instanceId, pageNum, isBack, isTN, ex.ToString());
                return GetFormattedErrorMessage(ex, state);
            }
        }

        /// <summary>
        /// Hands the export target and data to the state and answers with empty content. The file
        /// is fetched later through Download.
        /// </summary>
        [HttpGet]
        public IActionResult TriggerExport(string instanceId, string target, string data)
        {
            var state = GetViewerPrintState(instanceId);
            if (state == null)
                return WebControllerHelper.ResultValue(HttpStatusCode.Gone);

            state.ViewerOptions.Logger.Debug(LogCategory.Viewer, "Html5Viewer({0}): Controller.TriggerExport(data: {2}, target: {1})", instanceId, target, data);

            try
            {
                state.TriggerExport(target, data);

                return WebControllerHelper.ResultValue(string.Empty);
            }
            catch (Exception ex)
            {
                return GetFormattedErrorMessage(ex, state);
            }
        }

        /// <summary>
        /// Streams a finished export as a download. The path comes from the state for the given
        /// target.
        /// </summary>
        [HttpGet]
        [ActionName("Download")]
        public IActionResult DownloadExported(string instanceId, string target)
        {
            var state = GetViewerPrintState(instanceId);
            if (state == null)
                return WebControllerHelper.ResultValue(HttpStatusCode.Gone);

            state.ViewerOptions.Logger.Debug(LogCategory.Viewer, "Html5Viewer({0}): Controller.DownloadExported(target: {1})", instanceId, target);

            try
            {
                var fileName = state.GetFullReportPath(target);
                string fileNameOnly = Path.GetFileName(fileName);

                // When the xlsx option is "1" but the path still ends in .xls, the name is
                // rewritten. For example, report.xls becomes report.xlsx, and the same replacement
                // is applied to the full path so the file on disk is opened.
                if (state.ListLabelInstance.ExportOptions[LlExportOption.XlsUseXlsx] == "1" && target.ToLower() == "xls" && fileNameOnly.EndsWith(".xlsx") == false)
                {
                    var xlsxFile = fileNameOnly;
                    fileNameOnly = fileNameOnly.Replace(".xls", ".xlsx");

                    fileName = fileName.Replace(xlsxFile, fileNameOnly);
                }

                FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                IActionResult result = WebControllerHelper.ResultValue(HttpStatusCode.OK);
                // The file name is passed as the download name, and the response may be cached
                // publicly for one day.
                result = WebControllerHelper.SetStreamContent(result, stream, new MediaTypeHeaderValue("application/force-download"), fileNameOnly);
                WebControllerHelper.SetCacheControl(this, result, new CacheControlHeaderValue() { Public = true, MaxAge = new TimeSpan(1, 0, 0, 0) });
                return result;
            }
            catch (Exception ex)
            {
                return GetFormattedErrorMessage(ex, state);
            }
        }

        /// <summary>
        /// Encodes completion in the text: "_7" means the export has finished with 7 pages, while a
        /// plain "4" means 4 pages so far and still running. A missing instance gives "_0", which
        /// reads as finished with no pages.
        /// </summary>
        [HttpGet]
        public string PageCount(string instanceId)
        {
            ViewerPrintState state = GetViewerPrintState(instanceId);
            if (state == null)
                return "_0";

            if (state.ExportFinished)
                return "_" + state.PageCount;
            return state.PageCount.ToString();
        }

        [HttpPost]
        [ActionName("TriggerPrint")]
        public IActionResult TriggerPrint(string instanceId, string data, int pageNum, bool isDrillDown, [FromForm] string reportParams)
        {
            // Entry point without flags; it forwards with flags 0.
            return TriggerPrint(instanceId, data, pageNum, isDrillDown, reportParams, 0);
        }

        [HttpPost]
        [ActionName("TriggerPrintFlags")]
        public IActionResult TriggerPrint(string instanceId, string data, int pageNum, bool isDrillDown, [FromForm] string reportParams, int flags)
        {
            // The form value packs two parts separated by "{|}": the parameter string and the
            // saved parameter panel HTML. For example, "a=1{|}<div>x</div>" gives params "a=1" and
            // saved "<div>x</div>". A first part of "null" becomes empty, and a value with no
            // separator gives empty saved HTML.
            if (reportParams != null)
            {
                var reportParamsArray = reportParams.Split(new string[] { "{|}" }, StringSplitOptions.None);
                return TriggerPrint(instanceId, data, pageNum, isDrillDown, reportParamsArray[0] == "null" ? string.Empty : reportParamsArray[0], flags, reportParamsArray.Length > 1 ? reportParamsArray[1] : string.Empty);
            }

            return TriggerPrint(instanceId, data, pageNum, isDrillDown, string.Empty, flags, string.Empty);
        }

        [HttpPost]
        [ActionName("TriggerPrintFlagsParams")]
        public IActionResult TriggerPrint(string instanceId, string data, int pageNum, bool isDrillDown, [FromForm] string reportParams, int flags, string savedReportParamsContainerHtml)
        {
            ViewerPrintState state = GetViewerPrintState(instanceId);
            if (state == null)
                return WebControllerHelper.ResultValue(HttpStatusCode.Gone);

            state.ViewerOptions.Logger.Debug(LogCategory.Viewer, "Html5Viewer({0}): Controller.TriggerPrint(data: {1}, pageNum: {2}, isDrillDown: {3}, flags: {4}, ...)", instanceId, data, pageNum, isDrillDown, flags);

            // For drill-down, the parent keeps its parameter panel HTML so InitReportParameters
            // can restore it after going back. The new child is derived from the parent and
            // pushed, and from then on it is what every lookup returns.
            if (isDrillDown)
            {
                // only available if we're in drilldown

                if (state != null)
                    state.ReportParamsSaved = savedReportParamsContainerHtml;

                IMemoryCache cache = Html5ViewerController.GetCache();
                ViewerStack<ViewerPrintState> viewerPrintStateStack = cache.Get(instanceId) as ViewerStack<ViewerPrintState>;
                if (viewerPrintStateStack != null && viewerPrintStateStack.Count > 0)
                {
                    // The cached stack is the real source of depth. For example, stored level 1
                    // becomes 2 after the increment, giving a child id of instanceId + "_2".
                    DrillDownLevel = viewerPrintStateStack.DrillDownLevel;
                }
                DrillDownLevel++;

                state = new ViewerPrintState(state, instanceId, instanceId + GetDrillDownLevel());
                PushState(instanceId, state, DrillDownLevel);
            }

            try
            {
                // abort any current print when is a top level export
                // this may happen if the user presses print multiple times quickly
                if (!isDrillDown)
                    state?.Abort();

                // Serializes prints on one state. A global abort seen after taking the lock ends
                // the request with a null result and starts no print.
                lock (state.PrintLocker)
                {
                    if (state.GlobalAborted)
                        return null;

                    // Each validation failure's FullErrorText is joined with <br /> under
                    // translated caption 16038. The per-parameter errors also go in the rp-errors
                    // header so the client can mark the fields.
                    var resultList = state?.SetReportParameters(reportParams);
                    if (resultList.Count > 0)
                    {
                        var messageArray = resultList.Select((x) => { return x.FullErrorText; }).ToArray();
                        IActionResult result = GetFormattedErrorMessage(state.GetTranslatedString(16038), string.Join("<br />", messageArray), state);
                        WebControllerHelper.AddHeaders(this, result, "rp-errors", ReportParametersHelper.GetSingleErrorsString(resultList));
                        return result;
                    }

                    IActionResult actionResult = WebControllerHelper.ResultValue(HttpStatusCode.OK);
                    // A false result means the print was aborted before finishing, which is
                    // signalled like a cancel.
                    bool finishedExport = state.TriggerPrint(data, isDrillDown, pageNum, flags);

                    if (finishedExport == false)
                    {
                        WebControllerHelper.AddHeaders(this, actionResult, "Aborted", "True");
                        return actionResult;
                    }


                    if (!string.IsNullOrWhiteSpace(state?.ErrorMessage))
                    {
                        return GetFormattedErrorMessage(state.GetTranslatedString(9059), state.ErrorMessage, state);
                    }

                    // With no pages produced there is nothing to stream, so the response is
                    // treated as aborted. Otherwise the page is clamped to the count and streamed.
                    if (state.PageCount > 0)
                    {
                        if (pageNum > state.PageCount)
                            pageNum = state.PageCount;

                        string fileName = state.GetPagePath(pageNum);
                        FileStream pageStream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                        actionResult = WebControllerHelper.SetStreamContent(actionResult, pageStream, new MediaTypeHeaderValue("text/html"), null);
                        WebControllerHelper.AddHeaders(this, actionResult, "EnableBackButton", "False");
                    }
                    else
                    {
                        WebControllerHelper.AddHeaders(this, actionResult, "Aborted", "True");
                    }
                    return actionResult;
                }
            }
            catch (Exception ex)
            {
                // Logs the full exception before turning it into error HTML for the client.
                state.ViewerOptions.Logger.Error(LogCategory.Viewer, "Error im Html5Viewer({0}): Controller.TriggerPrint(data: {1}, pageNum: {2}, isDrillDown: {3}, - exception: {4})", instanceId, data, pageNum, isDrillDown, ex.ToString());
                return GetFormattedErrorMessage(ex, state);
            }
        }

        /// <summary>
        /// Returns the HTML controls for the report's parameters. It returns an empty body when the
        /// report has none.
        /// </summary>
        [HttpGet]
        [ActionName("InitReportParameters")]
        public IActionResult InitReportParameters(string instanceId)
        {
            var state = GetViewerPrintState(instanceId);
            if (state == null)
                return WebControllerHelper.ResultValue(HttpStatusCode.Gone);

            state.ViewerOptions.Logger.Debug(LogCategory.Viewer, "Html5Viewer({0}): Controller.InitReportParameters()", instanceId);

            try
            {
                IActionResult result = WebControllerHelper.ResultValue(HttpStatusCode.OK);

                if (state.ReportParameters != null && state.ReportParameters.Count > 0)
                {
                    string resultContent = string.Empty;

                    // Saved panel HTML from before a drill-down is appended inside a
                    // reportParamsSaved div, so the client can restore earlier selections after
                    // going back.
                    if (!string.IsNullOrEmpty(state.ReportParamsSaved))
                    {
                        resultContent = state.ReportParameterRenderer.RenderInitialReportParameterControls(state.ReportParameters, state.ReportParameterDependencies) + "<div id='reportParamsSaved'>" + state.ReportParamsSaved + "</div>";
                    }
                    else
                    {
                        resultContent = state.ReportParameterRenderer.RenderInitialReportParameterControls(state.ReportParameters, state.ReportParameterDependencies);
                    }
                    result = WebControllerHelper.SetContent(result, resultContent);
                }
                else
                {
                    result = WebControllerHelper.SetContent(result, string.Empty);
                }
                WebControllerHelper.SetContentType(this, result, new MediaTypeHeaderValue("text/html"));

                return result;
            }
            catch (Exception ex)
            {
                return GetFormattedErrorMessage(ex, state);
            }
        }

        /// <summary>
        /// Re-renders one parameter control after a selection changes, using the parameters and
        /// their dependencies. The rp-guid header echoes which control the markup belongs to.
        /// </summary>
        [HttpGet]
        public IActionResult RefreshReportParameter(string instanceId, string rpId, string selection)
        {
            var state = GetViewerPrintState(instanceId);
            if (state == null)
                return WebControllerHelper.ResultValue(HttpStatusCode.Gone);

            state.ViewerOptions.Logger.Debug(LogCategory.Viewer, "Html5Viewer({0}): Controller.RefreshReportParameter(rpId: {1})", instanceId, rpId);

            try
            {
                var result = state.ReportParameterRenderer.RefreshReportParameter(rpId, selection, state.ReportParameters, state.ReportParameterDependencies);

                IActionResult iActionResult = WebControllerHelper.ResultValue(HttpStatusCode.OK);
                iActionResult = WebControllerHelper.SetContent(iActionResult, result);
                WebControllerHelper.SetContentType(this, iActionResult, new MediaTypeHeaderValue("text/html"));

                WebControllerHelper.AddHeaders(this, iActionResult, "rp-guid", rpId);

                return iActionResult;
            }
            catch (Exception ex)
            {
                return GetFormattedErrorMessage(ex, state);
            }
        }

        /// <summary>
        /// Streams a picture that the page export wrote to the state's export folder.
        /// </summary>
        [HttpGet]
        [ActionName("Picture")]
        public IActionResult GetPicture(string instanceId, string picName)
        {
            var state = GetViewerPrintState(instanceId);
            if (state == null)
                return WebControllerHelper.ResultValue(HttpStatusCode.Gone);

            state.ViewerOptions.Logger.Debug(LogCategory.Viewer, "Html5Viewer({0}): Controller.GetPicture(picName: {1})", instanceId, picName);

            try
            {
                // The name is resolved to a full path and must lie under the export folder plus a
                // trailing separator, compared ordinally and so case-sensitively. A name such as
                // "../x.png" that resolves above the folder throws and becomes error HTML.
                var fullImagePath = Path.GetFullPath(Path.Combine(state.ExportPath, picName));
                if (!fullImagePath.StartsWith(Path.GetFullPath(state.ExportPath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.Ordinal))
                    throw new ArgumentException("Invalid picture name.", nameof(picName));

                IActionResult iActionResult = WebControllerHelper.ResultValue(HttpStatusCode.OK);
                // Several no-cache headers are set so the client fetches the picture again on each
                // request.
                WebControllerHelper.AddHeaders(this, iActionResult, "Pragma-directive", "no-cache");
                WebControllerHelper.AddHeaders(this, iActionResult, "Cache-directive", "no-cache");
                WebControllerHelper.SetCacheControl(this, iActionResult, new CacheControlHeaderValue() { NoCache = true, NoStore = true, MaxAge = TimeSpan.MinValue });
                WebControllerHelper.AddHeaders(this, iActionResult, "Pragma", "no-cache");

                FileStream pictureStream = new FileStream(fullImagePath, FileMode.Open, FileAccess.Read);
                // The MIME type comes from the file's extension.
                iActionResult = WebControllerHelper.SetStreamContent(iActionResult, pictureStream, new MediaTypeHeaderValue(MimeUtility.GetMimeMapping(fullImagePath)), null);

                return iActionResult;
            }
            catch (Exception ex)
            {
                return GetFormattedErrorMessage(ex, state);
            }
        }

        /// <summary>
        /// Maps a page id to its page number and returns it as plain text.
        /// </summary>
        [HttpGet]
        public IActionResult PageIdToNumber(string instanceId, string pageId)
        {
            var state = GetViewerPrintState(instanceId);
            if (state == null)
                return WebControllerHelper.ResultValue(HttpStatusCode.Gone);

            try
            {
                IActionResult result = WebControllerHelper.ResultValue(HttpStatusCode.OK);
                result = WebControllerHelper.SetContent(result, state.GetPageNumberById(pageId).ToString());
                WebControllerHelper.SetContentType(this, result, new MediaTypeHeaderValue("text/html"));
                return result;
            }
            catch (Exception ex)
            {
                return GetFormattedErrorMessage(ex, state);
            }
        }

        /// <summary>
        /// Builds the error HTML in two parts. The header block shows title 9059 and the report's
        /// display name. The body block shows the caption and, only when ShowDetailedErrorMessages
        /// is on, the detail text. A missing state falls back to options with theme "a".
        /// </summary>
        [NonAction]
        IActionResult GetFormattedErrorMessage(string caption, string msg, ViewerPrintState state)
        {
            IActionResult result = WebControllerHelper.Empty();

            Html5ViewerOptions pViewerOptions = new Html5ViewerOptions() { DataTheme = "a" };
            pViewerOptions = state != null ? state.ViewerOptions : pViewerOptions;
            string title = state?.GetTranslatedString(9059);
            string dataTheme = pViewerOptions != null ? pViewerOptions.DataTheme : "c";
            // Inside the interpolated string, {{0}} becomes a literal {0}, which the string.Format
            // below fills with the report name.
            string message = $@"<div class='ui-bar ui-bar-{dataTheme}'>
										<table>
											<tr style='height:3em'>
												<td class='ui-icon-alert ui-alt-icon ui-btn-icon-left ui-nodisc-icon'></td>
												<td><h3>{title}</h3></td>
											</tr>
										</table>
									</div>
									<div class='ui-body ui-body-{dataTheme}'>
										<h4 style='font-weight:bold'>{state?.GetTranslatedString(16170)}</h4>
										<div>{{0}}</div>
									</div>";

            try
            {
                if (state != null)
                {
                    ListLabel llInstance = state.ListLabelInstance;

                    // The report name is looked up in the file repository by AutoProjectFile. An
                    // item that is not found leaves the name null, and Format then writes it as
                    // empty.
                    RepositoryItem reportFileRepItem = null;
                    // According to documentation, property AutoProjectFile is the resource name relative to the repository root.
                    if (llInstance.FileRepository.ContainsItem(llInstance.AutoProjectFile))
                        reportFileRepItem = llInstance.FileRepository.GetItem(llInstance.AutoProjectFile);

                    string reportFile = reportFileRepItem?.ExtractDisplayName();

                    message = string.Format(message, reportFile);
                }
            }
            catch (Exception ex)
            {
                // Any failure while resolving the report name drops the whole header block, and
                // only the caption and body are kept.
                Html5ViewerConfig.Logger.Debug(LogCategory.Viewer, "Html5Viewer({0}): GetFormattedErrorMessage: {1}", state?.InstanceId, ex.ToString());
                message = string.Empty;
            }

            // Line breaks become <br /> so stack traces keep their lines in HTML.
            msg = msg.Replace(Environment.NewLine, "<br />");
            string safeMessage =
            string.Format(@"<div class='ui-corner-all custom-corners'>
											{3}
											<div class='ui-body ui-body-{2}'>
												<h4 style='font-weight:bold'>{0}</h4>
												{1}
											</div>
										</div>", caption, pViewerOptions != null && pViewerOptions.ShowDetailedErrorMessages ? msg : "", dataTheme, message);

            result = WebControllerHelper.SetContent(result, safeMessage);
            // The error-message header lets the client tell error HTML apart from page HTML, since
            // both come back with status OK.
            WebControllerHelper.AddHeaders(this, result, "error-message", "1");
            WebControllerHelper.SetContentType(this, result, new MediaTypeHeaderValue("text/html"));
            return result;
        }
        /// <summary>
        /// HTML-encodes the exception message and stack trace before they are placed into the
        /// markup.
        /// </summary>
        [NonAction]
        IActionResult GetFormattedErrorMessage(Exception ex, ViewerPrintState state)
        {
            return GetFormattedErrorMessage(System.Web.HttpUtility.HtmlEncode(ex.Message), System.Web.HttpUtility.HtmlEncode(ex.StackTrace), state);
        }
        /// <summary>
        /// Uses a tab as the split and "&amp;" as the character to remove. For example,
        /// "&amp;Print\tCtrl+P" becomes "Print".
        /// </summary>
        internal static string GetTranslatedStringFromButton(string instanceId, uint stringRessourceID)
        {
            return GetTranslatedStringFromButton(instanceId, stringRessourceID, "\t", "&");
        }

        /// <summary>
        /// Keeps the text before the first splitString, strips every removeString, then
        /// HTML-encodes the result. It expects the instance to be in the cache.
        /// </summary>
        internal static string GetTranslatedStringFromButton(string instanceId, uint stringRessourceID, string splitString, string removeString)
        {
            string result = GetViewerPrintState(instanceId).GetTranslatedString(stringRessourceID);
            return System.Web.HttpUtility.HtmlEncode(result.Split(new string[] { splitString }, StringSplitOptions.None)[0].Replace(removeString, ""));
        }

        /// <summary>
        /// Encodes for JavaScript string literals when requested, and for HTML otherwise.
        /// </summary>
        internal static string GetTranslatedString(string instanceId, uint stringRessourceID, bool javaScriptEncode = false)
        {
            if (javaScriptEncode)
                return System.Web.HttpUtility.JavaScriptStringEncode(GetViewerPrintState(instanceId).GetTranslatedString(stringRessourceID));

            return System.Web.HttpUtility.HtmlEncode(GetViewerPrintState(instanceId).GetTranslatedString(stringRessourceID));
        }

        /// <summary>
        /// Returns the language pair of the current top state.
        /// </summary>
        internal static KeyValuePair<string, string> GetLanguage(string instanceId)
        {
            return GetViewerPrintState(instanceId).LlLanguagei18n;
        }

        /// <summary>
        /// Returns the export formats of the current top state, which is the drill-down child while
        /// one is open.
        /// </summary>
        internal static ReadOnlyCollection<string> GetSupportedExportFormats(string instanceId)
        {
            return GetViewerPrintState(instanceId).SupportedExportFormats;
        }
    }
}
