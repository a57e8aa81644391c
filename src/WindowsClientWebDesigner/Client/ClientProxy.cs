/*
 * Client-side proxies that stand in for data provider tables and rows held on the server. Each
 * call that needs data is sent over the shared SelratecHttpClient as an HTTP request, keyed by the
 * designer instance ID and a table or row GUID, and the JSON reply is deserialized back into these
 * types. The HTTP client and the DataProviderGuid are not part of the JSON, so whoever
 * deserializes a table or row must assign both before that object can make further calls. A table
 * records sort, filter, record-limit and distinct settings locally and sends them only when its
 * rows are enumerated; the rows then arrive page by page. SerializableClientEnumerator wraps that
 * row sequence and asks the server to release its enumerator when disposed.
 */
using Microsoft.AspNetCore;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;

namespace evrilix.Reporting.Web.WindowsClientWebDesigner.Client
{
    #region TableRow

    /// <summary>
    /// Helper class, each request has to consist only of json serializable primitive types, correct this for the methods with multiple parameters
    /// </summary>
    [Newtonsoft.Json.JsonObject]
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class SerializableClientTableRow : evrilix.Reporting.Web.DataProviders.SerializableBaseRow
    {
        /// <summary>
        /// SerializableBaseTableRow of the client cannot create instances of ClientProxyTable (the client is only a proxy to the server)
        /// </summary>
        /// <param name="relation"></param>
        /// <returns></returns>
        public override evrilix.Reporting.DataProviders.ITable GetChildTable(evrilix.Reporting.DataProviders.ITableRelation relation)
        {
            // Asks the server for this row's child table for the given relation. The row is
            // identified by rowGuid and its table by ParentTableGuid. The returned table has this
            // row's client and provider GUID copied in, since neither travels in the JSON. An
            // unsuccessful response throws ListLabelException with the response text.
            SelratecHttpResponse resp = this.Client.Get("GetChildTableForRelation", this.Client.DesignerInstanceID.ToString(), rowGuid, ParentTableGuid, relation.RelationName);
            SerializableClientTable table = null;
            if (resp.Success)
            {
                table = resp.ReadFromJson<SerializableClientTable>();
                table.Client = this.Client;
                table.DataProviderGuid = this.DataProviderGuid;
                return table;
            }
            else
            {
                throw new ListLabelException(resp.Result.ToString());
            }
        }

        /// <summary>
        /// Returns null when the row has no client or when the server's reply deserializes to null.
        /// An unsuccessful response throws ListLabelException.
        /// </summary>
        public override evrilix.Reporting.DataProviders.ITableRow GetParentRow(evrilix.Reporting.DataProviders.ITableRelation relation)
        {
            // Without a client no request can be made, so the method falls through to the null
            // return.
            if (this.Client != null)
            {
                SelratecHttpResponse resp = this.Client.Get("GetParentRowForRelation", this.Client.DesignerInstanceID.ToString(), rowGuid, ParentTableGuid, relation.RelationName);
                SerializableClientTableRow parentRow = null;
                if (resp.Success)
                {
                    parentRow = resp.ReadFromJson<SerializableClientTableRow>();
                    if (parentRow != null)
                    {
                        parentRow.Client = this.Client;
                        parentRow.DataProviderGuid = this.DataProviderGuid;
                        return parentRow;
                    }
                }
                else
                {
                    throw new ListLabelException(resp.Result.ToString());
                }
            }
            return null;
        }

        /// <summary>
        /// Wraps an existing row; Client and DataProviderGuid stay unset until the caller assigns
        /// them.
        /// </summary>
        public SerializableClientTableRow(evrilix.Reporting.DataProviders.ITableRow tableRow) : base(tableRow)
        {
        }

        /// <summary>
        /// Excluded from JSON; GetRows, GetParentRow and GetSchemaRowAndSortDescription assign it
        /// on every row they deserialize.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        internal SelratecHttpClient Client { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public string DataProviderGuid { get; set; }

        /// <summary>
        /// Used by Json.NET when reading rows. After the base stores the columns, each byte[]
        /// column whose content arrived as something other than an Image is treated as a base64
        /// string and converted back to bytes. If decoding fails, the exception is logged and the
        /// column keeps its raw value.
        /// </summary>
        [Newtonsoft.Json.JsonConstructor]
        public SerializableClientTableRow(bool supportsGetParentRow, string tableName, List<evrilix.Reporting.Web.DataProviders.SerializableBaseTableColumn> columns, string parentTableGuid, string rowGuid) : base(supportsGetParentRow, tableName, columns, parentTableGuid, rowGuid)
        {
            // needed, as System.Drawing.Image is not serializable, therefore it is
            // serialized in the web proxy as a base64 string
            foreach (var columnItem in this._columns)
            {
                if (columnItem.DataType == typeof(byte[]))
                {
                    // Null content and content that is already an Image are left untouched; only
                    // other values are decoded.
                    if (columnItem.Content != null && !(typeof(System.Drawing.Image).IsAssignableFrom(columnItem.Content.GetType())))
                    {
                        try
                        {
                            (columnItem as evrilix.Reporting.Web.DataProviders.SerializableBaseTableColumn).Content = Convert.FromBase64String(columnItem.Content.ToString());
                        }
                        catch (Exception ex)
                        {
                            LoggingHelper.LogExceptionDetails(ex);
                        }
                    }
                }
            }
        }
    }
    #endregion

    #region ClientTable
    /// <summary>
    /// Helper class, each request has to consist only of json serializable primitive types, correct this for the methods with multiple parameters
    /// </summary>
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    [evrilix.Reporting.DataProviders.SchemaRowUsageMode(evrilix.Reporting.DataProviders.SchemaRowUsageMode.EnumeratedCollection)]
    [Newtonsoft.Json.JsonObject]
    public class SerializableClientTable : evrilix.Reporting.Web.DataProviders.SerializableBaseTable, IEnumerable<evrilix.Reporting.Web.DataProviders.SerializableBaseRow>, evrilix.Reporting.DataProviders.ISupportNativeAggregateFunctions, evrilix.Reporting.DataProviders.ICanHandleUsedIdentifiers, evrilix.Reporting.DataProviders.ISupportTableOptions, evrilix.Reporting.DataProviders.IVolatileTable
    {
        /// <summary>
        /// Assigned through Client after construction or deserialization; every server call of this
        /// table goes through it.
        /// </summary>
        [NonSerialized]
        private SelratecHttpClient _client;
        /// <summary>
        /// These pending values are set by ApplySort, ApplyFilter, ApplyAdvancedFilter and
        /// SetOption. They are sent with the next GetRows request and reset right after, so each
        /// one applies to exactly one enumeration.
        /// </summary>
        private string _pendingSortToApply;
        private string _pendingFilterToApply;
        private string _pendingAdvancedFilterExpression;
        private object[] _pendingAdvancedFilterParameters;
        private bool _pendingDistinctToSet;

        /// <summary>
        /// Serialized as "SD". While the backing field is null, the first read triggers one server
        /// round trip that loads both the sort descriptions and the schema row.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "SD")]
        public override System.Collections.ObjectModel.ReadOnlyCollection<string> SortDescriptions
        {
            get
            {
                if (this._sortDescriptions == null)
                {
                    this.GetSchemaRowAndSortDescription();
                }
                return this._sortDescriptions;
            }
        }

        /// <summary>
        /// Uses the same lazy load as SortDescriptions. When a constructor has already built the
        /// schema row, no request is made.
        /// </summary>
        public override evrilix.Reporting.DataProviders.ITableRow SchemaRow
        {
            get
            {
                if (this._schemaRow == null)
                {
                    this.GetSchemaRowAndSortDescription();
                }
                return this._schemaRow;
            }
        }

        /// <summary>
        /// A single request fills both caches. On failure it throws ListLabelException before
        /// either field is set, so the next access tries again.
        /// </summary>
        void GetSchemaRowAndSortDescription()
        {
            SelratecHttpResponse resp = this.Client.Get(this.Client.ConnectionIp, this.Client.ControllerName, "GetSchemaRowAndSortDescription", this.Client.DesignerInstanceID.ToString(), this.TableGuid);
            
            if (!resp.Success)
                throw new ListLabelException(resp.Result.ToString());

            GetSchemaRowAndSortDescriptionResult result = resp.ReadFromJson<GetSchemaRowAndSortDescriptionResult>();
            // as for the rows: Client and DataProviderGuid are not in the JSON
            result.SchemaRow.Client = this.Client;
            result.SchemaRow.DataProviderGuid = this.DataProviderGuid;

            this._schemaRow = result.SchemaRow;
            this._sortDescriptions = new System.Collections.ObjectModel.ReadOnlyCollection<string>(result.SortDescriptions);
        }

        /// <summary>
        /// Set by GetRows once a child table's server copy has been queued for removal. The
        /// enumerator's Dispose checks it and skips its DisposeEnumerator call.
        /// </summary>
        public bool DeletedOnServer { get; set; }

        /// <summary>
        /// Copies only the SupportedNativeAggregates reference, which
        /// SupportsNativeAggregateFunction answers from locally.
        /// </summary>
        public void CopyImmutablePropertiesFrom(SerializableClientTable original)
        {
            this.SupportedNativeAggregates = original.SupportedNativeAggregates;
        }

        internal SelratecHttpClient Client
        {
            get
            {
                return this._client;
            }
            set
            {
                this._client = value;
            }
        }

        /// <summary>
        /// Holds only the current page: it is cleared before the first request and again after each
        /// page has been yielded.
        /// </summary>
        [NonSerialized]
        private List<SerializableClientTableRow> _cachedRows = new List<SerializableClientTableRow>();

        /// <summary>
        /// Holds -1 whenever SetOption has not set a maximum since the last GetRows.
        /// </summary>
        private int _pendingMaximumRecordCountToApply = -1;

        /// <summary>
        /// Wraps a local ITable. If its SchemaRow throws NotImplementedException, no schema row is
        /// kept here, and the SchemaRow getter fetches it from the server on first access.
        /// </summary>
        public SerializableClientTable(evrilix.Reporting.DataProviders.ITable table) : base(table)
        {
            try
            {
                this._schemaRow = new SerializableClientTableRow(table.SchemaRow);
            }
            catch (NotImplementedException)
            { 
            }
        }

        /// <summary>
        /// JSON constructor. The schema row is rebuilt as a client row that carries the server's
        /// rowGuid and this table's GUID, so that child and parent lookups on it address the right
        /// server objects. Its Client is still unset at this point.
        /// </summary>
        [Newtonsoft.Json.JsonConstructor]
        public SerializableClientTable(bool supportsCount, bool supportsSorting, bool supportsAdvancedSorting, bool supportsFiltering, int count, string tableName, evrilix.Reporting.Web.DataProviders.SerializableBaseRow schemaRow, string TableGuid, System.Collections.ObjectModel.ReadOnlyCollection<string> sortDescriptions) : base(supportsCount, supportsSorting, supportsAdvancedSorting, supportsFiltering, count, tableName, schemaRow, sortDescriptions)
        {
            this.TableGuid = TableGuid;
            try
            {
                if (schemaRow != null)
                {
                    this._schemaRow = new SerializableClientTableRow(schemaRow);
                    this._schemaRow.rowGuid = schemaRow.rowGuid;
                    this._schemaRow.ParentTableGuid = TableGuid;
                }
            }
            catch (NotImplementedException)
            { 
            }
        }

        /// <summary>
        /// Each call starts a fresh GetRows sequence, which consumes whatever operations are
        /// pending at that moment.
        /// </summary>
        public override IEnumerator<evrilix.Reporting.Web.DataProviders.SerializableBaseRow> GetEnumerator()
        {
            return new SerializableClientEnumerator(GetRows().GetEnumerator(), this);
        }

        /// <summary>
        /// This is an iterator method, so nothing is sent until the first MoveNext. It snapshots
        /// the pending operations, clears them and posts to GetNextRowsForTable page by page,
        /// yielding each page's rows after attaching the client and the provider GUID. Example: if
        /// the server returns 2 rows with more possible and then 0 rows, two requests are made and
        /// 2 rows are yielded.
        /// </summary>
        public IEnumerable<SerializableClientTableRow> GetRows()
        {
            // One GUID per enumeration pass, sent with every page request of that pass.
            var guidForPrint = Guid.NewGuid().ToString();
            {
                evrilix.Reporting.Web.DataProviders.GetTableRowsParameters pendingTableOperations = new evrilix.Reporting.Web.DataProviders.GetTableRowsParameters()
                {
                    Filter = this._pendingFilterToApply,
                    SortDescription = this._pendingSortToApply,
                    AdvancedFilterExpression = this._pendingAdvancedFilterExpression,
                    AdvancedFilterParameters = this._pendingAdvancedFilterParameters,
                    MaximumRecordCount = this._pendingMaximumRecordCountToApply,
                    DistinctQuery = this._pendingDistinctToSet
                };
                // Clearing before the first request limits these settings to this enumeration; a
                // later enumeration without new Apply calls sends none.
                this._pendingFilterToApply = null;
                this._pendingSortToApply = null;
                this._pendingAdvancedFilterExpression = null;
                this._pendingAdvancedFilterParameters = null;
                this._pendingDistinctToSet = false;
                this._pendingMaximumRecordCountToApply = -1;

                this._cachedRows.Clear();
                
                bool hasReadAllRows = false;
                while (!hasReadAllRows)
                {
                    SelratecHttpResponse resp = this._client.PostAsJson(pendingTableOperations, "GetNextRowsForTable", this._client.DesignerInstanceID.ToString(), this.TableGuid, guidForPrint, true.ToString());
                    if (resp.Success)
                    {
                        GetRowsResponse result = resp.ReadFromJson<GetRowsResponse>();
                        foreach (SerializableClientTableRow item in result.Rows)
                        {
                            item.Client = this._client;
                            item.DataProviderGuid = this.DataProviderGuid;
                        }
                        // Replaces the list with the page just received, so only one page is held
                        // at a time.
                        this._cachedRows = result.Rows;

                        // An empty page ends the loop even when the server reports that more rows
                        // might follow.
                        if (!result.MightHaveMoreRows || result.Rows.Count == 0)
                            hasReadAllRows = true;
                    }
                    else
                    {
                        // A failed page is logged and rethrown as a plain Exception, which ends
                        // the enumeration for the consumer.
                        LoggingHelper.LlCoreDebugOutputLogger.Error(LogCategory.DataProviders, "Server connection error ({0}): {1}", resp.StatusCode.ToString(), resp.Result);
                        throw new Exception("Server connection error (" + resp.StatusCode.ToString() + ")");
                    }


                    foreach (var item in this._cachedRows)
                    {
                        yield return item;
                    }

                    this._cachedRows.Clear();

                }
            }

            // cleanup
            if (this.ChildTable) // if its the primary table, don't clean up as it still may be used by the proxy filter
            {
                // Reached only when the consumer enumerates to the end; an abandoned enumeration
                // skips this cleanup. Setting the flag before queuing keeps the enumerator's
                // Dispose from addressing the removed table.
                this.DeletedOnServer = true;
                // The cache removal is queued on the thread pool, and its response is not
                // inspected.
                System.Threading.ThreadPool.QueueUserWorkItem(state =>
                {
                    SelratecHttpResponse resp = this._client.Get("GetRemoveObjectFromCache", this._client.DesignerInstanceID.ToString(), this.TableGuid);
                });
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        /// <summary>
        /// Only records the value without any request; if it is called several times before
        /// enumerating, the last value wins.
        /// </summary>
        public override void ApplySort(string sortDescription)
        {
            this._pendingSortToApply = sortDescription;
        }

        public override void ApplyFilter(string filter)
        {
            this._pendingFilterToApply = filter;
        }

        /// <summary>
        /// The expression and its parameters are stored and sent together.
        /// </summary>
        public override void ApplyAdvancedFilter(string filter, object[] parameters)
        {
            this._pendingAdvancedFilterExpression = filter;
            this._pendingAdvancedFilterParameters = parameters;
        }

        /// <summary>
        /// Sends the part, name, argument count and arguments as one array. On success the server's
        /// assigned parameter name replaces name and its value is returned. A null result leaves
        /// name unchanged and returns null, and an unsuccessful response throws.
        /// </summary>
        public override object TranslateFilterSyntax(LlExpressionPart part, ref object name, int argumentCount, object[] arguments)
        {
            object[] p = new object[] { part, name, argumentCount, arguments };
            SelratecHttpResponse resp = this.Client.PostAsJson(p, this.Client.ConnectionIp, this.Client.ControllerName, "TranslateFilterSyntax", this.Client.DesignerInstanceID.ToString(), this.TableGuid);
            if (resp.Success)
            {
                evrilix.Reporting.Web.DataProviders.TransformedFilterSyntaxElement result = resp.ReadFromJson<evrilix.Reporting.Web.DataProviders.TransformedFilterSyntaxElement>();
                if (result == null)
                    return null;
                name = result.AssignedParameterName;
                return result.Value;
            }
            throw new ListLabelException(resp.Result.ToString());
        }

        /// <summary>
        /// Proxy support: If the client executes a native aggregate function on an object, the server proxies this to the respective
        /// call. This is done by allowing the DataProvider to define native aggregate implementations in its child table implementations
        /// (by implementing ISupportNativeAggregateFunctions.ExecuteNativeAggregateFunction(...)) using all available baggage.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public object ExecuteNativeAggregateFunction(evrilix.Reporting.DataProviders.ExecuteNativeAggregateFunctionArguments args)
        {
            // The server's result object is unwrapped through GetValue before being returned.
            SelratecHttpResponse resp = this.Client.PostAsJson(args, this.Client.ConnectionIp, this.Client.ControllerName, "ExecuteNativeAggregateFunction", this.Client.DesignerInstanceID.ToString(), this.TableGuid);
            if (resp.Success)
            {
                return resp.ReadFromJson<evrilix.Reporting.Web.DataProviders.NativeAggregateFunctionResult>().GetValue();
            }
            throw new ListLabelException(resp.Result.ToString());
        }

        /// <summary>
        /// Proxy support: the syntax check is performed by the server.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public bool CheckNativeAggregateFunctionSyntax(evrilix.Reporting.DataProviders.CheckNativeAggregateFunctionSyntaxArguments args)
        {
            // An unsuccessful response returns false without setting ErrorText, whereas a
            // successful one copies the server's error text into args.
            SelratecHttpResponse resp = this.Client.PostAsJson(args, this.Client.ConnectionIp, this.Client.ControllerName, "CheckNativeAggregateFunctionSyntaxArguments", this.Client.DesignerInstanceID.ToString(), this.TableGuid);
            if (resp.Success)
            {
                evrilix.Reporting.Web.DataProviders.CheckNativeAggregateFunctionResult result = resp.ReadFromJson<evrilix.Reporting.Web.DataProviders.CheckNativeAggregateFunctionResult>();
                args.ErrorText = result.ErrorText;
                return result.IsValid;
            }
            return false;
        }

        /// <summary>
        /// Proxy support dummy implementation.
        /// serialized variable already contains correct list.
        /// </summary>
        /// <param name="functionInstance"></param>
        /// <returns></returns>
        public bool SupportsNativeAggregateFunction(evrilix.Reporting.DataProviders.NativeAggregateFunction functionInstance)
        {
            // Answered locally, without a request. The result is false when the list is null or
            // when no entry for this function is marked as supported.
            return this.SupportedNativeAggregates != null && this.SupportedNativeAggregates.Any(entry => (entry.Function == functionInstance && entry.IsSupported));
        }

        /// <summary>
        /// An empty collection sends nothing. A failed request is logged and thrown as a plain
        /// Exception.
        /// </summary>
        public void SetUsedIdentifiers(System.Collections.ObjectModel.ReadOnlyCollection<string> identifiers)
        {
            if (!identifiers.Any())
                return;

            evrilix.Reporting.Web.DataProviders.SetUsedIdentifiersParameters p = new evrilix.Reporting.Web.DataProviders.SetUsedIdentifiersParameters { UsedIdentifiers = identifiers };

            SelratecHttpResponse resp = this._client.PostAsJson(p, "SetUsedIdentifiersForTable", this._client.DesignerInstanceID.ToString(), this.TableGuid);
            if (!resp.Success)
            {
                LoggingHelper.LlCoreDebugOutputLogger.Error(LogCategory.DataProviders, "Server connection error ({0}): {1}", resp.StatusCode.ToString(), resp.Result);
                throw new Exception("Server connection error (" + resp.StatusCode.ToString() + ")");
            }
        }

        /// <summary>
        /// When table options are unsupported, options below DataProviderBase are refused with
        /// false. MaximumRecordCount and Distinct are held for the next GetRows and report true
        /// without a request. Any other option is posted to the server, and the server's bool is
        /// returned.
        /// </summary>
        public bool SetOption(evrilix.Reporting.DataProviders.TableOption option, object value)
        {
            if (!this.SupportsTableOptions && option < evrilix.Reporting.DataProviders.TableOption.DataProviderBase)
                return false;

            if (option == evrilix.Reporting.DataProviders.TableOption.MaximumRecordCount)
            {
                // value must be a boxed int; unboxing any other type throws InvalidCastException.
                _pendingMaximumRecordCountToApply = (int)value;
                return true;
            }
            
            if(option == evrilix.Reporting.DataProviders.TableOption.Distinct)
            {
                // Convert.ToBoolean accepts bools, numbers and "True"/"False" strings.
                _pendingDistinctToSet = Convert.ToBoolean(value);
                return true; 
            }

            evrilix.Reporting.Web.DataProviders.SetTableOptionParameters p = new evrilix.Reporting.Web.DataProviders.SetTableOptionParameters() { Option = option, Value = value };

            SelratecHttpResponse resp = this.Client.PostAsJson(p, this.Client.ConnectionIp, this.Client.ControllerName, "SetTableOption", this.Client.DesignerInstanceID.ToString(), this.TableGuid);
            if (!resp.Success)
                throw new ListLabelException(resp.Result.ToString());

            return resp.ReadAs<bool>();
        }

        /// <summary>
        /// Uses the same gate as SetOption, then always queries the server. Values that SetOption
        /// is holding locally for MaximumRecordCount or Distinct are not consulted.
        /// </summary>
        public bool GetOption(evrilix.Reporting.DataProviders.TableOption option, ref object value)
        {
            if (!this.SupportsTableOptions && option < evrilix.Reporting.DataProviders.TableOption.DataProviderBase)
            {
                return false;
            }

            evrilix.Reporting.Web.DataProviders.SetTableOptionParameters p = new evrilix.Reporting.Web.DataProviders.SetTableOptionParameters() { Option = option, Value = value };

            SelratecHttpResponse resp = this.Client.PostAsJson(p, this.Client.ConnectionIp, this.Client.ControllerName, "QueryTableOption", this.Client.DesignerInstanceID.ToString(), this.TableGuid, ((int)option).ToString());
            if (!resp.Success)
                throw new ListLabelException(resp.Result.ToString());

            evrilix.Reporting.Web.DataProviders.GetTableOptionResult result = resp.ReadFromJson<evrilix.Reporting.Web.DataProviders.GetTableOptionResult>();
            
            // The server's result object is written back through the ref parameter, and its return
            // flag is returned.
            value = result.ResultObject;
            return result.ReturnValue;
        }

        /// <summary>
        /// Reads true only when GetOption succeeds and the returned object is true; result starts
        /// as false for the case where nothing is returned. The setter ignores SetOption's return
        /// value.
        /// </summary>
        bool evrilix.Reporting.DataProviders.IVolatileTable.NeedsRefresh { 
            get
            {
                object result = false;
                return GetOption(evrilix.Reporting.DataProviders.TableOption.VolatileNeedsRefresh, ref result) && (bool)result;
            }
            set
            {
                SetOption(evrilix.Reporting.DataProviders.TableOption.VolatileNeedsRefresh, value);
            }
        }
    }

    #endregion


    #region GetTable
    /// <summary>
    /// JSON shape of a table reply: "t" holds the table and "p" the updated datasource parameters.
    /// </summary>
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    [Newtonsoft.Json.JsonObject]
    public class GetTableResponse
    {
        [Newtonsoft.Json.JsonProperty("t")]
        public SerializableClientTable Table { get; set; }

        [Newtonsoft.Json.JsonProperty("p")]
        public List<evrilix.Reporting.DataProviders.DatasourceParameter> UpdatedParameterSet { get; set; }
    }
    #endregion

    #region ClientEnumerator


    /// <summary>
    /// Helper class, each request has to consist only of json serializable primitive types, correct this for the methods with multiple parameters
    /// </summary>
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class SerializableClientEnumerator : System.Collections.Generic.IEnumerator<evrilix.Reporting.Web.DataProviders.SerializableBaseRow>
    {
        /// <summary>
        /// MoveNext, Current and Reset are forwarded to the wrapped enumerator. The enumerator of
        /// an iterator method such as GetRows throws NotSupportedException on Reset.
        /// </summary>
        private IEnumerator<evrilix.Reporting.Web.DataProviders.SerializableBaseRow> _enumerator;
        private SerializableClientTable _table;
        private bool disposed = false;

        public SerializableClientEnumerator(IEnumerator<evrilix.Reporting.Web.DataProviders.SerializableBaseRow> enumerator, SerializableClientTable table)
        {
            this._enumerator = enumerator;
            this._table = table;
        }

        public void Reset()
        {
            this._enumerator.Reset();
        }

        public bool MoveNext()
        {
            return this._enumerator.MoveNext();
        }

        object System.Collections.IEnumerator.Current
        {
            get
            {
                return this._enumerator.Current;
            }
        }

        public evrilix.Reporting.Web.DataProviders.SerializableBaseRow Current
        {
            get
            {
                // Returns null when there is no wrapped enumerator.
                return (this._enumerator != null) ? this._enumerator.Current : null;
            }
        }

        /// <summary>
        /// Implement IDisposable.
        /// Do not make this method virtual.
        /// A derived class should not be able to override this method.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // This object will be cleaned up by the Dispose method.
            // Therefore, you should call GC.SupressFinalize to
            // take this object off the finalization queue
            // and prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        // Use C# destructor syntax for finalization code.
        // This destructor will run only if the Dispose method
        // does not get called.
        // It gives your base class the opportunity to finalize.
        // Do not provide destructors in types derived from this class.
        ~SerializableClientEnumerator()
        {
            // Do not re-create Dispose clean-up code here.
            // Calling Dispose(false) is optimal in terms of
            // readability and maintainability.
            Dispose(false);
        }

        // Dispose(bool disposing) executes in two distinct scenarios.
        // If disposing equals true, the method has been called directly
        // or indirectly by a user's code. Managed and unmanaged resources
        // can be disposed.
        // If disposing equals false, the method has been called by the
        // runtime from inside the finalizer and you should not reference
        // other objects. Only unmanaged resources can be disposed.
        protected virtual void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (!this.disposed)
            {
                // Only an explicit Dispose, not the finalizer, contacts the server, and only while
                // the table still exists there. A failed response is logged but not thrown, and
                // the disposed flag makes this run at most once.
                if (disposing && !this._table.DeletedOnServer)
                {
                    SelratecHttpResponse resp = _table.Client.Get("DisposeEnumerator", _table.Client.DesignerInstanceID.ToString(), this._table.TableGuid);
                    if (resp.Success)
                    {
                        string result = resp.ReadFromJson<string>();
                    }
                    else
                    {
                        LoggingHelper.LlCoreDebugOutputLogger.Error(LogCategory.DataProviders, "Unsuccessful Response of DisposeEnumerator ({0}): {1}", resp.StatusCode.ToString(), resp.Result);
                    }
                }

                // Note disposing has been done.
                disposed = true;
            }
        }
    }
    #endregion

    #region GetRowsResponse

    /// <summary>
    /// JSON shape of one page: "r" holds the rows and "mr" tells whether more may follow; GetRows
    /// stops on false or on an empty page.
    /// </summary>
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class GetRowsResponse
    {
        [Newtonsoft.Json.JsonProperty("r")]
        public List<SerializableClientTableRow> Rows { get; set; }
        [Newtonsoft.Json.JsonProperty("mr")]
        public bool MightHaveMoreRows { get; set; }
    }

    #endregion

    #region GetSchemaRowAndSortDescriptionResult

    /// <summary>
    /// JSON shape of the reply that fills a table's schema row and sort descriptions in one
    /// request.
    /// </summary>
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    [Newtonsoft.Json.JsonObject]
    public class GetSchemaRowAndSortDescriptionResult
    {
        [Newtonsoft.Json.JsonProperty("sr")]
        public SerializableClientTableRow SchemaRow { get; set; }
        [Newtonsoft.Json.JsonProperty("sd")]
        public List<string> SortDescriptions { get; set; }
    }

    #endregion
}
