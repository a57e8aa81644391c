/*
 * Declares region operations: read all, add a default, remove by id, reorder by index, update all
 * through a RegionObjectModel, and update the current region.
 */
namespace evrilix.Reporting.Web.WebReportDesigner.Server.Services;

using evrilix.Reporting.Dom;
using evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels;

internal interface IRegionService
{
  CollectionRegions GetRegions(IWebReportDesignerInstance instance);
  Region AddDefaultRegion(IWebReportDesignerInstance instance);
  bool RemoveRegion(IWebReportDesignerInstance instance, string regionIDToDelete);
  CollectionRegions MoveRegion(IWebReportDesignerInstance instance, int oldIndex, int newIndex);
  RegionObjectModel UpdateRegions(IWebReportDesignerInstance instance, RegionObjectModel updatedRegionObjectModel);
  /// <summary>
  /// The only region member that takes forceSaveInvalidFormula.
  /// </summary>
  Region UpdateCurrentRegion(IWebReportDesignerInstance instance, Region updatedRegion, bool forceSaveInvalidFormula);
}
