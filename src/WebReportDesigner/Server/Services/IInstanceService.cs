/*
 * Declares creating a designer instance and removing one, with a flag that limits removal to
 * preparing for deletion.
 */
namespace evrilix.Reporting.Web.WebReportDesigner.Server.Services;

internal interface IInstanceService
{
  IWebReportDesignerInstance InitializeInstance();
  bool RemoveInstance(IWebReportDesignerInstance instance, bool prepareForDeletionOnly);
}
