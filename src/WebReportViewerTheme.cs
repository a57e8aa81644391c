using System;
using System.Linq;
using Newtonsoft.Json;

namespace evrilix.Reporting.Web
{
	/// <summary>
	/// Some settings to format the webreportviewer.
	/// </summary>
	[Serializable]
	public class WebReportViewerTheme
	{
		/// <summary>
		/// Gets or sets the colors.
		/// </summary>
		/// <value>
		/// The colors.
		/// </value>
		public WebReportViewerThemeColors Colors { get; set; } = new WebReportViewerThemeColors();

		/// <summary>
		/// Gets or sets the message colors from the message bar.
		/// </summary>
		/// <value>
		/// The messages.
		/// </value>
		public WebReportViewerThemeMessageColors MessageColors { get; set; } = new WebReportViewerThemeMessageColors();

		/// <summary>
		/// Gets or sets the size.
		/// </summary>
		/// <value>
		/// The size.
		/// </value>
		public WebReportViewerThemeSize Size { get; set; } = new WebReportViewerThemeSize();

		/// <summary>
		/// Gets or sets the button.
		/// </summary>
		/// <value>
		/// The button themes for all existing default buttons of webreportviewer
		/// </value>
		public WebReportViewerThemeButton Button { get; set; } = new WebReportViewerThemeButton();
	}

	/// <summary>
	/// Colors of theme.
	/// </summary>
	[Serializable]
	public class  WebReportViewerThemeColors
	{
		/// <summary>
		/// Gets or sets the color of the navigation.
		/// </summary>
		/// <value>
		/// The color of the navigation.
		/// </value>
		public string NavigationColor { get; set; }

		/// <summary>
		/// Gets or sets the color of the navigation border.
		/// </summary>
		/// <value>
		/// The color of the navigation border.
		/// </value>
		public string NavigationBorderColor { get; set; }

		/// <summary>
		/// Gets or sets the navigation color hover.
		/// </summary>
		/// <value>
		/// The color of the navigation color hover.
		/// </value>
		public string NavigationColorHover { get; set; }

		/// <summary>
		/// Gets or sets the navigation color active.
		/// </summary>
		/// <value>
		/// The color of the navigation color active.
		/// </value>
		public string NavigationColorActive { get; set; }

		/// <summary>
		/// Gets or sets the color of the navigation color selected.
		/// </summary>
		/// <value>
		/// The color of the navigation color selected.
		/// </value>
		public string NavigationColorSelected { get; set; }

		/// <summary>
		/// Gets or sets the color of the menu.
		/// </summary>
		/// <value>
		/// The color of the menu.
		/// </value>
		public string SideBarColor { get; set; }

		/// <summary>
		/// Gets or sets the color of the menu border.
		/// </summary>
		/// <value>
		/// The color of the menu border.
		/// </value>
		public string SideBarBorderColor { get; set; }

		/// <summary>
		/// Gets or sets the color of the thumbnail border.
		/// </summary>
		/// <value>
		/// The color of the thumbnail border.
		/// </value>
		public string ThumbnailBorderColor { get; set; }

		/// <summary>
		/// Gets or sets the color of the thumbnail border hover.
		/// </summary>
		/// <value>
		/// The color of the thumbnail border hover.
		/// </value>
		public string ThumbnailBorderColorHover { get; set; }

		/// <summary>
		/// Gets or sets the color of the thumbnail border active.
		/// </summary>
		/// <value>
		/// The color of the thumbnail border active.
		/// </value>
		public string ThumbnailBorderColorActive { get; set; }

		/// <summary>
		/// Gets or sets the select color of the options.
		/// </summary>
		/// <value>
		/// The color of the select option background.
		/// </value>
		public string SelectOptionBackgroundColor { get; set; }

		/// <summary>
		/// Gets or sets the color of the select option background when selected.
		/// </summary>
		/// <value>
		/// The color of the select option background selected.
		/// </value>
		public string SelectOptionBackgroundColorSelected { get; set; }

		/// <summary>
		/// Gets or sets the font color of the options.
		/// </summary>
		/// <value>
		/// The color of the select option font.
		/// </value>
		public string SelectOptionFontColor { get; set; }

		/// <summary>
		/// Gets or sets the font color of the options when selected.
		/// </summary>
		/// <value>
		/// The color of the select option font selected.
		/// </value>
		public string SelectOptionFontColorSelected { get; set; }

		/// <summary>
		/// Gets or sets the color of the backgraound.
		/// </summary>
		/// <value>
		/// The color of the backgraound.
		/// </value>
		public string BackgroundColor { get; set; } = "#F6FAFA";
	}

    /// <summary>
    /// Message colors for report parameter notifications.
    /// </summary>
    [Serializable]
	public class WebReportViewerThemeMessageColors
	{
		/// <summary>
		/// Gets or sets the color of the message header text.
		/// </summary>
		/// <value>
		/// The color of the header's text.
		/// </value>
		public string HeaderText { get; set; }

		/// <summary>
		/// Gets or sets the color of the message header background when a failure occurs.
		/// </summary>
		/// <value>
		/// The color of the failure head.
		/// </value>
		public string FailureHead { get; set; }

		/// <summary>
		/// Gets or sets the color of the message body on failure.
		/// </summary>
		/// <value>
		/// The color of the failure body.
		/// </value>
		public string FailureBody { get; set; }

		/// <summary>
		/// Gets or sets the color of the message header background on information.
		/// </summary>
		/// <value>
		/// The color of the information head.
		/// </value>
		public string InformationHead { get; set; }

		/// <summary>
		/// Gets or sets the color of the message body on information.
		/// </summary>
		/// <value>
		/// The color of the information body.
		/// </value>
		public string InformationBody { get; set; }
	}

    /// <summary>
    /// Optional size settings.
    /// </summary>
    /// <remarks>
    /// The width/height properties must be CSS compliant.
    /// </remarks>
    [Serializable]
	public class WebReportViewerThemeSize
	{
		/// <summary>
		/// Gets or sets the size of the navigation bar.
		/// </summary>
		/// <value>
		/// The size of the navigation bar.
		/// </value>
		public string NavigationBarSize { get; set; }

		/// <summary>
		/// Gets or sets the size of the side bar.
		/// </summary>
		/// <value>
		/// The size of the side bar.
		/// </value>
		public string SideBarSize { get; set; }

		/// <summary>
		/// Gets or sets the width of the menu item.
		/// </summary>
		/// <value>
		/// The width of the menu item.
		/// </value>
		public string MenuItemWidth { get; set; }

		/// <summary>
		/// Gets or sets the height of the menu item.
		/// </summary>
		/// <value>
		/// The height of the menu item.
		/// </value>
		public string MenuItemHeight { get; set; }
	}

	/// <summary>
	/// To enable some cusom buttons
	/// </summary>
	[Serializable]
	public class WebReportViewerThemeButton
	{
		/// <summary>
		/// Gets or sets the custom variants.
		/// </summary>
		public string VariantType { get; set; }
	}
}
