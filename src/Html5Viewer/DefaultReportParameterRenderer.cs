using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;

namespace evrilix.Reporting.Web.Html5Viewer
{
    /// <summary>
    /// Renders the report parameter form of the HTML5 viewer and holds the texts and patterns
    /// used to check and convert the values the form sends back.
    /// </summary>
    /// <remarks>
    /// Every parameter becomes a block with the id "rp_{Guid}" carrying data-rp-guid, data-rp-parent
    /// and data-rp-dependants (the guids of the parameters whose choices depend on it). Its control
    /// has the id and name "rp_input_{Guid}": a select for parameters with choices or of type Bool,
    /// otherwise a text input. Values are sent back as "guid{:}value{-}guid{:}value".
    /// </remarks>
    internal class DefaultReportParameterRenderer : IReportParameterRenderer
    {
        private const string NullChoiceValue = "<NULL>";
        private const string SelectionSeparator = "{-}";

        private readonly Html5ViewerOptions _options;
        private readonly string _closeText;
        private readonly string _submitText;
        private readonly string _trueText;
        private readonly string _falseText;

        /// <param name="options">The viewer options; DataTheme is written into the form.</param>
        /// <param name="languageKey">Two-letter language key (for example "de"); gives the culture for numbers.</param>
        /// <param name="datePattern">The date pattern for date parameters (for example "dd.MM.yyyy").</param>
        /// <param name="closeText">Label of the button that closes the form.</param>
        /// <param name="submitText">Label of the button that sends the form.</param>
        /// <param name="trueText">Label of the true choice of a Bool parameter.</param>
        /// <param name="falseText">Label of the false choice of a Bool parameter.</param>
        /// <param name="selectAllText">Label of the "select all" choice of a multiple choice parameter.</param>
        /// <param name="emptyValuePlaceholder">Text shown for the empty (null) value.</param>
        /// <param name="formatErrorText">Error text for a value that cannot be converted.</param>
        /// <param name="mayNotBeEmptyText">Error text for an empty string that is not allowed.</param>
        /// <param name="mayNotBeNullText">Error text for a missing value that is not allowed.</param>
        /// <param name="selectValuesText">Hint of a multiple choice list.</param>
        public DefaultReportParameterRenderer(Html5ViewerOptions options, string languageKey, string datePattern,
            string closeText, string submitText, string trueText, string falseText, string selectAllText,
            string emptyValuePlaceholder, string formatErrorText, string mayNotBeEmptyText, string mayNotBeNullText,
            string selectValuesText)
        {
            _options = options;
            Culture = GetCulture(languageKey);
            DatePattern = datePattern;
            TimePattern = " HH:mm:ss";
            _closeText = closeText;
            _submitText = submitText;
            _trueText = trueText;
            _falseText = falseText;
            StringSelectAll = selectAllText;
            EmptyValuePlaceholder = emptyValuePlaceholder;
            StringFormatError = formatErrorText;
            StringMayNotBeEmpty = mayNotBeEmptyText;
            StringMayNotBeNull = mayNotBeNullText;
            StringSelectValues = selectValuesText;
        }

        public CultureInfo Culture { get; }

        public string DatePattern { get; }

        public string TimePattern { get; }

        public string StringFormatError { get; }

        public string StringMayNotBeEmpty { get; }

        public string StringMayNotBeNull { get; }

        public string StringSelectAll { get; }

        public string StringSelectValues { get; }

        public string EmptyValuePlaceholder { get; }

        public string RenderInitialReportParameterControls(List<ReportParameterWithData> reportParameters, Dictionary<string, IEnumerable> reportParameterDependencies)
        {
            var html = new StringBuilder();
            html.Append($"<form class='ll-rp-form' data-theme='{Encode(_options?.DataTheme)}' onsubmit='return false;'>");
            foreach (var reportParameter in reportParameters)
            {
                html.Append(RenderParameter(reportParameter, reportParameters, reportParameterDependencies));
            }
            html.Append($"<button type='button' class='ll-rp-submit'>{Encode(_submitText)}</button>");
            html.Append($"<button type='button' class='ll-rp-close'>{Encode(_closeText)}</button>");
            html.Append("</form>");
            return html.ToString();
        }

        public string RefreshReportParameter(string rpId, string selection, List<ReportParameterWithData> reportParameters, Dictionary<string, IEnumerable> reportParameterDependencies)
        {
            var changedParameter = reportParameters.First(p => p.Guid == rpId);
            changedParameter.Selection = string.IsNullOrEmpty(selection)
                ? new List<string>()
                : selection.Split(new[] { SelectionSeparator }, StringSplitOptions.None).ToList();

            var html = new StringBuilder();
            foreach (var dependant in reportParameters.Where(p => p.ParentGuid == rpId))
            {
                // A selection that is no longer among the allowed choices is dropped.
                var allowedKeys = GetAllowedKeys(dependant, reportParameters, reportParameterDependencies);
                if (allowedKeys != null)
                {
                    dependant.Selection = dependant.Selection.Where(allowedKeys.Contains).ToList();
                }
                html.Append(RenderParameter(dependant, reportParameters, reportParameterDependencies));
            }
            return html.ToString();
        }

        private string RenderParameter(ReportParameterWithData reportParameter, List<ReportParameterWithData> reportParameters, Dictionary<string, IEnumerable> reportParameterDependencies)
        {
            string guid = reportParameter.Guid;
            string inputId = "rp_input_" + guid;
            string label = string.IsNullOrWhiteSpace(reportParameter.Label) ? reportParameter.Name : reportParameter.Label;
            bool visible = reportParameter.VisibleInControlGroup && reportParameter.VisibleInPreviewPane;

            var html = new StringBuilder();
            html.Append($"<div class='ll-rp' id='rp_{Encode(guid)}' data-rp-guid='{Encode(guid)}'");
            html.Append($" data-rp-parent='{Encode(reportParameter.ParentGuid)}'");
            html.Append($" data-rp-dependants='{Encode(ReportParametersHelper.GetReportParameterDependencies(guid, reportParameters))}'");
            html.Append(visible ? ">" : " hidden>");
            html.Append($"<label for='{Encode(inputId)}' title='{Encode(reportParameter.Tooltip)}'>{Encode(label)}</label>");

            // A parameter with choices keeps its list even when its parents' selection allows none of them.
            var choices = GetChoices(reportParameter, reportParameters, reportParameterDependencies);
            if (reportParameter.MultipleChoice || reportParameter.Choices.Count > 0)
            {
                html.Append(RenderChoices(reportParameter, inputId, choices));
            }
            else if (reportParameter.SourceType == ReportParameterSourceType.Bool)
            {
                var boolChoices = new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>(bool.TrueString, _trueText),
                    new KeyValuePair<string, string>(bool.FalseString, _falseText),
                };
                html.Append(RenderChoices(reportParameter, inputId, boolChoices));
            }
            else
            {
                string placeholder = EmptyValuePlaceholder;
                if (reportParameter.SourceType == ReportParameterSourceType.DateTime)
                {
                    placeholder = reportParameter.ControlType == ReportParameterControlType.DateTimePicker ? DatePattern + TimePattern : DatePattern;
                }
                html.Append($"<input type='text' id='{Encode(inputId)}' name='{Encode(inputId)}' data-rp-guid='{Encode(guid)}'");
                html.Append($" value='{Encode(GetSelection(reportParameter).FirstOrDefault())}' placeholder='{Encode(placeholder)}'");
                if (!string.IsNullOrEmpty(reportParameter.MatchPattern))
                {
                    html.Append($" pattern='{Encode(reportParameter.MatchPattern)}'");
                }
                html.Append(" />");
            }

            html.Append("</div>");
            return html.ToString();
        }

        private string RenderChoices(ReportParameterWithData reportParameter, string inputId, List<KeyValuePair<string, string>> choices)
        {
            var html = new StringBuilder();
            if (reportParameter.MultipleChoice)
            {
                html.Append($"<label class='ll-rp-select-all'><input type='checkbox' data-rp-guid='{Encode(reportParameter.Guid)}' />{Encode(StringSelectAll)}</label>");
            }
            html.Append($"<select id='{Encode(inputId)}' name='{Encode(inputId)}' data-rp-guid='{Encode(reportParameter.Guid)}'");
            html.Append(reportParameter.MultipleChoice ? $" multiple title='{Encode(StringSelectValues)}'>" : ">");
            var selection = GetSelection(reportParameter);
            if (!reportParameter.MultipleChoice && reportParameter.MayBeNull)
            {
                bool nullSelected = selection.Count == 0 || selection.Contains(reportParameter.NullKey);
                html.Append($"<option value='{Encode(reportParameter.NullKey)}'{(nullSelected ? " selected" : "")}>{Encode(EmptyValuePlaceholder)}</option>");
            }
            else if (!reportParameter.MultipleChoice && reportParameter.MayBeEmpty)
            {
                // The empty value (for example "all") of a parameter that may be empty.
                bool emptySelected = selection.Count == 0 || selection.Contains(string.Empty);
                html.Append($"<option value=''{(emptySelected ? " selected" : "")}>{Encode(EmptyValuePlaceholder)}</option>");
            }
            foreach (var choice in choices)
            {
                bool selected = selection.Any(s => string.Equals(s, choice.Key, StringComparison.OrdinalIgnoreCase));
                html.Append($"<option value='{Encode(choice.Key)}'{(selected ? " selected" : "")}>{Encode(choice.Value)}</option>");
            }
            html.Append("</select>");
            return html.ToString();
        }

        /// <summary>
        /// The choices of the parameter without the null entry; for a dependent parameter only
        /// those allowed by the selections of its parents.
        /// </summary>
        private static List<KeyValuePair<string, string>> GetChoices(ReportParameterWithData reportParameter, List<ReportParameterWithData> reportParameters, Dictionary<string, IEnumerable> reportParameterDependencies)
        {
            var allowedKeys = GetAllowedKeys(reportParameter, reportParameters, reportParameterDependencies);
            return reportParameter.Choices
                .Where(choice => choice.Value != NullChoiceValue)
                .Where(choice => allowedKeys == null || allowedKeys.Contains(choice.Key))
                .ToList();
        }

        /// <summary>
        /// The choice keys a dependent parameter allows, or null if it has no dependency data.
        /// The dependency data of a parameter is keyed by its guid and nested by the choice keys of
        /// its ancestors, from the root down: each level keeps the entries selected in that
        /// ancestor, until a list of the parameter's own keys is reached.
        /// </summary>
        private static HashSet<string> GetAllowedKeys(ReportParameterWithData reportParameter, List<ReportParameterWithData> reportParameters, Dictionary<string, IEnumerable> reportParameterDependencies)
        {
            if (reportParameterDependencies == null || string.IsNullOrEmpty(reportParameter.ParentGuid)
                || !reportParameterDependencies.TryGetValue(reportParameter.Guid, out IEnumerable current))
            {
                return null;
            }

            var ancestors = new List<ReportParameterWithData>();
            var parent = reportParameters.FirstOrDefault(p => p.Guid == reportParameter.ParentGuid);
            while (parent != null && !ancestors.Contains(parent))
            {
                ancestors.Insert(0, parent);
                var parentGuid = parent.ParentGuid;
                parent = string.IsNullOrEmpty(parentGuid) ? null : reportParameters.FirstOrDefault(p => p.Guid == parentGuid);
            }

            foreach (var ancestor in ancestors)
            {
                if (!(current is IDictionary level))
                {
                    break;
                }

                var keys = new List<string>();
                Dictionary<string, IEnumerable> nextLevel = null;
                foreach (DictionaryEntry entry in level)
                {
                    if (!GetSelection(ancestor).Contains(entry.Key as string))
                    {
                        continue;
                    }
                    if (entry.Value is IDictionary subLevel)
                    {
                        nextLevel ??= new Dictionary<string, IEnumerable>();
                        foreach (DictionaryEntry subEntry in subLevel)
                        {
                            nextLevel[(string)subEntry.Key] = (IEnumerable)subEntry.Value;
                        }
                    }
                    else if (entry.Value is IEnumerable values)
                    {
                        keys.AddRange(values.Cast<object>().Select(v => v?.ToString()));
                    }
                }
                current = (IEnumerable)nextLevel ?? keys;
            }

            if (current is IDictionary)
            {
                return null;
            }
            return new HashSet<string>(current.Cast<object>().Select(v => v?.ToString()));
        }

        /// <summary>
        /// The selection as values: the engine gives the selection of an editable string parameter as
        /// expression text (a quoted string), the form shows and sends the plain value.
        /// </summary>
        private static List<string> GetSelection(ReportParameterWithData reportParameter)
        {
            if (reportParameter.SourceMode != ReportParameterSourceMode.EditableText || reportParameter.SourceType != ReportParameterSourceType.String)
            {
                return reportParameter.Selection;
            }
            return reportParameter.Selection.Select(s => LlCore.GetVariantFromProfContents(s)?.ToString() ?? string.Empty).ToList();
        }

        private static CultureInfo GetCulture(string languageKey)
        {
            try
            {
                return CultureInfo.GetCultureInfo(languageKey ?? string.Empty);
            }
            catch (CultureNotFoundException)
            {
                return CultureInfo.InvariantCulture;
            }
        }

        private static string Encode(string text)
        {
            return WebUtility.HtmlEncode(text ?? string.Empty);
        }
    }
}
