/*
 * Declares project-wide housekeeping for a designer instance: loading and closing a repository
 * project, backups and their removal or restore, prohibited actions, and expression errors. Eight
 * of the eleven members return bool.
 */
namespace evrilix.Reporting.Web.WebReportDesigner.Server.Services;

using evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels;

using System.Collections.ObjectModel;

internal interface IGenericService
{
  bool CloseListLabelRepositoryProject(IWebReportDesignerInstance instance);
  /// <summary>
  /// Takes a ListLabel and ignoreExpressionErrors besides the instance, and returns a
  /// ProjectLoadedResult instead of a bool.
  /// </summary>
  ProjectLoadedResult LoadListLabelRepositoryProject(IWebReportDesignerInstance instance, string repositoryItemID, ListLabel ll, bool ignoreExpressionErrors);
  bool TouchInstance(IWebReportDesignerInstance instance);
  bool CreateBackup(IWebReportDesignerInstance instance);
  Collection<ProhibitedActionModel> GetProhibitedActions(IWebReportDesignerInstance instance);
  Collection<FileExpressionErrorModel> GetExpressionErrorList(IWebReportDesignerInstance instance);
  bool GetHasExpressionErrorsForCurrentProject(IWebReportDesignerInstance instance, ListLabel ll);
  /// <summary>
  /// The only member with no instance parameter; it works from the frontend version string alone.
  /// </summary>
  bool IsCorrectFrontendVersion(string frontendVersion);
  bool RemoveAllAutoBackupFiles(IWebReportDesignerInstance instance);
  bool RemoveAutoBackupFile(IWebReportDesignerInstance instance, string projectID);
  bool RestoreAutoBackupFile(IWebReportDesignerInstance instance, string projectID, string newFileName);
}
