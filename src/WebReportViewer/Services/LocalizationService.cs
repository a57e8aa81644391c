/*
 * Builds and caches, per language, a dictionary of viewer resource strings loaded through the
 * ListLabel core and wrapped in ResourceInfo. GetResources and Hash both load the set for the
 * instance's current language on first use. Later calls for that language reuse the cached set,
 * which lives as long as this service object.
 */
using evrilix.Reporting.Web.WebReportDesigner.Server.Services;

namespace evrilix.Reporting.Web.WebReportViewer.Services;

internal class LocalizationService : ILocalizationService
{
    /// <summary>
    /// Keyed by language; each entry is added once and never replaced or removed.
    /// </summary>
    private Dictionary<LlLanguage, ResourceInfo> _resourceSets = new();

    public IResourceInfo GetResources(ListLabel ll)
    {
        EnsureResourceSetLoaded(ll);
        return _resourceSets[ll.Language];
    }

    public string Hash(ListLabel ll)
    {
        if (!_resourceSets.ContainsKey(ll.Language))
        {
            EnsureResourceSetLoaded(ll);
        }

        return _resourceSets[ll.Language].Hash;
    }

    private void EnsureResourceSetLoaded(ListLabel ll)
    {
        if (!_resourceSets.ContainsKey(ll.Language))
        {
            var resources = GetResource(ll);
            _resourceSets.Add(ll.Language, new ResourceInfo(ll.Language, resources));
        }
    }

    private static Dictionary<string, string> GetResource(ListLabel ll)
    {
        Dictionary<string, string> localizationDictionary = new Dictionary<string, string>();
        // Each enum value serves as the core string token and its enum name as the key. Tokens
        // whose lookup throws an argument exception are skipped, and a repeated name keeps its
        // first value.
        foreach (int token in Enum.GetValues(typeof(WebReportViewerResources)))
        {
            try
            {
                string name = Enum.GetName(typeof(WebReportViewerResources), token)!;
                string value = ll.Core.LoadString(token);

                if (!localizationDictionary.ContainsKey(name))
                {
                    localizationDictionary.Add(name, value);
                }
            }
            catch (ArgumentNullException)
            {
                // Resource null   
            }
            catch (ArgumentException)
            {
                // Token not found   
            }
        }

        return localizationDictionary;
    }
}
