using System;
using System.ComponentModel;
using evrilix.Reporting.DataProviders;
using Newtonsoft.Json;

namespace evrilix.Reporting.Web.DataProviders
{
    /// <summary>
    /// One column of a row as it travels between the Web Designer server and its client: name, data type and content.
    /// The content is copied when the column is created, so the column keeps its value after the source row has moved on.
    /// </summary>
    [JsonObject]
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class SerializableBaseTableColumn : ITableColumn
    {
        /// <summary>
        /// Copies name, data type and content of the given column.
        /// </summary>
        public SerializableBaseTableColumn(ITableColumn column)
        {
            ColumnName = column.ColumnName;
            DataType = column.DataType;
            Content = column.Content;
        }

        [JsonConstructor]
        public SerializableBaseTableColumn(string columnName, Type dataType, object content)
        {
            ColumnName = columnName;
            DataType = dataType;
            Content = content;
        }

        public string ColumnName { get; private set; }

        public Type DataType { get; private set; }

        /// <summary>
        /// Settable, so a receiver can turn a transported value (e.g. a base64 string) back into its original type.
        /// </summary>
        public object Content { get; set; }
    }
}
