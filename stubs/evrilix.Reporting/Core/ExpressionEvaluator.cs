// Stand-in for the reporting engine: a small evaluator for the expression language.
// It knows literals, variables of the dictionary, fields of the data provider (Table.Column, read
// from the table's schema row or first row), + - * / %, comparisons, And/Or/Not, string
// concatenation with + and the functions the web layer writes into formulas.
using System.Globalization;
using System.Text;
using evrilix.Reporting.DataProviders;

namespace evrilix.Reporting
{
    internal sealed class ExpressionEvaluator
    {
        private readonly ListLabel _owner;
        private readonly bool _includeTableFields;
        private List<string> _tokens;
        private int _pos;
        private bool _isConstant;

        /// <summary>
        /// Nesting of variables evaluated inside variables; deeper nesting is taken as a self-reference.
        /// </summary>
        private const int MaxDepth = 16;
        private int _depth;

        public ExpressionEvaluator(ListLabel owner, bool includeTableFields)
        {
            _owner = owner;
            _includeTableFields = includeTableFields;
        }

        /// <summary>
        /// Page number while a job renders; null outside of a job.
        /// </summary>
        public int? CurrentPage { get; set; }

        /// <summary>
        /// Row values (column name to value) while a job renders a table; null outside of a job.
        /// </summary>
        public IDictionary<string, object> CurrentRow { get; set; }

        /// <summary>
        /// The rows (identifier to value) of the table being printed, printed so far; Sum() adds its
        /// argument over them. Null outside of a table of a job.
        /// </summary>
        public IEnumerable<IDictionary<string, object>> TableRows { get; set; }

        /// <summary>
        /// The rows of the job's tables printed so far; a sum variable adds its formula over them.
        /// Null outside of a job.
        /// </summary>
        public IEnumerable<IDictionary<string, object>> JobRows { get; set; }

        public bool TryEvaluate(string text, out object value, out bool isConstant, out string error)
        {
            value = null;
            isConstant = true;
            error = null;
            try
            {
                _tokens = Tokenize(text);
                _pos = 0;
                _isConstant = true;
                if (_tokens.Count == 0)
                {
                    value = string.Empty;
                    return true;
                }
                value = ParseOr();
                if (_pos != _tokens.Count)
                {
                    throw new FormatException("Unexpected '" + _tokens[_pos] + "'.");
                }
                isConstant = _isConstant;
                return true;
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is ArgumentException || ex is DivideByZeroException || ex is OverflowException)
            {
                error = "Error in expression '" + text + "': " + ex.Message;
                return false;
            }
        }

        #region Tokens

        private static List<string> Tokenize(string text)
        {
            var tokens = new List<string>();
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                if (char.IsWhiteSpace(c))
                {
                    i++;
                }
                else if (c == '"')
                {
                    var sb = new StringBuilder("\"");
                    i++;
                    while (true)
                    {
                        if (i >= text.Length)
                        {
                            throw new FormatException("Unclosed string.");
                        }
                        if (text[i] == '"')
                        {
                            if (i + 1 < text.Length && text[i + 1] == '"')
                            {
                                sb.Append('"');
                                i += 2;
                                continue;
                            }
                            i++;
                            break;
                        }
                        sb.Append(text[i++]);
                    }
                    tokens.Add(sb.ToString());
                }
                else if (char.IsDigit(c))
                {
                    int start = i;
                    while (i < text.Length && (char.IsDigit(text[i]) || text[i] == '.'))
                    {
                        i++;
                    }
                    tokens.Add(text.Substring(start, i - start));
                }
                else if (char.IsLetter(c) || c == '_' || c == '@')
                {
                    int start = i;
                    while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_' || text[i] == '.' || text[i] == '$' || text[i] == '@'))
                    {
                        i++;
                    }
                    tokens.Add(text.Substring(start, i - start));
                }
                else if ((c == '<' || c == '>' || c == '!') && i + 1 < text.Length && (text[i + 1] == '=' || (c == '<' && text[i + 1] == '>')))
                {
                    tokens.Add(text.Substring(i, 2));
                    i += 2;
                }
                else if ("+-*/%=<>(),".IndexOf(c) >= 0)
                {
                    tokens.Add(c.ToString());
                    i++;
                }
                else
                {
                    throw new FormatException("Unexpected character '" + c + "'.");
                }
            }
            return tokens;
        }

        private string Peek => _pos < _tokens.Count ? _tokens[_pos] : null;

        private bool Accept(string token)
        {
            if (string.Equals(Peek, token, StringComparison.OrdinalIgnoreCase))
            {
                _pos++;
                return true;
            }
            return false;
        }

        private void Expect(string token)
        {
            if (!Accept(token))
            {
                throw new FormatException("'" + token + "' expected.");
            }
        }

        #endregion

        #region Grammar

        private object ParseOr()
        {
            var left = ParseAnd();
            while (Accept("or"))
            {
                var right = ParseAnd();
                left = ToBool(left) || ToBool(right);
            }
            return left;
        }

        private object ParseAnd()
        {
            var left = ParseNot();
            while (Accept("and"))
            {
                var right = ParseNot();
                left = ToBool(left) && ToBool(right);
            }
            return left;
        }

        private object ParseNot()
        {
            if (Accept("not"))
            {
                return !ToBool(ParseNot());
            }
            return ParseComparison();
        }

        private object ParseComparison()
        {
            var left = ParseAdditive();
            string op = Peek;
            if (op == "=" || op == "<>" || op == "!=" || op == "<" || op == ">" || op == "<=" || op == ">=")
            {
                _pos++;
                var right = ParseAdditive();
                int cmp = Compare(left, right);
                switch (op)
                {
                    case "=": return cmp == 0;
                    case "<>":
                    case "!=": return cmp != 0;
                    case "<": return cmp < 0;
                    case ">": return cmp > 0;
                    case "<=": return cmp <= 0;
                    default: return cmp >= 0;
                }
            }
            return left;
        }

        private object ParseAdditive()
        {
            var left = ParseMultiplicative();
            while (Peek == "+" || Peek == "-")
            {
                string op = _tokens[_pos++];
                var right = ParseMultiplicative();
                if (op == "+" && (left is string || right is string))
                {
                    left = ExpressionText.ToDisplayString(left) + ExpressionText.ToDisplayString(right);
                }
                else
                {
                    left = op == "+" ? ToNumber(left) + ToNumber(right) : ToNumber(left) - ToNumber(right);
                }
            }
            return left;
        }

        private object ParseMultiplicative()
        {
            var left = ParseUnary();
            while (Peek == "*" || Peek == "/" || Peek == "%")
            {
                string op = _tokens[_pos++];
                double l = ToNumber(left);
                double r = ToNumber(ParseUnary());
                if ((op == "/" || op == "%") && r == 0)
                {
                    throw new DivideByZeroException("Division by zero.");
                }
                left = op == "*" ? l * r : op == "/" ? l / r : l % r;
            }
            return left;
        }

        private object ParseUnary()
        {
            if (Accept("-"))
            {
                return -ToNumber(ParseUnary());
            }
            if (Accept("+"))
            {
                return ToNumber(ParseUnary());
            }
            return ParsePrimary();
        }

        private object ParsePrimary()
        {
            string token = Peek ?? throw new FormatException("Unexpected end of expression.");
            _pos++;
            if (token == "(")
            {
                var inner = ParseOr();
                Expect(")");
                return inner;
            }
            if (token[0] == '"')
            {
                return token.Substring(1);
            }
            if (char.IsDigit(token[0]))
            {
                return double.Parse(token, NumberStyles.Float, CultureInfo.InvariantCulture);
            }
            if (string.Equals(token, "True", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            if (string.Equals(token, "False", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            if (Accept("("))
            {
                var args = new List<object>();
                var firstArg = _pos;
                var firstArgEnd = _pos;
                if (!Accept(")"))
                {
                    do
                    {
                        args.Add(ParseOr());
                        if (args.Count == 1)
                        {
                            firstArgEnd = _pos;
                        }
                    }
                    while (Accept(","));
                    Expect(")");
                }
                if (TableRows != null && string.Equals(token, "Sum", StringComparison.OrdinalIgnoreCase))
                {
                    // In a table of a job: the running total of the argument over the rows printed so far.
                    CallFunction(token, args);
                    return SumOver(TableRows, _tokens.GetRange(firstArg, firstArgEnd - firstArg));
                }
                return CallFunction(token, args);
            }
            return ResolveIdentifier(token);
        }

        #endregion

        #region Functions and identifiers

        private object CallFunction(string name, List<object> args)
        {
            switch (name.ToUpperInvariant())
            {
                case "NULL":
                    CheckCount(name, args, 0, 0);
                    return null;
                case "NOW":
                    CheckCount(name, args, 0, 0);
                    _isConstant = false;
                    return DateTime.Now;
                case "DATETIME":
                    CheckCount(name, args, 3, 6);
                    return new DateTime((int)ToNumber(args[0]), (int)ToNumber(args[1]), (int)ToNumber(args[2]),
                        args.Count > 3 ? (int)ToNumber(args[3]) : 0, args.Count > 4 ? (int)ToNumber(args[4]) : 0, args.Count > 5 ? (int)ToNumber(args[5]) : 0);
                case "DATE$":
                    CheckCount(name, args, 1, 2);
                    return FormatDate(ToDate(args[0]), args.Count > 1 ? ExpressionText.ToDisplayString(args[1]) : "%d.%m.%Y");
                case "FSTR$":
                    CheckCount(name, args, 2, 2);
                    return FormatNumber(ToNumber(args[0]), ExpressionText.ToDisplayString(args[1]));
                case "PAGE":
                    CheckCount(name, args, 0, 0);
                    _isConstant = false;
                    return (double)(CurrentPage ?? 1);
                case "SUM":
                    CheckCount(name, args, 1, 2);
                    _isConstant = false;
                    // The second argument is a flag (the library writes false); it does not change the total.
                    if (args.Count > 1)
                    {
                        ToBool(args[1]);
                    }
                    // Outside of a table of a job the sum covers the current value only.
                    return ToNumber(args[0]);
                default:
                    throw new FormatException("Unknown function '" + name + "'.");
            }
        }

        /// <summary>
        /// Adds the expression of <paramref name="tokens"/> evaluated against each of the rows.
        /// </summary>
        private double SumOver(IEnumerable<IDictionary<string, object>> rows, List<string> tokens)
        {
            double total = 0;
            foreach (var row in rows)
            {
                var inner = new ExpressionEvaluator(_owner, _includeTableFields) { _depth = _depth + 1, CurrentPage = CurrentPage, CurrentRow = row, _tokens = tokens };
                var value = inner.ParseOr();
                if (inner._pos != tokens.Count)
                {
                    throw new FormatException("Unexpected '" + tokens[inner._pos] + "'.");
                }
                total += ToNumber(value);
            }
            return total;
        }

        private static void CheckCount(string name, List<object> args, int min, int max)
        {
            if (args.Count < min || args.Count > max)
            {
                throw new FormatException("Wrong number of arguments for '" + name + "'.");
            }
        }

        private object ResolveIdentifier(string name)
        {
            _isConstant = false;
            if (CurrentRow != null && CurrentRow.TryGetValue(name, out var rowValue))
            {
                return Normalize(rowValue);
            }
            if (TryGetProjectIdentifier(name, out var projectValue))
            {
                return Normalize(projectValue);
            }
            if (_owner != null && _owner.Dictionary.TryGetValue(name, out var value))
            {
                return Normalize(value);
            }
            if (_owner != null && _includeTableFields)
            {
                int dot = name.LastIndexOf('.');
                var provider = _owner.GetDataProvider();
                if (dot > 0 && provider != null)
                {
                    // A field of a related table is named by its path through the relations
                    // ("Customers.Orders.Amount"); its table is the path's last part.
                    var path = name.Substring(0, dot);
                    var table = provider.GetTable(path) ?? provider.GetTable(path.Substring(path.LastIndexOf('.') + 1));
                    var column = FindColumn(table, name.Substring(dot + 1));
                    if (column != null)
                    {
                        return Normalize(column.Content);
                    }
                }
            }
            throw new FormatException("Unknown identifier '" + name + "'.");
        }

        /// <summary>
        /// Report parameters and user variables of the project opened with the engine give the value
        /// of their formula (a parameter its current contents); sum variables the total of their formula
        /// over the rows printed so far (0 outside of a job).
        /// </summary>
        private bool TryGetProjectIdentifier(string name, out object value)
        {
            value = null;
            var project = Dom.ProjectBase.GetOpenedProject(_owner);
            if (project == null)
            {
                return false;
            }
            var parameter = project.ReportParameters.FirstOrDefault(p => string.Equals(p.Identifier, name, StringComparison.OrdinalIgnoreCase));
            var userVariable = project.UserVariables.FirstOrDefault(v => string.Equals(v.Name, name, StringComparison.OrdinalIgnoreCase));
            if (parameter != null || userVariable != null)
            {
                if (_depth > MaxDepth)
                {
                    throw new FormatException("'" + name + "' refers to itself.");
                }
                var inner = new ExpressionEvaluator(_owner, _includeTableFields) { _depth = _depth + 1, CurrentPage = CurrentPage, CurrentRow = CurrentRow, TableRows = TableRows, JobRows = JobRows };
                var formula = (parameter != null ? parameter.CurrentContents : userVariable.Contents) ?? string.Empty;
                if (!inner.TryEvaluate(formula.Trim(), out value, out _, out var error))
                {
                    throw new FormatException(error);
                }
                return true;
            }
            var sumVariable = project.SumVariables.FirstOrDefault(v => string.Equals(v.Name, name, StringComparison.OrdinalIgnoreCase));
            if (sumVariable != null)
            {
                double total = 0;
                foreach (var row in JobRows ?? Enumerable.Empty<IDictionary<string, object>>())
                {
                    // Only the row's own identifiers count: a row of another table, whose fields the
                    // formula does not find, adds nothing.
                    var inner = new ExpressionEvaluator(_owner, false) { CurrentPage = CurrentPage, CurrentRow = row };
                    if (inner.TryEvaluate((sumVariable.Contents ?? "").Trim(), out var rowValue, out _, out _))
                    {
                        total += ToNumber(rowValue);
                    }
                }
                value = total;
                return true;
            }
            return false;
        }

        private static ITableColumn FindColumn(ITable table, string columnName)
        {
            if (table == null)
            {
                return null;
            }
            ITableRow row = null;
            try
            {
                row = table.SchemaRow;
            }
            catch (NotImplementedException)
            {
            }
            row = row ?? table.Rows.FirstOrDefault();
            return row?.Columns.FirstOrDefault(c => string.Equals(c.ColumnName, columnName, StringComparison.OrdinalIgnoreCase));
        }

        private static object Normalize(object value)
        {
            switch (value)
            {
                case null:
                case DBNull _:
                    return null;
                case string _:
                case bool _:
                case DateTime _:
                    return value;
                case DateTimeOffset o:
                    return o.DateTime;
                case IConvertible c when value.GetType().IsPrimitive || value is decimal:
                    return c.ToDouble(CultureInfo.InvariantCulture);
                default:
                    return value.ToString();
            }
        }

        #endregion

        #region Conversions

        private static bool ToBool(object value)
        {
            switch (value)
            {
                case bool b:
                    return b;
                case double d:
                    return d != 0;
                case string s when bool.TryParse(s, out var parsed):
                    return parsed;
                default:
                    throw new InvalidCastException("Boolean value expected.");
            }
        }

        private static double ToNumber(object value)
        {
            switch (value)
            {
                case double d:
                    return d;
                case bool b:
                    return b ? 1 : 0;
                case null:
                    return 0;
                case string s when double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed):
                    return parsed;
                default:
                    throw new InvalidCastException("Numeric value expected.");
            }
        }

        private static DateTime ToDate(object value)
        {
            switch (value)
            {
                case DateTime d:
                    return d;
                case string s when DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsed):
                    return parsed;
                default:
                    throw new InvalidCastException("Date value expected.");
            }
        }

        private static int Compare(object left, object right)
        {
            if (left is string || right is string)
            {
                return string.CompareOrdinal(ExpressionText.ToDisplayString(left), ExpressionText.ToDisplayString(right));
            }
            if (left is DateTime l && right is DateTime r)
            {
                return l.CompareTo(r);
            }
            if (left == null || right == null)
            {
                return (left == null ? 0 : 1) - (right == null ? 0 : 1);
            }
            return ToNumber(left).CompareTo(ToNumber(right));
        }

        /// <summary>
        /// Formats a date with %-codes: %d day, %m month, %y two-digit year, %Y year, %H hour,
        /// %M minute, %S second; other text is kept.
        /// </summary>
        private static string FormatDate(DateTime date, string format)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < format.Length; i++)
            {
                if (format[i] == '%' && i + 1 < format.Length)
                {
                    char code = format[++i];
                    switch (code)
                    {
                        case 'd': sb.Append(date.Day.ToString("00")); break;
                        case 'm': sb.Append(date.Month.ToString("00")); break;
                        case 'y': sb.Append((date.Year % 100).ToString("00")); break;
                        case 'Y': sb.Append(date.Year.ToString("0000")); break;
                        case 'H': sb.Append(date.Hour.ToString("00")); break;
                        case 'M': sb.Append(date.Minute.ToString("00")); break;
                        case 'S': sb.Append(date.Second.ToString("00")); break;
                        default: sb.Append('%').Append(code); break;
                    }
                }
                else
                {
                    sb.Append(format[i]);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Formats a number with a picture: '#' and '&amp;' are digits ('&amp;' shown also as 0),
        /// '.' the decimal point; the count of digits after the point sets the decimals.
        /// </summary>
        private static string FormatNumber(double value, string format)
        {
            int point = format.IndexOf('.');
            int decimals = point < 0 ? 0 : format.Length - point - 1;
            var text = value.ToString("F" + decimals, CultureInfo.InvariantCulture);
            return text.PadLeft(format.Length);
        }

        #endregion
    }
}
