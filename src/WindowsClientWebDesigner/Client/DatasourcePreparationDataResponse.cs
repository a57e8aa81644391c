/*
 * Datasource preparation reply that extends the base data with the client tables deserialized from
 * JSON property "t".
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace evrilix.Reporting.Web.WindowsClientWebDesigner.Client
{
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    [Newtonsoft.Json.JsonObject]
    public class DatasourcePreparationDataResponse : evrilix.Reporting.Web.DataProviders.DatasourcePreparationDataBase
    {
        [Newtonsoft.Json.JsonProperty("t")]
        public List<SerializableClientTable> Tables { get; set; }
    }
}
