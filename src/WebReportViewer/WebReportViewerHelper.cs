using System;
using System.IO;

namespace evrilix.Reporting.Web.WebReportViewer
{
	/// <summary>
	/// Provides methods to extract the embedded WebReportViewer.js from the DLLs.
	/// </summary>
	public static class WebReportViewerHelper
	{
		/// <summary>
		/// Exact name of the embedded WebReportViewer.js.
		/// Can be used for manual integration.
		/// </summary>
		public const string EmbeddedScriptName = "evrilix.Reporting.Web.Scripts.WebReportViewer.WebReportViewer.js";

		/// <summary>
		/// Extracts the WebReportViewer.js from the embedded resources to a file system location.
		/// The path that the file was extracted to can then be used to integrate the script to the WebReportViewer.html.
		/// Note: This method will not work if ListLabel assemblies are merged and the scripts have been extracted by LlExtractScripts.exe already!
		/// </summary>
		/// <param name="path">The path to extract the file to. Will throw a <see cref="DirectoryNotFoundException"/> if the path doesn't exist.</param>
		/// <param name="fileName">The filename that the WebReportViewer.js should be named after extraction.</param>
		/// <returns>true if the file exists after the extraction - determined by <see cref="File.Exists(string)"/>.</returns>
		public static bool ExtractWebReportViewerScript(string path, string fileName)
		{
			// Both checks run before the resource is read, so a missing directory or an empty file
			// name never leaves a partly written file behind.
			if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
				throw new DirectoryNotFoundException();
			if (string.IsNullOrEmpty(fileName))
				throw new ArgumentException("fileName cannot be null or empty.", nameof(fileName));

			string script = BaseHtmlRenderer.EmbeddedResourceAsString(EmbeddedScriptName);
			// The file name is combined with the path and normalised, so a name that contains
			// directory parts can resolve outside the given directory.
			string fullExtractionPath = Path.GetFullPath(Path.Combine(path, fileName));
			// Overwrites any existing file of the same name without asking.
			File.WriteAllText(fullExtractionPath, script);
			// The result reflects only whether the file exists afterwards, not whether its content
			// matches the embedded script.
			return File.Exists(fullExtractionPath);
		}
	}
}
