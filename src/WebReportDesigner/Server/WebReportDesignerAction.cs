namespace evrilix.Reporting.Web.WebReportDesigner.Server
{
    /// <summary>
    /// List of all actions that can be prohibited
    /// </summary>
    public enum WebReportDesignerAction
    {
        #region Project
        /// <summary>
        /// Prohibit “Open Project” to the Projects directory; browse-able if set to false
        /// If you want to set the Project browse directory, use <see cref="ProhibitedActions.SetProjectsBrowseConfiguration"/>
        /// </summary>
		BrowseProjects = 1,
        /// <summary>
        /// Prohibit Opening new project; New project available if set to false
        /// </summary>
		CreateNewProject = 2,
        /// <summary>
        /// Prohibit 'Export Project' to the designer server local directory, export-able if set to false;
        /// </summary>
        [System.Obsolete("Prohibit download (old export) to the file system is now called DownloadProject")]
		ExportProject = 3,
        /// <summary>
        /// Prohibit “Upload Project” to server storage location (see FileRepository), import-able if set to false
        /// </summary>
		UploadProject = 4, 
        /// <summary>
        /// Prohibit Save; Save available if set to false
        /// </summary>
		SaveProject = 5, 
        /// <summary>
        /// Prohibit “Save As Project” to the server storage location (see FileRepository), if set to false
        /// </summary>
		SaveAsProject = 6, 
        /// <summary>
        /// Prohibit “Delete Project” from the server storage, deletion allowed if set to false
        /// </summary>
		DeleteProject = 7, 
        /// <summary>
        /// Prohibit unlocking projects, unlocking available if set to false 
        /// </summary>
		UnlockProject = 8,
        /// <summary>
        /// Prohibit saving a backup every x Interval, automatic backups enabled if set to false
        /// </summary>
		AutomaticBackup = 9,
        #endregion Project

        #region file
        /// <summary>
        /// Prohibit “Add File” to server storage location (see FileRepository), import-able if set to false
        /// </summary>
        UploadFile = 10,
        /// <summary>
        /// Prohibit 'Export File' to the designer server local file system, export-able if set to false
        /// </summary>
        ExportAs = 11,
        /// <summary>
        /// Prohibit “Delete File” from the server storage, deletion allowed if set to false
        /// </summary>
        DeleteFile = 12,
        /// <summary>
        /// Prohibit ‘Download’ to the own file system, download-able if set to false
        /// </summary>
        DownloadProject = 13
        #endregion
    }
}
