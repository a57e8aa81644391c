using evrilix.Reporting.DataProviders;
using evrilix.Reporting.Web.DataProviders;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;

namespace evrilix.Reporting.Web.WindowsClientWebDesigner.Server
{
    /// <summary>
    /// This class is used by the Web Designer to transport information from the server to the client.
    /// It is a wrapper around server side ITable classes which makes it serializable. 
    /// </summary>
    [JsonObject]
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class SerializableServerTable : SerializableBaseTable, ICanHandleUsedIdentifiers, ISupportTableOptions, ISupportsLogger
    {
        /// <summary>
        /// Holds only the batch from the latest GetNextRows call, so GetRowById cannot find rows
        /// from earlier batches.
        /// </summary>
        private List<SerializableServerTableRow> _cachedRows = new List<SerializableServerTableRow>();
        /// <summary>
        /// A print guid that differs from this one restarts enumeration from the first row.
        /// </summary>
        private string _currentPrintGuid = string.Empty;
        private ILlLogger _logger;

        /// <summary>
        /// Falls back to the core debug output logger while no logger is set.
        /// </summary>
        internal ILlLogger Logger => _logger ?? LoggingHelper.LlCoreDebugOutputLogger;

        /// <summary>
        /// Initializes a new instance of the SerializableTable class.
        /// </summary>
        /// <param name="table">Table to wrap.</param>
        public SerializableServerTable(ITable table)
            : base(table)
        {
            // A new guid per wrapper; every row handed out carries it as ParentTableGuid.
            TableGuid = System.Guid.NewGuid().ToString();
            SupportsTableOptions = table is ISupportTableOptions;
        }

        public void SetLogger(ILlLogger logger, bool overrideExisting)
        {
            // An existing logger is kept unless overrideExisting is true.
            if (_logger == null || overrideExisting)
            {
                _logger = logger;
            }
        }

        /// <summary>
        /// Returns a row with the given Id or nullValue.
        /// </summary>
        public ITableRow GetRowById(string id)
        {
            // Linear search over the current batch; returns null when neither a row nor the schema
            // row matches.
            ITableRow result = null;
            foreach (var row in _cachedRows)
            {
                if (row.rowGuid == id)
                {
                    result = row;
                    break;
                }
            }

            // the schema row is asked for by its guid as well (the client fetches it apart from the rows)
            if (result == null && _schemaRow != null && _schemaRow.rowGuid == id)
            {
                result = _schemaRow;
            }

            return result;
        }

        /// <summary>
        /// Gets a List of rows from the enumerator of the table.
        /// </summary>
        public GetRowsResponse GetNextRows(string printGuid, int rowsToReturn = 1)
        {
            // The response returns this same list instance, so a caller's earlier response changes
            // on the next call and must be serialized first.
            _cachedRows.Clear();

            // A new print guid disposes the running enumerator and starts a fresh pass over the
            // table.
            if (printGuid != _currentPrintGuid)
            {
                _currentPrintGuid = printGuid;
                if (this._enumerator != null)
                {
                    if (_enumerator != null)
                    {
                        _enumerator.Dispose();
                    }

                    _enumerator = null;
                }

                // Failures are logged and rethrown; a NullReferenceException is taken to mean the
                // table has no Rows collection.
                try
                {
                    this._enumerator = this._table.Rows.GetEnumerator();
                }
                catch (NullReferenceException)
                {
                    Logger.Error(LogCategory.DataProviders, "Table '{0}' does not have any rows. PrintGUID: {1}", _tableName, printGuid);
                    throw;
                }
                catch (Exception ex)
                {
                    Logger.Error(LogCategory.DataProviders, "Exception while fetching rows of table '{0}'. PrintGUID: {1}. Exception:{2}", _tableName, printGuid, ex.Message);
                    throw;
                }

                this._enumeratorFinished = false;
            }

            bool hasMoreRows = false;

            // no data from server (e.g. the filter was too restrictive)
            if (_enumerator == null)
            {
                _enumeratorFinished = true;
            }

            if (!_enumeratorFinished)
            {
                // Example: asking for 3 rows with 2 left returns 2 rows and MightHaveMoreRows
                // false; with exactly 3 left it returns 3 and true, and the next call returns
                // none.
                for (int i = 0; i < rowsToReturn; i++)
                {
                    hasMoreRows = _enumerator.MoveNext();
                    if (!hasMoreRows)
                    {
                        break;
                    }

                    SerializableServerTableRow row = new SerializableServerTableRow(this._enumerator.Current);
                    row.ParentTableGuid = this.TableGuid;
                    // Each fetch gives the row a new guid, which is the id GetRowById matches.
                    row.rowGuid = Guid.NewGuid().ToString();
                    this._cachedRows.Add(row);
                }

                // The enumerator is disposed as soon as it runs out, not only when the print guid
                // changes.
                if (!hasMoreRows)
                {
                    _enumerator.Dispose();
                    this._enumerator = null;
                    this._enumeratorFinished = true;
                }
            }
            else
            {
                // The flag is cleared here, but the null enumerator sets it again on the next
                // call, so every further call returns an empty batch until the print guid changes.
                this._enumeratorFinished = false;
            }

            return new GetRowsResponse()
            {
                Rows = this._cachedRows,
                MightHaveMoreRows = hasMoreRows,
            };
        }

        /// <summary>
        /// Applies the sort to the wrapped table.
        /// </summary>
        /// <param name="sortDescription">Sort description.</param>
        public override void ApplySort(string sortDescription)
        {
            _table.ApplySort(sortDescription);
        }

        /// <summary>
        /// Applies the filter to the wrapped table.
        /// </summary>
        /// <param name="filter">Filter to apply.</param>
        public override void ApplyFilter(string filter)
        {
            _table.ApplyFilter(filter);
        }

        /// <summary>
        /// Applies an Advanced Filter expression to the wrapped table.
        /// Do not call ApplyFilter AND ApplyAdvancedFilter methods at the same time or the applied filters will be unpredictable.
        /// </summary>
        /// <param name="filter">advanced filter expression</param>
        /// <param name="parameters">list of parameters that are linked in the advanced filter expression as {0},{1},...</param>
        public override void ApplyAdvancedFilter(string filter, object[] parameters)
        {
            // Tables without IAdvancedFiltering ignore the call without any error or log.
            if (_table is IAdvancedFiltering advancedFilteringTable)
            {
                advancedFilteringTable.ApplyAdvancedFilter(filter, parameters);
            }
        }

        /// <summary>
        /// Method for Low Level Filter API support (provided by the ITranslateFilterSyntax interface)
        /// </summary>
        /// <returns>the translated result of a function from the "Filter Syntax for Non-SQL Data Sources" chapter in the Developer Guide</returns>
        public override object TranslateFilterSyntax(LlExpressionPart part, ref object name, int argumentCount, object[] arguments)
        {
            // Returns null when the wrapped table cannot translate filter syntax.
            if (_table is IAdvancedFiltering advancedFilteringTable)
            {
                return advancedFilteringTable.TranslateFilterSyntax(part, ref name, argumentCount, arguments);
            }
            else
            {
                Logger.Info(LogCategory.DataProviders, "Table '{0}' does not support advanced filtering.", _tableName);
                return null;
            }
        }

        /// <summary>
        /// Called by the report engine when the native aggregate function of a table is executed. You need to implement this method if you want to support native aggregate functions.
        /// </summary>
        /// <param name="args">native aggregate function arguments structure</param>
        /// <returns>the result of the aggregation</returns>
        /// <exception cref="NotImplementedException"></exception>
        public object ExecuteNativeAggregateFunction(ExecuteNativeAggregateFunctionArguments args)
        {
            // Throws NotImplementedException when the wrapped table lacks native aggregate
            // support.
            if (_table is ISupportNativeAggregateFunctions nativeAggregateTable)
            {
                return nativeAggregateTable.ExecuteNativeAggregateFunction(args);
            }
            else
            {
                Logger.Error(LogCategory.DataProviders, "Table '{0}' does not support native aggregate functions.", _tableName);
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Called by the report engine before the native aggregate function of a table is executed. At this time the function arguments will syntax checked.
        /// </summary>
        /// <param name="args">native aggregate function arguments structure</param>
        /// <returns>result of the check, true for "syntax okay"</returns>
        /// <exception cref="NotImplementedException"></exception>
        public bool CheckNativeAggregateFunctionSyntax(CheckNativeAggregateFunctionSyntaxArguments args)
        {
            if (_table is ISupportNativeAggregateFunctions nativeAggregateTable)
            {
                return nativeAggregateTable.CheckNativeAggregateFunctionSyntax(args);
            }
            else
            {
                Logger.Error(LogCategory.DataProviders, "Table '{0}' does not support native aggregate functions.", _tableName);
                throw new NotImplementedException();
            }
        }

        [JsonIgnore]
        public override ReadOnlyCollection<string> SortDescriptions
        {
            get
            {
                // Read again from the wrapped table on every get, so the field only mirrors the
                // latest value.
                this._sortDescriptions = this._table.SortDescriptions;
                return this._sortDescriptions;
            }
        }

        /// <summary>
        /// Gets the schema row.
        /// </summary>
        /// <value>The schema row.</value>
        [JsonIgnore]
        public override ITableRow SchemaRow
        {
            get
            {
                // Built once and cached; later gets return the same row even if the table's data
                // changes.
                if (_schemaRow == null)
                {
                    ITableRow schemaRow = null;

                    // get the SchemaRow of the data provider -> more performant/no need to retrieve a row from the table
                    try
                    {
                        // Only NotImplementedException leads to the first-row fallback; any other
                        // exception propagates.
                        schemaRow = _table.SchemaRow;
                    }
                    catch (NotImplementedException) // just catch and go reading the row from the rowenumerator of the table
                    {
                    }

                    // test if all columns of the first row are empty
                    if (schemaRow == null || !schemaRow.Columns.Where(c => c.Content != null && c.Content != DBNull.Value && !string.IsNullOrEmpty(c.Content.ToString())).Any())
                    {
                        // A schema row whose columns are all null, DBNull or empty text is
                        // replaced by the first data row; streaming row access is set before Rows
                        // is read.
                        SetOption(TableOption.RowAccessMode, (int)RowAccessMode.RowNav_StreamNext);

                        // With no rows in the table, a non-null but empty provider schema row is
                        // still used.
                        var firstRow = _table.Rows.FirstOrDefault();
                        if (firstRow != null)
                        {
                            schemaRow = firstRow;
                        }
                    }

                    if (schemaRow != null)
                    {
                        _schemaRow = new SerializableServerTableRow(schemaRow);

                        if (_schemaRow.ParentTableGuid == null)
                        {
                            _schemaRow.ParentTableGuid = this.TableGuid;
                        }

                        if (_schemaRow.rowGuid == null)
                        {
                            // The fixed id "SchemaRow" is what GetRowById matches when the schema
                            // row is requested.
                            _schemaRow.rowGuid = "SchemaRow";
                        }
                    }
                    else
                    {
                        Logger.Error(LogCategory.DataProviders, "Could not get SchemaRow for Table '{0}'. Neither SchemaRow nor Rows return any items.", _tableName);
                        // Nothing is cached on failure, so the next access tries again.
                        throw new LL_NoData_Exception("Could not get SchemaRow. Neither SchemaRow nor Rows return any items.");
                    }
                }

                return _schemaRow;
            }
        }

        [JsonIgnore]
        public ITable WrappedTable => _table;

        #region ICanHandleUsedIdentifiers Members

        public void SetUsedIdentifiers(ReadOnlyCollection<string> identifiers)
        {
            if (this._table is ICanHandleUsedIdentifiers canHandleIdentifiers)
            {
                canHandleIdentifiers.SetUsedIdentifiers(identifiers);
            }
        }

        #endregion

        public bool SetOption(TableOption option, object value)
        {
            // Options from Custom upward are never forwarded; only CustomNeedsDataAggregation is
            // understood, only for an IVolatileTable, and its value must be a bool or the cast
            // throws.
            if (option >= TableOption.Custom)
            {
                if (option == TableOption.CustomNeedsDataAggregation)
                {
                    if (this.WrappedTable is IVolatileTable volTab)
                    {
                        volTab.NeedsRefresh = (bool)value;
                        return true;
                    }
                }
                return false;
            }
            // Returns false when the wrapped table does not support table options.
            return (this.WrappedTable as ISupportTableOptions)?.SetOption(option, value) == true;
        }

        public bool GetOption(TableOption option, ref object value)
        {
            if (option >= TableOption.Custom)
            {
                if (option == TableOption.CustomNeedsDataAggregation)
                {
                    if (this.WrappedTable is IVolatileTable volTab)
                    {
                        value = volTab.NeedsRefresh;
                        return true;
                    }
                }
                return false;
            }
            // Returns false when the wrapped table does not support table options, leaving value
            // unchanged.
            return (this.WrappedTable as ISupportTableOptions)?.GetOption(option, ref value) == true;
        }



    }
}
