/*
 * Runs the web report designer's repository operations: listing, creating, uploading, exporting,
 * deleting, moving, copying, renaming and merging items, and detecting locked ones. Most methods
 * start from a snapshot list taken by WebRepositoryHelper.GetSynchronisedItems or
 * GetSpecificRepositoryItems, and look items up by InternalID and FolderId. They write changes
 * through a RepositoryImportUtil opened in a using block. Folders form a tree through FolderId,
 * and null destination folder ids are turned into the empty string before comparing. Move, copy
 * and rename can resolve a folder name clash through MergeRepositoryItems, which moves the
 * children of one folder into another and then deletes the emptied folder.
 */
using evrilix.Reporting.Dom;
using evrilix.Reporting.Repository;
using evrilix.Reporting.Web.WebReportDesigner.Server.Extensions;
using evrilix.Reporting.Web.WebReportDesigner.Server.Helper;
using evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels;
using Microsoft.AspNetCore.Http;
using System;
using System.Collections.Generic;
using System.Linq;

namespace evrilix.Reporting.Web.WebReportDesigner.Server.Services
{
    /// <summary>
    /// Holds no fields, so each call works only from the instance, repository and ids passed in,
    /// and reflects repository state at the time of the call.
    /// </summary>
    internal class RepositoryService : IRepositoryService
    {
        #region Repository

        /// <summary>
        /// Gets all repository items.
        /// </summary>
        private static IEnumerable<RepositoryItem> GetAllRepositories(IRepository repository)
        {
            // A repository failure is passed on to the caller with its own error.
            try
            {
                return repository.GetAllItems();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Get report item that is active in current project
        /// </summary>
        /// <returns>Report repository item that is active in current project</returns>
        public RepositoryItem GetActiveRepositoryItem(IWebReportDesignerInstance instance, IRepository repository, string defaultProjectId)
        {
            // A null instance yields null before the repository is read, even when
            // defaultProjectId is set.
            if (instance is null)
            {
                return null;
            }
            RepositoryItem item;
            // A non-empty defaultProjectId takes precedence over the instance's current item: with
            // defaultProjectId "abc", item "abc" is returned whatever CurrentRepositoryItemID
            // holds.
            if (string.IsNullOrEmpty(defaultProjectId))
            {
                item = repository.GetItem(instance.CurrentRepositoryItemID);
                item.SyncItemFromRepository(false);
                return item;
            }
            else
            {
                RepositoryItem defaultItem = repository.GetItem(defaultProjectId);
                defaultItem.SyncItemFromRepository(false);
                return defaultItem;
            }
        }

        /// <summary>
        /// Return repository items that satisfy the given conditions
        /// </summary>
        public IReadOnlyCollection<RepositoryItem> GetSpecificRepositoryItems(IRepository repository, List<string> repoItemTypes, string folderId = "")
        {
            // Reads every item and syncs each one, then keeps only items whose FolderId equals
            // folderId exactly, so the default "" selects items with an empty FolderId.
            List<RepositoryItem> repositories = GetAllRepositories(repository).ToList();
            var items = new List<RepositoryItem>();
            foreach (var item in repositories)
            {
                item.SyncItemFromRepository(false);
                if (item.FolderId == folderId)
                {
                    // Because && binds tighter than ||, this reads as (no type filter and project
                    // type) or folder or (type filter contains the type). Folders are therefore
                    // always kept: with repoItemTypes ["x"], only folders and items of type "x"
                    // pass.
                    if (repoItemTypes == null && RepositoryItemType.IsProjectType(item.Type, true) || item.Type == RepositoryItemType.Folder.Value || (repoItemTypes != null && repoItemTypes.Contains(item.Type)))
                    {
                        items.Add(item);
                    }
                }
            }
            return items;
        }

        /// <summary>
        /// Create and sync a new item in Web Repository synchronisation folder with blank body: report, label or designer layout
        /// </summary>
        /// <returns>Repository ID of created item</returns>
        public string CreateNewItem(IWebReportDesignerInstance instance, RepositoryProject project, string parentFolderId, bool overwrite)
        {
            // Creates a blank project, then gives it the requested name through
            // RenameRepositoryItem, which passes overwrite on as the merge flag and null as the
            // duplicates list.
            using (RepositoryImportUtil util = new RepositoryImportUtil(instance.FileRepository))
            {
                List<RepositoryItem> repositories = Helper.WebRepositoryHelper.GetSynchronisedItems(instance.FileRepository);
                string newName = project.uiName;
                string newID = Guid.NewGuid().ToString();
                // A fresh GUID is handed to CreateNewProject on every call. The id returned to the
                // caller is the one CreateNewProject returns.
                string newProjectRepositoryID = util.CreateNewProject(project.projectType, newID, parentFolderId);
                var rename = RenameRepositoryItem(instance, newName, newProjectRepositoryID, parentFolderId, overwrite, null);
                // A failed rename, for example when the new item is not found directly inside
                // parentFolderId, is only logged. The created id is still returned.
                if (!rename)
                {
                    WebReportDesignerConfig.Logger.Debug(LogCategory.Default, $"[WebReportDesigner] Project {newProjectRepositoryID} was saved, but renaming to {newName} failed.");
                }
                return newProjectRepositoryID;
            }
        }

        /// <summary>
        /// Delete items with the given IDs from the repository and their children if subfolders
        /// </summary>
        /// <param name="itemIds">repository IDs for items to delete</param>
        /// <returns>Whether deletion is successful</returns>
        public bool DeleteItems(IWebReportDesignerInstance instance, string[] itemIds)
        {
            // Any exception makes the method return false. Items deleted before the exception are
            // not restored here.
            try
            {
                // The snapshot is read once and used to look up every id in itemIds.
                List<RepositoryItem> repositories = Helper.WebRepositoryHelper.GetSynchronisedItems(instance.FileRepository);
                // Guard against non-existent items
                foreach (var itemId in itemIds)
                {
                    var item = repositories.Find(repoItem => repoItem.InternalID == itemId);
                    if (item == null)
                    {
                        // The UI frame will not allow this situation, so if we get here
                        // something is wrong in the client setup and we quit.
                        return false;
                    }

                    if (item.Type == "repos/folder")
                    {
                        // The list starts with the folder itself. The helper then adds its
                        // descendants, and every collected id is deleted in list order.
                        List<string> allItemIds = new List<string>();
                        allItemIds.Add(item.InternalID);
                        Helper.WebRepositoryHelper.RecursivelyGetAllSubItems(repositories, item.InternalID, allItemIds);

                        foreach (var i in allItemIds)
                        {
                            instance.FileRepository.DeleteItem(i);
                        }
                    }
                    else
                    {
                        instance.FileRepository.DeleteItem(item.InternalID);
                    }
                }
                // True only when every id was found in the snapshot and no delete call threw.
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Upload and sync an item to Web Repository synchronisation folder
        /// </summary>
        /// <returns>Repository ID of created item</returns>
        public string UploadFile(IWebReportDesignerInstance instance, IFormFileCollection files, string parentId)
        {
            string repoItemID;
            // Checks run in this order: no files, then a null instance, then a null Ll. Each
            // failure throws an ArgumentException with its own message.
            if (files.Count > 0)
            {
                if (instance != null)
                {
                    // Only the first uploaded file is handled, and any further files in the
                    // collection are ignored.
                    var file = files[0];
                    if (instance.Ll != null)
                    {
                        try
                        {
                            repoItemID = WebReportDesigner.Server.Helper.WebRepositoryHelper.UploadFile(file, instance, parentId);
                        }
                        catch (Exception ex)
                        {
                            // A helper failure is rewrapped as an ArgumentException. The message
                            // is built from the loaded format string with the file name and the
                            // inner message, and the original exception is kept as InnerException.
                            throw new ArgumentException(string.Format(instance.Ll.Core.LoadString(35201), file.FileName, ex.Message), ex);
                        }
                    }
                    else
                    {
                        throw new ArgumentException("Client instance is invalid");
                    }
                }
                else
                {
                    throw new ArgumentException("Client instance does not exist");
                }
            }
            else
            {
                throw new ArgumentException("No file was sent from client to server");
            }
            return repoItemID;
        }

        /// <summary>
        /// Export a repository item
        /// </summary>
        /// <returns>
        /// Content: file content in bytes
        /// FileName: filename
        /// </returns>
        public (byte[] Content, string FileName) ExportFile(ListLabel ll, string repoItemId)
        {
            // Passes the helper's content and file name back unchanged.
            return Helper.WebRepositoryHelper.ExportFile(ll, repoItemId);
        }

        /// <summary>
        /// Get a repository item's content in the form of base64encoded string
        /// </summary>
        public string GetItemBase64String(IWebReportDesignerInstance instance, string repositoryItemId)
        {
            // The instance's configured temp directory is handed to the helper together with its
            // file repository.
            return WebReportDesigner.Server.Helper.WebRepositoryHelper.GetItemBase64String(instance.FileRepository, instance.Options.TempDirectory, repositoryItemId);
        }

        /// <summary>
        /// Return whether or not any item in a list of folders is
        /// locked, and if one is locked, return the names of the
        /// locked items.
        /// </summary>
        public List<string> AnyFolderContainsLockedRepositoryItems(IWebReportDesignerInstance instance, string[] folderIds)
        {
            // Collects the UI names of locked items found below the given folders, so an empty
            // list means none were found.
            List<string> lockBlockers = new List<string>();

            // Guard against empty data
            if (folderIds.Length == 0)
            {
                return lockBlockers;
            }

            var reportTypes = new List<string>() { RepositoryItemType.ProjectList.Value, RepositoryItemType.ProjectIndex.Value, RepositoryItemType.ProjectList.Value, RepositoryItemType.ProjectIndex.Value, RepositoryItemType.ProjectReverseSide.Value, RepositoryItemType.ProjectTableOfContents.Value, RepositoryItemType.Folder.Value };
            // Folder ids that are not in this snapshot are skipped without error.
            List<RepositoryItem> repositories = Helper.WebRepositoryHelper.GetSynchronisedItems(instance.FileRepository);
            // Guard against non-existent items
            foreach (var folderId in folderIds)
            {
                var folder = repositories.Find(repoItem => repoItem.InternalID == folderId);
                if (folder != null)
                {
                    List<string> allItemIds = new List<string>();
                    // The list starts empty, so only descendants are checked for locks and the
                    // folder itself is not. Overlapping folders, such as a folder and its own
                    // subfolder, can add the same name twice.
                    Helper.WebRepositoryHelper.RecursivelyGetAllSubItems(repositories, folder.InternalID, allItemIds);
                    var nestedLockedReportIds = GetLockedRepositoryItems(instance, allItemIds.ToArray());
                    lockBlockers.AddRange(nestedLockedReportIds);
                }
            }

            return lockBlockers;
        }

        /// <summary>
        /// Move items to the destination folder
        /// </summary>
        /// <returns>Whether items are moved successfully</returns>
        public bool MoveRepositoryItemsToFolder(IWebReportDesignerInstance instance, string[] repoItemIds, string folderId)
        {
            // An empty id list counts as a failure and nothing is moved.
            if (repoItemIds.Length == 0)
            {
                return false;
            }

            // Treats a null destination folder id as the empty string.
            folderId = folderId ?? "";
            List<RepositoryItem> repositories = Helper.WebRepositoryHelper.GetSynchronisedItems(instance.FileRepository);
            using (RepositoryImportUtil util = new RepositoryImportUtil(instance.FileRepository))
            {
                foreach (var repoItemId in repoItemIds)
                {
                    // Items already in the destination folder fail this match and are skipped
                    // without error, as are unknown ids.
                    var currentItem = repositories.Find(repoItem => repoItem.InternalID == repoItemId && repoItem.FolderId != folderId);
                    if (currentItem != null)
                    {
                        // A folder is not moved into itself or one of its own subfolders.
                        if (RepositoryItemType.IsFolder(currentItem.Type) && Helper.WebRepositoryHelper.IsPasteDestinationSubfolder(repositories, currentItem.InternalID, folderId))
                        {
                            // Returning false here leaves the items moved earlier in this loop
                            // where they are now.
                            return false;
                        }
                        // The snapshot is not re-read after this call, so the clash search below
                        // still sees the moved folder at its old FolderId. The InternalID check
                        // keeps the folder from matching itself.
                        util.SetItemFolderId(currentItem.InternalID, folderId);
                        // Merging if there is any duplication
                        if (RepositoryItemType.IsFolder(currentItem.Type))
                        {
                            // Only folders are merged on a name clash; a failed merge ends the move.
                            var duplicatedItem = repositories.FirstOrDefault(item => item.UIName == currentItem.UIName && item.FolderId == folderId && item.InternalID != currentItem.InternalID && RepositoryItemType.IsFolder(item.Type));
                            // The folder already in the destination is passed as the moving
                            // folder. Moving folder "Sales" (id m) into a folder that already
                            // holds a "Sales" (id e) moves e's children into m and then deletes e,
                            // so m survives.
                            if (duplicatedItem != null && !MergeRepositoryItems(instance, repositories, currentItem.InternalID, duplicatedItem.InternalID))
                            {
                                return false;
                            }
                        }
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Copy items to the destination folder
        /// </summary>
        /// <returns>Whether items are copied successfully</returns>
        public bool CopyRepositoryItemsToFolder(IWebReportDesignerInstance instance, ListLabel llInstance, string[] repoItemIds, string folderId)
        {
            // An empty id list returns false. Any other input returns true at the end, even if
            // some items were skipped.
            if (repoItemIds.Length == 0)
            {
                return false;
            }

            List<RepositoryItem> repositories = Helper.WebRepositoryHelper.GetSynchronisedItems(instance.FileRepository);

            foreach (var repoItemId in repoItemIds)
            {
                // Ids missing from the snapshot are skipped.
                var currentItem = repositories.Find(repoItem => repoItem.InternalID == repoItemId);
                if (currentItem == null)
                {
                    continue;
                }
                // Null, empty or whitespace destinations all become "".
                if (string.IsNullOrWhiteSpace(folderId))
                {
                    folderId = "";
                }
                if (!RepositoryItemType.IsFolder(currentItem.Type))
                {
                    // Non-folder items are copied by the helper into the destination. No name
                    // clash is handled in this method for them.
                    Helper.WebRepositoryHelper.CopyNonFolderItemToFolder(llInstance, instance.FileRepository, instance.Options.TempDirectory, folderId, currentItem);
                }
                else if (!Helper.WebRepositoryHelper.IsPasteDestinationSubfolder(repositories, currentItem.InternalID, folderId))
                {
                    // A folder is not pasted into one of its own subfolders.
                    using (RepositoryImportUtil util = new RepositoryImportUtil(instance.FileRepository))
                    {
                        // Builds a full copy of the folder tree under the destination and returns
                        // the id of the new top folder.
                        var newRepoItemId = CopyRepositoryItemsToFolderRecursively(instance, llInstance, util, currentItem, folderId);
                        // Pasting into the folder's own parent leaves two siblings with the same
                        // name. The fresh listing includes the new copy, so FindUniqueUIName
                        // assigns it a name that does not clash.
                        if (currentItem.FolderId == folderId)
                        {
                            var allItems = GetSpecificRepositoryItems(instance.FileRepository, null, folderId).ToList();
                            var newUIName = Helper.WebRepositoryHelper.FindUniqueUIName(allItems, newRepoItemId);
                            util.SetItemUIName(newRepoItemId, newUIName, System.Globalization.CultureInfo.InvariantCulture.LCID);
                        }
                        else
                        {
                            // This snapshot predates the copy, so it cannot contain the new
                            // folder. A same-named folder found here is merged into the new copy
                            // and then deleted.
                            var duplicatedItem = repositories.FirstOrDefault(item => item.UIName == currentItem.UIName && item.FolderId == folderId && item.InternalID != newRepoItemId && RepositoryItemType.IsFolder(item.Type));
                            if (duplicatedItem != null)
                            {
                                // The merge result is not checked, so a failed merge still lets
                                // the loop continue and the method return true.
                                MergeRepositoryItems(instance, repositories, newRepoItemId, duplicatedItem.InternalID);
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Copy items to the destination folder recursively
        /// </summary>
        /// <param name="currentFolder">Source repository item</param>
        /// <param name="folderId">Destination folder id</param>
        /// <returns>Repository ID of the copied item in the destination folder</returns>
        private static string CopyRepositoryItemsToFolderRecursively(IWebReportDesignerInstance instance, ListLabel llInstance, RepositoryImportUtil repo, RepositoryItem currentFolder, string folderId)
        {
            // Creates the copy first so that children can be placed under its new id. Children are
            // then handled depth first.
            var newRepoItemId = repo.CreateFolder(llInstance, folderId, currentFolder.UIName);
            // The items are re-read on each level so that the children of the source folder are
            // found by their FolderId. Example: A{r1, B{r2}} copied into D gives A' in D, r1
            // copied into A', B' in A' and r2 copied into B'.
            List<RepositoryItem> repositories = Helper.WebRepositoryHelper.GetSynchronisedItems(instance.FileRepository);
            var allItems = repositories.Where(item => item.FolderId == currentFolder.InternalID).ToList();
            foreach (var item in allItems)
            {
                if (RepositoryItemType.IsFolder(item.Type))
                {
                    CopyRepositoryItemsToFolderRecursively(instance, llInstance, repo, item, newRepoItemId);
                }
                else
                {
                    Helper.WebRepositoryHelper.CopyNonFolderItemToFolder(llInstance, instance.FileRepository, instance.Options.TempDirectory, newRepoItemId, item);
                }
            }
            return newRepoItemId;
        }

        /// <summary>
        /// Create new folder in the destination folder
        /// </summary>
        /// <returns>Whether the creation of new folder is successful</returns>
        public bool CreateNewFolder(IWebReportDesignerInstance instance, ListLabel llInstance, string newFolderName, string parentFolderId, bool merge)
        {
            using (RepositoryImportUtil util = new RepositoryImportUtil(instance.FileRepository))
            {
                var newRepoItemID = util.CreateFolder(llInstance, parentFolderId, newFolderName);
                // Success means only that CreateFolder returned a non-empty id.
                return !string.IsNullOrEmpty(newRepoItemID);
            }
        }

        /// <summary>
        /// Update the ui name of a given item
        /// </summary>
        /// <param name="repoItemNewName">New name of the item</param>
        /// <param name="repoItemInternalID">Specific item to be renamed</param>
        /// <returns>Whether the name of the item is successfully updated</returns>
        public bool RenameRepositoryItem(IWebReportDesignerInstance instance, string repoItemNewName, string repoItemInternalID, string parentFolderId, bool merge, string[] duplicates)
        {
            using (RepositoryImportUtil util = new RepositoryImportUtil(instance.FileRepository))
            {
                // Null becomes "", so root-level items are found by an empty FolderId.
                parentFolderId = parentFolderId == null ? "" : parentFolderId;
                // The item must sit directly inside parentFolderId, otherwise the lookup below
                // fails and the rename returns false.
                var allItems = GetSpecificRepositoryItems(instance.FileRepository, null, parentFolderId).ToList();
                var currentItem = allItems.FirstOrDefault(item => item.InternalID == repoItemInternalID);
                if (currentItem == null)
                {
                    return false;
                }

                // Folder merges need duplicates to hold the ids of both clashing folders. The
                // renamed folder keeps its id and takes in the other folder's contents.
                if (RepositoryItemType.IsFolder(currentItem.Type) && merge)
                {
                    // The moving folder
                    var movingFolderId = duplicates.FirstOrDefault(id => id != repoItemInternalID);
                    // The moving folder is the first id in duplicates that differs from the
                    // renamed item, and it must also be directly inside parentFolderId.
                    if (movingFolderId == null)
                    {
                        return false;
                    }
                    var movingFolder = allItems.FirstOrDefault(item => item.InternalID == movingFolderId);
                    if (movingFolder == null)
                    {
                        return false;
                    }
                    // On success the moving folder has been emptied into the renamed folder and
                    // deleted, and only then is the new name written.
                    var mergeSuccessful = MergeRepositoryItems(instance, allItems, repoItemInternalID, movingFolderId);
                    if (!mergeSuccessful)
                    {
                        // Merge unsuccessful, return false
                        return false;
                    }
                    // Rename
                    util.SetItemUIName(repoItemInternalID, repoItemNewName, System.Globalization.CultureInfo.InvariantCulture.LCID);
                }
                else
                {
                    // Non-folder items, and folders when merge is false, take this path.
                    var newUIName = repoItemNewName;
                    // Rename non-folder item
                    if (duplicates != null && duplicates.Length > 0)
                    {
                        // The in-memory snapshot item is given the requested name before
                        // FindUniqueUIName is asked for a name for it. The repository itself is
                        // written only by SetItemUIName below.
                        currentItem.UIName = repoItemNewName;
                        newUIName = WebRepositoryHelper.FindUniqueUIName(allItems, repoItemInternalID);
                    }
                    // When duplicates is null or empty, the requested name is written as given,
                    // even if a sibling already uses it.
                    util.SetItemUIName(repoItemInternalID, newUIName, System.Globalization.CultureInfo.InvariantCulture.LCID);
                }
                return true;
            }
        }

        /// <summary>
        /// Save and sync a new copy of current report
        /// </summary>
        /// <param name="instance">evrilix.Reporting.Web.WebReportDesigner.Server.WebReportDesignerInstance</param>
        /// <param name="projectName">New project name</param>
        /// <param name="parentId">ID of project parentFolder</param>
        /// <param name="overwrite">Overwrite existing project</param>
        public string SaveProjectAs(IWebReportDesignerInstance instance, string projectName, string parentId, bool overwrite)
        {
            // A null or empty name returns null and creates nothing.
            if (!string.IsNullOrEmpty(projectName))
            {
                using (RepositoryImportUtil util = new RepositoryImportUtil(instance.FileRepository))
                {
                    string newID = Guid.NewGuid().ToString();
                    // The new project takes the project type of the current item and is created
                    // under parentId with a fresh GUID.
                    string repositoryId = util.CreateNewProject(instance.Ll.Core.LlUtilsGetProjectType(instance.CurrentRepositoryItemID), newID, parentId);
                    // The current project is saved into the newly created id, and it is then named
                    // through RenameRepositoryItem, as in CreateNewItem.
                    instance.CurrentProject.Save(repositoryId, true);
                    var rename = RenameRepositoryItem(instance, projectName, repositoryId, parentId, overwrite, null);
                    if (!rename)
                    {
                        WebReportDesignerConfig.Logger.Debug(LogCategory.Default, $"[WebReportDesigner] Project {repositoryId} was saved, but renaming to {projectName} failed.");
                    }
                    // The new id is returned even when the rename only logged a failure.
                    return repositoryId;
                }
            }
            return null;
        }

        /// <summary>
        /// Find locked repository items from a list of repository items by itemIds
        /// </summary>
        public List<string> GetLockedRepositoryItems(IWebReportDesignerInstance instance, string[] repositoryItemIds)
        {
            List<string> resultItems = new List<string>();
            // A null id array gives an empty result and not an exception.
            if (repositoryItemIds is null)
            {
                return resultItems;
            }
            foreach (var itemId in repositoryItemIds)
            {
                // Locking is used as a probe. A successful lock is released at once, and a failed
                // lock marks the item as locked. Example: with ids [a, b] where only b cannot be
                // locked, the result holds b's UIName alone.
                if (instance.FileRepository.LockItem(itemId))
                {
                    instance.FileRepository.UnlockItem(itemId);
                }
                else
                {
                    var lockedItem = instance.FileRepository.GetItem(itemId);
                    // Items that cannot be locked and are also not returned by GetItem are left
                    // out of the result.
                    if (lockedItem != null)
                    {
                        lockedItem.SyncItemFromRepository(false);
                        resultItems.Add(lockedItem.UIName);
                    }
                }
            }
            return resultItems;
        }

        /// <summary>
        /// Check whether two items are having duplicated name in the same folder
        /// </summary>
        /// <returns>Duplcates</returns>
        public List<RepositoryItem> CheckForMergeDuplicates(IWebReportDesignerInstance instance, string repositoryItemNewName, string repoItemId, string parentId)
        {
            using (RepositoryImportUtil util = new RepositoryImportUtil(instance.FileRepository))
            {
                // Treats a null parent id as the empty string.
                parentId = parentId != null ? parentId : "";
                var result = new List<RepositoryItem>();
                var allItems = WebRepositoryHelper.GetSynchronisedItems(instance.FileRepository);
                // The moving folder
                var movingFolder = allItems.FirstOrDefault(item => item.InternalID == repoItemId);
                // The name match ignores item type and may even hit the moving item itself when it
                // already has that name in parentId.
                var duplicatedFolder = allItems.FirstOrDefault(item => item.UIName == repositoryItemNewName && item.FolderId == parentId);
                // The result is either empty or exactly two items, in the order clashing item then
                // moving item.
                if (duplicatedFolder != null && movingFolder != null)
                {
                    result.Add(duplicatedFolder);
                    result.Add(movingFolder);
                }

                return result;
            }
        }

        /// <summary>
        /// Moves the moving folder's children into the destination folder, then deletes the moving
        /// folder together with anything still inside it.
        /// </summary>
        private bool MergeRepositoryItems(IWebReportDesignerInstance instance, List<RepositoryItem> allItems, string destinationFolderId, string movingFolderId)
        {
            using (RepositoryImportUtil util = new RepositoryImportUtil(instance.FileRepository))
            {
                var movingFolder = allItems.FirstOrDefault(item => item.InternalID == movingFolderId);
                if (movingFolder == null)
                {
                    return false;
                }

                // Only this recursive result decides the return value. The delete below runs even
                // when the merge reports failure.
                var mergeSuccessful = MergeRepositoryItemsRecursively(instance, util, allItems, destinationFolderId, movingFolderId);
                WebRepositoryHelper.GetSynchronisedItems(instance.FileRepository);

                // Delete the moving folder
                DeleteItems(instance, new string[] { movingFolderId });

                return mergeSuccessful;
            }
        }

        private bool MergeRepositoryItemsRecursively(IWebReportDesignerInstance instance, RepositoryImportUtil repo, List<RepositoryItem> allItems, string destinationFolderId, string movingFolderId)
        {
            // Children are listed through GetSpecificRepositoryItems, so each one is synced and
            // filtered by that method's type rule.
            var childrenUnderMovingFolder = GetSpecificRepositoryItems(instance.FileRepository, null, movingFolderId);
            foreach (var movingChild in childrenUnderMovingFolder)
            {
                // The destination listing is re-read for each child, so name checks see the items
                // moved in earlier iterations.
                var childrenUnderDestinationFolder = GetSpecificRepositoryItems(instance.FileRepository, null, destinationFolderId);
                if (!RepositoryItemType.IsFolder(movingChild.Type))
                {
                    // The item is moved first, so the listing taken afterwards includes it, and
                    // FindUniqueUIName then picks a name that is unique in the destination.
                    repo.SetItemFolderId(movingChild.InternalID, destinationFolderId);
                    var allItemsInDestinationFolder = GetSpecificRepositoryItems(instance.FileRepository, null, destinationFolderId).ToList();
                    var newUIName = WebRepositoryHelper.FindUniqueUIName(allItemsInDestinationFolder, movingChild.InternalID);
                    repo.SetItemUIName(movingChild.InternalID, newUIName, 0);
                }
                else
                {
                    // A subfolder with the same name in the destination is merged into that
                    // existing subfolder instead of being moved. The emptied moving subfolder
                    // stays under the moving folder, and MergeRepositoryItems deletes it with that
                    // folder.
                    var duplcatedFolderUnderDestinationFolder = childrenUnderDestinationFolder.FirstOrDefault(item => item.UIName == movingChild.UIName && item.InternalID != movingChild.InternalID);
                    if (duplcatedFolderUnderDestinationFolder != null)
                    {
                        var mergeSuccessful = MergeRepositoryItemsRecursively(instance, repo, allItems, duplcatedFolderUnderDestinationFolder.InternalID, movingChild.InternalID);
                        if (!mergeSuccessful)
                        {
                            // A failed nested merge stops the loop. Children already moved stay in
                            // their new folders.
                            return false;
                        }
                    }
                    else
                    {
                        // With no name clash, the whole subfolder is moved with its contents as
                        // they are.
                        repo.SetItemFolderId(movingChild.InternalID, destinationFolderId);
                    }
                }
            }
            return true;
        }
        #endregion Repository
    }
}
