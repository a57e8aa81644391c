// Stand-in for the reporting engine: parsed expressions and the text form of values.
using System.Globalization;
using System.Threading;

namespace evrilix.Reporting
{
    /// <summary>
    /// Part of an expression handed to a data source for filter translation.
    /// </summary>
    public enum LlExpressionPart
    {
    }

    /// <summary>
    /// Parsed expressions of one core, addressed by handle.
    /// </summary>
    internal sealed class ExpressionStore
    {
        private sealed class Parsed
        {
            public string Text;
            public object Value;
            public LlExprType Type;
            public bool IsConstant;
        }

        private readonly Dictionary<nint, Parsed> _parsed = new Dictionary<nint, Parsed>();
        private long _lastHandle;

        public string LastError { get; private set; }

        /// <summary>
        /// Parses the expression; a text the stand-in cannot read throws
        /// <see cref="LL_Parameter_Exception"/> with the error text, which also goes to LastError.
        /// </summary>
        public nint Parse(ListLabel owner, string expression, bool includeTableFields)
        {
            LastError = null;
            var text = (expression ?? string.Empty).Trim();
            var parsed = new Parsed { Text = text };
            var evaluator = new ExpressionEvaluator(owner, includeTableFields);
            if (!evaluator.TryEvaluate(text, out parsed.Value, out parsed.IsConstant, out var error))
            {
                LastError = error;
                throw new LL_Parameter_Exception(error);
            }
            parsed.Type = ExpressionText.TypeOf(parsed.Value);
            var handle = (nint)Interlocked.Increment(ref _lastHandle);
            lock (_parsed)
            {
                _parsed[handle] = parsed;
            }
            return handle;
        }

        public string Evaluate(nint handle)
        {
            return ExpressionText.ToDisplayString(Get(handle).Value);
        }

        public LlExprType GetType(nint handle)
        {
            return Get(handle).Type;
        }

        public bool IsConstant(nint handle)
        {
            return Get(handle).IsConstant;
        }

        public void Free(nint handle)
        {
            lock (_parsed)
            {
                _parsed.Remove(handle);
            }
        }

        public void Clear()
        {
            lock (_parsed)
            {
                _parsed.Clear();
            }
        }

        private Parsed Get(nint handle)
        {
            lock (_parsed)
            {
                if (_parsed.TryGetValue(handle, out var parsed))
                {
                    return parsed;
                }
            }
            throw new LL_Parameter_Exception("Invalid expression handle.");
        }
    }

    /// <summary>
    /// Conversion between values and their expression text.
    /// </summary>
    internal static class ExpressionText
    {
        public static LlExprType TypeOf(object value)
        {
            switch (value)
            {
                case null:
                    return LlExprType.Undefined;
                case bool _:
                    return LlExprType.Boolean;
                case DateTime _:
                    return LlExprType.Date;
                case string _:
                    return LlExprType.String;
                case double _:
                case decimal _:
                case int _:
                case long _:
                    return LlExprType.Number;
                default:
                    return LlExprType.String;
            }
        }

        public static string ToDisplayString(object value)
        {
            switch (value)
            {
                case null:
                    return string.Empty;
                case bool b:
                    return b ? "True" : "False";
                case DateTime d:
                    return d.ToString(CultureInfo.InvariantCulture);
                case IFormattable f:
                    return f.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return value.ToString();
            }
        }

        public static string FromValue(object value)
        {
            switch (value)
            {
                case null:
                    return "Null()";
                case string s:
                    return "\"" + s.Replace("\"", "\"\"") + "\"";
                case bool b:
                    return b ? "True" : "False";
                case DateTime d:
                    return "DateTime(" + d.Year + "," + d.Month + "," + d.Day + "," + d.Hour + "," + d.Minute + "," + d.Second + ")";
                case IFormattable f:
                    return f.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return FromValue(value.ToString());
            }
        }

        public static object ToValue(string contents)
        {
            if (contents == null)
            {
                return null;
            }
            var evaluator = new ExpressionEvaluator(null, false);
            return evaluator.TryEvaluate(contents.Trim(), out var value, out _, out _) ? value : contents;
        }
    }
}
