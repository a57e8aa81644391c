/*
 * Declares the operations the designer server performs on the report parameters of a designer
 * session's project. These include reading or replacing the whole collection, adding or pasting a
 * parameter, changing it, setting its identifier, refreshing its property grid and removing it. A
 * single parameter is addressed by an id string.
 */
namespace evrilix.Reporting.Web.WebReportDesigner.Server.Services;

using evrilix.Reporting.Dom;
using evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels;

/// <summary>
/// Report parameters of the project and their property grid.
/// </summary>
internal interface IReportParameterService
{
  CollectionReportParameters GetReportParameters(IWebReportDesignerInstance instance);
  /// <summary>
  /// Takes and returns the whole collection, while the calls below work on a single parameter.
  /// </summary>
  CollectionReportParameters UpdateReportParameters(IWebReportDesignerInstance instance, CollectionReportParameters updatedReportParameters);
  ReportParameter AddDefaultReportParameter(IWebReportDesignerInstance instance);
  ReportParameter PasteNewReportparameter(IWebReportDesignerInstance instance, ReportParameter parameterToPaste);
  /// <summary>
  /// Sets one property from subDomItem and returns the parameter's refreshed property grid.
  /// </summary>
  PropertyGridDefinition FetchUpdatedReportParameterPropertyGridDefinition(IWebReportDesignerInstance instance, string propertyToUpdate, string reportParameterId, DomItem subDomItem, bool forceSaveInvalidFormula);
  ReportParameter GetUpdatedReportParameter(IWebReportDesignerInstance instance, string reportParameterIdentifier);
  ReportParameter UpdateReportParameter(IWebReportDesignerInstance instance, ReportParameter updatedReportParameter, bool forceSaveInvalidFormula);
  /// <summary>
  /// Takes the same property, id and subDomItem arguments as
  /// FetchUpdatedReportParameterPropertyGridDefinition, but returns the parameter itself instead of
  /// its property grid.
  /// </summary>
  ReportParameter ValidateAndSetReportParameterIdentifier(IWebReportDesignerInstance instance, string propertyToUpdate, string reportParameterId, DomItem subDomitem);
  bool RemoveReportParameter(IWebReportDesignerInstance instance, string reportParameterId);
}
