using evrilix.Reporting.Web.Example.Data;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;

namespace evrilix.Reporting.Web.Tests.Support;

/// <summary>
/// The example host in process, with its own copy of the example repository so that tests which change
/// the repository do not touch the shipped sample projects or each other.
/// </summary>
public class ExampleHost : WebApplicationFactory<Program>
{
    public string RepositoryFolder { get; } = Path.Combine(Path.GetTempPath(), "evrilix.Reporting.Web.Tests", Guid.NewGuid().ToString("N"));

    public ExampleHost()
    {
        Directory.CreateDirectory(RepositoryFolder);
        string shipped = Path.Combine(AppContext.BaseDirectory, "Reports");
        if (Directory.Exists(shipped))
        {
            foreach (string file in Directory.GetFiles(shipped))
            {
                File.Copy(file, Path.Combine(RepositoryFolder, Path.GetFileName(file)));
            }
        }
    }

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseSetting("Repository:Folder", RepositoryFolder);
    }
}
