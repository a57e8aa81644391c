using evrilix.Reporting.Web.WebReportDesigner.Server;
using evrilix.Reporting.Web.WebReportViewer;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddControllersWithViews().AddNewtonsoftJson();
builder.Services.AddMemoryCache();

evrilix.Reporting.Web.Example.Data.ExampleSetup.Configure(builder.Configuration);

var app = builder.Build();
app.UseStaticFiles();
app.UseRouting();

#pragma warning disable CS0618 // RegisterRoutes is the registration the library offers
WebReportViewerConfig.RegisterRoutes(app, "WebReportViewer", "WebReportViewer");
#pragma warning restore CS0618
WebReportDesignerConfig.RegisterRoutes(app, "WebReportDesigner", "WebReportDesigner");
app.MapControllerRoute("default", "{controller=Home}/{action=Index}/{id?}");

app.Run();

/// <summary>The host's entry point, named for the in-process tests.</summary>
public partial class Program { }
