/*
 * Serves a remote designer client's data calls for one designer session. A new controller handles
 * each request, so all per-session objects live in the shared memory cache: one dictionary per
 * request ID holds the data provider, table wrappers and row wrappers under string keys.
 * GetDatasourcePreparationData must come first, since it caches the session's provider and returns
 * the provider cache ID and the table IDs that the other actions take. Later calls fetch rows,
 * follow relations to child tables and parent rows, set filters, options and parameters, and run
 * aggregates against those cached wrappers. GetRemoveObjectFromCache drops one entry, and
 * GetRemoveObjectsByRequestId ends the whole session.
 */
#region Usings

using evrilix.Reporting.DataProviders;
using evrilix.Reporting.Web.DataProviders;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Caching.Memory;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using Task = System.Threading.Tasks.Task;

#endregion

namespace evrilix.Reporting.Web.WindowsClientWebDesigner.Server
{
    /// <summary>
    /// The authorization policy is declared on the class, so it applies to every action declared
    /// below.
    /// </summary>
    [Authorize(Policy = "AuthorizationMode")]
    [WindowsClientWebDesignerControllerErrorHandlingAttribute]
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class WindowsClientWebDesignerController : ControllerBase
    {
        /// <summary>
        /// Raised only by GetRemoveObjectsByRequestId, on a background task and with the session's
        /// request ID, after that session's cached objects were disposed and its cache entries
        /// removed.
        /// </summary>
        internal static event EventHandler<CloseClientSessionEventArgs> OnCloseWindowsClientWebDesignerDataProvider;
        // a new controller serves every request: the locks are shared by all of them
        private static object _locker = new object();
        /// <summary>
        /// Taken only inside AddObjectListToCache, which is only called while _locker is already
        /// held, so the two static locks are always acquired in the order _locker then
        /// _objectListLocker.
        /// </summary>
        private static object _objectListLocker = new object();

        /// <summary>
        /// Constructor that configures DI. Do Not Declare additional ctors
        /// </summary>
        /// <param name="memoryCache"></param>
        public WindowsClientWebDesignerController(IMemoryCache memoryCache)
        {
            // All session state lives in this cache rather than in fields, so it must outlive the
            // controller instance that writes into it.
            this._cache = memoryCache;
        }

        private IMemoryCache _cache;

        /// <summary>
        /// Use this instead of the extension method (ASP.NET caching)
        /// </summary>
        private IMemoryCache DefaultCache
        {
            get { return this._cache; }
        }

        /// <summary>
        /// returns an initialized datasource byRequestGuid
        /// </summary>
        /// <param name="requestId"></param>
        /// <returns></returns>
        protected IDataProvider InitializeDataProvider(string requestId)
        {
            // The current user is passed along with the request ID; a null instance means no valid
            // session, and the method stops there.
            IWebDesignerInstance instance = WindowsClientWebDesignerConfig.ClientManager.GetClientInstance(requestId, this.User);

            if (instance == null)
            {
                throw new InvalidOperationException("Could not get the datasource: The specified request ID does not match a valid Web Designer session.");
            }

            // Applied on every call, so any provider handed out here has column caching off,
            // including providers nested in a collection.
            DisableColumnCachingOfProvider(instance.Datasource);

            return instance.Datasource;
        }


        /// <summary>
        /// initializes the data provider to disable column caching on data providers (caching conflicts with multicalling by the wdbridge)
        /// </summary>
        /// <param name="provider"></param>
        private void DisableColumnCachingOfProvider(IDataProvider provider)
        {
            // Only the two Db provider types have their ColumnCaching flag set here; other
            // provider types are left as they are, and collections are walked recursively so
            // nested collections at any depth are covered.
            if (provider is DbCommandSetDataProvider)
            {
                (provider as DbCommandSetDataProvider).ColumnCaching = false;
            }
            else if (provider is DbConnectionDataProvider)
            {
                (provider as DbConnectionDataProvider).ColumnCaching = false;
            }
            else if (provider is DataProviderCollection)
            {
                foreach (IDataProvider item in (provider as DataProviderCollection))
                {
                    DisableColumnCachingOfProvider(item);
                }
            }
        }

        #region WD Controller methods

        /// <summary>
        /// Opens a second, independent enumeration of a table the client already knows: it finds
        /// the cached wrapper by id, asks that wrapper's provider for the same table name again,
        /// and caches a new wrapper under a new GUID.
        /// </summary>
        [TraceInWindowsClientWebDesignerLog]
        public IActionResult GetTable(string requestId, string id)
        {
            SerializableServerTable serverTable = GetObjectByIdFromCache<SerializableServerTable>(requestId, id);
            var dataProvider = GetDataProvider(requestId, serverTable.DataProviderGuid);

            ITable table = dataProvider.GetTable(serverTable.TableName);

            // Reference equality: the provider handed back the very instance that is already
            // wrapped, so both wrappers share one underlying table.
            if (serverTable.WrappedTable == table)
            {
                // The message placeholders are out of argument order: {1} takes the table name and
                // {0} the table GUID.
                WindowsClientWebDesignerConfig.Logger.Warn(LogCategory.WebDesignerRESTCalls, "[Caching] The dataprovider did not return a new table instance for '{1}', the master table instance is reused (table guid: {0}).", serverTable.TableGuid, serverTable.TableName);

                // An empty filter is applied to the shared instance before wrapping it again, and
                // only when the table reports filtering support.
                if (table.SupportsFiltering)
                {
                    table.ApplyFilter(string.Empty);
                }
            }

            // A fresh GUID replaces the constructor's TableGuid, and the provider GUID is copied
            // over so later calls on the new wrapper reach the same cached provider.
            var newServerTable = new SerializableServerTable(table) { TableGuid = Guid.NewGuid().ToString(), DataProviderGuid = serverTable.DataProviderGuid };
            (newServerTable as ISupportsLogger)?.SetLogger(WindowsClientWebDesignerConfig.Logger);
            
            AddObjectToCache(requestId, newServerTable.TableGuid, newServerTable);

            WindowsClientWebDesignerConfig.Logger.Debug(LogCategory.WebDesignerRESTCalls, "[Caching] Created server table wrapper for '{1}' with guid '{0}'.", newServerTable.TableGuid, newServerTable.TableName);

            // GetTableResult bundles the new wrapper with an optional parameter list for the
            // client.
            var result = new GetTableResult() { Table = newServerTable };

            // Parameters are read back after the table was opened and returned only for
            // parametrized providers; for other providers UpdatedParameterSet is left unset.
            var dp = GetDataProvider(requestId, serverTable.DataProviderGuid);
            if (dp is ISupportsParameters && (dp as ISupportsParameters).IsParametrized)
            {
                result.UpdatedParameterSet = (dp as ISupportsParameters).ParameterBinder.GetParameters().ToList();
            }

            return WebControllerHelper.ResultValue(JsonConvert.SerializeObject(result), HttpStatusCode.OK);
        }


        /// <summary>
        /// Returns the wrapper's schema row and its sort descriptions, plus the provider's current
        /// parameters when it is parametrized.
        /// </summary>
        public IActionResult GetSchemaRowAndSortDescription(string requestId, string id)
        {
            SerializableServerTable serverTable = GetObjectByIdFromCache<SerializableServerTable>(requestId, id);

            // Stays null when sorting is unsupported or the wrapper throws
            // NotImplementedException; the initializer below turns that null into an empty list.
            List<string> sortDescription = null;
            if (serverTable.SupportsSorting)
            {
                try
                {
                    sortDescription = serverTable.SortDescriptions.ToList();
                }
                catch (NotImplementedException) // this should not be necessary, but be save here! Not Important though, just whether a table should be implicitly sorted by its server!
                {
                }
            }

            // The explicit cast throws InvalidCastException if SchemaRow holds any other non-null
            // row type.
            var result = new GetSchemaRowAndSortDescriptionResult()
            {
                SchemaRow = (SerializableServerTableRow)serverTable.SchemaRow,
                SortDescriptions = sortDescription ?? new List<string>(0)
            };

            var dp = GetDataProvider(requestId, serverTable.DataProviderGuid);
            if (dp is ISupportsParameters && (dp as ISupportsParameters).IsParametrized)
            {
                result.UpdatedParameterSet = (dp as ISupportsParameters).ParameterBinder.GetParameters().ToList();
            }

            // StringEnumConverter writes enum values by name rather than by number.
            return WebControllerHelper.ResultValue(JsonConvert.SerializeObject(result, new StringEnumConverter()), HttpStatusCode.OK);
        }

        #region private cache handling

        /// <summary>
        /// Creates the session dictionary on first use and registers it in the cache before the
        /// first Add. Dictionary.Add throws ArgumentException for an objectId that is already
        /// stored, so each key can be added once per session.
        /// </summary>
        private void AddObjectToCache(string requestId, string objectId, object obj)
        {
            var cacheObj = new LlCacheObject(objectId, obj);
            lock (_locker)
            {
                // GetObjectByIdFromCache takes _locker again on this thread; C# locks are
                // reentrant, so this does not block.
                var dict = GetObjectByIdFromCache<Dictionary<string, LlCacheObject>>(requestId);

                if (dict == null)
                {
                    dict = new Dictionary<string, LlCacheObject>();
                    // The cache holds the dictionary by reference, so the Add below lands in the
                    // cached instance.
                    AddObjectListToCache(requestId, dict);
                }

                dict.Add(objectId, cacheObj);
            }
        }

        /// <summary>
        /// With no objectId it returns the whole session dictionary; otherwise the stored object,
        /// or null when the session or the key is absent.
        /// </summary>
        private T GetObjectByIdFromCache<T>(string requestId, string objectId = null) where T : class
        {
            lock (_locker)
            {
                // Session key example: request ID "abc" is stored under
                // "abc_webdesignerprovider_objects".
                object objlist = DefaultCache.Get(requestId + "_webdesignerprovider_objects");

                if (objlist == null)
                {
                    return null;
                }

                if (objectId == null)
                {
                    // Callers use this branch with T set to the dictionary type; any other T that
                    // the dictionary is not assignable to throws InvalidCastException.
                    return (T)objlist;
                }

                object requestedObj = null;

                if ((objlist as Dictionary<string, LlCacheObject>).TryGetValue(objectId, out var obj))
                {
                    requestedObj = obj.StoredObject;
                }

                // Casting null to a reference type gives null, so an unknown objectId returns
                // null; a stored object of another type throws InvalidCastException.
                return (T)requestedObj;
            }
        }

        private void AddObjectListToCache(string requestId, Dictionary<string, LlCacheObject> objectList)
        {
            lock (_objectListLocker)
            {
                // The sliding expiration restarts on each access, so a session idle for sixty
                // minutes loses every cached object; NeverRemove keeps the entry from being
                // dropped by cache compaction.
                DefaultCache.Set<Dictionary<string, LlCacheObject>>(requestId + "_webdesignerprovider_objects", objectList, new MemoryCacheEntryOptions() { SlidingExpiration = TimeSpan.FromMinutes(60), Priority = CacheItemPriority.NeverRemove });
            }
        }

        /// <summary>
        /// Returns false when the session has no dictionary or the key is absent.
        /// </summary>
        private bool RemoveObjectByIdFromCache(string requestId, string objectId)
        {
            bool success = false;
            lock (_locker)
            {
                var dict = GetObjectByIdFromCache<Dictionary<string, LlCacheObject>>(requestId);
                if (dict != null)
                {
                    success = dict.Remove(objectId);
                    // Setting the same dictionary instance again replaces the cache entry and
                    // restarts its sliding expiration.
                    AddObjectListToCache(requestId, dict);
                }
            }
            return success;
        }

        #endregion


        [AllowCompression]
        [TraceInWindowsClientWebDesignerLog]
        public IActionResult GetDatasourcePreparationData(string requestId)
        {
            IDataProvider dataprovider = InitializeDataProvider(requestId);
            // Each call caches the provider under a new GUID, which the client keeps as
            // DataProviderCacheId.
            string dataproviderGuid = Guid.NewGuid().ToString();
            AddObjectToCache(requestId, dataproviderGuid, dataprovider);

            var result = new GetDatasourceInitDataResult();
            result.Tables = new List<SerializableServerTable>();

            // Each table gets its own wrapper, tagged with the provider GUID and cached under the
            // wrapper's own TableGuid.
            foreach (ITable table in dataprovider.Tables)
            {
                var serTable = new SerializableServerTable(table);
                (serTable as ISupportsLogger)?.SetLogger(WindowsClientWebDesignerConfig.Logger);

                result.Tables.Add(serTable);
                serTable.DataProviderGuid = dataproviderGuid;

                // The wrapper was already added to the result list; since the list holds a
                // reference, the DataProviderGuid set above is also part of the serialized result.
                AddObjectToCache(requestId, serTable.TableGuid, serTable);

                // WebApi ignores fields (with no serializability), so in case supportednativeaggregates is used to calculate totals they must be filled here!
                if (table is ISupportNativeAggregateFunctions)
                {
                    serTable.SupportedNativeAggregates = new List<SupportsNativeAggregateResult>();
                    // Every NativeAggregateFunction value is probed, so the client receives one
                    // supported or unsupported entry per enum member.
                    foreach (NativeAggregateFunction function in Enum.GetValues(typeof(NativeAggregateFunction)))
                    {
                        serTable.SupportedNativeAggregates.Add(new SupportsNativeAggregateResult() { Function = function, IsSupported = (table as ISupportNativeAggregateFunctions).SupportsNativeAggregateFunction(function) });
                    }
                }
            }

            // Relations stay null in the result when the provider has none.
            if (dataprovider.Relations != null)
            {
                result.Relations = dataprovider.Relations.Select(rel => new SerializableBaseTableRelation(rel)).ToList();
            }

            // Parameter support is reported for any provider implementing the interface, while
            // initial values are sent only when it is actually parametrized.
            if (dataprovider is ISupportsParameters)
            {
                result.HasDatasourceParameterSupport = true;

                if ((dataprovider as ISupportsParameters).IsParametrized)
                {
                    result.InitialDatasourceParameters = (dataprovider as ISupportsParameters).ParameterBinder.GetParameters().ToList();
                }
            }

            if (dataprovider is IRequireCollectedReportParameters)
            {
                result.NeedsReportParametersCollectedEvent = true;
            }

            result.DataProviderCacheId = dataproviderGuid;

            //BASE TABLES
            result.SupportsAnyBaseTable = dataprovider.SupportsAnyBaseTable; // return for initialization

            // The list is always non-null; it stays empty unless the provider implements
            // ISupplyBaseTables.
            result.BaseTableList = new List<string>();

            if (dataprovider is ISupplyBaseTables)
            {
                var dpBaseTables = (dataprovider as ISupplyBaseTables).GetBaseTableList();
                result.BaseTableList.AddRange(dpBaseTables);
            }

            return WebControllerHelper.ResultValue(JsonConvert.SerializeObject(result), HttpStatusCode.OK);
        }

        /// <summary>
        /// Returns null for an unknown provider cache ID, and throws InvalidCastException if the
        /// key holds a non-provider object.
        /// </summary>
        private IDataProvider GetDataProvider(string requestId, string dataproviderCacheID) => GetObjectByIdFromCache<IDataProvider>(requestId, dataproviderCacheID);


        /// <summary>
        /// The same request.Parameters feed both interfaces; a provider implementing both receives
        /// the value update first and the collected notification second.
        /// </summary>
        [HttpPost]
        [TraceInWindowsClientWebDesignerLog]
        public IActionResult SetDatasourceParameters([FromBody] SetDatasourceParametersRequest request, string requestId, string id)
        {
            IDataProvider dataprovider = GetDataProvider(requestId, id);

            if (dataprovider is ISupportsParameters && (dataprovider as ISupportsParameters).IsParametrized)
            {
                (dataprovider as ISupportsParameters).ParameterBinder.UpdateParameterValues(request.Parameters);
            }

            if (dataprovider is IRequireCollectedReportParameters)
            {
                (dataprovider as IRequireCollectedReportParameters).ReportParametersCollected(request.Parameters);
            }

            return WebControllerHelper.ResultValue(HttpStatusCode.OK);
        }


        /// <summary>
        /// Any failure, including an unknown table id, is turned into a 500 response whose body is
        /// only the exception message.
        /// </summary>
        [HttpPost]
        [AllowCompression]
        [TraceInWindowsClientWebDesignerLog]
        public IActionResult SetUsedIdentifiersForTable([FromBody] SetUsedIdentifiersParameters options, string requestId, string id = null)
        {
            try
            {
                SerializableServerTable serTable = GetObjectByIdFromCache<SerializableServerTable>(requestId, id);
                // A null body or a null list leaves the table unchanged and still answers OK.
                if (options != null && options.UsedIdentifiers != null)
                {
                    serTable.SetUsedIdentifiers(new ReadOnlyCollection<string>(options.UsedIdentifiers));
                }

                return WebControllerHelper.ResultValue(null, HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                HttpResponseMessage httpResponse = new(HttpStatusCode.InternalServerError) { Content = new StringContent(ex.Message) };
                throw new HttpResponseException(httpResponse);
            }
        }

        /// <summary>
        /// Options are applied to the cached wrapper in a fixed order (filter, sort, advanced
        /// filter, record limit, distinct) before rows are read, and they remain set on the wrapper
        /// for later calls.
        /// </summary>
        [HttpPost]
        [AllowCompression]
        [TraceInWindowsClientWebDesignerLog]
        public IActionResult GetNextRowsForTable([FromBody] GetTableRowsParameters options, string requestId, string id = null, string secondIdentifier = null, bool thirdIdentifier = false)
        {
            SerializableServerTable serTable = GetObjectByIdFromCache<SerializableServerTable>(requestId, id);
            if (options != null)
            {
                if (options.Filter != null)
                {
                    serTable.ApplyFilter(options.Filter);
                }

                if (options.SortDescription != null)
                {
                    serTable.ApplySort(options.SortDescription);
                }

                if (options.AdvancedFilterExpression != null)
                {
                    serTable.ApplyAdvancedFilter(options.AdvancedFilterExpression, options.AdvancedFilterParameters?.ToArray());
                }

                // Zero is applied as a limit; any negative value, for example -1, leaves the
                // current limit untouched.
                if (options.MaximumRecordCount >= 0)
                {
                    serTable.SetOption(TableOption.MaximumRecordCount, options.MaximumRecordCount);
                }

                // Distinct can only be switched on here; a false value does not reset an earlier
                // true.
                if (options.DistinctQuery)
                {
                    serTable.SetOption(TableOption.DistinctQuery, true);
                }
            }

            try
            {
                // thirdIdentifier picks the count argument to GetNextRows: 10000 when true,
                // otherwise 1.
                return WebControllerHelper.ResultValue(JsonConvert.SerializeObject(serTable.GetNextRows(secondIdentifier, thirdIdentifier ? 10000 : 1), new StringEnumConverter()), HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                HttpResponseMessage httpResponse = new(HttpStatusCode.InternalServerError) { Content = new StringContent(ex.Message) };
                throw new HttpResponseException(httpResponse);
            }
        }

        /// <summary>
        /// Disposes only the wrapper's enumerator; the wrapper itself stays cached. Returns false
        /// when the id is not found.
        /// </summary>
        [HttpGet]
        [TraceInWindowsClientWebDesignerLog]
        public bool DisposeEnumerator(string requestId, string id = null)
        {
            SerializableServerTable serTable = GetObjectByIdFromCache<SerializableServerTable>(requestId, id);
            if (serTable != null)
            {
                serTable.DisposeEnumerator();

                return true;
            }

            return false;
        }

        /// <summary>
        /// Any cached object is removed, but only table wrappers are disposed here.
        /// </summary>
        [TraceInWindowsClientWebDesignerLog]
        public bool GetRemoveObjectFromCache(string requestId, string id = null)
        {
            // LLWD creates a new controller instance on every request and is only identified by the request header JSON.
            // For this very reason we also need a central object cache for all server sided data, since data can no longer
            // be stored in an instance variable inside the controller.

            object obj = GetObjectByIdFromCache<object>(requestId, id);

            if (obj is SerializableServerTable)
            {
                (obj as SerializableServerTable).Dispose();
            }

            obj = null;

            return RemoveObjectByIdFromCache(requestId, id);
        }

        /// <summary>
        /// id is a row id inside the parent table, secondIdentifier the parent wrapper's cache key,
        /// and thirdIdentifier the relation name given to GetRelation.
        /// </summary>
        [AllowCompression]
        [TraceInWindowsClientWebDesignerLog]
        public IActionResult GetChildTableForRelation(string requestId, string id, string secondIdentifier, string thirdIdentifier)
        {
            SerializableServerTable parentServerTable = GetObjectByIdFromCache<SerializableServerTable>(requestId, secondIdentifier);
            if (parentServerTable == null)
            {
                WindowsClientWebDesignerConfig.Logger.Error(LogCategory.WebDesignerRESTCalls, "Could open child table because the required parent table was not in cache anymore.");
                throw new InvalidOperationException("Could open child table because the required parent table was not in cache anymore.");
            }

            ITableRow row = parentServerTable.GetRowById(id);
            if (row == null)
            {
                WindowsClientWebDesignerConfig.Logger.Error(LogCategory.WebDesignerRESTCalls, "Could open child table because the required parent row was not in cache anymore.");
                throw new InvalidOperationException("Could open child table because the required parent row was not in cache anymore.");
            }

            var dp = GetDataProvider(requestId, parentServerTable.DataProviderGuid);
            if (dp == null)
            {
                WindowsClientWebDesignerConfig.Logger.Error(LogCategory.WebDesignerRESTCalls, "Could open child table because the data provider was not in cache anymore!");
                throw new InvalidOperationException("Could open child table because the data provider was not in cache anymore!");
            }

            ReadOnlyCollection<ITableRelation> rels = dp.Relations;
            var serTable = new SerializableServerTable(row.GetChildTable(dp.GetRelation(thirdIdentifier)));
            (serTable as ISupportsLogger)?.SetLogger(WindowsClientWebDesignerConfig.Logger);

            // The child wrapper is flagged as a child table and shares the parent's provider GUID,
            // so later calls on it resolve the same provider.
            serTable.ChildTable = true;
            serTable.DataProviderGuid = parentServerTable.DataProviderGuid;

            AddObjectToCache(requestId, serTable.TableGuid, serTable);

            return WebControllerHelper.ResultValue(JsonConvert.SerializeObject(serTable), HttpStatusCode.OK);
        }

        [TraceInWindowsClientWebDesignerLog]
        public IActionResult GetParentRowForRelation(string requestId, string id, string secondIdentifier, string thirdIdentifier)
        {
            SerializableServerTable parentServerTable = GetObjectByIdFromCache<SerializableServerTable>(requestId, secondIdentifier);
            ITableRow row = parentServerTable.GetRowById(id);

            var dp = GetDataProvider(requestId, parentServerTable.DataProviderGuid);

            ReadOnlyCollection<ITableRelation> rels = dp.Relations;
            var serRelation = new SerializableBaseTableRelation(dp.GetRelation(thirdIdentifier));

            SerializableServerTable myParentTable = null;

            var objlist = GetObjectByIdFromCache<Dictionary<string, LlCacheObject>>(requestId);
            // Takes the first cached wrapper whose name matches the relation's parent table;
            // dictionary enumeration order is unspecified, so with several wrappers of that table
            // any of them may be picked.
            foreach (var item in objlist)
            {
                if (item.Value.StoredObject is SerializableServerTable parentTable && parentTable.TableName == serRelation.ParentTableName)
                {
                    myParentTable = parentTable;
                    break;
                }
            }

            SerializableServerTableRow serVirtualRow = null;

            objlist = GetObjectByIdFromCache<Dictionary<string, LlCacheObject>>(requestId);

            if (row == null)
            {
                foreach (var item in objlist)
                {
                    if (item.Value.StoredObject is SerializableServerTableRow serRow)
                    {
                        if (serRow.rowGuid == id)
                        {
                            row = serRow;
                            break;
                        }
                    }
                }

                if (row == null)
                {
                    // A new random GUID and a count of 1 are passed to GetNextRows; an empty
                    // result falls back to a row built from the table's schema.
                    var somerow = myParentTable?.GetNextRows(Guid.NewGuid().ToString(), 1);
                    if (somerow != null && somerow.Rows.Count > 0)
                    {
                        serVirtualRow = somerow?.Rows[0];
                    }
                    else
                    {
                        serVirtualRow = new SerializableServerTableRow(myParentTable?.SchemaRow);
                    }
                }
                else
                {
                    // A row wrapper found in the cache resolves its parent through the relation;
                    // no parent returns a null result with status OK.
                    ITableRow newParentRow = row.GetParentRow(serRelation);
                    if (newParentRow == null)
                    {
                        return WebControllerHelper.ResultValue(null, HttpStatusCode.OK);
                    }

                    serVirtualRow = new SerializableServerTableRow(newParentRow);
                }
            }
            else
            {
                ITableRow newParentRow = row.GetParentRow(serRelation);
                if (newParentRow == null)
                {
                    return WebControllerHelper.ResultValue(null, HttpStatusCode.OK);
                }

                serVirtualRow = new SerializableServerTableRow(newParentRow);
            }

            // The cache key is the row's existing rowGuid, or a new GUID written back into the row
            // so the client receives it.
            string rowKey = string.Empty;

            if (serVirtualRow.rowGuid == null)
            {
                rowKey = Guid.NewGuid().ToString();
                serVirtualRow.rowGuid = rowKey;
            }
            else
            {
                rowKey = serVirtualRow.rowGuid;
            }

            if (serVirtualRow.ParentTableGuid == null)
            {
                serVirtualRow.ParentTableGuid = myParentTable?.TableGuid;
            }

            // Dictionary.Add throws ArgumentException if rowKey is already stored in this session.
            AddObjectToCache(requestId, rowKey, serVirtualRow);

            return WebControllerHelper.ResultValue(JsonConvert.SerializeObject(serVirtualRow), HttpStatusCode.OK);
        }


        [HttpPost]
        public IActionResult SetTableOption(string requestId, string id, [FromBody] SetTableOptionParameters args)
        {
            var serverTable = GetObjectByIdFromCache<SerializableServerTable>(requestId, id);

            // Only the success flag from SetOption goes back to the client.
            bool success = serverTable.SetOption(args.Option, args.Value);

            return WebControllerHelper.CreateResponse(Request, success, HttpStatusCode.OK);
        }


        [HttpPost]
        public IActionResult QueryTableOption(string requestId, string id, string secondIdentifier)
        {
            var serverTable = GetObjectByIdFromCache<SerializableServerTable>(requestId, id);

            // The option arrives as its integer value; int.Parse throws FormatException on
            // non-numeric text, and any integer casts to TableOption even when no member has that
            // value.
            var option = (TableOption)int.Parse(secondIdentifier);

            object objres = null;
            // GetOption fills objres by reference; both the flag and the value are returned.
            bool success = serverTable.GetOption(option, ref objres);

            return WebControllerHelper.CreateResponse(Request, new GetTableOptionResult() { ReturnValue = success, ResultObject = objres }, HttpStatusCode.OK);
        }


        [HttpPost]
        public IActionResult CanHandleUsedIdentifiers(string requestId, [FromBody] ReadOnlyCollection<string> collection, string id)
        {
            // Providers without ICanHandleUsedIdentifiers ignore the collection, and the answer is
            // OK either way.
            var dataprovider = GetDataProvider(requestId, id);

            if (dataprovider is ICanHandleUsedIdentifiers)
            {
                (dataprovider as ICanHandleUsedIdentifiers).SetUsedIdentifiers(collection);
            }

            return WebControllerHelper.ResultValue(HttpStatusCode.OK);
        }


        [HttpPost]
        public object TranslateFilterSyntax(string requestId, string id, [FromBody] object[] postData)
        {
            var serverTable = GetObjectByIdFromCache<SerializableServerTable>(requestId, id);

            // postData must hold exactly four items: the expression part as an integer, the name,
            // the argument count, and the arguments as JSON array text. Any other shape returns
            // null.
            if (serverTable != null && postData.Length == 4)
            {
                if (serverTable is IAdvancedFiltering)
                {
                    var part = (LlExpressionPart)(Convert.ToInt32(postData[0]));
                    object name = postData[1];
                    int argumentCount = Convert.ToInt32(postData[2]);

                    object[] arguments = null;
                    using (JsonReader reader = new JsonTextReader(new StringReader(postData[3].ToString())))
                    {
                        reader.DateParseHandling = DateParseHandling.None; // to prevent serilization to be a date always
                        // JArray.Load requires postData[3] to be JSON array text and throws
                        // JsonReaderException otherwise.
                        var jarr = JArray.Load(reader);
                        arguments = jarr.ToObject<object[]>();
                    }

                    // name is passed by reference, so a renamed identifier comes back together
                    // with the translated text.
                    var retVal = (serverTable as IAdvancedFiltering).TranslateFilterSyntax(part, ref name, argumentCount, arguments);
                    if (retVal != null)
                    {
                        var modVersion = new TransformedFilterSyntaxElement(retVal.ToString(), name);

                        return WebControllerHelper.ResultValue(JsonConvert.SerializeObject(modVersion), HttpStatusCode.OK);
                    }

                    return retVal;
                }
            }

            return null;
        }

        public object ExecuteNativeAggregateFunction(string requestId, string id, [FromBody] SerializableExecuteNativeAggregateFunctionArguments args)
        {
            var serverTable = GetObjectByIdFromCache<SerializableServerTable>(requestId, id);

            // The serializable arguments are copied into ExecuteNativeAggregateFunctionArguments
            // with null as the fourth argument, and the table's result is wrapped for the
            // response.
            var result = new NativeAggregateFunctionResult(serverTable.ExecuteNativeAggregateFunction(new ExecuteNativeAggregateFunctionArguments(args.Function, args.TableName, args.Expression, null, args.Distinct, args.Filter, args.FilterParameters, args.Parameter1, args.Parameter2, args.CurrentId)));
            return WebControllerHelper.CreateResponse(Request, result, HttpStatusCode.OK);
        }

        public IActionResult CheckNativeAggregateFunctionSyntaxArguments(string requestId, string id, [FromBody] SerializableExecuteNativeAggregateFunctionArguments args)
        {
            var serverTable = GetObjectByIdFromCache<SerializableServerTable>(requestId, id);

            // The same arguments object is read again after the check, because ErrorText is taken
            // from it rather than from the return value.
            var arguments = new evrilix.Reporting.DataProviders.CheckNativeAggregateFunctionSyntaxArguments(args.Function, args.TableName, args.Expression, null, args.Distinct, args.Filter, args.FilterParameters, args.Parameter1, args.Parameter2);
            var result = new CheckNativeAggregateFunctionResult();
            result.IsValid = serverTable.CheckNativeAggregateFunctionSyntax(arguments);
            result.ErrorText = arguments.ErrorText;

            return WebControllerHelper.CreateResponse(Request, result, HttpStatusCode.OK);
        }

        /// <summary>
        /// Ends a session: disposes each cached IDisposable, removes the session's cache entries
        /// and raises the close event. Returns true even when nothing was cached.
        /// </summary>
        [HttpGet]
        [TraceInWindowsClientWebDesignerLog]
        public bool GetRemoveObjectsByRequestId(string requestId)
        {
            var objList = GetObjectByIdFromCache<Dictionary<string, LlCacheObject>>(requestId);

            if (objList == null)
            {
                return true;
            }

            // Disposal follows dictionary enumeration order, so providers and table wrappers may
            // be disposed in any order relative to each other.
            foreach (KeyValuePair<string, LlCacheObject> pair in objList)
            {
                if (pair.Value.StoredObject is IDisposable)
                {
                    (pair.Value.StoredObject as IDisposable).Dispose();
                }
            }

            WindowsClientWebDesignerConfig.Logger.Info(LogCategory.WebDesignerRESTCalls, "Requested to remove designer instance " + requestId);

            DefaultCache.Remove(requestId);
            // Removing the dictionary entry drops every cached key of the session at once.
            DefaultCache.Remove(requestId + "_webdesignerprovider_objects");

            // The task is started and not awaited, so true is returned before handlers run and
            // handler exceptions never reach this response.
            new Task(() =>
            {
                // The static event is read when the task runs, so only handlers subscribed at that
                // moment are called.
                if (OnCloseWindowsClientWebDesignerDataProvider != null)
                {
                    OnCloseWindowsClientWebDesignerDataProvider(this, new CloseClientSessionEventArgs(requestId));
                }
            }).Start();

            return true;
        }

        #endregion
    }
}
