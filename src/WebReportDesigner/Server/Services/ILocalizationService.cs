/*
 * Declares a resource lookup and a hash string, both per ListLabel. The interface is public but
 * hidden from designers and IntelliSense.
 */
namespace evrilix.Reporting.Web.WebReportDesigner.Server.Services;

using System.ComponentModel;

[Browsable(false)]
[EditorBrowsable(EditorBrowsableState.Never)]
public interface ILocalizationService
{
  IResourceInfo GetResources(ListLabel ll);
  string Hash(ListLabel ll);
}
