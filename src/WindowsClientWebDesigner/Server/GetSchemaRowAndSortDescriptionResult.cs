/*
 * JSON result that carries a table's schema row ("sr"), its sort descriptions ("sd") and a
 * parameter list ("p") under short keys in one response.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System.ComponentModel;
using evrilix.Reporting.Web.DataProviders;
using evrilix.Reporting.DataProviders;

namespace evrilix.Reporting.Web.WindowsClientWebDesigner.Server
{
    [JsonObject]
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class GetSchemaRowAndSortDescriptionResult
    {
        [JsonProperty("sr")]
        public SerializableServerTableRow SchemaRow { get; set; }

        [JsonProperty("sd")]
        public List<string> SortDescriptions { get; set; }

        [JsonProperty("p")]
        public List<DatasourceParameter> UpdatedParameterSet { get; set; }
    }
}
