/*
 * Drives the designer's region and report-container operations over HTTP against the "Orders"
 * sample and checks that the changes are stored. Each test runs inside OnSample, which hands it a
 * client and an id that the test later passes to OpenAsync. Every test saves and reopens the
 * project at the end, so its last assertions read the saved project rather than the live session.
 * Two small helpers turn replies into plain values: one finds a container by its name and fetches
 * its full object, the other lists a line's field contents in order.
 */
using evrilix.Reporting.Web.Tests.Support;
using Newtonsoft.Json.Linq;
using Xunit;
using static evrilix.Reporting.Web.Tests.DesignerObjectsTests;

namespace evrilix.Reporting.Web.Tests;

/// <summary>
/// The designer's regions (D7) and report container (D8) on the "Orders" sample, over HTTP through the example host.
/// </summary>
public class DesignerContainerTests : IClassFixture<ExampleHost>
{
    private readonly ExampleHost _host;

    public DesignerContainerTests(ExampleHost host)
    {
        _host = host;
    }

    [Fact]
    public Task RegionsAreAddedMovedUpdatedAndRemoved() => OnSample(_host, "Orders", async (c, id) =>
    {
        // The sample starts with exactly one region; Single throws if there are more, which pins
        // down the index arithmetic used below.
        var first = (JObject)(await c.GetJsonAsync("GetRegions")).Single();
        // With one region present, the added one is named "Region2", and it is the item edited
        // into "Landscape" later.
        var added = (JObject)await c.GetJsonAsync("AddDefaultRegion");
        Assert.Equal("Region2", (string)added["Name"]);
        // Moving index 1 to 0 puts the new region first, so the reply lists Region2 before
        // Region1.
        var moved = await c.GetJsonAsync("MoveRegion", new { oldIndex = 1, newIndex = 0 });
        Assert.Equal(new[] { "Region2", "Region1" }, moved.Select(r => (string)r["Name"]));

        // These edits change only the local JSON copy; the server sees them only when the object
        // is posted back on the next request.
        added["Name"] = "Landscape";
        added["Condition"] = "Page() > 1";
        added["Paper"]["Extent"]["Horizontal"] = "297000";
        added["Paper"]["Extent"]["Vertical"] = "210000";
        // The whole edited region is posted as the current region; forceSaveInvalidFormula is
        // false, so the "Page() > 1" condition has to be accepted as a valid formula.
        Assert.Equal("Landscape", (string)(await c.PostJsonAsync("UpdateCurrentRegion", added, new { forceSaveInvalidFormula = false }))["Name"]);

        // UpdateRegions replaces the list (ids kept) and updates the active-region project parameter.
        var parameter = (JObject)(await c.GetJsonAsync("GetProjectObject"))["Parameters"][0];
        // The region fetched at the start still carries its original InternalId, which the
        // assertion below uses to check that replacing the list keeps ids.
        first["Name"] = "Portrait";
        var model = new JObject { ["RegionsList"] = new JArray(first, added), ["ActiveRegionProjectParameter"] = parameter };
        var result = await c.PostJsonAsync("UpdateRegions", model.ToString());
        Assert.Equal(new[] { "Portrait", "Landscape" }, result["RegionsList"].Select(r => (string)r["Name"]));
        Assert.Equal((string)first["InternalId"], (string)result["RegionsList"][0]["InternalId"]);

        // Removal answers true once and false when the id is already gone, so the second call
        // checks that a repeat delete is reported rather than ignored.
        Assert.True((bool)await c.GetJsonAsync("RemoveRegion", new { regionIDToDelete = (string)first["InternalId"] }));
        Assert.False((bool)await c.GetJsonAsync("RemoveRegion", new { regionIDToDelete = (string)first["InternalId"] }));
        await c.GetJsonAsync("SaveProject");
        await c.OpenAsync(id);
        // After the reload only the landscape region is left, and its name, condition and
        // horizontal extent must all have survived SaveProject.
        var saved = (JObject)(await c.GetJsonAsync("GetRegions")).Single();
        Assert.Equal(("Landscape", "Page() > 1", "297000"), ((string)saved["Name"], (string)saved["Condition"], (string)saved["Paper"]["Extent"]["Horizontal"]));
    });

    /// <summary>
    /// Lists every object, keeps the ids of those with the given name, and posts them to
    /// GetMultipleObjects; only the first reply entry is returned, so this assumes at least one
    /// object has that name.
    /// </summary>
    private static async Task<JObject> Container(DesignerClient c, string name) =>
        (JObject)(await c.PostJsonAsync("GetMultipleObjects", new JArray((await c.GetJsonAsync("GetObjectList")).Where(o => (string)o["Name"] == name).Select(o => o["InternalId"])).ToString()))[0];

    /// <summary>
    /// Returns each field's Contents in field order, so assertions can compare a whole line as one
    /// string array.
    /// </summary>
    private static string[] Contents(JToken line) => line["Fields"].Select(f => (string)f["Contents"]).ToArray();

    [Fact]
    public Task ReportContainerLinesAndFieldsChange() => OnSample(_host, "Orders", async (c, id) =>
    {
        // The container's first sub-item is the order table; its header and data line ids stay
        // valid across the moves below because every call addresses lines and fields by id.
        var table = (await Container(c, "OrderTable"))["SubItems"][0];
        string tableId = (string)table["InternalId"], headerId = (string)table["Lines"]["Header"][0]["InternalId"];
        string dataId = (string)table["Lines"]["Data"][0]["InternalId"];

        // Fields: a text field, a chart, fields from the data structure (a related table's path names the column).
        var line = await c.GetJsonAsync("CreateNewTableField", new { destinationLineID = dataId, objectType = "TableFieldText", objectContent = "Orders.CustomerID", objectContentMode = "", fieldIndex = -1 });
        Assert.Equal("Orders.CustomerID", Contents(line)[3]);
        // The sub-item id carries a "|Data" suffix, which marks the field as one in a data line.
        var change = new { SubItemId = (string)line["Fields"][3]["InternalId"] + "|Data", NewContent = "Orders.Amount * 2", SubObjType = "ReportContainerSubObject" };
        Assert.Equal("Orders.Amount * 2", (string)(await c.PostJsonAsync("ChangeContentOfSubItem", JObject.FromObject(change).ToString()))["Contents"]);
        Assert.Equal(dataId, (string)(await c.GetJsonAsync("GetObject", new { objectID = dataId }))["InternalId"]);
        // With fieldIndex 0 the chart is expected at position 1, just after the first field, and
        // that slot holds the chart's own id.
        var chart = await c.GetJsonAsync("CreateNewTableFieldChart", new { destinationLineID = dataId, objectType = "CircleDonut", fieldIndex = 0 });
        Assert.Equal((string)chart["ChartInternalId"], (string)chart["ResultTableLine"]["Fields"][1]["InternalId"]);
        // fieldIndex -2 puts the new fields first. Trace: [OrderID, chart, Product, Amount,
        // Amount*2] becomes [Customers.Orders.Amount, Customers.Name, OrderID, chart, …], and the
        // chart's Contents is empty.
        line = await c.PostJsonAsync("CreateTableFieldsFromDataStructures", new JArray("Customers.Orders.Amount", "Customers.Name").ToString(), new { destinationLineID = dataId, fieldIndex = -2 });
        Assert.Equal(new[] { "Customers.Orders.Amount", "Customers.Name", "Orders.OrderID", "" }, Contents(line).Take(4));
        // Swapping indexes 0 and 1 gives [Customers.Name, Customers.Orders.Amount, OrderID, chart,
        // …].
        line = await c.GetJsonAsync("MoveTableField", new { destinationLineID = dataId, oldFieldIndex = 0, newFieldIndex = 1 });
        Assert.Equal(new[] { "Customers.Name", "Customers.Orders.Amount" }, Contents(line).Take(2));
        // Applies the same 0→2 move to the header and the data line together; the header goes from
        // ["Order","Product","Amount"] to ["Product","Amount","Order"].
        var moved = await c.PostJsonAsync("MoveMultipleTableFields", new JArray(headerId, dataId).ToString(), new { tableId, oldFieldIndex = 0, newFieldIndex = 2 });
        Assert.Equal(new[] { "\"Product\"", "\"Amount\"", "\"Order\"" }, Contents(moved["Lines"]["Header"][0]));
        // Deletes by id taken from the earlier reply: Fields[0] there was Customers.Name, which
        // the multi-move had shifted to index 2. Ids survive moves, so the data line ends as
        // [Customers.Orders.Amount, OrderID, Product, …].
        line = await c.PostJsonAsync("DeleteTableField", new JArray(line["Fields"][0]["InternalId"], chart["ChartInternalId"]).ToString(), new { destinationLineID = dataId });
        Assert.Equal(new[] { "Customers.Orders.Amount", "Orders.OrderID", "Orders.Product" }, Contents(line).Take(3));
        // Copies the header field at index 2 ("Order") into the header; as with the chart,
        // fieldIndex 0 puts it after the first field, which gives four header fields.
        var header = await c.PostJsonAsync("CreateCopyFromTableFieldList", new JArray(moved["Lines"]["Header"][0]["Fields"][2]).ToString(),
            new { destinationLineID = headerId, fieldIndex = 0, forceSaveInvalidFormula = false });
        Assert.Equal(new[] { "\"Product\"", "\"Order\"", "\"Amount\"", "\"Order\"" }, Contents(header));

        // Lines: a new line from columns put first, a copy of a line, moved and deleted.
        var lines = await c.PostJsonAsync("CreateNewTableLine", new JArray("Orders.Product").ToString(),
            new { destinationTableID = tableId, lineName = "Extra", objectType = "TableLineData", newLineIndex = -2 });
        // newLineIndex -2 puts the new "Extra" data line before the existing "Data" line.
        Assert.Equal(new[] { "Extra", "Data" }, lines["Lines"]["Data"].Select(l => (string)l["Name"]));
        // Copies line index 1 ("Data") to the end (-1); the copy gets a " (Copy)" suffix and the
        // same field contents.
        lines = await c.PostJsonAsync("CreateCopyFromTableLine", lines["Lines"]["Data"][1], new { destinationTableID = tableId, objectType = "TableLineData", forceSaveInvalidFormula = false, newLineIndex = -1 });
        Assert.Equal(new[] { "Extra", "Data", "Data (Copy)" }, lines["Lines"]["Data"].Select(l => (string)l["Name"]));
        Assert.Equal(Contents(lines["Lines"]["Data"][1]), Contents(lines["Lines"]["Data"][2]));
        // Moving index 0 to 2 gives [Data, Data (Copy), Extra], so index 2 is Extra's id, kept for
        // adding fields later.
        lines = await c.GetJsonAsync("MoveTableLine", new { destinationTableID = tableId, oldLineIndex = 0, newLineIndex = 2, objectType = "TableLineData" });
        string extraId = (string)lines["Lines"]["Data"][2]["InternalId"];
        // Deleting index 1 removes the copy and leaves the two lines checked next.
        lines = await c.GetJsonAsync("DeleteTableLine", new { destinationTableID = tableId, objectID = (string)lines["Lines"]["Data"][1]["InternalId"], objectType = "TableLineData" });
        Assert.Equal(new[] { "Data", "Extra" }, lines["Lines"]["Data"].Select(l => (string)l["Name"]));
        // Appending (-1) to Extra, which was made from Orders.Product alone, gives three fields in
        // that order.
        line = await c.PostJsonAsync("CreateTableFieldsFromDataStructures", new JArray("Orders.Amount", "Orders.OrderID").ToString(), new { destinationLineID = extraId, fieldIndex = -1 });
        Assert.Equal(new[] { "Orders.Product", "Orders.Amount", "Orders.OrderID" }, Contents(line));

        await c.GetJsonAsync("SaveProject");
        await c.OpenAsync(id);
        var saved = (await Container(c, "OrderTable"))["SubItems"][0]["Lines"];
        // The reloaded data lines match the live state traced above: the original line first,
        // Extra second, and four header fields.
        Assert.Equal(new[] { "Customers.Orders.Amount", "Orders.OrderID", "Orders.Product" }, Contents(saved["Data"][0]).Take(3));
        Assert.Equal(new[] { "Orders.Product", "Orders.Amount", "Orders.OrderID" }, Contents(saved["Data"][1]));
        Assert.Equal(4, saved["Header"][0]["Fields"].Count());
    });

    [Fact]
    public Task ReportContainerColumnsShareItsWidthOnADecimalCommaServer() => OnSample(_host, "Orders", async (c, id) =>
    {
        // The previous default culture is saved so the finally block can put it back and other
        // tests in the process are not affected.
        var culture = System.Globalization.CultureInfo.DefaultThreadCurrentCulture;
        // Changes the process-wide default culture for threads that have not set their own, so
        // number formatting on that path uses a decimal comma.
        System.Globalization.CultureInfo.DefaultThreadCurrentCulture = new System.Globalization.CultureInfo("de-DE");
        try
        {
            var made = await c.PostJsonAsync("CreateReportContainerWithFields", new JObject
            {
                ["contents"] = new JArray("Orders.OrderID", "Orders.Product", "Orders.Amount"), ["tableId"] = "Orders", ["addObjAs"] = "SubTable", ["relationId"] = "",
                ["position"] = JObject.FromObject(new { Left = "0", Top = "0", Width = "100000", Height = "50000" })
            }.ToString());
            // Three columns share the container width of 100000, so each should be about 33333.33.
            string width = (string)made["SubItems"][0]["Lines"]["Data"][0]["Fields"][0]["Width"];
            // The width is parsed with the invariant culture; if it were written as "33333,33",
            // the comma would be read as a group separator, the value would come out near 3333333,
            // and the check would fail.
            Assert.Equal(33333.33, double.Parse(width, System.Globalization.CultureInfo.InvariantCulture), 2);
        }
        finally
        {
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = culture;
        }
    });

    [Fact]
    public Task ReportContainerTablesAndSubItemsChange() => OnSample(_host, "Orders", async (c, id) =>
    {
        // A container made from the data structure: header captions, data fields naming the columns, a sum of an int column.
        var rect = JObject.FromObject(new { Left = "0", Top = "0", Width = "60000", Height = "50000" });
        // Builds the drop model JSON the creation calls expect: column paths, source table,
        // relation, the shared rectangle, and SubTable as the way the object is added.
        string Model(string table, string relation, params string[] columns) => new JObject
        {
            ["contents"] = new JArray(columns), ["tableId"] = table, ["position"] = rect, ["addObjAs"] = "SubTable", ["relationId"] = relation
        }.ToString();
        // Two columns in a 60000-wide rectangle give each data field a width of 30000; only the
        // integer column CustomerID gets a Sum footer, and Name's footer stays empty.
        var made = await c.PostJsonAsync("CreateReportContainerWithFields", Model("Customers", "", "Customers.CustomerID", "Customers.Name"));
        var lines = made["SubItems"][0]["Lines"];
        Assert.Equal(new[] { "\"CustomerID\"", "\"Name\"" }, Contents(lines["Header"][0]));
        Assert.Equal(new[] { "Customers.CustomerID", "Customers.Name" }, Contents(lines["Data"][0]));
        Assert.Equal(new[] { "Sum(Customers.CustomerID,false)", "" }, Contents(lines["Footer"][0]));
        Assert.Equal("30000", (string)lines["Data"][0]["Fields"][0]["Width"]);
        string containerId = (string)made["InternalId"], customersId = (string)made["SubItems"][0]["InternalId"];

        // A sub-table of the related orders, a table of Orders by CreateNewTable, a chart sub-item; then the table id changes.
        var withSub = await c.PostJsonAsync("CreateNewSubItemFromDataStructure", Model("Orders", "Customers2Orders", "Customers.Orders.Product"),
            new { reportContainerInternalId = containerId, parentTableId = customersId });
        // Because parentTableId is the customers table, the new sub-table is nested under it
        // rather than added beside it.
        var sub = withSub["SubItems"][0]["SubItems"][0];
        Assert.Equal(("Orders", "Customers2Orders", "Customers.Orders.Product"), ((string)sub["TableId"], (string)sub["RelationId"], Contents(sub["Lines"]["Data"][0])[0]));
        // A single-entry table list reused by CreateNewTable and CreateNewSubItem; an empty
        // RelationName and ID mean a top-level Orders table.
        var tables = new JArray(JObject.FromObject(new { TableName = "Orders", RelationName = "", DisplayName = "Orders", Children = new JArray(), Expandable = false, ID = "" }));
        var newTable = await c.PostJsonAsync("CreateNewTable", new JObject { ["Columns"] = new JArray("Orders.Amount"), ["Tables"] = tables }.ToString(),
            new { lineName = "Amounts", filterCondition = "Orders.Amount > 5", parentID = containerId });
        // The new table is the container's second sub-item and keeps the filter condition that was
        // passed in.
        Assert.Equal(("Orders", "Orders.Amount > 5"), ((string)newTable["SubItems"][1]["TableId"], (string)newTable["SubItems"][1]["Filter"]));
        Assert.Equal("Orders.Amount", Contents(newTable["SubItems"][1]["Lines"]["Data"][0])[0]);
        await c.PostJsonAsync("CreateNewSubItem", new JObject { ["SubItemType"] = "SubItemChart", ["Tables"] = tables }.ToString(), new { filterCondition = "", parentID = containerId });
        // Switches the nested sub-table from Orders to Customers; the saved project is checked for
        // this at the end.
        var changed = await c.GetJsonAsync("ChangeTableId", new { subItemInternalId = (string)sub["InternalId"], newTableId = "Customers" });
        Assert.Equal("Customers", (string)changed["TableId"]);
        var container = await c.GetJsonAsync("GetObject", new { objectID = containerId });
        // At this point the container holds the customers table, the Amounts table and the chart,
        // in that order of creation.
        Assert.Equal(new[] { "SubItemTable", "SubItemTable", "SubItemChart" }, container["SubItems"].Select(i => (string)i["ObjectTypeForPropertyGrid"]));
        Assert.Equal(";Orders()", (string)container["SubItems"][2]["SourceTablePath"]);

        // Updates of a sub-item; with ignoreCollections the lines stay.
        var customers = (JObject)container["SubItems"][0];
        // Renaming and changing field 1 of the data line go through a full update; the reply shows
        // the new contents straight away.
        customers["Name"] = "Clients";
        customers["Lines"]["Data"][0]["Fields"][1]["Contents"] = "Customers.City";
        Assert.Equal("Customers.City", Contents((await c.PostJsonAsync("UpdateReportContainerSubItem", customers, new { forceSaveInvalidFormula = false }))["Lines"]["Data"][0])[1]);
        customers["Filter"] = "Customers.CustomerID > 1";
        // The data lines are emptied locally, but ignoreCollections = true makes the update apply
        // only the scalar changes such as Filter, so the saved lines still hold CustomerID and
        // City.
        customers["Lines"]["Data"] = new JArray();
        Assert.True((bool)await c.PostJsonAsync("UpdateReportContainerSubItemBooleanFeedback", customers, new { ignoreCollections = true, forceSaveInvalidFormula = false }));

        // Copy, reorder and delete sub-items.
        var copied = await c.PostJsonAsync("CreateCopyFromSubItem", container["SubItems"][1], new { destinationID = containerId, forceSaveInvalidFormula = false });
        Assert.Equal(4, copied["SubItems"].Count());
        Assert.NotEqual((string)copied["SubItems"][1]["InternalId"], (string)copied["SubItems"][3]["InternalId"]);
        // Moves the chart from index 2 to the front: [Chart, Customers, Amounts, Copy].
        await c.GetJsonAsync("ChangeOrderOfSubItems", new { parentID = containerId, oldIndex = 2, newIndex = 0 });
        // The copy is deleted by the id captured before the reorder, which still identifies it
        // after its index has changed.
        var left = await c.GetJsonAsync("DeleteSubItem", new { objectID = (string)copied["SubItems"][3]["InternalId"] });
        Assert.Equal(new[] { "SubItemChart", "SubItemTable", "SubItemTable" }, left["SubItems"].Select(i => (string)i["ObjectTypeForPropertyGrid"]));

        await c.GetJsonAsync("SaveProject");
        await c.OpenAsync(id);
        var saved = (await c.GetJsonAsync("GetObject", new { objectID = containerId }))["SubItems"];
        // After the reorder the renamed customers table sits at index 1, carrying the name and
        // filter set through the two update calls.
        Assert.Equal(("Clients", "Customers.CustomerID > 1"), ((string)saved[1]["Name"], (string)saved[1]["Filter"]));
        Assert.Equal(new[] { "Customers.CustomerID", "Customers.City" }, Contents(saved[1]["Lines"]["Data"][0]));
        Assert.Equal("Customers", (string)saved[1]["SubItems"][0]["TableId"]);
    });
}
