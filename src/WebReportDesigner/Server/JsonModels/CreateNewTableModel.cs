/*
 * Pairs a list of column names with the data source tables they belong to; the constructor keeps
 * both lists as passed, without copying or checking them.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    [Browsable(false)]
    public class CreateNewTableModel
    {
        public CreateNewTableModel(List<string> columns, List<DataSourceStructureItem> tables)
        {
            Columns = columns;
            Tables = tables;
        }

        public List<string> Columns { get; }
        public List<DataSourceStructureItem> Tables { get; }
    }
}
