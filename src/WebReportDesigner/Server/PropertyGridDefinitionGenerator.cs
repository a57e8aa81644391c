/*
 * Builds the property grid description that the web designer shows for one DOM object, by reading
 * the object's browsable properties through TypeDescriptor and asking the item for each property's
 * category, path, editor, description, allowed values and enabled state. FillFrom sorts top-level
 * properties into groups in the shared _propertyGridDefinition and calls IterateChildren, which
 * recurses into sub-objects, collections and arrays to build nested items.
 * RecursivelyIterateAndFetchPropertyGridItem searches the same tree depth-first for one property
 * and rebuilds just that item. Group and item names arrive with numeric sort prefixes, so the
 * reorder methods sort them by those prefixes first and then strip them, which means they must run
 * after filling.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using evrilix.Reporting.Dom;
using evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels;

namespace evrilix.Reporting.Web.WebReportDesigner.Server;

//special internal generator class from c# part describing properties of a certain dom object
internal class PropertyGridDefinitionGenerator
{
    /// <summary>
    /// Created by either constructor with an empty group list; FillFrom adds groups and items to
    /// it, and the reorder methods re-sort and rename them in place.
    /// </summary>
    private PropertyGridDefinition _propertyGridDefinition;

    /// <summary>
    /// Takes the definition's object type from the DOM item's InternalObjectType; otherwise the
    /// same as the string overload.
    /// </summary>
    public PropertyGridDefinitionGenerator(DomItem domObject, EnumPropertyGridObjectType objectType)
    {
        var groups = new List<PropertyGridGroup>();
        _propertyGridDefinition = new PropertyGridDefinition(domObject.InternalObjectType, groups, objectType);
    }
    public PropertyGridDefinitionGenerator(string internalObjectType, EnumPropertyGridObjectType objectType)
    {
        var groups = new List<PropertyGridGroup>();
        _propertyGridDefinition = new PropertyGridDefinition(internalObjectType, groups, objectType);
    }

    /// <summary>
    /// Works only as a list of names: a property whose DisplayName exactly matches a member name is
    /// left out of the grid. The numeric values are never used.
    /// </summary>
    private enum EnumPropertiesNotInPropertyGrid
    {
        ReadOnly = 0,
        UUID,
        TemplateUUID,
        LinkUUID,
        LayerId,
        GroupId,
        LinkMode,
        Selected,
        RelationId,
        Paragraphs,
        SubItems,
        Lines,
        Fields,
        CurrentContents,
        IsStandardRegion,
        UseForOutput,
        Embedded,
        TabAlignment,
        TabPosition,
        BarcodeType
    }
    public PropertyGridDefinition Definition => _propertyGridDefinition;
    /// <summary>
    /// Enum.IsDefined with a string compares names exactly and case-sensitively, so "UUID" is
    /// excluded but "Uuid" would be allowed.
    /// </summary>
    private static bool IsAllowedInPropertyGrid(string name) => !Enum.IsDefined(typeof(EnumPropertiesNotInPropertyGrid), name);

    /// <summary>
    /// Adds one item per browsable property of the item to the group named by that property's
    /// category. Groups are created on first use, so the order of groups follows the order in which
    /// properties are enumerated.
    /// </summary>
    public void FillFrom(DomItem item, IWebReportDesignerInstance clientInstance)
    {
        foreach (PropertyDescriptor pd in TypeDescriptor.GetProperties(item, new Attribute[] { new BrowsableAttribute(true) }))
        {
            // All later metadata lookups on the item use this mapped name, while the descriptor
            // keeps the .NET name.
            var propertyName = item.GetLlPropertyNameFromPropertyName(pd.Name);

            var groupName = item.GetPropertyCategory(propertyName, "Category");
            // A property appears only if it has a category or the item knows it as a property or
            // sub-object; anything else is dropped silently.
            if (!string.IsNullOrEmpty(groupName) || item.PropertyExists(propertyName) || item.ObjectExists(propertyName))
            {
                // The block list is checked against DisplayName, not the mapped property name.
                if (!IsAllowedInPropertyGrid(pd.DisplayName))
                {
                    continue;
                }

                // Contents is never shown for a Paragraph. On other items without a category it
                // goes into a group named by a localized string.
                if (propertyName == "Contents")
                {
                    if (item.GetType() == typeof(Paragraph))
                    {
                        continue;
                    }
                    else if (string.IsNullOrEmpty(groupName))
                    {
                        groupName = clientInstance.Ll.Core.LoadString(33607);
                    }
                }

                // This runs before the group lookup, so the adjusted name decides which group the
                // item joins.
                groupName = item.ModifyGroupName(propertyName, groupName);

                // Groups are matched by exact name, including any numeric prefix, so two
                // categories that differ only in their prefix form separate groups.
                var group = _propertyGridDefinition.Groups.Find(x => x.GroupName == groupName);
                if (group == null)
                {
                    group = new PropertyGridGroup(groupName, new List<PropertyGridItem>(), new List<PropertyGridGroup>());
                    _propertyGridDefinition.Groups.Add(group);
                }

                // The group keeps its prefixed name for later sorting, but its items get the bare
                // name; for example "10 Borders" becomes "Borders".
                var groupNameWithNoIndex = GroupNameWithoutIndex(group.GroupName);
                var propertyGridItem = IterateChildren(pd, item, clientInstance, groupNameWithNoIndex);
                if (propertyGridItem != null)
                {
                    group.Items.Add(propertyGridItem);
                }
            }
        }
    }

    /// <summary>
    /// Builds one grid item for descriptor pd on item and fills its dropdown values. For complex
    /// property types it then recurses into the value's browsable properties, collection elements
    /// or array elements to fill Children and ArrayChildren.
    /// </summary>
    public PropertyGridItem IterateChildren(PropertyDescriptor pd, DomItem item, IWebReportDesignerInstance clientInstance, string groupName)
    {
        var propertyType = pd.PropertyType;
        var propertyName = item.GetLlPropertyNameFromPropertyName(pd.Name);

        var isDomItem = typeof(DomItem).IsAssignableFrom(propertyType);

        item.GetPropertyCustomCommand(propertyName, "EnableOrDisableSubProps");
        // This list is handed to the item's constructor while still empty and is filled further
        // down from the property's allowed values.
        var dropdowns = new List<PropertyGridItemDropdownValue>();
        var indentSize = 0;
        // indentSize is filled through the ref argument and passed on to the item.
        var llPropertyType = item.GetPropertyType(propertyName, ref indentSize);
        // A new random key is generated on every call, so rebuilding the same property produces a
        // different key.
        var key = Guid.NewGuid().ToString();
        // Only DOM-item properties can have an alias, meaning a named sub-property whose value the
        // grid shows in place of the object.
        var objectSubProperty = isDomItem ? item.GetPropertyAliasForContents(propertyName) : null;
        var dataField = item.GetPath(propertyName);
        // A position hint is prepended with a dot; for example hint "Frame" and path "Left" give
        // "Frame.Left".
        var metaTag = item.GetPropertyPositionHint(propertyName);
        if (!String.IsNullOrEmpty(metaTag))
        {
            dataField = string.Concat(metaTag, ".", dataField);
        }
        var description = item.GetPropertyDescription(propertyName);
        var editorName = item.GetPropertyEditorName(propertyName);
        var enabled = item.GetPropertyEnabledUI(propertyName, true);

        PropertyGridItem propertyGridItem = new PropertyGridItem(item, pd.Name, pd.PropertyType.Name, dataField, description, editorName, groupName, llPropertyType, key, dropdowns, new List<PropertyGridItem>(), enabled.Value, indentSize);

        // Plain-valued properties and aliased DOM objects may get dropdown values; other DOM
        // objects only get children.
        if (!isDomItem || !string.IsNullOrEmpty(objectSubProperty))
        {
            var hasFormula = propertyGridItem.HasFormula;
            // For an alias, the item takes the alias sub-property's type. Its formula flag is
            // copied unless that sub-property is Boolean, in which case the item keeps its own
            // flag. The value is read by reflection using the mapped name, so a CLR property with
            // that name must exist.
            if (!hasFormula && !string.IsNullOrEmpty(objectSubProperty))
            {
                System.Object dataFieldObject = item.GetType().GetProperty(propertyName).GetValue(item, null);
                foreach (var dfProperty in TypeDescriptor.GetProperties(dataFieldObject))
                {
                    var propertyDescriptor = (PropertyDescriptor)dfProperty;
                    if (propertyDescriptor.Name == objectSubProperty)
                    {
                        // The enabled state is looked up on the owning item under the
                        // sub-property's name.
                        enabled = item.GetPropertyEnabledUI(propertyDescriptor.Name, true);
                        var subproperty = new PropertyGridItem(dataFieldObject as DomItem, objectSubProperty, propertyDescriptor.PropertyType.Name, "", "", "", "", llPropertyType, "", null, null, enabled.Value, indentSize);

                        propertyGridItem.PropertyType = subproperty.PropertyType;
                        if (subproperty.PropertyType != nameof(Boolean))
                        {
                            hasFormula = subproperty.HasFormula;
                            propertyGridItem.HasFormula = hasFormula;
                        }
                        break;
                    }
                }
            }

            // Each key/value pair becomes one dropdown entry, with the key as the internal value
            // and the value as the display text; a null or empty result adds no entries.
            var propertyValues = item.GetPropertyValues(propertyName);
            if (propertyValues is { Count: > 0 })
            {
                foreach (var kvp in propertyValues)
                {
                    var value = kvp.Value;
                    var valueKey = kvp.Key;

                    // Quotes and padding are removed from the display text and the key is
                    // upper-cased; for example key "blue" with value "\"Blue\" " gives "BLUE" and
                    // "Blue".
                    if (propertyName == "DesignScheme")
                    {
                        value = value.Replace("\"", "").Trim();
                        valueKey = valueKey.ToUpper();
                    }

                    dropdowns.Add(new PropertyGridItemDropdownValue()
                    {
                        InternalValue = valueKey,
                        DisplayName = value
                    });
                }

                // The formula entry has an empty internal value and is added only when the
                // property also has regular values.
                if (hasFormula)
                {
                    var formulaDisplayName = clientInstance.Ll.Core.LoadString(1319);
                    dropdowns.Add(new PropertyGridItemDropdownValue()
                    {
                        DisplayName = formulaDisplayName,
                        InternalValue = ""
                    });
                }
            }
        }

        var isDrillDownLinks = propertyType == typeof(CollectionDrillDownLinks);

        // Strings, booleans, primitives, enums, drill-down link collections and byte arrays stay
        // leaf items. SeparatedStringCollection returns without children, and every other type is
        // expanded below.
        if (propertyType != typeof(string) &&
            propertyType != typeof(bool?) &&
            propertyType != typeof(bool) &&
            !propertyType.IsPrimitive &&
            !propertyType.IsEnum &&
            !isDrillDownLinks &&
            propertyType.Name != "Byte[]")
        {
            //other children
            if (dropdowns.Count > 0 || !string.IsNullOrEmpty(objectSubProperty))
            {
                // Set only when the grid needs to know which sub-property stands for the object's
                // value.
                propertyGridItem.ObjectSubPropertyName = objectSubProperty;
            }

            var pv = pd.GetValue(item);

            // For a collection, only the first element's properties are used as child items, as a
            // template for all elements; an empty collection yields no children.
            if (propertyType.InheritsOrImplements(typeof(DomCollectionBase<>)))
            {
                //filling childlist out of collection
                if ((pv as ICollection).Count > 0)
                {
                    //only one to be filled
                    foreach (var subcollection in pv as ICollection)
                    {
                        foreach (PropertyDescriptor subtree in TypeDescriptor.GetProperties(subcollection, new Attribute[]{new BrowsableAttribute(true)}))
                        {
                            var child = IterateChildren(subtree, subcollection as DomItem, clientInstance, groupName);
                            if (child != null)
                            {
                                propertyGridItem.Children.Add(child);
                            }
                        }
                        break;
                    }
                }
            }
            else if (propertyType.InheritsOrImplements(typeof(DomArrayBase<>)))
            {
                // For an array, simple-typed properties of the array object itself become children
                // first, skipping the alias and blocked names. Each element then becomes its own
                // entry in ArrayChildren.
                foreach (PropertyDescriptor arrayPropertyDescriptor in TypeDescriptor.GetProperties(pv, new Attribute[]{new BrowsableAttribute(true)}))
                {
                    if (arrayPropertyDescriptor.Name == objectSubProperty)
                    {
                        continue;
                    }
                    else if (Enum.IsDefined(typeof(EnumPropertiesNotInPropertyGrid), arrayPropertyDescriptor.DisplayName))
                    {
                        continue;
                    }

                    Type subtype = arrayPropertyDescriptor.PropertyType;
                    if (subtype == typeof(string) || subtype == typeof(bool?) || subtype == typeof(bool) || subtype.IsPrimitive || subtype.IsEnum || subtype.Name == "Byte[]")
                    {
                        var child = IterateChildren(arrayPropertyDescriptor, pv as DomItem, clientInstance, groupName);
                        if (child != null)
                        {
                            propertyGridItem.Children.Add(child);
                        }
                    }
                }

                // Elements are labeled by position, so the first element shows as "0", the second
                // as "1", and so on.
                var idx = 0;
                //in a preset toolbox, collections hold their own parameters, their properties should get editable
                foreach (var listItem in (IEnumerable)pv)
                {
                    DomItem di = listItem as DomItem;
                    // display name : to show to the user in the propertytool,displayName should be Index
                    var displayName = idx.ToString();
                    var dataFieldName = "Index";

                    var displayNameForUi = "";
                    var arrayEditorName = "";
                    var arrayDescription = "";
                    // The group label comes from a localized string with its first two characters
                    // removed.
                    var groupNameForUi = clientInstance.Ll.Core.LoadString(1304).Substring(2);
                    LlDomPropertyType arrayLlPropertyType = LlDomPropertyType.None;
                    var arrayKey = Guid.NewGuid().ToString();

                    // The wrapper for one element has no dropdowns, is disabled and has zero
                    // indent; its children carry the element's editable properties.
                    var childParent = new PropertyGridItem(di, displayName, dataFieldName, displayNameForUi, arrayDescription, arrayEditorName, groupNameForUi, arrayLlPropertyType, arrayKey, null, new List<PropertyGridItem>(), false, 0);

                    foreach (PropertyDescriptor elementPropertyDescriptor in TypeDescriptor.GetProperties(listItem, new Attribute[]{new BrowsableAttribute(true)}))
                    {
                        var childInner = IterateChildren(elementPropertyDescriptor, listItem as DomItem, clientInstance, groupName);

                        // A child whose UUID already appears among this element's children is not
                        // added again.
                        if (childInner != null && !childParent.Children.Any(x => x.UUID == childInner.UUID))
                        {
                            childParent.Children.Add(childInner);
                        }
                    }

                    propertyGridItem.ArrayChildren.Add(childParent);
                    idx++;
                }
            }
            else if (propertyType.InheritsOrImplements(typeof(SeparatedStringCollection)))
            {
                //fill once since its compositional
                return propertyGridItem;
            }
            else
            {
                // Storing the child's InternalId lets a later lookup match this item even after
                // collection indexes change.
                DomItem child = item.GetType().GetProperty(propertyName).GetValue(item, null) as DomItem;
                if (child != null)
                {
                    // we need to keep the InternalId to be able to retrieve the same child
                    // even if the indexes changed
                    propertyGridItem.UUID = child.InternalId;
                }

                // Recurses into every browsable property of the sub-object, except its alias and
                // blocked names.
                foreach (PropertyDescriptor subtree in TypeDescriptor.GetProperties(pv, new Attribute[] { new BrowsableAttribute(true)}))
                {
                    if ((subtree.Name == objectSubProperty) || !IsAllowedInPropertyGrid(subtree.DisplayName))
                    {
                        continue;
                    }
                    //get and fill child
                    var subtreeChild = IterateChildren(subtree, pv as DomItem, clientInstance, groupName);
                    if (subtreeChild != null)
                    {
                        propertyGridItem.Children.Add(subtreeChild);
                    }
                }
            }
        }
        return propertyGridItem;
    }

    /// <summary>
    /// Finds the corresponding PGI recursively and updates PGI data structure on client
    /// </summary>
    /// <param name="item"> Searches in the children of this item </param>
    /// <param name="propertyName"> PropertyToBeSearched </param>
    /// <param name="internalId"> internalId of object to match </param>
    /// <returns> Updated PGI object </returns>
    public PropertyGridItem RecursivelyIterateAndFetchPropertyGridItem(DomItem item, string propertyName, string internalId, IWebReportDesignerInstance clientInstance)
    {
        // Depth-first search over the item's browsable properties that returns the rebuilt item
        // for the first property whose mapped name matches propertyName. A match on
        // CollectionConditionalFormatterItems needs no id check; other matches need the property's
        // value or the owning item to carry internalId. Otherwise the search descends into
        // collection elements, array elements and DOM-item values, and it returns null when
        // nothing matches.
        PropertyGridItem foundPGI = null;
        foreach (PropertyDescriptor pd in TypeDescriptor.GetProperties(item, new Attribute[]{new BrowsableAttribute(true)}))
        {
            //get type
            var propertyType = pd.PropertyType;
            var llPropertyName = item.GetLlPropertyNameFromPropertyName(pd.Name);
            // This is null for properties whose value is not a DomItem, which stops descent
            // through the final branch.
            var propertyValue = pd.GetValue(item) as DomItem;
            if (llPropertyName == propertyName)
            {
                if (pd.PropertyType == typeof(CollectionConditionalFormatterItems))
                {
                    var groupName = item.GetPropertyCategory(llPropertyName, "Category");
                    groupName = GroupNameWithoutIndex(groupName);
                    foundPGI = IterateChildren(pd, item, clientInstance, groupName);
                    return foundPGI;
                }
                else
                {
                    Object subObject = item.GetType().GetProperty(llPropertyName).GetValue(item, null);
                    // Either the sub-object's id or the owner's id counts as a match, so a
                    // plain-valued property of the target object is found by passing the object's
                    // own id.
                    if ((subObject as DomItem)?.InternalId == internalId || item.InternalId == internalId)
                    {
                        var groupName = item.GetPropertyCategory(llPropertyName, "Category");
                        groupName = GroupNameWithoutIndex(groupName);
                        foundPGI = IterateChildren(pd, item, clientInstance, groupName);
                        return foundPGI;
                    }
                }
            }

            if (propertyType.InheritsOrImplements(typeof(DomCollectionBase<>)))
            {
                var collection = pd.GetValue(item) as ICollection;
                if (collection.Count > 0)
                {
                    foreach (var subcollection in collection)
                    {
                        // Because the search runs inside the descriptor loop, an element with no
                        // browsable properties is never searched; otherwise the first hit is
                        // returned.
                        foreach (PropertyDescriptor subtree in TypeDescriptor.GetProperties(subcollection, new Attribute[]{new BrowsableAttribute(true)}))
                        {
                            foundPGI = RecursivelyIterateAndFetchPropertyGridItem(subcollection as DomItem, propertyName, internalId, clientInstance);
                            if (foundPGI != null)
                            {
                                return foundPGI;
                            }
                        }
                    }
                }
            }
            else if (propertyType.InheritsOrImplements(typeof(DomArrayBase<>)))
            {
                foreach (var listItem in (IEnumerable)propertyValue)
                {
                    foreach (PropertyDescriptor subtree in TypeDescriptor.GetProperties(listItem, new Attribute[]{new BrowsableAttribute(true)}))
                    {
                        foundPGI = RecursivelyIterateAndFetchPropertyGridItem(listItem as DomItem, propertyName, internalId, clientInstance);
                        if (foundPGI != null)
                        {
                            return foundPGI;
                        }
                        // The break makes the search run only once per array element.
                        break;
                    }
                }
            }
            else
            {
                if (propertyValue != null)
                {
                    foundPGI = RecursivelyIterateAndFetchPropertyGridItem(propertyValue, propertyName, internalId, clientInstance);
                    if (foundPGI != null)
                    {
                        return foundPGI;
                    }
                }
            }
        }
        // Reaching this point means no match was found, so the method returns null.
        return foundPGI;
    }

    /// <summary>
    /// Takes a list of groups to be reordered in the format [A1 Text,A2 General, A10 Borders] and sorts them and removes the number index, e.g. [Text, Borders, General].
    /// </summary>
    /// <param name="propertyGridGroups"></param>
    public static void ReorderPropertyGridGroups(List<PropertyGridGroup> propertyGridGroups)
    {
        // These need to be sorted as we remove the number from the groupName
        propertyGridGroups.Sort((x, y) => string.Compare(x.GroupName, y.GroupName, StringComparison.Ordinal));

        // Sorting by ordinal comparison goes character by character, so "10 Borders" sorts before
        // "2 Text". Prefixes are stripped only after the sort because they set the order.
        foreach (var groupItem in propertyGridGroups)
        {
            groupItem.GroupName = GroupNameWithoutIndex(groupItem.GroupName);
        }
    }

    /// <summary>
    /// Removes everything before the first letter; for example "10 Borders" becomes "Borders". A
    /// name with no letters, including an empty string, comes back unchanged, and null throws.
    /// </summary>
    public static string GroupNameWithoutIndex(string groupName)
    {
        //Remove numeric sorting digits at the beginning of the group names
        var firstLetterIndex = groupName.ToList().FindIndex(char.IsLetter);
        if (firstLetterIndex != -1)
        {
            var length = groupName.Length - firstLetterIndex;
            groupName = groupName.Substring(firstLetterIndex, length);
        }

        return groupName;
    }

    /// <summary>
    /// The PropertyGridItem's names are prefixed by a number before returning to the client
    /// For those readData cases, we will need to remove the prefix number by parsing, in order to display the original property name
    /// example : 14) Alignment -> should be-> Alignment
    /// </summary>
    public void ReorderPropertiesAndRemoveNumericIndex()
    {
        // Items in each group are sorted by their prefixed display names and then stripped, for
        // example "14) Alignment" to "Alignment". Names that start with a letter or with "(" keep
        // their full text.
        foreach (var group in _propertyGridDefinition.Groups)
        {
            // Sort all inner items
            group.Items.Sort((x, y) => string.Compare(x.DisplayName, y.DisplayName, StringComparison.Ordinal));

            foreach (var propertyGridItem in group.Items)
            {
                var firstLetterIndex = propertyGridItem.DisplayName.ToList().FindIndex(char.IsLetter);
                if (firstLetterIndex > 0 && !propertyGridItem.DisplayName.StartsWith("("))
                {
                    var length = propertyGridItem.DisplayName.Length - firstLetterIndex;
                    propertyGridItem.DisplayName = propertyGridItem.DisplayName.Substring(firstLetterIndex, length);
                }

                ReorderChildrenPropertiesAndRemoveNumericIndex(propertyGridItem);
            }
        }
    }

    public void ReorderChildrenPropertiesAndRemoveNumericIndex(PropertyGridItem item)
    {
        // Children whose first letter is not at the start are sorted and moved after the others.
        // Children that start with a letter, or contain no letter, keep their order at the front.
        // A child starting with "(" is moved but keeps its full name.
        var childrenWithNumericIndexInName = item.Children.Where(child => child.DisplayName.ToList().FindIndex(char.IsLetter) > 0).ToList();
        if (childrenWithNumericIndexInName.Count > 0)
        {
            childrenWithNumericIndexInName.Sort((x, y) => string.Compare(x.DisplayName, y.DisplayName, StringComparison.Ordinal));
            var childrenWithOutNumericIndexInName = item.Children.Where(child => !childrenWithNumericIndexInName.Contains(child)).ToList();

            foreach (var child in childrenWithNumericIndexInName)
            {
                var firstLetterIndex = child.DisplayName.ToList().FindIndex(char.IsLetter);
                if (firstLetterIndex > 0 && !child.DisplayName.StartsWith("("))
                {
                    var length = child.DisplayName.Length - firstLetterIndex;
                    child.DisplayName = child.DisplayName.Substring(firstLetterIndex, length);
                }
                childrenWithOutNumericIndexInName.Add(child);
            }


            // The list is rebuilt in place so that callers holding this item see the new order.
            item.Children.Clear();
            foreach (var child in childrenWithOutNumericIndexInName)
            {
                item.Children.Add(child);
            }
        }

        // Recursion applies the same sort and strip to children at every depth.
        if (item.Children.Count > 0)
        {
            foreach (var propertyGridItem in item.Children)
            {
                ReorderChildrenPropertiesAndRemoveNumericIndex(propertyGridItem);
            }
        }
    }
}
