using System.ComponentModel;
using Newtonsoft.Json;

namespace evrilix.Reporting.Web.DataProviders
{
    /// <summary>
    /// Settings the client sends with a request for the rows of a table; they apply to that one enumeration.
    /// A MaximumRecordCount below zero means no limit.
    /// </summary>
    [JsonObject]
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class GetTableRowsParameters
    {
        public string Filter { get; set; }

        public string SortDescription { get; set; }

        public string AdvancedFilterExpression { get; set; }

        public object[] AdvancedFilterParameters { get; set; }

        public int MaximumRecordCount { get; set; } = -1;

        public bool DistinctQuery { get; set; }
    }
}
