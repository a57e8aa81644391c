// Stand-in for the reporting engine: the data provider interfaces.
using System.Collections.ObjectModel;

namespace evrilix.Reporting.DataProviders
{
    /// <summary>
    /// A source of tables and relations for a report.
    /// </summary>
    public interface IDataProvider
    {
        ReadOnlyCollection<ITable> Tables { get; }

        ReadOnlyCollection<ITableRelation> Relations { get; }

        ITable GetTable(string tableName);

        ITableRelation GetRelation(string relationName);
    }

    /// <summary>
    /// A table of a data provider.
    /// </summary>
    public interface ITable
    {
        bool SupportsCount { get; }

        bool SupportsSorting { get; }

        bool SupportsAdvancedSorting { get; }

        bool SupportsFiltering { get; }

        int Count { get; }

        string TableName { get; }

        IEnumerable<ITableRow> Rows { get; }

        ITableRow SchemaRow { get; }

        ReadOnlyCollection<string> SortDescriptions { get; }

        void ApplySort(string sortDescription);

        void ApplyFilter(string filter);
    }

    /// <summary>
    /// A row of a table.
    /// </summary>
    public interface ITableRow
    {
        bool SupportsGetParentRow { get; }

        string TableName { get; }

        ReadOnlyCollection<ITableColumn> Columns { get; }

        ITableRow GetParentRow(ITableRelation relation);

        ITable GetChildTable(ITableRelation relation);
    }

    /// <summary>
    /// A column (cell) of a row.
    /// </summary>
    public interface ITableColumn
    {
        string ColumnName { get; }

        Type DataType { get; }

        object Content { get; }
    }

    /// <summary>
    /// A relation between a parent and a child table.
    /// </summary>
    public interface ITableRelation
    {
        string RelationName { get; }

        string ParentTableName { get; }

        string ParentColumnName { get; }

        string ChildTableName { get; }

        string ChildColumnName { get; }
    }

    /// <summary>
    /// Schema and physical names of a relation's tables.
    /// </summary>
    public interface ISchemaProvider
    {
        string ParentTableSchema { get; }

        string ChildTableSchema { get; }

        string PhysicalParentTableName { get; }

        string PhysicalChildTableName { get; }
    }

    /// <summary>
    /// A relation whose tables belong to different data providers.
    /// </summary>
    public interface ICrossProviderTableRelation : ITableRelation
    {
        bool SupportsGetParentRow { get; }

        void InvalidateColumnsLayoutCache(string tableName);

        bool Matches1to1Identifier(string identifier);
    }

    /// <summary>
    /// A data provider that knows cross-provider relations.
    /// </summary>
    public interface ICrossRelationProvider
    {
        void NotifyTableUsedIdentifiersChanged(string tableName);

        bool IsCrossRelationIdentifier(string identifier);
    }

    /// <summary>
    /// A data provider or table that limits its queries to the identifiers a report uses.
    /// </summary>
    public interface ICanHandleUsedIdentifiers
    {
        void SetUsedIdentifiers(ReadOnlyCollection<string> identifiers);
    }

    /// <summary>
    /// A data provider whose data depend on parameters.
    /// </summary>
    public interface ISupportsParameters
    {
        event EventHandler<UpdateDatasourceParametersEventArgs> BeforeUpdateParameterValues;

        event EventHandler<UpdateDatasourceParametersEventArgs> AfterUpdateParameterValues;

        event EventHandler<UpdateDatasourceParameterEventArgs> BeforeUpdateDatasourceParameter;

        bool IsParametrized { get; }

        IParameterBinder ParameterBinder { get; }

        void RefreshParametersForTable(string tableName);
    }

    /// <summary>
    /// Holds the parameters of a data provider and their values.
    /// </summary>
    public interface IParameterBinder
    {
        bool HasBindings { get; }

        ReadOnlyCollection<DatasourceParameter> GetParameters();

        void UpdateParameterValues(Dictionary<string, object> paramValues);

        ReadOnlyCollection<string> GetUsedIdentifiers(LlIdentifierType identifierType);
    }

    /// <summary>
    /// A data provider that wants the collected report parameter values.
    /// </summary>
    public interface IRequireCollectedReportParameters
    {
        void ReportParametersCollected(Dictionary<string, object> paramValues);
    }

    /// <summary>
    /// A data provider that names the tables which may serve as base tables.
    /// </summary>
    public interface ISupplyBaseTables
    {
        bool SupportsAnyBaseTable { get; }

        ReadOnlyCollection<string> GetBaseTableList();
    }

    /// <summary>
    /// A table that accepts options.
    /// </summary>
    public interface ISupportTableOptions
    {
        bool SetOption(TableOption option, object value);

        bool GetOption(TableOption option, ref object value);
    }

    /// <summary>
    /// A table that filters with expressions and parameters.
    /// </summary>
    public interface IAdvancedFiltering
    {
        void ApplyAdvancedFilter(string filter, object[] parameters);

        object TranslateFilterSyntax(LlExpressionPart part, ref object name, int argumentCount, object[] arguments);
    }

    /// <summary>
    /// A table that computes aggregates itself.
    /// </summary>
    public interface ISupportNativeAggregateFunctions
    {
        bool SupportsNativeAggregateFunction(NativeAggregateFunction functionInstance);

        object ExecuteNativeAggregateFunction(ExecuteNativeAggregateFunctionArguments args);

        bool CheckNativeAggregateFunctionSyntax(CheckNativeAggregateFunctionSyntaxArguments args);
    }

    /// <summary>
    /// A table whose data may have to be fetched again.
    /// </summary>
    public interface IVolatileTable
    {
        bool NeedsRefresh { get; set; }
    }
}

namespace evrilix.Reporting.DataProviders
{
    public static class DataProviderExtensions
    {
        extension(IDataProvider provider)
        {
            /// <summary>
            /// True when the provider supplies base tables and allows any table as base table.
            /// </summary>
            public bool SupportsAnyBaseTable => provider is ISupplyBaseTables baseTables && baseTables.SupportsAnyBaseTable;
        }
    }
}
