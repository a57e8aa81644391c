/*
 * Declares editing of report container contents: table lines, table fields and sub-items, plus
 * creating containers and sub-items from data structures. Lines are located by a destination table
 * id and fields by a destination line id. Line methods return the enclosing SubItemTableBase, and
 * most field methods return the TableLineBase. Using aliases fix which EnumTableLineType and
 * EnumTableFieldType the signatures mean, since an alias takes precedence over a same-named type
 * from the namespace imports.
 */
namespace evrilix.Reporting.Web.WebReportDesigner.Server.Services;

using System.Collections.Generic;
using evrilix.Reporting.Dom;
using evrilix.Reporting.Web.WebReportDesigner.Server.Enums;
using evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels;
using EnumTableLineType = Enums.EnumTableLineType;
using EnumTableFieldType = Enums.EnumTableFieldType;

using JsonCreateNewSubItemBaseModel = JsonModels.CreateNewSubItemBaseModel;

internal interface IReportContainerService
{
  /// <summary>
  /// Moves a line in the table destinationTableID from oldLineIndex to newLineIndex. objectType
  /// gives the line kind, and the table is returned.
  /// </summary>
  SubItemTableBase MoveTableLine(IWebReportDesignerInstance instance, string destinationTableID, int oldLineIndex, int newLineIndex, EnumTableLineType objectType);
  SubItemTableBase DeleteTableLine(IWebReportDesignerInstance instance, string destinationTableID, string objectID, EnumTableLineType objectType);
  /// <summary>
  /// Takes a read-only collection of columns, a line name, the line type and an insertion index,
  /// newLineIndex.
  /// </summary>
  SubItemTableBase CreateNewTableLine(IWebReportDesignerInstance instance, IReadOnlyCollection<string> columns, string destinationTableID, string lineName, EnumTableLineType objectType, int newLineIndex);
  /// <summary>
  /// The flag is named forceSaveInvalidValue here, while the other copy methods use
  /// forceSaveInvalidFormula. Positional calls are unaffected, but named arguments must use this
  /// spelling.
  /// </summary>
  SubItemTableBase CreateCopyFromTableLine(IWebReportDesignerInstance instance, string destinationTableID, EnumTableLineType objectType, TableLineBase copyFromLine, bool forceSaveInvalidValue, int newLineIndex);
  TableLineBase MoveTableField(IWebReportDesignerInstance instance, string destinationLineID, int oldFieldIndex, int newFieldIndex);
  /// <summary>
  /// Moves a field position across several lines of one table at once, naming the table by tableId
  /// and the lines by lineIds. It returns the table rather than a line.
  /// </summary>
  SubItemTableBase MoveMultipleTableFields(IWebReportDesignerInstance instance, string tableId, IReadOnlyCollection<string> lineIds, int oldFieldIndex, int newFieldIndex);
  /// <summary>
  /// Deletes several fields from one line in a single call and returns that line.
  /// </summary>
  TableLineBase DeleteTableField(IWebReportDesignerInstance instance, string destinationLineID, IReadOnlyCollection<string> objectIDs);
  /// <summary>
  /// objectContent and objectContentMode are plain strings, and fieldIndex gives the insertion
  /// position in the line.
  /// </summary>
  TableLineBase CreateNewTableField(IWebReportDesignerInstance instance, string destinationLineID, EnumTableFieldType objectType, string objectContent, string objectContentMode, int fieldIndex);
  /// <summary>
  /// Takes an EnumChartCreationType instead of an EnumTableFieldType, and returns a
  /// ReportContainerObjectCreationChartResult instead of the line.
  /// </summary>
  ReportContainerObjectCreationChartResult CreateNewTableFieldChart(IWebReportDesignerInstance instance, string destinationLineID, EnumChartCreationType objectType, int fieldIndex);
  TableLineBase CreateCopyFromTableFieldList(IWebReportDesignerInstance instance, string destinationLineID, int fieldIndex, IReadOnlyCollection<TableField> fieldsToCopy, bool forceSaveInvalidFormula);
  /// <summary>
  /// Takes columns as a mutable List&lt;string&gt;, unlike the IReadOnlyCollection&lt;string&gt;
  /// that CreateNewTableLine takes.
  /// </summary>
  TableLineBase CreateTableFieldsFromDataStructures(IWebReportDesignerInstance instance, string destinationLineID, List<string> columns, int fieldIndex);
  DomItem UpdateReportContainerSubItem(IWebReportDesignerInstance instance, DomItem subItem, bool forceSaveInvalidFormula);
  /// <summary>
  /// Pairs with UpdateReportContainerSubItem the way UpdateObjectBooleanFeedback pairs with
  /// UpdateObject: it adds ignoreCollections and returns only a bool.
  /// </summary>
  bool UpdateReportContainerSubItemBooleanFeedback(IWebReportDesignerInstance instance, DomItem subItem, bool ignoreCollections, bool forceSaveInvalidFormula);
  DomItem DeleteSubItem(IWebReportDesignerInstance instance, string objectID);
  DomItem CreateCopyFromSubItem(IWebReportDesignerInstance instance, string destinationID, DomItem subItem, bool forceSaveInvalidFormula);
  /// <summary>
  /// Both creation methods take a filterCondition and a parentID besides their model.
  /// CreateNewTable also takes a lineName.
  /// </summary>
  DomItem CreateNewTable(IWebReportDesignerInstance instance, CreateNewTableModel createNewTableModel, string lineName, string filterCondition, string parentID);
  DomItem CreateNewSubItem(IWebReportDesignerInstance instance, JsonCreateNewSubItemBaseModel createNewSubItemBaseModel, string filterCondition, string parentID);
  /// <summary>
  /// Reorders the children of parentID from oldIndex to newIndex and returns a DomItem.
  /// </summary>
  DomItem ChangeOrderOfSubItems(IWebReportDesignerInstance instance, string parentID, int oldIndex, int newIndex);
  ObjectReportContainer CreateReportContainerWithFields(IWebReportDesignerInstance instance, CreateObjectFromDataStructureModel newObjectInformation);
  /// <summary>
  /// Adds to the container reportContainerInternalId under parentTableId, and returns the whole
  /// ObjectReportContainer rather than the new sub-item.
  /// </summary>
  ObjectReportContainer CreateNewSubItemFromDataStructure(IWebReportDesignerInstance instance, string reportContainerInternalId, string parentTableId, CreateObjectFromDataStructureModel newSubItemInfo);
  /// <summary>
  /// Changes the table id of the sub-item given by subItemInternalId to newTableId and returns that
  /// sub-item.
  /// </summary>
  SubItemBase ChangeTableId(IWebReportDesignerInstance instance, string subItemInternalId, string newTableId);
}
