using System;

namespace evrilix.Reporting.Web
{
    /// <summary>
    /// Event args of the HTML5 viewer's request for a ListLabel instance.
    /// </summary>
    public class ListLabelRequestEventArgs : EventArgs
    {
        internal ListLabelRequestEventArgs(string reportName, string instanceId, object customData, ILlLogger logger, bool init)
        {
            ReportName = reportName;
            InstanceId = instanceId;
            CustomData = customData;
            Logger = logger;
            Initializing = init;
        }

        /// <summary>
        /// The ListLabel instance to use; set by the handler.
        /// </summary>
        public ListLabel NewInstance { get; set; }

        /// <summary>
        /// The folder the viewer exports into; set by the handler.
        /// </summary>
        public string ExportPath { get; set; }

        /// <summary>
        /// The report the viewer shows.
        /// </summary>
        public string ReportName { get; private set; }

        /// <summary>
        /// The id of the viewer instance.
        /// </summary>
        public string InstanceId { get; private set; }

        /// <summary>
        /// The custom data of the viewer options.
        /// </summary>
        public object CustomData { get; private set; }

        /// <summary>
        /// The viewer's logger.
        /// </summary>
        public ILlLogger Logger { get; private set; }

        /// <summary>
        /// True if the instance is only asked for to read the export formats, language and texts.
        /// </summary>
        public bool Initializing { get; private set; }
    }
}
