using evrilix.Reporting.Web.Tests.Support;
using Newtonsoft.Json.Linq;
using Xunit;
using Xunit.Abstractions;

namespace evrilix.Reporting.Web.Tests;

public class DesignerOutputTests : IClassFixture<ExampleHost>
{
    private readonly ExampleHost _host;
    private readonly ITestOutputHelper _out;

    public DesignerOutputTests(ExampleHost host, ITestOutputHelper output)
    {
        _host = host;
        _out = output;
    }

    private async Task Try(string label, Func<Task<object>> call)
    {
        try
        {
            var r = await call();
            string s = r?.ToString() ?? "null";
            _out.WriteLine("== " + label + ": " + (s.Length > 1500 ? s.Substring(0, 1500) : s));
        }
        catch (Exception ex)
        {
            string s = ex.Message;
            _out.WriteLine("!! " + label + ": " + (s.Length > 1500 ? s.Substring(0, 1500) : s));
        }
    }

    [Fact]
    public async Task Explore()
    {
        var c = await DesignerClient.StartAsync(_host);
        string id = await c.FindIdAsync("Customers");
        await Try("open", async () => await c.OpenAsync(id));
        await Try("open2", async () => await c.GetJsonAsync("LoadListLabelRepositoryProjectWithExpressionErrors", new { repositoryItemID = id, printerless = true }));
        await Try("errs", async () => await c.GetJsonAsync("GetExpressionErrorList"));
        await Try("list", async () => await c.GetJsonAsync("PrefetchObjects"));
        await Try("svgs", async () => await c.GetJsonAsync("GetSVGsForProject"));
        await Try("layout", async () => await c.GetJsonAsync("GetDesignSpaceLayout"));
        await Try("eval", async () => await c.PostJsonAsync("EvaluateExpressionFormulas", new JArray(
            new JObject { ["expression"] = "1+2", ["returnTypes"] = new JArray(1) },
            new JObject { ["expression"] = "Customers.Name", ["returnTypes"] = new JArray(3) },
            new JObject { ["expression"] = "\"a\" + \"b\"", ["returnTypes"] = new JArray(3) },
            new JObject { ["expression"] = "1 +", ["returnTypes"] = new JArray(3) }).ToString()));
        await Try("compare", async () => await c.PostJsonAsync("CompareFormulaExpressionAndReturnType",
            new JObject { ["expression"] = "1+2", ["returnTypes"] = new JArray(3) }.ToString()));
        await Try("const", async () => await c.GetJsonAsync("ExpressionIsConstant", new { expression = "1+2" }));
        await Try("const2", async () => await c.GetJsonAsync("ExpressionIsConstant", new { expression = "Customers.Name" }));
        await Try("type", async () => await c.GetJsonAsync("GetExpressionType", new { content = "Customers.Name" }));
        await Try("ret", async () => await c.GetJsonAsync("GetRetRepresentationCode"));
        await Try("methods", async () => await c.GetJsonAsync("GetFormulaMethods"));
        await Try("dates", async () => await c.PostJsonAsync("GetDateFormatDescriptions", new[] { "%d.%m.%Y", "%Y" }));
        await Try("numbers", async () => await c.PostJsonAsync("GetNumberFormatDescriptions", new[] { "#####.##", "###" }));
        await Try("ds", async () => await c.GetJsonAsync("GetDataSourceDataStructures"));
        await Try("ds2", async () => await c.GetJsonAsync("GetDataSourceDataStructures", new { tableToExpand = "Customers" }));
        await Try("delayed", async () => await c.GetJsonAsync("GetDelayedDataStructures"));
        await Try("rel", async () => await c.GetJsonAsync("GetFittingRelation", new { parentTableId = "Customers", childTableId = "Orders" }));
        await Try("targets", async () => await c.GetJsonAsync("GetDesignerExportTargets"));
    }
}
