/*
 * Declares one operation that builds an ObjectDrawing from a CreateObjectFromDataStructureModel
 * for a designer instance.
 */
namespace evrilix.Reporting.Web.WebReportDesigner.Server.Services;

using evrilix.Reporting.Dom;
using evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels;

internal interface IDrawingObjectService
{
  ObjectDrawing CreateNewDrawingObjectFromDataStructure(IWebReportDesignerInstance instance, CreateObjectFromDataStructureModel newDrawingObjectInfo);
}
