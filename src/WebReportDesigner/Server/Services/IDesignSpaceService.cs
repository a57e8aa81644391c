/*
 * Declares SVG queries for the design space: the whole project, one object, a caller-supplied
 * batch, and the table fields of a report container. It also declares a layout getter and a
 * render-layer setter. Objects are named by id, and single-object calls add an objectIsSubItem
 * flag.
 */
namespace evrilix.Reporting.Web.WebReportDesigner.Server.Services;

using System.Collections.Generic;
using evrilix.Reporting.Dom;
using evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels;

internal interface IDesignSpaceService
{
  IReadOnlyCollection<ObjectSVGModel> GetSVGsForProject(IWebReportDesignerInstance instance);
  bool SetSVGRenderLayer(IWebReportDesignerInstance instance, bool objectIsSubItem, string objectID);
  /// <summary>
  /// The id comes before objectIsSubItem here, but SetSVGRenderLayer takes the flag first, so
  /// positional callers must order the two to match each method.
  /// </summary>
  ObjectSVGModel GetSVGForObject(IWebReportDesignerInstance instance, string objectID, bool objectIsSubItem, bool resetSVGLayer);
  PropertyLayoutBase GetDesignSpaceLayout(IWebReportDesignerInstance instance);
  IReadOnlyCollection<ObjectSVGModel> GetMultipleSVGs(IWebReportDesignerInstance instance, ObjectSVGModel[] svgObjects);
  IReadOnlyCollection<ObjectSVGModel> GetTableFieldSVGsFromReportContainer(IWebReportDesignerInstance instance, string reportContainerId, string subContainerId);
  ObjectSVGModel GetTableFieldSVG(IWebReportDesignerInstance instance, string reportContainerId, string tableFieldId);
}
