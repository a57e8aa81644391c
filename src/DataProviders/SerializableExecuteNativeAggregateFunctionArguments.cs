using System.ComponentModel;
using evrilix.Reporting.DataProviders;
using Newtonsoft.Json;

namespace evrilix.Reporting.Web.DataProviders
{
    /// <summary>
    /// The arguments of a native aggregate function (or of its syntax check) as the client posts them.
    /// The property names match those of the engine's argument classes, which the client sends as they are.
    /// </summary>
    [JsonObject]
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class SerializableExecuteNativeAggregateFunctionArguments
    {
        public NativeAggregateFunction Function { get; set; }

        public string TableName { get; set; }

        public string Expression { get; set; }

        public bool Distinct { get; set; }

        public string Filter { get; set; }

        public object[] FilterParameters { get; set; }

        public object Parameter1 { get; set; }

        public object Parameter2 { get; set; }

        public string CurrentId { get; set; }
    }
}
