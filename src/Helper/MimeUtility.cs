using Microsoft.AspNetCore.StaticFiles;

namespace evrilix.Reporting.Web.Helper
{
    /// <summary>
    /// Maps file names to MIME types.
    /// </summary>
    internal static class MimeUtility
    {
        private static readonly FileExtensionContentTypeProvider _provider = new FileExtensionContentTypeProvider();

        /// <summary>
        /// Returns the MIME type of the file's extension, for example "image/png" for "pic1.png";
        /// an unknown or missing extension gives "application/octet-stream".
        /// </summary>
        internal static string GetMimeMapping(string fileName)
        {
            if (_provider.TryGetContentType(fileName ?? string.Empty, out string contentType))
            {
                return contentType;
            }
            return "application/octet-stream";
        }
    }
}
