using System.ComponentModel;
using evrilix.Reporting.DataProviders;
using Newtonsoft.Json;

namespace evrilix.Reporting.Web.DataProviders
{
    /// <summary>
    /// A table option and its value, as the client sends it to set or query the option on the server.
    /// </summary>
    [JsonObject]
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class SetTableOptionParameters
    {
        public TableOption Option { get; set; }

        public object Value { get; set; }
    }
}
