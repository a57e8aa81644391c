using System;
using System.ComponentModel;
using System.Globalization;
using Newtonsoft.Json;

namespace evrilix.Reporting.Web.DataProviders
{
    /// <summary>
    /// Result of a native aggregate function executed on the server. The type of the value travels with it,
    /// so GetValue gives the receiver a value of the original type (JSON alone would e.g. turn a decimal into a double).
    /// </summary>
    [JsonObject]
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class NativeAggregateFunctionResult
    {
        public NativeAggregateFunctionResult(object value)
        {
            Value = value;
            ValueType = value?.GetType();
        }

        [JsonConstructor]
        public NativeAggregateFunctionResult(object value, Type valueType)
        {
            Value = value;
            ValueType = valueType;
        }

        public object Value { get; private set; }

        public Type ValueType { get; private set; }

        /// <summary>
        /// The value converted back to its original type where that type is a convertible one.
        /// </summary>
        public object GetValue()
        {
            if (Value == null || ValueType == null || ValueType.IsInstanceOfType(Value))
            {
                return Value;
            }

            if (Value is IConvertible && typeof(IConvertible).IsAssignableFrom(ValueType))
            {
                return Convert.ChangeType(Value, ValueType, CultureInfo.InvariantCulture);
            }

            return Value;
        }
    }
}
