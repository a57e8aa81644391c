using System.Collections.Generic;
using evrilix.Reporting.DataProviders;
using evrilix.Reporting.Designer;
using evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels;
using evrilix.Reporting.Web.WebReportDesigner.Server.Services.Interfaces;
using evrilix.Reporting.Web.Helper;

namespace evrilix.Reporting.Web.WebReportDesigner.Server.Services
{
    /// <summary>
    /// Implementation for Interface <see cref="IDataStructureService"/>, which is used in WebReportDesigner with "Dependency Injection"
    /// </summary>
    internal class DataStructureService : IDataStructureService
    {
        /// <summary>
        /// Gets a List, which contains all tablenames from the DataStructureTree
        /// </summary>
        /// <returns>returns the list of tableitems</returns>
        public IReadOnlyCollection<DataSourceStructureItem> GetDataSourceDataStructures(IWebReportDesignerInstance instance)
        {
            if (instance == null)
            {
                return null;
            }

            List<DataSourceStructureItem> dataStructures = new List<DataSourceStructureItem>();

            // Go over the Datastructuretree
            var tables = instance.Ll.GetDataProvider().Tables;
            // The first entry is a fixed top node whose name and display name both come from the
            // numeric string resource; it has no guid and is marked as having no children.
            string staticTableName = instance.Ll.Core.LoadString(67079);
            dataStructures.Add(new DataSourceStructureItem(staticTableName, "", staticTableName, new List<DataSourceStructureItem>(), false, ""));
            foreach (var dataStructureTable in tables)
            {
                List<(string TargetTable, ITableRelation Relationship)> childRelations = new List<(string TargetTable, ITableRelation Relationship)>();
                // Child relations are looked up only to set hasChilds; child nodes are not loaded
                // here but when the table is expanded.
                DataProviderHelper.GetChildTableNamesWithRelations(instance.Ll.GetDataProvider(), dataStructureTable.TableName, ref childRelations);
                bool hasChilds = childRelations.Count > 0;
                // A fresh guid is made on every call, so the same table gets a different guid each
                // time and guids cannot be kept across requests.
                string guid = System.Guid.NewGuid().ToString();
                string displayName = instance.Ll.Dictionary.Tables.GetItemDisplayName(dataStructureTable.TableName, true);
                // add new table to returning list
                List<DataSourceStructureItem> childReferences = new List<DataSourceStructureItem>();
                // Top-level tables get an empty relation name because they are not reached through
                // a relation.
                dataStructures.Add(new DataSourceStructureItem(dataStructureTable.TableName, "", displayName, childReferences, hasChilds, guid));
            }

            return dataStructures;
        }

        /// <summary>
        /// Gets a List, which contains all tablenames of the DataStructureTree but only for the expanded one
        /// </summary>
        /// <returns>returns the list of tableitems</returns>
        public IReadOnlyCollection<DataSourceStructureItem> GetDataSourceDataStructures(IWebReportDesignerInstance instance, string tableToExpand)
        {
            if (instance == null)
            {
                return null;
            }

            List<DataSourceStructureItem> dataStructures = new List<DataSourceStructureItem>();

            // Go over the Datastructuretree
            List<(string TargetTable, ITableRelation Relationship)> expandedChildRelations = new List<(string TargetTable, ITableRelation Relationship)>();
            // Only the direct children of tableToExpand are returned, each with the name of the
            // relation that leads to it.
            DataProviderHelper.GetChildTableNamesWithRelations(instance.Ll.GetDataProvider(), tableToExpand, ref expandedChildRelations);
            foreach (var expandedChildRelation in expandedChildRelations)
            {
                List<(string TargetTable, ITableRelation Relationship)> childRelations = new List<(string TargetTable, ITableRelation Relationship)>();
                // Each child's own children are looked up only to set its hasChilds flag for
                // further lazy expansion.
                DataProviderHelper.GetChildTableNamesWithRelations(instance.Ll.GetDataProvider(), expandedChildRelation.TargetTable, ref childRelations);
                bool hasChilds = childRelations.Count > 0;
                string guid = System.Guid.NewGuid().ToString();
                string displayName = instance.Ll.Dictionary.Tables.GetItemDisplayName(expandedChildRelation.TargetTable, true);

                dataStructures.Add(new DataSourceStructureItem(expandedChildRelation.TargetTable, expandedChildRelation.Relationship.RelationName, displayName, new List<DataSourceStructureItem>(), hasChilds, guid));
            }

            return dataStructures;
        }

        /// <summary>
        /// This methods retrieves the delayed data structures (Tables, Fields, and Variables) and instanciates the <see cref="DataStructureTree"/>.
        /// The <see cref="DataStructureTree"/> is an object that contains structures lazily.
        /// We use this method to load the data structures only needed to build the designer.
        /// </summary>
        /// <returns >A list of <see cref="DataStructureItem"/> json models, representing structures needed to built the designer</returns>
        public DataStructureListItem GetDelayedDataStructures(IWebReportDesignerInstance instance)
        {
            if (instance == null)
            {
                return null;
            }

            // The tree is replaced on every call, so guids handed out by an earlier tree should
            // not be expected to work after this.
            instance.CurrentTree = new DataStructureTree(instance.Ll, instance.Ll.GetDataProvider());

            DataStructureListItem dataStructureList = null;
            // This check is always true because null already returned above.
            if (instance != null)
            {
                List<DataStructureFieldItem> fieldItems = DataRetrievalHelper.GetDelayedFieldsFromProject(instance, null);
                List<DataStructureVariable> variableItems = DataRetrievalHelper.GetVariablesFromProject(instance);
                List<DataStructureProjectVariable> projectVariableItems = DataRetrievalHelper.GetProjectVariablesFromProject(instance);
                dataStructureList = new DataStructureListItem(fieldItems, variableItems, projectVariableItems);
            }

            return dataStructureList;
        }

        /// <summary>
        /// This methods lazily adds the child of a table and should be called whenever you want to expand a table
        /// </summary>
        /// <param name="guid">The guid of an element (Table, field, variable)</param>
        /// <returns>A list of <see cref="DataStructureItem"/>, representing referenced fields from child tables </returns>
        public DataStructureListItem GetDelayedDataStructures(IWebReportDesignerInstance instance, string guid)
        {
            if (instance == null)
            {
                return null;
            }

            // The guid selects which node's fields are loaded; the initial load passes null for
            // the top level.
            List<DataStructureFieldItem> fieldItems = DataRetrievalHelper.GetDelayedFieldsFromProject(instance, guid);
            return new DataStructureListItem(fieldItems);
        }

        /// <summary>
        /// Gets the VALUE of a ITableRelation from two tables
        /// </summary>
        /// <param name="parentTableId">the name of the name of the parenttable</param>
        /// <param name="childTableId">the name of the name of the childtable</param>
        /// <returns>the name of the relationship</returns>
        public string GetFittingRelation(IWebReportDesignerInstance instance, string parentTableId, string childTableId)
        {
            if (instance == null)
            {
                return null;
            }

            // Try to find a fitting relation
            ITableRelation fittingRelation = DataRetrievalHelper.GetAllFittingRelations(instance.Ll.GetDataProvider(), parentTableId, childTableId);
            // When no relation fits, an empty string is returned, not null; null means only that
            // the instance was missing.
            if (fittingRelation != null)
            {
                return fittingRelation.RelationName;
            }
            else
            {
                return "";
            }
        }
    }
}
