using System.ComponentModel;

namespace evrilix.Reporting.Web.WebReportViewer
{
	/// <summary>
	/// Represents the initialization options for a ASP.NET Core MVC WebReportViewer instance.
	/// </summary>
	public class WebReportViewerMVCOptions
	{
		/// <summary>
		/// Initializes a new instance of the WebReportViewerMVCOptions with default values.
		/// </summary>
		public WebReportViewerMVCOptions(string defaultProject)
		{
			// DefaultProject is taken as given, with no check for null or empty.
			DefaultProject = defaultProject;
			// Empty strings rather than null keep these values usable as plain text without null
			// checks, and match the DefaultValue attributes below.
			Title = "";
			BackendUrl = "";
			CustomData = "";
            // A null Theme means no theme is forced, so the page-level theme setting decides.
            Theme = null;
            // Authentication defaults to none, with an empty token to match.
            AuthType = WebReportAuthenticationType.None;
            AuthToken = "";
        }

		/// <summary>
		/// Gets or sets the document title of the HTML page.
		/// </summary>
		[Browsable(true)]
		[DefaultValue("")]
		public string Title { get; set; }

		/// <summary>
		/// Gets or sets the DefaultProject.
		/// It will automatically be set to the first cpl in the CplPath, but can be overwritten with this property.
		/// </summary>
		[Browsable(true)]
		public string DefaultProject { get; set; }

		/// <summary>
		/// Gets or sets the AJAX backend API url.
		/// </summary>
		[Browsable(true)]
		[DefaultValue("")]
		public string BackendUrl { get; set; }

		/// <summary>
		/// The CustomData can be any string and will be available using the property WebReportViewerSessionOptions.CustomData.
		/// This is not used by List & Label and allows custom logic based on this property.
		/// </summary>
		[Browsable(true)]
		[DefaultValue("")]
		public string CustomData { get; set; }

        /// <summary>
        /// Gets or sets the Theme for ListLabel WebReportViewer.
        /// Valid Themes: "Light" ,"Dark", "System", "+HighContrast" (this is a suffix! use it with a theme e.g. Light+HighContrast
        /// If no theme is defined, Theme depends on @Html.WebReportViewerHTML theme variable
		/// </summary>
		[Browsable(true)]
        [DefaultValue(null)]
        public WebReportViewerTheme Theme { get; set; }
		/// <summary>
		/// this option determines how WebReportViewer tries to authenticate to the Frontend
		/// </summary>
		[Browsable(true)]
        [DefaultValue(WebReportAuthenticationType.None)]
        public WebReportAuthenticationType AuthType { get; set; }

		/// <summary>
		/// authentication key used if authentication is key based
		/// </summary>
		[Browsable(true)]
        [DefaultValue("")]
        public string AuthToken { get; set; }
    }
}
