/*
 * Declares output formatter access by a main item id and a sub item id, with
 * EnumPropertyGridObjectType choosing the kind of grid object. The property-grid fetch and the
 * setter also take the sub-item as a DomItem.
 */
namespace evrilix.Reporting.Web.WebReportDesigner.Server.Services;

using evrilix.Reporting.Dom;
using evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels;

internal interface IOutputFormatterService
{
  /// <summary>
  /// Besides the ids, this member needs the property name and the outputFormatterId of the
  /// formatter it reads.
  /// </summary>
  PropertyGridItem FetchUpdatedOututFormatterPropertyGridItem(IWebReportDesignerInstance instance, string mainItemId, string subItemId, string propertyToUpdate, string outputFormatterId, EnumPropertyGridObjectType objectType, DomItem subDomItem);
  DomItem GetUpdatedOutputFormatter(IWebReportDesignerInstance instance, string mainItemId, string subItemId, EnumPropertyGridObjectType objectType);
  DomItem SetOutputFormatterPropertyAndGetDomItem(IWebReportDesignerInstance instance, string mainItemId, string subItemId, EnumPropertyGridObjectType objectType, DomItem subDomItem);
}
