using System.Net;
using System.Text;

namespace evrilix.Reporting.Web
{
    /// <summary>
    /// Page-level data and the page of the HTML5 viewer.
    /// </summary>
    internal static class Html5ViewerRenderer
    {
        /// <summary>
        /// Path base of the application without a trailing slash (for example "/reports"); the
        /// viewer's requests and the picture urls of exported pages start with it. Empty for an
        /// application at the site root.
        /// </summary>
        internal static string BaseUrl { get; set; } = string.Empty;

        /// <summary>
        /// The viewer's page for an instance made by <see cref="Html5ViewerController.CreateInstance"/>:
        /// toolbar (back, previous/next, page count, export formats), the report parameter form and the
        /// page; the embedded script drives them through the controller's actions.
        /// </summary>
        internal static string Render(string instanceId)
        {
            var builder = new StringBuilder();
            builder.Append("<!DOCTYPE html>");
            builder.Append($"<html lang='{WebUtility.HtmlEncode(Html5ViewerController.GetLanguage(instanceId).Key)}'>");
            builder.Append("<head>");
            builder.Append("<meta name='viewport' content='width=device-width' />");
            builder.Append("<title>HTML5 Viewer</title>");
            builder.Append("</head>");
            builder.Append("<body>");
            builder.Append($"<div id='ll-html5viewer' data-instance-id='{WebUtility.HtmlEncode(instanceId)}' data-backend='{WebUtility.HtmlEncode(BaseUrl + "/Html5Viewer/")}'");
            builder.Append($" data-text-export='{Html5ViewerController.GetTranslatedString(instanceId, NativeMethods.IDS_PREPARE_EXPORT)}'");
            builder.Append($" data-text-aborted='{Html5ViewerController.GetTranslatedString(instanceId, NativeMethods.IDS_OPERATION_ABORTED)}'>");
            builder.Append("<div class='ll-toolbar'>");
            builder.Append("<button type='button' class='ll-back' hidden>&lt;&lt;</button> ");
            builder.Append("<button type='button' class='ll-prev'>&lt;</button> ");
            builder.Append("<span class='ll-pagenum'>1</span> / <span class='ll-pagecount'></span> ");
            builder.Append("<button type='button' class='ll-next'>&gt;</button> ");
            builder.Append("<select class='ll-export'><option value=''></option>");
            foreach (string format in Html5ViewerController.GetSupportedExportFormats(instanceId))
            {
                builder.Append($"<option value='{WebUtility.HtmlEncode(format.ToLowerInvariant())}'>{WebUtility.HtmlEncode(format)}</option>");
            }
            builder.Append("</select> <span class='ll-status'></span>");
            builder.Append("</div>");
            builder.Append($"<details class='ll-parameters' hidden><summary>{Html5ViewerController.GetTranslatedString(instanceId, NativeMethods.IDS_FILTER_PARAMS_TITLE)}</summary><div class='ll-parameters-form'></div></details>");
            builder.Append("<div class='ll-page'></div>");
            builder.Append("</div>");
            builder.AppendFormat("<script type='text/javascript'>{0}</script>", BaseHtmlRenderer.EmbeddedResourceAsString("evrilix.Reporting.Web.Scripts.Html5Viewer.Html5Viewer.js"));
            builder.Append("</body>");
            builder.Append("</html>");
            return builder.ToString();
        }
    }
}
