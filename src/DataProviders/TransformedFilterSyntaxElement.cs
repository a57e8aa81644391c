using System.ComponentModel;
using Newtonsoft.Json;

namespace evrilix.Reporting.Web.DataProviders
{
    /// <summary>
    /// Result of a filter syntax translation on the server: the translated text and the parameter name the table assigned.
    /// </summary>
    [JsonObject]
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class TransformedFilterSyntaxElement
    {
        [JsonConstructor]
        public TransformedFilterSyntaxElement(string value, object assignedParameterName)
        {
            Value = value;
            AssignedParameterName = assignedParameterName;
        }

        public string Value { get; private set; }

        public object AssignedParameterName { get; private set; }
    }
}
