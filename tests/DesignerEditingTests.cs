/*
 * Runs the browser designer's editing operations over HTTP against a running example host and
 * reads the results back through the same API. Most tests first create and open a fresh project
 * through OpenNewAsync, so object counts and default names such as @Parameter1 or Region names
 * start from a known empty state. The formatter test instead opens the shared "Orders" sample. The
 * decimal-comma test temporarily rewrites a definitions file next to the test binaries and changes
 * the process-wide culture, and it restores both in a finally block. The helpers create an object
 * in a fixed rectangle and look up an entry in a JSON list by key and value.
 */
using evrilix.Reporting.Web.Tests.Support;
using Newtonsoft.Json.Linq;
using Xunit;

namespace evrilix.Reporting.Web.Tests;

/// <summary>
/// The browser designer's editing jobs over an open project (D9–D15, D19) through the example host:
/// each test changes the project over HTTP and reads the project's state back.
/// </summary>
public class DesignerEditingTests : IClassFixture<ExampleHost>
{
    private readonly ExampleHost _host;

    public DesignerEditingTests(ExampleHost host)
    {
        _host = host;
    }

    /// <summary>A session with a new project of that name (2 list, 1 label, 3 card) opened.</summary>
    private async Task<DesignerClient> OpenNewAsync(string name, int projectType = 2)
    {
        // Starts a new client session on the shared host, then creates the project and opens it by
        // the id that creation returns; projectType is passed through unchanged.
        var designer = await DesignerClient.StartAsync(_host);
        await designer.OpenAsync(await designer.CreateProjectAsync(name, projectType));
        return designer;
    }

    /// <summary>
    /// Creates an object of the given type at a fixed position and size; the object type travels as
    /// a separate parameter next to the JSON rectangle body.
    /// </summary>
    private static async Task<JObject> NewObjectAsync(DesignerClient designer, string objectType) =>
        (JObject)await designer.PostJsonAsync("CreateNewObject", new JObject { ["Left"] = "10000", ["Top"] = "10000", ["Width"] = "50000", ["Height"] = "20000" }.ToString(), new { objectType });

    /// <summary>
    /// Returns the first entry whose key equals the value; Enumerable.First throws
    /// InvalidOperationException when there is none, which makes the test fail.
    /// </summary>
    private static JObject Find(JToken list, string key, string value) => (JObject)list.First(t => (string)t[key] == value);

    [Fact]
    public async Task ReportParametersAreAddedRenamedPastedUpdatedAndRemoved()
    {
        var d = await OpenNewAsync("F-Parameters");
        // The first default parameter of a fresh project is named "@Parameter1".
        var first = (JObject)await d.GetJsonAsync("AddDefaultReportParameter");
        string firstId = (string)first["InternalId"];
        Assert.Equal("@Parameter1", (string)first["Identifier"]);

        first["Identifier"] = "@Country";
        // Renaming also derives the Prompt from the identifier, turning "@Country" into the quoted
        // text "Country".
        var renamed = await d.PostJsonAsync("ValidateAndSetReportParameterIdentifier", first, new { propertyToUpdate = "Identifier", reportParameterId = firstId });
        Assert.Equal("@Country", (string)renamed["Identifier"]);
        Assert.Equal("\"Country\"", (string)renamed["Prompt"]);

        // A duplicate or malformed identifier is refused and the parameter keeps its own.
        var second = (JObject)await d.GetJsonAsync("AddDefaultReportParameter");
        // Each of these is refused: "@country" matches the existing identifier except for case,
        // "Country" lacks the leading @, and "@1st" starts with a digit.
        foreach (string refused in new[] { "@country", "Country", "@1st" })
        {
            second["Identifier"] = refused;
            var answer = await d.PostAsync("ValidateAndSetReportParameterIdentifier", second, new { propertyToUpdate = "Identifier", reportParameterId = (string)second["InternalId"] });
            // A refused identifier gives a reply whose body is the literal text null rather than
            // an error status, so the raw body is read instead of parsed.
            Assert.Equal("null", await answer.Content.ReadAsStringAsync());
        }
        // The second parameter kept "@Parameter1", because that name became free again once the
        // first parameter was renamed.
        Assert.Equal(new[] { "@Country", "@Parameter1" }, (await d.GetJsonAsync("GetReportParameters")).Select(p => (string)p["Identifier"]));

        // Pasting a parameter gives the copy the next free default identifier, "@Parameter2", and
        // keeps the source's Prompt.
        var pasted = await d.PostJsonAsync("PasteNewReportparameter", renamed);
        Assert.Equal("@Parameter2", (string)pasted["Identifier"]);
        Assert.Equal("\"Country\"", (string)pasted["Prompt"]);

        renamed["Prompt"] = "\"Land\"";
        renamed["CurrentContents"] = "Spain";
        await d.PostJsonAsync("UpdateReportParameter", renamed, new { forceSaveInvalidFormula = false });
        // The updated parameter is read back by its identifier, not by its internal id.
        var read = await d.GetJsonAsync("GetUpdatedReportParameter", new { reportParameterIdentifier = "@Country" });
        Assert.Equal("\"Land\"", (string)read["Prompt"]);
        Assert.Equal("Spain", (string)read["CurrentContents"]);

        renamed["Prompt"] = "\"Country of delivery\"";
        // Fetching the property-grid definition with a changed Prompt also stores that change, as
        // the GetReportParameters read below shows.
        var grid = await d.PostJsonAsync("FetchUpdatedReportParameterPropertyGridDefinition", renamed, new { propertyToUpdate = "Prompt", reportParameterId = firstId, forceSaveInvalidFormula = false });
        Assert.Equal(firstId, (string)grid["ItemID"]);
        Assert.Contains(grid["Groups"].SelectMany(g => g["Items"]), i => (string)i["PropertyName"] == "Prompt");
        Assert.Equal("\"Country of delivery\"", (string)(await d.GetJsonAsync("GetReportParameters"))[0]["Prompt"]);

        Assert.True((bool)await d.GetJsonAsync("RemoveReportParameter", new { reportParameterId = (string)second["InternalId"] }));
        // A second removal of the same id returns false, so deleting something already gone is
        // reported.
        Assert.False((bool)await d.GetJsonAsync("RemoveReportParameter", new { reportParameterId = (string)second["InternalId"] }));
        var all = (JArray)await d.GetJsonAsync("GetReportParameters");
        Assert.Equal(new[] { "@Country", "@Parameter2" }, all.Select(p => (string)p["Identifier"]));

        // UpdateReportParameters replaces the whole list by the one sent.
        all.RemoveAt(0);
        var replaced = await d.PostJsonAsync("UpdateReportParameters", all);
        Assert.Equal("@Parameter2", (string)replaced.Single()["Identifier"]);
    }

    [Fact]
    public async Task SumAndUserVariablesAreAddedPastedUpdatedAndRemoved()
    {
        var d = await OpenNewAsync("F-Variables");
        foreach (string kind in new[] { "Sum", "User" })
        {
            // Endpoint names are built from the kind, so this loop runs the same sequence for sum
            // and user variables.
            var added = (JObject)await d.GetJsonAsync($"AddDefault{kind}Variable");
            // Variables are numbered with two digits ("@Sum01", "@Variable01"), unlike the single
            // digit used for report parameters.
            string prefix = kind == "Sum" ? "@Sum" : "@Variable";
            Assert.Equal(prefix + "01", (string)added["Name"]);

            added["Contents"] = "Customers.CustomerID";
            // Posting a one-element list replaces the variables of that kind; the reply is the
            // resulting list.
            var list = await d.PostJsonAsync($"Update{kind}Variables", new JArray(added));
            Assert.Equal("Customers.CustomerID", (string)list.Single()["Contents"]);

            // cutFlag = false makes a copy that takes the next number ("02") and keeps the
            // contents.
            var copy = await d.PostJsonAsync($"PasteNew{kind}Variable", list[0], new { cutFlag = false });
            Assert.Equal(prefix + "02", (string)copy["Name"]);
            Assert.Equal("Customers.CustomerID", (string)copy["Contents"]);

            // Removal identifies the variable by the posted object; the repeat returns false,
            // leaving only the copy.
            Assert.True((bool)await d.PostJsonAsync($"Remove{kind}Variable", list[0]));
            Assert.False((bool)await d.PostJsonAsync($"Remove{kind}Variable", list[0]));
            Assert.Equal(new[] { prefix + "02" }, (await d.GetJsonAsync($"Get{kind}Variables")).Select(v => (string)v["Name"]));
        }
    }

    [Fact]
    public async Task ParagraphsOfATextObjectAreAddedModifiedPastedAndRemoved()
    {
        var d = await OpenNewAsync("F-Texts");
        string textId = (string)(await NewObjectAsync(d, "ObjectText"))["InternalId"];
        // The paragraph contents are a formula, so a literal text has to be sent with its quotes.
        var hello = (JObject)await d.GetJsonAsync("AddNewParagraph", new { objectID = textId, paragraphContent = "\"Hello\"" });
        Assert.Equal("\"Hello\"", (string)hello["Contents"]);
        // An invalid formula is dropped: the paragraph is added empty.
        Assert.Equal("", (string)(await d.GetJsonAsync("AddNewParagraph", new { objectID = textId, paragraphContent = "Customers.Nothing" }))["Contents"]);

        hello["Contents"] = "\"Dear \" + Customers.Name";
        // The posted paragraph is matched to the stored one by its InternalId, so only its
        // contents change.
        var text = await d.PostJsonAsync("ModifyParagraph", hello, new { objectID = textId, forceSaveInvalidFormula = false });
        Assert.Equal("\"Dear \" + Customers.Name", (string)text["Paragraphs"][0]["Contents"]);

        // overwriteInternalId = false gives the pasted paragraph a new id; it is appended as the
        // third paragraph.
        text = await d.PostJsonAsync("PasteParagraph", hello, new { objectID = textId, overwriteInternalId = false, forceSaveInvalidFormula = true });
        var paragraphs = (JArray)text["Paragraphs"];
        Assert.Equal(3, paragraphs.Count);
        Assert.NotEqual((string)hello["InternalId"], (string)paragraphs[2]["InternalId"]);

        // Removing index 1, the empty paragraph, leaves the modified original and its pasted copy
        // with equal contents.
        text = await d.GetJsonAsync("RemoveParagraph", new { objectID = textId, paragraphID = (string)paragraphs[1]["InternalId"] });
        Assert.Equal(new[] { "\"Dear \" + Customers.Name", "\"Dear \" + Customers.Name" }, text["Paragraphs"].Select(p => (string)p["Contents"]));

        // Creates one text object with one paragraph per dropped column path, placed at the given
        // rectangle.
        var created = await d.PostJsonAsync("CreateTextObjectWithParagraphs", new JObject
        {
            ["contents"] = new JArray("Customers.Name", "Customers.City"),
            ["position"] = new JObject { ["Left"] = "1000", ["Top"] = "2000", ["Width"] = "30000", ["Height"] = "8000" },
        }.ToString());
        var read = await d.GetJsonAsync("GetObject", new { objectID = (string)created["InternalId"] });
        Assert.Equal(new[] { "Customers.Name", "Customers.City" }, read["Paragraphs"].Select(p => (string)p["Contents"]));
        Assert.Equal("30000", (string)read["Position"]["Width"]);
    }

    [Fact]
    public async Task ConditionalAndOutputFormattersOfATableFieldChange()
    {
        var d = await DesignerClient.StartAsync(_host);
        await d.OpenByNameAsync("Orders");
        var container = Find(await d.GetJsonAsync("GetObjectList"), "Name", "OrderTable");
        string rc = (string)container["InternalId"];
        // Takes field 1 of the first data line of the sample's order table; its conditional and
        // output formatters are edited below.
        var field = (JObject)(await d.GetJsonAsync("GetObject", new { objectID = rc }))["SubItems"][0]["Lines"]["Data"][0]["Fields"][1];
        string fieldId = (string)field["InternalId"];
        // The same pair of ids is reused as the extra parameters for pasting and removing
        // formatter items.
        var ids = new { mainObjectId = rc, subObjectId = fieldId };

        var berlin = (JObject)await d.GetJsonAsync("AddNewConditionalFormatterItem", new { mainObjectId = rc, subObjectId = fieldId, condition = "Customers.City = \"Berlin\"" });
        // The pasted formatter item keeps the condition but gets a new id, so the two can be told
        // apart when one is removed.
        var pasted = await d.PostJsonAsync("PasteNewConditionalFormatterItem", berlin, ids);
        Assert.Equal((string)berlin["Condition"], (string)pasted["Condition"]);
        Assert.NotEqual((string)berlin["InternalId"], (string)pasted["InternalId"]);
        var item = await d.GetJsonAsync("FetchUpdatedConditionalFormatterPropertyGridItem",
            new { propertyToUpdate = "ConditionalFormatter", mainObjectId = rc, subObjectId = fieldId, conditionalFormatterId = (string)berlin["InternalId"], objectType = "Object" });
        Assert.Equal("ConditionalFormatter", (string)item["PropertyName"]);
        Assert.Contains(item["Children"], c => (string)c["PropertyName"] == "Condition");
        // Removal takes the list of items to delete; after removing the original, only the pasted
        // item's id remains on the field.
        Assert.True((bool)await d.PostJsonAsync("RemoveLocalConditionalFormatterItems", new JArray(berlin), ids));
        var formatters = (await d.GetJsonAsync("GetObject", new { objectID = rc }))["SubItems"][0]["Lines"]["Data"][0]["Fields"][1]["ConditionalFormatter"];
        Assert.Equal(new[] { (string)pasted["InternalId"] }, formatters.Select(f => (string)f["InternalId"]));

        var ofIds = new { mainItemId = rc, subItemId = fieldId, objectType = "Object" };
        var formatter = (JObject)await d.GetJsonAsync("GetUpdatedOutputFormatter", ofIds);
        // A field's output formatter starts with FormatterType "0".
        Assert.Equal("0", (string)formatter["FormatterType"]);
        formatter["FormatterType"] = "2";
        Assert.Equal("2", (string)(await d.PostJsonAsync("SetOutputFormatterPropertyAndGetDomItem", formatter, ofIds))["FormatterType"]);
        formatter["FormatterType"] = "3";
        // Fetching the grid item with type "3" also stores it, as the GetUpdatedOutputFormatter
        // read afterwards confirms.
        var grid = await d.PostJsonAsync("FetchUpdatedOututFormatterPropertyGridItem", formatter,
            new { mainItemId = rc, subItemId = fieldId, propertyToUpdate = "OutputFormatter", outputFormatterId = (string)formatter["InternalId"], objectType = "Object" });
        Assert.Equal("OutputFormatter", (string)grid["PropertyName"]);
        Assert.Equal("3", (string)(await d.GetJsonAsync("GetUpdatedOutputFormatter", ofIds))["FormatterType"]);
    }

    [Fact]
    public async Task BarcodeChartGaugeDataGraphicAndDrawingObjectsAreEdited()
    {
        var d = await OpenNewAsync("F-Special");
        var rect = new JObject { ["Left"] = "1000", ["Top"] = "1000", ["Width"] = "40000", ["Height"] = "20000" };
        string barcode = (string)(await NewObjectAsync(d, "ObjectBarcode"))["InternalId"];
        // Changing the barcode type replaces the source object; its $type is an assembly-qualified
        // name, so only the prefix up to the comma is checked.
        var source = await d.GetJsonAsync("UpdateBarcodeType", new { internalId = barcode, newBarcodeType = "PremiumAddress" });
        Assert.StartsWith("evrilix.Reporting.Dom.PropertyPremiumAddressBarcodeSource,", (string)source["$type"]);
        var grid = await d.GetJsonAsync("GetBarcodeSourcePropertyGridDefinition", new { internalId = barcode, isSubItem = false, barcodeSourceType = "PremiumAddress" });
        // The grid definition describes the source's "PremiumAdress" sub-object, so its ItemID
        // equals that object's id.
        Assert.Equal((string)source["PremiumAdress"]["InternalId"], (string)grid["ItemID"]);

        source = await d.GetJsonAsync("UpdateBarcodeFormula", new { internalId = barcode, newBarcodeFormula = "Customers.Name", forceSaveInvalidFormula = false });
        // Setting a formula switches the source Mode to "1" and stores the formula text.
        Assert.Equal(("1", "Customers.Name"), ((string)source["Mode"], (string)source["Formula"]));

        // Builds the earlier plain barcode source by renaming the type in the current $type, so
        // the assembly part stays valid for the binder.
        var initial = new JObject { ["$type"] = ((string)source["$type"]).Replace("PremiumAddressBarcodeSource", "BarcodeSource"), ["Mode"] = "1", ["Formula"] = "Customers.City", ["BarcodeType"] = "Column" };
        Assert.True((bool)await d.PostJsonAsync("RevertBarcodeSource", initial, new { internalId = barcode, forceSaveInvalidFormula = false }));
        source = (await d.GetJsonAsync("GetObject", new { objectID = barcode }))["Source"];
        // After the revert the barcode holds the formula from the posted source, and its
        // BarcodeType is read back as an integer.
        Assert.Equal(("Customers.City", 0), ((string)source["Formula"], (int)source["BarcodeType"]));

        var dropped = new JObject { ["contents"] = new JArray("Customers.CustomerID"), ["position"] = rect };
        // Dropping a column creates a barcode whose source formula is that column.
        Assert.Equal("Customers.CustomerID", (string)(await d.PostJsonAsync("CreateNewBarcodeObjectFromDataStructure", dropped.ToString()))["Source"]["Formula"]);
        dropped["contents"] = new JArray("Customers.Picture");
        // The same drop model with a picture column creates a drawing object whose source has Mode
        // "2" and names the column as its Variable.
        var drawing = await d.PostJsonAsync("CreateNewDrawingObjectFromDataStructure", dropped.ToString());
        Assert.Equal(("2", "Customers.Picture"), ((string)drawing["Source"]["Mode"], (string)drawing["Source"]["Variable"]));

        var chart = await d.PostJsonAsync("CreateNewChart", rect, new { chartCreationType = "CircleDonut" });
        // Creating a chart with the CircleDonut preset gives a pie-chart engine, which the next
        // call replaces by a horizontal clustered bar chart.
        Assert.Equal("PieChart", (string)chart["Definition"]["ChartEngine"]["ChartType"]);
        await d.GetJsonAsync("UpdateChartEngine", new { chartId = (string)chart["InternalId"], isTableField = false, chartType = "BarChartHorizontalClustered" });
        Assert.Equal("BarChartHorizontalClustered", (string)(await d.GetJsonAsync("GetObject", new { objectID = (string)chart["InternalId"] }))["Definition"]["ChartEngine"]["ChartType"]);

        string gauge = (string)(await NewObjectAsync(d, "ObjectGauge"))["InternalId"];
        await d.GetJsonAsync("AddSignalItem", new { gaugeId = gauge });
        await d.GetJsonAsync("AddLabelItem", new { gaugeId = gauge });
        // After two signal items and one label item, the reply's first signal is removed; exactly
        // one signal and the one label must remain.
        var g = await d.GetJsonAsync("AddSignalItem", new { gaugeId = gauge });
        string signal = (string)g["Definition"]["SignalRanges"]["List"]["Items"][0]["InternalId"];
        g = await d.GetJsonAsync("RemoveSignalItem", new { gaugeId = gauge, signalItemId = signal });
        Assert.Single(g["Definition"]["SignalRanges"]["List"]["Items"]);
        Assert.Single(g["Definition"]["Labels"]["List"]["Items"]);

        string graphic = (string)(await NewObjectAsync(d, "ObjectDataGraphic"))["InternalId"];
        await d.GetJsonAsync("AddIconRangeItem", new { dataGraphicId = graphic });
        // One icon range and one color range are added; removing the color range must leave the
        // icon range untouched.
        var dg = await d.GetJsonAsync("AddColorRangeItem", new { dataGraphicId = graphic });
        string color = (string)dg["Definition"]["Bar"]["ColorRanges"]["List"]["Items"][0]["InternalId"];
        dg = await d.GetJsonAsync("RemoveColorRangeItem", new { dataGraphicId = graphic, colorRangeItemId = color });
        Assert.Empty(dg["Definition"]["Bar"]["ColorRanges"]["List"]["Items"]);
        Assert.Single(dg["Definition"]["Icon"]["IconRanges"]["List"]["Items"]);
    }

    [Fact]
    public async Task ProjectSettingsParametersIdentifiersAndRulerGuidesChange()
    {
        var d = await OpenNewAsync("F-Settings");
        var project = await d.GetJsonAsync("GetProjectObject");
        // Find returns the JObject inside project["Parameters"], so this edit also travels with
        // the whole parameter list posted below.
        var scheme = Find(project["Parameters"], "Name", "LL.DesignScheme");
        scheme["Contents"] = "\"Blue\"";
        Assert.True((bool)await d.PostJsonAsync("UpdateProjectParameter", scheme));
        var description = Find(project["Parameters"], "Name", "LL.ProjectDescription");
        description["Contents"] = "\"Customer list\"";
        // The full parameter list is posted, carrying both the scheme change and the new
        // description.
        Assert.True((bool)await d.PostJsonAsync("UpdateProjectObject", project["Parameters"]));
        var parameters = (await d.GetJsonAsync("GetProjectObject"))["Parameters"];
        Assert.Equal("\"Blue\"", (string)Find(parameters, "Name", "LL.DesignScheme")["Contents"]);
        Assert.Equal("\"Customer list\"", (string)Find(parameters, "Name", "LL.ProjectDescription")["Contents"]);
        // The design-scheme list offers "Blue" as a quoted formula value; its display name starts
        // with "Blue|".
        Assert.Contains(await d.GetJsonAsync("GetDesignSchemes"), s => (string)s["InternalValue"] == "\"Blue\"" && ((string)s["DisplayName"]).StartsWith("Blue|"));

        var options = await d.GetJsonAsync("GetProjectOptions");
        ((JObject)options).Remove("$type"); // the designer's binder takes "$type" only of the engine's types
        // Two separate updates are sent to show that the second one keeps the first one's Decimals
        // change.
        options["Decimals"] = "3";
        Assert.True((bool)await d.PostJsonAsync("UpdateProjectOptions", options));
        options["DefaultFont"]["Color"] = "#0000FF";
        Assert.True((bool)await d.PostJsonAsync("UpdateProjectOptions", options));
        options = await d.GetJsonAsync("GetProjectOptions");
        // The colour string "#0000FF" is read back as the number 255.
        Assert.Equal(("3", "255"), ((string)options["Decimals"], (string)options["DefaultFont"]["Color"]));

        await d.GetJsonAsync("AddDefaultSumVariable");
        await d.GetJsonAsync("AddDefaultUserVariable");
        await d.GetJsonAsync("AddDefaultReportParameter");
        var identifiers = await d.GetJsonAsync("GetIdentifiersInProject");
        // Identifiers come back in the order sum variable, user variable, report parameter, each
        // with its fresh default name.
        Assert.Equal(new[] { "@Sum01", "@Variable01", "@Parameter1" }, identifiers.Select(i => (string)i["Id"]));

        var guide = new JObject { ["CatchRangePixels"] = 5, ["Locked"] = true, ["Position"] = 25000 };
        // The request lists are named VerticalList and HorizontalList, while the reply names them
        // Vertical and Horizontal; the same guide object fills one vertical and two horizontal
        // entries.
        var guides = await d.PostJsonAsync("UpdateAllRulerGuides", new JObject { ["VerticalList"] = new JArray(guide), ["HorizontalList"] = new JArray(guide, guide) });
        Assert.Equal((1, 2), (guides["Vertical"].Count(), guides["Horizontal"].Count()));
        guide["Position"] = 40000;
        // useVertical = true makes the posted list replace only the vertical guides.
        await d.PostJsonAsync("UpdateRulerGuides", new JArray(guide), new { useVertical = true });
        var layout = (await d.GetJsonAsync("GetProjectOptions"))["Layout"];
        // SelectTokens("..Position").Single() fails unless exactly one Position is found at any
        // depth, so this proves the vertical list now holds a single guide at 40000.
        Assert.Equal(40000, (int)layout["RulerGuides"]["Vertical"].SelectTokens("..Position").Single());
        // Copying the vertical list over the horizontal one and posting the whole RulerGuides
        // object replaces the two horizontal guides by one.
        layout["RulerGuides"]["Horizontal"] = layout["RulerGuides"]["Vertical"];
        Assert.True((bool)await d.PostJsonAsync("SetProjectPropertyRulerGuides", layout["RulerGuides"]));
        Assert.Equal(40000, (int)(await d.GetJsonAsync("GetProjectOptions"))["Layout"]["RulerGuides"]["Horizontal"].SelectTokens("..Position").Single());
    }

    [Fact]
    public async Task ProjectAssistantLaysOutLabelListAndCardProjects()
    {
        var label = await OpenNewAsync("F-Labels", 1);
        var definitions = await label.GetJsonAsync("GetLabelDefinitions");
        var format = Find(definitions["LabelDefinitions"], "ProductCode", "EO-3x8");
        Assert.Equal(("Evrilix Office", 70000f), ((string)format["Manufacturer"], (float)format["SizeWidth"]));
        Assert.Equal(5, definitions["LabelDefinitions"].Count());
        // The separate hash endpoint must return the hash that came with the definitions, and that
        // hash may not be empty.
        Assert.Equal((string)definitions["Hash"], (string)await label.GetJsonAsync("GetLabelDefinitionsHash"));
        Assert.NotEmpty((string)definitions["Hash"]);

        // The assistant lays out the format's counts: EO-3x8 gives 3 labels across 90 % of 210000 and 8 down.
        var labels = await label.PostJsonAsync("CreateNewLabelObjects", new JObject { ["CreateTitle"] = true, ["LabelsPerRow"] = format["LabelsPerRow"], ["LabelsPerColumn"] = format["LabelsPerColumn"] });
        // With a title, the reply has a text and a line followed by the 3 × 8 = 24 label objects.
        Assert.Equal(2 + 24, labels.Count());
        Assert.Equal(new[] { "ObjectText", "ObjectLine" }, labels.Take(2).Select(o => (string)o["ObjectTypeForPropertyGrid"]));
        // 90 % of 210000 is 189000, and split over 3 labels across that gives 63000 per label.
        Assert.Equal("63000", (string)labels[2]["Position"]["Width"]);
        // The labels use 8 distinct Top values, one for each of the 8 rows.
        Assert.Equal(8, labels.Skip(2).Select(o => (string)o["Position"]["Top"]).Distinct().Count());

        var list = await OpenNewAsync("F-List");
        // The list assistant adds a title, a report container and a page-number text, in that
        // order.
        var objects = await list.PostJsonAsync("CreateNewListObjects", new JObject { ["CreatePageNumber"] = true, ["CreateTitle"] = "OnlyOnFirstPage" });
        Assert.Equal(new[] { "ObjectText", "ObjectReportContainer", "ObjectText" }, objects.Select(o => (string)o["ObjectTypeForPropertyGrid"]));
        var title = await list.GetJsonAsync("GetObject", new { objectID = (string)objects[0]["InternalId"] });
        var container = await list.GetJsonAsync("GetObject", new { objectID = (string)objects[1]["InternalId"] });
        // The container is linked to the title through the title's UUID, and the title is placed
        // on layer 1.
        Assert.Equal((string)title["UUID"], (string)container["LinkUUID"]);
        Assert.Equal(1, (int)title["LayerId"]);
        Assert.Equal("\"Page \" + Page()", (string)(await list.GetJsonAsync("GetObject", new { objectID = (string)objects[2]["InternalId"] }))["Paragraphs"][0]["Contents"]);

        var card = await OpenNewAsync("F-Cards", 3);
        // A 2 × 2 card layout without a title gives exactly four objects, each with "Card" as its
        // text.
        var cards = await card.PostJsonAsync("CreateNewCardObjects", new JObject { ["CreateTitle"] = false, ["ObjectsPerRow"] = 2, ["ObjectsPerColumn"] = 2 });
        Assert.Equal(4, cards.Count());
        Assert.Equal("\"Card\"", (string)(await card.GetJsonAsync("GetObject", new { objectID = (string)cards[3]["InternalId"] }))["Paragraphs"][0]["Contents"]);
    }

    [Fact]
    public async Task LabelDefinitionsWithDecimalPointsAreReadOnADecimalCommaServer()
    {
        // The definitions file sits next to the test binaries; its shipped text is kept so the
        // finally block can restore it.
        string file = Path.Combine(AppContext.BaseDirectory, "cmll2801.ltpl");
        string shipped = File.ReadAllText(file, System.Text.Encoding.Latin1);
        var culture = System.Globalization.CultureInfo.DefaultThreadCurrentCulture;
        // Writes a decimal point into the EO-3x8 width, using the same Latin-1 encoding as the
        // read, so the rest of the file is unchanged.
        File.WriteAllText(file, shipped.Replace("=70000,37000,", "=70000.5,37000,"), System.Text.Encoding.Latin1);
        // Under de-DE a point is a group separator, so a culture-dependent parse would turn
        // 70000.5 into 700005; the assertion expects the invariant reading.
        System.Globalization.CultureInfo.DefaultThreadCurrentCulture = new System.Globalization.CultureInfo("de-DE");
        try
        {
            var label = await OpenNewAsync("F-Labels-Decimal", 1);
            var format = Find((await label.GetJsonAsync("GetLabelDefinitions"))["LabelDefinitions"], "ProductCode", "EO-3x8");
            Assert.Equal((70000.5f, 37000f), ((float)format["SizeWidth"], (float)format["SizeHeight"]));
        }
        finally
        {
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = culture;
            // Restores the culture and the file even when an assertion fails, because other tests
            // read the same file and run in the same process.
            File.WriteAllText(file, shipped, System.Text.Encoding.Latin1);
        }
    }

    [Fact]
    public async Task PropertyGridDescribesObjectsParagraphsRegionsAndProjectParameters()
    {
        var d = await OpenNewAsync("F-Grid");
        var text = await NewObjectAsync(d, "ObjectText");
        string textId = (string)text["InternalId"];
        // The subItemType "None" asks for the grid of the object itself rather than of one of its
        // parts.
        var grid = await d.GetJsonAsync("GetPropertyGridDefinition", new { objectID = textId, objectType = "Object", subItemType = "None" });
        Assert.Equal(textId, (string)grid["ItemID"]);
        var items = grid["Groups"].SelectMany(g => g["Items"]).ToList();
        var position = items.Single(i => (string)i["PropertyName"] == "Position");
        // Position is shown as a group whose four children are compared after sorting, so their
        // order in the grid does not matter.
        Assert.Equal(new[] { "Height", "Left", "Top", "Width" }, position["Children"].Select(c => (string)c["PropertyName"]).OrderBy(n => n));
        // Internal bookkeeping such as UUID and LayerId, and the Paragraphs collection, must not
        // appear as grid items.
        Assert.DoesNotContain(items, i => (string)i["PropertyName"] is "UUID" or "LayerId" or "Paragraphs");

        // A single item is fetched by the property's UUID from the full definition, and it returns
        // the same four children.
        var single = await d.GetJsonAsync("FetchSinglePropertyGridItem", new { objectInternalId = textId, propertyName = "Position", propertyInternalId = (string)position["UUID"], objectType = "Object", subObjectType = "None" });
        Assert.Equal(("Position", 4), ((string)single["PropertyName"], single["Children"].Count()));

        var paragraph = await d.GetJsonAsync("AddNewParagraph", new { objectID = textId, paragraphContent = "\"Hi\"" });
        // A paragraph's grid is requested by passing the paragraph's own id with subItemType
        // "Paragraph".
        var paragraphGrid = await d.GetJsonAsync("GetPropertyGridDefinition", new { objectID = (string)paragraph["InternalId"], objectType = "Object", subItemType = "Paragraph" });
        Assert.Contains(paragraphGrid["Groups"].SelectMany(g => g["Items"]), i => (string)i["PropertyName"] == "Font");

        string region = (string)(await d.GetJsonAsync("GetRegions"))[0]["InternalId"];
        var regionGrid = await d.GetJsonAsync("GetPropertyGridDefinition", new { objectID = region, objectType = "Region", subItemType = "None" });
        Assert.Contains(regionGrid["Groups"].SelectMany(g => g["Items"]), i => (string)i["PropertyName"] == "Paper");

        // Project parameters need no object id, so an empty objectID is sent.
        var projectGrid = await d.GetJsonAsync("GetPropertyGridDefinition", new { objectID = "", objectType = "ProjectParameters", subItemType = "None" });
        var scheme = projectGrid["Groups"].SelectMany(g => g["Items"]).Single(i => (string)i["PropertyName"] == "LL.DesignScheme");
        // The scheme's choices are the three named schemes followed by a "(Formula)" entry.
        Assert.Equal(new[] { "Default", "Blue", "Green", "(Formula)" }, scheme["Values"].Select(v => (string)v["DisplayName"]));
    }
}
