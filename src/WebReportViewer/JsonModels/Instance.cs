/*
 * Pairs a viewer instance ID string with that instance's session options.
 */
namespace evrilix.Reporting.Web.WebReportViewer.JsonModels;

public class Instance
{
    public string? InstanceID { get; set; }
    public WebReportViewerSessionOptions? Options { get; set; }
}
