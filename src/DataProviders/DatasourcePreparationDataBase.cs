using System.Collections.Generic;
using System.ComponentModel;
using evrilix.Reporting.DataProviders;
using Newtonsoft.Json;

namespace evrilix.Reporting.Web.DataProviders
{
    /// <summary>
    /// Everything the Web Designer client needs to set up its data provider, fetched in one round trip.
    /// The server and client classes derived from it add the tables in their own type.
    /// </summary>
    [JsonObject]
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class DatasourcePreparationDataBase
    {
        /// <summary>
        /// Id under which the server keeps the data provider of this designer session.
        /// </summary>
        [JsonProperty("id")]
        public string DataProviderCacheId { get; set; }

        /// <summary>
        /// Relations of the data provider, or null when it has none.
        /// </summary>
        [JsonProperty("r")]
        public List<SerializableBaseTableRelation> Relations { get; set; }

        [JsonProperty("hp")]
        public bool HasDatasourceParameterSupport { get; set; }

        [JsonProperty("ip")]
        public List<DatasourceParameter> InitialDatasourceParameters { get; set; }

        [JsonProperty("rpc")]
        public bool NeedsReportParametersCollectedEvent { get; set; }

        [JsonProperty("sbt")]
        public bool SupportsAnyBaseTable { get; set; }

        [JsonProperty("bt")]
        public List<string> BaseTableList { get; set; }
    }
}
