namespace evrilix.Reporting.Web.WebReportDesigner.Server.Services;

using System.ComponentModel;

/// <summary>
/// The interface texts of one language, as ResourcesWRV and ResourcesWRD return them. Callers read
/// the language to localize further texts, such as licence texts, in the same language.
/// </summary>
[Browsable(false)]
[EditorBrowsable(EditorBrowsableState.Never)]
public interface IResourceInfo
{
  LlLanguage Language { get; }
}
