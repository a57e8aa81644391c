namespace evrilix.Reporting.Web.WebReportDesigner.Server.Services.Interfaces;

using evrilix.Reporting.Dom;

/// <summary>
/// Signal ranges and labels of gauge objects. Each call returns the changed gauge, or null when
/// no gauge has that id.
/// </summary>
internal interface IGaugeService
{
  ObjectGauge AddSignalItem(IWebReportDesignerInstance instance, string gaugeId);
  ObjectGauge RemoveSignalItem(IWebReportDesignerInstance instance, string gaugeId, string signalItemId);
  ObjectGauge AddLabelItem(IWebReportDesignerInstance instance, string gaugeId);
  ObjectGauge RemoveLabelItem(IWebReportDesignerInstance instance, string gaugeId, string labelItemId);
}
