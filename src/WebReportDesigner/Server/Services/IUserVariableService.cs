namespace evrilix.Reporting.Web.WebReportDesigner.Server.Services;

using System.Collections.Generic;
using evrilix.Reporting.Dom;

/// <summary>
/// User variables of the project.
/// </summary>
internal interface IUserVariableService
{
  CollectionUserVariables GetUserVariables(IWebReportDesignerInstance instance);
  /// <summary>
  /// Replaces all user variables with the given ones.
  /// </summary>
  CollectionUserVariables UpdateUserVariables(IWebReportDesignerInstance instance, IReadOnlyCollection<UserVariable> updatedUserVariables);
  UserVariable AddDefaultUserVariable(IWebReportDesignerInstance instance);
  bool RemoveUserVariable(IWebReportDesignerInstance instance, UserVariable variableToRemove);
  /// <summary>
  /// cutFlag keeps the pasted variable's name; a copy gets a new one.
  /// </summary>
  UserVariable PasteNewUserVariable(IWebReportDesignerInstance instance, UserVariable userVarToPaste, bool cutFlag);
}
