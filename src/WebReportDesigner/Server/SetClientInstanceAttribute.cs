/*
 * Binds a WebReportDesignerController to the client instance named in the request's X-Instance
 * header before the action runs. Actions marked NoXInstanceRequired, and actions declared on a
 * type named WebReportViewerController, skip this lookup. If the instance is found, it is stored
 * in the controller's _currentInstance. A missing header, an empty value or an unknown id ends the
 * request with an empty JSON 400 response.
 */
using System;
using System.Linq;
using System.Reflection;

using evrilix.Reporting.Web.WebReportDesigner.Client;

using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Primitives;

namespace evrilix.Reporting.Web.WebReportDesigner.Server
{
	internal sealed class SetClientInstanceAttribute : ActionFilterAttribute
	{
		public override void OnActionExecuting(ActionExecutingContext actionContext)
		{
			var controller = actionContext.Controller as WebReportDesignerController;
			// Other controller types pass through without the base call and without a result being
			// set.
			if (controller is null)
				return;

			var noXInstanceRequired = (actionContext.ActionDescriptor as ControllerActionDescriptor).MethodInfo.GetCustomAttributes<NoXInstanceRequired>().FirstOrDefault();
			if (noXInstanceRequired != null || (actionContext.ActionDescriptor as ControllerActionDescriptor).MethodInfo.DeclaringType.Name == "WebReportViewerController")
			{
				base.OnActionExecuting(actionContext);
				return;
			}
			bool hasInstance = false;

			if (actionContext.HttpContext.Request.Headers.TryGetValue("X-Instance", out var xInstances) && xInstances.Count() >= 1)
			{
				// When the header is repeated, only its first value is used.
				var instanceId = xInstances.FirstOrDefault();
				if (!string.IsNullOrEmpty(instanceId))
				{
					WebReportDesignerConfig.Logger.Debug(LogCategory.Controller, "[WebReportDesigner] Get client instance: " + instanceId);
					var instance = WebReportDesignerConfig.ClientManager.GetClientInstance(instanceId);
					if (instance != null)
					{
						hasInstance = true;
						controller._currentInstance = instance;
						base.OnActionExecuting(actionContext);
					}
				}
			}

			if (!hasInstance)
			{
				actionContext.Result = new JsonResult("") { StatusCode = 400 };
			}
		}
	}
}
