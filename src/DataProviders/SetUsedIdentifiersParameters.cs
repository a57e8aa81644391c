using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;

namespace evrilix.Reporting.Web.DataProviders
{
    /// <summary>
    /// The identifiers of a table that the report uses.
    /// </summary>
    [JsonObject]
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class SetUsedIdentifiersParameters
    {
        public IList<string> UsedIdentifiers { get; set; }
    }
}
