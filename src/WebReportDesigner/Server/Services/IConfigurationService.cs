/*
 * Declares two per-instance queries: a DocumentationConfig and the loaded modules, which come back
 * as one string.
 */
namespace evrilix.Reporting.Web.WebReportDesigner.Server.Services;

using evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels;

internal interface IConfigurationService
{
  DocumentationConfig GetDocumentationConfig(IWebReportDesignerInstance instance);
  string GetLoadedModules(IWebReportDesignerInstance instance);
}
