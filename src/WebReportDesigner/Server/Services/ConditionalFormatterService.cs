using System.Collections.Generic;
using evrilix.Reporting.Dom;
using evrilix.Reporting.Web.WebReportDesigner.Server.Enums;
using evrilix.Reporting.Web.WebReportDesigner.Server.Helper;
using evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels;

namespace evrilix.Reporting.Web.WebReportDesigner.Server.Services
{
    /// <summary>
    /// Implementation for Interface <see cref="IConditionalFormatterService"/>, which is used in WebReportDesigner with "Dependency Injection"
    /// </summary>
    internal class ConditionalFormatterService : IConditionalFormatterService
    {
        /// <summary>
        /// Adds a new ConditionalFormatterItem to the Object with the id <para>mainObjectId</para> and to sub item with id <para>subObjectId</para> and with condition <para>condition</para>
        /// </summary>
        /// <param name="instance">the corresponding webreportdesigner instance</param>
        /// <param name="mainObjectId">the main id of the object</param>
        /// <param name="subObjectId">the id of the subitem</param>
        /// <param name="condition">the new condition</param>
        /// <returns>the new conditional formatter item</returns>
        public ConditionalFormatterItem AddNewConditionalFormatterItem(IWebReportDesignerInstance instance, string mainObjectId, string subObjectId, string condition)
        {
            // A null instance returns null, the same as when no object or subitem matches.
            if (instance == null)
            {
                return null;
            }

            CollectionObjectBases objects = instance.CurrentProject.Objects;
            foreach (ObjectBase item in objects)
            {
                if (item.InternalId == mainObjectId)
                {
                    // The subitem is searched only inside the object whose InternalId equals
                    // mainObjectId.
                    DomItem response = ObjectListIterator.FindDomItemInObject(item, subObjectId, typeof(EnumPropertiesToIterateForSubItem));
                    if (response != null)
                    {
                        // A subitem that exists but cannot hold conditional formats ends the
                        // search with null at once; the remaining objects are not scanned.
                        if (response is IDomItemWithConditionalFormatter itemWithCondFormat)
                        {
                            var conditionList = itemWithCondFormat.ConditionalFormatter;
                            ConditionalFormatterItem newItem = conditionList.AddNew();
                            // The new item is already in the live formatter list before its
                            // condition is set.
                            newItem.Condition = condition;

                            return newItem;
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Fetches the updated PropertyGridItem with the given id
        /// </summary>
        /// <param name="instance">the webreportdesigner instance</param>
        /// <param name="propertyToUpdate">the name of the property on which we re-fetching all targetvalues</param>
        /// <param name="mainObjectId">the id of the object</param>
        /// <param name="subObjectId">the id of the subobject</param>
        /// <param name="conditionalFormatterId">the id of the conditional formatter</param>
        /// <param name="objectType">the type of the object</param>
        /// <returns>the updated property</returns>
        public PropertyGridItem FetchUpdatedConditionalFormatterPropertyGridItem(IWebReportDesignerInstance instance, string propertyToUpdate, string mainObjectId, string subObjectId, string conditionalFormatterId, EnumPropertyGridObjectType objectType)
        {
            if (instance == null)
            {
                return null;
            }

            // Iterates the live project objects; the first object with a matching id and a found
            // subitem decides the result.
            CollectionObjectBases objects = instance.CurrentProject.Objects;
            foreach (ObjectBase item in objects)
            {
                if (item.InternalId == mainObjectId)
                {
                    DomItem response = ObjectListIterator.FindDomItemInObject(item, subObjectId, typeof(EnumPropertiesToIterateForSubItem));
                    if (response != null)
                    {
                        if (response is IDomItemWithConditionalFormatter itemWithCondFormat)
                        {
                            // The generator is built for the found subitem and objectType, so the
                            // grid entries reflect that subitem, not the main object.
                            PropertyGridDefinitionGenerator generator = new PropertyGridDefinitionGenerator(response, objectType);
                            // Only the property named propertyToUpdate is fetched again, in the
                            // context of the given conditional formatter id.
                            PropertyGridItem propertyGridItem = generator.RecursivelyIterateAndFetchPropertyGridItem(response, propertyToUpdate, conditionalFormatterId, instance);

                            // Reorder properties in a nice order and remove numeric indices where possible
                            generator.ReorderChildrenPropertiesAndRemoveNumericIndex(propertyGridItem);

                            return propertyGridItem;
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Pastes a conditional formatter item into the list of the corresponding subobject
        /// </summary>
        /// <param name="instance">the Webreportdesigner instance</param>
        /// <param name="mainObjectId">the id of the main object</param>
        /// <param name="subObjectId">the id of the subobject</param>
        /// <param name="itemToPaste">the object to paste</param>
        /// <returns>the conditional formatter item with a new internal id  </returns>
        public ConditionalFormatterItem PasteNewConditionalFormatterItem(IWebReportDesignerInstance instance, string mainObjectId, string subObjectId, ConditionalFormatterItem itemToPaste)
        {
            if (instance == null)
            {
                return null;
            }

            foreach (ObjectBase item in instance.CurrentProject.Objects)
            {
                if (item.InternalId == mainObjectId)
                {
                    DomItem response = ObjectListIterator.FindDomItemInObject(item, subObjectId, typeof(EnumPropertiesToIterateForSubItem));
                    if (response != null)
                    {
                        if (response is IDomItemWithConditionalFormatter itemWithCondFormat)
                        {
                            var conditionList = itemWithCondFormat.ConditionalFormatter;
                            // A new list entry is created and filled from itemToPaste, so the
                            // pasted object is not put into the list and the new entry gets its
                            // own internal id.
                            ConditionalFormatterItem newItem = conditionList.AddNew();

                            // Copy values
                            newItem.CopyFrom(itemToPaste, false);

                            return newItem;
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Removes all Conditional formatter items, which were already saved into the project
        /// </summary>
        /// <param name="instance">the webreportdesigner instance</param>
        /// <param name="mainObjectId">the id of the main object</param>
        /// <param name="subObjectId">the subobject id</param>
        /// <param name="localConditionalFormatterItems">the conditional formatter items which were already saved in the project</param>
        /// <returns>true, when removal was successful</returns>
        public bool RemoveLocalConditionalFormatterItems(IWebReportDesignerInstance instance, string mainObjectId, string subObjectId, IReadOnlyCollection<ConditionalFormatterItem> localConditionalFormatterItems)
        {
            if (instance == null)
            {
                return false;
            }

            CollectionObjectBases objects = instance.CurrentProject.Objects;
            foreach (ObjectBase item in objects)
            {
                if (item.InternalId == mainObjectId)
                {
                    DomItem response = ObjectListIterator.FindDomItemInObject(item, subObjectId, typeof(EnumPropertiesToIterateForSubItem));
                    if (response != null)
                    {
                        if (response is IDomItemWithConditionalFormatter itemWithCondFormat)
                        {
                            var collection = itemWithCondFormat.ConditionalFormatter;
                            foreach (ConditionalFormatterItem formatter in localConditionalFormatterItems)
                            {
                                // Scanning backwards keeps the indexes of entries not yet visited
                                // valid after RemoveAt; at most one entry is removed per local
                                // item.
                                for (int j = collection.Count - 1; j >= 0; j--)
                                {
                                    if (collection[j].InternalId == formatter.InternalId)
                                    {
                                        collection.RemoveAt(j);
                                        break;
                                    }
                                }
                            }

                            // Returns true whenever the subitem was found, even when no listed
                            // item was present in the collection.
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }

            return false;
        }
    }
}
