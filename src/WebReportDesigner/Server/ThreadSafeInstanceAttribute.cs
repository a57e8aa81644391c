/*
 * Serializes the requests made against one designer instance and counts how many are in flight.
 * Before the action, it raises the counter and enters the instance's monitor. After the action, it
 * exits the monitor and lowers the counter. Once no requests remain, an instance flagged ToDispose
 * is removed from the client manager. It relies on _currentInstance having been set before this
 * filter runs.
 */
using System.Threading;

using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace evrilix.Reporting.Web.WebReportDesigner.Server
{
	internal sealed class ThreadSafeInstanceAttribute : ActionFilterAttribute
	{
		public override void OnActionExecuting(ActionExecutingContext actionContext)
		{
			var controller = actionContext.Controller as WebReportDesignerController;
			var xInstance = controller?._currentInstance as WebReportDesignerInstance;
			if (xInstance is not null)
			{
				// The counter is raised before waiting on the lock. Requests queued behind the
				// monitor therefore count as active, which keeps a ToDispose instance from being
				// removed under them.
				int activeRequests = xInstance.IncrementActiveRequests();
				WebReportDesignerConfig.Logger.Debug(LogCategory.Controller, $"[WebReportDesigner] Increment Request Counter {activeRequests} - {actionContext.HttpContext.Request.Path.ToString()}");
				Monitor.Enter(xInstance);
			}
			base.OnActionExecuting(actionContext);
		}

		public override void OnActionExecuted(ActionExecutedContext actionExecutedContext)
		{
			var controller = actionExecutedContext.Controller as WebReportDesignerController;
			var xInstance = controller?._currentInstance as WebReportDesignerInstance;
			if (xInstance is not null)
			{
				Monitor.Exit(xInstance);
				int activeRequests = xInstance.DecrementActiveRequests();
				WebReportDesignerConfig.Logger.Debug(LogCategory.Controller, $"[WebReportDesigner] Decrement Request Counter {activeRequests} - {actionExecutedContext.HttpContext.Request.Path.ToString()}");
				// Removal waits for the last outstanding request: whichever request leaves the
				// count at zero removes an instance that was flagged earlier.
				if (xInstance.ToDispose && xInstance.ActiveRequests == 0)
				{
					WebReportDesignerConfig.Logger.Debug(LogCategory.Controller, $"[WebReportDesigner] Dispose Instance - {actionExecutedContext.HttpContext.Request.Path.ToString()}");
					WebReportDesignerConfig.ClientManager.RemoveClientInstance(xInstance);
				}
			}
			base.OnActionExecuted(actionExecutedContext);
		}
	}
}
