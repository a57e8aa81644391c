using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using evrilix.Reporting.DataProviders;
using Newtonsoft.Json;

namespace evrilix.Reporting.Web.DataProviders
{
    /// <summary>
    /// Common part of the tables that the Web Designer exchanges as JSON: the server side wraps a real table,
    /// the client side is a proxy that asks the server for rows. Both are identified by TableGuid.
    /// </summary>
    [JsonObject]
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public abstract class SerializableBaseTable : ITable, IAdvancedFiltering, IDisposable
    {
        /// <summary>
        /// The wrapped table (server side only).
        /// </summary>
        protected ITable _table;
        protected string _tableName;
        protected SerializableBaseRow _schemaRow;
        protected ReadOnlyCollection<string> _sortDescriptions;
        protected IEnumerator<ITableRow> _enumerator;
        protected bool _enumeratorFinished;

        private readonly bool _supportsCount;
        private readonly bool _supportsSorting;
        private readonly bool _supportsAdvancedSorting;
        private readonly bool _supportsFiltering;
        private readonly int _count;

        /// <summary>
        /// Wraps the given table and copies its capabilities. The row count is read only when the table supports counting.
        /// Schema row and sort descriptions are left to the derived classes, which fetch them on first use.
        /// </summary>
        protected SerializableBaseTable(ITable table)
        {
            _table = table;
            _tableName = table.TableName;
            _supportsCount = table.SupportsCount;
            _supportsSorting = table.SupportsSorting;
            _supportsAdvancedSorting = table.SupportsAdvancedSorting;
            _supportsFiltering = table.SupportsFiltering;
            _count = _supportsCount ? table.Count : 0;
        }

        /// <summary>
        /// Used when a table is read back from JSON.
        /// </summary>
        protected SerializableBaseTable(bool supportsCount, bool supportsSorting, bool supportsAdvancedSorting, bool supportsFiltering, int count, string tableName, SerializableBaseRow schemaRow, ReadOnlyCollection<string> sortDescriptions)
        {
            _supportsCount = supportsCount;
            _supportsSorting = supportsSorting;
            _supportsAdvancedSorting = supportsAdvancedSorting;
            _supportsFiltering = supportsFiltering;
            _count = count;
            _tableName = tableName;
            _schemaRow = schemaRow;
            _sortDescriptions = sortDescriptions;
        }

        public bool SupportsCount => _supportsCount;

        public bool SupportsSorting => _supportsSorting;

        public bool SupportsAdvancedSorting => _supportsAdvancedSorting;

        public bool SupportsFiltering => _supportsFiltering;

        public int Count => _count;

        public string TableName => _tableName;

        /// <summary>
        /// Identifies the table on the server.
        /// </summary>
        public string TableGuid { get; set; }

        /// <summary>
        /// Cache id of the data provider the table belongs to. Not sent as JSON; the receiver sets it again.
        /// </summary>
        [JsonIgnore]
        public string DataProviderGuid { get; set; }

        /// <summary>
        /// True for a table that was opened through a relation from a parent row.
        /// </summary>
        public bool ChildTable { get; set; }

        /// <summary>
        /// True when the wrapped table supports table options.
        /// </summary>
        public bool SupportsTableOptions { get; set; }

        /// <summary>
        /// For each native aggregate function whether the wrapped table supports it; null when it supports none.
        /// </summary>
        public List<SupportsNativeAggregateResult> SupportedNativeAggregates { get; set; }

        public virtual ITableRow SchemaRow => _schemaRow;

        public virtual ReadOnlyCollection<string> SortDescriptions => _sortDescriptions;

        /// <summary>
        /// The rows, as given by GetEnumerator. Never sent as JSON.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<ITableRow> Rows
        {
            get
            {
                using (IEnumerator<SerializableBaseRow> enumerator = GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        yield return enumerator.Current;
                    }
                }
            }
        }

        /// <summary>
        /// Enumerates the rows of the wrapped table, each copied into a serializable row.
        /// </summary>
        public virtual IEnumerator<SerializableBaseRow> GetEnumerator()
        {
            foreach (ITableRow row in _table.Rows)
            {
                yield return new SerializableBaseRow(row);
            }
        }

        public abstract void ApplySort(string sortDescription);

        public abstract void ApplyFilter(string filter);

        public abstract void ApplyAdvancedFilter(string filter, object[] parameters);

        public abstract object TranslateFilterSyntax(LlExpressionPart part, ref object name, int argumentCount, object[] arguments);

        /// <summary>
        /// Ends a running enumeration of the wrapped table; the next read starts from the first row.
        /// </summary>
        public void DisposeEnumerator()
        {
            if (_enumerator != null)
            {
                _enumerator.Dispose();
                _enumerator = null;
            }

            _enumeratorFinished = false;
        }

        public void Dispose()
        {
            DisposeEnumerator();
        }
    }
}
