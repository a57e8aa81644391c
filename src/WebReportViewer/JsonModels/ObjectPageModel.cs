/*
 * Result for one rendered page: its number, its HTML, whether rendering was aborted, and
 * back-button state.
 */
namespace evrilix.Reporting.Web.WebReportViewer.JsonModels;

public class ObjectPageModel
{
    /// <summary>
    /// Real page number
    /// </summary>
    public int PageNumber { get; set; }

    public string? PageHtml { get; set; }

    public bool Aborted { get; set; } = false;

    public bool EnableBackButton { get; set; }
}
