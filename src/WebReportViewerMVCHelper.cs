using System;
using System.IO;
using System.Net;
using System.Text;
using evrilix.Reporting.Web.WebReportViewer;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc.Rendering;
using Newtonsoft.Json;

namespace evrilix.Reporting.Web
{
    public static class WebReportViewerMVCHelper
    {
        /// <summary>
        /// Creates a *evrilix Report Viewer* instance to preview inside a MVC view.
        /// </summary>
        /// <param name="html">MVC HTML helper</param>
        /// <param name="webReportViewerOptions">Options to set up the viewer behavior.</param>
        /// <returns>html unit for inclusion in MVC view</returns>
        public static HtmlString WebReportViewer(this IHtmlHelper html, WebReportViewer.WebReportViewerMVCOptions webReportViewerOptions)
        {
            var renderer = new WebReportViewerRenderer(webReportViewerOptions, true);
            return new HtmlString(renderer.Render());
        }
        
        /// <summary>
        /// Creates *evrilix Report Viewer* instance to preview inside MVC view.
        /// </summary>
        /// <param name="html">MVC HTML helper</param>
        /// <param name="title">The title.</param>
        /// <param name="defaultProject">The project name.</param>
        /// <param name="backendUrl">The route path of the mvc. Must be set if the route path inside the web.config is changed.</param>
        /// <param name="theme">The theme.</param>
        /// <param name="customData">Some data, which should be passed to report or shown in toolbar.</param>
        [Obsolete("This method is obsolete. Please use the WebReportViewerMVCOptions class to pass custom options. This method will be removed in future versions.")]
        public static HtmlString WebReportViewer(this IHtmlHelper html, string title, string defaultProject, string backendUrl = "", WebReportViewerTheme theme = null, string customData = "")
        {
            var renderer = new WebReportViewerRenderer(new WebReportViewer.WebReportViewerMVCOptions(defaultProject) { Title = title, BackendUrl = backendUrl, Theme = theme, CustomData = customData }, true);
            return new HtmlString(renderer.Render());
        }
    }

    internal class WebReportViewerRenderer : BaseHtmlRenderer
    {
        private string _defaultProject;
        private string _title;
        private string _backendUrl;
        private bool _showCopyrightsButton;
        private WebReportViewerTheme _theme;
        private string _customData;
        private WebReportAuthenticationType _authType;
        private string _authToken;

        public WebReportViewerRenderer(WebReportViewer.WebReportViewerMVCOptions webReportViewerOptions, bool showCopyrightsButton = true)
        {
            _title = string.IsNullOrEmpty(webReportViewerOptions.Title) ? "Web Report Viewer" : webReportViewerOptions.Title;
            _defaultProject = webReportViewerOptions.DefaultProject;
            _backendUrl = string.IsNullOrEmpty(webReportViewerOptions.BackendUrl) ? "/" + $"{WebReportViewerConfig.RoutePrefix}/" : webReportViewerOptions.BackendUrl;
            _showCopyrightsButton = showCopyrightsButton;
            _theme = webReportViewerOptions.Theme;
            _customData = webReportViewerOptions.CustomData;
            _authType = webReportViewerOptions.AuthType;
            _authToken = webReportViewerOptions.AuthToken;
        }

        [Obsolete("This method is obsolete. Please use the WebReportViewerMVCOptions class to pass custom options. This method will be removed in future versions.")]
        public WebReportViewerRenderer(string title, string defaultProject, string backendUrl, bool showCopyrightsButton = true, WebReportViewerTheme theme = null, string customData = "")
        {
            _title = string.IsNullOrEmpty(title) ? "Web Report Viewer" : title;
            _defaultProject = defaultProject;
            _backendUrl = string.IsNullOrEmpty(backendUrl) ? "/" + $"{WebReportViewerConfig.RoutePrefix}/" : backendUrl;
            _showCopyrightsButton = showCopyrightsButton;
            _theme = theme;
            _customData = customData;
        }
        
        public string Render()
        {
            var builder = new StringBuilder(210000);

            builder.Append("<!DOCTYPE html>");
            builder.Append("<html>");
            builder.Append("<head>");
            builder.Append("<meta name='viewport' content='width=device-width' />");
            builder.AppendFormat("<title>{0}</title>", WebUtility.HtmlEncode(_title));
            builder.AppendFormat("<script type='text/javascript'>{0}</script>", EmbeddedResourceAsString("evrilix.Reporting.Web.Scripts.WebReportViewer.WebReportViewer.js"));
            builder.Append("<style>");
            builder.Append($"body {{padding: 0; margin: 0; width: 100%; height: 100%; background-color: {_theme?.Colors?.BackgroundColor ?? "#F6FAFA"};}}");
            builder.Append("</style>");
            builder.Append("</head>");
            builder.Append("<body>");
            builder.Append($"<ll-webreportviewer backendUrl='{WebUtility.HtmlEncode(_backendUrl)}' ");
            if (!string.IsNullOrEmpty(_defaultProject))
            {
                builder.Append($"defaultProject='{WebUtility.HtmlEncode(_defaultProject)}' ");
            }
            if (!string.IsNullOrEmpty(_customData))
            {
                builder.Append($"customData='{WebUtility.HtmlEncode(_customData)}' ");
            }
            if (_authType != WebReportAuthenticationType.None)
            {
                builder.Append($"auth_type='{_authType}' ");
                if (_authType == WebReportAuthenticationType.JWT)
                {
                    builder.Append($"auth_token='{WebUtility.HtmlEncode(_authToken)}' ");
                }
            }
            builder.Append($"showCopyrightsButton='{_showCopyrightsButton}' ");

            if (_theme != null)
            {
                builder.Append($"theme=\"");

                using (var stringWriter = new StringWriter(builder))
                using (var jsonWriter = new JsonTextWriter(stringWriter)
                {
                    QuoteChar = '\'',
                    StringEscapeHandling = StringEscapeHandling.EscapeHtml,
                })
                {
                    var serializer = new JsonSerializer();
                    serializer.Serialize(jsonWriter, _theme);
                }
                
                builder.Append($"\" ");
            }

            builder.Append($"/>");

            builder.Append("</body>");
            builder.Append("</html>");

            return builder.ToString();
        }
    }
}
