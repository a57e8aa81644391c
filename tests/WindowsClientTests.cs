/*
 * Checks that the desktop designer's client classes, run against the example host, read tables,
 * rows, relations and parameters over HTTP and drive a shared repository, and that the host
 * refuses ended, unknown or malformed sessions. The constructor fetches a session id from the
 * host, and each test passes the HttpClient, base URL and that id to
 * WindowsClientDesigner.OpenData or OpenRepository. Some tests instead call handler URLs directly,
 * built from the same base and session. The data assertions depend on the host's fixed sample
 * customers and orders.
 */
using System.IO.Compression;
using System.Net;
using System.Text;
using evrilix.Reporting.DataProviders;
using evrilix.Reporting.Repository;
using evrilix.Reporting.Web.Tests.Support;
using evrilix.Reporting.Web.WindowsClientWebDesigner.Client;
using Xunit;

namespace evrilix.Reporting.Web.Tests;

/// <summary>
/// W1 and W2: the desktop designer's lines (Support/WindowsClientDesigner.cs) against the example host, in
/// process, or against a started host when the setting EXAMPLE_URL (e.g. http://127.0.0.1:5084/) is given.
/// </summary>
public class WindowsClientTests : IClassFixture<ExampleHost>
{
    private readonly HttpClient _http;
    /// <summary>
    /// Null when EXAMPLE_URL is unset, which selects the in-process host in the constructor.
    /// </summary>
    private readonly string _url = Environment.GetEnvironmentVariable("EXAMPLE_URL");
    private readonly string _session;

    public WindowsClientTests(ExampleHost host)
    {
        // The fixture's client has a BaseAddress that stands in for the URL; a plain HttpClient
        // relies on the absolute URLs built from EXAMPLE_URL.
        _http = _url == null ? host.CreateClient() : new HttpClient();
        _url ??= _http.BaseAddress.ToString();
        // xUnit builds a new instance for each test, so every test gets its own session; the
        // Dispose test ending its session therefore cannot affect the others.
        _session = _http.GetStringAsync(_url + "WindowsClientDesignerSession").Result;
    }

    /// <summary>
    /// Reads the "Name" column of each row in row order; First throws if a row has no such column.
    /// </summary>
    private static List<string> Names(ITable table) => table.Rows.Select(r => r.Columns.First(c => c.ColumnName == "Name").Content.ToString()).ToList();

    [Fact]
    public void Data_gives_tables_rows_schema_row_and_sort_descriptions()
    {
        using var data = WindowsClientDesigner.OpenData(_http, _url, _session);

        Assert.Equal(new[] { "Customers", "Orders" }, data.Tables.Select(t => t.TableName));
        ITable customers = data.GetTable("Customers");
        Assert.Equal(new[] { "Alfred Muller", "Ana Trujillo", "Thomas Hardy", "Maria Larsson" }, Names(customers));
        Assert.Equal(new[] { "CustomerID", "Name", "City" }, customers.SchemaRow.Columns.Select(c => c.ColumnName));
        // The schema row carries the first data row's values, so column 1 holds the first
        // customer's name.
        Assert.Equal("Alfred Muller", customers.SchemaRow.Columns[1].Content);
        Assert.Contains("City DESC", customers.SortDescriptions);
    }

    [Fact]
    public void A_client_that_accepts_gzip_gets_the_data_compressed()
    {
        var request = new HttpRequestMessage(HttpMethod.Get, _url + "WindowsClientWebDesigner/WindowsClientWebDesigner/GetDatasourcePreparationData/" + _session + "/_");
        // Asking for gzip makes the host compress the response; the body is then decompressed by
        // hand so the check sees the JSON text.
        request.Headers.AcceptEncoding.ParseAdd("gzip");
        using var response = _http.SendAsync(request).Result;

        Assert.Equal(new[] { "gzip" }, response.Content.Headers.ContentEncoding);
        using var reader = new StreamReader(new GZipStream(response.Content.ReadAsStreamAsync().Result, CompressionMode.Decompress));
        Assert.Contains("\"TableName\":\"Customers\"", reader.ReadToEnd());
    }

    [Fact]
    public void Filter_sort_and_maximum_record_count_narrow_the_rows_and_the_option_reaches_the_host()
    {
        using var data = WindowsClientDesigner.OpenData(_http, _url, _session);
        ITable customers = data.GetTable("Customers");

        // Worked example: the filter keeps Alfred Muller and Maria Larsson, sorting by Name DESC
        // puts Maria Larsson first, and a maximum of 1 leaves only her.
        customers.ApplyFilter("City = Berlin");
        customers.ApplySort("Name DESC");
        ((ISupportTableOptions)customers).SetOption(TableOption.MaximumRecordCount, 1);

        Assert.Equal(new[] { "Maria Larsson" }, Names(customers));
        object max = null;
        // GetOption returns true when the option is known and passes its value out through the ref
        // argument.
        Assert.True(((ISupportTableOptions)customers).GetOption(TableOption.MaximumRecordCount, ref max));
        Assert.Equal(1, Convert.ToInt32(max));
        // A fresh GetTable call comes back unfiltered, so filter, sort and limit belong to the
        // table object they were applied to.
        Assert.Equal(new[] { "Alfred Muller", "Ana Trujillo", "Thomas Hardy", "Maria Larsson" }, Names(data.GetTable("Customers")));
    }

    [Fact]
    public void Child_table_follows_the_relation_and_the_parent_row_comes_back()
    {
        using var data = WindowsClientDesigner.OpenData(_http, _url, _session);
        ITableRelation relation = ((IDataProvider)data).GetRelation("Customers2Orders");

        // Index 2 is the third customer, Thomas Hardy, in the host's row order.
        ITableRow hardy = data.GetTable("Customers").Rows.ElementAt(2);
        var products = hardy.GetChildTable(relation).Rows.Select(r => r.Columns.First(c => c.ColumnName == "Product").Content);
        Assert.Equal(new object[] { "Biscuits", "Tea" }, products);

        ITableRow order106 = data.GetTable("Orders").Rows.Last();
        Assert.Equal("Maria Larsson", order106.GetParentRow(relation).Columns.First(c => c.ColumnName == "Name").Content);

        // the schema rows (the first rows) as well
        Assert.Equal("Alfred Muller", data.GetTable("Orders").SchemaRow.GetParentRow(relation).Columns.First(c => c.ColumnName == "Name").Content);
        // The Customers schema row is Alfred Muller, whose orders list Tea and then Coffee.
        var schemaProducts = data.GetTable("Customers").SchemaRow.GetChildTable(relation).Rows.Select(r => r.Columns.First(c => c.ColumnName == "Product").Content);
        Assert.Equal(new object[] { "Tea", "Coffee" }, schemaProducts);
    }

    [Fact]
    public void Parameter_values_reach_the_host_provider()
    {
        using var data = WindowsClientDesigner.OpenData(_http, _url, _session);
        _ = data.Tables; // loads the session's tables and parameters
        Assert.True(data.IsParametrized);

        // With City set to Berlin, the host returns only the two Berlin customers on the next
        // table read.
        data.ParameterBinder.UpdateParameterValues(new Dictionary<string, object> { ["City"] = "Berlin" });

        Assert.Equal(new[] { "Alfred Muller", "Maria Larsson" }, Names(data.GetTable("Customers")));
    }

    [Fact]
    public void Dispose_ends_the_session_and_an_unknown_session_is_refused()
    {
        // No using here, because Dispose is called explicitly partway through the test.
        var data = WindowsClientDesigner.OpenData(_http, _url, _session);
        ITable customers = data.GetTable("Customers");
        data.Dispose();

        // Assert.Throws requires exactly System.Exception, not a subtype.
        Assert.Throws<Exception>(() => customers.Rows.ToList()); // the session's tables are gone with it

        var again = Assert.Throws<Exception>(() => WindowsClientDesigner.OpenData(_http, _url, _session).Tables);
        Assert.Contains("BadRequest", again.Message);
        // A random GUID was never issued as a session, so the host must answer BadRequest with its
        // message in the body.
        var unknown = new SelratecHttpClient(_http).Get(_url + "WindowsClientWebDesigner/WindowsClientWebDesigner/GetDatasourcePreparationData/" + Guid.NewGuid() + "/_");
        Assert.Equal(HttpStatusCode.BadRequest, unknown.StatusCode);
        Assert.Contains("does not match a valid Web Designer session", (string)unknown.Result);
    }

    [Fact]
    public void Repository_stores_lists_reads_locks_and_deletes_an_item()
    {
        // Two repositories opened on the same session behave as separate clients, which the lock
        // checks below rely on.
        IRepository repository = WindowsClientDesigner.OpenRepository(_http, _url, _session);
        string id = "repository://" + Guid.NewGuid();
        // The UIName is URL-encoded in the metadata string and is expected back decoded as "Test
        // list".
        repository.CreateOrUpdateItem(new RepositoryItem(id, "UIName=Test%20list;FolderId=", RepositoryItemType.ProjectList.Value, DateTime.UtcNow), null, new MemoryStream(Encoding.UTF8.GetBytes("content of the list")));

        IRepository host = WindowsClientDesigner.OpenRepository(_http, _url, _session);
        Assert.Contains(host.GetAllItems(), item => item.InternalID == id && item.UIName == "Test list");
        Assert.Equal(RepositoryItemType.ProjectList.Value, host.GetItem(id).Type);
        var content = new MemoryStream();
        host.LoadItem(id, content);
        Assert.Equal("content of the list", Encoding.UTF8.GetString(content.ToArray()));

        // A lock held by one client blocks the other until it is released, after which the other
        // can take it.
        Assert.True(repository.LockItem(id));
        Assert.False(host.LockItem(id));
        repository.UnlockItem(id);
        Assert.True(host.LockItem(id));

        repository.DeleteItem(id);
        Assert.DoesNotContain(host.GetAllItems(), item => item.InternalID == id);
    }

    [Fact]
    public void Repository_refuses_unknown_and_malformed_sessions_and_reports_repository_errors()
    {
        var client = new SelratecHttpClient(_http);
        string handler = _url + "WebDesignerHandler/WebDesignerRepository/";

        // A well-formed but unknown instance id yields 410 Gone, while a value that is not a GUID
        // yields 400 BadRequest.
        var unknown = client.Get(handler + "GetItems/" + Guid.NewGuid());
        Assert.Equal(HttpStatusCode.Gone, unknown.StatusCode);
        Assert.Equal("Unknown Client Instance ID", unknown.Result);
        Assert.Equal(HttpStatusCode.BadRequest, client.Get(handler + "GetItems/not-a-guid").StatusCode);
        // A valid session asking for a missing item gets status 520, the code used for repository
        // errors.
        Assert.Equal((HttpStatusCode)520, client.Get(handler + "GetItemMetadata/" + _session + "?repoItemID=missing").StatusCode);
    }
}
