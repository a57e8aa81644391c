using evrilix.Reporting.Web.WindowsClientWebDesigner.Server;

namespace evrilix.Reporting.Web.Example.Data;

/// <summary>
/// What the example's controllers hand to the library: the engine with the example data, the repository
/// (folder from the setting "Repository:Folder", by default "Reports" beside the app) and the export folder.
/// </summary>
public static class ExampleSetup
{
    public static string RepositoryFolder { get; set; } = Path.Combine(AppContext.BaseDirectory, "Reports");

    public static string ExportPath { get; set; } = Path.Combine(Path.GetTempPath(), "evrilix.Reporting.Web.Example", "Export");

    public static void Configure(IConfiguration configuration)
    {
        RepositoryFolder = configuration["Repository:Folder"] ?? RepositoryFolder;
    }

    public static ListLabel CreateListLabel() => new ListLabel { DataSource = new ExampleDataProvider() };

    public static FileSystemRepository CreateRepository() => new FileSystemRepository(RepositoryFolder);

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
