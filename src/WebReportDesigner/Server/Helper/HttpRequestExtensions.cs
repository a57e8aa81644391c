using Microsoft.AspNetCore.Http;

namespace evrilix.Reporting.Web.WebReportDesigner.Server.Helper
{
    /// <summary>
    /// Request helpers of the designer controller.
    /// </summary>
    internal static class HttpRequestExtensions
    {
        /// <summary>
        /// The path base the application is mounted under, for example "/app"; an empty string when
        /// the application runs at the root.
        /// </summary>
        public static string GetApplicationPath(this HttpRequest request)
        {
            return request.PathBase.HasValue ? request.PathBase.Value : string.Empty;
        }
    }
}
