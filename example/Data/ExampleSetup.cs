using evrilix.Reporting.Web.WindowsClientWebDesigner.Server;

namespace evrilix.Reporting.Web.Example.Data;

/// <summary>
/// What the example's controllers hand to the library: the engine with the example data, the repository
/// (folder from the setting "Repository:Folder", by default "Reports" beside the app) and the export folder.
/// </summary>
public static class ExampleSetup
{
    /// <summary>The repository ids of the sample projects in example/Reports.</summary>
    public const string CustomersReport = "repository://{5B0C3E1A-2F4D-4C8E-9A61-7D2B3C4E5F60}";

    public const string OrdersReport = "repository://{9E8D7C6B-5A49-4382-B1C0-D2E3F4A5B6C7}";

    public static string RepositoryFolder { get; set; } = Path.Combine(AppContext.BaseDirectory, "Reports");

    public static string ExportPath { get; set; } = Path.Combine(Path.GetTempPath(), "evrilix.Reporting.Web.Example", "Export");

    public static void Configure(IConfiguration configuration)
    {
        RepositoryFolder = configuration["Repository:Folder"] ?? RepositoryFolder;
    }

    public static ListLabel CreateListLabel() => new ListLabel { DataSource = new ExampleDataProvider() };

    public static FileSystemRepository CreateRepository() => new FileSystemRepository(RepositoryFolder);

    /// <summary>
    /// The host's part of the HTML5 viewer (its options' OnListLabelRequestDelegate): the engine with the example
    /// data and repository, opening the viewer's report, and the export folder.
    /// </summary>
    public static void OnHtml5ViewerListLabelRequest(object sender, ListLabelRequestEventArgs e)
    {
        e.NewInstance = CreateListLabel();
        e.NewInstance.FileRepository = CreateRepository();
        e.NewInstance.AutoProjectFile = e.ReportName;
        e.ExportPath = ExportPath;
    }

    /// <summary>
    /// Opens a session of the Windows client designer over the example data and repository; the desktop
    /// designer sends the returned id with each of its requests.
    /// </summary>
    public static string OpenWindowsClientSession()
    {
        var session = new WebdesignerInstance { Datasource = new ExampleDataProvider(), FileRepository = CreateRepository() };
        WindowsClientWebDesignerConfig.ClientManager.AddClientInstance(session);
        return session.ID;
    }
}
