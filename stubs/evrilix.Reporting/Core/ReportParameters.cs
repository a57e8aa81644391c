// Stand-in for the reporting engine: report parameters with their current data.
using System.Collections;

namespace evrilix.Reporting
{
    /// <summary>
    /// Type of the value a report parameter takes.
    /// </summary>
    public enum ReportParameterSourceType
    {
        String,
        Integer,
        DateTime,
        Bool,
        Askfield,
    }

    /// <summary>
    /// Where the choices of a report parameter come from.
    /// </summary>
    public enum ReportParameterSourceMode
    {
        EditableText,
    }

    /// <summary>
    /// Control that shows a report parameter.
    /// </summary>
    public enum ReportParameterControlType
    {
        String,
        Date,
        DateWithTime,
        DateTimePicker,
    }

    /// <summary>
    /// A report parameter as collected by a print job: its definition, choices and selection.
    /// </summary>
    public class ReportParameterWithData
    {
        public string Guid { get; set; }

        public string ParentGuid { get; set; }

        public string Name { get; set; }

        public string Label { get; set; }

        public string Tooltip { get; set; }

        public bool MultipleChoice { get; set; }

        public bool MayBeNull { get; set; }

        public bool MayBeEmpty { get; set; }

        public string NullKey { get; set; }

        public ReportParameterSourceMode SourceMode { get; set; }

        public ReportParameterSourceType SourceType { get; set; }

        public ReportParameterControlType ControlType { get; set; }

        public bool VisibleInControlGroup { get; set; }

        public bool VisibleInPreviewPane { get; set; }

        public string MatchPattern { get; set; }

        public string ValidationFailedHint { get; set; }

        /// <summary>
        /// Key and display text of each choice, in order.
        /// </summary>
        public List<KeyValuePair<string, string>> Choices { get; set; } = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// Keys of the selected choices, or the entered value.
        /// </summary>
        public List<string> Selection { get; set; } = new List<string>();
    }

    /// <summary>
    /// Raised when a job has collected its report parameters.
    /// </summary>
    public class ReportParametersCollectedEventArgs : EventArgs
    {
        public ReportParametersCollectedEventArgs(string triggerPrintId, List<ReportParameterWithData> reportParameters, Dictionary<string, IEnumerable> reportParameterDependencies)
        {
            TriggerPrintID = triggerPrintId;
            ReportParameters = reportParameters;
            ReportParameterDependencies = reportParameterDependencies;
        }

        public string TriggerPrintID { get; }

        public List<ReportParameterWithData> ReportParameters { get; }

        /// <summary>
        /// For each parameter guid, the keys of the choices that its parent's selection allows.
        /// </summary>
        public Dictionary<string, IEnumerable> ReportParameterDependencies { get; }

        /// <summary>
        /// Text of missing or invalid parameter values; empty when all are fine.
        /// </summary>
        public string NeedDataError { get; set; }

        /// <summary>
        /// The same errors as parameter guid to error text, for the client.
        /// </summary>
        public string ParameterToErrorTextMapping { get; set; }

        public ReportParametersCollectedReturnType ReturnType { get; set; }
    }
}
