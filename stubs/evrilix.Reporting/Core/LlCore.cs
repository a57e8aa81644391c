// Stand-in for the reporting engine: the low-level core of a ListLabel instance.
using System.Globalization;
using System.Threading;

namespace evrilix.Reporting
{
    /// <summary>
    /// Options, expressions, strings and print state of one <see cref="ListLabel"/>.
    /// </summary>
    public class LlCore
    {
        private static int _lastHandle;

        private readonly ListLabel _owner;
        private readonly Dictionary<int, nint> _options = new Dictionary<int, nint>();
        private readonly Dictionary<int, string> _optionStrings = new Dictionary<int, string>();
        private readonly Dictionary<string, string> _extensionParameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly ExpressionStore _expressions = new ExpressionStore();

        internal LlCore(ListLabel owner)
        {
            _owner = owner;
            Handle = Interlocked.Increment(ref _lastHandle);
            _options[(int)LlOption.Language] = (nint)(int)owner.Language;
            _options[(int)LlOption.ActiveUiLanguage] = (nint)(int)owner.Language;
            _options[(int)LlOption.CompanyLcid] = CultureInfo.InvariantCulture.LCID;
            _optionStrings[(int)LlOptionString.SupportedExportFormats] = ExportEnumHelper.SupportedFormats;
            _optionStrings[(int)LlOptionString.SupportedPrintFormats] = ExportEnumHelper.SupportedFormats;
            _optionStrings[(int)LlOptionString.ExportsAvailable] = ExportEnumHelper.SupportedFormats;
            // Option string 90: the engine's loaded modules (file name and version of each).
            _optionStrings[90] = string.Join(";", new[] { typeof(LlCore).Assembly }.Select(a => Path.GetFileName(a.Location) + " " + a.GetName().Version));
        }

        /// <summary>
        /// Number of this engine job.
        /// </summary>
        public int Handle { get; internal set; }

        /// <summary>
        /// True while a print or export job runs.
        /// </summary>
        public bool IsPrinting { get; internal set; }

        /// <summary>
        /// True once the job was asked to stop.
        /// </summary>
        internal bool AbortRequested { get; private set; }

        public bool IsWebReportDesignerHost { get; set; }

        /// <summary>
        /// The stand-in holds no licence.
        /// </summary>
        public LicenseType LicenseType => LicenseType.Unknown;

        /// <summary>
        /// Asks the running job to stop; it ends with <see cref="LL_User_Aborted_Exception"/>.
        /// </summary>
        public void LlPrintAbort()
        {
            AbortRequested = true;
        }

        internal void ResetAbort()
        {
            AbortRequested = false;
        }

        #region Options

        public nint LlGetOption(LlOption option)
        {
            return LlGetOption((int)option);
        }

        public nint LlGetOption(int option)
        {
            return _options.TryGetValue(option, out var value) ? value : 0;
        }

        public void LlSetOption(LlOption option, nint value)
        {
            LlSetOption((int)option, value);
        }

        public void LlSetOption(int option, nint value)
        {
            _options[option] = value;
        }

        public string LlGetOptionString(LlOptionString option)
        {
            return LlGetOptionString((int)option);
        }

        public string LlGetOptionString(int option)
        {
            return _optionStrings.TryGetValue(option, out var value) ? value : string.Empty;
        }

        public void LlSetOptionString(LlOptionString option, string value)
        {
            LlSetOptionString((int)option, value);
        }

        public void LlSetOptionString(int option, string value)
        {
            _optionStrings[option] = value ?? string.Empty;
        }

        /// <summary>
        /// Sets a parameter of an export target, e.g. ("XHTML", "XHTML.ToolbarType", "0").
        /// </summary>
        public void LlXSetParameter(LlExtensionType extensionType, string target, string key, string value)
        {
            _extensionParameters[extensionType + "|" + target + "|" + key] = value;
        }

        internal string LlXGetParameter(LlExtensionType extensionType, string target, string key)
        {
            return _extensionParameters.TryGetValue(extensionType + "|" + target + "|" + key, out var value) ? value : null;
        }

        #endregion

        #region Strings

        /// <summary>
        /// Text of the string table entry; an unknown id throws <see cref="ArgumentException"/>.
        /// </summary>
        public string LoadString(int id)
        {
            return StringTable.Get(id);
        }

        #endregion

        #region Expressions

        public nint LlExprParse(string expression)
        {
            return LlExprParse(expression, true);
        }

        /// <summary>
        /// Parses an expression against the dictionary and data provider; returns a handle, or
        /// 0 when the expression has an error (see <see cref="LlExprError"/>).
        /// </summary>
        public nint LlExprParse(string expression, bool includeTableFields)
        {
            return _expressions.Parse(_owner, expression, includeTableFields);
        }

        public string LlExprEvaluate(nint expression)
        {
            // The type of the last evaluated result is how it is represented; the option RetRepresentationCode holds it.
            _options[(int)LlOption.RetRepresentationCode] = (nint)(int)_expressions.GetType(expression);
            return _expressions.Evaluate(expression);
        }

        public LlExprType LlExprType(nint expression)
        {
            return _expressions.GetType(expression);
        }

        public bool LlExprIsConstant(nint expression)
        {
            return _expressions.IsConstant(expression);
        }

        public void LlExprFree(nint expression)
        {
            _expressions.Free(expression);
        }

        /// <summary>
        /// Error text of the last parse or evaluation.
        /// </summary>
        public string LlExprError()
        {
            return _expressions.LastError ?? string.Empty;
        }

        internal void ReleaseExpressions()
        {
            _expressions.Clear();
        }

        #endregion

        #region Dictionary enumeration

        public nint LlEnumGetFirstVar(LlFieldType filter)
        {
            return _owner.Dictionary.Enumerate(LlDictionary.EntryKind.Variable, 0, filter);
        }

        public nint LlEnumGetFirstConstant(LlFieldType filter)
        {
            return _owner.Dictionary.Enumerate(LlDictionary.EntryKind.Constant, 0, filter);
        }

        public nint LlEnumGetNextEntry(nint position, LlFieldType filter)
        {
            return _owner.Dictionary.EnumerateNext(position, filter);
        }

        public void LlEnumGetEntry(nint position, out string name, out LlFieldType fieldType)
        {
            _owner.Dictionary.GetEntry(position, out name, out fieldType);
        }

        #endregion

        #region Utilities

        /// <summary>
        /// Turns a display name into an identifier: characters that are not letters, digits,
        /// '.' or '_' become '_'.
        /// </summary>
        public string LlUtilsIDFromOrgID(string originalId)
        {
            if (string.IsNullOrEmpty(originalId))
            {
                return originalId;
            }
            var chars = originalId.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                if (!char.IsLetterOrDigit(chars[i]) && chars[i] != '.' && chars[i] != '_')
                {
                    chars[i] = '_';
                }
            }
            return new string(chars);
        }

        /// <summary>
        /// Project type of a repository item, read from its type.
        /// </summary>
        public LlProject LlUtilsGetProjectType(string repositoryId)
        {
            var item = _owner.FileRepository?.GetItem(repositoryId);
            if (item == null)
            {
                throw new LL_Parameter_Exception("Unknown repository item '" + repositoryId + "'.");
            }
            return Repository.RepositoryItemType.GetProjectType(item.Type);
        }

        /// <summary>
        /// Major version of the engine.
        /// </summary>
        public static int LlGetVersion(LlVersion version)
        {
            return 28;
        }

        /// <summary>
        /// True for an id of the form "repository://...".
        /// </summary>
        public static bool IsRepositoryID(string id)
        {
            return !string.IsNullOrEmpty(id) && id.StartsWith("repository://", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Writes a value as expression text: strings quoted, dates as DateTime(...), numbers
        /// invariant, booleans True/False.
        /// </summary>
        public static string GetProfContentsFromVariant(object value)
        {
            return ExpressionText.FromValue(value);
        }

        /// <summary>
        /// Reads expression text written by <see cref="GetProfContentsFromVariant"/> back into a value.
        /// </summary>
        public static object GetVariantFromProfContents(string contents)
        {
            return ExpressionText.ToValue(contents);
        }

        #endregion
    }
}
