using System.ComponentModel;

namespace evrilix.Reporting.Web.WebReportDesigner
{
	/// <summary>
	/// Options for rendering the web designer in MVC views. Every string starts empty rather than
	/// null, and authentication starts as None.
	/// </summary>
	public class WebReportDesignerMVCOptions
	{
		/// <summary>
		/// defaultProject defaults to an empty string, so DefaultProject is never null unless null
		/// is passed explicitly.
		/// </summary>
		public WebReportDesignerMVCOptions(string defaultProject = "")
		{
			Title = "";
			DefaultProject = defaultProject;
			BackendUrl = "";
			CustomData = "";
			AuthType = WebReportAuthenticationType.None;
			AuthToken = "";
		}

		/// <summary>
		/// Gets or sets the Title.
		/// </summary>
		[Browsable(true)]
		[DefaultValue("")]
		public string Title { get; set; }

		/// <summary>
		/// Gets or sets the DefaultProject.
		/// </summary>
		[Browsable(true)]
		[DefaultValue("")]
		public string DefaultProject { get; set; }

		/// <summary>
		/// Gets or sets the BackendUrl.
		/// </summary>
		[Browsable(true)]
		[DefaultValue("")]
		public string BackendUrl { get; set; }

		/// <summary>
		/// Gets or sets the CustomData for the WebDesigner.
		/// </summary>
		[Browsable(true)]
		[DefaultValue("")]
		public string CustomData { get; set; }

		/// <summary>
		/// Gets or sets the authentication type.
		/// </summary>
		[Browsable(true)]
		[DefaultValue(WebReportAuthenticationType.None)]
		public WebReportAuthenticationType AuthType { get; set; }

		/// <summary>
		/// Gets or sets the authentication token.
		/// </summary>
		[Browsable(true)]
		[DefaultValue("")]
		public string AuthToken { get; set; }

	}
}
