/*
 * Checks the designer's session lifecycle, how calls are turned away, and the settings, texts and
 * page it serves, all through the example host. Some tests change the static
 * WebReportDesignerConfig, such as its licence and debug flag. Each of these tests restores the
 * value in a finally block, since the configuration is process-wide and the other tests depend on
 * it. The prohibition test works on a derived host with its own setting, so the shared fixture
 * stays as it is.
 */
using System.Net;
using evrilix.Reporting.Web.Tests.Support;
using evrilix.Reporting.Web.WebReportDesigner;
using evrilix.Reporting.Web.WebReportDesigner.Server;
using Microsoft.AspNetCore.Hosting;
using Newtonsoft.Json.Linq;
using Xunit;

namespace evrilix.Reporting.Web.Tests;

/// <summary>
/// The browser designer's session, settings and page (D1, D21) through the example host.
/// </summary>
public class DesignerSessionTests : IClassFixture<ExampleHost>
{
    /// <summary>
    /// The shared fixture used for sessions and plain clients.
    /// </summary>
    private readonly ExampleHost _host;

    public DesignerSessionTests(ExampleHost host)
    {
        _host = host;
    }

    [Fact]
    public async Task SessionIsStartedKeptAliveAndEnded()
    {
        var designer = await DesignerClient.StartAsync(_host);
        // A started session has a GUID instance id and a restore token, and the client manager can
        // find it.
        Assert.True(Guid.TryParse(designer.InstanceId, out _));
        Assert.False(string.IsNullOrEmpty(designer.RestoreToken));
        Assert.NotNull(WebReportDesignerConfig.ClientManager.GetClientInstance(designer.InstanceId));

        Assert.True((bool)await designer.GetJsonAsync("TouchWRD"));
        // With prepareForDeletionOnly false, the instance is removed at once. Later calls with its
        // id answer 400.
        Assert.True((bool)await designer.GetJsonAsync("RemoveInstance", new { prepareForDeletionOnly = false }));

        Assert.Null(WebReportDesignerConfig.ClientManager.GetClientInstance(designer.InstanceId));
        Assert.Equal(HttpStatusCode.BadRequest, (await designer.GetAsync("TouchWRD")).StatusCode);
    }

    [Fact]
    public async Task CallWithoutOrWithUnknownInstanceIsRefused()
    {
        // A session is started so that instances exist; the request still fails because it carries
        // no X-Instance header.
        await DesignerClient.StartAsync(_host);
        var client = _host.CreateClient();
        Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync(DesignerClient.Url("TouchWRD"))).StatusCode);

        // An unknown instance GUID also answers 400, with an empty JSON string as its body.
        client.DefaultRequestHeaders.Add("X-Instance", Guid.NewGuid().ToString());
        var response = await client.GetAsync(DesignerClient.Url("TouchWRD"));
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Equal("\"\"", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task WithoutEnterpriseLicenceEveryActionIsRefused()
    {
        // The licence is static, so the finally block restores Professional, which the other tests
        // run under.
        WebReportDesignerConfig.SetLicenseVersion(LicenseType.Unknown);
        try
        {
            var response = await _host.CreateClient().GetAsync(DesignerClient.Url("InitWRD"));
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            Assert.Contains("licen", await response.Content.ReadAsStringAsync(), StringComparison.OrdinalIgnoreCase);
        }
        finally
        {
            WebReportDesignerConfig.SetLicenseVersion(LicenseType.Professional);
        }
    }

    [Fact]
    public async Task FrontendVersionMatchesOnlyTheEmbeddedVersionScript()
    {
        var designer = await DesignerClient.StartAsync(_host);
        // The page script sends this version.
        string version = "28.0.0"; // the version that the page script sends

        // Only the exact version matches; even an appended ".1" is refused.
        Assert.True((bool)await designer.GetJsonAsync("FrontendVersionWRD", new { frontendVersion = version }));
        Assert.False((bool)await designer.GetJsonAsync("FrontendVersionWRD", new { frontendVersion = version + ".1" }));
    }

    [Fact]
    public async Task ProhibitionsOfTheHostAreReportedAndEnforced()
    {
        // A derived host with its own ProhibitedActions setting, disposed at the end of the test.
        using var host = _host.WithWebHostBuilder(b => b.UseSetting("Designer:ProhibitedActions", "CreateNewProject,SaveProject"));
        var designer = await DesignerClient.StartAsync(host.CreateClient());

        // Prohibitions come back as numeric action values and are mapped back to their enum names.
        var prohibitions = (JArray)await designer.GetJsonAsync("GetActionProhibitions");
        Assert.Equal(new[] { "CreateNewProject", "SaveProject" },
            prohibitions.Select(p => Enum.GetName(typeof(WebReportDesignerAction), (int)p["ActionProhibition"])));

        // Creating an item while CreateNewProject is prohibited answers 405, and no item with that
        // name appears in the listing.
        var response = await designer.PostAsync("CreateNewItem", "{\"uiName\":\"Forbidden\",\"projectType\":2}", new { parentFolderId = "" });
        Assert.Equal(HttpStatusCode.MethodNotAllowed, response.StatusCode);
        Assert.DoesNotContain(await designer.ListAsync(), i => (string)i["UIName"] == "Forbidden");
    }

    [Fact]
    public async Task SettingsAndTextsComeFromEngineAndConfiguration()
    {
        var designer = await DesignerClient.StartAsync(_host);
        // The module list is empty unless Debug is set, and is filled while it is.
        Assert.Equal("", (string)await designer.GetJsonAsync("GetLoadedModules"));
        WebReportDesignerConfig.Debug = true;
        try
        {
            Assert.Contains("evrilix.ListLabel28", (string)await designer.GetJsonAsync("GetLoadedModules"));
        }
        finally
        {
            WebReportDesignerConfig.Debug = false;
        }

        var documentation = await designer.GetJsonAsync("GetDocumentationConfig");
        Assert.Equal(WebReportDesignerConfig.DocumentationURL, (string)documentation["DocumentationUrl"]);

        var resources = await designer.GetJsonAsync("ResourcesWRD");
        string hash = (string)await designer.GetJsonAsync("HashWRD");
        Assert.False(string.IsNullOrEmpty(hash));
        // The hash from HashWRD is found inside the resources answer.
        Assert.Contains(hash, resources.ToString());

        string licence = (string)await designer.GetJsonAsync("FetchLicense", new { licenseName = "evrilix", project = LicenseProjectType.WebReportDesigner });
        Assert.Contains("Web Report Designer", licence);

        // Project type 1 opens as a label project, whose settings report it as printerless.
        await designer.OpenAsync(await designer.CreateProjectAsync("S-Label", projectType: 1));
        var settings = await designer.GetJsonAsync("GetLLSettings");
        Assert.Equal("ProjectLabel", (string)settings["ProjectType"]);
        Assert.True((bool)settings["Printerless"]);
    }

    [Fact]
    public async Task DesignerPageRendersTheEmbeddedScriptAndScriptCanBeExtracted()
    {
        // The designer page defines the custom element and points it at the designer's backend
        // route.
        string page = await _host.CreateClient().GetStringAsync("/Home/Designer");
        Assert.Contains("customElements.define('ll-webreportdesigner'", page);
        Assert.Contains("<ll-webreportdesigner backendurl='/WebReportDesigner'", page);

        string folder = Directory.CreateTempSubdirectory().FullName;
        // Extraction into a new temporary folder writes exactly the embedded script text.
        Assert.True(WebReportDesignerHelper.ExtractWebReportDesignerScript(folder, "designer.js"));
        Assert.Equal(BaseHtmlRenderer.EmbeddedResourceAsString(WebReportDesignerHelper.EmbeddedScriptName),
            File.ReadAllText(Path.Combine(folder, "designer.js")));
    }
}
