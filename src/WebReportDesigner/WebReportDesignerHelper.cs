using System;
using System.IO;

using evrilix.Reporting.Web.WebReportDesigner.Client;
using evrilix.Reporting.Web.WebReportDesigner.Server;

namespace evrilix.Reporting.Web.WebReportDesigner
{
    /// <summary>
    /// Helper methods to extract needed files.
    /// </summary>
    public static class WebReportDesignerHelper
    {
        /// <summary>
        /// The path of the embedded WebReportDesigner script.
        /// </summary>
        public const string EmbeddedScriptName = "evrilix.Reporting.Web.Scripts.WebReportDesigner.WebReportDesigner.js";

        /// <summary>
        /// Extracts the WebReportDesigner script from the evrilix.Reporting.Web.dll file in the provided path and saves it as the filename.
        /// </summary>
        /// <param name="path">The path where the file should be saved.</param>
        /// <param name="fileName">The name of the file to extract.</param>
        /// <returns>Whether the content was extracted successfully.</returns>
        public static bool ExtractWebReportDesignerScript(string path, string fileName)
        {
            // Throws when the directory is null, empty or missing; the directory is never created
            // here.
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
            {
                throw new DirectoryNotFoundException();
            }

            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentException($"{nameof(fileName)} cannot be null or empty.", nameof(fileName));
            }

            // Loads the script text from the resource named by EmbeddedScriptName in this
            // assembly.
            var scriptContent = BaseHtmlRenderer.EmbeddedResourceAsString(EmbeddedScriptName);
            // fileName is combined with the directory and then normalised. A rooted name or one
            // with ".." can therefore resolve outside the directory.
            var fullPath = Path.GetFullPath(Path.Combine(path, fileName));
            // Replaces any existing file with the same name.
            File.WriteAllText(fullPath, scriptContent);
            // Returns true once the file exists. Failures to write throw instead of returning
            // false.
            return File.Exists(fullPath);
        }
    }
}
