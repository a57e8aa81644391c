using System.Collections.Generic;
using evrilix.Reporting.Dom;
using evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels;
using evrilix.Reporting.Web.WebReportDesigner.Server.Services;
using evrilix.Reporting.Web.WebReportDesigner.Server.Services.Interfaces;

namespace evrilix.Reporting.Web.WebReportDesigner.Server.Services
{
    /// <summary>
    /// Implementation for Interface <see cref="ICollectionVariableService"/>, which is used in WebReportDesigner with "Dependency Injection"
    /// </summary>
    internal class CollectionVariableService : ICollectionVariableService
    {
        /// <summary>
        /// OVERRIDE: Retrieves all available CollectionVariables of the current project
        /// </summary>
        /// <param name="instance">IWebReportDesignerInstance</param>
        /// <returns>Returns reference to all CollectionVariables</returns>
        public CollectionCollectionVariables GetCollectionVariables(IWebReportDesignerInstance instance)
        {
            // A null instance yields null rather than throwing, so callers must treat null as "no
            // designer instance" and not as an empty collection.
            if (instance == null)
            {
                return null;
            }

            // This returns the live project collection, not a copy, so whatever the caller changes
            // shows up directly in the open project.
            return instance.CurrentProject.CollectionVariables;
        }

        /// <summary>
        /// Adds a Default CollectionVariable to the ProjectBase
        /// </summary>
        /// <returns>The newly generated CollectionVariable</returns>
        public CollectionVariable AddDefaultCollectionVariable(IWebReportDesignerInstance instance, string name)
        {
            if (instance == null)
            {
                return null;
            }

            // The name is passed unchanged to AddNew; this method neither checks it for duplicates
            // nor catches errors, unlike PasteNewCollectionVariable.
            CollectionVariable itemToAdd = instance.CurrentProject.CollectionVariables.AddNew(name);

            return itemToAdd;
        }

        /// <summary>
        /// Updates the CollectionVariables of the given instance with the passed elements
        /// </summary>
        /// <param name="instance">Relevant Designer Instance</param>
        /// <param name="updatedCollectionVariables">Reference to the elements which should be used to update the CollectionVariables of the current ProjectBase</param>
        /// <returns>Reference to the updated CollectionVariables of the ProjectBase</returns>
        public CollectionCollectionVariables UpdateCollectionVariables(IWebReportDesignerInstance instance, IReadOnlyCollection<CollectionVariable> updatedCollectionVariables, bool forceSaveInvalidFormula)
        {
            if (instance == null)
            {
                return null;
            }

            // Clear ObjectCollection and add all elements new
            instance.CurrentProject.CollectionVariables.Clear();
            // The project collection is cleared first, so a null updatedCollectionVariables throws
            // after the clear and leaves the project with no collection variables. An empty input
            // also leaves it empty.
            foreach (CollectionVariable collectionVariableItem in updatedCollectionVariables)
            {
                // Each item is re-created through AddNew under its NamePrefix and then filled by
                // CopyFrom, so the project owns a fresh object rather than the passed instance.
                CollectionVariable newItem = instance.CurrentProject.CollectionVariables.AddNew(collectionVariableItem.NamePrefix);
                // forceSaveInvalidFormula is handed to CopyFrom so the caller decides whether an
                // item with an invalid formula is still copied.
                newItem.CopyFrom(collectionVariableItem, forceSaveInvalidFormula);
            }
            return instance.CurrentProject.CollectionVariables;
        }

        /// <summary>
        /// Pastes a identical CollectionVariable with the same name with "{AddtionalInt}" at the end, e.g., "CollectionVariable0"
        /// e.g., newNameBase = 0, then it will try to generate a copy with name: CollectionVariable0, else with "CollectionVariable1" and so on
        /// </summary>
        /// <returns>The newly pasted CollectionVariable</returns>
        public CollectionVariable PasteNewCollectionVariable(IWebReportDesignerInstance instance, CollectionVariable colVarToPaste, bool forceSaveInvalidFormula)
        {
            if (instance == null)
            {
                return null;
            }

            // Suffixes start at 0, so pasting prefix "Col" tries "Col0", then "Col1", and so on
            // until AddNew accepts a name.
            int newNameBase = 0;
            // The loop ends only when AddNew and CopyFrom both succeed; any failure that keeps
            // raising LL_InvalidOperation_Exception keeps the loop running.
            while (true)
            {
                string newCollectionVariableName = colVarToPaste.NamePrefix + newNameBase.ToString();
                try
                {
                    CollectionVariable newCollectionVariable = instance.CurrentProject.CollectionVariables.AddNew(newCollectionVariableName);
                    newCollectionVariable.CopyFrom(colVarToPaste, forceSaveInvalidFormula);
                    return newCollectionVariable;

                }
                catch (LL_InvalidOperation_Exception)
                {
                    // An LL_InvalidOperation_Exception from AddNew or CopyFrom counts as "name not
                    // usable", and the next suffix is tried.
                    newNameBase++;
                }
            }
        }

        /// <summary>
        /// We remove all local CollectionVariable, Items, Columns, which were added in the context of the current editing
        /// </summary>
        /// <returns>true, when removal was successful</returns>
        public bool RemoveLocalCollectionVariables(IWebReportDesignerInstance instance, CollectionVariableItemColumnModel localModel)
        {
            // Returns false only for a missing instance; once past this check it always returns
            // true, even if nothing matched.
            if (instance == null)
            {
                return false;
            }

            // Remove Added CollectionVariables
            foreach (CollectionVariable localCollectionVariable in localModel.LocalCollectionVariables)
            {
                // We need to iterate this way here, since we remove elements while iterating, ignoring previously removed items when using foreach
                for (int j = instance.CurrentProject.CollectionVariables.Count - 1; j >= 0; j--)
                {
                    // Matching is by InternalId, not by name, so a local variable that was renamed
                    // during editing is still found.
                    if (localCollectionVariable.InternalId == instance.CurrentProject.CollectionVariables[j].InternalId)
                    {
                        // Removing at j and then breaking means at most one project entry is
                        // removed per local variable, even if InternalIds repeat.
                        instance.CurrentProject.CollectionVariables.RemoveAt(j);
                        break;
                    }
                }
            }

            // Remove Added CollectionVariableCollectionItem and CollectionVariableColumn
            foreach (CollectionItemColumnModel itemColumn in localModel.LocalItemColumnModel)
            {
                // Items and columns are removed after the variables, so entries inside variables
                // already removed above are no longer searched.
                RemoveLocalVariableItemsAndColumns(instance, itemColumn);
            }

            return true;
        }

        /// <summary>
        /// Adds a Default CollectionVariable to the currently selected collection
        /// </summary>
        /// <returns>The newly generated CollectionVariable</returns>
        public CollectionVariableCollectionItem AddDefaultCollectionVariableItem(IWebReportDesignerInstance instance, string condition, CollectionVariable currentCollectionVariable)
        {
            if (instance == null)
            {
                return null;
            }

            // Find the right CollectionVariable
            foreach (CollectionVariable collectionVariable in instance.CurrentProject.CollectionVariables)
            {
                // The current variable is matched by InternalId; when no variable matches, nothing
                // is added and null is returned.
                if (collectionVariable.InternalId == currentCollectionVariable.InternalId)
                {
                    CollectionVariableCollectionItem itemToAdd = collectionVariable.Items.AddNew(condition);
                    return itemToAdd;
                }
            }

            return null;
        }

        /// <summary>
        /// Copies a CollectionVariableItem within the same collectionvariable into the corresponding collectionvariable
        /// </summary>
        /// <param name="instance">The instance, where the parameter is located</param>
        /// <param name="currentVariableID">The id of the variable, of which the item should be part off</param>
        /// <param name="newItem">item which is the copy of the item to paste</param>
        /// <returns>the new pasted item</returns>
        public CollectionVariableCollectionItem PasteNewCollectionVariableCollectionItem(IWebReportDesignerInstance instance, string currentVariableID, CollectionVariableCollectionItem newItem, bool forceSaveInvalidFormula)
        {
            if (instance == null)
            {
                return null;
            }

            // Find the right CollectionVariable
            foreach (CollectionVariable collectionVariable in instance.CurrentProject.CollectionVariables)
            {
                // currentVariableID is compared with InternalId, so it must be the internal id,
                // not the display name.
                if (collectionVariable.InternalId == currentVariableID)
                {
                    // The new item is created with the pasted item's Condition and then
                    // overwritten by CopyFrom, so the project holds a new object instead of
                    // newItem itself.
                    CollectionVariableCollectionItem itemToAdd = collectionVariable.Items.AddNew(newItem.Condition);
                    itemToAdd.CopyFrom(newItem, forceSaveInvalidFormula);
                    return itemToAdd;
                }
            }

            return null;
        }

        /// <summary>
        /// We remove all local CollectionVariable, Items, Columns, which were added in the context of the current editing
        /// </summary>
        /// <returns>true, when removal was successful</returns>
        public bool RemoveLocalVariableItemsAndColumns(IWebReportDesignerInstance instance, CollectionItemColumnModel localModel)
        {
            if (instance == null)
            {
                return false;
            }

            // Remove columns
            foreach (CollectionVariableColumn localCollectionVariableColumn in localModel.LocalVariableColumns)
            {
                // This flag lets one match leave both outer loops, so only the first column found
                // with this InternalId is removed.
                bool breakIteration = false;

                // Go over each CollectionVariable
                foreach (CollectionVariable collectionVariable in instance.CurrentProject.CollectionVariables)
                {
                    // Go over each CollectionVarioableItem within
                    foreach (CollectionVariableCollectionItem item in collectionVariable.Items)
                    {
                        // We need to iterate this way here, since we remove elements while iterating, ignoring previously removed items when using foreach
                        for (int j = item.Items.Count - 1; j >= 0; j--)
                        {
                            // Columns live in item.Items of each collection item, one level below
                            // the collection variable's Items.
                            if (localCollectionVariableColumn.InternalId == item.Items[j].InternalId)
                            {
                                item.Items.RemoveAt(j);
                                breakIteration = true; // We found the variable and exited the loop
                                break;
                            }
                        }

                        //We can exit the second loop once we found the variable to save time
                        if (breakIteration)
                        {
                            break;
                        }
                    }

                    //We can exit the third loop once we found the variable to save time
                    if (breakIteration)
                    {
                        break;
                    }
                }
            }

            // Remove CollectionVariableCollectionItem
            foreach (CollectionVariableCollectionItem item in localModel.LocalVariableItems)
            {
                // Go over each CollectionVariable
                foreach (CollectionVariable collectionVariable in instance.CurrentProject.CollectionVariables)
                {
                    // We need to iterate this way here, since we remove elements while iterating, ignoring previously removed items when using foreach
                    for (int j = collectionVariable.Items.Count - 1; j >= 0; j--)
                    {
                        // Unlike the column loop, this search goes through every collection
                        // variable, so one matching item per variable can be removed.
                        if (item.InternalId == collectionVariable.Items[j].InternalId)
                        {
                            collectionVariable.Items.RemoveAt(j);
                            break;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Adds a Default column to the currently selected collection
        /// </summary>
        /// <returns>The newly generated CollectionVariableColumn</returns>
        public CollectionVariable AddDefaultCollectionVariableColumn(IWebReportDesignerInstance instance, string columnName, CollectionVariable currentCollection)
        {
            if (instance == null)
            {
                return null;
            }

            // addedColumns is filled but never read or returned; the caller gets the whole
            // collection variable instead.
            List<CollectionVariableColumn> addedColumns = new List<CollectionVariableColumn>();

            // Find the right CollectionVariable
            foreach (CollectionVariable collectionVariable in instance.CurrentProject.CollectionVariables)
            {
                // Find the right collection
                if (collectionVariable.InternalId == currentCollection.InternalId)
                {
                    // Add Column to every item
                    foreach (CollectionVariableCollectionItem item in collectionVariable.Items)
                    {
                        // A column named columnName is added to every existing item, so all items
                        // of the collection keep the same set of columns.
                        CollectionVariableColumn newColumn = item.Items.AddNew(columnName);
                        addedColumns.Add(newColumn);
                    }

                    // When the collection has no items, the variable is still returned but no
                    // column is added.
                    return collectionVariable;
                }
            }

            return null;
        }
    }
}
