/*
 * Checks the designer's drawing, formula, data structure, export and preview endpoints over HTTP
 * on the "Customers" sample. OnCustomers reuses OnSample from the object tests and also hands each
 * test the prefetched objects, from which Id picks an object's InternalId by type. ChangeTitle
 * changes and moves the title in the session without saving, which the drawing and preview tests
 * use to tell the session's project from the stored one. Formula builds the expression and
 * return-type bodies the formula endpoints take. The last test swaps the static temp directory and
 * restores it in a finally block.
 */
using System.Net;
using System.Text;
using evrilix.Reporting.Web.Tests.Support;
using evrilix.Reporting.Web.WebReportDesigner.Server;
using Newtonsoft.Json.Linq;
using Xunit;

namespace evrilix.Reporting.Web.Tests;

/// <summary>
/// The designer's design space (D16), formulas (D17), data structure (D18) and export and preview (D20)
/// on the "Customers" sample, over HTTP through the example host.
/// </summary>
public class DesignerOutputTests : IClassFixture<ExampleHost>
{
    /// <summary>
    /// One ExampleHost per test class, shared by all its tests through IClassFixture.
    /// </summary>
    private readonly ExampleHost _host;

    public DesignerOutputTests(ExampleHost host)
    {
        _host = host;
    }

    /// <summary>Runs the steps on "Customers" opened in a new session (closed at the end), with its objects.</summary>
    private Task OnCustomers(Func<DesignerClient, string, JArray, Task> steps) =>
        DesignerObjectsTests.OnSample(_host, "Customers", async (c, id) => await steps(c, id, (JArray)await c.GetJsonAsync("PrefetchObjects")));

    /// <summary>
    /// First throws when no object has the given type, so a test fails early if the sample lacks
    /// that kind.
    /// </summary>
    private static string Id(JArray objects, string type) =>
        (string)objects.First(o => (string)o["ObjectTypeForPropertyGrid"] == type)["InternalId"];

    /// <summary>Changes the title's first paragraph and moves it, as the client does with UpdateObject (not saved).</summary>
    private static async Task ChangeTitle(DesignerClient c, string titleId, string contents)
    {
        var title = (JObject)await c.GetJsonAsync("GetObject", new { objectID = titleId });
        title["Paragraphs"][0]["Contents"] = contents;
        // Moves the title to Left 20000, which the redrawn SVG is checked for.
        title["Position"]["Left"] = "20000";
        await c.PostJsonAsync("UpdateObject", title.ToString(), new { forceSaveInvalidFormula = false });
    }

    /// <summary>
    /// The numbers are type codes: the tests pair 3 with string results, 1 with numbers and 4 with
    /// booleans, as the type-mismatch message confirms.
    /// </summary>
    private static JObject Formula(string expression, params int[] returnTypes) =>
        new() { ["expression"] = expression, ["returnTypes"] = new JArray(returnTypes) };

    [Fact]
    public Task D16_DesignSpaceDrawsTheObjectsFromPositionSizeAndText() => OnCustomers(async (c, id, objects) =>
    {
        string titleId = Id(objects, "ObjectText"), containerId = Id(objects, "ObjectReportContainer");

        var svgs = (JArray)await c.GetJsonAsync("GetSVGsForProject");
        // One SVG per object of the Customers project, four in all.
        Assert.Equal(4, svgs.Count);
        string title = (string)svgs.Single(s => (string)s["InternalID"] == titleId)["SVG"];
        Assert.StartsWith("<svg", title);
        Assert.Contains("x=\"10000\" y=\"10000\" width=\"190000\" height=\"10000\"", title);
        // The title text is a quoted string literal, so its quotes appear in the SVG as &quot;.
        Assert.Contains("&quot;Customers&quot;", title);

        await ChangeTitle(c, titleId, "\"Clients\"");
        // The redraw reflects the unsaved change from ChangeTitle: new left position and new text.
        string changed = (string)(await c.GetJsonAsync("GetSVGForObject", new { objectID = titleId, objectIsSubItem = false, resetSVGLayer = false }))["SVG"];
        Assert.Contains("x=\"20000\"", changed);
        Assert.Contains("&quot;Clients&quot;", changed);

        // The report container draws the table chosen as render layer: its lines with the fields' formulas.
        var container = (JObject)await c.GetJsonAsync("GetObject", new { objectID = containerId });
        var table = container["SubItems"][0];
        // The table sub item can be chosen as render layer; an unknown id returns false.
        Assert.True((bool)await c.GetJsonAsync("SetSVGRenderLayer", new { objectIsSubItem = true, objectID = (string)table["InternalId"] }));
        Assert.False((bool)await c.GetJsonAsync("SetSVGRenderLayer", new { objectIsSubItem = true, objectID = "unknown" }));
        var drawn = await c.GetJsonAsync("GetSVGForObject", new { objectID = containerId, objectIsSubItem = false, resetSVGLayer = false });
        // RenderIndex "0" matches the table being the container's first sub item.
        Assert.Equal("0", (string)drawn["RenderIndex"]);
        // The chosen table is drawn with its fields' formulas joined by " | ".
        Assert.Contains("Customers.CustomerID | Customers.Name | Customers.City", (string)drawn["SVG"]);

        var multiple = (JArray)await c.PostJsonAsync("GetMultipleSVGs", new JArray(
            new JObject { ["InternalID"] = titleId }, new JObject { ["InternalID"] = containerId, ["SubId"] = (string)table["InternalId"] },
            new JObject { ["InternalID"] = "deleted" }).ToString());
        // The unknown "deleted" id is skipped, and the container request with a SubId is answered
        // under the table's id.
        Assert.Equal(new[] { titleId, (string)table["InternalId"] }, multiple.Select(s => (string)s["InternalID"]));

        var fields = (JArray)await c.GetJsonAsync("GetTableFieldSVGsFromReportContainer", new { reportContainerId = containerId, subContainerId = "" });
        // An empty subContainerId still yields six field drawings for the container.
        Assert.Equal(6, fields.Count);
        // The second field of the first data line is the Name field, checked for its width and
        // formula text.
        string nameField = (string)table["Lines"]["Data"][0]["Fields"][1]["InternalId"];
        var field = await c.GetJsonAsync("GetTableFieldSVG", new { reportContainerId = containerId, tableFieldId = nameField });
        Assert.Contains("width=\"100000\"", (string)field["SVG"]);
        Assert.Contains(">Customers.Name<", (string)field["SVG"]);

        var layout = await c.GetJsonAsync("GetDesignSpaceLayout");
        Assert.Equal("PropertyLayoutBase", (string)layout["InternalObjectType"]);
    });

    /// <summary>
    /// All expressions are evaluated against the first Customers record of the example data.
    /// </summary>
    [Fact]
    public Task D17_FormulasAreEvaluatedAgainstTheExampleData() => OnCustomers(async (c, id, _) =>
    {
        var results = (JArray)await c.PostJsonAsync("EvaluateExpressionFormulas", new JArray(
            Formula("Customers.Name", 3), Formula("1+2", 1), Formula("\"City: \" + Customers.City + @City", 3),
            Formula("Customers.CustomerID > 1", 4), Formula("Fstr$(Customers.CustomerID * 2.5, \"#.##\")", 3)).ToString());
        // "1+2" gives "3"; CustomerID > 1 gives False and Fstr$ of CustomerID * 2.5 gives "2.50",
        // both matching a CustomerID of 1.
        Assert.Equal(new[] { "Alfred Muller", "3", "City: Berlin", "False", "2.50" }, results.Select(r => (string)r["FeedbackMessage"]));
        Assert.Equal(new[] { 3, 1, 3, 4, 3 }, results.Select(r => (int)r["ReturnTypes"][0]));
        // Only "1+2" counts as constant; every other formula reads a field.
        Assert.Equal(new[] { false, true, false, false, false }, results.Select(r => (bool)r["ExpressionIsConstant"]));
        Assert.Equal(3, (int)await c.GetJsonAsync("GetRetRepresentationCode"));
        // Concatenating two literals is constant, while Page() is not.
        Assert.True((bool)await c.GetJsonAsync("ExpressionIsConstant", new { expression = "\"a\" + \"b\"" }));
        Assert.False((bool)await c.GetJsonAsync("ExpressionIsConstant", new { expression = "Page()" }));
        Assert.Equal(2, (int)await c.GetJsonAsync("GetExpressionType", new { content = "Now()" }));

        // A formula of the wrong type names the expected and the found type.
        var compared = await c.PostJsonAsync("CompareFormulaExpressionAndReturnType", Formula("Customers.CustomerID", 3, 4).ToString());
        Assert.True((bool)compared["InvalidExpression"]);
        Assert.Equal("One of these types is expected: String, Boolean, but the expression has the type Number", (string)compared["FeedbackMessage"]);
        Assert.False((bool)(await c.PostJsonAsync("CompareFormulaExpressionAndReturnType", Formula("Customers.Name", 3).ToString()))["InvalidExpression"]);

        var methods = (JArray)await c.GetJsonAsync("GetFormulaMethods");
        var fstr = methods.Single(m => (string)m["FunctionName"] == "Fstr$");
        // ParametersInfo lists the parameter names in call order.
        Assert.Equal(new[] { "Value", "Format" }, fstr["ParametersInfo"].Select(p => (string)p));
        Assert.Equal(3, (int)fstr["FunctionInfo"]["ReturnType"]);
        var now = DateTime.Now;
        // The expected values come from the test's clock; the quoted '/' keeps a literal slash
        // instead of the culture's date separator.
        Assert.Equal(new[] { now.Year.ToString(), now.ToString("MM'/'yy") },
            (await c.PostJsonAsync("GetDateFormatDescriptions", new[] { "%Y", "%m/%y" })).Select(t => (string)t));
        // Each format string is applied to a sample value, so "####.#" keeps one decimal and
        // "####" none.
        Assert.Equal(new[] { "3145.2", "3145" }, (await c.PostJsonAsync("GetNumberFormatDescriptions", new[] { "####.#", "####" })).Select(t => (string)t));
    });

    [Fact]
    public Task D17_InvalidFormulasGiveTheirErrorText() => OnCustomers(async (c, id, _) =>
    {
        // Each of the five is invalid for a different reason, including a function the engine does
        // not know and a division by zero.
        var results = (JArray)await c.PostJsonAsync("EvaluateExpressionFormulas", new JArray(
            Formula("1 +", 1), Formula("Customers.Nope", 3), Formula("\"open", 3), Formula("Lower$(\"A\")", 3), Formula("1/0", 1)).ToString());
        Assert.All(results, r => Assert.True((bool)r["InvalidExpression"]));
        // Messages have the form "Error in expression '...': reason"; splitting at "': " keeps
        // only the reason.
        Assert.Equal(new[] { "Unexpected end of expression.", "Unknown identifier 'Customers.Nope'.", "Unclosed string.",
            "Unknown function 'Lower$'.", "Division by zero." }, results.Select(r => ((string)r["FeedbackMessage"]).Split("': ")[1]));

        var compared = await c.PostJsonAsync("CompareFormulaExpressionAndReturnType", Formula("Customers.", 3).ToString());
        Assert.Equal("Error in expression 'Customers.': Unknown identifier 'Customers.'.", (string)compared["FeedbackMessage"]);
        // An unclosed parenthesis gives type 0 here, and the same text is reported as constant.
        Assert.Equal(0, (int)await c.GetJsonAsync("GetExpressionType", new { content = "(1" }));
        Assert.True((bool)await c.GetJsonAsync("ExpressionIsConstant", new { expression = "(1" }));
    });

    [Fact]
    public Task D18_DataStructureShowsTheExampleTablesFieldsAndRelations() => OnCustomers(async (c, id, _) =>
    {
        var tables = (JArray)await c.GetJsonAsync("GetDataSourceDataStructures");
        // Three entries, of which only the Customers table can be expanded.
        Assert.Equal(new[] { "Expression", "Customers", "Orders" }, tables.Select(t => (string)t["TableName"]));
        Assert.Equal(new[] { false, true, false }, tables.Select(t => (bool)t["Expandable"]));
        var children = await c.GetJsonAsync("GetDataSourceDataStructures", new { tableToExpand = "Customers" });
        // Expanding Customers shows one child, Orders, reached through the relation
        // Customers2Orders.
        Assert.Equal("Orders/Customers2Orders", (string)children.Single()["TableName"] + "/" + children.Single()["RelationName"]);

        var tree = await c.GetJsonAsync("GetDelayedDataStructures");
        // The delayed tree is walked level by level: each call takes the Guid of a node and
        // returns its fields and relations.
        var customers = tree["Fields"].Single();
        Assert.Equal("Customers", (string)customers["OrgTableName"]);
        var level = (await c.GetJsonAsync("GetDelayedDataStructures", new { currentGuid = (string)customers["Guid"] }))["Fields"].Single();
        // Each field is checked as column name and type code, so 1 for the ID and 3 for the text
        // columns.
        Assert.Equal(new[] { "Customers.CustomerID:1", "Customers.Name:3", "Customers.City:3" }, level["Children"].Select(f => f["ColumnName"] + ":" + f["Type"]));
        var orders = level["Relations"].Single();
        Assert.Equal("Orders", (string)orders["OrgTableName"]);
        var orderFields = (await c.GetJsonAsync("GetDelayedDataStructures", new { currentGuid = (string)orders["Guid"] }))["Fields"].Single()["Children"];
        // Fields of the related table carry the relation path, as in Customers.Orders.Amount.
        Assert.Contains("Customers.Orders.Amount:1", orderFields.Select(f => f["ColumnName"] + ":" + f["Type"]));

        Assert.Equal("Customers2Orders", (string)await c.GetJsonAsync("GetFittingRelation", new { parentTableId = "Customers", childTableId = "Orders" }));
        // A relation is found only from parent to child; the reverse gives an empty string.
        Assert.Equal("", (string)await c.GetJsonAsync("GetFittingRelation", new { parentTableId = "Orders", childTableId = "Customers" }));
    });

    [Fact]
    public Task D20_ListedTargetsExportTheOpenProjectWithTheExampleData() => OnCustomers(async (c, id, _) =>
    {
        var targets = (JArray)await c.GetJsonAsync("GetDesignerExportTargets");
        // Only PDF and XML are listed as export targets.
        Assert.Equal(new[] { "PDF", "XML" }, targets.Select(t => (string)t["Target"]));

        foreach (string target in new[] { "PDF", "XML" })
        {
            var response = await c.PostAsync("ExportAs", new JObject { ["exportTarget"] = target, ["pdfConformance"] = "" }.ToString());
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // The X-Filename header holds the UTF-8 file name as Base64, here the project name
            // plus the lowercase target.
            string name = Encoding.UTF8.GetString(Convert.FromBase64String(response.Headers.GetValues("X-Filename").Single()));
            Assert.Equal("Customers." + target.ToLowerInvariant(), name);
            // Latin1 maps every byte to a character, so the PDF bytes can be searched for the
            // example data's text as well as the XML.
            Assert.Contains("Thomas Hardy", Encoding.Latin1.GetString(await response.Content.ReadAsByteArrayAsync()));
        }

        // An unknown target, sent without pdfConformance, answers 500 with the target named in the
        // body.
        var unknown = await c.PostAsync("ExportAs", new JObject { ["exportTarget"] = "DOC" }.ToString());
        Assert.Equal(HttpStatusCode.InternalServerError, unknown.StatusCode);
        Assert.Contains("DOC is an unknown export target", await unknown.Content.ReadAsStringAsync());
    });

    [Fact]
    public Task D20_PreviewOnTheDesignerRoutePrintsTheUnsavedProject() => OnCustomers(async (c, id, objects) =>
    {
        // The title now holds a formula with the city, and the change is not saved.
        await ChangeTitle(c, Id(objects, "ObjectText"), "\"Clients of \" + Customers.City");

        // A separate client with no designer cookies, as a viewer page would use.
        var viewer = _host.CreateClient();
        string html = await viewer.GetStringAsync(DesignerClient.Url("GetViewer", new { repositoryId = id, instanceId = c.InstanceId, authType = "", authToken = "" }));
        Assert.Contains("backendUrl='/WebReportDesigner/'", html);
        Assert.Contains(c.InstanceId, html);

        // customData passes the designer's instance id, so the preview prints the session's
        // unsaved project.
        var init = JObject.Parse(await viewer.GetStringAsync(DesignerClient.Url("InitWRV", new { projectName = id, customData = c.InstanceId })));
        string page = (string)JObject.Parse(await viewer.GetStringAsync(
            DesignerClient.Url("Page", new { instanceId = (string)init["InstanceID"], pageNum = 1, isBack = false })))["PageHtml"];
        // The title formula is evaluated with the first record's city, Berlin.
        Assert.Contains("Clients of Berlin", page);
        Assert.Contains("Alfred Muller", page);

        // The repository still holds the saved project: the plain viewer prints its title.
        var plain = new ViewerClient(_host.CreateClient());
        await plain.Start(id);
        Assert.DoesNotContain("Clients of", await plain.Page(1));
    });

    [Fact]
    public Task D20_PreviewPagesOutliveAnExportInANewTempDirectory() => OnCustomers(async (c, id, _) =>
    {
        // TempDirectory is static and shared by everything on the host, so its value is saved and
        // restored in the finally block.
        string temp = WebReportDesignerConfig.TempDirectory;
        WebReportDesignerConfig.TempDirectory = Path.Combine(_host.RepositoryFolder, "temp");
        try
        {
            var viewer = _host.CreateClient();
            var init = JObject.Parse(await viewer.GetStringAsync(DesignerClient.Url("InitWRV", new { projectName = id, customData = c.InstanceId })));
            string page = DesignerClient.Url("Page", new { instanceId = (string)init["InstanceID"], pageNum = 1, isBack = false });
            // The first page is read once before the export to check it renders.
            Assert.Contains("Alfred Muller", (string)JObject.Parse(await viewer.GetStringAsync(page))["PageHtml"]);
            Assert.Equal(HttpStatusCode.OK, (await c.PostAsync("ExportAs", new JObject { ["exportTarget"] = "XML", ["pdfConformance"] = "" }.ToString())).StatusCode);
            // Read again after the export in the new temp directory, the same page still renders.
            Assert.Contains("Alfred Muller", (string)JObject.Parse(await viewer.GetStringAsync(page))["PageHtml"]);
        }
        finally
        {
            WebReportDesignerConfig.TempDirectory = temp;
        }
    });
}
