/*
 * Identifies a stored project by name and ID together with its last-modified time; the DateTime is
 * kept exactly as passed, including its Kind.
 */
using System;
using System.ComponentModel;

namespace evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    [Browsable(false)]
    public class FileInformationModel
    {
        public FileInformationModel(string projectName, string projectID, DateTime lastModified)
        {
            ProjectName = projectName;
            ProjectID = projectID;
            LastModified = lastModified;
        }

        public string ProjectName { get; set; }
        public string ProjectID { get; set; }
        public DateTime LastModified { get; set; }
    }
}
