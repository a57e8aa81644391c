using System;
using System.Linq;
using System.Collections.Generic;
using evrilix.Reporting.Web.WebReportDesigner.Server;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;

#nullable enable

namespace evrilix.Reporting.Web.WebReportViewer
{
	/// <summary>
	/// Represents the central WebReportViewerConfig
	/// </summary>
	public static class WebReportViewerConfig
	{
		/// <summary>
		/// Stays null until a logger is assigned; the Logger property falls back to the shared
		/// debug logger.
		/// </summary>
		private static ILlLogger? _logger;

		/// <summary>
		/// RoutePrefix and RouteRegistered are static, so they are shared by the whole process and
		/// the last registration wins.
		/// </summary>
		internal static string?  RoutePrefix { get; set; }
        private static bool      RouteRegistered { get; set; }


        /// <summary>
        /// Registers the WebReportViewer routes in the AspNetCore route system. It will set up API routing so that /WebReportViewer/loadprojects for example will call the controller/action LoadProjects().
        /// </summary>
        /// <param name="endpointRouteBuilder">The endpoint route builder.</param>
        /// <param name="routeName">The unique route name.</param>
        /// <param name="routePrefix">The part that is prepended to all WebReportViewer routes.</param>
        [Obsolete("RegisterRoutes is deprecated and may be removed in future versions. Please use app.UseWebReportViewer()")]
        public static void RegisterRoutes(IEndpointRouteBuilder endpointRouteBuilder, string routeName = "WebReportViewer", string routePrefix = "WebReportViewer")
        {
            // The argument order is swapped on purpose: the internal method takes the prefix first
            // and the name second.
            RegisterRoutesInternal(endpointRouteBuilder, routePrefix, routeName);
        }

        internal static void RegisterRoutesInternal(IEndpointRouteBuilder endpointRouteBuilder, string routePrefix, string routeName)
        {
            // Controller discovery runs first, so a missing or duplicate viewer controller throws
            // before any route state is recorded.
            IEnumerable<Type> types = GetWebReportViewerImplementations();

		    // Records the prefix and marks routes as registered so that CheckForValidConfig
		    // passes.
		    RegisterRoutes(routePrefix, routeName);
			
			foreach (var item in types)
			{
				// The controller key is the lowercased type name with "controller" removed, e.g.
				// "MyViewerController" becomes "myviewer".
				var controllerName = item.Name.ToLower().Replace("controller", "");
				// Every discovered type is mapped under the same route name and pattern; after the
				// checks above there is at most one such type.
				endpointRouteBuilder.MapControllerRoute(routeName, routePrefix + "/{action}/{id?}", defaults: new { controller = controllerName });
			}
        }
		
		/// <summary>
		/// Registers the WebReportViewer routes in the AspNetCore route system. It will set up API routing so that /WebReportViewer/loadprojects for example will call the controller/action LoadProjects().
		/// </summary>
		/// <param name="routePrefix">The part that is prepended to all WebReportViewer routes.</param>
		/// <param name="routeName">The unique route name.</param>
		public static void RegisterRoutes(string routePrefix = "cmbtapi", string routeName = "ActionApi")
        {
            // Only stores the prefix and the flag; this overload maps no endpoints, and routeName
            // is not used.
            RoutePrefix = routePrefix;
			RouteRegistered = true;
		}

		private static IEnumerable<Type> GetWebReportViewerImplementations()
		{
			// Every type that implements WebReportViewerController is found, including designer
			// controllers, which are filtered out below.
			IEnumerable<Type> types = ReflectionHelper.GetImplementationTypesOf<WebReportViewerController>();
			if (!types.Any())
				throw new InvalidOperationException("WebReportViewerController is not implemented by any controller.");

			// Counts only types whose direct base type is not WebReportDesignerController;
			// matching is by type name alone.
			int viewerImplCount = types.Where(x => x?.BaseType?.Name != nameof(WebReportDesignerController)).Count();

			// More than one non-designer viewer controller is rejected, because all of them would
			// share one route name.
			if (viewerImplCount > 1)
				throw new InvalidOperationException($"{nameof(WebReportViewerController)} can only be implemented once.");

			// The same filter as the count above, so the types returned are exactly the ones
			// counted.
			return types.Where(x => x?.BaseType?.Name != nameof(WebReportDesignerController));
		}


		/// <summary>
		/// Throws unless one of the RegisterRoutes paths has run at least once in this process.
		/// </summary>
		internal static void CheckForValidConfig()
		{
			if (!RouteRegistered)
				throw new ListLabelException($"The required routes for List & Label WebReportViewer are not registered. Please call {nameof(WebReportViewerConfig)}.{nameof(RegisterRoutes)}().");

		}

		/// <summary>
		/// Logger to provide logging data to.
		/// </summary>
		internal static ILlLogger Logger
		{
			// Reads never return null: the shared debug logger is used when no logger has been
			// set.
			get => _logger ?? LoggingHelper.LlCoreDebugOutputLogger;
			// Setting null brings back the fallback to the debug logger.
			set => _logger = value;
		}
	}
}
