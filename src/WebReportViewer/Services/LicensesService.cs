using evrilix.Reporting.Web.WebReportDesigner.Server;
using evrilix.Reporting.Web.WebReportDesigner.Server.Services;
using System.IO;
using System.Linq;

namespace evrilix.Reporting.Web.WebReportViewer.Services;

internal class LicensesService : ILicensesService
{
    public string FetchLicense(string licenseName, LicenseProjectType project, LlLanguage language)
    {
        // Any name containing "evrilix" maps to one of two fixed resources. Only German gets the
        // _DE text, and every other language gets _EN.
        if (licenseName.Contains("evrilix"))
        {
            if (language == LlLanguage.German)
            {
                licenseName = "evrilixLicense_DE";
            }
            else
            {
                licenseName = "evrilixLicense_EN";
            }
        }

        var currentAssembly = System.Reflection.Assembly.GetExecutingAssembly();

        var assemblyKey = licenseName;

        // Get from manifest; must match to project and license name in project
        var ns = "";
        if (project == LicenseProjectType.WebReportViewer)
            ns = typeof(WebReportViewerController).Namespace;
        else
            ns = typeof(WebReportDesignerController).Namespace;

        // Example: "evrilixLicense_EN" becomes "<controller
        // namespace>.Content.Licenses.evrilixLicense_EN.txt".
        licenseName = ns + ".Content.Licenses." + licenseName + ".txt";

        // Single throws unless exactly one embedded resource ends with the built name.
        assemblyKey = currentAssembly.GetManifestResourceNames().Single(str => str.EndsWith(licenseName));

        using (var stream = currentAssembly.GetManifestResourceStream(assemblyKey))
        {
            using (var reader = new StreamReader(stream!))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
