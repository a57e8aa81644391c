/*
 * Drives the designer's object and layer endpoints over HTTP on the "Orders" sample, using the
 * class-wide example host and one designer session per test. OnSample opens a sample by name, runs
 * the test's steps, and closes the project in a finally block. Each test changes objects or layers
 * through the endpoints, then saves, reopens the same id and checks that the changes were kept.
 * Dom, AssertRefused and OnSample are internal static, so the output tests reuse them. Dom
 * serializes with the binder's own settings so a body has the shape the server expects.
 */
using System.Net;
using evrilix.Reporting.Dom;
using evrilix.Reporting.Web.Helper;
using evrilix.Reporting.Web.Tests.Support;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace evrilix.Reporting.Web.Tests;

/// <summary>
/// The designer's object list (D5) and layers (D6) on the "Orders" sample, over HTTP through the example host.
/// </summary>
public class DesignerObjectsTests : IClassFixture<ExampleHost>
{
    /// <summary>
    /// Shared rectangle for every CreateNewObject call; its values are strings, and its Width
    /// "30000" is what each created object is checked against.
    /// </summary>
    private static readonly PropertyRect Rect = new() { Left = "1000", Top = "2000", Width = "30000", Height = "5000" };
    /// <summary>
    /// xUnit builds one ExampleHost per test class (IClassFixture) and passes the same instance to
    /// every test in it.
    /// </summary>
    private readonly ExampleHost _host;

    public DesignerObjectsTests(ExampleHost host)
    {
        _host = host;
    }

    /// <summary>A Dom item as the client sends it (with its "$type").</summary>
    internal static JObject Dom(DomItem item) =>
        JObject.Parse(JsonConvert.SerializeObject(item, NewtonsoftJsonBodyModelBinder.GetSerializerSettings()));

    /// <summary>The answer to a bad formula: the engine's expression error.</summary>
    internal static async Task AssertRefused(Task<HttpResponseMessage> call)
    {
        // Takes the request as an unawaited task, so a caller can pass c.PostAsync(...) straight
        // in; the refusal is read from status 500 and the body text, not from an exception.
        var response = await call;
        Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
        Assert.Contains("LL_Expression_Exception", await response.Content.ReadAsStringAsync());
    }

    /// <summary>
    /// Keeps the server's order of the object list, so tests can check both membership and the
    /// effect of moves.
    /// </summary>
    private static async Task<string[]> Names(DesignerClient c) =>
        (await c.GetJsonAsync("GetObjectList")).Select(o => (string)o["Name"]).ToArray();

    /// <summary>Runs the steps on a sample opened in a new session, and closes it (the lock goes) at the end.</summary>
    internal static async Task OnSample(ExampleHost host, string name, Func<DesignerClient, string, Task> steps)
    {
        // Opens the sample by name and returns the repository id, which tests later pass to
        // OpenAsync to reload after SaveProject.
        var c = await DesignerClient.StartAsync(host);
        string id = await c.OpenByNameAsync(name);
        try
        {
            await steps(c, id);
        }
        finally
        {
            // Runs even when an assertion inside the steps fails, so the next test on the shared
            // host finds the project closed.
            await c.GetAsync("CloseListLabelRepositoryProject");
        }
    }

    [Fact]
    public Task ObjectsAreCreatedChangedMovedAndKeptAfterSave() => OnSample(_host, "Orders", async (c, id) =>
    {
        // The sample starts with these three objects in this order; the count 3 + kinds.Length and
        // the Skip(3) below rely on it.
        Assert.Equal(new[] { "Title", "PageNumber", "OrderTable" }, await Names(c));
        var listed = (await c.GetJsonAsync("GetProject")).Single();
        Assert.Equal("Orders", (string)listed["Name"]);
        // GetProject returns a single project whose Children list matches GetObjectList in content
        // and order.
        Assert.Equal(await Names(c), listed["Children"].Select(o => (string)o["Name"]));

        // Each kind the client asks for is added at the given rectangle, on the first visible layer.
        string[] kinds = { "ObjectText", "ObjectRectangle", "ObjectLine", "ObjectEllipse", "ObjectDrawing", "ObjectBarcode",
            "ObjectReportContainer", "ObjectCheckbox", "ObjectGauge", "ObjectDataGraphic", "ObjectPdf" };
        var created = new Dictionary<string, JObject>();
        foreach (string kind in kinds)
        {
            // Rect is the body and objectType the extra parameter; the returned object reports the
            // requested kind.
            var obj = (JObject)await c.PostJsonAsync("CreateNewObject", Rect, new { objectType = kind });
            Assert.Equal(kind, (string)obj["ObjectTypeForPropertyGrid"]);
            Assert.Equal("30000", (string)obj["Position"]["Width"]);
            created[kind] = obj;
        }
        var prefetched = await c.GetJsonAsync("PrefetchObjects");
        // 3 sample objects + 11 kinds = 14 prefetched; every object after the first three is a new
        // one and sits on LayerId 0.
        Assert.Equal(3 + kinds.Length, prefetched.Count());
        Assert.All(prefetched.Skip(3), p => Assert.Equal(0, (int)p["LayerId"]));

        // UpdateObject: a bad formula is refused, unless forced; a good one is kept.
        var text = created["ObjectText"];
        text["Name"] = "Greeting";
        // "Orders.Product +" ends in an operator, so it is not a valid expression and the unforced
        // update below must fail.
        text["Paragraphs"] = new JArray(Dom(new Paragraph { Contents = "Orders.Product +" }));
        var refused = c.PostAsync("UpdateObject", text, new { forceSaveInvalidFormula = false });
        await AssertRefused(refused);
        // With forceSaveInvalidFormula true the same invalid text is stored and returned
        // unchanged.
        var forced = await c.PostJsonAsync("UpdateObject", text, new { forceSaveInvalidFormula = true });
        Assert.Equal("Orders.Product +", (string)forced["Paragraphs"][0]["Contents"]);
        // A valid string concatenation, accepted without forcing; the name "Greeting" set above is
        // kept.
        text["Paragraphs"][0]["Contents"] = "\"Hello \" + Orders.Product";
        var updated = await c.PostJsonAsync("UpdateObject", text, new { forceSaveInvalidFormula = false });
        Assert.Equal("Greeting", (string)updated["Name"]);

        // ChangeContentOfSubItem changes one paragraph, with the same rule for bad formulas.
        string paragraphId = (string)updated["Paragraphs"][0]["InternalId"];
        // The body is a JSON string; SubItemId is the paragraph's InternalId with the suffix
        // "|Paragraph".
        object Change(string content, bool force) => JObject.FromObject(new
        {
            SubItemId = paragraphId + "|Paragraph", NewContent = content, SubObjType = "Paragraph", ForceSaveInvalidFormula = force
        }).ToString();
        await AssertRefused(c.PostAsync("ChangeContentOfSubItem", Change("1 +", false)));
        var paragraph = await c.PostJsonAsync("ChangeContentOfSubItem", Change("\"Dear \" + Orders.Product", false));
        Assert.Equal("\"Dear \" + Orders.Product", (string)paragraph["Contents"]);

        // A copy gets its own id and the source's values.
        var copy = await c.PostJsonAsync("CreateCopyFromObject", updated,
            new { objectType = "ObjectText", overwriteInternalIDs = false, forceSaveInvalidFormula = false });
        // Even with overwriteInternalIDs false the copy gets a new InternalId, while its Name is
        // taken from the source.
        Assert.NotEqual((string)updated["InternalId"], (string)copy["InternalId"]);
        Assert.Equal("Greeting", (string)copy["Name"]);

        // UpdateObjects and UpdateObjectBooleanFeedback; with ignoreCollections the paragraphs stay.
        var rectangle = created["ObjectRectangle"];
        rectangle["Name"] = "Box";
        // UpdateObjects takes and returns an array; index 0 is the only object sent, the
        // rectangle.
        Assert.Equal("Box", (string)(await c.PostJsonAsync("UpdateObjects", new JArray(rectangle).ToString(),
            new { ignoreCollections = false, forceSaveInvalidFormula = false }))[0]["Name"]);
        copy["Name"] = "Copy";
        // The paragraphs are emptied locally, but ignoreCollections true makes the server keep the
        // stored one, as Assert.Single below shows.
        copy["Paragraphs"] = new JArray();
        Assert.True((bool)await c.PostJsonAsync("UpdateObjectBooleanFeedback", copy, new { ignoreCollections = true, forceSaveInvalidFormula = false }));
        var copyNow = await c.GetJsonAsync("GetObject", new { objectID = (string)copy["InternalId"] });
        Assert.Equal("Copy", (string)copyNow["Name"]);
        Assert.Single(copyNow["Paragraphs"]);

        // Layers, order, removal, lookup of several objects.
        Assert.True((bool)await c.GetJsonAsync("AssignLayerToObject", new { objId = (string)updated["InternalId"], layerId = 1 }));
        // The body is the JSON array of ids; the answer lists the changed objects, each now on
        // layer 2.
        var onLayer2 = await c.PostJsonAsync("AssignLayerToObjects", new JArray((string)rectangle["InternalId"], (string)copy["InternalId"]).ToString(), new { layerId = 2 });
        Assert.All(onLayer2, o => Assert.Equal(2, (int)o["LayerId"]));
        // Index 3 is the first created object, Greeting, right after the sample's three; moving it
        // to 0 gives Greeting, Title, PageNumber, OrderTable, and so on.
        await c.GetJsonAsync("MoveObject", new { oldIndex = 3, newIndex = 0 });
        // The copy then goes to index 1, so the first three children become Greeting, Copy, Title.
        var project = await c.PostJsonAsync("MoveObjects", JArray.FromObject(new[] { new { ObjectId = (string)copy["InternalId"], Index = 1 } }).ToString());
        Assert.Equal(new[] { "Greeting", "Copy", "Title" }, project[0]["Children"].Take(3).Select(o => (string)o["Name"]));
        string lineId = (string)created["ObjectLine"]["InternalId"];
        Assert.True((bool)await c.GetJsonAsync("RemoveObjectFromList", new { objectID = lineId }));
        // The second removal of the same id returns false because the line is already gone.
        Assert.False((bool)await c.GetJsonAsync("RemoveObjectFromList", new { objectID = lineId }));
        // Results come back in the order of the requested ids.
        var several = await c.PostJsonAsync("GetMultipleObjects", new JArray((string)rectangle["InternalId"], (string)updated["InternalId"]).ToString());
        Assert.Equal(new[] { "Box", "Greeting" }, several.Select(o => (string)o["Name"]));

        // Saved and loaded again, the project has every change.
        await c.GetJsonAsync("SaveProject");
        // Reloads the saved project into the session, so every check below reads what SaveProject
        // wrote.
        await c.OpenAsync(id);
        // The removed line's id is still asked for but yields no entry, so only two objects
        // return.
        var objects = await c.PostJsonAsync("GetMultipleObjects", new JArray((string)updated["InternalId"], (string)rectangle["InternalId"], lineId).ToString());
        Assert.Equal(new[] { "Greeting", "Box" }, objects.Select(o => (string)o["Name"]));
        Assert.Equal("\"Dear \" + Orders.Product", (string)objects[0]["Paragraphs"][0]["Contents"]);
        // Greeting was put on layer 1 and Box on layer 2; both assignments survived the save.
        Assert.Equal(new[] { 1, 2 }, objects.Select(o => (int)o["LayerId"]));
        Assert.Equal(new[] { "Greeting", "Copy", "Title", "PageNumber", "OrderTable" }, (await Names(c)).Take(5));
    });

    [Fact]
    public Task LayersAreAddedChangedPastedAndRemoved() => OnSample(_host, "Orders", async (c, id) =>
    {
        var layers = (JArray)await c.GetJsonAsync("GetLayers");
        // The sample has three layers, with ids 0, 1 and 2.
        Assert.Equal(new[] { "Base", "First page", "Following pages" }, layers.Select(l => (string)l["Name"]));
        // Index 0 of the object list is Title; it is put on layer 2 so the end of the test can
        // check that removing layers leaves objects' layer ids alone.
        string titleId = (string)(await c.GetJsonAsync("GetObjectList"))[0]["InternalId"];
        await c.GetJsonAsync("AssignLayerToObject", new { objId = titleId, layerId = 2 });

        // A default layer takes the next free id; a pasted one too, with the pasted layer's values.
        var added = await c.GetJsonAsync("AddDefaultLayer");
        // Ids 0 to 2 are taken, so the default layer gets "3".
        Assert.Equal("3", (string)added["LayerId"]);
        // Pasting layers[1] gives id "4", the next free one, and keeps its name and condition.
        var pasted = await c.PostJsonAsync("PasteNewLayer", layers[1], new { forceSaveInvalidFormula = false });
        Assert.Equal(("4", "First page", "Page() = 1"), ((string)pasted["LayerId"], (string)pasted["Name"], (string)pasted["Condition"]));

        // UpdateLayers overwrites layers by id and adds the unknown ones.
        layers[0]["Name"] = "Background";
        layers[2]["Condition"] = "Page() > 2";
        // Id 7 is unknown to the server, so this layer is added as is.
        var local = Dom(new Layer { LayerId = "7", Name = "Draft", Condition = "False" });
        layers.Add(local);
        var all = await c.PostJsonAsync("UpdateLayers", layers, new { forceSaveInvalidFormula = false });
        // "Layer3" is the default layer added above; the pasted "First page" is layer 4.
        Assert.Equal(new[] { "Background", "First page", "Following pages", "Layer3", "First page", "Draft" }, all.Select(l => (string)l["Name"]));
        Assert.Equal(new[] { "0", "1", "2", "3", "4", "7" }, all.Select(l => (string)l["LayerId"]));

        // RemoveLocalLayers drops the given layers (by id); the others and the objects' layer ids stay.
        Assert.True((bool)await c.PostJsonAsync("RemoveLocalLayers", new JArray(local, added)));
        await c.GetJsonAsync("SaveProject");
        await c.OpenAsync(id);
        var saved = await c.GetJsonAsync("GetLayers");
        Assert.Equal(new[] { "Background", "First page", "Following pages", "First page" }, saved.Select(l => (string)l["Name"]));
        // The condition changed through UpdateLayers on layer 2 was saved.
        Assert.Equal("Page() > 2", (string)saved[2]["Condition"]);
        // Title keeps layer 2 after the layers were updated, removed, saved and reloaded.
        Assert.Equal(2, (int)(await c.GetJsonAsync("GetObject", new { objectID = titleId }))["LayerId"]);
    });
}
