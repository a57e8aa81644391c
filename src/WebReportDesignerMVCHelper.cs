/*
 * Produces the complete HTML page that hosts the report designer web component and exposes it to
 * MVC views as IHtmlHelper extensions. The renderer copies the options into fields once, at
 * construction. Render then writes a page holding the embedded designer script and one
 * ll-webreportdesigner element. That element's attributes carry the backend URL, the project,
 * custom data and authentication settings.
 */
using System;
using System.Net;
using System.Text;
using evrilix.Reporting.Web.WebReportDesigner.Server;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace evrilix.Reporting.Web
{
    /// <summary>
    /// Each instance renders one fixed configuration, since the fields are assigned only in the
    /// constructors.
    /// </summary>
    internal class WebReportDesignerRenderer : BaseHtmlRenderer
    {
        private string _defaultProject;
        private string _title;
        private string _backendUrl;
        private string _customData;
        private WebReportAuthenticationType _authType;
        private string _authToken;

        /// <summary>
        /// A blank Title falls back to "Web Report Designer", and a blank BackendUrl falls back to
        /// the route prefix wrapped in slashes, so a prefix "wrd" gives "/wrd/".
        /// </summary>
        public WebReportDesignerRenderer(WebReportDesigner.WebReportDesignerMVCOptions webReportDesignerOptions)
        {
            _title = string.IsNullOrEmpty(webReportDesignerOptions.Title) ? "Web Report Designer" : webReportDesignerOptions.Title;
            _defaultProject = webReportDesignerOptions.DefaultProject;
            _backendUrl = string.IsNullOrEmpty(webReportDesignerOptions.BackendUrl) ? "/" + $"{WebReportDesignerConfig.WebReportDesignerRoutePrefix}/" : webReportDesignerOptions.BackendUrl;
            _customData = webReportDesignerOptions.CustomData;
            _authType = webReportDesignerOptions.AuthType;
            _authToken = webReportDesignerOptions.AuthToken;
        }

        /// <summary>
        /// This constructor sets no authentication values, so _authType and _authToken keep their
        /// field defaults.
        /// </summary>
        [Obsolete("This method is obsolete. Please use the WebReportDesignerMVCOptions class to pass custom options. This method will be removed in future versions.")]
        public WebReportDesignerRenderer(string title, string defaultProject, string backendUrl, string customData = "")
        {
            _title = string.IsNullOrEmpty(title) ? "Web Report Designer" : title;
            _defaultProject = defaultProject;
            _backendUrl = string.IsNullOrEmpty(backendUrl) ? "/" + $"{WebReportDesignerConfig.WebReportDesignerRoutePrefix}/" : backendUrl;
            _customData = customData;
        }

        public string Render()
        {
            // The large initial capacity leaves room for the inlined script; the builder still
            // grows if the page is longer.
            var builder = new StringBuilder(210000);

            builder.Append("<!DOCTYPE html>");
            builder.Append("<html>");
            builder.Append("<head>");
            builder.Append("<meta name='viewport' content='width=device-width' />");
            builder.AppendFormat("<title>{0}</title>", WebUtility.HtmlEncode(_title));
            // The script is inlined from an embedded resource rather than linked, so the page
            // needs no separate script request.
            builder.AppendFormat("<script type='text/javascript'>{0}</script>", EmbeddedResourceAsString("evrilix.Reporting.Web.Scripts.WebReportDesigner.WebReportDesigner.js"));
            builder.Append("<style>");
            builder.Append("body {padding: 0; margin: 0; width: 100%; height: 100%;}");
            builder.Append("</style>");
            builder.Append("</head>");
            builder.Append("<body>");
            // Attribute values sit in single quotes and pass through WebUtility.HtmlEncode, which
            // also encodes apostrophes and ampersands, so a value cannot end the attribute early.
            builder.Append($"<ll-webreportdesigner backendurl='{WebUtility.HtmlEncode(_backendUrl)}' ");
            if (!string.IsNullOrEmpty(_defaultProject))
            {
                builder.Append($"defaultProject='{WebUtility.HtmlEncode(_defaultProject)}' ");
            }
            if (!string.IsNullOrEmpty(_customData))
            {
                builder.Append($"customData='{WebUtility.HtmlEncode(_customData)}' ");
            }
            // Authentication attributes appear only for a type other than None, written by enum
            // name, and the token is added only for JWT.
            if (_authType != WebReportAuthenticationType.None)
            {
                builder.Append($"auth_type='{_authType}' ");
                if(_authType == WebReportAuthenticationType.JWT)
                {
                   builder.Append($"auth_token='{WebUtility.HtmlEncode(_authToken)}' ");
                }
            }
            builder.Append("/>");
            builder.Append("</body>");
            builder.Append("</html>");

            return builder.ToString();
        }
    }

    /// <summary>
    /// Razor extension methods that return the rendered page as HtmlString, so the markup is
    /// emitted without further encoding.
    /// </summary>
    public static class WebReportDesignerMVCHelper
    {
        public static HtmlString WebReportDesigner(this IHtmlHelper html, WebReportDesigner.WebReportDesignerMVCOptions webReportDesignerOptions)
        {
            var renderer = new WebReportDesignerRenderer(webReportDesignerOptions);
            return new HtmlString(renderer.Render());
        }
        
        [Obsolete("This method is obsolete. Please use the WebReportDesignerMVCOptions class to pass custom options. This method will be removed in future versions.")]
        public static HtmlString WebReportDesigner(this IHtmlHelper html, string title = "", string defaultProject = "", string backendUrl = "", string customData = "")
        {
            // Maps the old-style arguments onto an options object built with an empty string
            // argument; an empty title or backend URL then takes the renderer's default.
            var renderer = new WebReportDesignerRenderer(new WebReportDesigner.WebReportDesignerMVCOptions(string.Empty) { Title = title, DefaultProject = defaultProject, BackendUrl = backendUrl, CustomData = customData });
            return new HtmlString(renderer.Render());
        }
    }
}
