using evrilix.Reporting.Web.Example.Data;
using evrilix.Reporting.Web.WebReportViewer;

namespace evrilix.Reporting.Web.Example.Controllers;

/// <summary>
/// The host's part of the viewer: the engine with the example data, and the example repository.
/// </summary>
public class ExampleViewerController : WebReportViewerController
{
    public override void OnProvideListLabel(ProvideListLabelContext provideListLabelContext)
    {
        provideListLabelContext.NewInstance = ExampleSetup.CreateListLabel();
        provideListLabelContext.ExportPath = ExampleSetup.ExportPath;
    }

    public override void OnProvideRepository(ProvideRepositoryContext provideRepositoryContext)
    {
        provideRepositoryContext.FileRepository = ExampleSetup.CreateRepository();
    }
}
