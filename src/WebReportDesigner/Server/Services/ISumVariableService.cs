namespace evrilix.Reporting.Web.WebReportDesigner.Server.Services;

using System.Collections.Generic;
using evrilix.Reporting.Dom;

/// <summary>
/// Sum variables of the project.
/// </summary>
internal interface ISumVariableService
{
  CollectionSumVariables GetSumVariables(IWebReportDesignerInstance instance);
  /// <summary>
  /// Replaces all sum variables with the given ones.
  /// </summary>
  CollectionSumVariables UpdateSumVariables(IWebReportDesignerInstance instance, IReadOnlyCollection<SumVariable> updatedSumVariables);
  SumVariable AddDefaultSumVariable(IWebReportDesignerInstance instance);
  bool RemoveSumVariable(IWebReportDesignerInstance instance, SumVariable variableToRemove);
  /// <summary>
  /// cutFlag keeps the pasted variable's name; a copy gets a new one.
  /// </summary>
  SumVariable PasteNewSumVariable(IWebReportDesignerInstance instance, SumVariable sumVarToPaste, bool cutFlag);
}
