/*
 * Describes a table in the data structure: its table name, display name and Guid, related tables
 * as nested items of this type, and its fields as DataStructureField children.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    [Browsable(false)]
    public class DataStructureFieldItem
    {
        public DataStructureFieldItem(string orgTableName, string displayName, Guid guid, List<DataStructureFieldItem> relations,
                        List<DataStructureField> children)
        {
            OrgTableName = orgTableName;
            DisplayName = displayName;
            Guid = guid;
            Relations = relations;
            Children = children;
        }

        public string OrgTableName { get; set; }
        public string DisplayName { get; set; }
        public Guid Guid { get; set; }
        /// <summary>
        /// Relations and Children are get-only and hold the lists passed to the constructor; their
        /// contents can be edited in place, but the lists cannot be swapped.
        /// </summary>
        public List<DataStructureFieldItem> Relations { get; }
        public List<DataStructureField> Children { get; }
    }
}
