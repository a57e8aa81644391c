using evrilix.Reporting.Web.WebReportDesigner.Server;
using evrilix.Reporting.Web.WebReportViewer;
using evrilix.Reporting.Web.WindowsClientWebDesigner.Server;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddControllersWithViews(options => options.Filters.Add<evrilix.Reporting.Web.HttpResponseExceptionFilter>()).AddNewtonsoftJson();
// The Windows client designer keeps its sessions in the library's cache and its data objects in the DI cache: one cache.
builder.Services.AddSingleton(evrilix.Reporting.Web.MemoryCacheHelper.Default);
builder.Services.AddAuthorization(options => options.AddPolicy("AuthorizationMode", policy =>
    policy.RequireAssertion(_ => WindowsClientWebDesignerConfig.AuthenticationMode == WindowsClientWebDesignerAuthenticationModes.None)));

evrilix.Reporting.Web.Example.Data.ExampleSetup.Configure(builder.Configuration);

var app = builder.Build();
app.UseRouting();
app.UseAuthorization();

#pragma warning disable CS0618 // RegisterRoutes is the registration the library offers
WebReportViewerConfig.RegisterRoutes(app, "WebReportViewer", "WebReportViewer");
WebReportDesignerConfig.RegisterRoutes(app, "WebReportDesigner", "WebReportDesigner");
#pragma warning restore CS0618
WindowsClientWebDesignerConfig.RegisterRoutes(app);
// The obsolete HTML5 viewer: its controller's actions under the prefix its page and pictures use.
app.MapControllerRoute("Html5Viewer", "Html5Viewer/{action}", defaults: new { controller = "Html5Viewer" });
// Opens a session of the Windows client designer and shows its id.
app.MapGet("/WindowsClientDesignerSession", () => evrilix.Reporting.Web.Example.Data.ExampleSetup.OpenWindowsClientSession());
app.MapControllerRoute("default", "{controller=Home}/{action=Index}/{id?}");

app.Run();

/// <summary>The host's entry point, named for the in-process tests.</summary>
public partial class Program { }
