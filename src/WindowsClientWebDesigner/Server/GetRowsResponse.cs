/*
 * JSON response for one batch of rows from SerializableServerTable.GetNextRows: the rows go under
 * "r", and "mr" says whether the table may still have rows.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System.ComponentModel;
using evrilix.Reporting.Web.DataProviders;

namespace evrilix.Reporting.Web.WindowsClientWebDesigner.Server
{
    [JsonObject]
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class GetRowsResponse
    {
        [JsonProperty("r")]
        public List<SerializableServerTableRow> Rows { get; set; }

        /// <summary>
        /// This holds the result of the last MoveNext. If three rows are asked for and exactly
        /// three are left, it is still true; the next call then returns no rows and false.
        /// </summary>
        [JsonProperty("mr")]
        public bool MightHaveMoreRows { get; set; }
    }
}
