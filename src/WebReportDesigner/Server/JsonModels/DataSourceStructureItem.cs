/*
 * Node of a data source tree: a table with its relation and display names, an ID, an Expandable
 * flag and child nodes of the same type, so the hierarchy can nest to any depth; the debugger
 * shows it as "TableName : ID".
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;

namespace evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    [Browsable(false)]
    [DebuggerDisplay("{TableName} : {ID} ")]
    public class DataSourceStructureItem
    {
        public string TableName
        {
            get; set;
        }
        public string RelationName
        {
            get; set;
        }
        public string DisplayName
        {
            get; set;
        }
        /// <summary>
        /// The constructor replaces this initializer's empty list with the children list it is
        /// given, so a null argument leaves Children null.
        /// </summary>
        public List<DataSourceStructureItem> Children { get; } = new List<DataSourceStructureItem>();
        public bool Expandable
        {
            get; set;
        }
        public string ID
        {
            get; set;
        }

        public DataSourceStructureItem(string tableName, string relationName,
            string displayName, List<DataSourceStructureItem> children, bool expandable, string id)
        {
            TableName = tableName;
            RelationName = relationName;
            DisplayName = displayName;
            Children = children;
            Expandable = expandable;
            ID = id;
        }
    }
}
