using evrilix.Reporting.Web.WebReportDesigner.Client;

using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace evrilix.Reporting.Web.WebReportDesigner.Server
{
	/// <summary>
	/// Allows the action only for Professional, Developer or Partner licences; every other licence
	/// gets a 400 JSON error.
	/// </summary>
	internal sealed class EnterpriseOnlyAttribute : ActionFilterAttribute
	{
		private const int EditionMask = 15;
		private const int LicenseViolationError = -105;

		public override void OnActionExecuting(ActionExecutingContext actionContext)
		{
			// If there is no license determined, we check it here
			if (WebReportDesignerConfig.CurrentLicense == LicenseType.Unknown)
			{
				var context = actionContext.Controller as WebReportDesignerController;
				if (context is not null)
				{
					// When the licence is still Unknown, a temporary engine instance is created
					// only to read its licence type; the result is cached for later requests.
					var ctx = new ProvideListLabelContext("", "", WebReportDesignerConfig.ResolvedTempDirectory, WebReportDesignerConfig.ResolvedBackupDirectory, WebReportDesignerConfig.AutoBackupInterval, null, null, WebReportDesignerConfig.Logger);
					context.OnProvideListLabel_Internal(ctx, true);
					WebReportDesignerConfig.SetLicenseVersion(ctx.NewInstance.Core.LicenseType);
				}
			}

			// The low four bits hold the edition, so a value is compared by its masked edition,
			// while Partner is tested as a separate flag.
			if (((int)WebReportDesignerConfig.CurrentLicense & EditionMask) == (int)LicenseType.Professional ||
				((int)WebReportDesignerConfig.CurrentLicense & EditionMask) == (int)LicenseType.Developer ||
				(WebReportDesignerConfig.CurrentLicense & LicenseType.Partner) == LicenseType.Partner)
			{
				base.OnActionExecuting(actionContext);
				return;
			}

			// The current license does not allow this action, so an error is returned. This is only executed when a 
			// style, format or picture action is executed, since these are Enterprise only features.
			try
			{
				// Raises the engine's licence-violation exception so that its message text is sent
				// in the error response.
				LLException.CheckReturn(LicenseViolationError);
			}
			catch (LL_LicenseViolation_Exception exc)
			{
				var result = new ErrorResponse<string>(exc.Message);
				// Setting Result short-circuits the pipeline, so the action is not run.
				actionContext.Result = new JsonResult(result) { StatusCode = 400 };
			}
		}
	}
}
