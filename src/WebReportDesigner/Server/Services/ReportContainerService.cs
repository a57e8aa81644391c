/*
 * Edits the report containers of the designer's current project. It adds, copies, moves and
 * deletes table lines, table fields and sub items, and it builds new tables and containers from
 * data structure columns. Nearly every public method first walks instance.CurrentProject.Objects,
 * looks only at objects whose exact type is ObjectReportContainer, and uses
 * ObjectListIterator.FindDomItemInObject to find its target by id, stopping at the first container
 * that holds it. Newly added lines and fields are taken from the end of their collection and moved
 * to the requested place: -1 leaves them last, -2 puts them first, and an index n puts them right
 * behind item n. Fields built from data columns get their kind from the expression type that the
 * formula editor service reports, and fields created one at a time copy filling, frame and font
 * from a neighbouring field.
 */
using evrilix.Reporting.Dom;
using evrilix.Reporting.Web.WebReportDesigner.Server.Enums;
using evrilix.Reporting.Web.WebReportDesigner.Server.Helper;
using evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels;
using System.Globalization;

namespace evrilix.Reporting.Web.WebReportDesigner.Server.Services;

/// <summary>
/// Keeps no state of its own besides the formula editor service. The designer instance is passed
/// into each call instead of being stored, and all edits go straight into the DOM objects reached
/// through that argument.
/// </summary>
internal class ReportContainerService : IReportContainerService
{
    /// <summary>
    /// Option number passed to LlGetOption and LlSetOption by the two field creation methods. They
    /// read its value, set it to 1 while the new field is added, and then put the read value back.
    /// </summary>
    private const int ProduceErrorMessagesOption = 377;

    /// <summary>
    /// Used only by AddTypedFieldFromColumnToTableLine to learn the expression type of a column. A
    /// PlatformNotSupportedException from it switches that method to plain quoted text fields.
    /// </summary>
    private IFormulaEditorService _formulaEditorService;

    public ReportContainerService(IFormulaEditorService formulaEditorService)
    {
        _formulaEditorService = formulaEditorService;
    }

    /// <summary>
    /// Adds one line to the table or static table with id destinationTableID, names it, fills it
    /// with one field per column and moves it behind newLineIndex. For a SubItemTable, objectType
    /// picks the header, data, footer, group header or group footer collection. For a static table
    /// objectType is ignored and a data line is always added. Returns the table, or null when the
    /// instance is null, the id is not found, the item is no table, or the line type has no case.
    /// </summary>
    public SubItemTableBase? CreateNewTableLine(IWebReportDesignerInstance instance, IReadOnlyCollection<string>? columns,
        string? destinationTableID, string? lineName,
        EnumTableLineType objectType, int newLineIndex)
    {
        if (instance == null)
        {
            return null;
        }

        DomItem? destinationTable = null;

        // Only objects whose runtime type is exactly ObjectReportContainer are searched, so
        // derived types are skipped. The first container in which the id is found ends the loop.
        foreach (var item in instance.CurrentProject.Objects)
        {
            if (item.GetType() == typeof(ObjectReportContainer))
            {
                destinationTable =
                    ObjectListIterator.FindDomItemInObject(item, destinationTableID, typeof(EnumPropertiesToIterateForSubItem));
                if (destinationTable != null)
                {
                    break;
                }
            }
        }

        if (destinationTable != null)
        {
            if (destinationTable is SubItemTable tableObject)
            {
                TableLineBase? newTableLineBase = AddTableLineToTable(tableObject, objectType);
                if (newTableLineBase == null)
                {
                    return null;
                }

                // An empty or null name keeps whatever name the new line got when it was created.
                if (!string.IsNullOrEmpty(lineName))
                {
                    newTableLineBase.Name = lineName;
                }

                // Each column string becomes one typed field, appended in the given order, so the
                // fields follow the order of columns.
                if (columns != null)
                {
                    foreach (var column in columns)
                    {
                        AddTypedFieldFromColumnToTableLine(instance, newTableLineBase, column);
                    }
                }

                // Passing objectType matters here. The helper defaults to the data lines, and
                // without this argument it would move the last data line instead of a new header,
                // footer or group line.
                return MoveNewCreatedTableLineBehindIndex(tableObject, newLineIndex, objectType);
            }

            if (destinationTable is SubItemStaticTable staticTableObject)
            {
                TableLineBase? newTableLineBase = AddTableLineToTable(staticTableObject);
                if (newTableLineBase == null)
                {
                    return null;
                }

                if (!string.IsNullOrEmpty(lineName))
                {
                    newTableLineBase.Name = lineName;
                }

                if (columns != null)
                {
                    foreach (var column in columns)
                    {
                        AddTypedFieldFromColumnToTableLine(instance, newTableLineBase, column);
                    }
                }

                // No line type is passed because static tables only have data lines.
                return MoveNewCreatedTableLineBehindIndex(staticTableObject, newLineIndex);
            }
        }

        return null;
    }

    /// <summary>
    /// Adds a line of objectType to the destination table and fills it from copyFromLine. The new
    /// line is named after the source with a loaded string appended in parentheses, so "Detail"
    /// becomes "Detail (" + LoadString(33740) + ")". Returns null when copyFromLine is null, the
    /// table is not found, or the line cannot be added.
    /// </summary>
    public SubItemTableBase? CreateCopyFromTableLine(IWebReportDesignerInstance instance,
        string? destinationTableID, EnumTableLineType objectType,
        TableLineBase? copyFromLine, bool forceSaveInvalidFormula, int newLineIndex)
    {
        if (instance == null)
        {
            return null;
        }

        DomItem? destinationTable = null;
        
        // The break check sits outside the type check here, but destinationTable only changes
        // inside it, so the result is the same first match as in CreateNewTableLine.
        foreach (var item in instance.CurrentProject.Objects)
        {
            if (item.GetType() == typeof(ObjectReportContainer))
            {
                destinationTable =
                    ObjectListIterator.FindDomItemInObject(item, destinationTableID, typeof(EnumPropertiesToIterateForSubItem));
            }

            if (destinationTable != null)
            {
                break;
            }
        }

        // Nothing is created when copyFromLine is null, even if the table exists.
        if (destinationTable != null && copyFromLine != null)
        {
            if (destinationTable is SubItemTable tableObject)
            {
                var newTableLineBase = AddTableLineToTable(tableObject, objectType);
                if (newTableLineBase == null)
                {
                    return null;
                }

                // For a data table only the field collection is copied into the new line, while a
                // static table copies the whole line below. forceSaveInvalidFormula is handed
                // through to the copy in both cases.
                newTableLineBase.Fields.CopyFrom(copyFromLine.Fields, forceSaveInvalidFormula);
                newTableLineBase.Name = copyFromLine.Name + " (" + instance.Ll.Core.LoadString(33740) + ")";
                return MoveNewCreatedTableLineBehindIndex(tableObject, newLineIndex, objectType);
            }

            if (destinationTable is SubItemStaticTable staticTableObject)
            {
                var newTableLineBase = AddTableLineToTable(staticTableObject);
                if (newTableLineBase == null)
                {
                    return null;
                }

                // Static tables hold only data lines, so the source line is copied as a
                // TableLineData.
                newTableLineBase.CopyFrom(copyFromLine as TableLineData,
                    forceSaveInvalidFormula);
                newTableLineBase.Name = copyFromLine.Name + " (" + instance.Ll.Core.LoadString(33740) + ")";
                return MoveNewCreatedTableLineBehindIndex(staticTableObject, newLineIndex);
            }
        }
        return null;
    }

    /// <summary>
    /// Moves the line at oldLineIndex to newLineIndex inside one line collection of the destination
    /// table. For a SubItemTable, objectType selects the collection, and any other value returns
    /// null before anything moves. For a static table the data lines are always used. Returns the
    /// table.
    /// </summary>
    public SubItemTableBase? MoveTableLine(IWebReportDesignerInstance instance, string? destinationTableID,
        int oldLineIndex, int newLineIndex, EnumTableLineType objectType)
    {
        if (instance == null)
        {
            return null;
        }

        DomItem? destinationTable = null;

        foreach (var item in instance.CurrentProject.Objects)
        {
            if (item.GetType() == typeof(ObjectReportContainer))
            {
                destinationTable =
                    ObjectListIterator.FindDomItemInObject(item, destinationTableID, typeof(EnumPropertiesToIterateForSubItem));
            }

            if (destinationTable != null)
            {
                break;
            }
        }

        if (destinationTable != null)
        {
            if (destinationTable is SubItemTable tableObject)
            {
                // Both indices are positions inside the one collection chosen by objectType, not
                // across all lines of the table.
                switch (objectType)
                {
                    case EnumTableLineType.TableLineHeader:
                        tableObject.Lines.Header.Move(oldLineIndex, newLineIndex);
                        break;
                    case EnumTableLineType.TableLineData:
                        tableObject.Lines.Data.Move(oldLineIndex, newLineIndex);
                        break;
                    case EnumTableLineType.TableLineFooter:
                        tableObject.Lines.Footer.Move(oldLineIndex, newLineIndex);
                        break;
                    case EnumTableLineType.TableLineGroupHeader:
                        tableObject.Lines.GroupHeader.Move(oldLineIndex, newLineIndex);
                        break;
                        
                    case EnumTableLineType.TableLineGroupFooter:
                        tableObject.Lines.GroupFooter.Move(oldLineIndex, newLineIndex);
                        break;
                    default:
                        return null;
                }
                return tableObject;
            }
            if (destinationTable is SubItemStaticTable staticTableObject)
            {
                staticTableObject.Lines.Data.Move(oldLineIndex, newLineIndex);
                return staticTableObject;
            }
        }

        return null;
    }
   /// <summary>
   /// Removes the line with id objectID from the destination table and returns the table.
   /// objectType picks the collection RemoveDomItem is called on, and for a SubItemTable an unknown
   /// type returns null without removing anything.
   /// </summary>
   public SubItemTableBase? DeleteTableLine(IWebReportDesignerInstance instance,
        string? destinationTableID, string? objectID, EnumTableLineType objectType)
    {
        if (instance == null)
        {
            return null;
        }

        DomItem? destinationTable = null;
        DomItem? lineToDelete = null;

        foreach (var item in instance.CurrentProject.Objects)
        {
            if (item.GetType() == typeof(ObjectReportContainer))
            {
                destinationTable =
                    ObjectListIterator.FindDomItemInObject(item, destinationTableID, typeof(EnumPropertiesToIterateForSubItem));
                if (destinationTable != null)
                {
                    // The line is searched only inside the found table, so an id that belongs to
                    // another table leaves lineToDelete null and the method returns null.
                    lineToDelete = ObjectListIterator.FindDomItemInObject(destinationTable, objectID, typeof(EnumPropertiesToIterateForSubItem));
                    break;
                }
            }

        }

        if (destinationTable != null && lineToDelete != null)
        {
            if (destinationTable is SubItemTable tableObject)
            {
                switch (objectType)
                {
                    case EnumTableLineType.TableLineHeader:
                        tableObject.Lines.Header.RemoveDomItem(lineToDelete);
                        break;
                    case EnumTableLineType.TableLineData:
                        tableObject.Lines.Data.RemoveDomItem(lineToDelete);
                        break;
                    case EnumTableLineType.TableLineFooter:
                        tableObject.Lines.Footer.RemoveDomItem(lineToDelete);
                        break;
                    case EnumTableLineType.TableLineGroupHeader:
                        tableObject.Lines.GroupHeader.RemoveDomItem(lineToDelete);
                        break;
                    case EnumTableLineType.TableLineGroupFooter:
                        tableObject.Lines.GroupFooter.RemoveDomItem(lineToDelete);
                        break;
                    default:
                        return null;
                }
                return tableObject;
            }
            if (destinationTable is SubItemStaticTable staticTableObject)
            {
                staticTableObject.Lines.Data.RemoveDomItem(lineToDelete);
                return staticTableObject;
            }
        }
        return null;
    }

    /// <summary>
    /// Adds one field of objectType to the line with id destinationLineID and sets its content.
    /// FinishTableFieldCreation then places it by fieldIndex and styles it from a neighbouring
    /// field. Returns the line, or null for a null instance, a missing id, an item that is no line,
    /// or a field type without a case.
    /// </summary>
    public TableLineBase? CreateNewTableField(IWebReportDesignerInstance instance,
        string? destinationLineID, EnumTableFieldType objectType, string? objectContent, string objectContentMode,
        int fieldIndex)
    {
        if (instance == null)
        {
            return null;
        }

        DomItem? currentLine = PrepareTableFieldCreation(instance, destinationLineID);

        // Lines are recognised by type, so an id that names some other DOM item, such as a table,
        // returns null.
        if (currentLine is TableLineBase tableLineBase)
        {
            // The value is saved before the option is set to 1, and it is restored on both the
            // normal path and the default path, so the setting in force before the call is back
            // once the field is added.
            var optionBackupValue = instance.Ll.Core.LlGetOption(ProduceErrorMessagesOption);
            TableFieldBase? newCreatedField = null;
            instance.Ll.Core.LlSetOption(ProduceErrorMessagesOption, 1);
            
            switch (objectType)
            {
                case EnumTableFieldType.TableFieldText:
                    var newText = tableLineBase.Fields.AddNewText();
                    newText.Contents = objectContent;
                    newCreatedField = newText;
                    break;

                case EnumTableFieldType.TableFieldDrawing:
                    var newDrawing = tableLineBase.Fields.AddNewDrawing();
                    newDrawing.Contents = objectContent;
                    newCreatedField = newDrawing;
                    break;

                case EnumTableFieldType.TableFieldBarcode:
                    var newBarcode = tableLineBase.Fields.AddNewBarcode();
                    newBarcode.Contents = objectContent;
                    newCreatedField = newBarcode;
                    break;

                // Checkbox, gauge, data graphic and chart fields get no content from
                // objectContent.
                case EnumTableFieldType.TableFieldCheckbox:
                    var newCheckbox = tableLineBase.Fields.AddNewCheckbox();
                    newCreatedField = newCheckbox;
                    break;

                case EnumTableFieldType.TableFieldPdf:
                    var newPdf = tableLineBase.Fields.AddNewPdf();
                    // objectContentMode is stored as the source mode. "0" puts objectContent into
                    // the file name and "1" into the formula; any other mode sets neither.
                    newPdf.Definition.Source.Mode = objectContentMode;
                    if (objectContentMode == "0")
                    {
                        newPdf.Definition.Source.FileInfo.FileName = objectContent;
                    }
                    else if (objectContentMode == "1")
                    {
                        newPdf.Definition.Source.Formula = objectContent;
                    }
                    newCreatedField = newPdf;
                    break;

                case EnumTableFieldType.TableFieldGauge:
                    // A new gauge is created as LlDomGaugeType.Linear.
                    var newGauge = tableLineBase.Fields.AddNewGauge(LlDomGaugeType.Linear);
                    newCreatedField = newGauge;
                    break;

                case EnumTableFieldType.TableFieldDataGraphic:
                    var newGraphic = tableLineBase.Fields.AddNewDataGraphic();
                    newCreatedField = newGraphic;                    
                    break;

                case EnumTableFieldType.TableFieldChart:
                    // Charts made here use LlChartType.Venn; pie and bar charts come from
                    // CreateNewTableFieldChart.
                    var newChart = tableLineBase.Fields.AddNewChart(LlChartType.Venn);
                    newCreatedField = newChart;
                    break;
                
                default:
                    instance.Ll.Core.LlSetOption(ProduceErrorMessagesOption, optionBackupValue);
                    return null;
            }
            
            instance.Ll.Core.LlSetOption(ProduceErrorMessagesOption, optionBackupValue);
            
            // Placing happens only after the option is restored. The move also decides which
            // neighbour the filling, frame and font are copied from.
            FinishTableFieldCreation(tableLineBase,
                newCreatedField, fieldIndex);

            return tableLineBase;
        }

        return null;
    }

    /// <summary>
    /// Works like CreateNewTableField but only for charts: CircleDonut gives a pie chart and
    /// BarRibbon a bar chart, and other creation types return null. The result pairs the new
    /// chart's InternalId with the line that holds it.
    /// </summary>
    public ReportContainerObjectCreationChartResult? CreateNewTableFieldChart(IWebReportDesignerInstance instance,
        string? destinationLineID, EnumChartCreationType objectType, int fieldIndex)
    {
        if (instance == null)
        {
            return null;
        }

        DomItem? currentLine = PrepareTableFieldCreation(instance, destinationLineID);

        if (currentLine is TableLineBase tableLineBase)
        {
            var optionBackupValue = instance.Ll.Core.LlGetOption(ProduceErrorMessagesOption);
            TableFieldBase? newCreatedField = null;
            instance.Ll.Core.LlSetOption(ProduceErrorMessagesOption, 1);
            
            TableFieldChart? newChart = null;
            switch (objectType)
            {
                case EnumChartCreationType.CircleDonut:
                    newChart = tableLineBase.Fields.AddNewChart(LlChartType.Pie);
                    newCreatedField = newChart;
                    break;

                case EnumChartCreationType.BarRibbon:
                    newChart = tableLineBase.Fields.AddNewChart(LlChartType.Bar);
                    newCreatedField = newChart;
                    break;

                default:
                    instance.Ll.Core.LlSetOption(ProduceErrorMessagesOption, optionBackupValue);
                    return null;
            }
            
            instance.Ll.Core.LlSetOption(ProduceErrorMessagesOption, optionBackupValue);
            
            FinishTableFieldCreation(tableLineBase,
                newCreatedField, fieldIndex);
            
            // newChart is set on every path that reaches this line, because the default case
            // returns early.
            return new ReportContainerObjectCreationChartResult(newChart.InternalId, tableLineBase);
        }

        return null;
    }

    /// <summary>
    /// Recreates each field of fieldsToCopy in the line with id destinationLineID. A new field of
    /// the same kind is added, and CopyFrom then copies the source's settings into it. An input
    /// field of none of the four handled classes yields no new field and is skipped. With
    /// fieldIndex -1 the copies stay at the end in the given order.
    /// </summary>
    public TableLineBase? CreateCopyFromTableFieldList(IWebReportDesignerInstance instance,
        string? destinationLineID, int fieldIndex,
        IReadOnlyCollection<TableField>? fieldsToCopy, bool forceSaveInvalidFormula)
    {
        if (instance == null)
        {
            return null;
        }

        DomItem? currentLine = null;
        // -2 is mapped to -1, so the first copy goes to currentFieldIndex + 1 = 0. Other values
        // start at fieldIndex itself.
        var currentFieldIndex = fieldIndex == -2 ? -1 : fieldIndex;

        foreach (var item in instance.CurrentProject.Objects)
        {
            if (item.GetType() == typeof(ObjectReportContainer))
            {
                currentLine =
                    ObjectListIterator.FindDomItemInObject(item, destinationLineID, typeof(EnumPropertiesToIterateForSubItem));
            }

            if (currentLine != null)
            {
                break;
            }
        }

        if (currentLine is TableLineBase tableLineBase)
        {
            // No fieldsToCopy copies nothing. Enum.Parse throws if ObjectTypeForPropertyGrid does
            // not name an EnumTableFieldType member.
            foreach (var field in fieldsToCopy ?? [])
            {
                TableField? newField = null;
                switch (Enum.Parse<EnumTableFieldType>(field.ObjectTypeForPropertyGrid))
                {
                    case EnumTableFieldType.TableFieldText:
                        newField = tableLineBase.Fields.AddNewText();
                        break;
                    case EnumTableFieldType.TableFieldDrawing:
                        newField = tableLineBase.Fields.AddNewDrawing();
                        break;
                    case EnumTableFieldType.TableFieldBarcode:
                        newField = tableLineBase.Fields.AddNewBarcode();
                        break;
                    case EnumTableFieldType.TableFieldChart:
                        // A chart copy is created as a pie chart before CopyFrom runs on it.
                        newField = tableLineBase.Fields.AddNewChart(LlChartType.Pie);
                        break;
                    case EnumTableFieldType.TableFieldRtf:
                        newField = tableLineBase.Fields.AddNewRtf();
                        break;
                    // TableInputFieldBase covers four input field classes, so the runtime type of
                    // the source picks which one is added.
                    case EnumTableFieldType.TableInputFieldBase:
                        if (field is TableInputFieldButton)
                        {
                            newField = tableLineBase.Fields.AddNewInputButton();
                        }
                        else if (field is TableInputFieldCheckbox)
                        {
                            newField = tableLineBase.Fields.AddNewInputCheckbox();
                        }
                        else if (field is TableInputFieldComboBox)
                        {
                            newField = tableLineBase.Fields.AddNewInputComboBox();
                        }
                        else if (field is TableInputFieldEdit)
                        {
                            newField = tableLineBase.Fields.AddNewInputEdit();
                        }

                        break;
                    case EnumTableFieldType.TableFieldTable:
                        newField = tableLineBase.Fields.AddNewTable();
                        break;
                    case EnumTableFieldType.TableFieldDataGraphic:
                        newField = tableLineBase.Fields.AddNewDataGraphic();
                        break;
                    case EnumTableFieldType.TableFieldCheckbox:
                        newField = tableLineBase.Fields.AddNewCheckbox();
                        break;
                    case EnumTableFieldType.TableFieldGauge:
                        newField = tableLineBase.Fields.AddNewGauge(LlDomGaugeType.Linear);
                        break;
                    case EnumTableFieldType.TableFieldHtml:
                        newField = tableLineBase.Fields.AddNewHtml();
                        break;
                    case EnumTableFieldType.TableFieldPdf:
                        newField = tableLineBase.Fields.AddNewPdf();
                        break;

                    default:
                        if (field is TableFieldExtensionObject)
                        {
                            tableLineBase.Fields.AddNewExtensionObject(field.InternalObjectType);
                        }

                        break;
                }

                if (newField != null)
                {
                    newField.CopyFrom(field, forceSaveInvalidFormula);

                    // The copied field was just appended. For fieldIndex 0 or more,
                    // currentFieldIndex moves forward after each copy, so the fields stay in order
                    // after the target. For example, with fieldIndex 1 the copies land at 2, 3, 4
                    // and so on. -2 starts before the first field, so the copies land at 0, 1, 2.
                    var lastFieldIndex = tableLineBase.Fields.Count - 1;
                    if (fieldIndex >= 0 || fieldIndex == -2)
                    {
                        tableLineBase.Fields.Move(lastFieldIndex, currentFieldIndex + 1);
                        currentFieldIndex++;
                    }
                }
            }
            return tableLineBase;
        }
        return null;
    }

    /// <summary>
    /// Adds one typed field per column string to the line with id destinationLineID and positions
    /// them by fieldIndex. Unlike CreateNewTableField, no filling, frame or font is copied from
    /// neighbouring fields, though fields on data lines still get the default filling. Returns the
    /// line, or null if it is not found.
    /// </summary>
    public TableLineBase? CreateTableFieldsFromDataStructures(IWebReportDesignerInstance instance, string? destinationLineID,
        List<string> columns, int fieldIndex)
    {
        if (instance == null)
        {
            return null;
        }

        DomItem? currentLine = null;

        foreach (var item in instance.CurrentProject.Objects)
        {
            if (item.GetType() == typeof(ObjectReportContainer))
            {
                currentLine =
                    ObjectListIterator.FindDomItemInObject(item, destinationLineID, typeof(EnumPropertiesToIterateForSubItem));
            }

            if (currentLine != null)
            {
                break;
            }
        }

        // The columns are reversed in place, which changes the caller's list. Each field is moved
        // to fieldIndex + 1, or to 0 for -2, so every new field lands ahead of the ones added
        // before it. Reversing first keeps the final order the same as the given order. Other
        // values such as -1 append the fields, so the given order is kept as it is.
        if (fieldIndex >= 0 || fieldIndex == -2)
        {
            columns.Reverse();
        }
        
        if (currentLine is TableLineBase tableLineBase)
        {
            foreach (var column in columns)
            {
                AddTypedFieldFromColumnToTableLine(instance, tableLineBase, column);
                
                var lastFieldIndex = tableLineBase.Fields.Count - 1;
                if (fieldIndex >= 0)
                {
                    // For example, take a line with fields x0 and x1, fieldIndex 1 and columns A,
                    // B, which are reversed to B, A. B is added at 2 and stays there. A is added
                    // at 3 and moved to 2, which pushes B to 3. The result is x0, x1, A, B.
                    tableLineBase.Fields.Move(lastFieldIndex, fieldIndex + 1);
                }
                else if (fieldIndex == -2 && lastFieldIndex > 0)
                {
                    tableLineBase.Fields.Move(lastFieldIndex, 0);
                }
            }
            return tableLineBase;
        }
        return null;
    }

    /// <summary>
    /// Moves one field of the line with id destinationLineID from oldFieldIndex to newFieldIndex.
    /// Returns the line, or null when the id does not name a table line.
    /// </summary>
    public TableLineBase? MoveTableField(IWebReportDesignerInstance instance, string? destinationLineID,
        int oldFieldIndex,
        int newFieldIndex)
    {
        if (instance == null)
        {
            return null;
        }

        DomItem? destinationTable = null;

        foreach (var item in instance.CurrentProject.Objects)
        {
            if (item.GetType() == typeof(ObjectReportContainer))
            {
                destinationTable =
                    ObjectListIterator.FindDomItemInObject(item, destinationLineID, typeof(EnumPropertiesToIterateForSubItem));
                if (destinationTable != null)
                {
                    break;
                }
            }
        }

        if (destinationTable != null)
        {
            if (destinationTable is TableLineBase targetLine)
            {
                targetLine.Fields.Move(oldFieldIndex, newFieldIndex);
                return targetLine;
            }
        }

        return null;
    }
    
    /// <summary>
    /// Applies the same field move to several lines of one table, so fields at the same index in
    /// each listed line move together. Line ids are searched only inside the found table, and ids
    /// that are missing or do not name lines are skipped. Returns the table after all lines are
    /// handled.
    /// </summary>
    public SubItemTableBase? MoveMultipleTableFields(IWebReportDesignerInstance instance, string? tableId, IReadOnlyCollection<string> lineIds,
        int oldFieldIndex, int newFieldIndex)
    {
        if (instance == null)
        {
            return null;
        }

        DomItem? destinationTable = null;
        
        foreach (var item in instance.CurrentProject.Objects)
        {
            if (item.GetType() == typeof(ObjectReportContainer))
            {
                destinationTable =
                    ObjectListIterator.FindDomItemInObject(item, tableId, typeof(EnumPropertiesToIterateForSubItem));
                if (destinationTable != null)
                {
                    // If tableId matches an item that is not a table, the loop goes on to the next
                    // container instead of stopping.
                    if (destinationTable is SubItemTableBase tableBase)
                    {
                        foreach (var lineId in lineIds)
                        {
                            var lineDomItem = ObjectListIterator.FindDomItemInObject(tableBase, lineId, typeof(EnumPropertiesToIterateForSubItem));
                            if (lineDomItem != null && lineDomItem is TableLineBase lineBase)
                            {
                                lineBase.Fields.Move(oldFieldIndex, newFieldIndex);
                            }
                        }
                        
                        return tableBase;
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Removes the fields with the given ids from the line with id destinationLineID and returns
    /// the line. Returns null for a null instance, a null or empty objectIDs, a missing line, or an
    /// item that is no line.
    /// </summary>
    public TableLineBase? DeleteTableField(IWebReportDesignerInstance instance,
        string? destinationLineID, IReadOnlyCollection<string>? objectIDs)
    {
        DomItem? destinationTable = null;
        var fieldsToDelete = new List<DomItem?>();

        if (instance != null && objectIDs != null)
        {
            foreach (var item in instance.CurrentProject.Objects)
            {
                if (item.GetType() == typeof(ObjectReportContainer))
                {
                    destinationTable =
                        ObjectListIterator.FindDomItemInObject(item, destinationLineID,
                            typeof(EnumPropertiesToIterateForSubItem));
                    if (destinationTable != null)
                    {
                        // All fields are looked up before any removal starts, so every search runs
                        // on the unchanged line. An id that is not found adds a null entry.
                        foreach (var objectID in objectIDs)
                        {
                            fieldsToDelete.Add(ObjectListIterator.FindDomItemInObject(destinationTable, objectID, typeof(EnumPropertiesToIterateForSubItem)));
                        }
                        break;
                    }
                }
            }

            if (destinationTable != null && fieldsToDelete.Count > 0)
            {
                if (destinationTable is TableLineBase targetLine)
                {
                    foreach (var fieldToDelete in fieldsToDelete)
                    {
                        targetLine.Fields.RemoveDomItem(fieldToDelete); 
                    }

                    return targetLine;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Creates a table or a static table under the container or table with id parentID and fills it
    /// from createNewTableModel. It returns the item parentID found, not the new table. parent is
    /// always the top-level container, and its width sets the column widths.
    /// </summary>
    public DomItem? CreateNewTable(IWebReportDesignerInstance instance, CreateNewTableModel createNewTableModel,
        string? lineName, string? filterCondition, string? parentID)
    {
        if (instance == null)
        {
            return null;
        }

        DomItem? parent = null;
        DomItem? rc = null;

        foreach (var item in instance.CurrentProject.Objects)
        {
            if (item.GetType() == typeof(ObjectReportContainer))
            {
                // A top-level container is matched directly by its InternalId before its contents
                // are searched.
                if (item.InternalId == parentID)
                {
                    rc = item;
                    parent = item;
                    break;
                }

                rc = ObjectListIterator.FindDomItemInObject(item, parentID, typeof(EnumPropertiesToIterateForSubItem));
                if (rc != null)
                {
                    parent = item;
                    break;
                }
            }
        }

        // Nothing is built when parentID is unknown; rc is then null and is returned as such.
        if (rc != null && parent != null)
        {
            SubItemTable? newTable = null;
            SubItemStaticTable? newStaticTable = null;

            if (rc is ObjectReportContainer rcObject)
            {
                // The static table is chosen only when the model names exactly one table and its
                // TableName equals the string loaded for 67079. Every other model builds data
                // tables.
                if (createNewTableModel.Tables.Count == 1 &&
                    createNewTableModel.Tables[0].TableName == instance.Ll.Core.LoadString(67079))
                {
                    newStaticTable = rcObject.SubItems.AddNewStaticTable();
                }
                else
                {
                    // Each table entry's TableName is overwritten with the Name of the first
                    // current data source table whose DisplayName matches. Entries without a match
                    // keep their TableName. This changes the caller's model objects.
                    foreach (var dsStructureItem in createNewTableModel.Tables)
                    {
                        foreach (var dataSourceTable in instance.CurrentTables)
                        {
                            if (dataSourceTable.Value.DisplayName == dsStructureItem.DisplayName)
                            {
                                dsStructureItem.TableName = dataSourceTable.Value.Name;
                                break;
                            }
                        }
                    }

                    // The data table is created empty here; its TableId, filter, nested tables and
                    // lines are set below.
                    newTable = rcObject.SubItems.AddNewTable();
                }
            }
            else if (rc is SubItemTableBase sit)
            {
                if (createNewTableModel.Tables.Count == 1 &&
                    createNewTableModel.Tables[0].TableName == instance.Ll.Core.LoadString(67079))
                {
                    newStaticTable = sit.SubItems.AddNewStaticTable();
                }
                else
                {
                    foreach (var dsStructureItem in createNewTableModel.Tables)
                    {
                        foreach (var dataSourceTable in instance.CurrentTables)
                        {
                            if (dataSourceTable.Value.DisplayName == dsStructureItem.DisplayName)
                            {
                                dsStructureItem.TableName = dataSourceTable.Value.Name;
                                break;
                            }
                        }
                    }
                    newTable = sit.SubItems.AddNewTable();
                }
            }

            // The parent container's Width is parsed as an integer and shared among the columns by
            // integer division. For example, "90000" with 4 columns gives 22500 each. With no
            // columns the full width is kept.
            var newWidth = int.Parse(((ObjectReportContainer)parent).Position.Width);
            if (createNewTableModel.Columns.Count > 0)
            {
                newWidth = newWidth / createNewTableModel.Columns.Count;
            }

            if (newTable != null)
            {
                newTable.TableId = createNewTableModel.Tables[0].TableName;
                newTable.Filter = filterCondition;

                // Every further table is nested in the previous one, with its RelationName as
                // RelationId and the same filter. For tables A, B, C the result is A containing B
                // containing C, and newTable ends up as C.
                if (createNewTableModel.Tables.Count != 1)
                {
                    for (int i = 1; i < createNewTableModel.Tables.Count; i++)
                    {
                        newTable = newTable.SubItems.AddNewTable();
                        newTable.TableId = createNewTableModel.Tables[i].TableName;
                        newTable.RelationId = createNewTableModel.Tables[i].RelationName;
                        newTable.Filter = filterCondition;
                    }
                }
                // Header, data and footer lines are filled only in the innermost table, with its
                // TableId as data source.
                if (createNewTableModel.Columns.Count() > 0)
                {
                    FillNewTableWithContent(instance, newTable, newTable.TableId!, createNewTableModel.Columns,
                    newWidth.ToString(), lineName);
                }
            }
            else if (newStaticTable != null)
            {
                // A static table gets the filter only when it is non-null, while a data table gets
                // filterCondition assigned as it is.
                if (filterCondition != null)
                {
                    newStaticTable.Filter = filterCondition;
                }

                if (createNewTableModel.Columns.Count > 0)
                {
                    // A static table gets a single data line. Each column string becomes a text
                    // field's Contents exactly as given, unlike the typed fields of data tables.
                    TableLineData newLine = newStaticTable.Lines.Data.AddNew();
                    newLine.Name = lineName;
                    
                    foreach (var column in createNewTableModel.Columns)
                    {
                        var newTextElement = newLine.Fields.AddNewText();
                        newTextElement.Contents = column;
                        newTextElement.Width = newWidth.ToString();
                        InitTableFieldDefaults(newTextElement);
                    }
                }
            }
        }

        return rc;
    }

    /// <summary>
    /// Sets TableId on the sub item with id subItemInternalId and returns it. A found item that is
    /// not a SubItemBase is left unchanged, and null is returned.
    /// </summary>
    public SubItemBase? ChangeTableId(IWebReportDesignerInstance instance,
        string? subItemInternalId, string? newTableId)
    {
        if (instance == null)
        {
            return null;
        }

        DomItem? searchObject = null;

        foreach (var item in instance.CurrentProject.Objects)
        {
            if (item.GetType() == typeof(ObjectReportContainer))
            {
                searchObject = ObjectListIterator.FindDomItemInObject(item, subItemInternalId, typeof(EnumPropertiesToIterateForSubItem));
                if (searchObject != null)
                {
                    break;
                }
            }
        }

        if (searchObject != null)
        {
            if (searchObject is SubItemBase subItemBase)
            {
                subItemBase.TableId = newTableId;
            }

            return searchObject as SubItemBase;
        }

        return null;
    }

    /// <summary>
    /// Finds the stored sub item whose InternalId equals subItem's and copies subItem's settings
    /// into it, so the stored object is updated in place and keeps its position in the DOM. The
    /// second CopyFrom argument is false, so collections are not ignored here. Returns the stored
    /// object, or null if none was found.
    /// </summary>
    public DomItem? UpdateReportContainerSubItem(IWebReportDesignerInstance instance, DomItem? subItem, bool forceSaveInvalidFormula)
    {
        if (instance == null)
        {
            return null;
        }

        DomItem? searchObject = null;

        foreach (var item in instance.CurrentProject.Objects)
        {
            if (item.GetType() == typeof(ObjectReportContainer))
            {
                searchObject = ObjectListIterator.FindDomItemInObject(item, subItem.InternalId, typeof(EnumPropertiesToIterateForSubItem));
                if (searchObject != null)
                {
                    break;
                }
            }
        }

        if (searchObject != null)
        {
            searchObject.CopyFrom(subItem, false, true, forceSaveInvalidFormula);
            return searchObject;
        }

        return null;
    }

    /// <summary>
    /// The same search and copy as UpdateReportContainerSubItem, but ignoreCollections can leave
    /// the stored sub item's collections untouched, and only whether a sub item with that
    /// InternalId was found and updated is returned.
    /// </summary>
    public bool UpdateReportContainerSubItemBooleanFeedback(IWebReportDesignerInstance instance, DomItem? subItem,
        bool ignoreCollections, bool forceSaveInvalidFormula)
    {
        if (instance == null)
        {
            return false;
        }

        DomItem? searchObject = null;

        foreach (var item in instance.CurrentProject.Objects)
        {
            if (item.GetType() == typeof(ObjectReportContainer))
            {
                searchObject = ObjectListIterator.FindDomItemInObject(item, subItem.InternalId, typeof(EnumPropertiesToIterateForSubItem));
                if (searchObject != null)
                {
                    break;
                }
            }
        }

        if (searchObject != null)
        {
            // ignoreCollections is handed on as the second CopyFrom argument, where the other
            // update method passes false.
            searchObject.CopyFrom(subItem, ignoreCollections, true, forceSaveInvalidFormula);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Finds the parent that holds the sub item with id objectID, then finds the sub item inside
    /// that parent, and removes it from the parent's SubItems. The parent may be a container or a
    /// table. Returns the parent, or null when either lookup fails or the parent is neither kind.
    /// </summary>
    public DomItem? DeleteSubItem(IWebReportDesignerInstance instance, string objectID)
    {
        if (instance == null)
        {
            return null;
        }

        DomItem? subItemParent = null;
        DomItem? subItemToDelete = null;

        foreach (var item in instance.CurrentProject.Objects)
        {
            if (item.GetType() == typeof(ObjectReportContainer))
            {
                // The parent is found first because the sub item has to be removed from the
                // SubItems collection of that specific parent.
                subItemParent = ObjectListIterator.FindSubItemParentByInternalID(item, objectID);
                if (subItemParent != null)
                {
                    subItemToDelete = ObjectListIterator.FindDomItemInObject(subItemParent, objectID, typeof(EnumPropertiesToIterateForSubItem));
                    break;
                }
            }
        }

        if (subItemParent != null && subItemToDelete != null)
        {
            if (subItemParent is ObjectReportContainer rc)
            {
                rc.SubItems.Remove(subItemToDelete as SubItemCore);
                return rc;
            }

            if (subItemParent is SubItemTableBase sit)
            {
                sit.SubItems.Remove(subItemToDelete as SubItemCore);
                return sit;
            }
        }

        return null;
    }

    /// <summary>
    /// Adds a new sub item of the same kind as subItem to the container or table with id
    /// destinationID, then copies subItem into it. Tables, static tables, charts, crosstabs and
    /// Gantt charts are handled. Any other kind adds nothing, but the destination is still
    /// returned.
    /// </summary>
    public DomItem? CreateCopyFromSubItem(IWebReportDesignerInstance instance,
        string destinationID, DomItem? subItem, bool forceSaveInvalidFormula)
    {
        if (instance == null)
        {
            return null;
        }

        DomItem? destinationParent = null;

        foreach (var item in instance.CurrentProject.Objects)
        {
            if (item.GetType() == typeof(ObjectReportContainer))
            {
                destinationParent =
                    ObjectListIterator.FindDomItemInObject(item, destinationID, typeof(EnumPropertiesToIterateForSubItem));
                if (destinationParent != null)
                {
                    break;
                }
            }
        }

        if (destinationParent != null)
        {
            if (destinationParent is ObjectReportContainer rc)
            {
                var destinationObject = rc;

                if (subItem is SubItemTable sitTable)
                {
                    var typedSubItemBase = destinationObject.SubItems.AddNewTable();
                    typedSubItemBase.CopyFrom(sitTable, forceSaveInvalidFormula);
                }
                else if (subItem is SubItemStaticTable sitStaticTable)
                {
                    var typedSubItemBase = destinationObject.SubItems.AddNewStaticTable();
                    typedSubItemBase.CopyFrom(sitStaticTable, forceSaveInvalidFormula);
                }
                else if (subItem is SubItemChart subItemChart)
                {
                    // The chart is created with the source's chart type, parsed from the
                    // ChartEngine.ChartType string. Enum.Parse throws if that string is neither an
                    // LlChartType member name nor a number.
                    var typedSubItemBase = destinationObject.SubItems.AddNewChart(
                        (LlChartType)Enum.Parse(typeof(LlChartType), subItemChart.Definition.ChartEngine.ChartType)
                    );
                    typedSubItemBase.CopyFrom(subItemChart, forceSaveInvalidFormula);
                }
                else if (subItem is SubItemCrosstab subItemCrosstab)
                {
                    var typedSubItemBase = destinationObject.SubItems.AddNewCrosstab();
                    typedSubItemBase.CopyFrom(subItemCrosstab, forceSaveInvalidFormula);
                }
                else if (subItem is SubItemGanttChart subItemGantt)
                {
                    var typedSubItemBase = destinationObject.SubItems.AddNewGantt();
                    typedSubItemBase.CopyFrom(subItemGantt, forceSaveInvalidFormula);
                }
                return rc;
            }

            if (destinationParent is SubItemTableBase sit)
            {
                var destinationObject = sit;

                if (subItem is SubItemTable sitTable)
                {
                    var typedSubItemBase = destinationObject.SubItems.AddNewTable();
                    typedSubItemBase.CopyFrom(sitTable, forceSaveInvalidFormula);
                }
                else if (subItem is SubItemStaticTable sitStaticTable)
                {
                    var typedSubItemBase = destinationObject.SubItems.AddNewStaticTable();
                    typedSubItemBase.CopyFrom(sitStaticTable, forceSaveInvalidFormula);
                }
                else if (subItem is SubItemChart subItemChart)
                {
                    var typedSubItemBase = destinationObject.SubItems.AddNewChart(
                       (LlChartType)Enum.Parse(typeof(LlChartType), subItemChart.Definition.ChartEngine.ChartType)
                    );
                    typedSubItemBase.CopyFrom(subItemChart, forceSaveInvalidFormula);
                }
                else if (subItem is SubItemCrosstab subItemCrosstab)
                {
                    var typedSubItemBase = destinationObject.SubItems.AddNewCrosstab();
                    typedSubItemBase.CopyFrom(subItemCrosstab, forceSaveInvalidFormula);
                }
                else if (subItem is SubItemGanttChart subItemGantt)
                {
                    var typedSubItemBase = destinationObject.SubItems.AddNewGantt();
                    typedSubItemBase.CopyFrom(subItemGantt, forceSaveInvalidFormula);
                }
                return sit;
            }
        }

        return null;
    }

    /// <summary>
    /// Moves a sub item from oldIndex to newIndex within the SubItems of the container or table
    /// with id parentID. The found item is returned even when it is neither kind, and in that case
    /// nothing moves.
    /// </summary>
    public DomItem? ChangeOrderOfSubItems(IWebReportDesignerInstance instance, string parentID,
        int oldIndex, int newIndex)
    {
        if (instance == null)
        {
            return null;
        }

        DomItem? destinationParent = null;

        foreach (var item in instance.CurrentProject.Objects)
        {
            if (item.GetType() == typeof(ObjectReportContainer))
            {
                // A top-level container is matched directly by its InternalId before its contents
                // are searched.
                if (item.InternalId == parentID)
                {
                    destinationParent = item;
                    break;
                }

                destinationParent =
                    ObjectListIterator.FindDomItemInObject(item, parentID, typeof(EnumPropertiesToIterateForSubItem));
                if (destinationParent != null)
                {
                    break;
                }
            }
        }

        if (destinationParent != null)
        {
            if (destinationParent is ObjectReportContainer rc)
            {
                rc.SubItems.Move(oldIndex, newIndex);
            }

            if (destinationParent is SubItemTableBase sit)
            {
                sit.SubItems.Move(oldIndex, newIndex);
            }
        }
        return destinationParent;
    }

    /// <summary>
    /// Creates a sub item under the container or table with id parentID and returns the item that
    /// id found. Only a chart under an item that is itself an ObjectReportContainer is created;
    /// other sub item types or other parents change nothing.
    /// </summary>
    public DomItem? CreateNewSubItem(IWebReportDesignerInstance instance,
        CreateNewSubItemBaseModel createNewSubItemBaseModel, string? filterCondition, string? parentID)
    {
        if (instance == null)
        {
            return null;
        }

        DomItem? parent = null;
        DomItem? rc = null;

        foreach (var item in instance.CurrentProject.Objects)
        {
            if (item.GetType() == typeof(ObjectReportContainer))
            {
                if (item.InternalId == parentID)
                {
                    rc = item;
                    parent = item;
                    break;
                }

                rc = ObjectListIterator.FindDomItemInObject(item, parentID, typeof(EnumPropertiesToIterateForSubItem));
                if (rc != null)
                {
                    parent = item;
                    break;
                }
            }
        }

        if (rc != null && parent != null)
        {
            if (rc is ObjectReportContainer rcObject && createNewSubItemBaseModel.SubItemType == EnumSubItemType.SubItemChart)
            {
                var newChart = rcObject.SubItems.AddNewChart(LlChartType.Pie);

                var sourcePath = "";
                // Each table appends ";Name(Relation)", so the path starts with a semicolon. For
                // example, table A with relation r1 and table B with r2 give ";A(r1);B(r2)".
                foreach (var dsStructureTable in createNewSubItemBaseModel.Tables)
                {
                    sourcePath = $"{sourcePath};{dsStructureTable.TableName}({dsStructureTable.RelationName})";
                }

                newChart.SourceTablePath = sourcePath;
                newChart.Filter = filterCondition;
            }
        }

        return rc;
    }

    /// <summary>
    /// Adds a new report container at the position and size given in the model and fills it with a
    /// table built from the model's columns. No parent table id is passed, so the fill uses its
    /// default of "".
    /// </summary>
    public ObjectReportContainer? CreateReportContainerWithFields(IWebReportDesignerInstance instance,
        CreateObjectFromDataStructureModel newObjectInformation)
    {
        if (instance == null)
        {
            return null;
        }

        // The container is added to the project first, and its Position values are then copied one
        // by one from the model.
        ObjectReportContainer newReportContainer = instance.CurrentProject.Objects.AddNewReportContainer();
        newReportContainer.Position.Left = newObjectInformation.position.Left;
        newReportContainer.Position.Top = newObjectInformation.position.Top;

        newReportContainer.Position.Width = newObjectInformation.position.Width;
        newReportContainer.Position.Height = newObjectInformation.position.Height;

        FillReportContainerWithInformationFromDataStructure(instance, newReportContainer, newObjectInformation);

        return newReportContainer;
    }

    /// <summary>
    /// Fills the existing container with id reportContainerInternalId. When no id is given, or no
    /// top-level object has that id, a new container is added instead.
    /// </summary>
    public ObjectReportContainer? CreateNewSubItemFromDataStructure(IWebReportDesignerInstance instance,
        string? reportContainerInternalId, string? parentTableId, CreateObjectFromDataStructureModel newSubItemInfo)
    {
        if (instance == null)
        {
            return null;
        }

        if (reportContainerInternalId != null)
        {
            var reportContainers = instance.CurrentProject.Objects;
            // Only top-level objects are compared, so an id of a nested item never matches here.
            foreach (var reportContainer in reportContainers)
            {
                if (reportContainer.InternalId == reportContainerInternalId)
                {
                    var rptContainer = (reportContainer as ObjectReportContainer);
                    FillReportContainerWithInformationFromDataStructure(instance, rptContainer, newSubItemInfo,
                        parentTableId);
                    return rptContainer;
                }
            }
        }

        var newItem = instance.CurrentProject.Objects.AddNewReportContainer();
        // A new container is 10000 wide per column. For example, 3 columns give "30000", so each
        // column ends up 10000 wide after the fill divides the width.
        newItem.Position.Width = (10000 * newSubItemInfo.contents.Length).ToString();

        FillReportContainerWithInformationFromDataStructure(instance, newItem, newSubItemInfo, parentTableId);

        return newItem;
    }

    /// <summary>
    /// Adds one data table to the container, nested in the table with id parentTableId when a sub
    /// table is requested, and fills it with header, data and footer fields for each column.
    /// </summary>
    private void FillReportContainerWithInformationFromDataStructure(IWebReportDesignerInstance instance,
        ObjectReportContainer newReportContainer, CreateObjectFromDataStructureModel newItemInfo,
        string parentTableId = "")
    {
        // The container width is split evenly in float arithmetic, with parsing and formatting
        // both in the invariant culture so that a "." decimal point works on any server locale.
        // For example, "25000" over 4 columns gives "6250".
        var columnWidth = (float.Parse(newReportContainer.Position.Width, CultureInfo.InvariantCulture) / newItemInfo.contents.Length).ToString(CultureInfo.InvariantCulture);
        
        SubItemTable? newTable = null;
        // A sub table is tried only when the container already has sub items. If parentTableId is
        // not found there, the table is added at container level instead.
        if (newItemInfo.addObjAs == EnumAddObjectAs.SubTable && newReportContainer.SubItems.Count > 0)
        {
            var parent = ObjectListIterator.FindDomItemInObject(newReportContainer, parentTableId, typeof(EnumPropertiesToIterateForSubItem));
            if (parent != null)
            {
                newTable = ((SubItemTableBase)parent).SubItems.AddNewTable();
            }
        }

        if (newTable == null)
        {
            newTable = newReportContainer.SubItems.AddNewTable();
        }
        
        // FillNewTableWithContent sets TableId too. Afterwards the filter is set only when one is
        // given, while RelationId is set from the model every time.
        FillNewTableWithContent(instance, newTable, newItemInfo.tableId, newItemInfo.contents, columnWidth);
        newTable.TableId = newItemInfo.tableId;
        
        if (newItemInfo.filterCondition != null)
        {
            newTable.Filter = newItemInfo.filterCondition;
        }
        
        newTable.RelationId = newItemInfo.relationId;
    }

    /// <summary>
    /// Makes sure the table has a header, a data and a footer line, reusing the first existing line
    /// of each kind. It then adds one field per column to all three lines with the given width. The
    /// header and data lines take lineName; the footer line keeps its own name.
    /// </summary>
    private void FillNewTableWithContent(IWebReportDesignerInstance instance, SubItemTable newTable, string dataSource,
        IReadOnlyCollection<string> columns,
        string columnWidth, string lineName = "")
    {
        if (newTable.TableId != dataSource)
        {
            newTable.TableId = dataSource;
        }

        TableLineBase headerLine = null;
        if (newTable.Lines.Header.Count > 0)
        {
            // An existing line is reused, so the new fields are appended after any fields it
            // already has.
            headerLine = newTable.Lines.Header.First();
        }
        else
        {
            headerLine = newTable.Lines.Header.AddNew();
        }

        headerLine.Name = lineName;

        TableLineBase dataLine = null;
        if (newTable.Lines.Data.Count > 0)
        {
            dataLine = newTable.Lines.Data.First();
        }
        else
        {
            dataLine = newTable.Lines.Data.AddNew();
        }

        dataLine.Name = lineName;

        TableLineBase footerLine = null;
        if (newTable.Lines.Footer.Count > 0)
        {
            footerLine = newTable.Lines.Footer.First();
        }
        else
        {
            footerLine = newTable.Lines.Footer.AddNew();
        }

        foreach (var column in columns)
        {
            var newHeaderField = headerLine.Fields.AddNewText();
            // The header caption is the last part of the column after splitting on ',', '.', ':'
            // and '@', wrapped in double quotes. For example, Orders.Customer.Name gives the
            // contents "Name" with the quotes included.
            var splitArray = column.Split(',', '.', ':', '@');
            var lastItem = splitArray[splitArray.Length - 1];
            newHeaderField.Contents = "\"" + lastItem + "\"";
            newHeaderField.Width = columnWidth;

            // Only the data field is typed by its expression; the header and footer fields are
            // always text.
            var newDataField = AddTypedFieldFromColumnToTableLine(instance, dataLine, column);
            newDataField.Width = columnWidth;

            var newFooterField = footerLine.Fields.AddNewText();
            newFooterField.Width = columnWidth;

            // The column type defaults to string. It is looked up in the data provider's schema
            // for the table by the column's last name part.
            var type = typeof(string);

            try
            {
                // A data provider that throws NotImplementedException here leaves the type as
                // string, so that column gets no sum footer.
                var typeColumns = instance.Ll.GetDataProvider().GetTable(dataSource).SchemaRow.Columns;

                foreach (var typecolumn in typeColumns)
                {
                    if (typecolumn.ColumnName == lastItem)
                    {
                        type = typecolumn.DataType;
                        break;
                    }
                }
            }
            catch (NotImplementedException)
            {
            }

            // Only exactly typeof(int) qualifies, so long, decimal or double columns keep an empty
            // footer. An int column Orders.Amount gets the footer Sum(Orders.Amount,false).
            if (type == typeof(int))
            {
                newFooterField.Contents = "Sum(" + column + ",false)";
            }
        }
    }

    /// <summary>
    /// Applied only to fields on data lines: by AddTypedFieldFromColumnToTableLine, and for the
    /// static table text fields in CreateNewTable.
    /// </summary>
    private static void InitTableFieldDefaults(TableFieldBase newField)
    {
        newField.Filling.Style = "0";
    }
    
    /// <summary>
    /// Adds a field for a column expression, its kind following the expression type: drawings and
    /// barcodes get their own field type and every other type gets a text field, each with the
    /// column as Contents. Returns the new field so callers can set its width.
    /// </summary>
    private TableFieldBase AddTypedFieldFromColumnToTableLine(IWebReportDesignerInstance instance, TableLineBase tableLineBase,
        string column)
    {
        var type = LlExprType.String;
        bool isDataLine = tableLineBase is TableLineData;
        bool listLabelIsAvailable = true;
        
        // When the formula editor service throws PlatformNotSupportedException, no type is known,
        // and a text field with the column wrapped in double quotes is added instead of the bare
        // expression. Other exceptions are not caught here.
        try
        {
            type = _formulaEditorService.GetExpressionType(instance, column);
        }
        catch (Exception ex) when (ex is PlatformNotSupportedException)
        {
            listLabelIsAvailable = false;
        }
        
        if (listLabelIsAvailable == false)
        {
            var newTextElement = tableLineBase.Fields.AddNewText();
            newTextElement.Contents = "\"" + column + "\"";
            if (isDataLine)
            {
                InitTableFieldDefaults(newTextElement);
            }
            return newTextElement;
        }
        
        TableFieldBase newField = null;
        
        switch (type)
        {
            case LlExprType.Drawing:
                var newDrawingElement = tableLineBase.Fields.AddNewDrawing();
                newDrawingElement.Contents = column;
                newField = newDrawingElement;
                break;

            case LlExprType.Barcode:
                var newBarcodeElement = tableLineBase.Fields.AddNewBarcode();
                newBarcodeElement.Contents = column;
                newField = newBarcodeElement;
                break;

            default:
                var newTextElement = tableLineBase.Fields.AddNewText();
                newTextElement.Contents = column;
                newField = newTextElement;
                break;
        }
        
        // Only data lines get the default filling; header and footer fields keep theirs.
        if (isDataLine)
        {
            InitTableFieldDefaults(newField);
        }

        return newField;
    }

    /// <summary>
    /// Adds one line and returns it. A SubItemTable uses lineType to pick the collection and
    /// returns null for any other value. A SubItemStaticTable always gets a data line, whatever
    /// lineType says.
    /// </summary>
    private static TableLineBase? AddTableLineToTable(SubItemTableBase tableBase,
        EnumTableLineType lineType = EnumTableLineType.TableLineData)
    {
        TableLineBase? newTableLineBase = null;
        
        if (tableBase is SubItemTable sit)
        {
            switch (lineType)
            {
                case EnumTableLineType.TableLineHeader:
                    newTableLineBase = sit.Lines.Header.AddNew();
                    break;

                case EnumTableLineType.TableLineData:
                    newTableLineBase = sit.Lines.Data.AddNew();
                    break;
                
                case EnumTableLineType.TableLineFooter:
                    newTableLineBase = sit.Lines.Footer.AddNew();
                    break;

                case EnumTableLineType.TableLineGroupHeader:
                    newTableLineBase = sit.Lines.GroupHeader.AddNew();
                    break;

                case EnumTableLineType.TableLineGroupFooter:
                    newTableLineBase = sit.Lines.GroupFooter.AddNew();
                    break;
            }
        }
        
        if (tableBase is SubItemStaticTable staticTableBase)
        {
            newTableLineBase = staticTableBase.Lines.Data.AddNew();
        }

        return newTableLineBase;
    }

    private static SubItemTableBase? MoveNewCreatedTableLineBehindIndex(SubItemTableBase tableBase,
        int newLineIndex, EnumTableLineType lineType = EnumTableLineType.TableLineData)
    {
        if (newLineIndex != -1)
        {
            if (tableBase is SubItemTable sit)
            {
                int targetIndex = newLineIndex + 1;
                if (newLineIndex == -2)
                {
                    targetIndex = 0;
                }

                if (targetIndex >= 0)
                {
                    // lineType must match the collection the line was added to, or a different
                    // line would be moved.
                    switch (lineType)
                    {
                        case EnumTableLineType.TableLineHeader:
                            sit.Lines.Header.Move(sit.Lines.Header.Count - 1,
                                targetIndex);
                            break;

                        case EnumTableLineType.TableLineData:
                            sit.Lines.Data.Move(sit.Lines.Data.Count - 1,
                                targetIndex);
                            break;

                        case EnumTableLineType.TableLineFooter:
                            sit.Lines.Footer.Move(sit.Lines.Footer.Count - 1,
                                targetIndex);
                            break;

                        case EnumTableLineType.TableLineGroupHeader:
                            sit.Lines.GroupHeader.Move(sit.Lines.GroupHeader.Count - 1,
                                targetIndex);
                            break;

                        case EnumTableLineType.TableLineGroupFooter:
                            sit.Lines.GroupFooter.Move(sit.Lines.GroupFooter.Count - 1,
                                targetIndex);
                            break;
                    }
                }
            }
            else if (tableBase is SubItemStaticTable staticTable)
            {
                int targetIndex = newLineIndex + 1;
                if (newLineIndex == -2)
                {
                    targetIndex = 0;
                }

                if (targetIndex >= 0)
                {
                    staticTable.Lines.Data.Move(staticTable.Lines.Data.Count - 1,
                        targetIndex);
                }
            }
        }

        return tableBase;
    }

    /// <summary>
    /// Finds the item with id destinationLineID in the first top-level container that holds it; the
    /// callers check whether it is a TableLineBase. The instance must not be null, since it is used
    /// without a check.
    /// </summary>
    private DomItem? PrepareTableFieldCreation(IWebReportDesignerInstance instance,
        string? destinationLineID)
    {
        DomItem? currentLine = null;

        foreach (var item in instance.CurrentProject.Objects)
        {
            if (item.GetType() == typeof(ObjectReportContainer))
            {
                currentLine =
                    ObjectListIterator.FindDomItemInObject(item, destinationLineID, typeof(EnumPropertiesToIterateForSubItem));
            }

            if (currentLine != null)
            {
                break;
            }
        }

        return currentLine;
    }

    /// <summary>
    /// Moves the field just appended to a line into its place, then copies filling, frame and, for
    /// text and barcode fields, the font of a neighbouring field onto it.
    /// </summary>
    private void FinishTableFieldCreation(TableLineBase currentLine, TableFieldBase? newCreatedField,
        int fieldIndex)
    {
        var lastFieldIndex = currentLine.Fields.Count - 1;
        var targetFieldIndex = lastFieldIndex;
        
        // With only one field and fieldIndex 0, the field stays at 0 and targetFieldIndex stays 0,
        // so the neighbour check below skips the styling.
        if (fieldIndex == 0 && lastFieldIndex == 0)
        {
            currentLine.Fields.Move(lastFieldIndex, fieldIndex);
        }
        else if (fieldIndex >= 0)
        {
            // fieldIndex n puts the field right behind field n. For example, with three existing
            // fields and the new one at 3, n = 0 moves it to 1. -1, and -2 on a line with a single
            // field, leave it last.
            currentLine.Fields.Move(lastFieldIndex, fieldIndex + 1);
            targetFieldIndex = fieldIndex + 1;
        }
        else if (fieldIndex == -2 && lastFieldIndex > 0)
        {
            currentLine.Fields.Move(lastFieldIndex, 0);
            targetFieldIndex = 0;
        }
        
        if (newCreatedField != null)
        {
            // A neighbour exists unless the field is alone. At index 0 the field after it is the
            // reference; at any other index it is the field before it. So a new first field copies
            // field 1, a field placed at 2 copies field 1, and a field left last copies the one
            // just before it.
            if (targetFieldIndex > 0 || (targetFieldIndex == 0 && lastFieldIndex > 0))
            {
                var refField = (targetFieldIndex == 0 && targetFieldIndex < lastFieldIndex) ? currentLine.Fields[targetFieldIndex + 1] : currentLine.Fields[ targetFieldIndex - 1];
                if (refField is TableFieldBase typedRefField)
                {
                    // Filling and frame are copied for every field kind, without forcing invalid
                    // formulas to be saved.
                    newCreatedField.Filling.CopyFrom(typedRefField.Filling, forceSaveInvalidFormula: false);
                    newCreatedField.Frame.CopyFrom(typedRefField.Frame, forceSaveInvalidFormula: false);
                    try
                    {
                        // The font is read by property name through GetObject and given only to
                        // text and barcode fields; other field kinds keep their own font.
                        var refFont = new PropertyFontExt(typedRefField.GetObject("Font", true));
                        if (newCreatedField is TableFieldText textField)
                        {
                            textField.Font.CopyFrom(refFont, forceSaveInvalidFormula: false);
                        }
                        else if (newCreatedField is TableFieldBarcode barcodeField)
                        {
                            barcodeField.Font.CopyFrom(refFont, forceSaveInvalidFormula: false);
                        }
                    }
                    catch(LL_UnknownProperty_Exception)
                    {
                        //Ignore Exception - this Field has no Font
                    }
                }
            }
        }
    }
}
