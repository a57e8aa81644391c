/*
 * Serializable description of one export option: its label, link or click handler, target, format
 * and an integer group.
 */
namespace evrilix.Reporting.Web.WebReportViewer.JsonModels;

[Serializable]
public class ExportTarget
{
    public string? Text { get; set; }
    public string? Href { get; set; }
    public string? OnClick { get; set; }
    public string? Target { get; set; }
    public string? Format { get; set; }
    public int Group { get; set; }
}
