using Microsoft.AspNetCore.Mvc.Filters;

namespace evrilix.Reporting.Web.WebReportDesigner.Server
{
	/// <summary>
	/// Can be set on a controller's action to ignore the X-Instance header and allow calls without setting the instance.
	/// This allows functionality that can not always be called after an instance was created.
	/// </summary>
	internal sealed class NoXInstanceRequired : ActionFilterAttribute
	{
		/// <summary>
		/// Marker only; SetClientInstanceAttribute looks for this attribute on the action method.
		/// </summary>
		public override void OnActionExecuting(ActionExecutingContext actionContext)
		{
			base.OnActionExecuting(actionContext);
		}
	}
}
