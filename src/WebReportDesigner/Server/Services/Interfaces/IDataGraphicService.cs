namespace evrilix.Reporting.Web.WebReportDesigner.Server.Services.Interfaces;

using evrilix.Reporting.Dom;

/// <summary>
/// Icon ranges and bar colour ranges of data graphic objects. Each call returns the changed data
/// graphic, or null when no data graphic has that id.
/// </summary>
internal interface IDataGraphicService
{
  ObjectDataGraphic AddIconRangeItem(IWebReportDesignerInstance instance, string dataGraphicId);
  ObjectDataGraphic RemoveIconRangeItem(IWebReportDesignerInstance instance, string dataGraphicId, string iconRangeItemId);
  ObjectDataGraphic AddColorRangeItem(IWebReportDesignerInstance instance, string dataGraphicId);
  ObjectDataGraphic RemoveColorRangeItem(IWebReportDesignerInstance instance, string dataGraphicId, string colorRangeItemId);
}
