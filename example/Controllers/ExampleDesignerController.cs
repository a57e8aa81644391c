using evrilix.Reporting.Web.Example.Data;
using evrilix.Reporting.Web.WebReportDesigner.Server;

namespace evrilix.Reporting.Web.Example.Controllers;

/// <summary>
/// The host's part of the browser designer: the engine with the example data and repository, and the example
/// repository.
/// The setting "Designer:ProhibitedActions" (names of WebReportDesignerAction, comma separated) lists the
/// designer actions the host prohibits; by default none.
/// </summary>
public class ExampleDesignerController : WebReportDesignerController
{
    public override void OnProvideListLabel(ProvideListLabelContext provideListLabelContext)
    {
        // The engine gets the repository too: the designer's repository actions (copy, new folder, download)
        // and its preview work through the engine's repository.
        provideListLabelContext.NewInstance = ExampleSetup.CreateListLabel();
        provideListLabelContext.NewInstance.FileRepository = ExampleSetup.CreateRepository();
    }

    public override void OnProvideRepository(ProvideRepositoryContext provideRepositoryContext)
    {
        provideRepositoryContext.FileRepository = ExampleSetup.CreateRepository();
    }

    public override void OnProvideProhibitedActions(ProvideProhibitedActionsContext provideProhibitedActionsContext)
    {
        string setting = HttpContext.RequestServices.GetRequiredService<IConfiguration>()["Designer:ProhibitedActions"] ?? "";
        foreach (string name in setting.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            provideProhibitedActionsContext.ProhibitedActions.Add(Enum.Parse<WebReportDesignerAction>(name));
        }
    }
}
