/*
 * Declares add, remove, paste and property-grid refresh operations for conditional formatter
 * items. Every method locates its target by a mainObjectId together with a subObjectId, so the
 * items of a sub-object are addressed by the pair.
 */
namespace evrilix.Reporting.Web.WebReportDesigner.Server.Services;

using System.Collections.Generic;
using evrilix.Reporting.Dom;
using evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels;

internal interface IConditionalFormatterService
{
  ConditionalFormatterItem AddNewConditionalFormatterItem(IWebReportDesignerInstance instance, string mainObjectId, string subObjectId, string condition);
  bool RemoveLocalConditionalFormatterItems(IWebReportDesignerInstance instance, string mainObjectId, string subObjectId, IReadOnlyCollection<ConditionalFormatterItem> localConditionalFormatterItems);
  /// <summary>
  /// Returns one PropertyGridItem for propertyToUpdate of the formatter given by
  /// conditionalFormatterId. objectType selects the kind of grid object.
  /// </summary>
  PropertyGridItem FetchUpdatedConditionalFormatterPropertyGridItem(IWebReportDesignerInstance instance, string propertyToUpdate, string mainObjectId, string subObjectId, string conditionalFormatterId, EnumPropertyGridObjectType objectType);
  ConditionalFormatterItem PasteNewConditionalFormatterItem(IWebReportDesignerInstance instance, string mainObjectId, string subObjectId, ConditionalFormatterItem itemToPaste);
}
