namespace evrilix.Reporting.Web;

/// <summary>
/// Specifies the different kind of CDN types that can be selected for including the jQuery infrastructure.
/// </summary>
public enum CDNType
{
    /// <summary>
    /// The CDN type is inherited.
    /// </summary>
    Inherited = 0,

    /// <summary>
    /// jQuery CDN hosted on code.jquery.com
    /// </summary>
    JQuery = 1,

    /// <summary>
    /// jQuery CDN hosted on Google's AJAX Libraries API
    /// </summary>
    Google = 2
}
