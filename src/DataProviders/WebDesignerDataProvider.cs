using System.ComponentModel;
using evrilix.Reporting.DataProviders;
using evrilix.Reporting.Web.WindowsClientWebDesigner.Client;
using System.Collections.ObjectModel;
using System.Linq;

namespace evrilix.Reporting.Web.DataProviders;

/// <summary>
/// Data provider implementation to use in the RemoteWebDesigner
/// </summary>
[Browsable(false), EditorBrowsable(EditorBrowsableState.Never), DataProviderThreadSafeness(DataProviderThreadSafeness = DataProviderThreadSafeness.NotThreadSafe)]
public sealed class WebDesignerDataProvider : 
        IDataProvider, 
        ICanHandleUsedIdentifiers, 
        IDisposable, 
        ICrossRelationProvider,
        ISupportsParameters,
        IParameterBinder,
        ISupportsLogger,
        ISupplyBaseTables,
        IRequireCollectedReportParameters
{

#region -- Fields & Constructors --

    private SelratecHttpClient _httpClient = null!;
    private string _requestedDataProviderID = null!;
    private ILlLogger _logger = null!;
    private List<ITableRelation>? _relations;
    private List<ITable> _tables = null!;
    private string _dataProviderGuid = null!;
    /// <summary>
    /// Set only after the whole preparation response has been applied.
    /// </summary>
    private bool _hasLoadedPreparationData;
    private List<string>? _baseTableList;
    /// <summary>
    /// Guards the one-time load of the preparation data.
    /// </summary>
    private readonly object _initializationLock = new object();

    /// <summary>
    /// The url of the report server.
    /// </summary>
    public string? connectionIp => _httpClient.ConnectionIp;

    private bool disposed;

    /// <summary>
    /// Constructor initializing the data provider instance
    /// </summary>
    /// <param name="httpClient"></param>
    /// <param name="connectionIp">The url of the report server.</param>
    /// <param name="controllerName">The controller's name which manages the report and the data.</param>
    /// <param name="dataProviderID">The ID to identify the data provider.</param>
    public WebDesignerDataProvider(SelratecHttpClient httpClient, string connectionIp, string controllerName, string? dataProviderID = null)
    {
        // Normalizes the controller segment, e.g. "Designer" becomes "Designer/".
        if (!controllerName.EndsWith("/"))
        {
            controllerName += "/";
        }

        _httpClient = httpClient;
        // Writes connection and controller onto the passed client, so anyone else using this
        // client sees these values.
        _httpClient.ConnectionIp = connectionIp;
        _httpClient.ControllerName = controllerName;

        // Null and empty both become string.Empty.
        if (!string.IsNullOrEmpty(dataProviderID))
        {
            _requestedDataProviderID = dataProviderID;
        }
        else
        {
            _requestedDataProviderID = string.Empty;
        }
    }

    /// <summary>
    /// Handed to tables because their client property is not serialized.
    /// </summary>
    internal SelratecHttpClient Client { get { return _httpClient; } }
    #endregion

    #region -- Helper members --
    /// <summary>
    /// Builds the URL from controller, action, designer instance, an optional provider GUID and the
    /// id. On failure it logs the response body but throws only with the status code.
    /// </summary>
    private T GetSingleItem<T>(string action, string id, string? dataProviderGuid = null)
    {
        T contentItem = default!;

        SelratecHttpResponse response = null!;

        if (string.IsNullOrEmpty(dataProviderGuid))
        {
            response = _httpClient.Get(_httpClient.ConnectionIp, _httpClient.ControllerName, action, _httpClient.DesignerInstanceID.ToString(), id);
        }
        else
        {
            response = _httpClient.Get(_httpClient.ConnectionIp, _httpClient.ControllerName, action, _httpClient.DesignerInstanceID.ToString(), dataProviderGuid!, id);
        }

        if (response.Success)
        {
            contentItem = response.ReadFromJson<T>();
        }
        else
        {
            Logger.Error(LogCategory.DataProvider, "Server connection error ({0}): {1}", response.StatusCode, response.Result);
            throw new Exception("Server connection error (" + response.StatusCode.ToString() + ")");
        }

        return contentItem;
    }

    /// <summary>
    /// Unlike GetSingleItem, a failure is not logged and the exception carries the response body.
    /// </summary>
    private T GetMultipleItems<T>(string action, string? id = null)
    {
        T contentItem = default!;

        SelratecHttpResponse response = null!;
        if (string.IsNullOrEmpty(id))
        {
            response = _httpClient.Get(_httpClient.ConnectionIp,  _httpClient.ControllerName,  action,  _httpClient.DesignerInstanceID.ToString());
        }
        else
        {
            response = _httpClient.Get(_httpClient.ConnectionIp, _httpClient.ControllerName, action, _httpClient.DesignerInstanceID.ToString(), id);
        }

        if (response.Success)
        {
            contentItem = response.ReadFromJson<T>();
        }
        else
        {
            throw new ListLabelException(response.Result.ToString());
        }

        return contentItem;
    }
    #endregion

    #region -- ILlLoggable members --

    /// <summary>
    /// Falls back to the core debug-output logger until SetLogger supplies one.
    /// </summary>
    internal ILlLogger Logger { get { return _logger ?? LoggingHelper.LlCoreDebugOutputLogger; } }

    /// <summary>
    /// Sets logging output for this data provider instance.
    /// </summary>
    /// <remarks>
    /// By default, logging output goes to the logger that is registered with <see cref="ListLabel" />.<see cref="ListLabel.RegisterLogger" /> or, if none was registered, to the logger that is returned by <see cref="LlDebugOutputLogger" />.Instance.<br />
    /// If for any reason this handling did not work, you can set another logger with this method.
    /// </remarks>
    /// <param name="logger"><see cref="ILlLogger" /> instance the shall be used for logging</param>
    /// <param name="overrideExisting">If false, the current logger will not be overridden if it's not <see langword="null" />.</param>
    public void SetLogger(ILlLogger logger, bool overrideExisting)
    {
        // add logger
        if (_logger is null || overrideExisting)
        {
            _logger = logger;
        }
    }

    #endregion

    #region -- IDataProvider + ISupplyBaseTables members --

    /// <summary>Not in IDataProvider</summary>
    public bool SupportsAnyBaseTable { get; private set; }

    /// <summary>
    /// Returns null when the server sent no relations. Names are compared exactly, and the first
    /// match wins.
    /// </summary>
    ITableRelation IDataProvider.GetRelation(string relationName)
    {
        EnsureHasLoadedPreparationData();

        var relations = ((IDataProvider)this).Relations;
        if (relations is null)
        {
            return null!;
        }
        
        return relations.FirstOrDefault(r => r.RelationName == relationName);
    }

    ReadOnlyCollection<ITableRelation> IDataProvider.Relations
    {
        get
        {
            EnsureHasLoadedPreparationData();
            // Null, not an empty collection, when the preparation data carried no relations.
            return _relations?.AsReadOnly()!;
        }
    }

    /// <summary>
    /// Fetches tables, relations, base tables and parameter setup in one server round trip. The
    /// flag is set last, so a request that throws leaves it false and the next call retries.
    /// </summary>
    private void EnsureHasLoadedPreparationData()
    {
        lock (_initializationLock)
        {
            if (!_hasLoadedPreparationData)
            {
                // "_" fills the required id segment; no provider GUID is known yet.
                DatasourcePreparationDataResponse response = GetSingleItem<DatasourcePreparationDataResponse>("GetDatasourcePreparationData", "_", null);

                _dataProviderGuid = response.DataProviderCacheId;
                SupportsAnyBaseTable = response.SupportsAnyBaseTable;
                _baseTableList = response.BaseTableList;
    
                foreach (var t in response.Tables)
                {
                    // Deserialized tables have no client until it is assigned here.
                    t.Client = Client;
                }

                _tables = new List<ITable>(response.Tables);

                if (response.Relations != null)
                {
                    _relations = response.Relations.Select(relation => CreateRelation(relation)).ToList();
                }

                // _parameters is created only when the server reports parameter support. Otherwise
                // it stays null, and ParameterBinder then returns null.
                if (response.HasDatasourceParameterSupport)
                {
                    _parameters = new List<DatasourceParameter>();
                    if (response.InitialDatasourceParameters != null)
                    {
                        _parameters.AddRange(response.InitialDatasourceParameters);
                    }
                }
                _datasourceNeedsReportParametersCollectedEvent = response.NeedsReportParametersCollectedEvent;

                _hasLoadedPreparationData = true;
            }
        }
    }

    /// <summary>
    /// Returns the table with the given name, or <see langword="null" /> if this data provider has no such table.
    /// </summary>
    /// <param name="tableName">The name of the table.</param>
    public ITable GetTable(string tableName)
    {
        EnsureHasLoadedPreparationData();

        // Find the SerializableClientTable (which we already fetched when retrieving _tables) for the table we shall return
        SerializableClientTable? matchingPreparationTable = null!;
        // Every entry of _tables must be a SerializableClientTable; any other type makes this
        // throw. Names are compared exactly.
        foreach (ITable preparationTable in _tables)
        {
            if ((preparationTable as SerializableClientTable)!.TableName == tableName)
            {
                matchingPreparationTable = preparationTable as SerializableClientTable;
                break;
            }
        }

        if (matchingPreparationTable is null)
        {
            return null!;
        }

        // Not cached: every call is a server request by TableGuid.
        GetTableResponse apiResp = GetSingleItem<GetTableResponse>("GetTable", matchingPreparationTable.TableGuid, null);

        SerializableClientTable resultTable = apiResp.Table;
        resultTable.Client = Client; // Need to set/re-set the non-serializable client property
        // Applies properties from the preparation copy onto the freshly fetched table.
        resultTable.CopyImmutablePropertiesFrom(matchingPreparationTable);

        // Replaces the contents in place, keeping the same list instance. This requires parameter
        // support, because _parameters is otherwise null.
        if (apiResp.UpdatedParameterSet is not null)
        {
            _parameters!.Clear();
            _parameters.AddRange(apiResp.UpdatedParameterSet);
        }

        return resultTable;
    }

    /// <summary>
    /// List of tables contained within this data provider.
    /// </summary>
    public ReadOnlyCollection<ITable> Tables
    {
        get
        {
            EnsureHasLoadedPreparationData();
            return _tables.AsReadOnly();
        }
    }

    #endregion

    #region -- ICanHandleUsedIdentifiers members --

    /// <summary>
    /// Set the data source columns list to limit the number of columns that are queried. An empty list must be assigned when all controls are deleted.<br />This method is used to transmit used columns per table.
    /// </summary>
    /// <param name="identifiers">On entry, contains the list of columns (without a table identifier) used by the report.<br />If the identifier list is empty (Count == 0), the provider must query data as if all columns of all tables were available, regardless of the ListAllColumns property setting.
    /// </param>
    public void SetUsedIdentifiers(ReadOnlyCollection<string> identifiers)
    {
        // Needs the preparation data to have been loaded already, since _dataProviderGuid is only
        // set there.
        SelratecHttpResponse response = _httpClient.PostAsJson(identifiers, _httpClient.ConnectionIp, _httpClient.ControllerName, "CanHandleUsedIdentifiers", _httpClient.DesignerInstanceID.ToString(), _dataProviderGuid);

        if (!response.Success)
        {
            Logger.Error(LogCategory.DataProvider, "Unable to set 'CanHandleUsedIdentifiers' ({0}): {1}", response.StatusCode, response.Result);
            throw new ListLabelException(response.Result.ToString());
        }
    }

    #endregion

    #region -- IDisposable members --

    /// <summary>
    /// Dispose method.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Destructor method.
    /// </summary>
    ~WebDesignerDataProvider()
    {
        Dispose(false);
    }

    private void Dispose(bool disposing)
    {
        if (!disposed)
        {
            // The server call happens only on explicit Dispose, never from the finalizer, and its
            // response is not checked.
            if (disposing)
            {
                // Calls the controller to remove the data provider from the cache.
                _httpClient.Get(_httpClient.ConnectionIp, _httpClient.ControllerName, "GetRemoveObjectsByRequestId", _httpClient.DesignerInstanceID.ToString());
            }

            // Further Dispose calls do nothing, so the server request is sent at most once.
            disposed = true;
        }
    }

#endregion

    #region -- ISupportsParameters members --

    /// <summary>
    /// This event is called before updating the values for the datasource parameters.
    /// </summary>
    public event EventHandler<UpdateDatasourceParametersEventArgs>? BeforeUpdateParameterValues;

    /// <summary>
    /// This event is called after updating the values for the datasource parameters.
    /// </summary>
    public event EventHandler<UpdateDatasourceParametersEventArgs>? AfterUpdateParameterValues;

    /// <summary>
    /// This event is called while updating the values for the datasource parameters to allow manipulation of a specific datasource parameter.
    /// </summary>
    public event EventHandler<UpdateDatasourceParameterEventArgs>? BeforeUpdateDatasourceParameter;

    /// <summary>
    /// Some data providers may support parameters (optional) - query this property to find out.
    /// </summary>
    public bool IsParametrized => ((IParameterBinder)this).HasBindings;

    /// <summary>
    /// Left empty on purpose; the parameter set comes from the preparation data and from GetTable
    /// responses.
    /// </summary>
    void ISupportsParameters.RefreshParametersForTable(string tableName)
    {
        // Does not want to refresh anything - parameters are determined at compile-time
    }

    /// <summary>
    /// Parameter binder of this data provider, or <see langword="null" /> if the data source has no parameter support.
    /// </summary>
    public IParameterBinder? ParameterBinder
    {
        // The provider is its own binder, but only when the server reported parameter support.
        get
        {
            if (_parameters is null)
                return null;
            return this;
        }
    }
#endregion

    
    private List<DatasourceParameter>? _parameters;


    ReadOnlyCollection<DatasourceParameter> IParameterBinder.GetParameters()
    {
        if (_parameters is null)
        {
            Logger.Error(LogCategory.DataProvider, "Cannot call GetParameters() for a data source that does not implement ISupportsParameters");
            throw new InvalidOperationException("Cannot call GetParameters() for a data source that does not implement ISupportsParameters");
        }

        // The earlier guard means _parameters is non-null here.
        return _parameters?.AsReadOnly()!;
    }

    /// <summary>
    /// Only cross-provider relations hold column-layout caches to invalidate. Without relations
    /// nothing happens.
    /// </summary>
    void ICrossRelationProvider.NotifyTableUsedIdentifiersChanged(string tableName)
    {
        if (_relations is null)
            return;

        foreach (var r in _relations.OfType<ICrossProviderTableRelation>())
        {
            r.InvalidateColumnsLayoutCache(tableName);
        }
    }

    bool ICrossRelationProvider.IsCrossRelationIdentifier(string identifier)
    {
        if (_relations is null)
        {
            return false;
        }

        return _relations.OfType<ICrossProviderTableRelation>().Any(r => r.Matches1to1Identifier(identifier));
    }

    /// <summary>
    /// An empty parameter list counts as no bindings, even though ParameterBinder is then non-null.
    /// </summary>
    bool IParameterBinder.HasBindings => ((_parameters is not null) && (_parameters.Count > 0));

    void IParameterBinder.UpdateParameterValues(Dictionary<string, object?> paramValues)
    {
        if (_parameters is null)
        {
            Logger.Error(LogCategory.DataProvider, "Cannot call UpdateParameterValues() for a data source that does not implement ISupportsParameters");
            throw new InvalidOperationException("Cannot call UpdateParameterValues() for a data source that does not implement ISupportsParameters");
        }

        SetDatasourceParameters(paramValues);
    }

    ReadOnlyCollection<string> IParameterBinder.GetUsedIdentifiers(LlIdentifierType identifierType)
    {
        return null!;
    }

    public ReadOnlyCollection<string> GetBaseTableList()
    {
        // Valid only after the preparation data has been loaded, because _baseTableList is set
        // only there.
        return _baseTableList!.AsReadOnly();
    }

    void IRequireCollectedReportParameters.ReportParametersCollected(Dictionary<string, object?> paramValues)
    {
        // Forwards only if the preparation data asked for this event; otherwise the values are
        // ignored.
        if (_datasourceNeedsReportParametersCollectedEvent)
        {
            SetDatasourceParameters(paramValues);
        }
    }

    private void SetDatasourceParameters(Dictionary<string, object?> paramValues)
    {
        var request = new SetDatasourceParametersRequest
        {
            Parameters = paramValues,
        };

        SelratecHttpResponse response = _httpClient.PostAsJson(request, "SetDatasourceParameters", _httpClient.DesignerInstanceID.ToString()!, _dataProviderGuid!);
        if (!response.Success)
        {
            Logger.Error(LogCategory.DataProvider, string.Format("Could not send the data source parameters '{0}' from the designer instance '{1}'. Statuscode:{2}", paramValues, _httpClient.DesignerInstanceID, response.StatusCode));
            throw new ListLabelException("Could not send the data source parameters to the server: " + response.StatusCode.ToString());
        }
    }

    private bool _datasourceNeedsReportParametersCollectedEvent;

    #region Datenstruktur 
    /// <summary>
    /// Relation between two tables of the remote data provider that crosses data provider boundaries.
    /// </summary>
    sealed class RemoteCrossDataproviderRelation : CrossProviderTableRelation, ISchemaProvider
    {
        private readonly SerializableBaseTableRelation _baseRelation;

        /// <summary>
        /// Both parent and child refer to this same remote provider.
        /// </summary>
        public RemoteCrossDataproviderRelation(IDataProvider remoteDataProvider, SerializableBaseTableRelation baseRelation)
        {
            _baseRelation = baseRelation;
            Init(
                baseRelation.RelationName,
                remoteDataProvider, baseRelation.ParentTableName, baseRelation.ParentColumnName,
                remoteDataProvider, baseRelation.ChildTableName, baseRelation.ChildColumnName,
                baseRelation.SupportsGetParentRow
            );
        }

        /// <summary>
        /// The schema and physical names come straight from the deserialized relation.
        /// </summary>
        string ISchemaProvider.ChildTableSchema => _baseRelation.ChildTableSchema;

        string ISchemaProvider.ParentTableSchema => _baseRelation.ParentTableSchema;

        string ISchemaProvider.PhysicalChildTableName => _baseRelation.PhysicalChildTableName;

        string ISchemaProvider.PhysicalParentTableName => _baseRelation.PhysicalParentTableName;

    }

    /// <summary>
    /// Cross-provider relations are wrapped. All others are returned as the deserialized object
    /// itself.
    /// </summary>
    private ITableRelation CreateRelation(SerializableBaseTableRelation relation)
    {
        if (relation.IsCrossProviderRelation)
        {
            return new RemoteCrossDataproviderRelation(this, relation);
        }

        return relation;
    }
    #endregion
}
