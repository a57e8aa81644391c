/*
 * Declares data structure lookups for a designer instance. Each of the two lookups has two
 * overloads: one with no extra argument and one narrowed by a guid or by a table to expand.
 */
namespace evrilix.Reporting.Web.WebReportDesigner.Server.Services;

using System.Collections.Generic;
using evrilix.Reporting.Dom;
using evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels;

internal interface IDataStructureService
{
  DataStructureListItem GetDelayedDataStructures(IWebReportDesignerInstance instance);
  DataStructureListItem GetDelayedDataStructures(IWebReportDesignerInstance instance, string guid);
  IReadOnlyCollection<DataSourceStructureItem> GetDataSourceDataStructures(IWebReportDesignerInstance instance);
  IReadOnlyCollection<DataSourceStructureItem> GetDataSourceDataStructures(IWebReportDesignerInstance instance, string tableToExpand);
  /// <summary>
  /// Returns the relation as a plain string for the given pair of parent and child table ids.
  /// </summary>
  string GetFittingRelation(IWebReportDesignerInstance instance, string parentTableId, string childTableId);
}
