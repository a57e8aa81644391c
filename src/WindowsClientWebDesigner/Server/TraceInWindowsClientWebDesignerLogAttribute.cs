using System;
using System.ComponentModel;
using System.Linq;
using Microsoft.AspNetCore.Mvc.Filters;

namespace evrilix.Reporting.Web.WindowsClientWebDesigner.Server
{
    /// <summary>
    /// Writes each call of the marked action, with its route values, to the log of the Windows client Web Designer.
    /// </summary>
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false)]
    public sealed class TraceInWindowsClientWebDesignerLogAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext context)
        {
            // Falls back to the action's display name when the route values hold no action.
            string action = context.RouteData.Values.TryGetValue("action", out object actionName) ? Convert.ToString(actionName) : context.ActionDescriptor.DisplayName;
            // Leaves out controller and action, since the action is named already. Example:
            // "Upload(requestId: 7, id: )". A null value shows as empty text.
            string routeValues = string.Join(", ", context.RouteData.Values
                .Where(pair => pair.Key != "action" && pair.Key != "controller")
                .Select(pair => pair.Key + ": " + Convert.ToString(pair.Value)));

            WindowsClientWebDesignerConfig.Logger.Debug(LogCategory.WebDesignerRESTCalls, "[WindowsClientWebDesigner] {0}({1})", action, routeValues);

            base.OnActionExecuting(context);
        }
    }
}
