/*
 * Runs the HTML5 viewer's routes over HTTP against the example host for its Customers report.
 * Start loads the viewer page and reads the instance id from its markup. Get, Text and Print then
 * call "Html5Viewer/{action}" with that id, and Finished polls until the job reports its final
 * page count. The flow covers paging, drill-down and going back, exports and downloads, report
 * parameters, and cleanup. After cleanup, an instance answers 410 Gone.
 */
using System.Net;
using System.Text.RegularExpressions;
using evrilix.Reporting.Web.Example.Data;
using evrilix.Reporting.Web.Tests.Support;
using Xunit;

namespace evrilix.Reporting.Web.Tests;

/// <summary>
/// The obsolete HTML5 viewer's jobs H1-H3 over HTTP through the example host: its page /Home/Html5Viewer
/// (Html.Html5Viewer for "Customers") and the routes "Html5Viewer/{action}".
/// </summary>
public class Html5ViewerTests : IClassFixture<ExampleHost>
{
    /// <summary>
    /// Report parameter id sent as rpId and as the first key in reportParams.
    /// </summary>
    private const string City = "2FD113CF-E0B5-48CA-B235-86BE59A1B29B";
    /// <summary>
    /// Report parameter id sent as the second key in reportParams.
    /// </summary>
    private const string Customer = "0CE4A7F9-523E-4840-8081-BB61B4D5E650";
    private readonly HttpClient _http;

    public Html5ViewerTests(ExampleHost host)
    {
        _http = host.CreateClient();
    }

    private async Task<string> Start()
    {
        var page = await _http.GetStringAsync("/Home/Html5Viewer");
        Assert.Contains("<option value='pdf'>PDF</option>", page);
        // The viewer page carries its new instance id in a data-instance-id attribute. If the
        // attribute is missing, the group value is an empty string.
        return Regex.Match(page, "data-instance-id='([^']+)'").Groups[1].Value;
    }

    private Task<HttpResponseMessage> Get(string action, string id, string query = "") =>
        _http.GetAsync($"/Html5Viewer/{action}?instanceId={id}{query}");

    private Task<string> Text(string action, string id, string query = "") =>
        _http.GetStringAsync($"/Html5Viewer/{action}?instanceId={id}{query}");

    /// <summary>
    /// Posts the drill-down or print data escaped, always for page 1. The parameters go in as a
    /// form field, as entries of id{:}value separated by {-}.
    /// </summary>
    private Task<HttpResponseMessage> Print(string id, string data, bool isDrillDown, string reportParams) =>
        _http.PostAsync($"/Html5Viewer/TriggerPrint?instanceId={id}&data={Uri.EscapeDataString(data)}&pageNum=1&isDrillDown={isDrillDown}",
            new FormUrlEncodedContent(new Dictionary<string, string> { ["reportParams"] = reportParams }));

    // PageCount answers "_n" once the job has finished, the pages so far before.
    private async Task<string> Finished(string id)
    {
        var count = await Text("PageCount", id);
        // Polls up to 300 times at 100 ms, about 30 seconds. The last answer is returned even if
        // unfinished, so the caller's assertion shows it.
        for (int i = 0; i < 300 && !count.StartsWith('_'); i++)
        {
            await Task.Delay(100);
            count = await Text("PageCount", id);
        }
        return count;
    }

    [Fact]
    public async Task H1_PagesDrillDownAndSession()
    {
        var id = await Start();
        // Page 1 holds Alfred Muller but not Thomas Hardy, who appears only in the thumbnail of
        // page 2.
        var first = await Text("Page", id, "&pageNum=1&isBack=false");
        Assert.True(first.Contains("Alfred Muller"), first);
        Assert.DoesNotContain("Thomas Hardy", first);
        var thumbnail = await Text("PageThumbnail", id, "&pageNum=2&isBack=false&isTN=true");
        Assert.StartsWith("<!DOCTYPE html>", thumbnail);
        Assert.Contains("Thomas Hardy", thumbnail);
        // The finished job reports "_2", two pages.
        Assert.Equal("_2", await Finished(id));
        Assert.Equal("2", await Text("PageIdToNumber", id, "&pageId=page2"));
        // A page id the finished job never exported, and a missing picture, come back as error boxes.
        var unknownPage = await Get("PageIdToNumber", id, "&pageId=page9").WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal("1", unknownPage.Headers.GetValues("error-message").Single());
        Assert.Contains("CUSTOMERS-2", await Text("Picture", id, "&picName=page2_2.svg"));
        // The missing picture's name appears in the error box, HTML-escaped.
        Assert.Contains("Tom&amp;Jerry.svg", await Text("Picture", id, "&picName=" + Uri.EscapeDataString("Tom&Jerry.svg")));
        Assert.Equal("true", await Text("PrintNotAborted", id));
        Assert.Equal("True", (await Get("CancelPrint", id, "&isDrillDown=false")).Headers.GetValues("Aborted").Single());

        // The row of Alfred Muller links to his orders; back returns to the customers' page 1.
        var drillDown = Regex.Match(first, "data-drilldown=\"([^\"]+)\"").Groups[1].Value;
        var orders = await (await Print(id, drillDown, true, "")).Content.ReadAsStringAsync();
        Assert.Contains("Orders of Alfred Muller", orders);
        Assert.Contains("Coffee", orders);
        Assert.DoesNotContain("Chocolate", orders);
        // After the drill-down, page 1 reports that the back button is enabled.
        Assert.Equal("True", (await Get("Page", id, "&pageNum=1&isBack=false")).Headers.GetValues("EnableBackButton").Single());
        // Going back restores page 1 of the two customer pages. The drill-down export folder,
        // named id + "_1", ends up empty or gone.
        var back = await Get("Page", id, "&pageNum=1&isBack=true");
        Assert.Equal("1", back.Headers.GetValues("CurrentPage").Single());
        Assert.Equal("2", back.Headers.GetValues("PageCount").Single());
        Assert.Contains("Ana Trujillo", await back.Content.ReadAsStringAsync());
        var drillDownFolder = Path.Combine(ExampleSetup.ExportPath, id + "_1");
        Assert.Empty(Directory.Exists(drillDownFolder) ? Directory.GetFiles(drillDownFolder, "*", SearchOption.AllDirectories) : []);

        Assert.Equal("true", await Text("PreventViewerPrintCacheExpiration", id));
        // After cleanup, the cache is no longer held and the instance answers 410 Gone.
        await Text("Cleanup", id);
        Assert.Equal("false", await Text("PreventViewerPrintCacheExpiration", id));
        Assert.Equal(HttpStatusCode.Gone, (await Get("Page", id, "&pageNum=1&isBack=false")).StatusCode);
    }

    [Fact]
    public async Task H2_ExportAndDownload()
    {
        var id = await Start();
        await Text("Page", id, "&pageNum=1&isBack=false");
        // A successful export answers with an empty body. The download is then served as
        // report.xml.
        Assert.Equal("", await Text("TriggerExport", id, "&target=xml"));
        var xml = await Get("Download", id, "&target=xml");
        Assert.Equal("report.xml", xml.Content.Headers.ContentDisposition.FileName);
        Assert.Contains("<Cell>Maria Larsson</Cell>", await xml.Content.ReadAsStringAsync());
        await Text("TriggerExport", id, "&target=pdf");
        Assert.StartsWith("%PDF", await (await Get("Download", id, "&target=pdf")).Content.ReadAsStringAsync());

        // A format that was not exported has no file: an error box instead of a download.
        var missing = await Get("Download", id, "&target=json");
        Assert.Equal("1", missing.Headers.GetValues("error-message").Single());

        // A viewer closed before its first page, or while it exports, is released; the export still answers.
        var hold = new SemaphoreSlim(0);
        var exporting = new SemaphoreSlim(0);
        var disposed = new SemaphoreSlim(0);
        var options = new Html5ViewerOptions
        {
            OnListLabelRequestDelegate = (sender, e) =>
            {
                ExampleSetup.OnHtml5ViewerListLabelRequest(sender, e);
                // Wait(0) succeeds only when a release is pending, so only the request after each
                // hold.Release() blocks. It signals exporting and then waits for a second release.
                if (hold.Wait(0))
                {
                    exporting.Release();
                    hold.Wait();
                }
            },
            OnDisposeCallback = () => disposed.Release()
        };
        // Cleaning up a viewer before its first page still disposes it.
        await Text("Cleanup", Html5ViewerController.CreateInstance(ExampleSetup.CustomersReport, options));
        Assert.True(await disposed.WaitAsync(10000));
        var closed = Html5ViewerController.CreateInstance(ExampleSetup.CustomersReport, options);
        // The first page is fetched before hold is released, so it is not blocked.
        await Text("Page", closed, "&pageNum=1&isBack=false");
        hold.Release();
        var export = Text("TriggerExport", closed, "&target=xml");
        Assert.True(await exporting.WaitAsync(10000));
        // Cleanup runs while the export is held inside the request handler. After the delay, the
        // export is let go; it still answers empty and the viewer is disposed.
        await Text("Cleanup", closed);
        await Task.Delay(500);
        hold.Release();
        Assert.Equal("", await export.WaitAsync(TimeSpan.FromSeconds(10)));
        Assert.True(await disposed.WaitAsync(10000));
    }

    [Fact]
    public async Task H3_ReportParameters()
    {
        var id = await Start();
        await Text("Page", id, "&pageNum=1&isBack=false");
        var form = await Text("InitReportParameters", id);
        Assert.Contains(">City</label>", form);
        Assert.Contains("<option value='Madrid'>Madrid</option>", form);
        Assert.DoesNotContain("[non-loaded resource", form);

        // The customers a city allows.
        var refreshed = await Get("RefreshReportParameter", id, $"&rpId={City}&selection=Berlin");
        Assert.Equal(City, refreshed.Headers.GetValues("rp-guid").Single());
        var customers = await refreshed.Content.ReadAsStringAsync();
        Assert.Contains("<option value='4'>Maria Larsson</option>", customers);
        Assert.DoesNotContain("Ana Trujillo", customers);

        // Berlin with an empty customer value prints only Berlin's customers on a single page,
        // "_1".
        var berlin = await (await Print(id, "undefined", false, $"{City}{{:}}Berlin{{-}}{Customer}{{:}}")).Content.ReadAsStringAsync();
        Assert.Contains("Maria Larsson", berlin);
        Assert.DoesNotContain("Ana Trujillo", berlin);
        Assert.Equal("_1", await Finished(id));

        // A city that is not among the choices comes back with the parameter's error text.
        var bad = await Print(id, "undefined", false, $"{City}{{:}}Paris{{-}}{Customer}{{:}}");
        Assert.Equal("1", bad.Headers.GetValues("error-message").Single());
        var box = await bad.Content.ReadAsStringAsync();
        Assert.Contains("City: Choose a city from the list.", box);
        Assert.DoesNotContain("[non-loaded resource", box);

        // A parameter string may end with the entry delimiter.
        var madrid = await (await Print(id, "undefined", false, $"{City}{{:}}Madrid{{-}}{Customer}{{:}}{{-}}")).Content.ReadAsStringAsync();
        Assert.Contains("Ana Trujillo", madrid);
    }

    [Fact]
    public async Task UnknownInstanceAndMissingEngine()
    {
        // Each of these actions answers 410 Gone for an unknown instance, while PageCount answers
        // "_0".
        foreach (var action in new[] { "Page", "CancelPrint", "TriggerExport", "Download", "InitReportParameters", "Picture" })
        {
            Assert.Equal(HttpStatusCode.Gone, (await Get(action, "unknown")).StatusCode);
        }
        Assert.Equal("_0", await Text("PageCount", "unknown"));

        // Without a request handler the viewer gets no engine.
        var error = Assert.Throws<ListLabelException>(() => Html5ViewerController.CreateInstance("Customers", new Html5ViewerOptions()));
        Assert.Equal("The OnListLabelRequest event must be handled", error.Message);
    }
}
