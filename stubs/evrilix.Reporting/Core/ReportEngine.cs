// Stand-in for the reporting engine: the place where print and export jobs run.
namespace evrilix.Reporting
{
    internal static class ReportEngine
    {
        /// <summary>
        /// Runs an export job: the file of the configuration is written and the job's events are raised.
        /// </summary>
        public static void Export(ListLabel listLabel, ExportConfiguration configuration)
        {
            RunJob(listLabel, () =>
            {
                var directory = Path.GetDirectoryName(configuration.ExportFile);
                if (!string.IsNullOrEmpty(directory))
                {
                    Directory.CreateDirectory(directory);
                }
            });
        }

        /// <summary>
        /// Continues a job into another target (drill-down or export of a running preview).
        /// </summary>
        public static void TriggerPrint(ListLabel listLabel, int handle, string data, string target, string exportPath, string fileName, int flags)
        {
            RunJob(listLabel, () =>
            {
                if (!string.IsNullOrEmpty(exportPath))
                {
                    Directory.CreateDirectory(exportPath);
                }
            });
        }

        private static void RunJob(ListLabel listLabel, Action work)
        {
            var core = listLabel.Core;
            core.ResetAbort();
            core.IsPrinting = true;
            try
            {
                work();
                if (core.AbortRequested)
                {
                    throw new LL_User_Aborted_Exception();
                }
            }
            finally
            {
                core.IsPrinting = false;
            }
            listLabel.OnPrintingFinished();
        }
    }
}
