using System.ComponentModel;
using Newtonsoft.Json;

namespace evrilix.Reporting.Web.DataProviders
{
    /// <summary>
    /// Answer to a table option query: whether the table knows the option, and its value.
    /// </summary>
    [JsonObject]
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class GetTableOptionResult
    {
        public bool ReturnValue { get; set; }

        public object ResultObject { get; set; }
    }
}
