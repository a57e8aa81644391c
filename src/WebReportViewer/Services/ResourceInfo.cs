/*
 * Holds one language's resource strings together with a fingerprint of them that is computed
 * lazily.
 */
using evrilix.Reporting.Web.WebReportDesigner.Server.Services;
using Newtonsoft.Json;
using System.Security.Cryptography;

namespace evrilix.Reporting.Web.WebReportViewer.Services;

public class ResourceInfo : IResourceInfo
{
    private string? _hash;
    public string Hash
    {
        get
        {
            // Computed on first read as Base64 of the MD5 of the UTF-8 JSON of Resources, then
            // reused. MD5 gives 16 bytes, so the hash is a 24-character string.
            if (string.IsNullOrEmpty(_hash))
            {
                using (var md5 = MD5.Create())
                {
                    using (var stream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(Resources))))
                    {
                        _hash = Convert.ToBase64String(md5.ComputeHash(stream));
                    }
                }
            }

            return _hash!;
        }
    }

    public LlLanguage Language { get; set; }

    public IReadOnlyDictionary<string, string> Resources { get; }

    public ResourceInfo(LlLanguage llLanguage, Dictionary<string, string> resources)
    {
        Language = llLanguage;
        // Keeps a reference to the caller's dictionary rather than a copy.
        Resources = resources;
    }
}
