/*
 * Looks up an item of the designer's current project by internal id, object type and sub-object
 * type, and turns it into property-grid data for the web report designer. Each of the three public
 * methods does its own search over the project's objects, report parameters, regions, project
 * parameters or settings. The item found goes to PropertyGridDefinitionGenerator, which fills a
 * definition and then reorders it. In GetPropertyGridDefinition, project parameters are handled
 * apart: their groups and items are built here one parameter at a time. Nothing is kept between
 * calls, and each method returns null for a null instance or, outside the project-parameter
 * branch, when the search finds nothing.
 */
using evrilix.Reporting.Dom;
using evrilix.Reporting.Web.WebReportDesigner.Server.Enums;
using evrilix.Reporting.Web.WebReportDesigner.Server.Helper;
using evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;

namespace evrilix.Reporting.Web.WebReportDesigner.Server.Services
{
    /// <summary>
    /// Has no fields, so one service can serve any number of designer instances; all state comes
    /// from the IWebReportDesignerInstance argument.
    /// </summary>
    internal class PropertyGridService : IPropertyGridService
    {

        //Used to get the PropertyGridDefinition. It will fill 'itens' with LL's properties and create the 'groups' list itself.
        public PropertyGridDefinition GetPropertyGridDefinition( IWebReportDesignerInstance instance, string objectID, EnumPropertyGridObjectType objectType, EnumPropertyGridSubObjectType subItemType)
        {
            // A null instance gives null rather than an exception, so callers must check the
            // result.
            if (instance == null)
            {
                return null;
            }

            // domItem stays null unless a branch below finds a match; a match then goes through
            // the shared generator path at the end of the method.
            DomItem domItem = null;
            var objects = instance.CurrentProject.Objects;
            if (objectType == EnumPropertyGridObjectType.Object)
            {
                if (subItemType == EnumPropertyGridSubObjectType.None)
                {
                    // Top-level objects are matched by InternalId alone, and the first match ends
                    // the search.
                    foreach (var obj in objects)
                    {
                        if (obj.InternalId == objectID)
                        {
                            domItem = obj;
                            break;
                        }
                    }
                }
                else
                {
                    if (subItemType == EnumPropertyGridSubObjectType.ReportContainerSubObject)
                    {
                        foreach (var obj in objects)
                        {
                            // The exact type test skips subclasses of ObjectReportContainer. Each
                            // container is searched with FindDomItemInObject, which is passed the
                            // EnumPropertiesToIterateForSubItem type, and the first container that
                            // yields a match ends the outer loop.
                            if (obj.GetType() == typeof(ObjectReportContainer))
                            {
                                DomItem foundItem = ObjectListIterator.FindDomItemInObject(obj, objectID, typeof(EnumPropertiesToIterateForSubItem));
                                if (foundItem != null)
                                {
                                    domItem = foundItem;
                                    break;
                                }
                                 
                            }
                        }
                    }
                    else if (subItemType== EnumPropertyGridSubObjectType.Paragraph)
                    {
                        foreach (var objectBase in objects)
                        {
                            if (objectBase.GetType() == typeof(ObjectText))
                            {
                                // Paragraphs of every ObjectText are checked. The break below
                                // leaves only the paragraph loop, so the scan goes on through
                                // later objects.
                                foreach (var paragraph in(objectBase as ObjectText).Paragraphs)
                                {
                                    if (paragraph.InternalId == objectID)
                                    {
                                        domItem = paragraph;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    else if (subItemType == EnumPropertyGridSubObjectType.GaugePropertyItem)
                    {
                        foreach (var obj in objects)
                        {
                            if (obj.GetType() == typeof(ObjectGauge))
                            {
                                // Signal ranges and labels of a gauge are both searched with the
                                // same id. Each break ends only its own inner loop, so a later
                                // match in the labels or in a later gauge replaces an earlier one.
                                foreach (var signalItem in(obj as ObjectGauge).Definition.SignalRanges.List)
                                {
                                    if (signalItem.InternalId == objectID)
                                    {
                                        domItem = signalItem;
                                        break;
                                    }
                                }

                                foreach (var textItem in(obj as ObjectGauge).Definition.Labels.List)
                                {
                                    if (textItem.InternalId == objectID)
                                    {
                                        domItem = textItem;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    else  if (subItemType == EnumPropertyGridSubObjectType.DataGraphicPropertyItem)
                    {
                        foreach (var obj in objects)
                        {
                            if (obj.GetType() == typeof(ObjectDataGraphic))
                            {
                                // Icon ranges and bar color ranges are searched the same way as
                                // gauge items: each break leaves only its inner loop, so a later
                                // match overwrites domItem.
                                foreach (var iconRanges in(obj as ObjectDataGraphic).Definition.Icon.IconRanges.List)
                                {
                                    if (iconRanges.InternalId == objectID)
                                    {
                                        domItem = iconRanges;
                                        break;
                                    }
                                }

                                foreach (var colorRanges in(obj as ObjectDataGraphic).Definition.Bar.ColorRanges.List)
                                {
                                    if (colorRanges.InternalId == objectID)
                                    {
                                        domItem = colorRanges;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else if (objectType == EnumPropertyGridObjectType.ReportParameter)
            {
                // This loop has no break, so every report parameter is visited and, if ids repeat,
                // the last matching one is kept.
                foreach (ReportParameter reportParameter in instance.CurrentProject.ReportParameters)
                {
                    if (reportParameter.InternalId == objectID)
                    {
                        domItem = reportParameter;
                    }
                }
            }
            else if (objectType == EnumPropertyGridObjectType.Region)
            {
                // The first region with the id is taken.
                foreach (Region region in instance.CurrentProject.Regions)
                {
                    if (region.InternalId == objectID)
                    {
                        domItem = region;
                        break;
                    }
                }
            }
            else
            {
                // Project parameters have no single DOM item to fill from, so the definition is
                // built here from each visible parameter and returned directly, skipping the
                // shared path at the end.
                if (objectType == EnumPropertyGridObjectType.ProjectParameters)
                {
                    ProjectBase projectBase = instance.CurrentProject;
                    // Here the generator supplies the empty Definition and the reorder step;
                    // FillFrom is not called in this branch.
                    PropertyGridDefinitionGenerator pgdg = new(projectBase.InternalObjectType, objectType);

                    foreach (ProjectParameter projectParameter in projectBase.ProjectParameters)
                    {
                        if (projectParameter.IsVisible)
                        {
                            // Groups are keyed by each parameter's category text. The first
                            // parameter of a category adds the group with empty item and subgroup
                            // lists, and the second Find fetches that new group into pgg. Example:
                            // categories A, B, A give two groups, with A holding two items.
                            string groupName = projectParameter.GetPropertyCategory("", "Category");
                            var pgg = pgdg.Definition.Groups.Find(x => x.GroupName == groupName);

                            if (pgg == null)
                            {
                                pgdg.Definition.Groups.Add(new PropertyGridGroup(
                                groupName,
                                new List<PropertyGridItem>(),
                                new List<PropertyGridGroup>()));
                                pgg = pgdg.Definition.Groups.Find(x => x.GroupName == groupName);
                            }

                            //LOAD DROPDOWN VALUES
                            Dictionary<string, string> values = projectParameter.GetPropertyValues("");
                            // Each key/value pair of the parameter's value list becomes one
                            // dropdown entry, with the key kept as the internal value; a null list
                            // leaves the dropdown empty.
                            List<PropertyGridItemDropdownValue> dropList = new();

                            if (values != null)
                            {
                                foreach (KeyValuePair<string, string> keyValuePair in values)
                                {
                                    string displayName = keyValuePair.Value;
                                    // For this one parameter the shown text loses its double
                                    // quotes and outer spaces, e.g. ` "Blue" ` becomes `Blue`; the
                                    // internal value is left as it is.
                                    if (projectParameter.Name == "LL.DesignScheme")
                                    {
                                        displayName = displayName.Replace("\"", "").Trim();
                                    }
                                    dropList.Add(new PropertyGridItemDropdownValue()
                                    {
                                        InternalValue = keyValuePair.Key,
                                        DisplayName = displayName
                                    });
                                }
                            }

                         
                            // By now pgg has been set by the Find above, either to an existing
                            // group or to the one just added.
                            if (pgg != null)
                            {
                                try
                                {
                                    var index = 0;
                                    // GetPropertyType returns the type and also writes an index
                                    // through the ref argument; that index is passed to the item's
                                    // constructor as its last argument.
                                    var llDomPropertyType = projectParameter.GetPropertyType("", ref index) ;                                    
                                    // A new GUID is made on every call, so an item's id changes
                                    // from one request to the next.
                                    string internalId = Guid.NewGuid().ToString();
                                    string description = projectParameter.GetPropertyDescription("");
                                    string editorName = projectParameter.GetPropertyEditorName("");

                                    // The item stores the group name as returned by
                                    // GroupNameWithoutIndex, while the group object itself keeps
                                    // pgg.GroupName unchanged at this point.
                                    string removedIndexGroupName = PropertyGridDefinitionGenerator.GroupNameWithoutIndex(pgg.GroupName);
                                    // The type-name argument comes from the runtime type of Name,
                                    // not from llDomPropertyType; the localized name is the label
                                    // shown.
                                    PropertyGridItem newLlItem = new PropertyGridItem(projectParameter, "", projectParameter.Name.GetType().Name, projectParameter.LocalizedName, description,
                                        editorName, removedIndexGroupName, llDomPropertyType, internalId, dropList, new List<PropertyGridItem>(), true, index);
                                    // PropertyName is set to the parameter's Name, which is the
                                    // key FetchSinglePropertyGridItem later uses to find the
                                    // project parameter again.
                                    newLlItem.PropertyName = projectParameter.Name;

                                   
                                    // An item with a formula that already has dropdown choices
                                    // gets one more entry with an empty internal value and a
                                    // caption loaded from the core. Items without dropdown values
                                    // get no such entry.
                                    if (newLlItem.HasFormula && newLlItem.Values.Count > 0)
                                    {
                                        string formulaValue = instance.Ll.Core.LoadString(1319);
                                        newLlItem.Values.Add(new PropertyGridItemDropdownValue()
                                        {
                                            DisplayName = formulaValue,
                                            InternalValue = ""
                                        });
                                    }

                                    pgg.Items.Add(newLlItem);
                                    
                                }
                                catch (Exception ex) when (ex is LL_InvalidOperation_Exception || ex is System.ArgumentException || ex is System.ArgumentNullException)
                                {
                                    // Only these three exception types are caught: the parameter
                                    // is logged at debug level and left out, and the rest of the
                                    // grid is still built. Any other exception leaves the method.
                                    WebReportDesignerConfig.Logger.Debug(LogCategory.WebReportDesigner, "[WebReportDesigner] Project parameter " + projectParameter.Name + " left out of the property grid: " + ex.Message);
                                }
                            }
                        }
                    }

                    // ItemID is the project's own id, because no single DOM item backs this
                    // definition.
                    pgdg.Definition.ItemID = projectBase.InternalId;
                    // Properties are reordered before groups, the same order as in the shared path
                    // below; the barcode method reorders groups first.
                    pgdg.ReorderPropertiesAndRemoveNumericIndex();
                    PropertyGridDefinitionGenerator.ReorderPropertyGridGroups(pgdg.Definition.Groups);

                    return pgdg.Definition;
                }
                else if(objectType == EnumPropertyGridObjectType.ProjectSettings)
                {
                    // Settings are one DOM item, so they use the shared path below like any
                    // object.
                    domItem = instance.CurrentProject.Settings;
                }
            }
            
            if (domItem != null)
            {
                // Shared path: FillFrom reads the item's properties, with the instance passed
                // along, and then the id and reorder steps run as in the project-parameter branch.
                PropertyGridDefinitionGenerator pgdg = new(domItem, objectType);
                pgdg.FillFrom(domItem, instance);
                pgdg.Definition.ItemID = domItem.InternalId;
                pgdg.ReorderPropertiesAndRemoveNumericIndex();
                PropertyGridDefinitionGenerator.ReorderPropertyGridGroups(pgdg.Definition.Groups);

                return pgdg.Definition;
            }

            // Reached when the object type has no branch here or no id matched.
            return null;
        }

        public PropertyGridItem FetchSinglePropertyGridItem(IWebReportDesignerInstance instance, string objectInternalId, string propertyName, string propertyInternalId, EnumPropertyGridObjectType objectType ,EnumPropertyGridSubObjectType subObjectType)
        {
            if (instance == null)
            {
                return null;
            }

            DomItem domItem = null;
            var objects = instance.CurrentProject.Objects;
            // The object, sub-object, report-parameter and region searches are the same as in
            // GetPropertyGridDefinition, including which match is kept when ids repeat.
            if (objectType == EnumPropertyGridObjectType.Object)
            {
                if (subObjectType == EnumPropertyGridSubObjectType.None)
                {
                    foreach (var obj in objects)
                    {
                        if (obj.InternalId == objectInternalId)
                        {
                            domItem = obj;
                            break;
                        }
                    }
                }
                else
                {
                    if (subObjectType == EnumPropertyGridSubObjectType.ReportContainerSubObject)
                    {
                        foreach (var obj in objects)
                        {
                            if (obj.GetType() == typeof(ObjectReportContainer))
                            {
                                DomItem foundItem = ObjectListIterator.FindDomItemInObject(obj, objectInternalId, typeof(EnumPropertiesToIterateForSubItem));
                                if (foundItem != null)
                                {
                                    domItem = foundItem;
                                    break;
                                }

                            }
                        }
                    }
                    else if (subObjectType == EnumPropertyGridSubObjectType.Paragraph)
                    {
                        foreach (var objectBase in objects)
                        {
                            if (objectBase.GetType() == typeof(ObjectText))
                            {
                                foreach (var paragraph in(objectBase as ObjectText).Paragraphs)
                                {
                                    if (paragraph.InternalId == objectInternalId)
                                    {
                                        domItem = paragraph;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    else if (subObjectType == EnumPropertyGridSubObjectType.GaugePropertyItem)
                    {
                        foreach (var obj in objects)
                        {
                            if (obj.GetType() == typeof(ObjectGauge))
                            {
                                foreach (var signalItem in(obj as ObjectGauge).Definition.SignalRanges.List)
                                {
                                    if (signalItem.InternalId == objectInternalId)
                                    {
                                        domItem = signalItem;
                                        break;
                                    }
                                }

                                foreach (var textItem in(obj as ObjectGauge).Definition.Labels.List)
                                {
                                    if (textItem.InternalId == objectInternalId)
                                    {
                                        domItem = textItem;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    else if (subObjectType == EnumPropertyGridSubObjectType.DataGraphicPropertyItem)
                    {
                        foreach (var obj in objects)
                        {
                            if (obj.GetType() == typeof(ObjectDataGraphic))
                            {
                                foreach (var iconRanges in(obj as ObjectDataGraphic).Definition.Icon.IconRanges.List)
                                {
                                    if (iconRanges.InternalId == objectInternalId)
                                    {
                                        domItem = iconRanges;
                                        break;
                                    }
                                }

                                foreach (var colorRanges in(obj as ObjectDataGraphic).Definition.Bar.ColorRanges.List)
                                {
                                    if (colorRanges.InternalId == objectInternalId)
                                    {
                                        domItem = colorRanges;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else if (objectType == EnumPropertyGridObjectType.ReportParameter)
            {
                foreach (ReportParameter reportParameter in instance.CurrentProject.ReportParameters)
                {
                    if (reportParameter.InternalId == objectInternalId)
                    {
                        domItem = reportParameter;
                    }
                }
            }
            else if (objectType == EnumPropertyGridObjectType.Region)
            {
                foreach (Region region in instance.CurrentProject.Regions)
                {
                    if (region.InternalId == objectInternalId)
                    {
                        domItem = region;
                        break;
                    }
                }
            }
            else if(objectType == EnumPropertyGridObjectType.ProjectParameters)
            {
                // Project parameters are matched by Name against propertyName, not by id. This
                // fits GetPropertyGridDefinition, which gives their grid items new GUIDs and sets
                // PropertyName to the parameter name. objectInternalId is not used in this branch.
                foreach (ProjectParameter projectParameter in instance.CurrentProject.ProjectParameters)
                {
                    if(projectParameter.Name == propertyName)
                    {
                        domItem = projectParameter;
                        break;
                    }
                }
            }
            else if(objectType== EnumPropertyGridObjectType.ProjectSettings)
            {
                domItem = instance.CurrentProject.Settings;
            }

            if (domItem != null)
            {
                // The generator searches the item's property tree for the one property given by
                // name and internal id. Only the children of the returned item are reordered, not
                // a whole definition.
                PropertyGridDefinitionGenerator pgdg = new(domItem, objectType);

                PropertyGridItem propertyGridItem = pgdg.RecursivelyIterateAndFetchPropertyGridItem(domItem, propertyName, propertyInternalId, instance);
                pgdg.ReorderChildrenPropertiesAndRemoveNumericIndex(propertyGridItem);
                return propertyGridItem;
            }

            return null;
        }

        /// <summary>
        /// Builds a grid for the source part of a barcode: a barcode field inside a report
        /// container when isSubItem is true, otherwise a top-level barcode object.
        /// </summary>
        public PropertyGridDefinition GetBarcodeSourcePropertyGridDefinition(IWebReportDesignerInstance instance, string internalId, bool isSubItem, LlBarcodeType barcodeSourceType)
        {
            if (instance == null)
            {
                return null;
            }

            var objects = instance.CurrentProject.Objects;
            if (isSubItem)
            {               
                foreach (var obj in objects)
                {
                    if (obj.GetType() == typeof(ObjectReportContainer))
                    {
                        // The item found in a container is read as TableFieldBarcode. The barcode
                        // type chooses either the source itself (Column) or a part nested inside
                        // it (PremiumAddress, EPC).
                        var foundItem = ObjectListIterator.FindDomItemInObject(obj, internalId, typeof(EnumPropertiesToIterateForSubItem));
                        if (foundItem != null)
                        {
                            DomItem barcodeSource = null;

                            if (barcodeSourceType== LlBarcodeType.PremiumAddress)
                            {
                                barcodeSource = ((foundItem as TableFieldBarcode).Source as PropertyTableFieldPremiumAddressBarcodeSource).PremiumAdress;
                            }
                            else if (barcodeSourceType == LlBarcodeType.Column)
                            {
                                barcodeSource = (foundItem as TableFieldBarcode).Source;
                            }
                            else if (barcodeSourceType == LlBarcodeType.EPC)
                            {
                                barcodeSource = ((foundItem as TableFieldBarcode).Source as PropertyTableFieldEPCBarcodeSource).EPC;
                            }

                            // Any other barcode type leaves barcodeSource null, so the search
                            // moves on to the next container and returns null if none gives a
                            // source.
                            if (barcodeSource != null)
                            {
                                PropertyGridDefinitionGenerator pgdg = new(barcodeSource, EnumPropertyGridObjectType.Object);
                                pgdg.FillFrom(barcodeSource, instance);
                                pgdg.Definition.ItemID = barcodeSource.InternalId;
                                // Here groups are reordered before properties, the reverse of
                                // GetPropertyGridDefinition.
                                PropertyGridDefinitionGenerator.ReorderPropertyGridGroups(pgdg.Definition.Groups);
                                pgdg.ReorderPropertiesAndRemoveNumericIndex();

                                return pgdg.Definition;
                            }

                        }
                    }                    
                }
            }
            else
            {
                // Top-level objects are matched by id and read as ObjectBarcode, using the source
                // classes that are not table-field ones.
                foreach (var obj in objects)
                {
                    if (obj.InternalId== internalId)
                    {
                        DomItem foundItem = obj;
                        if (foundItem != null)
                        {
                            DomItem barcodeSource = null;

                            if (barcodeSourceType == LlBarcodeType.PremiumAddress)
                            {
                                barcodeSource = ((foundItem as ObjectBarcode).Source as PropertyPremiumAddressBarcodeSource).PremiumAdress;
                            }
                            else if (barcodeSourceType == LlBarcodeType.Column)
                            {
                                barcodeSource = (foundItem as ObjectBarcode).Source;
                            }
                            else if (barcodeSourceType == LlBarcodeType.EPC)
                            {
                                barcodeSource = ((foundItem as ObjectBarcode).Source as PropertyEPCBarcodeSource).EPC;
                            }

                            if (barcodeSource != null)
                            {
                                PropertyGridDefinitionGenerator pgdg = new(barcodeSource, EnumPropertyGridObjectType.Object);
                                pgdg.FillFrom(barcodeSource, instance);
                                // ItemID is the id of the source item, not of the barcode that
                                // owns it.
                                pgdg.Definition.ItemID = barcodeSource.InternalId;
                                PropertyGridDefinitionGenerator.ReorderPropertyGridGroups(pgdg.Definition.Groups);
                                pgdg.ReorderPropertiesAndRemoveNumericIndex();

                                return pgdg.Definition;
                            }


                        }
                    }
                }
            }

            // Reached when no barcode with the id exists or its type picks no source.
            return null;
        }       
    }
}
