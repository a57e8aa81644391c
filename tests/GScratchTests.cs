using evrilix.Reporting.Web.Tests.Support;
using Newtonsoft.Json.Linq;
using Xunit;
using Xunit.Abstractions;

namespace evrilix.Reporting.Web.Tests;

public class GScratchTests : IClassFixture<ExampleHost>
{
    private readonly ExampleHost _host;
    private readonly ITestOutputHelper _out;
    public GScratchTests(ExampleHost host, ITestOutputHelper o) { _host = host; _out = o; }

    [Fact]
    public async Task Scratch()
    {
        var c = await DesignerClient.StartAsync(_host);
        string id = await c.CreateProjectAsync("Fresh");
        _out.WriteLine("== open " + await c.OpenAsync(id));
        var r = await c.PostAsync("ExportAs", new JObject { ["exportTarget"] = "XML", ["pdfConformance"] = "" }.ToString());
        _out.WriteLine("== export " + (int)r.StatusCode + " " + (await r.Content.ReadAsStringAsync()));
        _out.WriteLine("== ret " + await c.GetJsonAsync("GetRetRepresentationCode"));
        _out.WriteLine("== vars " + (await c.GetJsonAsync("GetDelayedDataStructures")).ToString(Newtonsoft.Json.Formatting.None));
    }
}
