namespace evrilix.Reporting.Web.WebReportDesigner.Server.Services.Interfaces;

using System.Collections.Generic;
using evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels;

/// <summary>
/// Creates the start-up objects chosen in the project assistant for label, list and card projects.
/// Each call returns the created objects, or null without an instance.
/// </summary>
internal interface IProjectAssistantService
{
  IReadOnlyCollection<PrefetchedObjectModel> CreateNewLabelObjects(IWebReportDesignerInstance instance, CreateStartUpLabelObjects createStartUpLabelObjectsModel);
  IReadOnlyCollection<PrefetchedObjectModel> CreateNewListObjects(IWebReportDesignerInstance instance, CreateStartUpListObjects createStartUpListObjectsModel);
  IReadOnlyCollection<PrefetchedObjectModel> CreateNewCardObjects(IWebReportDesignerInstance instance, CreateStartUpCardObjects createStartUpCardObjectsModel);
}
