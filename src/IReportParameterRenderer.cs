using System.Collections.Generic;
using System.Globalization;

namespace evrilix.Reporting.Web
{
    /// <summary>
    /// Provides rendering support for the ReportParameterWithData class.
    /// </summary>
    public interface IReportParameterRenderer
    {
        /// <summary>
        /// Gets the Culture.
        /// </summary>
        CultureInfo Culture { get; }

        /// <summary>
        /// Gets the DatePattern.
        /// </summary>
        string DatePattern { get; }

        /// <summary>
        /// Gets the TimePattern.
        /// </summary>
        string TimePattern { get; }

        /// <summary>
        /// Gets the string For Format Error.
        /// </summary>
        string StringFormatError { get; }

        /// <summary>
        /// Gets the string For May Not Be Empty.
        /// </summary>
        string StringMayNotBeEmpty { get; }

        /// <summary>
        /// Gets the string For May Not Be Null.
        /// </summary>
        string StringMayNotBeNull { get; }

        /// <summary>
        /// Gets the string For Select All.
        /// </summary>
        string StringSelectAll { get; }

        /// <summary>
        /// Gets the String For Select Value.
        /// </summary>
        string StringSelectValues { get; }

        /// <summary>
        /// Gets the String For Empty Value Placeholder.
        /// </summary>
        string EmptyValuePlaceholder { get; }

        /// <summary>
        /// Generates the HTML to refresh the report parameter form.
        /// </summary>
        /// <param name="rpId">ID of the report parameter which triggered the refresh.</param>
        /// <param name="selection">Selection of the report parameter which triggered the refresh.</param>
        /// <param name="reportParameters">List of all report parameters.</param>
        /// <param name="reportParameterDependencies">Dictionary of all report parameter dependencies</param>
        /// <returns>HTML to refresh the specified report parameter.</returns>
        string RefreshReportParameter(string rpId, string selection, List<ReportParameterWithData> reportParameters, Dictionary<string, System.Collections.IEnumerable> reportParameterDependencies);

        /// <summary>
        /// Generates the evrilix ReportParameterForm as HTML.
        /// </summary>
        /// <param name="reportParameters">List of all report parameters.</param>
        /// <param name="reportParameterDependencies">Dictionary of all report parameter dependencies</param>
        /// <returns>Evrilix ReportParameterForm as HTML.</returns>
        string RenderInitialReportParameterControls(List<ReportParameterWithData> reportParameters, Dictionary<string, System.Collections.IEnumerable> reportParameterDependencies);

    }
}
