using System.ComponentModel;
using evrilix.Reporting.DataProviders;
using evrilix.Reporting.Web.DataProviders;
using Newtonsoft.Json;

namespace evrilix.Reporting.Web.WindowsClientWebDesigner.Server
{
    /// <summary>
    /// A row of a server side table, copied for sending to the Web Designer client.
    /// It keeps the row it was made from, so parent rows and child tables are read from the real data source.
    /// </summary>
    [JsonObject]
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class SerializableServerTableRow : SerializableBaseRow
    {
        private readonly ITableRow _row;

        public SerializableServerTableRow(ITableRow row)
            : base(row)
        {
            _row = row;
        }

        public override ITableRow GetParentRow(ITableRelation relation)
        {
            return _row?.GetParentRow(relation);
        }

        public override ITable GetChildTable(ITableRelation relation)
        {
            return _row?.GetChildTable(relation);
        }
    }
}
