/*
 * Two measurement units; Inch is value 0, so it is the default.
 */
namespace evrilix.Reporting.Web.WebReportDesigner.Server;

public enum WebReportDesignerUnit
{
	Inch,
	Millimeter,
}
