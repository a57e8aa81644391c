/*
 * JSON result that adds the wrapped server tables, serialized under the short key "t", to the
 * inherited datasource preparation data.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System.ComponentModel;
using evrilix.Reporting.Web.DataProviders;

namespace evrilix.Reporting.Web.WindowsClientWebDesigner.Server
{
    [JsonObject]
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class GetDatasourceInitDataResult : DatasourcePreparationDataBase
    {
        [JsonProperty("t")]
        public List<SerializableServerTable> Tables { get; set; }
    }
}
