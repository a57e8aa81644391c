/*
 * Carries out file-repository operations for the web designer: uploading browser files, copying
 * items between folders, merging folders with the same name, and reading item contents. Most
 * operations work on a list from GetSynchronisedItems, in which each RepositoryItem is synced
 * before its UIName, FolderId or Type is read. Content moves through a temporary file: bytes are
 * written to a temp directory, RepositoryImportUtil.ImportFileByExtension imports them, and the
 * file is deleted in a finally block. Folder hierarchy is expressed only through FolderId links,
 * which the recursive helpers follow to collect descendants, detect duplicates and build paths.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using evrilix.Reporting.Repository;
using evrilix.Reporting.Web.WebReportDesigner.Server.Services;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;
using IRepository = evrilix.Reporting.Repository.IRepository;

namespace evrilix.Reporting.Web.WebReportDesigner.Server.Helper
{
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    internal static class WebRepositoryHelper
    {
        #region ######## Methods ########
        /// <summary>
        /// Uploads a file to the repository at the specified location.
        /// </summary>
        /// <param name="file">The file to upload.</param>
        /// <param name="clientInstance">The client instance (Session).</param>
        /// <param name="parentId">The ID of the parent.</param>
        public static string? UploadFile(IFormFile file, IWebReportDesignerInstance clientInstance, string parentId)
        {
            var isException = false;
            string? tempFilename = null;

            try
            {
                // The temp directory comes from the client's options and is created on first use.
                string tempDirectory = clientInstance.Options.TempDirectory;
                if (!Directory.Exists(tempDirectory))
                    Directory.CreateDirectory(tempDirectory);

                var uploadFilename = Path.GetFileName(file.FileName);
                var origFilename = Path.GetFileNameWithoutExtension(uploadFilename);
                var items = clientInstance.FileRepository.GetAllItems().ToList();
                // Counts name clashes across the whole repository, not only under parentId. For
                // example, with items "a" then "a (1)", "a" raises the count to 1, "a (1)" then
                // matches the next candidate and raises it to 2, and the upload is saved as "a
                // (2).ext".
                int duplicate = 0;
                for (var i = 0; i < items.Count; i++)
                {
                    var item = items[i];
                    // Items must be synced before UIName is compared.
                    RepositoryItemDescriptor.SyncItemFromRepository(item);

                    if (item.UIName != origFilename && item.UIName != $"{origFilename} ({duplicate})")
                        continue;

                    duplicate++;
                }

                // The clash number changes only the temp file's name, which the import uses for
                // the new item's name.
                tempFilename = tempDirectory + Path.DirectorySeparatorChar;
                if (duplicate != 0)
                    tempFilename += $"{origFilename} ({duplicate}){Path.GetExtension(uploadFilename)}";
                else
                    tempFilename += uploadFilename;

                // FileMode.Create overwrites any leftover file with the same name in the temp
                // directory.
                using (var stream = new FileStream(tempFilename, FileMode.Create))
                {
                    file.CopyTo(stream);
                }

                using var repoImport = new RepositoryImportUtil(clientInstance.FileRepository);
                try
                {
                    var newItem = repoImport.ImportFileByExtension(clientInstance.Ll, tempFilename, parentId);
                    return newItem;
                }
                catch (Exception ex)
                {
                    // Import failures are rethrown as ArgumentException carrying a message loaded
                    // from the core, with the original exception kept as the inner exception.
                    throw new ArgumentException(clientInstance.Ll.Core.LoadString(35211), ex);
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                // The temporary copy is removed once a file name was built, after the import
                // attempt.
                if (!isException && !String.IsNullOrEmpty(tempFilename))
                    File.Delete(tempFilename);
            }
        }

        /// <summary>
        /// Loads every repository item into a list and syncs each one so that its descriptor fields
        /// can be read.
        /// </summary>
        public static List<RepositoryItem> GetSynchronisedItems(IRepository repository)
        {
            var items = repository.GetAllItems().ToList();
            foreach (var item in items)
            {
                RepositoryItemDescriptor.SyncItemFromRepository(item);
            }
            return items;
        }

        /// <summary>
        /// Appends the InternalIDs of all descendants of currentParentId, not including the parent
        /// itself, in pre-order. A folder's id comes before the ids of its contents.
        /// </summary>
        public static void RecursivelyGetAllSubItems(List<RepositoryItem> repositoryItems, string currentParentId, List<string> items)
        {
            var allItemsInFolder = repositoryItems.Where(item => item.FolderId == currentParentId);
            foreach (var itemInFolder in allItemsInFolder)
            {
                items.Add(itemInFolder.InternalID);
                RecursivelyGetAllSubItems(repositoryItems, itemInFolder.InternalID, items);
            }
        }

        /// <summary>
        /// Infers a file extension from the first five characters of the base64 text, upper-cased
        /// so that letter case does not matter; any unrecognised prefix gives an empty string.
        /// </summary>
        public static string GetFileExtensionFromBase64String(string base64String)
        {
            string signature = base64String.Substring(0, 5);
            switch (signature.ToUpper())
            {
                case "IVBOR":
                    // PNG Picture
                    return "png";
                case "/9J/4":
                    //JPG Picture
                    return "jpg";
                case "AAAAF":
                    //Movie
                    return "mp4";
                case "JVBER":
                    // PDF
                    return "pdf";
                case "AAABA":
                    // ICO 
                    return "ico";
                case "UMFYI":
                    // RAR
                    return "rar";
                case "E1XYD":
                    // RTF
                    return "rtf";
                case "U1PKC":
                    // TXT
                    return "txt";
                case "MQOWM":
                case "77U/M":
                    // SRT
                    return "srt";
                default:
                    return String.Empty;
            }
        }

        /// <summary>
        /// Walks two folders in parallel. Each child of newParentFolder that has the same UIName
        /// and Type as a child of itemToBeMerged is added to duplicates, and matching folder pairs
        /// are searched again one level down.
        /// </summary>
        public static void RecursivelyIterateAndFindDuplicates(List<RepositoryItem> allItems,
           RepositoryItem newParentFolder, RepositoryItem itemToBeMerged, List<RepositoryItem> duplicates)
        {
            var originalFolderItems = allItems.Where(item => item.FolderId == newParentFolder.InternalID).ToList();
            var newFolderItems = allItems.Where(item => item.FolderId == itemToBeMerged.InternalID).ToList();
            // Stops when either side has no children, since there is nothing to pair.
            if (originalFolderItems.Count == 0 || newFolderItems.Count == 0)
                return;
            foreach (var itemInOriginalFolder in originalFolderItems)
            {
                foreach (var itemInNewFolder in newFolderItems)
                {
                    if (itemInOriginalFolder.UIName == itemInNewFolder.UIName && itemInOriginalFolder.Type == itemInNewFolder.Type)
                    {
                        // The existing item (from newParentFolder) is recorded, not the incoming
                        // one.
                        duplicates.Add(itemInOriginalFolder);
                        if (itemInOriginalFolder.Type == RepositoryItemType.Folder.Value)
                            RecursivelyIterateAndFindDuplicates(allItems, itemInOriginalFolder, itemInNewFolder, duplicates);
                    }
                }
            }
        }

        /// <summary>
        /// If any item in allItems already has repositoryItemNewName, the items the service lists
        /// for that item are moved under repositoryItemInternalID and the now-emptied item is
        /// deleted. Returns true only when such a merge happened.
        /// </summary>
        public static bool MergeRepositoryItems(IWebReportDesignerInstance instance, IRepositoryService _repositoryService,
            RepositoryImportUtil repo, List<RepositoryItem> allItems, string repositoryItemNewName, string repositoryItemInternalID)
        {
            // Matches by name across all items, not only within one folder.
            var duplicate = allItems.FirstOrDefault(item => item.UIName == repositoryItemNewName);
            if (duplicate != null)
            {
                var duplicateItems = _repositoryService.GetSpecificRepositoryItems(instance.FileRepository, null, duplicate.InternalID);
                foreach (var item in duplicateItems)
                {
                    // Updates both the in-memory item and the stored folder id so that later reads
                    // in this call agree.
                    item.FolderId = repositoryItemInternalID;
                    repo.SetItemFolderId(item.InternalID, repositoryItemInternalID);

                    var itemsInParentFolder = _repositoryService.GetSpecificRepositoryItems(instance.FileRepository, null, repositoryItemInternalID);
                    foreach (var itemInParentFolder in itemsInParentFolder)
                    {
                        // After each move, every project-type item listed under the target folder
                        // is assigned to that folder again.
                        if (RepositoryItemType.IsProjectType(itemInParentFolder.Type, true))
                        {
                            itemInParentFolder.FolderId = repositoryItemInternalID;
                            repo.SetItemFolderId(itemInParentFolder.InternalID, repositoryItemInternalID);
                        }
                    }
                }
                instance.FileRepository.DeleteItem(duplicate.InternalID);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Exports the project's bytes, writes them to the configured temp directory and imports
        /// them into folderId. It then renames the new item to a name not used in that folder; the
        /// temp file is always deleted.
        /// </summary>
        public static void CopyProjectItemToFolder(ListLabel ll, IRepository repository, string folderId, RepositoryItem currentRepoItem)
        {
            var copyFile = ExportFile(ll, currentRepoItem.InternalID);

            var copyFilePath = WebHelper.PathCombine(WebReportDesignerConfig.TempDirectory, copyFile.Item2);
            File.WriteAllBytes(copyFilePath, copyFile.Item1);
            try
            {
                using (var repoImport = new RepositoryImportUtil(repository))
                {
                    var newItem = repoImport.ImportFileByExtension(ll, copyFilePath, folderId);

                    // The list is reloaded after the import so that the new item is included when
                    // names are compared.
                    List<RepositoryItem> repoItems = WebRepositoryHelper.GetSynchronisedItems(repository);
                    var uniqueUIName = WebRepositoryHelper.FindUniqueUIName(repoItems, newItem);
                    // The name is stored for the invariant culture's LCID.
                    repoImport.SetItemUIName(newItem, uniqueUIName, System.Globalization.CultureInfo.InvariantCulture.LCID);
                }
            }
            finally
            {
                File.Delete(copyFilePath);
            }
        }

        /// <summary>
        /// Gets content as base64 via GetItemBase64String, using tempDirectory only for that step.
        /// The decoded bytes are written to the configured temp directory as UIName plus the
        /// inferred extension, which the import uses to choose the item type.
        /// </summary>
        public static void CopyNonProjectItemToFolder(ListLabel ll, IRepository repository, string folderId, RepositoryItem currentRepoItem, string tempDirectory)
        {
            var file = GetItemBase64String(repository, tempDirectory, currentRepoItem.InternalID);
            var extension = GetFileExtensionFromBase64String(file);
            RepositoryItemDescriptor.SyncItemFromRepository(currentRepoItem);
            var filePath = WebHelper.PathCombine(WebReportDesignerConfig.TempDirectory, currentRepoItem.UIName + "." + extension);
            File.WriteAllBytes(filePath, Convert.FromBase64String(file));
            try
            {
                using (var repoImport = new RepositoryImportUtil(repository))
                {
                    repoImport.ImportFileByExtension(ll, filePath, folderId);
                }
            }
            finally
            {
                File.Delete(filePath);
            }
        }

        /// <summary>
        /// Project types, as decided by RepositoryItemType.IsProjectType, go through export and
        /// rename; every other item goes through the base64 route.
        /// </summary>
        public static void CopyNonFolderItemToFolder(ListLabel ll, IRepository repository, string tempDirectory, string folderId, RepositoryItem currentRepoItem)
        {
            if (RepositoryItemType.IsProjectType(currentRepoItem.Type, true))
            {
                CopyProjectItemToFolder(ll, repository, folderId, currentRepoItem);
                return;
            }
            CopyNonProjectItemToFolder(ll, repository, folderId, currentRepoItem, tempDirectory);
        }

        /// <summary>
        /// Appends the smallest free counter among items in the same folder. For example, if
        /// "Report" and "Report (1)" already exist beside the new item, the result is "Report (2)".
        /// </summary>
        public static string FindUniqueUIName(List<RepositoryItem> repoItems, string newRepoItemId)
        {
            RepositoryItem? newItem = repoItems.Find(item => item.InternalID == newRepoItemId);

            if (newItem != null)
            {
                var number = 0;
                // The new item itself is excluded, so it never counts as its own duplicate.
                RepositoryItem? foundDuplicate = repoItems.Find(item => item.UIName == newItem.UIName && item.InternalID != newItem.InternalID && item.FolderId == newItem.FolderId);

                while (foundDuplicate != null)
                {
                    number++;
                    foundDuplicate = repoItems.Find(item => item.UIName == $"{newItem.UIName} ({number})" && item.InternalID != newItem.InternalID && item.FolderId == newItem.FolderId);
                }

                if (number != 0)
                    return $"{newItem.UIName} ({number})";
            }
            return newItem.UIName;
        }

        /// <summary>
        /// True when copiedFolderId appears in the destination's id path. The destination itself is
        /// included, so pasting a folder into itself also returns true.
        /// </summary>
        public static bool IsPasteDestinationSubfolder(List<RepositoryItem> repoItems, string copiedFolderId, string destinationFolderId)
        {
            string fullDestinationFolderPath = GetFullFolderPath(repoItems, destinationFolderId);
            if (fullDestinationFolderPath.Contains(copiedFolderId))
                return true;
            return false;
        }

        /// <summary>
        /// Builds a path of ids from the top down, each wrapped in backslashes. For example, B
        /// inside top-level A gives "\A\\B\". An unknown id still yields "\id\", and a blank id
        /// gives "".
        /// </summary>
        public static string GetFullFolderPath(List<RepositoryItem> repoItems, string currentRepoItemId)
        {
            if (String.IsNullOrWhiteSpace(currentRepoItemId))
                return "";
            string? folderPath;
            RepositoryItem currentParentFolder = repoItems.FirstOrDefault(item => item.InternalID == currentRepoItemId);
            folderPath = "\\" + currentRepoItemId + "\\";
            if (currentParentFolder != null && !String.IsNullOrWhiteSpace(currentParentFolder.FolderId))
                return GetFullFolderPath(repoItems, currentParentFolder.FolderId) + folderPath;
            return folderPath;
        }

        /// <summary>
        /// Returns the item's bytes and a file name made of its UIName plus the extension the core
        /// reports for that project type. Contents are read from ll.FileRepository.
        /// </summary>
        public static (byte[], string) ExportFile(ListLabel ll, string repositoryItemId)
        {
            // The 10 KB size is only the initial capacity; the stream grows as needed.
            using var stream = new MemoryStream(10 * 1024);
            LlProject project = ll.Core.LlUtilsGetProjectType(repositoryItemId);
            string extension = ll.FileExtensions.GetFileExtension(project, LlFileType.CurrentProjectEvaluated);
            RepositoryItem currentRepositoryItem = ll.FileRepository.GetItem(repositoryItemId);
            RepositoryItemDescriptor.SyncItemFromRepository(currentRepositoryItem);
            string filename = currentRepositoryItem.UIName + "." + extension;
            ll.FileRepository.LoadItem(repositoryItemId, stream);
            return (stream.ToArray(), filename);
        }

        public static string GetItemBase64String(IRepository repository, string tempDirectory, string repositoryItemId)
        {
            List<RepositoryItem> repositoryItems = WebRepositoryHelper.GetSynchronisedItems(repository);
            foreach (var item in repositoryItems)
            {
                if (item.InternalID == repositoryItemId)
                {

                    using var stream = new MemoryStream(10 * 1024);
                    string imageBase64String = "";
                    repository.LoadItem(item.InternalID, stream);
                    // Rewound because Image.FromStream reads from the current position after
                    // LoadItem has written to the stream.
                    stream.Position = 0;
                    switch (item.Type)
                    {
                        case "resource/image":
                            try
                            {
                                using Image image = Image.FromStream(stream, true);
                                string tempFolderPath = tempDirectory;
                                string imageFormatString = new ImageFormatConverter().ConvertToString(image.RawFormat);
                                string imagePath = WebHelper.PathCombine(tempFolderPath, item.UIName + "." + imageFormatString.ToLower());
                                image.Save(imagePath);
                                byte[] imageArray = File.ReadAllBytes(imagePath);
                                imageBase64String = Convert.ToBase64String(imageArray);
                                File.Delete(imagePath);

                            }
                            catch (ArgumentException)
                            {

                                // try to load stream as image, no? stream is not an image

                                return string.Empty;
                            }
                            break;
                        default:
                            // All other types are encoded from their raw bytes unchanged.
                            imageBase64String = Convert.ToBase64String(stream.ToArray());
                            break;
                    }
                    return imageBase64String;
                }
            }
            // An id not found in the repository gives an empty string.
            return "";
        }
        #endregion
    }
}
