using evrilix.Reporting.Repository;
using System;
using System.IO;
using System.Collections.Generic;
using evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels;
using System.ComponentModel;

namespace evrilix.Reporting.Web.WebReportDesigner.Server.Helper
{
    /// <summary>
    /// Class helper for the <see cref="AutoBackupHelper"/>
    /// </summary>
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public static class AutoBackupHelper
    {
        /// <summary>
        /// Gets the RepositoryID out of a given repositoryItemID
        /// sample: repository://{A39678613GD}/ will be converted to A39678613GD
        /// </summary>
        /// <returns></returns>
        public static string GetRepositoryIDFromRepositoryPath(string repositoryPath)
        {
            string repositoryID = repositoryPath.Remove(0, 14);
            return repositoryID.Remove(repositoryID.Length - 1, 1);
        }

        /// <summary>
        /// Gets the <see cref="string"/> with the Path to the backupfile depending on the current <see cref="IWebReportDesignerInstance">instance</see>.
        /// </summary>
        /// <returns></returns>
        public static string GetBackupFilePath(IWebReportDesignerInstance currentInstance, string? projectID)
        {
            // A null result covers three cases: backups are prohibited, the path falls outside the
            // backup directory, or no file exists on disk.
            if (currentInstance.ActionIsProhibited(WebReportDesignerAction.AutomaticBackup))
                return null;

            // Uses the same naming scheme as CreateProjectBackup, so an ID taken from
            // GetRepositoryIDFromRepositoryPath finds the file that method wrote. A null projectID
            // formats as empty, giving "{token}_".
            string fileName = string.Format("{0}_{1}", currentInstance.RestoreToken, projectID);
            string filePath = Path.Combine(currentInstance.Options.BackupDirectory, fileName);

            // Rejects IDs whose separators or ".." segments resolve outside the backup directory,
            // before File.Exists is consulted.
            if (!IsInsideBackupDirectory(currentInstance.Options.BackupDirectory, filePath))
                return null;

            return File.Exists(filePath) ? filePath : null;
        }

        /// <summary>
        /// Resolves both paths to absolute form and accepts filePath only if it lies strictly below
        /// backupDirectory. An empty or null directory stands for the current directory. The
        /// trailing separator on the prefix keeps a sibling such as "/data/bk2/x" from matching
        /// "/data/bk", and the length check refuses the directory itself. Example: "/data/bk" with
        /// "/data/bk/T_1" gives prefix "/data/bk/" and true, while "/data/bk/T_/../../etc" resolves
        /// to "/data/etc" and gives false.
        /// </summary>
        private static bool IsInsideBackupDirectory(string backupDirectory, string filePath)
        {
            string baseDirectory = Path.GetFullPath(string.IsNullOrEmpty(backupDirectory) ? "." : backupDirectory);
            string prefix = Path.EndsInDirectorySeparator(baseDirectory) ? baseDirectory : baseDirectory + Path.DirectorySeparatorChar;
            // With an empty directory, Path.Combine leaves filePath as just the file name, so it
            // is anchored at "." to resolve against the same base as the prefix.
            string fullPath = Path.GetFullPath(string.IsNullOrEmpty(backupDirectory) ? Path.Combine(".", filePath) : filePath);
            // The comparison is ordinal, so the prefix must match character for character,
            // including case.
            return fullPath.StartsWith(prefix, StringComparison.Ordinal) && fullPath.Length > prefix.Length;
        }

        /// <summary>
        /// Gets all <see cref="FileInformationModel"/> files for the given <paramref name="restoreToken"/>.
        /// </summary>
        /// <returns></returns>
        public static List<FileInformationModel> CheckForProjectBackup(IWebReportDesignerInstance newlyCreatedInstance, string restoreToken)
        {
            // Returns an empty list, not null, when the directory is missing or holds no matching
            // files.
            List<FileInformationModel> backupFileList = new List<FileInformationModel>();

            if (Directory.Exists(newlyCreatedInstance.Options.BackupDirectory))
            {
                DirectoryInfo checkDirectory = new DirectoryInfo(newlyCreatedInstance.Options.BackupDirectory);
                // Matches every file whose name starts with the restore token, which covers the
                // "{token}_{id}" names that CreateProjectBackup writes.
                FileInfo[] potentialBackups = checkDirectory.GetFiles(string.Format("{0}*", restoreToken));

                foreach (FileInfo file in potentialBackups)
                {
                    var backupProjectID = file.Name.Substring(restoreToken.Length + 1);
                    var repositoryPath = string.Format("repository://{{{0}}}", backupProjectID);

                    // Stays empty if the repository lookup fails, so the backup is still listed,
                    // only without a display name.
                    string fileName = "";
                    try
                    {
                        evrilix.Reporting.Repository.RepositoryItem backupProjectRepositoryItem = newlyCreatedInstance.FileRepository.GetItem(repositoryPath);
                        // The item is synchronised from the repository before its UIName is read.
                        RepositoryItemDescriptor.SyncItemFromRepository(backupProjectRepositoryItem, false);
                        fileName = backupProjectRepositoryItem.UIName;
                    }
                    catch
                    {
                        // Any exception from the lookup is swallowed and only logged at Debug
                        // level, and the loop moves on to the next file.
                        WebReportDesignerConfig.Logger.Debug(LogCategory.Startup, string.Format("[WebReportDesigner] Fetch name for backup with restore token {0} and project id {1} failed."
                        , restoreToken, backupProjectID));
                    }

                    // LastWriteTime reflects the latest CreateProjectBackup for this file, since
                    // that method deletes and rewrites it.
                    backupFileList.Add(new FileInformationModel(fileName, backupProjectID, file.LastWriteTime));
                }
            }

            return backupFileList;
        }

        /// <summary>
        /// Creates the backup of the <see cref="IWebReportDesignerInstance.CurrentProject"/>.
        /// </summary>
        public static void CreateProjectBackup(IWebReportDesignerInstance currentInstance)
        {
            // Needs both a current project and a repository item ID, because the file name is
            // derived from that ID. Otherwise nothing is written and no exception is raised.
            if (!currentInstance.ActionIsProhibited(WebReportDesignerAction.AutomaticBackup)
                && currentInstance.CurrentProject != null && currentInstance.CurrentRepositoryItemID != null)
            {
                try
                {
                    // Creates the backup directory on first use, so callers need not prepare it.
                    if (!Directory.Exists(currentInstance.Options.BackupDirectory))
                    {
                        Directory.CreateDirectory(currentInstance.Options.BackupDirectory);
                    }

                    string? projectId = GetRepositoryIDFromRepositoryPath(currentInstance.CurrentRepositoryItemID);
                    string fileName = string.Format("{0}_{1}", currentInstance.RestoreToken, projectId);
                    string filePath = Path.Combine(currentInstance.Options.BackupDirectory, fileName);


                    if (currentInstance.CurrentProject != null && IsInsideBackupDirectory(currentInstance.Options.BackupDirectory, filePath))
                    {
                        // Any existing backup for the same token and project is deleted before
                        // saving, so each pair keeps a single file holding the latest copy.
                        if (File.Exists(filePath))
                        {
                            File.Delete(filePath);
                        }

                        currentInstance.CurrentProject.SaveCopyAs(filePath);
                    }
                }
                catch
                {

                    // Rethrows unchanged, so failures in creating the directory, deleting or
                    // saving reach the caller.
                    throw;
                }
            }
        }

        /// <summary>
        /// Cleans up old backup files
        /// </summary>
        public static void CleanUpBackupFiles(string backupPath)
        {
            try
            {
                // Deletes every file in backupPath, regardless of restore token, whose creation
                // time is more than one calendar month before now. A file created 40 days ago is
                // removed and one created 10 days ago stays. No instance's AutomaticBackup
                // prohibition is checked.
                string[] fileList = Directory.GetFiles(backupPath);

                foreach (string file in fileList)
                {
                    FileInfo fileInfo = new FileInfo(file);

                    if (fileInfo.CreationTime < DateTime.Now.AddMonths(-1))
                    {
                        fileInfo.Delete();
                    }
                }
            }
            catch
            {
                // The first failure, such as a missing directory or an undeletable file, ends the
                // sweep. Later files are left for the next call, and the error is only logged.
                WebReportDesignerConfig.Logger.Debug(LogCategory.Startup, "[WebReportDesigner] Clean up backup files failed.");
            }
        }

        /// <summary>
        /// Removes the current project backup of all restoreTokens of not running instances.
        /// </summary>
        public static void RemoveProjectBackups(IWebReportDesignerInstance currentInstance)
        {
            if (!currentInstance.ActionIsProhibited(WebReportDesignerAction.AutomaticBackup))
            {
                try
                {
                    if (Directory.Exists(currentInstance.Options.BackupDirectory))
                    {
                        DirectoryInfo checkDirectory = new DirectoryInfo(currentInstance.Options.BackupDirectory);
                        // Only backups belonging to this instance's restore token are considered.
                        FileInfo[] potentialBackups = checkDirectory.GetFiles(string.Format("{0}*", currentInstance.RestoreToken));

                        // These are the instances the client manager returns for this token; a
                        // backup is kept while one of them has the matching project open.
                        List<IWebReportDesignerInstance> runningInstances = WebReportDesignerConfig.ClientManager.GetClientInstancesFromRestoreToken(currentInstance.RestoreToken);

                        foreach (FileInfo file in potentialBackups)
                        {
                            var backupProjectID = file.Name.Substring(currentInstance.RestoreToken.Length + 1);
                            var repositoryPath = string.Format("repository://{{{0}}}", backupProjectID);

                            IWebReportDesignerInstance currentRunningProject = runningInstances.Find(instance => instance.CurrentRepositoryItemID == repositoryPath);

                            if (currentRunningProject == null)
                            {
                                file.Delete();
                            }
                        }
                    }
                }
                catch
                {
                    // Rethrows unchanged, so an I/O failure stops the loop and reaches the caller.
                    throw;
                }
            }
        }

        /// <summary>
        /// Removes the current backup of the <see cref="IWebReportDesignerInstance.CurrentProject"/>.
        /// </summary>
        public static void RemoveInstanceProjectBackup(IWebReportDesignerInstance currentInstance)
        {
            if (!currentInstance.ActionIsProhibited(WebReportDesignerAction.AutomaticBackup))
            {
                // Without a current project or item ID there is no backup name to build, so the
                // call does nothing.
                if (currentInstance.CurrentProject != null && currentInstance.CurrentRepositoryItemID != null)
                {
                    try
                    {

                        var projectId = GetRepositoryIDFromRepositoryPath(currentInstance.CurrentRepositoryItemID);
                        var fileName = string.Format("{0}_{1}", currentInstance.RestoreToken, projectId);

                        string filePath = Path.Combine(currentInstance.Options.BackupDirectory, fileName);

                        // Deletes a file only if it exists and lies inside the backup directory; a
                        // missing backup is not an error.
                        if (IsInsideBackupDirectory(currentInstance.Options.BackupDirectory, filePath) && File.Exists(filePath))
                            File.Delete(filePath);


                    }
                    catch
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Removes the current backup of the given <paramref name="projectID"/>.
        /// </summary>
        public static void RemoveSpecificProjectBackup(IWebReportDesignerInstance currentInstance, string projectID)
        {
            if (!currentInstance.ActionIsProhibited(WebReportDesignerAction.AutomaticBackup))
            {
                try
                {
                    var fileName = string.Format("{0}_{1}", currentInstance.RestoreToken, projectID);

                    string filePath = Path.Combine(currentInstance.Options.BackupDirectory, fileName);

                    if (IsInsideBackupDirectory(currentInstance.Options.BackupDirectory, filePath) && File.Exists(filePath))
                        File.Delete(filePath);
                }
                catch
                {
                    throw;
                }
            }
        }

    }
}
