using System.Net;
using System.Net.Http.Headers;
using System.Text;
using evrilix.Reporting.Web.Helper;
using evrilix.Reporting.Web.WebReportDesigner.Server;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace evrilix.Reporting.Web.Tests.Support;

/// <summary>
/// The browser designer's side of the conversation with the example host: InitWRD, then every call under
/// "/WebReportDesigner/{action}" with the session's X-Instance header. Query values come from an anonymous
/// object (arrays repeat the key); POST bodies are written with the designer's own JSON settings ("$type" included).
/// </summary>
public sealed class DesignerClient
{
    public const string Prefix = "/WebReportDesigner/";

    private DesignerClient(HttpClient http)
    {
        Http = http;
    }

    public HttpClient Http { get; }

    public string InstanceId { get; private set; }

    public string RestoreToken { get; private set; }

    /// <summary>The InitWRD answer (InstanceID, RestoreToken, BackupInterval, BackupFiles).</summary>
    public JObject Init { get; private set; }

    /// <summary>
    /// Sets an enterprise licence (the test's own step past [EnterpriseOnly]) and starts a session.
    /// </summary>
    public static Task<DesignerClient> StartAsync(ExampleHost host, string restoreToken = null) => StartAsync(host.CreateClient(), restoreToken);

    /// <summary>The same with a client of another host (for example one made with WithWebHostBuilder).</summary>
    public static async Task<DesignerClient> StartAsync(HttpClient http, string restoreToken = null)
    {
        WebReportDesignerConfig.SetLicenseVersion(LicenseType.Professional);
        var client = new DesignerClient(http);
        var init = (JObject)await client.GetJsonAsync("InitWRD", new { restoreToken });
        client.Init = init;
        client.InstanceId = (string)init["InstanceID"];
        client.RestoreToken = (string)init["RestoreToken"];
        client.Http.DefaultRequestHeaders.Add("X-Instance", client.InstanceId);
        return client;
    }

    public static string Url(string action, object query = null)
    {
        var parts = new List<string>();
        foreach (var property in query?.GetType().GetProperties() ?? Array.Empty<System.Reflection.PropertyInfo>())
        {
            object value = property.GetValue(query);
            var values = value is System.Collections.IEnumerable list && value is not string ? list.Cast<object>() : new[] { value };
            parts.AddRange(values.Where(v => v != null).Select(v =>
                property.Name + "=" + Uri.EscapeDataString(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture))));
        }
        return Prefix + action + (parts.Count > 0 ? "?" + string.Join("&", parts) : "");
    }

    public Task<HttpResponseMessage> GetAsync(string action, object query = null) => Http.GetAsync(Url(action, query));

    /// <summary>POST with a JSON body: a string is sent as it is, anything else serialized with the designer's settings.</summary>
    public Task<HttpResponseMessage> PostAsync(string action, object body, object query = null)
    {
        string json = body as string ?? JsonConvert.SerializeObject(body, NewtonsoftJsonBodyModelBinder.GetSerializerSettings());
        return Http.PostAsync(Url(action, query), new StringContent(json, Encoding.UTF8, "application/json"));
    }

    /// <summary>POST of one file as multipart form data (UploadFile, UploadProject).</summary>
    public Task<HttpResponseMessage> PostFileAsync(string action, string fileName, byte[] content, object query = null)
    {
        var form = new MultipartFormDataContent();
        var file = new ByteArrayContent(content);
        file.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
        form.Add(file, "file", fileName);
        return Http.PostAsync(Url(action, query), form);
    }

    public async Task<JToken> GetJsonAsync(string action, object query = null) => await ReadJsonAsync(await GetAsync(action, query));

    public async Task<JToken> PostJsonAsync(string action, object body, object query = null) => await ReadJsonAsync(await PostAsync(action, body, query));

    /// <summary>The answer as JSON; a non-success status fails with the action's name and the body.</summary>
    public static async Task<JToken> ReadJsonAsync(HttpResponseMessage response)
    {
        string text = await response.Content.ReadAsStringAsync();
        if (response.StatusCode != HttpStatusCode.OK)
        {
            throw new HttpRequestException($"{response.RequestMessage?.RequestUri}: {(int)response.StatusCode} {text}");
        }
        return JToken.Parse(text.Length == 0 ? "null" : text);
    }

    /// <summary>The repository's items of the folder ("" the root): projects and folders, or the given types.</summary>
    public async Task<JArray> ListAsync(string folderId = "", params string[] types) =>
        (JArray)await PostJsonAsync("GetSpecificRepositoryItems", types.Length > 0 ? types : null, new { folderId });

    /// <summary>Id of the item of that name in the folder.</summary>
    public async Task<string> FindIdAsync(string uiName, string folderId = "") =>
        (string)(await ListAsync(folderId)).First(i => (string)i["UIName"] == uiName)["InternalID"];

    /// <summary>Creates a project through CreateNewItem (projectType 2 = list, 1 = label, 3 = card) and returns its id.</summary>
    public async Task<string> CreateProjectAsync(string uiName, int projectType = 2, string parentFolderId = "") =>
        (string)await PostJsonAsync("CreateNewItem", new JObject { ["uiName"] = uiName, ["projectType"] = projectType }.ToString(),
            new { parentFolderId, overwrite = false });

    /// <summary>Opens (and locks) the project with LoadListLabelRepositoryProject; returns the load result.</summary>
    public async Task<JToken> OpenAsync(string repositoryItemID) =>
        await GetJsonAsync("LoadListLabelRepositoryProject", new { repositoryItemID, printerless = true });

    /// <summary>
    /// Opens the project of that name (a sample of example/Reports, see README.md) and returns its id. The tests of a
    /// class share one repository copy, so the lock an earlier test's session may still hold is taken over first
    /// (ForceUnlockRepositoryItem).
    /// </summary>
    public async Task<string> OpenByNameAsync(string uiName)
    {
        string id = await FindIdAsync(uiName);
        await GetJsonAsync("ForceUnlockRepositoryItem", new { repositoryItemID = id });
        await OpenAsync(id);
        return id;
    }
}
