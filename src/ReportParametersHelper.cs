/*
 * Validates report parameter values sent by the client, stores them, and supplies date patterns
 * and error strings for the viewer. Both SetReportParameters overloads clear the caller's
 * userReportParameters map and look up each incoming guid in the reportParameters list. They then
 * check the emptiness rules and convert the value through ConvertInputToObject. What gets stored
 * under the guid is the converted text, the parameter's NullKey, or the raw input. A rule break or
 * a FormatException becomes a ReportParameterError built from the renderer's templates, and
 * GetSingleErrorsString flattens such a list into one string. GetDatePattern and GetLanguagei18n
 * map a language or culture name to date formats, in .NET tokens and in upper-case tokens
 * respectively.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace evrilix.Reporting.Web
{
    /// <summary>
    /// Helper methods for converting and setting report parameters
    /// </summary>
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static class ReportParametersHelper
    {
        /// <summary>
        /// Returns the comma-joined guids of every parameter whose ParentGuid equals guid, in list
        /// order; for example, children B and C of A give "B,C", and a parameter without children
        /// gives an empty string.
        /// </summary>
        internal static string GetReportParameterDependencies(string guid, List<ReportParameterWithData> reportParameters)
        {
            var dependatGuids = reportParameters.Where(p => p.ParentGuid == guid).Select(p => p.Guid).ToArray();
            return string.Join(",", dependatGuids);
        }

        /// <summary>
        /// Sets the report parameters.
        /// </summary>
        /// <param name="reportParamsToSet">Parameter string that is delimited with "{-}" for each report parameter and "{:}" for guid and value</param>
        /// <param name="userReportParameters">Container for user report parameters</param>
        /// <param name="reportParameters">Container for available report parameters</param>
        /// <param name="renderer">A <see cref="IReportParameterRenderer"/> instance</param>
        public static List<ReportParameterError> SetReportParameters(string reportParamsToSet, 
                                                        ConcurrentDictionary<string, string> userReportParameters, 
                                                        List<ReportParameterWithData> reportParameters,
                                                        IReportParameterRenderer renderer)
        {
            // Stays empty when every entry passes, so an empty list means all read values were
            // accepted.
            List<ReportParameterError> errors = new List<ReportParameterError>();

            if (!string.IsNullOrWhiteSpace(reportParamsToSet))
            {
                // Example: "a{:}1{-}b{:}2" gives the entries "a{:}1" and "b{:}2".
                // StringSplitOptions.None keeps empty entries, so a trailing "{-}" yields an empty
                // entry with no "{:}" in it; entries without "{:}" name no value and are skipped.
                var singleParams = reportParamsToSet.Split(new[] { "{-}" }, StringSplitOptions.None);

                // Clearing happens only for non-blank input, so a null or whitespace string leaves
                // the previous user values in place; otherwise any guid not named in the input is
                // dropped.
                userReportParameters.Clear();
                foreach (var singleParam in singleParams)
                {
                    var split = singleParam.Split(new[] { "{:}" }, StringSplitOptions.None);
                    // Only the first two parts are read, so "a{:}1{:}2" stores "1" for "a".
                    if (split.Length < 2)
                        continue;
                    var currentRpID = split[0];
                    var value = split[1];

                    // An entry whose guid matches no report parameter makes First throw
                    // InvalidOperationException, which is not caught here; if the list holds the
                    // guid twice, the first match is used.
                    var targetParameter = reportParameters.Where(r => r.Guid == currentRpID).First();

                    string errorText = null;
                    if (targetParameter.MultipleChoice)
                    {
                        // Multiple-choice values are not converted; an empty value is rejected
                        // unless the parameter allows both empty and null, and the raw value is
                        // stored either way.
                        if (string.IsNullOrEmpty(value) && (!targetParameter.MayBeEmpty || !targetParameter.MayBeNull))
                        {
                            errorText = renderer.StringMayNotBeNull;
                        }
                    }
                    else
                    {
                        if (value.StartsWith("var://") == false)
                        {
                            try
                            {
                                // Empty input to a non-string parameter is judged by MayBeNull,
                                // while empty input to a string parameter is judged by MayBeEmpty.
                                if (targetParameter.SourceType != ReportParameterSourceType.String && targetParameter.MayBeNull == false && value.Length == 0)
                                {
                                    errorText = renderer.StringMayNotBeNull;
                                }
                                else if (targetParameter.SourceType == ReportParameterSourceType.String && value.Length == 0 && targetParameter.MayBeEmpty == false)
                                {
                                    errorText = renderer.StringMayNotBeEmpty;
                                }
                                else
                                {
                                    // Reached for non-empty input or for empty input that the
                                    // flags allow; parse failures surface as FormatException and
                                    // are caught below.
                                    var detectedParameterValue = ConvertInputToObject(value, targetParameter, renderer);

                                    if (detectedParameterValue == null)
                                    {
                                        // A null result, which ConvertInputToObject returns for
                                        // empty input when MayBeNull is set, is stored as the
                                        // parameter's own NullKey text.
                                        value = targetParameter.NullKey;
                                    }
                                    else
                                    {
                                        // Non-null results (double, DateTime, bool or string) are
                                        // turned back into text by
                                        // LlCore.GetProfContentsFromVariant before storing.
                                        value = LlCore.GetProfContentsFromVariant(detectedParameterValue); 
                                    }
                                }

                            }
                            catch (FormatException)
                            {
                                // Only FormatException becomes an error entry; other exceptions
                                // propagate to the caller.
                                errorText = renderer.StringFormatError;
                            }
                        }
                    }

                    if (errorText != null)
                    {
                        // Templates may hold a literal backslash-t as separator; it becomes a real
                        // tab so the split below finds it.
                        errorText = errorText.Replace("\\t", "\t");

                        var split2 = errorText.Split('\t');
                        string fullText, shortText;

                        // Without a tab, one template serves both texts: for "Value '%s' is
                        // missing" and label "Start", the full text is "Value 'Start' is missing"
                        // and the short text is "Value  is missing"; Name replaces a blank Label.
                        if (split2.Length == 1)
                        {
                            fullText = errorText.Replace("%s", string.IsNullOrWhiteSpace(targetParameter.Label) ? targetParameter.Name : targetParameter.Label);
                            shortText = errorText.Replace("'%s'", string.Empty);
                        }
                        else
                        {
                            // With a tab, the part before it is the full text with %s filled in,
                            // and the part after it is the short text as is; anything after a
                            // second tab is ignored.
                            fullText = split2[0].Replace("%s", string.IsNullOrWhiteSpace(targetParameter.Label) ? targetParameter.Name : targetParameter.Label);
                            shortText = split2[1];
                        }


                        var paramError = new ReportParameterError
                        {
                            ReportParamGuid = targetParameter.Guid,
                            FullErrorText = fullText,
                            ShortErrorText = shortText
                        };


                        errors.Add(paramError);
                    }

                    // Runs for failing entries too, so the stored value is then the raw input
                    // rather than a converted one.
                    userReportParameters[currentRpID] = value;
                }
            }

            // Errors come back in input order, one per rejected entry.
            return errors;
        }

        /// <summary>
        /// Sets the report parameters.
        /// </summary>
        /// <param name="reportParamsToSet">Report parameters as a dictionary (guid, value)</param>
        /// <param name="userReportParameters">Container for user report parameters</param>
        /// <param name="reportParameters">Container for available report parameters</param>
        /// <param name="renderer">A <see cref="IReportParameterRenderer"/> instance</param>
        public static List<ReportParameterError> SetReportParameters(Dictionary<string, string> reportParamsToSet,
                                                        ConcurrentDictionary<string, string> userReportParameters,
                                                        List<ReportParameterWithData> reportParameters,
                                                        IReportParameterRenderer renderer)
        {
            // Applies the same per-entry rules as the string overload to key/value pairs, so there
            // is no delimiter parsing and no skipped entries.
            List<ReportParameterError> errors = new List<ReportParameterError>();

            // Unlike the string overload, the map is cleared even when reportParamsToSet is empty,
            // so an empty dictionary removes all stored values.
            userReportParameters.Clear();
            foreach (var singleParam in reportParamsToSet)
            {
                var currentRpID = singleParam.Key;
                var value = singleParam.Value;

                // A key with no matching parameter makes First throw InvalidOperationException, as
                // in the string overload.
                var targetParameter = reportParameters.Where(r => r.Guid == currentRpID).First();

                string errorText = null;
                if (targetParameter.MultipleChoice)
                {
                    if (string.IsNullOrEmpty(value) && (!targetParameter.MayBeEmpty || !targetParameter.MayBeNull))
                    {
                        errorText = renderer.StringMayNotBeNull;
                    }
                }
                else
                {
                    if (value.StartsWith("var://") == false)
                    {
                        try
                        {
                            if (targetParameter.SourceType != ReportParameterSourceType.String && targetParameter.MayBeNull == false && String.IsNullOrEmpty(value))
                            {
                                errorText = renderer.StringMayNotBeNull;
                            }
                            else if (targetParameter.SourceType == ReportParameterSourceType.String && string.IsNullOrEmpty(value) && targetParameter.MayBeEmpty == false)
                            {
                                errorText = renderer.StringMayNotBeEmpty;
                            }
                            else
                            {
                                var detectedParameterValue = ConvertInputToObject(value, targetParameter, renderer);

                                if (detectedParameterValue == null)
                                {
                                    value = targetParameter.NullKey;
                                }
                                else
                                {
                                    value = LlCore.GetProfContentsFromVariant(detectedParameterValue);
                                }
                            }
                        }
                        catch (FormatException)
                        {
                            errorText = renderer.StringFormatError;
                        }
                    }
                }

                // Error texts follow the same tab-separated template rules as the string overload.
                if (errorText != null)
                {
                    errorText = errorText.Replace("\\t", "\t");

                    var split = errorText.Split('\t');
                    string fullText, shortText;

                    if (split.Length == 1)
                    {
                        fullText = errorText.Replace("%s", string.IsNullOrWhiteSpace(targetParameter.Label) ? targetParameter.Name : targetParameter.Label);
                        shortText = errorText.Replace("'%s'", string.Empty);
                    }
                    else
                    {
                        fullText = split[0].Replace("%s", string.IsNullOrWhiteSpace(targetParameter.Label) ? targetParameter.Name : targetParameter.Label);
                        shortText = split[1];
                    }

                    var paramError = new ReportParameterError
                    {
                        ReportParamGuid = targetParameter.Guid,
                        FullErrorText = fullText,
                        ShortErrorText = shortText
                    };
                    errors.Add(paramError);
                }

                // Stored even when an error was recorded, keeping the raw input.
                userReportParameters[currentRpID] = value;
            }

            return errors;
        }

        /// <summary>
        /// Converts the input string to the target object
        /// </summary>
        /// <param name="input">Input string</param>
        /// <param name="targetParameter">Target report parameter</param>
        /// <param name="renderer">A <see cref="IReportParameterRenderer"/> instance.</param>
        /// <returns>Converted object</returns>
        public static object ConvertInputToObject(string input, ReportParameterWithData targetParameter, IReportParameterRenderer renderer)
        {
            // The null check comes first, so a parameter allowing both null and empty gets null
            // for empty input, which callers store as its NullKey.
            if (string.IsNullOrEmpty(input) && targetParameter.MayBeNull)
            {
                return null;
            }

            // Empty input with only MayBeEmpty set yields an empty string; with neither flag,
            // empty input falls through to the type switch.
            if (string.IsNullOrEmpty(input) && targetParameter.MayBeEmpty)
            {
                return string.Empty;
            }

            switch (targetParameter.SourceType)
            {
                case ReportParameterSourceType.Integer:
                    // Integer parameters are parsed as double with the renderer's culture, so with
                    // a German culture "1,5" gives 1.5 and fractions are kept; non-numeric text
                    // throws FormatException.
                    return Convert.ToDouble(input, renderer.Culture);
                case ReportParameterSourceType.DateTime:
                    // Date-time pickers expect date and time back to back: if DatePattern were
                    // "dd.MM.yyyy" and TimePattern " HH:mm", the format would be "dd.MM.yyyy
                    // HH:mm"; a mismatch throws FormatException.
                    if (targetParameter.ControlType == ReportParameterControlType.DateTimePicker)
                    {
                        return DateTime.ParseExact(input, renderer.DatePattern + renderer.TimePattern, CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        return DateTime.ParseExact(input, renderer.DatePattern, CultureInfo.InvariantCulture);
                    }
                case ReportParameterSourceType.Bool:
                    // Convert.ToBoolean accepts "true" or "false" in any letter case and throws
                    // FormatException for anything else, such as "1".
                    return Convert.ToBoolean(input);
                default:
                    // String and any other source type pass through unchanged.
                    return input;
            }
        }



        /// <summary>Gets the date/time pattern for reportparameter date picker.</summary>
        /// <param name="language">The language.</param>
        /// <param name="reportParameterDateFormatCulture">A culture string to get specific culture date format for ReportParameters (e.g. "de-DE"). (Only available with LL26+)</param>
        /// <returns>The pattern as string for the date picker.</returns>
        public static string GetDatePattern(LlLanguage language, string reportParameterDateFormatCulture = null)
        {
            // if reportParameterDateFormatCulture is provided use user format date
            if (!string.IsNullOrEmpty(reportParameterDateFormatCulture))
            {
                // A culture name overrides the language: "de-DE" yields its short date pattern
                // "dd.MM.yyyy", and an unknown name makes the CultureInfo constructor throw
                // CultureNotFoundException.
                var cultureInfo = new CultureInfo(reportParameterDateFormatCulture);
                return cultureInfo.DateTimeFormat.ShortDatePattern;
            }

            // get language specific pattern
            switch (language)
            {
                // These patterns use .NET custom format tokens with lower-case d and y, unlike the
                // upper-case tokens GetLanguagei18n returns for the same languages.
                case LlLanguage.German:
                    return "dd.MM.yyyy";
                case LlLanguage.Chinese:
                    return "yyyy/M/d";
                case LlLanguage.Dutch:
                    return "d-M-yyyy";
                case LlLanguage.French:
                    return "dd/MM/yyyy";
                case LlLanguage.Italian:
                    return "dd/MM/yyyy";
                case LlLanguage.Japanese:
                    return "yyyy/MM/dd";
                case LlLanguage.Portuguese:
                    return "dd-MM-yyyy";
                case LlLanguage.Russian:
                    return "dd.MM.yyyy";
                case LlLanguage.Spanish:
                    return "dd/MM/yyyy";
                default:
                    // Any language not listed above falls back to the month-first pattern.
                    return "M/d/yyyy";
            }

        }


        /// <summary>
        /// Get language key/value pairs.
        /// </summary>
        /// <param name="language">The language.</param>
        /// <param name="reportParameterDateFormatCulture">A culture string to get specific culture date format for ReportParameters (e.g. "de-DE"). (Only available with LL26+)</param>
        /// <returns>A KeyValuePair with language key and date format pattern as value.</returns>
        public static KeyValuePair<string,string> GetLanguagei18n(LlLanguage language, string reportParameterDateFormatCulture)
        {
            // if reportParameterDateFormatCulture is provided use user format date
            if (!string.IsNullOrEmpty(reportParameterDateFormatCulture))
            {
                // Only culture names longer than two characters are used; a bare code such as "de"
                // gets the English pair and the culture is ignored.
                if (reportParameterDateFormatCulture.Length > 2)
                {
                    // get short language 
                    string lshort = reportParameterDateFormatCulture.Substring(0, 2);
                    // The key is the first two characters and the pattern is the culture's short
                    // date pattern upper-cased, so "fr-FR" gives ("fr", "DD/MM/YYYY").
                    var cultureInfo = new CultureInfo(reportParameterDateFormatCulture);
                    var pattern = cultureInfo.DateTimeFormat.ShortDatePattern;
                    return new KeyValuePair<string, string>(lshort, pattern.ToUpper());
                }
                else
                {
                    return new KeyValuePair<string, string>("en", "M/D/YYYY");
                }
            }

            // Without a culture string the language picks a fixed pair, and each pattern in this
            // switch is the upper-cased form of the matching GetDatePattern entry.
            switch (language)
            {
                case LlLanguage.German:
                    return new KeyValuePair<string, string>("de", "DD.MM.YYYY");
                case LlLanguage.Chinese:
                    return new KeyValuePair<string, string>("ch", "YYYY/M/D");
                case LlLanguage.Dutch:
                    return new KeyValuePair<string, string>("nl", "D-M-YYYY");
                case LlLanguage.French:
                    return new KeyValuePair<string, string>("fr", "DD/MM/YYYY");
                case LlLanguage.Italian:
                    return new KeyValuePair<string, string>("it", "DD/MM/YYYY");
                case LlLanguage.Japanese:
                    return new KeyValuePair<string, string>("ja", "YYYY/MM/DD");
                case LlLanguage.Portuguese:
                    return new KeyValuePair<string, string>("pt", "DD-MM-YYYY");
                case LlLanguage.Russian:
                    return new KeyValuePair<string, string>("ru", "DD.MM.YYYY");
                case LlLanguage.Spanish:
                    return new KeyValuePair<string, string>("es", "DD/MM/YYYY");
                default:
                    return new KeyValuePair<string, string>("en", "M/D/YYYY");
            }
        }

        /// <summary>
        /// Concatenate your errors.
        /// </summary>
        /// <param name="errors">A list of errors.</param>
        /// <returns>All errors into one search string</returns>
        public static string GetSingleErrorsString(List<ReportParameterError> errors)
        {
            // Each error becomes "guid=short text"; ShortErrorText is the only message text used.
            var allErrors = errors.Select(d => $"{d.ReportParamGuid}={d.ShortErrorText}");
            // Entries are joined with "%0a", the URL-encoded line feed: two errors give
            // "g1=Required%0ag2=Invalid", and an empty list gives an empty string. The texts
            // themselves are not encoded.
            return string.Join("%0a", allErrors);
        }
    }
}
