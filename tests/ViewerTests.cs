/*
 * Drives the browser viewer through one shared example host per test class, a new ViewerClient for
 * each test. Most tests start a session and request page 1 before asking for parameters, prints or
 * exports. The assertions depend on the sample data: four customers (Alfred Muller and Maria
 * Larsson in Berlin, Ana Trujillo in Madrid, Thomas Hardy in London), two per page. The last test
 * instead runs the example app as its own process and stops it with SIGTERM.
 */
using System.Diagnostics;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using evrilix.Reporting.Web.Example.Data;
using evrilix.Reporting.Web.Tests.Support;
using evrilix.Reporting.Web.WebReportViewer;
using Newtonsoft.Json;
using Xunit;

namespace evrilix.Reporting.Web.Tests;

/// <summary>
/// The browser report viewer's jobs V1-V7 over HTTP through the example host, with the sample projects
/// "Customers" (parameters @City/@Customer, drill-down to "Orders") and "Orders".
/// </summary>
public class ViewerTests : IClassFixture<ExampleHost>
{
    /// <summary>
    /// xUnit builds a new instance of the class for each test, so each test has its own client and
    /// InstanceId, while the ExampleHost fixture is shared.
    /// </summary>
    private readonly ViewerClient _viewer;

    public ViewerTests(ExampleHost host)
    {
        _viewer = new ViewerClient(host.CreateClient());
    }

    /// <summary>
    /// Builds the JSON object TriggerPrint sends, e.g. ("Berlin", "") gives {CityGuid: "Berlin",
    /// CustomerGuid: ""}. An empty customer leaves only the city filter, as V3 shows with both
    /// Berlin customers.
    /// </summary>
    private static string Parameters(string city, string customer) =>
        JsonConvert.SerializeObject(new Dictionary<string, string> { [ViewerClient.CityGuid] = city, [ViewerClient.CustomerGuid] = customer });

    [Fact]
    public async Task V1_SessionLivesUntilCleanup()
    {
        var id = await _viewer.Start();
        // A live session answers "true" both to TouchWRV and to PreventViewerPrintCacheExpiration,
        // while an unknown id answers "false".
        Assert.Equal("true", await _viewer.Text("TouchWRV", ("instanceId", id)));
        Assert.Equal("true", await _viewer.Text("PreventViewerPrintCacheExpiration", ("instanceId", id)));
        Assert.Equal("false", await _viewer.Text("TouchWRV", ("instanceId", "unknown")));
        // FrontendVersionWRV accepts "28.0.0" and refuses "27.0.0".
        Assert.Equal("true", await _viewer.Text("FrontendVersionWRV", ("frontendVersion", "28.0.0")));
        Assert.Equal("false", await _viewer.Text("FrontendVersionWRV", ("frontendVersion", "27.0.0")));

        // After Cleanup the same id is answered like an unknown one.
        await _viewer.Text("Cleanup", ("instanceId", id));
        Assert.Equal("false", await _viewer.Text("PreventViewerPrintCacheExpiration", ("instanceId", id)));
    }

    [Fact]
    public async Task V2_PagesHoldTheCustomersOfTheData()
    {
        var id = await _viewer.Start();
        // Cells come as a flat list, three per row (number, name, city), so two rows give six
        // values.
        Assert.Equal(new[] { "1", "Alfred Muller", "Berlin", "2", "Ana Trujillo", "Madrid" }, ViewerClient.Cells(await _viewer.Page(1)));
        // The answer is an array in page order, so index 1 is page 2 when fromPage is 1.
        var pages = await _viewer.Json("Pages", ("instanceId", id), ("fromPage", 1), ("toPage", 2), ("isBack", false));
        Assert.Contains("Thomas Hardy", (string)pages[1]["PageHtml"]);
        var state = await _viewer.Json("PrintState", ("instanceId", id));
        // Polls at most 300 times every 100 ms, about 30 seconds, stopping as soon as Finished is
        // true. The asserts below still check Finished, so a print that never ends fails there.
        for (int i = 0; i < 300 && !(bool)state["Finished"]; i++)
        {
            await Task.Delay(100);
            state = await _viewer.Json("PrintState", ("instanceId", id));
        }
        // Four customers at two per page give two pages.
        Assert.Equal(2, (int)state["PageCount"]);
        Assert.True((bool)state["Finished"]);
        Assert.Equal("2", await _viewer.Text("PageIdToNumber", ("instanceId", id), ("pageId", "page2")));
        // A page id the finished job never exported is refused instead of waited for.
        var unknownPage = await _viewer.Http.GetAsync(ViewerClient.Url("PageIdToNumber", ("instanceId", id), ("pageId", "page9"))).WaitAsync(TimeSpan.FromSeconds(10));
        // Only a non-success status is required, not a particular code.
        Assert.False(unknownPage.IsSuccessStatusCode);

        // The barcode is printed as a picture with its formula's value on each page.
        var picture = await _viewer.Http.GetAsync(ViewerClient.Url("Picture", ("instanceId", id), ("picName", "page2_2.svg")));
        // The picture is served as SVG, and the one for page 2 carries the value "CUSTOMERS-2".
        Assert.Equal("image/svg+xml", picture.Content.Headers.ContentType.MediaType);
        Assert.Contains("CUSTOMERS-2", await picture.Content.ReadAsStringAsync());
        Assert.Equal("true", await _viewer.Text("PrintNotAborted", ("instanceId", id)));

        var cancel = await _viewer.Http.GetAsync(ViewerClient.Url("CancelPrint", ("instanceId", id)));
        // CancelPrint reports through an "Aborted" header; Single also requires exactly one value.
        Assert.Equal("True", cancel.Headers.GetValues("Aborted").Single());

        // A print asked before any page of a new session answers instead of waiting for ever.
        await _viewer.Start();
        // The plain prints in this class send data "undefined" with isDrillDown false. WaitAsync
        // turns a hang into a TimeoutException after 30 seconds.
        await _viewer.TriggerPrint("undefined", false).WaitAsync(TimeSpan.FromSeconds(30));
    }

    [Fact]
    public async Task V3_ParametersOfferTheDataAndFilterThePrint()
    {
        var id = await _viewer.Start();
        await _viewer.Page(1);
        var parameters = await _viewer.Json("InitReportParameters", ("instanceId", id));
        // The city parameter's choices are in data order, not sorted, so the order is part of the
        // assertion.
        Assert.Equal(new[] { "Berlin", "Madrid", "London" }, parameters[0]["Choices"].Select(c => (string)c["Key"]));
        // Choosing Berlin narrows the customer parameter to that city's two customers.
        var customers = await _viewer.Json("RefreshReportParameter", ("instanceId", id), ("parameterId", ViewerClient.CustomerGuid), ("selection", "Berlin"));
        Assert.Equal(new[] { "Alfred Muller", "Maria Larsson" }, customers.Select(c => (string)c["Value"]));

        var (_, page) = await _viewer.TriggerPrint("undefined", false, Parameters("Berlin", ""));
        Assert.Equal(new[] { "1", "Alfred Muller", "Berlin", "4", "Maria Larsson", "Berlin" }, ViewerClient.Cells((string)page["PageHtml"]));
        // The filtered print has two rows, so PageCount drops from 2 to 1.
        Assert.Equal(1, (int)(await _viewer.Json("PrintState", ("instanceId", id)))["PageCount"]);
    }

    [Fact]
    public async Task V3_WrongValuesGiveTheParametersErrorText()
    {
        await _viewer.Start();
        await _viewer.Page(1);

        var (response, body) = await _viewer.TriggerPrint("undefined", false, Parameters("Paris", ""));
        // A value outside the choices fails the print with status 500. The error model's Message
        // starts with the parameter's name.
        Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
        Assert.Equal("City: Choose a city from the list.", (string)body["Message"]);

        // A customer that is not in the chosen city is refused by the dependency.
        (_, body) = await _viewer.TriggerPrint("undefined", false, Parameters("Berlin", "3"));
        // Berlin is a valid city, but the customer with value "3" lives elsewhere, so the
        // dependent parameter's text is returned.
        Assert.Equal("Customer: Choose a customer of the chosen city.", (string)body["Message"]);

        // The parameters may also come as a list of Key/Value pairs.
        var pairs = "[{\"Key\":\"" + ViewerClient.CityGuid + "\",\"Value\":\"London\"},{\"Key\":\"" + ViewerClient.CustomerGuid + "\",\"Value\":\"\"}]";
        (_, body) = await _viewer.TriggerPrint("undefined", false, pairs);
        // London holds only Thomas Hardy, so one row of three cells is left.
        Assert.Equal(new[] { "3", "Thomas Hardy", "London" }, ViewerClient.Cells((string)body["PageHtml"]));
    }

    [Fact]
    public async Task V4_DrillDownOpensTheCustomersOrdersAndGoesBack()
    {
        var id = await _viewer.Start();
        // Links come in row order, so index 1 is the second row, Ana Trujillo.
        var link = ViewerClient.DrillDowns(await _viewer.Page(1))[1];

        // Sending the link as data with isDrillDown true prints the Orders report for that
        // customer.
        var (_, page) = await _viewer.TriggerPrint(link, true);
        var html = (string)page["PageHtml"];
        Assert.Contains("Orders of Ana Trujillo", html);
        Assert.Equal(new[] { "103", "Chocolate", "7.25" }, ViewerClient.Cells(html));
        Assert.True((bool)page["EnableBackButton"]);

        // With isDrillDown true, CancelPrint targets the drill-down's print; only the status is
        // checked.
        var cancel = await _viewer.Http.GetAsync(ViewerClient.Url("CancelPrint", ("instanceId", id), ("isDrillDown", true)));
        Assert.Equal(HttpStatusCode.OK, cancel.StatusCode);
        // isBack true returns to the Customers report's first page instead of the Orders report.
        var back = await _viewer.Page(1, isBack: true);
        Assert.Contains("Alfred Muller", back);
        Assert.DoesNotContain("Orders of", back);
        // Going back releases the drill-down's files.
        Assert.Empty(Directory.GetDirectories(ExampleSetup.ExportPath, id + "_*").SelectMany(d => Directory.GetFiles(d, "*", SearchOption.AllDirectories)));

        // Going back with a range of pages returns to the customers once and gives both their pages.
        (_, page) = await _viewer.TriggerPrint(ViewerClient.DrillDowns(back)[1], true);
        // The second drill-down starts from a link of the page reached by going back.
        Assert.Contains("Orders of Ana Trujillo", (string)page["PageHtml"]);
        // With isBack true the range is answered from the Customers report, index 0 being page 1
        // and index 1 page 2.
        var pages = await _viewer.Json("Pages", ("instanceId", id), ("fromPage", 1), ("toPage", 2), ("isBack", true));
        Assert.Contains("Alfred Muller", (string)pages[0]["PageHtml"]);
        Assert.Equal(new[] { "3", "Thomas Hardy", "London", "4", "Maria Larsson", "Berlin" }, ViewerClient.Cells((string)pages[1]["PageHtml"]));
    }

    [Fact]
    public async Task V5_ExportIsMadeFromTheReportsPages()
    {
        var id = await _viewer.Start();
        await _viewer.Page(1);
        // Targets come in groups, hence SelectMany before searching by Format.
        var targets = await _viewer.Json("GetExportTargets", ("instanceId", id));
        var pdf = targets.SelectMany(g => g).First(t => (string)t["Format"] == "PDF");
        // The export list's names come from the engine's strings through the user32 LoadString stand-in.
        Assert.Equal("Close", (string)pdf["Text"]);
        Assert.Contains(targets.SelectMany(g => g), t => (string)t["Format"] == "XML");

        // TriggerExport answers with the file name; the file itself is fetched by Download with
        // the same target.
        Assert.Equal("report.xml", await _viewer.Text("TriggerExport", ("instanceId", id), ("target", "XML"), ("data", "")));
        var download = await _viewer.Http.GetAsync(ViewerClient.Url("Download", ("instanceId", id), ("target", "XML")));
        Assert.Equal("application/octet-stream", download.Content.Headers.ContentType.MediaType);
        var xml = System.Xml.Linq.XDocument.Parse(await download.Content.ReadAsStringAsync());
        // One Page element per report page, so two.
        Assert.Equal(2, xml.Root.Elements("Page").Count());
        Assert.Contains(xml.Descendants("Cell"), c => c.Value == "Maria Larsson");

        await _viewer.Text("TriggerExport", ("instanceId", id), ("target", "PDF"), ("data", ""));
        var bytes = await _viewer.Http.GetByteArrayAsync(ViewerClient.Url("Download", ("instanceId", id), ("target", "PDF")));
        // Latin1 maps each byte to one character, so the binary PDF can be searched as text.
        var text = Encoding.Latin1.GetString(bytes);
        Assert.StartsWith("%PDF-", text);
        // "Tj" is the PDF operator that draws a string, so the customer's name must appear as
        // plain text in the page content.
        Assert.Contains("(Thomas Hardy) Tj", text);
    }

    [Fact]
    public async Task V6_TextsHashAndLicence()
    {
        var resources = await _viewer.Json("ResourcesWRV");
        Assert.Equal("OK", (string)resources["Resources"]["OK"]);
        Assert.Equal("Submit", (string)resources["Resources"]["ToolbarTooltipButtonSubmit"]);
        var texts = resources["Resources"].ToObject<Dictionary<string, string>>();
        // The expected hash is the Base64 MD5 of the texts' JSON in UTF-8. HashWRV returns it as a
        // JSON string, hence the quotes added by SerializeObject.
        var hash = Convert.ToBase64String(MD5.HashData(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(texts))));
        Assert.Equal(JsonConvert.SerializeObject(hash), await _viewer.Text("HashWRV"));

        // The licence text arrives JSON-encoded and is decoded to a plain string first.
        var licence = JsonConvert.DeserializeObject<string>(await _viewer.Text("FetchLicenseWRV", ("licenseName", "evrilixLicense"), ("project", "WebReportViewer")));
        Assert.StartsWith("evrilix.Reporting.Web - Web Report Viewer", licence);
    }

    [Fact]
    public async Task V7_PageCarriesTheViewerScriptWhichCanBeExtracted()
    {
        var page = await _viewer.Http.GetStringAsync("/Home/Viewer");
        // The page embeds the viewer element pointing at the WebReportViewer routes with Customers
        // as its project, and defines the element inline.
        Assert.Contains("<ll-webreportviewer backendUrl='/WebReportViewer' defaultProject='" + ExampleSetup.CustomersReport + "'", page);
        Assert.Contains("customElements.define('ll-webreportviewer'", page);

        var folder = Directory.CreateTempSubdirectory().FullName;
        Assert.True(WebReportViewerHelper.ExtractWebReportViewerScript(folder, "viewer.js"));
        // The extracted file's whole text is found in the page, so the page carries that same
        // script.
        Assert.Contains(File.ReadAllText(Path.Combine(folder, "viewer.js")), page);
        // A missing target folder is not created; the call throws instead.
        Assert.Throws<DirectoryNotFoundException>(() => WebReportViewerHelper.ExtractWebReportViewerScript(Path.Combine(folder, "missing"), "viewer.js"));
    }

    [Fact]
    public async Task UnknownInstanceAndForeignPictureAreRefused()
    {
        // An unknown instance gives 410 Gone for CancelPrint and TriggerExport, but PrintState
        // answers with zero pages instead of an error.
        Assert.Equal(HttpStatusCode.Gone, (await _viewer.Http.GetAsync(ViewerClient.Url("CancelPrint", ("instanceId", "unknown")))).StatusCode);
        Assert.Equal(HttpStatusCode.Gone, (await _viewer.Http.GetAsync(ViewerClient.Url("TriggerExport", ("instanceId", "unknown"), ("target", "PDF")))).StatusCode);
        Assert.Equal(0, (int)(await _viewer.Json("PrintState", ("instanceId", "unknown")))["PageCount"]);

        var id = await _viewer.Start();
        await _viewer.Page(1);
        // "../" followed by the session's own id leads back into its own folder and is served. A
        // path into another folder gives 404.
        var outside = await _viewer.Http.GetAsync(ViewerClient.Url("Picture", ("instanceId", id), ("picName", "../" + id + "/page1_2.svg")));
        Assert.Equal(HttpStatusCode.OK, outside.StatusCode);
        outside = await _viewer.Http.GetAsync(ViewerClient.Url("Picture", ("instanceId", id), ("picName", "../other/page1_2.svg")));
        Assert.Equal(HttpStatusCode.NotFound, outside.StatusCode);
    }

    [Fact]
    public async Task StartedHostStopsOnSigtermWhilePrintsAreOpen()
    {
        string app = typeof(ExampleSetup).Assembly.Location;
        // Port 0 lets the host pick a free port, and the content root is the app's own folder.
        var start = new ProcessStartInfo("dotnet", $"\"{app}\" --urls http://127.0.0.1:0 --contentRoot \"{Path.GetDirectoryName(app)}\"") { RedirectStandardOutput = true };
        using var host = Process.Start(start);
        var url = new TaskCompletionSource<string>();
        // The real address comes from the host's "Now listening on: " output line. TrySetResult
        // keeps the first such line and ignores later ones.
        host.OutputDataReceived += (_, e) => { if (e.Data?.Contains("Now listening on: ") == true) url.TrySetResult(e.Data.Split("on: ")[1]); };
        host.BeginOutputReadLine();
        try
        {
            var viewer = new ViewerClient(new HttpClient { BaseAddress = new Uri(await url.Task.WaitAsync(TimeSpan.FromSeconds(60))) });
            await viewer.Start();
            Assert.Contains("Alfred Muller", await viewer.Page(1));
            // The Html5Viewer page carries its own session id in data-instance-id, so both viewers
            // have open sessions when the signal arrives.
            string old = System.Text.RegularExpressions.Regex.Match(await viewer.Http.GetStringAsync("/Home/Html5Viewer"), "data-instance-id='([^']+)'").Groups[1].Value;
            Assert.Contains("Alfred Muller", await viewer.Http.GetStringAsync($"/Html5Viewer/Page?instanceId={old}&pageNum=1&isBack=false"));

            // Sends SIGTERM through the kill command; the host must exit within 30 seconds.
            Process.Start("kill", "-TERM " + host.Id).WaitForExit();
            Assert.True(host.WaitForExit(30000), "the host did not stop on SIGTERM");
        }
        finally
        {
            // Ends the process and its children even when an assertion above has failed.
            host.Kill(true);
        }
    }
}
