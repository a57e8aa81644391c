/*
 * Declares one export that takes the instance, a ListLabel and an ExportAsModel, and returns a
 * string.
 */
namespace evrilix.Reporting.Web.WebReportDesigner.Server.Services;

using evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels;

internal interface IExportService
{
  string Export(IWebReportDesignerInstance instance, ListLabel ll, ExportAsModel exportAsModel);
}
