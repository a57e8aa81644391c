#pragma warning disable CS1591 // see evrilix WebReportDesigner API documentation instead

using System.ComponentModel;

namespace evrilix.Reporting.Web.WebReportDesigner.Server
{
    /// <summary>
    /// Product for which to request a license
    /// </summary>
    [EditorBrowsableAttribute(EditorBrowsableState.Never),System.ComponentModel.Browsable(false)]
    public enum LicenseProjectType
    {
        /// <summary> WebReportDesigner
        /// </summary>
        WebReportDesigner=0,
        /// <summary> WebReportViewer
        /// </summary>
        WebReportViewer=1
    }
}
