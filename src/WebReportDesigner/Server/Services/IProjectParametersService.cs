/*
 * Declares reading the project object and updating project parameters. Updates take either the
 * whole CollectionProjectParameters or a single ProjectParameter, and each reports a bool.
 */
namespace evrilix.Reporting.Web.WebReportDesigner.Server.Services;

using evrilix.Reporting.Dom;
using evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels;

internal interface IProjectParametersService
{
  ProjectObjectItem GetProjectObject(IWebReportDesignerInstance instance);
  bool UpdateProjectObject(IWebReportDesignerInstance instance, CollectionProjectParameters updatedProjectParameters);
  bool UpdateProjectParameter(IWebReportDesignerInstance instance, ProjectParameter updatedParameter);
}
