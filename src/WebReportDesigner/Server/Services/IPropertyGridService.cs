/*
 * Declares property grid queries. It returns a full definition for an object, a single item found
 * by property name and internal id, and a definition for a barcode source of a given
 * LlBarcodeType. The object and sub-object kinds come from the grid enums.
 */
namespace evrilix.Reporting.Web.WebReportDesigner.Server.Services;

using evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels;

internal interface IPropertyGridService
{
  PropertyGridDefinition GetPropertyGridDefinition(IWebReportDesignerInstance instance, string objectID, EnumPropertyGridObjectType objectType, EnumPropertyGridSubObjectType subItemType);
  PropertyGridItem FetchSinglePropertyGridItem(IWebReportDesignerInstance instance, string objectInternalId, string propertyName, string propertyInternalId, EnumPropertyGridObjectType objectType, EnumPropertyGridSubObjectType subObjectType);
  PropertyGridDefinition GetBarcodeSourcePropertyGridDefinition(IWebReportDesignerInstance instance, string internalId, bool isSubItem, LlBarcodeType barcodeSourceType);
}
