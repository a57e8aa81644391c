using System.Collections.Generic;

namespace evrilix.Reporting.Web.WebReportViewer
{
	/// <summary>
	/// Context for rendering the export function links
	/// </summary>
	public class RenderExportLinksContext
	{
		/// <summary>
		/// Provides all WebReportViewerSessionOptions for the current session. 
		/// Use to create settings depending links.
		/// </summary>
		public WebReportViewerSessionOptions Options { get; private set; }

		/// <summary>
		/// Add export links here.
		/// By default this list contains all export links defined in the options.
		/// You can overwrite / clear the list or add custom links too.
		/// </summary>
		public IList<ViewerExportLink> ExportLinks { get; private set; }

		/// <summary>
		/// The list starts empty here; any default links from the options are added by the caller.
		/// </summary>
		internal RenderExportLinksContext(WebReportViewerSessionOptions options)
		{
			// Each context gets its own list, so changes made by one session do not affect
			// another.
			ExportLinks = new List<ViewerExportLink>();
			Options = options;
		}


		/// <summary>
		/// Add a new Export link.
		/// Omitted arguments are left null.
		/// </summary>
		/// <param name="text">Label shown in the export menu.</param>
		/// <param name="href">Export url. Use the WebReportViewerSessionOptions.Options to determine the returned type.</param>
		/// <param name="onclick">Action to execute onclick instead of the default open url behavior.</param>
		/// <param name="target">Link target. For export to new window use _blank.</param>
		/// <returns>The export link added.</returns>
		public ViewerExportLink AddExportLink(string text, string href = null, string onclick = null, string target = null)
		{
			// Text is not checked, so a link with a null or empty label can be added.
			var linkObj = new ViewerExportLink()
			{
				Text = text,
				Href = href,
				OnClick = onclick,
				Target = target
			};

			// Duplicates are allowed; adding the same link twice shows it twice.
			ExportLinks.Add(linkObj);
			// The returned link is the same object held in the list, so later changes to it are
			// reflected in ExportLinks.
			return linkObj;
		}

		/// <summary>
		/// Clears the ExportLinks dropdown. This will remove the dropdown from the menu.
		/// </summary>
		public void ClearExportLinks()
		{
			// Replaces the list instead of clearing it in place, so a reference to the old list
			// taken earlier still holds the old links.
			ExportLinks = new List<ViewerExportLink>();
		}
	}
}
