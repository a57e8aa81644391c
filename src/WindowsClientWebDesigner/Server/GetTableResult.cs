/*
 * JSON result that pairs one wrapped server table ("t") with a parameter list ("p");
 * SerializableServerTable is the serializable wrapper around a server-side table.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System.ComponentModel;
using evrilix.Reporting.DataProviders;

namespace evrilix.Reporting.Web.WindowsClientWebDesigner.Server
{
    [JsonObject]
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class GetTableResult
    {
        [JsonProperty("t")]
        public SerializableServerTable Table { get; set; }

        [JsonProperty("p")]
        public List<DatasourceParameter> UpdatedParameterSet { get; set; }
    }
}
