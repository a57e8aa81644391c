using System.ComponentModel;
using Newtonsoft.Json;

namespace evrilix.Reporting.Web.DataProviders
{
    /// <summary>
    /// Result of the server side syntax check of a native aggregate function.
    /// </summary>
    [JsonObject]
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class CheckNativeAggregateFunctionResult
    {
        public bool IsValid { get; set; }

        public string ErrorText { get; set; }
    }
}
