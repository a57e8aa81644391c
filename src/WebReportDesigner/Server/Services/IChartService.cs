/*
 * Declares chart creation from an EnumChartCreationType and a PropertyRect, and an engine change
 * addressed by chart id and an isTableField flag.
 */
using evrilix.Reporting.Dom;

using evrilix.Reporting.Web.WebReportDesigner.Server.Enums;

namespace evrilix.Reporting.Web.WebReportDesigner.Server.Services;


internal interface IChartService
{
  ObjectBase CreateNewChart(IWebReportDesignerInstance instance, EnumChartCreationType chartCreationType, PropertyRect rectValue);
  DomItem UpdateChartEngine(IWebReportDesignerInstance instance, string chartId, bool isTableField, LlChartType chartType);
}
