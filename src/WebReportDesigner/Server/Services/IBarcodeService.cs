/*
 * Declares the barcode operations, each taking the designer instance first. Apart from creation
 * from a data structure, each addresses the barcode by its internalId string.
 */
namespace evrilix.Reporting.Web.WebReportDesigner.Server.Services;

using evrilix.Reporting.Dom;
using evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels;

internal interface IBarcodeService
{
  PropertyBarcodeSource UpdateBarcodeType(IWebReportDesignerInstance instance, string internalId, LlBarcodeType newBarcodeType);
  ObjectBarcode CreateNewBarcodeObjectFromDataStructure(IWebReportDesignerInstance instance, CreateObjectFromDataStructureModel newBarcodeObjectInfo);
  /// <summary>
  /// Returns a bool instead of the source. forceSaveInvalidFormula is passed here and to
  /// UpdateBarcodeFormula, but not to UpdateBarcodeType.
  /// </summary>
  bool RevertBarcodeSource(IWebReportDesignerInstance instance, string internalId, PropertyBarcodeSource initialBarcodeSource, bool forceSaveInvalidFormula);
  PropertyBarcodeSource UpdateBarcodeFormula(IWebReportDesignerInstance instance, string internalId, string newBarcodeFormula, bool forceSaveInvalidFormula);
}
