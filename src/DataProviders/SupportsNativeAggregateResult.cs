using System.ComponentModel;
using evrilix.Reporting.DataProviders;
using Newtonsoft.Json;

namespace evrilix.Reporting.Web.DataProviders
{
    /// <summary>
    /// Whether a table supports one native aggregate function; sent with the table so the client can answer locally.
    /// </summary>
    [JsonObject]
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class SupportsNativeAggregateResult
    {
        public NativeAggregateFunction Function { get; set; }

        public bool IsSupported { get; set; }
    }
}
