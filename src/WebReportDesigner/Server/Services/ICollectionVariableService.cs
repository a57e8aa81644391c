/*
 * Declares operations on a project's collection variables and on their items and columns, each
 * taking the designer instance first. The update and both paste methods take
 * forceSaveInvalidFormula. The add methods take a name, condition or column name, and the item and
 * column forms also take the current variable.
 */
namespace evrilix.Reporting.Web.WebReportDesigner.Server.Services;

using System.Collections.Generic;
using evrilix.Reporting.Dom;
using evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels;

internal interface ICollectionVariableService
{
  CollectionCollectionVariables GetCollectionVariables(IWebReportDesignerInstance instance);
  CollectionVariable AddDefaultCollectionVariable(IWebReportDesignerInstance instance, string name);
  /// <summary>
  /// Takes the whole edited set as a read-only collection and returns a
  /// CollectionCollectionVariables rather than a single variable.
  /// </summary>
  CollectionCollectionVariables UpdateCollectionVariables(IWebReportDesignerInstance instance, IReadOnlyCollection<CollectionVariable> updatedCollectionVariables, bool forceSaveInvalidFormula);
  CollectionVariable PasteNewCollectionVariable(IWebReportDesignerInstance instance, CollectionVariable colVarToPaste, bool forceSaveInvalidFormula);
  /// <summary>
  /// Both removal methods report only a bool. This one takes a CollectionVariableItemColumnModel,
  /// while RemoveLocalVariableItemsAndColumns takes a CollectionItemColumnModel.
  /// </summary>
  bool RemoveLocalCollectionVariables(IWebReportDesignerInstance instance, CollectionVariableItemColumnModel localModel);
  CollectionVariableCollectionItem AddDefaultCollectionVariableItem(IWebReportDesignerInstance instance, string condition, CollectionVariable currentCollectionVariable);
  /// <summary>
  /// Unlike AddDefaultCollectionVariableItem, this method names the parent variable by its ID
  /// string rather than passing the variable object.
  /// </summary>
  CollectionVariableCollectionItem PasteNewCollectionVariableCollectionItem(IWebReportDesignerInstance instance, string currentVariableID, CollectionVariableCollectionItem newItem, bool forceSaveInvalidFormula);
  bool RemoveLocalVariableItemsAndColumns(IWebReportDesignerInstance instance, CollectionItemColumnModel localModel);
  CollectionVariable AddDefaultCollectionVariableColumn(IWebReportDesignerInstance instance, string columnName, CollectionVariable currentCollection);
}
