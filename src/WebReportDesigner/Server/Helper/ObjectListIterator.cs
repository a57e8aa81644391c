/*
 * Walks a report object tree in several ways. It builds a nested ObjectListItem outline from
 * container and table sub items, searches DOM items by InternalId through their browsable
 * properties, and searches the outline by UUID. It also maps DOM types to localized display
 * strings and renders table fields to SVG text. FillReportContainerRecursively and
 * SubItemsIterator call each other to build the outline, while
 * GenerateReportContainerFieldSVGsRecursively descends containers, tables, lines and fields and
 * appends to a list the caller owns. The class holds no state, and every search is depth-first,
 * returning the first hit or null.
 */
using evrilix.Reporting.Dom;
using evrilix.Reporting.Web.WebReportDesigner.Server.Helper;
using evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;

namespace evrilix.Reporting.Web.WebReportDesigner.Server.Helper
{
    /// <summary>
    /// Contains methods for evaluating and parsing an object tree.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    [Browsable(false)]
    static class ObjectListIterator
    {
        /// <summary>
        /// Returns the parent <see cref="DomItem"/> associated with an object ID.
        /// </summary>
        /// <param name="item">An object representing <see cref="DomItem"/>.</param>
        /// <param name="objectId">An ID assigned to an object.</param>
        /// <returns>Null or the parent <see cref="DomItem"/> as object associated with the passed ID.</returns>
        public static DomItem FindSubItemParentByInternalID(DomItem item, string objectId)
        {
            // Only properties whose Browsable attribute matches true are reflected, so properties
            // marked Browsable(false) are never searched.
            foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(item, new Attribute[] { new BrowsableAttribute(true) }))
            {
                var type = property.PropertyType;
                // Collection-typed properties, tested against the open generic
                // DomCollectionBase<>, are walked element by element; table-lines properties are
                // handled by the else branch instead.
                if (type.InheritsOrImplements(typeof(DomCollectionBase<>)))
                {
                    var obj = property.GetValue(item);
                    var subitems = obj as ICollection;
                    // Elements are dynamic, so InternalId and the recursive overload are resolved
                    // at runtime. A direct match returns item, the owner of the collection, not
                    // the matched element. For a container C holding sub item T with id "x", the
                    // result is C.
                    foreach (dynamic subitem in subitems)
                    {
                        if (subitem.InternalId == objectId)
                            return item;
                        else if (FindSubItemParentByInternalID(subitem, objectId) is var recursiveSubItem && recursiveSubItem != null)
                            return recursiveSubItem;
                    }
                    continue;
                }
                else if (type.InheritsOrImplements(typeof(PropertyTableLinesStaticTable)) || type.InheritsOrImplements(typeof(PropertyTableLines)))
                    if (FindSubItemParentByInternalID((dynamic)property.GetValue(item), objectId) is var recursiveSubItem && recursiveSubItem != null)
                        return recursiveSubItem;
            }

            // Reached when no collection or table-lines property leads to the ID. The item's own
            // InternalId is never compared, so asking for the root's ID yields null.
            return null;
        }

        /// <summary>
        /// Gets a <see cref="ObjectReportContainer"/> and calls <c>SubItemsIterator</c>,
        /// or gets a <see cref="SubItemTable"/> or a <see cref="SubItemStaticTable"/> and calls <c>SubItemsIterator</c>.
        /// </summary>
        /// <param name="obj">An object representing type <see cref="DomItem"/>.</param>
        /// <param name="domItem">The container whose sub items are processed.</param>
        public static void FillReportContainerRecursively(ObjectListItem obj, DomItem domItem)
        {
            // Only these three types are accepted; any other DomItem throws ArgumentException, so
            // callers must pass a container or one of the two table kinds.
            switch (domItem)
            {
                case ObjectReportContainer reportContainer:
                    SubItemsIterator(obj, reportContainer.SubItems);
                    break;

                #region SubItemTable
                case SubItemTable table:
                    SubItemsIterator(obj, table.SubItems);
                    break;
                #endregion

                #region SubItemStaticTable
                case SubItemStaticTable staticTable:
                    SubItemsIterator(obj, staticTable.SubItems);
                    break;
                #endregion

                default:
                    throw new ArgumentException("Passed domItem is not supported");
            }
        }

        /// <summary>
        /// Returns the first <see cref="DomItem"/> in a <see cref="DomItem"/> array to match the passed ID or null.
        /// </summary>
        /// <param name="internalId">The ID assigned to an object.</param>
        /// <param name="list">An array of type <see cref="DomItem"/>.</param>
        /// <returns>The first <see cref="DomItem"/> in a <see cref="DomItem"/> array to match the passed ID or null.</returns>
        public static DomItem FindItemInList(string internalId, DomItem[] list)
        {
            // Linear scan where the first match wins; duplicate IDs later in the array are never
            // reached.
            foreach (DomItem domItem in list)
                if (domItem.InternalId == internalId)
                    return domItem;
            return null;
        }

        /// <summary>
        /// Returns the <see cref="ObjectListItem"/> that matches the passed ID or null.
        /// </summary>
        /// <param name="objectList">A list of <see cref="ObjectListItem"/>.</param>
        /// <param name="linkUUID">An ID assigned to a <see cref="ObjectListItem"/>.</param>
        /// <returns>The <see cref="ObjectListItem"/> that matches the passed ID or null.</returns>
        public static ObjectListItem FindObjectToLinkToRecursively(List<ObjectListItem> objectList, string linkUUID)
        {
            // Pre-order depth-first: a node is checked before its children, and an earlier
            // sibling's whole subtree before the next sibling.
            foreach (ObjectListItem listItem in objectList)
            {
                if (listItem.UUID == linkUUID)
                {
                    return listItem;
                }
                // Children must be non-null; empty lists are skipped without recursing.
                if (listItem.Children.Count > 0)
                {
                    ObjectListItem childObject = FindObjectToLinkToRecursively(listItem.Children, linkUUID);
                    if (childObject != null)
                    {
                        return childObject;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Recursively processes contents of subItems collection.
        /// </summary>
        /// <param name="obj">An object or a child of <see cref="CollectionSubItemBases"/>.</param>
        /// <param name="subItems">An array of type <see cref="CollectionSubItemBases"/>.</param>
        private static void SubItemsIterator(ObjectListItem obj, CollectionSubItemBases subItems)
        {
            // Each sub item becomes one new ObjectListItem appended to obj.Children, keeping the
            // collection's order.
            foreach (SubItemCore child in subItems)
            {
                var name = GetChildName(child);
                // The ObjectType value passed to the outline entry is read through GetProperty
                // with false as its second argument.
                var type = child.GetProperty("ObjectType", false);

                // Only the ID, the two type names, type and name come from the child; the
                // remaining arguments are fixed defaults and a fresh empty children list.
                var objectItem = new ObjectListItem(child.InternalId, child.ObjectTypeForPropertyGrid, child.InternalObjectType, type, name, "", "", 0, "False", "0", new List<ObjectListItem>());
                // Only tables with at least one sub item are expanded, so empty tables and all
                // other sub item kinds become leaves. Because only the two table types reach
                // FillReportContainerRecursively here, its ArgumentException default is not hit
                // from this call.
                if ((child is SubItemTable && (child as SubItemTable).SubItems.Count > 0) || (child is SubItemStaticTable && (child as SubItemStaticTable).SubItems.Count > 0))
                {
                    FillReportContainerRecursively(objectItem, child);
                }
                // The entry is added after its own children were filled, so the parent receives a
                // complete subtree.
                obj.Children.Add(objectItem);
            }
        }

        /// <summary>
        /// Returns name for child class in subItems collection.
        /// </summary>
        /// <param name="child">A class representing child class <see cref="SubItemCore"/>.</param>
        /// <returns>The name of passed object or an empty string ("").</returns>
        private static string GetChildName(SubItemCore child)
        {
            // SubItemBase and SubItemSubReport keep DisplayNameForUI. Other kinds use Name, or
            // InternalObjectType when Name is null or empty; for example, a nameless item of type
            // "Foo" is shown as "Foo".
            string name = child.DisplayNameForUI;
            if (!(child is SubItemBase) && !(child is SubItemSubReport))
            {
                name = !string.IsNullOrEmpty(child.Name) ? child.Name : child.InternalObjectType;
            }

            return name;
        }

        /// <summary>
        /// Returns the <see cref="string"/> associated with the passed object type and wrapped in a switchcase.
        /// </summary>
        /// <param name="llDomItem">An object of <see cref="DomItem"/>.</param>
        /// <param name="ll">An object of type <see cref="ListLabel"/>.</param>
        /// <returns>The object name as string associated with the passed object type.</returns>
        [SuppressMessage("Style", "IDE0070:Verwenden Sie \"System.HashCode\"", Justification = "Not compatible")]
        public static string GetTranslatedObjectType(DomItem llDomItem, ListLabel ll)
        {
            // The chain returns on the first type test that matches, so if a listed class derives
            // from another listed one, whichever appears earlier decides the string.
            if (llDomItem is ObjectBase llBase)
            {
                if (llBase is ObjectText)
                    return ll.Core.LoadString(9131);
                else if (llBase is ObjectTemplate)
                    return ll.Core.LoadString(9137);
                else if (llBase is ObjectRtf)
                    return ll.Core.LoadString(9140);
                else if (llBase is ObjectReportContainer)
                    return ll.Core.LoadString(3432);
                else if (llBase is ObjectRectangle)
                    return ll.Core.LoadString(9132);
                else if (llBase is ObjectPdf)
                    return ll.Core.LoadString(5026);
                else if (llBase is ObjectLine)
                    return ll.Core.LoadString(9133);
                else if (llBase is ObjectHtml)
                    return ll.Core.LoadString(4844);
                else if (llBase is ObjectGauge)
                    return ll.Core.LoadString(4855);
                else if (llBase is ObjectEllipse)
                    return ll.Core.LoadString(9138);
                else if (llBase is ObjectDrawing)
                    return ll.Core.LoadString(9135);
                else if (llBase is ObjectDataGraphic)
                    return ll.Core.LoadString(5036);
                else if (llBase is ObjectCrosstab)
                    return ll.Core.LoadString(9405);
                else if (llBase is ObjectCheckbox)
                    return ll.Core.LoadString(5200);
                else if (llBase is ObjectChart)
                    return ll.Core.LoadString(4056);
                else if (llBase is ObjectBarcode)
                    return ll.Core.LoadString(9134);
                else if (llBase is ExtensionObject extObject)
                {
                    // Extension objects are told apart only by this exact InternalObjectType
                    // string; every other extension gets the generic string.
                    if (llDomItem.InternalObjectType == "LLX:LLGantt")
                        return ll.Core.LoadString(9420);
                    else
                        return ll.Core.LoadString(35205);
                }
                else if (llBase is ObjectInputBase inputBase)
                    return ll.Core.LoadString(9142);
            }
            else
            {
                // Items that are not ObjectBase are checked here, with SubItemSubReport tested
                // before the broader SubItemBase.
                if (llDomItem is SubItemSubReport)
                    return ll.Core.LoadString(33592);
                else if (llDomItem is SubItemBase subItemBase)
                {
                    if (subItemBase is SubItemTableBase)
                        return ll.Core.LoadString(9143);
                    else if (subItemBase is SubItemGanttChart)
                        return ll.Core.LoadString(9420);
                    else if (subItemBase is SubItemCrosstab)
                        return ll.Core.LoadString(9405);
                    else if (subItemBase is SubItemChart)
                        return ll.Core.LoadString(4056);
                }
            }

            // Fallback for any type not matched above, including unlisted ObjectBase or
            // SubItemBase subtypes: the raw InternalObjectType is returned untranslated.
            return llDomItem.InternalObjectType;
        }

        /// <summary>
        /// Renders every table field reachable from domItem to SVG and appends one ObjectSVGModel
        /// per field to svgList, in traversal order. Containers and tables recurse into their sub
        /// items, tables then into their lines, lines into their fields, and fields render. Types
        /// matching no case add nothing, and the list is only appended to, never cleared.
        /// </summary>
        public static void GenerateReportContainerFieldSVGsRecursively(List<ObjectSVGModel> svgList, string tempDirectory, DomItem domItem)
        {
            switch (domItem)
            {
                #region ObjectReportContainer
                // Sub items of a report container may themselves be tables, which re-enter the
                // switch at the cases below.
                case ObjectReportContainer reportContainer:
                    foreach (SubItemCore child in reportContainer.SubItems)
                    {
                        GenerateReportContainerFieldSVGsRecursively(svgList, tempDirectory, child);
                    }
                    break;
                #endregion

                #region SubItemTable
                case SubItemTable table:
                    foreach (SubItemCore child in table.SubItems)
                    {
                        GenerateReportContainerFieldSVGsRecursively(svgList, tempDirectory, child);
                    }
                    // Lines goes through the same switch after the sub items, so a table's nested
                    // sub items' SVGs precede its own field SVGs.
                    GenerateReportContainerFieldSVGsRecursively(svgList, tempDirectory, table.Lines);
                    break;
                #endregion

                #region SubItemStaticTable
                case SubItemStaticTable staticTable:
                    foreach (SubItemCore child in staticTable.SubItems)
                    {
                        GenerateReportContainerFieldSVGsRecursively(svgList, tempDirectory, child);
                    }
                    GenerateReportContainerFieldSVGsRecursively(svgList, tempDirectory, staticTable.Lines);
                    break;
                #endregion

                #region TableLine
                // Each field of a line reaches the TableFieldBase case, which does the rendering.
                case TableLineBase tableLine:
                    foreach (TableField child in tableLine.Fields)
                    {
                        GenerateReportContainerFieldSVGsRecursively(svgList, tempDirectory, child);
                    }
                    break;
                #endregion

                #region PropertyTableLines
                case PropertyTableLines tableLines:
                    // Line groups are visited in the order Header, GroupHeader, Data, Footer,
                    // GroupFooter, and svgList follows that order.
                    foreach (TableLineBase child in tableLines.Header)
                    {
                        GenerateReportContainerFieldSVGsRecursively(svgList, tempDirectory, child);
                    }
                    foreach (TableLineBase child in tableLines.GroupHeader)
                    {
                        GenerateReportContainerFieldSVGsRecursively(svgList, tempDirectory, child);
                    }
                    foreach (TableLineBase child in tableLines.Data)
                    {
                        GenerateReportContainerFieldSVGsRecursively(svgList, tempDirectory, child);
                    }
                    foreach (TableLineBase child in tableLines.Footer)
                    {
                        GenerateReportContainerFieldSVGsRecursively(svgList, tempDirectory, child);
                    }
                    foreach (TableLineBase child in tableLines.GroupFooter)
                    {
                        GenerateReportContainerFieldSVGsRecursively(svgList, tempDirectory, child);
                    }
                    break;
                #endregion

                #region PropertyTableLinesStaticTable
                // Static-table lines contribute only their Data group.
                case PropertyTableLinesStaticTable staticTableLines:
                    foreach (TableLineBase child in staticTableLines.Data)
                    {
                        GenerateReportContainerFieldSVGsRecursively(svgList, tempDirectory, child);
                    }
                    break;
                #endregion

                #region TableFieldBase
                // The field is cast to TableField for rendering, so a TableFieldBase that is not a
                // TableField throws InvalidCastException.
                case TableFieldBase field:
                    string filePath = tempDirectory;

                    // The temp directory is created on demand, so callers may pass a path that
                    // does not exist yet.
                    if (!Directory.Exists(filePath))
                    {
                        Directory.CreateDirectory(filePath);
                    }
                    // A fresh GUID name per field keeps renders from overwriting each other when
                    // they share the directory.
                    string filename = Path.Combine(filePath, Guid.NewGuid().ToString() + ".svg");
                    ((TableField)field).RenderAsSvg(filename);

                    // The SVG text is read as UTF-8 and the file deleted right away, so only the
                    // text stays in memory.
                    string file = File.ReadAllText(filename, Encoding.UTF8);
                    File.Delete(filename);
                    // Only this exact declaration text is removed; a declaration in any other
                    // spelling or encoding stays in the SVG.
                    file = file.Replace("<?xml version=\"1.0\" encoding=\"utf-8\"?>", "");

                    // RenderIndex is always left empty; the field's ID and property-grid type
                    // identify the SVG.
                    svgList.Add(new ObjectSVGModel { InternalID = field.InternalId, InternalObjectType = field.ObjectTypeForPropertyGrid, RenderIndex = "", SVG = file });
                    break;
                #endregion

                // Unmatched types, including sub items other than tables, are ignored without
                // error.
                default:
                    break;
            }
        }

        /// <summary>
        /// Depth-first search that returns item itself when its ID matches. It then walks every
        /// browsable collection property, recursing into each element, and follows single-valued
        /// properties only when their type name is a member name of enumType. For example, if
        /// enumType had a member named PropertyTableLines, properties of that type would be
        /// followed and all others skipped. Returns null when nothing matches.
        /// </summary>
        public static DomItem FindDomItemInObject(DomItem item, string internalId, Type enumType)
        {
            if (item.InternalId == internalId)
                return item;

            foreach (PropertyDescriptor propertyDescriptor in TypeDescriptor.GetProperties(item, new Attribute[] { new BrowsableAttribute(true) }))
            {
                var type = propertyDescriptor.PropertyType;
                if (type.InheritsOrImplements(typeof(DomCollectionBase<>)))
                {
                    var property = propertyDescriptor.GetValue(item);
                    var list = property as ICollection;
                    // Elements are dynamic, so the recursive call binds at runtime; an element
                    // that is not a DomItem makes that binding fail.
                    foreach (dynamic domItem in list)
                    {
                        var instance = FindDomItemInObject(domItem, internalId, enumType);
                        if (instance != null)
                        {
                            return instance;
                        }
                    }
                }
                else
                {
                    // Enum.IsDefined with a string compares member names case-sensitively and
                    // throws ArgumentException if enumType is not an enum.
                    if (Enum.IsDefined(enumType, propertyDescriptor.PropertyType.Name))
                    {
                        var property = propertyDescriptor.GetValue(item);

                        // A matching property whose value is null or not a DomItem is skipped.
                        if (property is DomItem dItem)
                        {
                            if (dItem.InternalId == internalId)
                            {
                                return dItem;
                            }
                            DomItem instance = FindDomItemInObject(dItem, internalId, enumType);

                            if (instance != null)
                            {
                                return instance;
                            }
                        }
                    }
                }
            }

            // No match anywhere below item.
            return null;
        }
    }
}
