using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using evrilix.Reporting.DataProviders;
using Newtonsoft.Json;

namespace evrilix.Reporting.Web.DataProviders
{
    /// <summary>
    /// A table row that can be sent as JSON between the Web Designer server and its client.
    /// It holds a copy of the columns of a row plus the guids by which the server finds the row and its table again.
    /// </summary>
    [JsonObject]
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class SerializableBaseRow : ITableRow
    {
        protected List<ITableColumn> _columns;

        /// <summary>
        /// Copies the columns of the given row. The guids are taken over when the row is itself a serializable row;
        /// a null row gives a row without columns.
        /// </summary>
        public SerializableBaseRow(ITableRow tableRow)
        {
            _columns = new List<ITableColumn>();

            if (tableRow == null)
            {
                return;
            }

            SupportsGetParentRow = tableRow.SupportsGetParentRow;
            TableName = tableRow.TableName;

            if (tableRow.Columns != null)
            {
                foreach (ITableColumn column in tableRow.Columns)
                {
                    _columns.Add(new SerializableBaseTableColumn(column));
                }
            }

            if (tableRow is SerializableBaseRow serializableRow)
            {
                ParentTableGuid = serializableRow.ParentTableGuid;
                rowGuid = serializableRow.rowGuid;
            }
        }

        [JsonConstructor]
        public SerializableBaseRow(bool supportsGetParentRow, string tableName, List<SerializableBaseTableColumn> columns, string parentTableGuid, string rowGuid)
        {
            SupportsGetParentRow = supportsGetParentRow;
            TableName = tableName;
            _columns = columns != null ? columns.Cast<ITableColumn>().ToList() : new List<ITableColumn>();
            ParentTableGuid = parentTableGuid;
            this.rowGuid = rowGuid;
        }

        public bool SupportsGetParentRow { get; private set; }

        public string TableName { get; private set; }

        public ReadOnlyCollection<ITableColumn> Columns => _columns.AsReadOnly();

        /// <summary>
        /// Guid of the server table the row was read from.
        /// </summary>
        public string ParentTableGuid { get; set; }

        /// <summary>
        /// Guid under which the server keeps the row.
        /// </summary>
        public string rowGuid { get; set; }

        /// <summary>
        /// A row on its own has no connection to a data source, so it has no parent row.
        /// </summary>
        public virtual ITableRow GetParentRow(ITableRelation relation)
        {
            return null;
        }

        /// <summary>
        /// A row on its own has no connection to a data source, so it cannot open a child table.
        /// </summary>
        public virtual ITable GetChildTable(ITableRelation relation)
        {
            throw new NotSupportedException("A serialized row has no connection to its data source and cannot open a child table.");
        }
    }
}
