using System;
using System.IO;

namespace evrilix.Reporting.Web
{
    /// <summary>
    /// Small helpers shared by the web controllers and services.
    /// </summary>
    internal static class WebHelper
    {
        /// <summary>
        /// True if the text is a GUID, for example a session id sent by a client.
        /// </summary>
        internal static bool IsValidGuid(string value)
        {
            return Guid.TryParse(value, out _);
        }

        /// <summary>
        /// Combines a folder and a file name taken from a repository item. The result must stay
        /// inside the folder; a name such as "..\x" or a rooted path throws.
        /// </summary>
        internal static string PathCombine(string folder, string fileName)
        {
            string basePath = Path.GetFullPath(folder);
            string fullPath = Path.GetFullPath(Path.Combine(basePath, fileName));
            string prefix = basePath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (!fullPath.StartsWith(prefix, StringComparison.Ordinal))
            {
                throw new ArgumentException($"The file name '{fileName}' leads outside of '{folder}'.", nameof(fileName));
            }
            return fullPath;
        }

        /// <summary>
        /// The folder of the reporting engine's main assembly, where the engine's data files
        /// (such as the label definitions) lie.
        /// </summary>
        internal static string GetMainDllPath()
        {
            return Path.GetDirectoryName(typeof(ListLabel).Assembly.Location);
        }
    }
}
