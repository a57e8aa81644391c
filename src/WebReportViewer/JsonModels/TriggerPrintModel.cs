/*
 * Model holding print parameters as one optional string.
 */
namespace evrilix.Reporting.Web.WebReportViewer.JsonModels;

public class TriggerPrintModel
{
    public string? Parameters { get; set; }
}
