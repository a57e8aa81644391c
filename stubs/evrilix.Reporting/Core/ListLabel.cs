// Stand-in for the reporting engine: the ListLabel component the web layer drives.
using System.ComponentModel;
using evrilix.Reporting.DataProviders;
using evrilix.Reporting.Repository;

namespace evrilix.Reporting
{
    /// <summary>
    /// One engine instance: options, data source, repository, events, print and export.
    /// </summary>
    public class ListLabel : Component
    {
        static ListLabel()
        {
            User32StandIn.Register();
        }

        public ListLabel()
        {
            // The language first: the core takes its Language options from it.
            Language = LlLanguage.English;
            Core = new LlCore(this);
            ExportOptions = new ExportOptionCollection();
            Dictionary = new LlDictionary();
            DesignerWorkspace = new DesignerWorkspace();
            FileExtensions = new FileExtensions();
            Unit = LlUnits.SysDefault;
        }

        /// <summary>
        /// Low-level access to options, expressions and strings.
        /// </summary>
        public LlCore Core { get; }

        public ExportOptionCollection ExportOptions { get; }

        public LlDictionary Dictionary { get; }

        public DesignerWorkspace DesignerWorkspace { get; }

        public FileExtensions FileExtensions { get; }

        /// <summary>
        /// The data source; an <see cref="IDataProvider"/> is used as it is.
        /// </summary>
        public object DataSource { get; set; }

        public IRepository FileRepository { get; set; }

        public string AutoProjectFile { get; set; }

        public LlBoxType AutoBoxType { get; set; }

        public bool AutoShowPrintOptions { get; set; }

        public bool AutoShowSelectFile { get; set; }

        public bool ForceSingleThread { get; set; }

        public bool Printerless { get; set; }

        public LlDebug Debug { get; set; }

        public LlLanguage Language { get; set; }

        public LlUnits Unit { get; set; }

        public event EventHandler<PageExportFinishedEventArgs> PageExportFinished;

        public event EventHandler<ReportParametersCollectedEventArgs> ReportParametersCollected;

        public event EventHandler<ReportParametersCollectedEventArgs> ReportParametersCollectionFinished;

        public event EventHandler<ReportStateItemEventArgs> SaveReportStateItem;

        public event EventHandler<ReportStateItemEventArgs> RestoreReportStateItem;

        public event EventHandler PrintingFinished;

        /// <summary>
        /// The data provider of <see cref="DataSource"/>, or null.
        /// </summary>
        public IDataProvider GetDataProvider()
        {
            return DataSource as IDataProvider;
        }

        /// <summary>
        /// Exports the project named in the configuration to its target.
        /// </summary>
        public void Export(ExportConfiguration configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }
            ReportEngine.Export(this, configuration);
        }

        /// <summary>
        /// Continues a print job (drill-down or export of a running job) into the given target.
        /// </summary>
        public void TriggerPrint(int handle, string data, string target, string exportPath, string fileName)
        {
            TriggerPrint(handle, data, target, exportPath, fileName, 0);
        }

        public void TriggerPrint(int handle, string data, string target, string exportPath, string fileName, int flags)
        {
            ReportEngine.TriggerPrint(this, handle, data, target, exportPath, fileName, flags);
        }

        internal void OnPageExportFinished(PageExportFinishedEventArgs e)
        {
            PageExportFinished?.Invoke(this, e);
        }

        internal void OnReportParametersCollected(ReportParametersCollectedEventArgs e)
        {
            ReportParametersCollected?.Invoke(this, e);
        }

        internal void OnReportParametersCollectionFinished(ReportParametersCollectedEventArgs e)
        {
            ReportParametersCollectionFinished?.Invoke(this, e);
        }

        internal void OnPrintingFinished()
        {
            PrintingFinished?.Invoke(this, EventArgs.Empty);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ReportEngine.Release(Core.Handle);
                Core.ReleaseExpressions();
            }
            base.Dispose(disposing);
        }
    }
}
