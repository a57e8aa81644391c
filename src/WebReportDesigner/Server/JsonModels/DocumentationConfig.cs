/*
 * Holds the documentation address and whether the help button is shown; the constructor sets both,
 * both stay settable afterwards, and the attributes hide the type from editor browsing.
 */
using System.ComponentModel;

namespace evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    [Browsable(false)]
    public class DocumentationConfig
    {
        public DocumentationConfig(string documentationUrl, bool showHelpButton)
        {
            DocumentationUrl = documentationUrl;
            ShowHelpButton = showHelpButton;
        }

        public string DocumentationUrl
        {
            get; set;
        }
        public bool ShowHelpButton
        {
            get; set;
        }
    }
}
