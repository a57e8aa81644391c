using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using evrilix.Reporting.Dom;
using evrilix.Reporting.Repository;
using evrilix.Reporting.Web.WebReportDesigner.Server.Helper;
using evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels;

namespace evrilix.Reporting.Web.WebReportDesigner.Server.Services
{
    /// <summary>
    /// Opens and closes the session's project, checks its formulas, keeps the session alive and
    /// handles the automatic project backups. Every method returns false or null when no designer
    /// instance is given.
    /// </summary>
    internal class GenericService : IGenericService
    {
        private const string FrontendVersionScriptName =
            "evrilix.Reporting.Web.Scripts.WebReportDesigner.WebReportDesignerVersion.js";

        /// <summary>
        /// Disposes the open project and forgets its repository id. The caller unlocks the item
        /// afterwards; false means there was no open project, so nothing is to be unlocked.
        /// </summary>
        public bool CloseListLabelRepositoryProject(IWebReportDesignerInstance instance)
        {
            if (instance is not WebReportDesignerInstance designerInstance)
            {
                return false;
            }

            if (designerInstance.CurrentRepositoryItemID == null)
            {
                return false;
            }

            designerInstance.CurrentProject?.Dispose();
            designerInstance.CurrentProject = null;
            designerInstance.CurrentRepositoryItemID = null;
            designerInstance.StartupEvaluationErrors.Clear();

            return true;
        }

        /// <summary>
        /// Opens the repository project in the given engine and checks its formulas. A project without
        /// formula errors, or with errors when ignoreExpressionErrors is set, replaces the session's
        /// project and engine. With errors and ignoreExpressionErrors not set, the session keeps what
        /// it had, the errors are kept for GetExpressionErrorList and the new item's lock is released.
        /// </summary>
        public ProjectLoadedResult LoadListLabelRepositoryProject(IWebReportDesignerInstance instance,
            string repositoryItemID, ListLabel ll, bool ignoreExpressionErrors)
        {
            // Only the concrete instance can take a new project and engine.
            if (instance is not WebReportDesignerInstance designerInstance)
            {
                return ProjectLoadedResult.InstanceInvalid;
            }

            ProjectBase project;
            try
            {
                project = OpenProject(ll, repositoryItemID, LlDomAccessMode.ReadWrite);
            }
            catch (ListLabelException ex)
            {
                WebReportDesignerConfig.Logger.Debug(LogCategory.WebReportDesigner,
                    "[WebReportDesigner] Loading project " + repositoryItemID + " failed: " + ex.Message);
                ReleaseLockOfRejectedItem(designerInstance, repositoryItemID);
                return ProjectLoadedResult.ProjectNotLoaded;
            }

            var expressionErrors = CollectExpressionErrors(project, ll);

            designerInstance.StartupEvaluationErrors.Clear();
            foreach (var expressionError in expressionErrors)
            {
                designerInstance.StartupEvaluationErrors.Add(expressionError);
            }

            if (expressionErrors.Count > 0 && !ignoreExpressionErrors)
            {
                project.Dispose();
                ReleaseLockOfRejectedItem(designerInstance, repositoryItemID);
                return ProjectLoadedResult.ProjectNotLoaded;
            }

            // The previous project and its engine are released before the new ones take their place.
            var previousLl = designerInstance.Ll;
            designerInstance.CurrentProject?.Dispose();
            if (previousLl != null && !ReferenceEquals(previousLl, ll))
            {
                previousLl.Dispose();
            }

            designerInstance.Ll = ll;
            designerInstance.CurrentProject = project;
            designerInstance.CurrentRepositoryItemID = repositoryItemID;

            return expressionErrors.Count > 0
                ? ProjectLoadedResult.ProjectLoadedWithExpressionErrors
                : ProjectLoadedResult.ProjectLoaded;
        }

        /// <summary>
        /// Renews the session's lifetime in the client manager; false when the session is gone.
        /// </summary>
        public bool TouchInstance(IWebReportDesignerInstance instance)
        {
            if (instance == null)
            {
                return false;
            }

            return WebReportDesignerConfig.ClientManager.RenewClientInstanceLifetime(instance.ID);
        }

        /// <summary>
        /// Writes the backup of the open project. False when backups are prohibited or no project is
        /// open, since then no backup is written.
        /// </summary>
        public bool CreateBackup(IWebReportDesignerInstance instance)
        {
            if (instance == null)
            {
                return false;
            }

            if (instance.ActionIsProhibited(WebReportDesignerAction.AutomaticBackup) ||
                instance.CurrentProject == null || instance.CurrentRepositoryItemID == null)
            {
                return false;
            }

            AutoBackupHelper.CreateProjectBackup(instance);
            return true;
        }

        /// <summary>
        /// Null when the session has no prohibitions set, which the caller answers with 400.
        /// </summary>
        public Collection<ProhibitedActionModel> GetProhibitedActions(IWebReportDesignerInstance instance)
        {
            return instance?.GetProhibitedActions()?.GetProhibitedActionsAsJsonModel();
        }

        /// <summary>
        /// The formula errors found by the last load or check of the project.
        /// </summary>
        public Collection<FileExpressionErrorModel> GetExpressionErrorList(IWebReportDesignerInstance instance)
        {
            return instance?.StartupEvaluationErrors;
        }

        /// <summary>
        /// Opens the session's current project read-only in the given separate engine, checks its
        /// formulas there and keeps the errors found for GetExpressionErrorList.
        /// </summary>
        public bool GetHasExpressionErrorsForCurrentProject(IWebReportDesignerInstance instance, ListLabel ll)
        {
            if (instance == null || instance.CurrentRepositoryItemID == null)
            {
                return false;
            }

            Collection<FileExpressionErrorModel> expressionErrors;
            var project = OpenProject(ll, instance.CurrentRepositoryItemID, LlDomAccessMode.ReadOnly);
            try
            {
                expressionErrors = CollectExpressionErrors(project, ll);
            }
            finally
            {
                project.Dispose();
            }

            instance.StartupEvaluationErrors.Clear();
            foreach (var expressionError in expressionErrors)
            {
                instance.StartupEvaluationErrors.Add(expressionError);
            }

            return expressionErrors.Count > 0;
        }

        /// <summary>
        /// Compares the client's version with the one written in the embedded designer version
        /// script, the text between its first pair of single quotes.
        /// </summary>
        public bool IsCorrectFrontendVersion(string frontendVersion)
        {
            string jsContent = BaseHtmlRenderer.EmbeddedResourceAsString(FrontendVersionScriptName);

            int indexStart = jsContent.IndexOf('\'');
            int indexEnd = indexStart < 0 ? -1 : jsContent.IndexOf('\'', indexStart + 1);
            if (indexStart < 0 || indexEnd < 0)
            {
                return false;
            }

            string jsVersion = jsContent.Substring(indexStart + 1, indexEnd - indexStart - 1);
            return frontendVersion == jsVersion;
        }

        /// <summary>
        /// Removes the backups of this restore token whose projects no running session has open.
        /// </summary>
        public bool RemoveAllAutoBackupFiles(IWebReportDesignerInstance instance)
        {
            if (instance == null || instance.ActionIsProhibited(WebReportDesignerAction.AutomaticBackup))
            {
                return false;
            }

            AutoBackupHelper.RemoveProjectBackups(instance);
            return true;
        }

        public bool RemoveAutoBackupFile(IWebReportDesignerInstance instance, string projectID)
        {
            if (instance == null || instance.ActionIsProhibited(WebReportDesignerAction.AutomaticBackup))
            {
                return false;
            }

            AutoBackupHelper.RemoveSpecificProjectBackup(instance, projectID);
            return true;
        }

        /// <summary>
        /// Imports the backup of projectID as a new project named newFileName, in the folder of the
        /// original project. The backup file itself stays. False when there is no backup for
        /// projectID or the original project is no longer in the repository.
        /// </summary>
        public bool RestoreAutoBackupFile(IWebReportDesignerInstance instance, string projectID, string newFileName)
        {
            if (instance == null)
            {
                return false;
            }

            var backupFilePath = AutoBackupHelper.GetBackupFilePath(instance, projectID);
            if (backupFilePath == null)
            {
                return false;
            }

            // The backup was written from the project stored under this repository id. Its project
            // type is read from there, so without the original item nothing can be restored.
            var originalRepositoryItemID = string.Format("repository://{{{0}}}", projectID);
            if (!instance.FileRepository.ContainsItem(originalRepositoryItemID))
            {
                return false;
            }

            var folderId = instance.FileRepository.GetItem(originalRepositoryItemID).FolderId ?? "";

            // The import picks the project type from the file extension, so the backup is copied to
            // a temporary file with the extension of the original project type.
            LlProject projectType = instance.Ll.Core.LlUtilsGetProjectType(originalRepositoryItemID);
            string extension = instance.Ll.FileExtensions.GetFileExtension(projectType, LlFileType.CurrentProjectEvaluated);

            string tempDirectory = Path.Combine(instance.Options.TempDirectory, Guid.NewGuid().ToString());
            Directory.CreateDirectory(tempDirectory);
            string importFilePath = Path.Combine(tempDirectory, projectID + "." + extension);

            try
            {
                File.Copy(backupFilePath, importFilePath);

                using (var repoImport = new RepositoryImportUtil(instance.FileRepository))
                {
                    var newItemId = repoImport.ImportFileByExtension(instance.Ll, importFilePath, folderId);
                    if (string.IsNullOrEmpty(newItemId))
                    {
                        return false;
                    }

                    repoImport.SetItemUIName(newItemId, newFileName, CultureInfo.InvariantCulture.LCID);
                }
            }
            finally
            {
                Directory.Delete(tempDirectory, true);
            }

            return true;
        }

        /// <summary>
        /// The caller locked the item for the load. When the session does not take it, the lock is
        /// released again, unless it is the project the session still has open.
        /// </summary>
        private static void ReleaseLockOfRejectedItem(WebReportDesignerInstance instance, string repositoryItemID)
        {
            if (repositoryItemID != instance.CurrentRepositoryItemID)
            {
                instance.FileRepository.UnlockItem(repositoryItemID);
            }
        }

        /// <summary>
        /// Opens a repository project in the Dom of the given engine, as a label, card or list project
        /// according to the item's project type.
        /// </summary>
        private static ProjectBase OpenProject(ListLabel ll, string repositoryItemID, LlDomAccessMode accessMode)
        {
            ProjectBase project;
            switch (ll.Core.LlUtilsGetProjectType(repositoryItemID))
            {
                case LlProject.Label:
                    project = new ProjectLabel(ll);
                    break;
                case LlProject.Card:
                    project = new ProjectCard(ll);
                    break;
                default:
                    project = new ProjectList(ll);
                    break;
            }

            try
            {
                project.Open(repositoryItemID, LlDomFileMode.Open, accessMode);
            }
            catch
            {
                project.Dispose();
                throw;
            }

            return project;
        }

        /// <summary>
        /// Parses the contents of every paragraph of the project's text objects in the given engine.
        /// Each one that does not parse gives an error with the engine's message and the path object
        /// name / paragraph number.
        /// </summary>
        private static Collection<FileExpressionErrorModel> CollectExpressionErrors(ProjectBase project, ListLabel ll)
        {
            var expressionErrors = new Collection<FileExpressionErrorModel>();

            foreach (ObjectBase obj in project.Objects)
            {
                if (obj is not ObjectText textObject)
                {
                    continue;
                }

                string objectName = !string.IsNullOrEmpty(obj.Name)
                    ? obj.Name
                    : ObjectListIterator.GetTranslatedObjectType(obj, ll);

                int paragraphNumber = 0;
                foreach (Paragraph paragraph in textObject.Paragraphs)
                {
                    paragraphNumber++;

                    var errorText = GetExpressionError(ll, paragraph.Contents);
                    if (errorText != null)
                    {
                        expressionErrors.Add(new FileExpressionErrorModel(paragraph.Contents, errorText,
                            new[] { objectName, "Paragraph " + paragraphNumber }));
                    }
                }
            }

            return expressionErrors;
        }

        /// <summary>
        /// Null when the expression parses (an empty one counts as valid), otherwise the engine's
        /// error text.
        /// </summary>
        private static string GetExpressionError(ListLabel ll, string expression)
        {
            if (string.IsNullOrEmpty(expression))
            {
                return null;
            }

            IntPtr parseObj = IntPtr.Zero;
            try
            {
                parseObj = ll.Core.LlExprParse(expression, true);
                return parseObj == IntPtr.Zero ? ll.Core.LlExprError() : null;
            }
            catch (Exception ex) when (ex is LL_InvalidOperation_Exception || ex is LL_Parameter_Exception)
            {
                return ll.Core.LlExprError();
            }
            finally
            {
                if (parseObj != IntPtr.Zero)
                {
                    ll.Core.LlExprFree(parseObj);
                }
            }
        }
    }
}
