using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;

namespace evrilix.Reporting.Web.DataProviders
{
    /// <summary>
    /// Parameter values (by name) that the client sends to the data provider on the server.
    /// </summary>
    [JsonObject]
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class SetDatasourceParametersRequest
    {
        public Dictionary<string, object> Parameters { get; set; }
    }
}
