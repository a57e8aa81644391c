/*
 * Keeps the state of one viewer print job. It gets ListLabel instances from the controller and
 * runs a print or an HTML5 export on a background thread into an export folder for this instance.
 * Request threads block until the page they need has a file. The PageExportFinished handler fills
 * _pageLinks, which WaitForPage, GetPagePath, GetPageNumberById and PageCount read. A history of
 * page and drilldown states lets HistoryPush and HistoryPop move between drilldown levels,
 * swapping page links and report parameters. Dispose aborts the running job, waits for the threads
 * and any file export, deletes the results and closes the wait handles.
 */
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
using evrilix.Reporting.Web.Html5Viewer;

namespace evrilix.Reporting.Web
{
	/// <summary>
	/// Saves the state of a single print job
	/// </summary>
	internal class ViewerPrintState : IDisposable
	{
		/// <summary>
		/// In milliseconds, 3 × 3600 × 1000 = 10,800,000. Dispose uses it as the join timeout. The
		/// export thread uses it as the longest time it keeps its ListLabel instance open after the
		/// export ends.
		/// </summary>
		private const int _timeBeforeCleanup = 10800000; // 3 hours

        /// <summary>
        /// Page entries only update the page number of the current state in HistoryPush. Drilldown
        /// entries become the current state and are not pushed onto _history.
        /// </summary>
        internal enum HistoryItemType
        {
            /// <summary>
            /// While the current state is a drilldown, ExportPath adds the item's Data as a
            /// subfolder.
            /// </summary>
            Drilldown
            ,
            /// <summary>
            /// Switch to next page of document
            /// </summary>
            Page
        }

		/// <summary>
		/// One navigation state. PageLinks is filled when the state is left, so HistoryPop can
		/// restore the page files without printing again.
		/// </summary>
		[DebuggerDisplay("Data: {Data} , HistoryType: {HistoryType}, PageNumber: {PageNumber}")]
		internal class HistoryItem
		{
			public string Data { get; set; }
			/// <summary>
			/// HistoryPush stores the live _pageLinks object here, not a copy. For a drilldown,
			/// TriggerPrint then gives _pageLinks a new dictionary, so the stored one keeps the
			/// parent's pages.
			/// </summary>
			public ConcurrentDictionary<int, string> PageLinks { get; set; }
			public HistoryItemType HistoryType { get; set; }
			public int PageNumber { get; set; }
			public Dictionary<string, IEnumerable> ReportParameterDependencies { get; set; }
			public List<ReportParameterWithData> ReportParameters { get; set; }
		}

		/// <summary>
		/// Custom export target passed to ll.TriggerPrint and to Export.CustomTarget, and added to
		/// the instance's supported format list.
		/// </summary>
		private const string _html5ExportTarget = "HTML5";
		/// <summary>
		/// Name of the whole-report file inside ExportPath. GetPagePath(-1) returns it, and
		/// GetFullReportPath swaps its extension.
		/// </summary>
		private const string _fullReportFileName = "report.html";
		/// <summary>
		/// Sets the order in which formats are offered. GetNewInstance keeps only the ones the
		/// engine reports, in this order. For example, an engine list "pdf;xlsx" gives XLSX, PDF.
		/// </summary>
		private static readonly string[] _orderedUserFormats = new[] { "XLSX", "DOCX", "RTF", "PDF", "XLS", "DOC", "XML", "XPS", "TIFF", "PNG", "BMP", "JPG", "HTML5", "CSV" };

		/// <summary>
		/// Guards _exportingToFile and serves as the monitor through which TriggerExport wakes a
		/// waiting Dispose.
		/// </summary>
		private readonly object _exportLocker = new object();
		/// <summary>
		/// Stack of non-drilldown states that HistoryPop returns to.
		/// </summary>
		private ConcurrentStack<HistoryItem> _history = new ConcurrentStack<HistoryItem>();
		/// <summary>
		/// State objects the engine saves and restores by state id. They outlive each single
		/// ListLabel instance of this job.
		/// </summary>
		private ConcurrentDictionary<string, object> _llState = new ConcurrentDictionary<string, object>();
		/// <summary>
		/// Page number to exported file name. Only LlInstance_PageExportFinished adds entries.
		/// WaitForPage reads the keys to decide whether a page exists yet.
		/// </summary>
		private ConcurrentDictionary<int, string> _pageLinks = new ConcurrentDictionary<int, string>();
		/// <summary>
		/// GetNewInstance resets this for every instance. The parameter handlers set it once the
		/// user values are written into the project, so the values are written only once per
		/// instance.
		/// </summary>
		private bool _areReportParamsSet;
		/// <summary>
		/// True while the waiting request asked for the whole job (-1). Page events then do not set
		/// the page handle; only the end of the job does.
		/// </summary>
		private bool _waitFull;
		/// <summary>
		/// Lowest page number whose export releases the waiting request.
		/// </summary>
		private int _neededPage;
		/// <summary>
		/// Trigger id from the last parameter collection. TriggerPrint uses it when the client
		/// sends "undefined".
		/// </summary>
		private string _lastTriggerPrintID;
		private string _exportPath;
		/// <summary>
		/// Last raw parameter string. A different string clears ExportFinished so the report is
		/// exported again.
		/// </summary>
		private string _reportParamsBackup;
		/// <summary>
		/// The state shown now. It stays null until the first HistoryPush.
		/// </summary>
		private HistoryItem _currentState;
		/// <summary>
		/// ListLabel instance of the running print or export, or null. Abort and IsPrinting copy it
		/// into a local first because the job thread clears it.
		/// </summary>
		private ListLabel _ll;
		private Thread _printingThread;
		private Thread _exportThread;
		/// <summary>
		/// True while TriggerExport runs. Dispose waits under _exportLocker until it is false.
		/// </summary>
		private bool _exportingToFile;
		/// <summary>
		/// User parameter values keyed by parameter id without braces.
		/// </summary>
		private ConcurrentDictionary<string, string> _userReportParameters = new ConcurrentDictionary<string, string>();
		private IReportParameterRenderer _reportParamRenderer;
		// Set while no export runs, so Dispose and TriggerPrint of a state that never exported do not wait.
		private ManualResetEvent _exportFinishedWaitHandle = new ManualResetEvent(true);
		/// <summary>
		/// Set when the needed page arrives, when a parameter error occurs and when a job thread
		/// ends. WaitForPage blocks on it.
		/// </summary>
		private AutoResetEvent _waitForNeededPageWaitHandle = new AutoResetEvent(false);
		/// <summary>
		/// The finished export thread blocks on this before it drops its ListLabel instance, whose
		/// handle is in LlHandle. Dispose sets it, and so does TriggerExport after a global abort.
		/// </summary>
		private AutoResetEvent _closeMainListLabelWaitHandle = new AutoResetEvent(false);

		/// <summary>
		/// Set by the export thread to its instance's handle. TriggerPrint and TriggerExport pass
		/// it to ll.TriggerPrint, and the copy constructor takes it over.
		/// </summary>
		public int LlHandle { get; private set; }
		public Dictionary<string, IEnumerable> ReportParameterDependencies { get; private set; }
		public List<ReportParameterWithData> ReportParameters { get; private set; }
		/// <summary>
		/// True only after PrintingFinished fires with no error message. WaitForPage and
		/// StartExportAndWaitForPage return at once while it is true.
		/// </summary>
		public bool ExportFinished { get; private set; }
		public string ReportName { get; private set; }
		public string InstanceId { get; private set; }
		public string InstanceIdDrillDown { get; private set; }
		public string ErrorMessage { get; private set; }
		public string ErrorMessageClient { get; private set; }
		public ReadOnlyCollection<string> SupportedExportFormats { get; private set; }
		public KeyValuePair<string, string> LlLanguagei18n { get; private set; }
		public object PrintLocker { get; private set; }
		/// <summary>
		/// Set only in Dispose. After it is set, TriggerPrint returns false and TriggerExport does
		/// nothing.
		/// </summary>
		public bool GlobalAborted { get; private set; }
		public bool PrintAborted { get; private set; }
		[Obsolete("The HTML5 viewer is obsolete. Please switch to the WebReportViewer for browser based viewing. This class will be removed in future versions.",false)]
		public Html5ViewerOptions ViewerOptions { get; private set; }
		public string ReportParamsSaved { get; set; }
		public IReportParameterRenderer ReportParameterRenderer { get { return _reportParamRenderer; } }

		/// <summary>
		/// This is a reference to the ListLabel instance which initiated the last print job
		/// and can be used for debugging purpose.
		/// </summary>
		internal ListLabel ListLabelInstance { get; private set; }

        /// <summary>
        /// ViewerPrintState ctor
        /// </summary>
        /// <param name="reportName"></param>
        /// <param name="instanceId"></param>
        /// <param name="instanceIdDrillDown"></param>
        /// <param name="viewerOptions"></param>
        public ViewerPrintState(string reportName, string instanceId, string instanceIdDrillDown, Html5ViewerOptions viewerOptions)
		{
			// Logs through the viewerOptions parameter because ViewerOptions is assigned only
			// below.
			viewerOptions.Logger.Debug(LogCategory.WebService, "Html5Viewer({0}): ViewerPrintState.ctor(report: '{1}', drilldownInstance: {2})", instanceId, reportName, instanceIdDrillDown);
			PrintLocker = new object();
			InstanceId = instanceId;
			InstanceIdDrillDown = instanceIdDrillDown;
			ReportName = reportName;
			ViewerOptions = viewerOptions;
			// Must run after ReportName, InstanceId and ViewerOptions are set, because
			// GetNewInstance reads them. It fills the formats, ExportPath, language, strings and
			// the parameter renderer, then disposes its instance.
			GetNewInstance(true);
		}

		/// <summary>
		/// Copy ctor
		/// </summary>
		internal ViewerPrintState(ViewerPrintState printState, string instanceId, string instanceIdDrillDown)
			: this(printState.ReportName, instanceId, instanceIdDrillDown, printState.ViewerOptions)
		{
			// The this(...) call has already run the full init. Only the main job handle is taken
			// from the source state, so prints in the new state target the same job.
			LlHandle = printState.LlHandle;
		}

		public void Abort()
		{
			var ll = _ll;
			if (ll != null)
			{
				ViewerOptions.Logger.Debug(LogCategory.WebService, "Html5Viewer({0}): Aborting running LL job.", InstanceId);
                // The job threads catch LL_User_Aborted_Exception and treat it as an abort.
                ll.Core.LlPrintAbort();
			}
		}

        /// <summary>
        /// Get a new instance of the main (parent) ListLabel instance that will be used for printing and exporting.
        /// If <paramref name="init"/> is set to <c>true</c> then only the supported export formats, the language
        /// and the string resources are read, the instance is disposed and <c>null</c> is returned.
        /// </summary>
        /// <param name="init"></param>
        /// <returns></returns>
        private ListLabel GetNewInstance(bool init = false)
        {
            // A new instance has a fresh project, so the user parameters must be written into it
            // again.
            _areReportParamsSet = false;
            ViewerOptions.Logger.Debug(LogCategory.WebService, "Html5Viewer({0}): >ViewerPrintState.GetNewInstance(init: {1})", InstanceId, init);
            ListLabelRequestEventArgs eventArgs = new ListLabelRequestEventArgs(ReportName, InstanceId, ViewerOptions.CustomData, ViewerOptions.Logger, init);
            // Fills eventArgs.NewInstance and eventArgs.ExportPath, which the code below reads.
            Html5ViewerController.GetNewListLabel(eventArgs, ViewerOptions.OnListLabelRequestDelegate, InstanceId);
            if (init)
            {
                // The engine returns a semicolon-separated list. It is uppercased to match
                // _orderedUserFormats.
                var formats = eventArgs.NewInstance.Core.LlGetOptionString(LlOptionString.SupportedExportFormats).ToUpperInvariant().Split(';');
                SupportedExportFormats = _orderedUserFormats.Where(x => formats.Contains(x)).ToList().AsReadOnly();

                // Set only in the init pass. A drilldown state uses its own id as the folder name.
                // The ExportPath getter later adds the drilldown subfolder.
                ExportPath = Path.Combine(eventArgs.ExportPath, InstanceIdDrillDown ?? InstanceId);

                var llLang = (LlLanguage)eventArgs.NewInstance.Core.LlGetOption(LlOption.Language).ToInt32();
                LlLanguagei18n = ReportParametersHelper.GetLanguagei18n(llLang, ViewerOptions.ReportParameterDateFormatCulture);

#pragma warning disable 618
                LoadStringResources(eventArgs.NewInstance);
                // The renderer gets the language key, the date pattern and translated labels. Each
                // id must be in _resourceStringIDs, or GetTranslatedString returns its placeholder
                // text.
                _reportParamRenderer = new Html5Viewer.DefaultReportParameterRenderer(ViewerOptions,

                    LlLanguagei18n.Key,

                    ReportParametersHelper.GetDatePattern(llLang, ViewerOptions.ReportParameterDateFormatCulture),
                    GetTranslatedString(16121u),
                    GetTranslatedString(33164u),
                    GetTranslatedString(33167u),
                    GetTranslatedString(33168u),
                    GetTranslatedString(33169u),
                    GetTranslatedString(16118u),
                    GetTranslatedString(802u),
                    GetTranslatedString(803u),
                    GetTranslatedString(800u),
                    GetTranslatedString(801u));
#pragma warning restore 618

                // Only the values read above outlive the init instance.
                eventArgs.NewInstance.Dispose();
                return null;
            }
            // Created each time because ClearCurrentResults may have deleted the folder.
            Directory.CreateDirectory(ExportPath);

            eventArgs.NewInstance.PageExportFinished += LlInstance_PageExportFinished;
            eventArgs.NewInstance.Core.LlSetOption(LlOption.DispLayoutNoAutoProject, 1);
            eventArgs.NewInstance.Core.LlSetOption(LlOption.DispPreviewCreateWindow, 1);
            eventArgs.NewInstance.Core.LlXSetParameter(LlExtensionType.Export, _html5ExportTarget, "XHTML.ToolbarType", "0");
            // Prefix the exported HTML uses for picture URLs: base URL, instance id, the current
            // UTC seconds since 1970 times 100000, then the picture name. Each new instance
            // therefore gets a different prefix.
            eventArgs.NewInstance.Core.LlXSetParameter(LlExtensionType.Export, _html5ExportTarget, "HTML5.PicturePrefix", Html5ViewerRenderer.BaseUrl + "/Html5Viewer/Picture?instanceId=" + InstanceId + "&tst=" + (DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds * 100000) + "&picName=");
            eventArgs.NewInstance.ReportParametersCollected += LlInstance_ReportParametersCollected;
            eventArgs.NewInstance.ReportParametersCollectionFinished += LlInstance_ReportParametersCollectionFinished;
            eventArgs.NewInstance.SaveReportStateItem += LlInstance_SaveReportStateItem;
            eventArgs.NewInstance.RestoreReportStateItem += LlInstance_RestoreReportStateItem;

            // An error message keeps ExportFinished false, so the next StartExportAndWaitForPage
            // exports again.
            eventArgs.NewInstance.PrintingFinished += (c, d) =>
            {
                this.ExportFinished = string.IsNullOrWhiteSpace(ErrorMessage);
            };
            // Limits the instance to the filtered formats plus the HTML5 target this class renders
            // to.
            eventArgs.NewInstance.Core.LlSetOptionString(LlOptionString.SupportedExportFormats, string.Join(";", SupportedExportFormats) + ";" + _html5ExportTarget);

            ViewerOptions.Logger.Debug(LogCategory.WebService, "Html5Viewer({0}): <ViewerPrintState.GetNewInstance()  --->  LL Handle: {1}", InstanceId, eventArgs.NewInstance.Core.Handle.ToString());
            // Only print instances are kept here; the init instance is disposed before this point.
            ListLabelInstance = eventArgs.NewInstance;
            return eventArgs.NewInstance;
        }

        /// <summary>
        /// Skips while user parameters are still waiting to be written. The ?? keeps the first list
        /// seen until HistoryPush or HistoryPop replaces it.
        /// </summary>
        private void LlInstance_ReportParametersCollectionFinished(object sender, ReportParametersCollectedEventArgs e)
		{
			if (_userReportParameters.Count > 0 && !_areReportParamsSet)
			{
				return;
			}
			ReportParameters = ReportParameters ?? e.ReportParameters;
			ReportParameterDependencies = ReportParameterDependencies ?? e.ReportParameterDependencies;
		}

		/// <summary>
		/// For a drilldown the current state's Data becomes a subfolder. For example, _exportPath
		/// "…\abc" with Data "12_3" gives "…\abc\12_3".
		/// </summary>
		public string ExportPath
		{
			get
			{
				if (_currentState != null && _currentState.HistoryType == HistoryItemType.Drilldown)
					return Path.Combine(_exportPath, _currentState.Data);
				else
					return _exportPath;
			}
			private set { _exportPath = value; }
		}

		/// <summary>
		/// Wait until the printing job exported the desired page
		/// </summary>
		/// <param name="pageNumber"><b>-1</b> // Wait until the whole print job is finished <br/>
		/// <b>x</b> // Wait until page x is exported</param>
		private void WaitForPage(int pageNumber)
		{
			ViewerOptions.Logger.Debug(LogCategory.WebService, "Html5Viewer({0}): >ViewerPrintState.WaitForPage(page: {1})", InstanceId, pageNumber);
			// A finished job has every page on disk, so there is nothing to wait for.
			if (ExportFinished)
			{
				ViewerOptions.Logger.Debug(LogCategory.WebService, "Html5Viewer({0}): <ViewerPrintState.WaitForPage(page: {1})  -->  ExportFinished=true", InstanceId, pageNumber);
				return;
			}

			// Recomputed on every call. The page handler reads it to decide whether a page may
			// wake this waiter.
			_waitFull = pageNumber == -1;
			if (!_waitFull)
			{
				//Check if page alreadys was generated but exporting is not finished yet
				if (!_pageLinks.ContainsKey(pageNumber))
					_neededPage = pageNumber;
				else
				{
					ViewerOptions.Logger.Debug(LogCategory.WebService, "Html5Viewer({0}): <ViewerPrintState.WaitForPage(page: {1})  -->   found in _pageLinks, returning.", InstanceId, pageNumber);
					return;
				}
			}
			// The wait ends when the whole job was asked for, when no job prints any more, or when
			// any page ≥ pageNumber exists. For example, a request for page 5 with pages 1–3 ready
			// and printing still running waits again after a stray Set.
			ViewerOptions.Logger.Debug(LogCategory.WebService, "Html5Viewer({0}): ViewerPrintState._neededPage = {2}, waiting for page...", InstanceId, pageNumber, _neededPage);
			// AutoResetEvent: one Set releases exactly one waiting request and resets the event. A Set
			// left by a page that no request waited for releases the wait early, so it goes on while
			// the job prints and has not reached the page.
			do
				_waitForNeededPageWaitHandle.WaitOne();
			while (!_waitFull && IsPrinting() && !_pageLinks.Keys.Any(page => page >= pageNumber));
			ViewerOptions.Logger.Debug(LogCategory.WebService, "Html5Viewer({0}): <ViewerPrintState.WaitForPage(page: {1}) -->  waiting is over.", InstanceId, pageNumber, _neededPage);
		}

		private void LlInstance_RestoreReportStateItem(object sender, ReportStateItemEventArgs e)
		{
			object value;
			// A state id that was never saved leaves StateObject as the engine passed it.
			if (_llState.TryGetValue(e.StateId, out value))
			{
				e.StateObject = value;
			}
		}

		private void LlInstance_SaveReportStateItem(object sender, ReportStateItemEventArgs e)
		{
			// Insert or overwrite, so the last saved value for an id wins.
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
			ViewerOptions.Logger.Debug(LogCategory.WebService, "Html5Viewer({0}): >ViewerPrintState.LlInstance_PageExportFinished() [_waitFull: {1}, e.Page: {2}, _neededPage: {3}]", InstanceId, _waitFull, e.Page, _neededPage);
			// The file is stored before the Set, so the woken waiter's loop check finds the page.
			_pageLinks[e.Page] = e.FileName;
			// With _neededPage 4, page 3 is only stored, and page 4 or any later page sets the
			// handle.
			if (!_waitFull && e.Page >= _neededPage)
			{
				ViewerOptions.Logger.Debug(LogCategory.WebService, "Html5Viewer({0}): ViewerPrintState: Setting _waitForNeededPageWaitHandle at page {1}.", InstanceId, e.Page);
				_waitForNeededPageWaitHandle.Set();
			}
			ViewerOptions.Logger.Debug(LogCategory.WebService, "Html5Viewer({0}): <ViewerPrintState.LlInstance_PageExportFinished()", InstanceId);
		}

		private void LlInstance_ReportParametersCollected(object sender, ReportParametersCollectedEventArgs e)
		{
			_lastTriggerPrintID = e.TriggerPrintID;
			// On the first collection with pending user values, the values are written into the
			// project, the flag is set, and the event answers FilterExpressionParameterError. The
			// else branch skips that return type.
			if (_userReportParameters.Count > 0 && !_areReportParamsSet)
			{
				// Uses _ll, which both job threads assign before they start the engine call that
				// raises this event.
				using (var projectList = new Dom.ProjectList(_ll))
				{
					projectList.GetFromParent();
					foreach (var paramItem in projectList.ReportParameters)
					{
						foreach (var reportParam in _userReportParameters)
						{
							// Project ids carry braces. For example, "{ABC}" matches key "ABC".
							// The first matching key wins.
							if (paramItem.Id.Trim(new char[] { '{', '}' }) == reportParam.Key)
							{
								paramItem.CurrentContents = reportParam.Value;
								break;
							}
						}
					}
				}
				_areReportParamsSet = true;
				e.ReturnType = ReportParametersCollectedReturnType.FilterExpressionParameterError;
			}
			else if (e.ReturnType != ReportParametersCollectedReturnType.FilterExpressionParameterError)
			{
				// Without an error message, both error fields are overwritten with the event's
				// empty values.
				ErrorMessage = e.NeedDataError;
				ErrorMessageClient = e.ParameterToErrorTextMapping;
				if (!string.IsNullOrWhiteSpace(ErrorMessage))
				{
					// Newlines become HTML line breaks because the message is shown in the
					// browser.
					ErrorMessage = ErrorMessage.Replace("\n", "</br>");
					// Wakes the waiting request so it returns with the error instead of waiting
					// for a page that will not come.
					_waitForNeededPageWaitHandle.Set();
					e.ReturnType = ReportParametersCollectedReturnType.Error;
				}
				// Keeps parameters already stored and takes the event's list only when none are
				// stored.
				ReportParameters = ReportParameters ?? e.ReportParameters;
				ReportParameterDependencies = ReportParameterDependencies ?? e.ReportParameterDependencies;
			}
		}

		/// <summary>
		/// Runs ll.TriggerPrint on a background thread for a drilldown or a page request, then
		/// waits for pageNum (-1 means the whole job). Returns false when GlobalAborted is set or
		/// when an abort happened with no error message.
		/// </summary>
		public bool TriggerPrint(string data, bool isDrillDown, int pageNum, int flags)
		{
			ViewerOptions.Logger.Debug(LogCategory.WebService, "Html5Viewer({0}): >ViewerPrintState.TriggerPrint(data: {1}, isDrilldown: {2}, pageNum: {3}, flags: {4})", InstanceId, data, isDrillDown, pageNum, flags);
			if (isDrillDown)
			{
				// A drilldown does not wait for the main export. It signals the handle instead, so
				// later non-drilldown calls and Dispose do not block on it either.
				_exportFinishedWaitHandle.Set();
			}
			else
			{
				_exportFinishedWaitHandle.WaitOne();
			}
			if (_printingThread != null)
			{
				// Only one print thread runs per state. The previous one must end before the next
				// starts.
				_printingThread.Join();
				if (GlobalAborted)
				{
					ViewerOptions.Logger.Debug(LogCategory.WebService, "Html5Viewer({0}): <ViewerPrintState.TriggerPrint() --->  GlobalAborted", InstanceId);
					return false;
				}
			}
			// Drops Sets left over from the previous job before waiting again.
			_waitForNeededPageWaitHandle.Reset();
			// The print thread writes this variable, and it is read after WaitForPage returns.
			var printAborted = false;
			if (data == "undefined")
				data = _lastTriggerPrintID;

			ExportFinished = false;
			if (isDrillDown)
			{
				// For example, "12:3" becomes "12_3", which is used as the history data and as the
				// subfolder name.
				var fileName = data.Replace(":", "_");
				// The name must resolve to a child folder of _exportPath. For example, "..\x" is
				// rejected.
				if (!IsInsideExportFolder(fileName))
				{
					throw new ArgumentException("Invalid drilldown data.", nameof(data));
				}
				// HistoryPush stores the current _pageLinks in the current state. The new
				// dictionary keeps the drilldown's pages apart from it.
				HistoryPush(fileName, HistoryItemType.Drilldown, pageNum);
				_pageLinks = new ConcurrentDictionary<int, string>();
			}
			else if (pageNum != -1)
			{
				// A plain page request prints again from scratch, so the old links and files are
				// removed.
				_pageLinks.Clear();
				ClearCurrentResults();
			}
			_printingThread = new Thread(() =>
			{
				try
				{
					// Each print gets its own instance, disposed when the using ends.
					using (var ll = GetNewInstance(false))
					{
						try
						{
							ViewerOptions.Logger.Debug(LogCategory.WebService, "Html5Viewer({0}): ViewerPrintState.TriggerPrint():  Calling LL.TriggerPrint in child thread.", InstanceId);
							// Published so Abort, IsPrinting and the parameter handler act on this
							// job.
							this._ll = ll;
							ll.ForceSingleThread = true;					
							// Writes into ExportPath, which already includes the drilldown
							// subfolder after HistoryPush.
							ll.TriggerPrint(LlHandle, data, _html5ExportTarget, ExportPath, _fullReportFileName, flags);
						}
						catch (LL_User_Aborted_Exception)
						{
							// The printing was aborted
							printAborted = string.IsNullOrWhiteSpace(ErrorMessage);
						}
						finally
						{							
							// Wakes the waiter even when the needed page never arrived.
							this._ll = null;
							_waitForNeededPageWaitHandle.Set();
						}
					}
				}
				catch (Exception e)
				{
					// Any other failure, including one from GetNewInstance, becomes the HTML error
					// message and is not rethrown.
					ErrorMessage = FormatErrorMessage(e.Message, e.StackTrace);
					ViewerOptions.Logger.Error(LogCategory.WebService, "Html5Viewer.ViewerPrintState[{0}].TriggerPrint()   -->  Error: {1}", InstanceId, e.ToString());
				}
			});
			// A background thread does not keep the process alive.
			_printingThread.IsBackground = true;
			_printingThread.Start();

			WaitForPage(pageNum);

			ViewerOptions.Logger.Debug(LogCategory.WebService, "Html5Viewer({0}): <ViewerPrintState.TriggerPrint()   -->  printAborted: {1}", InstanceId, printAborted);
			return !printAborted;
		}

		/// <summary>
		/// Starts the full HTML5 export of the main report on a thread unless a job is already
		/// printing, then waits for the page. An exception the thread stored is rethrown here, and
		/// an abort makes it return false.
		/// </summary>
		public bool StartExportAndWaitForPage(int waitForPageNum)
		{
			if (ExportFinished)
			{
				return true;
			}
			ViewerOptions.Logger.Debug(LogCategory.WebService, "Html5Viewer({0}): >ViewerPrintState.StartExportAndWaitForPage(waitForPageNum: {1})", InstanceId, waitForPageNum);
			var printAborted = false;
			Exception exportException = null;
			// When a job already runs, this call only waits on it.
			if (!IsPrinting())
			{
				// Marks an export as running, so a non-drilldown TriggerPrint and Dispose block
				// until it ends.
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

								// HTML export with the HTML5 custom target at 300 DPI, writing
								// report.html into ExportPath, with no result shown.
								var exportConfig = new ExportConfiguration(LlExportTarget.Html, Path.Combine(ExportPath, _fullReportFileName), ll.AutoProjectFile) { ShowResult = false, BoxType = LlBoxType.Undefined };
								exportConfig.ExportOptions.Add("Export.CustomTarget", _html5ExportTarget);
								exportConfig.ExportOptions.Add(LlExportOption.DpiX, "300");
								if (ViewerOptions.UseOriginalURLsForImages)
								{								
									exportConfig.ExportOptions.Add("XHTML.UseOriginalURLsForImages", "1");
								}
								// Stored before the export, so later TriggerPrint and
								// TriggerExport calls can address this job.
								LlHandle = ll.Core.Handle;
								ll.Export(exportConfig);
							}
							catch (LL_User_Aborted_Exception)
							{
								// The printing was aborted
								ViewerOptions.Logger.Debug(LogCategory.WebService, "Html5Viewer({0}): ViewerPrintState.StartExportAndWaitForPage() was aborted", InstanceId);
								printAborted = true;
								PrintAborted = true;
							}
							catch (Exception e)
							{
								// Kept for the waiting request thread and rethrown to the outer
								// catch, which logs it and sets the error message.
								exportException = e;
								throw;
							}
							finally
							{
								// Wakes the waiters and marks the export done first. The thread
								// then holds the instance until _closeMainListLabelWaitHandle is
								// set or 3 hours pass, and only after that clears _ll and disposes
								// the instance.
								_waitForNeededPageWaitHandle.Set();
								_exportFinishedWaitHandle.Set();
								_closeMainListLabelWaitHandle.WaitOne(_timeBeforeCleanup);
								_ll = null;
							}
						}
					}
					catch (Exception e)
					{
						ViewerOptions.Logger.Error(LogCategory.WebService, "Html5Viewer.ViewerPrintState[{0}].StartExportAndWaitForPage() --->  Error: {1}", InstanceId, e.ToString());
						ErrorMessage = FormatErrorMessage(e.Message, e.StackTrace);
						// Sets the handles again, because the failure may have come before the
						// inner finally ran.
						_waitForNeededPageWaitHandle.Set();
						_exportFinishedWaitHandle.Set();
					}
					finally
					{
						// Cleared when the thread ends, so Dispose finds nothing to join.
						_exportThread = null;
					}
				});
				_exportThread.IsBackground = true;
				_exportThread.Start();
			}
			WaitForPage(waitForPageNum);
			// Set only if the thread failed before WaitForPage returned.
			if (exportException != null)
			{
				ViewerOptions.Logger.Error(LogCategory.WebService, "Html5Viewer({0}): ViewerPrintState.StartExportAndWaitForPage() failed: {1}", InstanceId, exportException);
				throw exportException;
			}

			ViewerOptions.Logger.Debug(LogCategory.WebService, "Html5Viewer({0}): <ViewerPrintState.StartExportAndWaitForPage(waitForPageNum: {1})  --->  printAborted: {2}", InstanceId, waitForPageNum, printAborted);
            return !printAborted;
		}

		/// <summary>
		/// Builds an HTML table with the encoded message. The encoded stack trace is added when the
		/// running instance has debugging on or ShowStacktrace is set.
		/// </summary>
		public string FormatErrorMessage(string message, string stackTrace)
		{

			string html = "<table><tr><td class='ui-icon-alert ui-alt-icon ui-btn-icon-left ui-nodisc-icon'>" +
				"</td><td><div>" + System.Web.HttpUtility.HtmlEncode(message) + "</div>";
			if ((_ll != null && _ll.Debug != LlDebug.None) || ViewerOptions.ShowStacktrace)
			{
				html += "<br /><div class='stacktrace'>" + System.Web.HttpUtility.HtmlEncode(stackTrace) + "</div>";
			}
            html += "</td></tr></table>";
			return html;
		}

		/// <summary>
		/// -1 returns the whole-report file. An unknown page number is logged and returns an empty
		/// string.
		/// </summary>
		public string GetPagePath(int pageNum)
		{
            if (pageNum == -1)
            {
                return Path.Combine(ExportPath, _fullReportFileName);
            }
            ViewerOptions.Logger.Debug(LogCategory.WebService, "Html5Viewer({0}): >ViewerPrintState.GetPagePath(pageNum: {1})", InstanceId, pageNum);
            string val = "";
			try
			{
				val = _pageLinks[pageNum];
			}
			catch (Exception e)
			{
				ViewerOptions.Logger.Debug(LogCategory.WebService, "Html5Viewer({0}): ViewerPrintState.GetPagePath exception: {1}", InstanceId, e.Message);
			}
			ViewerOptions.Logger.Debug(LogCategory.WebService, "Html5Viewer({0}): <ViewerPrintState.GetPagePath(pageNum: {1})   ---> {2}", InstanceId, pageNum, val);
			return val;
		}

		public int GetPageNumberById(string pageId)
		{
			// Polls every 500 ms until a page whose file name without extension equals pageId has
			// been exported, or no job is printing any more; an unknown id then fails in First().
			while (_pageLinks.Where(i => Path.GetFileNameWithoutExtension(i.Value) == pageId).Count() == 0 && IsPrinting())
				Thread.Sleep(500);
			return _pageLinks.Where(i => Path.GetFileNameWithoutExtension(i.Value) == pageId).First().Key;
		}

		/// <summary>
		/// Deletes ExportPath recursively, which is the drilldown subfolder while a drilldown is
		/// current. It retries after 500 ms on IOException, up to five tries.
		/// </summary>
		private void ClearCurrentResults()
		{
			ViewerOptions.Logger.Debug(LogCategory.WebService, "Html5Viewer({0}): >ViewerPrintState.ClearCurrentResults()", InstanceId);
			if (Directory.Exists(ExportPath))
			{
				var attempts = 5;
				for (int i = 0; i < attempts; i++)
				{
					try
					{
						Directory.Delete(ExportPath, true);
					}
					catch (IOException)
					{
						if (i < attempts)
						{
							Thread.Sleep(500);
						}
						else
						{
							throw;
						}
						continue;
					}
					break;
				}
			}
			ViewerOptions.Logger.Debug(LogCategory.WebService, "Html5Viewer({0}): <ViewerPrintState.ClearCurrentResults()", InstanceId);
		}

		/// <summary>Set new ReportParameters for this client / report combination</summary>
		/// <param name="reportParams"></param>
		public List<ReportParameterError> SetReportParameters(string reportParams)
		{
			// A changed string clears ExportFinished, so the next StartExportAndWaitForPage
			// exports again.
			if (_reportParamsBackup != reportParams)
			{
				_reportParamsBackup = reportParams;
				ExportFinished = false;
			}
			// The helper writes the parsed values into _userReportParameters, where the parameter
			// handlers pick them up, and returns any errors.
			return ReportParametersHelper.SetReportParameters(reportParams, _userReportParameters, ReportParameters, _reportParamRenderer);
		}

		/// <summary>
		/// Pushes the current HistoryState to the History if the current HistoryState is not HistoryItemType.Drilldown
		/// </summary>
		public void HistoryPushCurrentState()
		{
			if (_currentState != null && _currentState.HistoryType != HistoryItemType.Drilldown)
				_history.Push(_currentState);
		}

		public void HistoryPush(string data, HistoryItemType type, int pageNum)
		{
			ViewerOptions.Logger.Debug(LogCategory.WebService, "Html5Viewer({0}): >ViewerPrintState.HistoryPush(data: {1}, type: {2}, pageNum: {3})", InstanceId, data, type, pageNum);
			// A page change only updates the current state's page number.
			if ((type == HistoryItemType.Page) && // No new HistoryItem for Page, because Page can NOT lead to a NEW Report
				(_currentState != null))
			{
				_currentState.PageNumber = pageNum;
				return;
			}

			var newHistoryItem = new HistoryItem { Data = data, HistoryType = type, PageNumber = pageNum };
			if (_currentState != null)
			{
				// States are saved only when the last job had no error.
				if (string.IsNullOrWhiteSpace(ErrorMessage))
				{
					if (newHistoryItem.HistoryType == HistoryItemType.Drilldown) //store report parameters only at new drilldown (page do not have report parameters)
					{
						if (ReportParameters != null)
						{
							// Copies are saved for HistoryPop. The live fields are then cleared so
							// the drilldown's own parameters are taken in by the ?? in the
							// handlers.
							_currentState.ReportParameters = new List<ReportParameterWithData>(ReportParameters);
						}
						if (ReportParameterDependencies != null)
						{
							_currentState.ReportParameterDependencies = new Dictionary<string, IEnumerable>(ReportParameterDependencies);
						}
						ReportParameters = null;
						ReportParameterDependencies = null;
					}
					// Stores the live dictionary; TriggerPrint replaces _pageLinks right after a
					// drilldown push.
					_currentState.PageLinks = _pageLinks;

					if (newHistoryItem.HistoryType != HistoryItemType.Drilldown)//Do not store Drilldown in History (It is stored in _currentState)
						_history.Push(_currentState);
				}
			}

			// While the current state is a drilldown it stays current and the new item is dropped,
			// so ExportPath keeps that subfolder.
			if (_currentState == null || (_currentState != null && _currentState.HistoryType != HistoryItemType.Drilldown))
				_currentState = newHistoryItem;

			ViewerOptions.Logger.Debug(LogCategory.WebService, "Html5Viewer({0}): <ViewerPrintState.HistoryPush()", InstanceId);
		}

		public HistoryItem HistoryPop()
		{
			ViewerOptions.Logger.Debug(LogCategory.WebService, "Html5Viewer({0}): >ViewerPrintState.HistoryPop()   [History.Count = {1}]", InstanceId, _history.Count);
			// With an empty history the current state is returned unchanged.
			if (_history.Count == 0)
			{
				return _currentState;
			}
			// _currentState is still the drilldown here, so ClearCurrentResults deletes the
			// drilldown's subfolder.
			if (_currentState.HistoryType == HistoryItemType.Drilldown)
			{
				ClearCurrentResults();
			}

			if (_history.TryPop(out HistoryItem poppedItem))
			{
				if (_currentState.HistoryType == HistoryItemType.Drilldown)
				{
					// Restores the parameters that HistoryPush saved when the drilldown was
					// entered.
					ReportParameters = poppedItem.ReportParameters;
					ReportParameterDependencies = poppedItem.ReportParameterDependencies;
				}
				// Restores the parent's page files and makes ExportPath point at the parent folder
				// again.
				_pageLinks = poppedItem.PageLinks;
				_currentState = poppedItem;
				ViewerOptions.Logger.Debug(LogCategory.WebService, "Html5Viewer({0}): <ViewerPrintState.HistoryPop()", InstanceId);
				return poppedItem;
			}
			else
			{
				return _currentState;
			}
		}

		public bool IsHistoryEmpty { get { return _history.Count == 0; } }
		/// <summary>
		/// Counts only the pages exported so far.
		/// </summary>
		public int PageCount { get { return _pageLinks.Count; } }
		public bool IsDrillDownInstance { get { return !string.IsNullOrEmpty(InstanceIdDrillDown); } }
		private bool IsPrinting()
		{
			var ll = _ll;
			return ll != null && ll.Core.IsPrinting;
		}

		/// <summary>
		/// Checks the base folder, not the drilldown subfolder, with a case-sensitive comparison.
		/// For base "C:\exp\abc", "12_3" gives "C:\exp\abc\12_3" and passes, "..\def" gives
		/// "C:\exp\def" and fails. An empty name resolves to the base itself and fails the length
		/// check.
		/// </summary>
		private bool IsInsideExportFolder(string folderName)
		{
			var basePath = Path.GetFullPath(_exportPath);
			var fullPath = Path.GetFullPath(Path.Combine(basePath, folderName));
			var prefix = basePath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			return fullPath.StartsWith(prefix, StringComparison.Ordinal) && fullPath.Length > prefix.Length;
		}

		#region resources

		/// <summary>
		/// Contains all resource strings needed throughout the call of this job
		/// </summary>
		private Dictionary<uint, string> _localizedStrings;

		/// <summary>
		/// Every id passed to GetTranslatedString must be in this list. LoadStringResources loads
		/// each one from the resource module of the init instance.
		/// </summary>
		public static readonly uint[] _resourceStringIDs =
		{
			NativeMethods.IDS_PREPARE_EXPORT,
			NativeMethods.IDS_REPORT_PRINT_PROGRESS,
			NativeMethods.IDS_OPERATION_ABORTED,
			NativeMethods.IDS_INVALID_FILTER_PARAMS,
			NativeMethods.IDS_FILTER_PARAMS_TITLE,
			NativeMethods.IDS_OK,
			NativeMethods.IDS_MONTH_JULY,
			NativeMethods.IDS_DAY_TUESDAY,
			NativeMethods.IDS_CALENDAR_JULY_2016,
			NativeMethods.IDS_CALENDAR_SEPTEMBER_2015,
			16121, 33164, 33167, 33168, 33169, 16118, 802, 803, 800, 801, // the report parameter form
			9059, 16170, 16038, // the error boxes
		};

		/// <summary>
		/// Get all the string resources need for this thread from the current ListLabel instance.
		/// </summary>
		/// <param name="ll"></param>
		private void LoadStringResources(ListLabel ll)
		{
			_localizedStrings = new Dictionary<uint, string>(_resourceStringIDs.Length);
			// Handle of the module that holds the translated resource strings.
			var hresfile = ll.Core.LlGetOption(LlOption.DispResourceModule);
			var stringBuilder = new StringBuilder(1024);
			foreach (var stringID in _resourceStringIDs)
			{
				// A return of 0 means the string could not be loaded. The failure is logged and
				// that id is left out.
				var lret = NativeMethods.LoadString(hresfile, stringID, stringBuilder, stringBuilder.Capacity + 1);
				if (lret == 0)
				{
					ViewerOptions.Logger.Error(LogCategory.WebService, "Html5Viewer({0}): LoadString of translation failed for String ID {1}", InstanceId, stringID);
				}
				// An id listed twice is stored only once.
				if ((lret != 0) && !_localizedStrings.ContainsKey(stringID))
				{
					_localizedStrings.Add(stringID, stringBuilder.ToString());
				}
				// Cleared so the next string does not append to this one.
				stringBuilder.Clear();
			}
		}

		/// <summary>
		/// Get the translated string for the given string resource ID. The resource ID
		/// has to be one of the string resources defined in ViewerPrintState._resourceStringIDs.
		/// </summary>
		/// <param name="stringRessourceID"></param>
		/// <returns>The string resource which is needed for this print job, or <c>[non-loaded resource: ID]</c> if the resource was not loaded</returns>
		internal string GetTranslatedString(uint stringRessourceID)
		{
			// Returns a placeholder before the strings are loaded or for an id not in the list,
			// for example "[non-loaded resource: 802]".
			if (_localizedStrings == null || !_localizedStrings.TryGetValue(stringRessourceID, out var retVal))
			{
				return "[non-loaded resource: " + stringRessourceID + "]";
			}
			return retVal;
		}

		#endregion resources

        /// <summary>
        /// Get the path for the report export result document
        /// </summary>
        /// <param name="target">The <see cref="LlExportTarget"/> in lower case</param>
        /// <returns></returns>
        internal string GetFullReportPath(string target)
		{
			var fileName = _fullReportFileName;
			var targetEnum = ExportEnumHelper.GetTargetFromString(target);
			if (_formatsToZip.Contains(targetEnum))
			{
				fileName = Path.ChangeExtension(fileName, "zip");
			}
			else
			{
				fileName = Path.ChangeExtension(fileName, ExportEnumHelper.GetExtensionFromExportTarget(targetEnum));
			}
			return Path.Combine(ExportPath, fileName);
		}

		/// <summary>
		/// Targets whose result GetFullReportPath names with a .zip extension.
		/// </summary>
		private readonly static LlExportTarget[] _formatsToZip = new[]
						{
							LlExportTarget.Csv,
							LlExportTarget.TextApproximated,
							LlExportTarget.Multidoc,
							LlExportTarget.Msg,
							LlExportTarget.Mapi
						};

		/// <summary>
		/// Trigger an <b>instant print</b> and export to the desired file format.
		/// </summary>
		/// <param name="target">The export format, must be <b>lower case</b>.</param>
		public void TriggerExport(string target, string data)
		{
			// After Dispose has started, no export runs.
			if (GlobalAborted) return;
			// Set under the lock, so a Dispose that takes the lock afterwards waits for this
			// export.
			lock (_exportLocker)
			{
				_exportingToFile = true;
			}
            try
            {
                var fileStorage = GetFullReportPath(target);
                var fileName = Path.GetFileName(fileStorage);
                ListLabelRequestEventArgs eventArgs = new ListLabelRequestEventArgs(ReportName, InstanceId, ViewerOptions.CustomData, ViewerOptions.Logger, false);
                // A separate instance, not _ll, so Abort and IsPrinting do not see this export.
                Html5ViewerController.GetNewListLabel(eventArgs, ViewerOptions.OnListLabelRequestDelegate, InstanceId);
                
                using (var ll = eventArgs.NewInstance)
                {
                    var t = ExportEnumHelper.GetTargetFromString(target);
                    // With AutoPageSplit on, a PDF request becomes a merged PDF export.
                    if ((ll.ExportOptions[LlExportOption.AutoPageSplit] == "1") &&  // page splitting => merged export
                        (t == LlExportTarget.Pdf))
                    {
                        t = LlExportTarget.MergedPdf;
                    }
                    if (t == LlExportTarget.Xhtml)
                    {
                        ll.Core.LlXSetParameter(LlExtensionType.Export, target, "XHTML.ToolbarType", "0");
                    }
                    // Zip results get flags, a file name and a default path so the files are
                    // written as report.zip into ExportPath.
                    if (fileName.EndsWith(".zip"))
                    {
                        ll.ExportOptions.Add(LlExportOption.OptionsStringFlags, "1");
                        ll.ExportOptions.Add(LlExportOption.FileName, fileName);
                        ll.ExportOptions.Add(LlExportOption.DefaultExportPath, ExportPath);
                    }
                    // The name passed to the engine gets the extension of the possibly changed
                    // target.
                    fileName = Path.ChangeExtension(fileName, ExportEnumHelper.GetExtensionFromExportTarget(t));
                    ll.ForceSingleThread = true;
                    // Runs against the main job handle and writes into ExportPath.
                    ll.TriggerPrint(LlHandle, data, target, ExportPath, fileName);
                }
            }
            finally
			{
				// Always runs, even after an exception, so Dispose does not wait forever.
				lock (_exportLocker)
				{
					_exportingToFile = false;
					// Wakes a Dispose that waits for this export to end.
					Monitor.PulseAll(_exportLocker);
					if (GlobalAborted)
					{
						// Dispose may have come in during this export. Releasing the export
						// thread's held instance here lets it finish.
						_closeMainListLabelWaitHandle.Set();
					}
				}
			}

		}

		/// <summary>
		/// Writes some important session properties to the logger
		/// </summary>
		internal void DebugDump()
		{
			ViewerOptions.Logger.Debug(LogCategory.WebService, "ReportName: " + this.ReportName);
			ViewerOptions.Logger.Debug(LogCategory.WebService, "InstanceId: " + this.InstanceId);
			ViewerOptions.Logger.Debug(LogCategory.WebService, "InstanceIdDrillDown: " + this.InstanceIdDrillDown);
			ViewerOptions.Logger.Debug(LogCategory.WebService, "IsPrinting: " + IsPrinting());
			ViewerOptions.Logger.Debug(LogCategory.WebService, "ExportPath: " + this.ExportPath);
			ViewerOptions.Logger.Debug(LogCategory.WebService, "_history.Count: " + _history.Count.ToString());
		}
		/// <summary>
		/// Makes a second Dispose call only log.
		/// </summary>
		bool disposed;
		public void Dispose()
		{
			Dispose(true);
			 GC.SuppressFinalize(this);
		}
		/// <summary>
		/// Runs Dispose(false), which only logs; all cleanup is in the disposing branch.
		/// </summary>
		~ViewerPrintState()
		{
			Dispose(false);
		} 
		protected virtual void Dispose(bool disposing)
		{
			ViewerOptions.Logger.Debug(LogCategory.WebService, "Html5Viewer({0}): ViewerPrintState.Dispose() - already disposed: {1}", this.InstanceId, disposed);
			if (!disposed)
			{
				this.disposed = true;
				if (disposing)
				{
					// Set before the joins, so a TriggerPrint waiting on the old thread returns
					// false.
					this.GlobalAborted = true; // This is needed to tell the child thread that we want it to stop
					this.Abort(); // First make sure that we abort any job asap.
					if (_printingThread != null)
					{
						// Wait for the thread with 3 hours timeout
						ViewerOptions.Logger.Debug(LogCategory.WebService, "Html5Viewer({0}): Waiting for printingThread", this.InstanceId);
						// Bounded by the 3-hour timeout.
						_printingThread.Join(_timeBeforeCleanup);
					}
					lock (_exportLocker)
					{
						// Monitor.Wait gives up the lock, so TriggerExport can finish and pulse.
						while (_exportingToFile)
						{
							Monitor.Wait(_exportLocker);
						}
						// Set only after any file export has ended, so the export thread releases
						// its instance only then.
						_closeMainListLabelWaitHandle.Set();
					}
					// Waits until the export thread has signalled that it ended or failed.
					_exportFinishedWaitHandle.WaitOne(); // wait till StartExportAndWaitForPage() aborted properly
					// Copied into a local because the thread sets the field to null when it ends.
					var exportThread = _exportThread; // _exportThread is only available until its own execution has finished
					if (exportThread != null)
					{
						ViewerOptions.Logger.Debug(LogCategory.WebService, "Html5Viewer({0}): Waiting for exportThread", this.InstanceId);
						exportThread.Join(_timeBeforeCleanup);
					}
					// Runs after both threads have been joined.
					ClearCurrentResults();
					// Close wait handles
					ViewerOptions.Logger.Debug(LogCategory.WebService, "Html5Viewer({0}): Closing wait handles.", this.InstanceId);
					_waitForNeededPageWaitHandle.Close();
					_exportFinishedWaitHandle.Close();
					_closeMainListLabelWaitHandle.Close();
					// Disposes an instance still referenced, for example one left after a join
					// timed out.
					if (_ll != null)
					{
						_ll.Dispose();
						_ll = null;
					}
					// Only the main state, not a drilldown copy, runs the owner's dispose
					// callback.
					if (!this.IsDrillDownInstance)
					{
						ViewerOptions.OnDisposeCallback?.Invoke();
					}
				}
			}
		}

	}
}
