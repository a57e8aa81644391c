using System;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace evrilix.Reporting.Web.Html5Viewer
{
    public static class Html5ViewerMVCHelper
    {
        /// <summary>
        /// Creates an HTML5 viewer instance for the report and renders the viewer's page inside a MVC view.
        /// The options' <see cref="Html5ViewerOptions.OnListLabelRequestDelegate"/> provides the engine and the export folder.
        /// The routes "Html5Viewer/{action}" must lead to <see cref="Html5ViewerController"/>.
        /// </summary>
        /// <param name="html">MVC HTML helper</param>
        /// <param name="reportName">The report to show (its repository id).</param>
        /// <param name="viewerOptions">Options of the viewer.</param>
        /// <returns>html unit for inclusion in MVC view</returns>
        [Obsolete("The HTML5 viewer is obsolete. Please switch to the WebReportViewer for browser based viewing. This method will be removed in future versions.")]
        public static HtmlString Html5Viewer(this IHtmlHelper html, string reportName, Html5ViewerOptions viewerOptions)
        {
            Html5ViewerRenderer.BaseUrl = html.ViewContext.HttpContext.Request.PathBase.Value ?? string.Empty;
            string instanceId = Html5ViewerController.CreateInstance(reportName, viewerOptions);
            return new HtmlString(Html5ViewerRenderer.Render(instanceId));
        }
    }
}
