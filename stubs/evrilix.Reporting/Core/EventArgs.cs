// Stand-in for the reporting engine: event arguments of print and export jobs.
namespace evrilix.Reporting
{
    /// <summary>
    /// Raised when a page of an export has been written.
    /// </summary>
    public class PageExportFinishedEventArgs : EventArgs
    {
        public PageExportFinishedEventArgs(int page, string fileName)
        {
            Page = page;
            FileName = fileName;
        }

        public int Page { get; }

        public string FileName { get; }
    }

    /// <summary>
    /// Raised to save or restore a state object of a job (drill-down, expanded regions).
    /// </summary>
    public class ReportStateItemEventArgs : EventArgs
    {
        public string StateId { get; }

        public object StateObject { get; set; }
    }
}
