using System.ComponentModel;
using Newtonsoft.Json;

namespace evrilix.Reporting.Web.WebReportViewer;

/// <summary>
/// Options / configuration for an "instance" of the WebReportViewer.
/// </summary>
public class WebReportViewerSessionOptions
{
    /// <summary>
    /// Null until SetLogger is called; the Logger property then falls back to the global viewer
    /// logger.
    /// </summary>
    private ILlLogger _logger = null!;

    /// <summary>
    /// Delegate for instance-specific creation of the <see cref="ListLabel" /> instance that shall be used with the WebDesigner.
    /// </summary>
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    internal EventHandler<ProvideListLabelEventArgs> OnProvideListLabelDelegate = null!;

    /// <summary>
    /// Constructs a new instance and initializes default values
    /// </summary>
    public WebReportViewerSessionOptions()
    { 
        // These constructor values must match each property's DefaultValue attribute, which
        // property grids and designer serialization use to decide what counts as changed.
        ShowToolbarExportButton = true;
        ShowToolbarPrintButton = true;
        ShowToolbarCancelButton = true;
        ShowDetailedErrorMessages = true;
        ShowStacktrace = false;
        AddViewPortMetatag = true;
        ShowThumbnails = true;
        ThumbnailsAvailable = true;
        UseOriginalURLsForImages = false;
        ExtendedScrolling = true;
        // The DefaultValue attribute for this property must stay at the same number.
        PrintTimeOut = 1000;
        // Starts as an empty string rather than null.
        ReportParameterDateFormatCulture = string.Empty;
        // The property initializer also sets this to 100; keep the two values equal.
        MaxIterations = 100;
    }

    /// <summary>
    /// If activated, license information is rendered as a watermark overlaid
    /// on the content when the viewer is loaded.
    /// </summary>
    [Browsable(false), DefaultValue(true), NotifyParentProperty(true)]
    public bool ShowLicenseInformation { get; set; } = true;

    /// <summary>
    /// Gets or sets a value that specifies the culture to use for converting report parameters of type <see cref="System.DateTime" /> to strings - the same culture is used to convert a 'string' to a <see cref="System.DateTime" />.
    /// </summary>
    [Browsable(true), DefaultValue(""), NotifyParentProperty(true)]
    public string ReportParameterDateFormatCulture { get; set; }

    /// <summary>
    /// Gets or sets a value that specifies whether the viewer's toolbar shows a button to export the current report.
    /// </summary>
    [Browsable(true), DefaultValue(true), NotifyParentProperty(true)]
    public bool ShowToolbarExportButton { get; set; }

    /// <summary>
    /// Gets or sets a value that specifies whether the viewer's toolbar shows a button to print the current report.
    /// </summary>
    [Browsable(true), DefaultValue(true), NotifyParentProperty(true)]
    public bool ShowToolbarPrintButton { get; set; }

    /// <summary>
    /// Gets or sets a value that specifies whether the viewer's toolbar shows a button to cancel the report generation.
    /// </summary>
    [Browsable(true), DefaultValue(true), NotifyParentProperty(true)]
    public bool ShowToolbarCancelButton { get; set; }

    /// <summary>
    /// Gets or sets a value that specifies whether an exception that has occured during report generation shows the complete
    /// exception - including the details of inner exceptions - or just the topmost exception.
    /// </summary>
    [Browsable(true), DefaultValue(true), NotifyParentProperty(true)]
    public bool ShowDetailedErrorMessages { get; set; }

    /// <summary>
    /// Gets or sets a value that specifies whether an exception that has occured during report generation shows the stack trace of all exceptions.
    /// </summary>
    [Browsable(true), DefaultValue(false), NotifyParentProperty(true)]
    public bool ShowStacktrace { get; set; }

    /// <summary>
    /// Gets or sets a value that specifies whether the viewer shall add the viewport meta to support platforms where this meta is required.
    /// </summary>
    [Browsable(false), DefaultValue(true), NotifyParentProperty(true)]
    public bool AddViewPortMetatag { get; set; }

    /// <summary>
    /// Gets or sets a value that specifies whether thumbnails are shown on the viewer.
    /// </summary>
    [Browsable(true), DefaultValue(true), NotifyParentProperty(true)]
    public bool ShowThumbnails { get; set; }
    /// <summary>
    /// Gets or sets a value that specifies whether thumbnails are supported by the viewer or not.
    /// </summary>
    [Browsable(true), DefaultValue(true), NotifyParentProperty(true)]
    public bool ThumbnailsAvailable { get; set; }

    /// <summary>
    /// Gets or sets a value that specifies whether extended scrolling is enabled or not.
    /// </summary>
    [Browsable(true), DefaultValue(true), NotifyParentProperty(true)]
    public bool ExtendedScrolling { get; set; }

    /// <summary>
    /// Gets or sets a value that specifies the notice period in seconds 
    /// until a print is started in floating mode.
    /// </summary>
    [Browsable(true), DefaultValue(1000), NotifyParentProperty(true)]
    public int PrintTimeOut { get; set; }

    /// <summary>
    /// Object of custom data to pass user information or tenant ids to the various delegates. 
    /// </summary>
    [Browsable(true), JsonIgnore]
    public object CustomData { get; set; } = null!;

    /// <summary>
    /// For internal use only
    /// </summary>
    [Browsable(false), JsonIgnore]
    public string ClientCustomData { get; set; } = null!;

    /// <summary>
    /// If true, the urls for referenced iamges in reports are taken unchanged.
    /// </summary>
    [Browsable(true)]
    public bool UseOriginalURLsForImages { get; set; }

    /// <summary>
    /// Gets or sets the maximum number of iterations for a loop.
    /// </summary>
    public int MaxIterations { get; set; } = 100;

    /// <summary>
    /// Callback gets called when the viewer instance gets disposed.
    /// </summary>
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public Action OnDisposeCallback { get; set; } = null!;

    /// <summary>
    /// Links for the export button.
    /// </summary>
    public IList<ViewerExportLink> ExportLinks { get; set; } = null!;

    /// <summary>
    /// Forwards add and remove to OnProvideListLabelDelegate, so handlers added through the event
    /// and through the field share one invocation list.
    /// </summary>
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    internal event EventHandler<ProvideListLabelEventArgs>? OnProvideListLabel { add { OnProvideListLabelDelegate += value; } remove { OnProvideListLabelDelegate -= value; } }

    /// <summary>
    /// The session logger wins. Otherwise WebReportViewerConfig.Logger is read on every access, so
    /// a logger registered globally later still takes effect.
    /// </summary>
    internal ILlLogger Logger => _logger ?? WebReportViewerConfig.Logger;


    /// <summary>
    /// Sets logging output for this viewer session to the specified <see cref="ILlLogger">ILlLogger</see> instance.
    /// </summary>
    /// <remarks>
    /// By default, logging output goes to the logger that is registered with <see cref="WebReportViewerConfig.RegisterLogger(ILlLogger)">WebReportViewerConfig.RegisterLogger</see> or, if none was registered, to the logger that is returned by <see cref="LlDebugOutputLogger.Instance">LlDebugOutputLogger.Instance</see>.<br/>
    /// If for any reason this handling did not work, this method allows you to set another <see cref="ILlLogger">ILlLogger</see> interface for a specific viewer session.<br/>
    /// Another way to log from within your delegates is to use the <see cref="ListLabel.LogTextEvent(int, string)">LogText</see> method (e.g. ll.LogText(LlLogcat.Debug, "Hallo");).
    /// </remarks>
    /// <param name="logger">The new logger for this viewer session.</param>
    /// <param name="overrideExisting">If false, the current logger will not be overridden if it's not <see langword="null" />.</param>
    public void SetLogger(ILlLogger logger, bool overrideExisting)
    {
        // With overrideExisting false, the first non-null logger stays. With true, passing null
        // falls back to the global logger again.
        if (_logger is null || overrideExisting)
        {
            _logger = logger;
        }
    }
}
