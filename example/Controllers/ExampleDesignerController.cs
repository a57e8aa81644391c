using evrilix.Reporting.Web.Example.Data;
using evrilix.Reporting.Web.WebReportDesigner.Server;

namespace evrilix.Reporting.Web.Example.Controllers;

/// <summary>
/// The host's part of the browser designer: the engine with the example data, and the example repository.
/// </summary>
public class ExampleDesignerController : WebReportDesignerController
{
    public override void OnProvideListLabel(ProvideListLabelContext provideListLabelContext)
    {
        provideListLabelContext.NewInstance = ExampleSetup.CreateListLabel();
    }

    public override void OnProvideRepository(ProvideRepositoryContext provideRepositoryContext)
    {
        provideRepositoryContext.FileRepository = ExampleSetup.CreateRepository();
    }
}
