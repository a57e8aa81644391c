namespace evrilix.Reporting.Web.WebReportDesigner.Server.Services;

using System.Collections.Generic;
using evrilix.Reporting.Repository;
using evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels;
using Microsoft.AspNetCore.Http;

/// <summary>
/// Browsing and changing the items of the designer's repository.
/// </summary>
internal interface IRepositoryService
{
  /// <summary>
  /// The item the designer should show as active; defaultProjectId names the project to prefer.
  /// </summary>
  RepositoryItem GetActiveRepositoryItem(IWebReportDesignerInstance instance, IRepository repository, string defaultProjectId);
  /// <summary>
  /// Items directly inside folderId ("" is the root); a null repoItemTypes lists projects and folders.
  /// </summary>
  IReadOnlyCollection<RepositoryItem> GetSpecificRepositoryItems(IRepository repository, List<string> repoItemTypes, string folderId = "");
  /// <summary>
  /// Returns the repository id of the new project.
  /// </summary>
  string CreateNewItem(IWebReportDesignerInstance instance, RepositoryProject project, string parentFolderId, bool overwrite);
  bool DeleteItems(IWebReportDesignerInstance instance, string[] itemIds);
  string UploadFile(IWebReportDesignerInstance instance, IFormFileCollection files, string parentId);
  /// <summary>
  /// The item's content and its file name.
  /// </summary>
  (byte[] Content, string FileName) ExportFile(ListLabel ll, string repoItemId);
  string GetItemBase64String(IWebReportDesignerInstance instance, string repositoryItemId);
  List<string> AnyFolderContainsLockedRepositoryItems(IWebReportDesignerInstance instance, string[] folderIds);
  bool MoveRepositoryItemsToFolder(IWebReportDesignerInstance instance, string[] repoItemIds, string folderId);
  bool CopyRepositoryItemsToFolder(IWebReportDesignerInstance instance, ListLabel llInstance, string[] repoItemIds, string folderId);
  bool CreateNewFolder(IWebReportDesignerInstance instance, ListLabel llInstance, string newFolderName, string parentFolderId, bool merge);
  bool RenameRepositoryItem(IWebReportDesignerInstance instance, string repoItemNewName, string repoItemInternalID, string parentFolderId, bool merge, string[] duplicates);
  /// <summary>
  /// Returns the new item's repository id, or null when nothing was saved.
  /// </summary>
  string SaveProjectAs(IWebReportDesignerInstance instance, string projectName, string parentId, bool overwrite);
  List<string> GetLockedRepositoryItems(IWebReportDesignerInstance instance, string[] repositoryItemIds);
  List<RepositoryItem> CheckForMergeDuplicates(IWebReportDesignerInstance instance, string repositoryItemNewName, string repoItemId, string parentId);
}
