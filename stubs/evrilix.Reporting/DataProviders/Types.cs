// Stand-in for the reporting engine: data provider enums, attributes, arguments and event args.
namespace evrilix.Reporting.DataProviders
{
    /// <summary>
    /// Options a table may accept. Values below DataProviderBase are core options, values from
    /// Custom on are handled by the caller itself.
    /// </summary>
    public enum TableOption
    {
        RowAccessMode = 1,
        MaximumRecordCount = 2,
        Distinct = 3,
        DistinctQuery = 3,
        DataProviderBase = 0x1000,
        VolatileNeedsRefresh = DataProviderBase + 1,
        Custom = 0x10000,
        CustomNeedsDataAggregation = Custom + 1,
    }

    /// <summary>
    /// How rows are read.
    /// </summary>
    public enum RowAccessMode
    {
        RowNav_StreamNext = 1,
    }

    /// <summary>
    /// Aggregates a table may compute itself.
    /// </summary>
    public enum NativeAggregateFunction
    {
        Sum,
        Count,
        Average,
        Minimum,
        Maximum,
    }

    /// <summary>
    /// Where the schema row of a table comes from.
    /// </summary>
    public enum SchemaRowUsageMode
    {
        EnumeratedCollection,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SchemaRowUsageModeAttribute : Attribute
    {
        public SchemaRowUsageModeAttribute(SchemaRowUsageMode mode)
        {
            Mode = mode;
        }

        public SchemaRowUsageMode Mode { get; }
    }

    /// <summary>
    /// Whether a data provider may be used from several threads.
    /// </summary>
    public enum DataProviderThreadSafeness
    {
        NotThreadSafe,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DataProviderThreadSafenessAttribute : Attribute
    {
        public DataProviderThreadSafeness DataProviderThreadSafeness { get; set; }
    }

    /// <summary>
    /// A parameter of a data source.
    /// </summary>
    public class DatasourceParameter
    {
    }

    public class UpdateDatasourceParametersEventArgs : EventArgs
    {
    }

    public class UpdateDatasourceParameterEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Arguments of a native aggregate function call.
    /// </summary>
    public class ExecuteNativeAggregateFunctionArguments
    {
        public ExecuteNativeAggregateFunctionArguments(NativeAggregateFunction function, string tableName, string expression, ITable table, bool distinct, string filter, object[] filterParameters, object parameter1, object parameter2, string currentId)
        {
            Function = function;
            TableName = tableName;
            Expression = expression;
            Table = table;
            Distinct = distinct;
            Filter = filter;
            FilterParameters = filterParameters;
            Parameter1 = parameter1;
            Parameter2 = parameter2;
            CurrentId = currentId;
        }

        public NativeAggregateFunction Function { get; }

        public string TableName { get; }

        public string Expression { get; }

        public ITable Table { get; }

        public bool Distinct { get; }

        public string Filter { get; }

        public object[] FilterParameters { get; }

        public object Parameter1 { get; }

        public object Parameter2 { get; }

        public string CurrentId { get; }
    }

    /// <summary>
    /// Arguments of a syntax check of a native aggregate function; ErrorText receives the result.
    /// </summary>
    public class CheckNativeAggregateFunctionSyntaxArguments
    {
        public CheckNativeAggregateFunctionSyntaxArguments(NativeAggregateFunction function, string tableName, string expression, ITable table, bool distinct, string filter, object[] filterParameters, object parameter1, object parameter2)
        {
            Function = function;
            TableName = tableName;
            Expression = expression;
            Table = table;
            Distinct = distinct;
            Filter = filter;
            FilterParameters = filterParameters;
            Parameter1 = parameter1;
            Parameter2 = parameter2;
        }

        public NativeAggregateFunction Function { get; }

        public string TableName { get; }

        public string Expression { get; }

        public ITable Table { get; }

        public bool Distinct { get; }

        public string Filter { get; }

        public object[] FilterParameters { get; }

        public object Parameter1 { get; }

        public object Parameter2 { get; }

        public string ErrorText { get; set; }
    }

    /// <summary>
    /// Base of a relation whose parent and child tables may belong to different data providers.
    /// </summary>
    public abstract class CrossProviderTableRelation : ICrossProviderTableRelation
    {
        public string RelationName { get; private set; }

        public IDataProvider ParentProvider { get; private set; }

        public string ParentTableName { get; private set; }

        public string ParentColumnName { get; private set; }

        public IDataProvider ChildProvider { get; private set; }

        public string ChildTableName { get; private set; }

        public string ChildColumnName { get; private set; }

        public bool SupportsGetParentRow { get; private set; }

        protected void Init(string relationName, IDataProvider parentProvider, string parentTableName, string parentColumnName, IDataProvider childProvider, string childTableName, string childColumnName, bool supportsGetParentRow)
        {
            RelationName = relationName;
            ParentProvider = parentProvider;
            ParentTableName = parentTableName;
            ParentColumnName = parentColumnName;
            ChildProvider = childProvider;
            ChildTableName = childTableName;
            ChildColumnName = childColumnName;
            SupportsGetParentRow = supportsGetParentRow;
        }

        public virtual void InvalidateColumnsLayoutCache(string tableName)
        {
        }

        /// <summary>
        /// True for an identifier "Child.Column" or "Parent.Column" of this relation's 1:1 link.
        /// </summary>
        public virtual bool Matches1to1Identifier(string identifier)
        {
            if (string.IsNullOrEmpty(identifier))
            {
                return false;
            }
            return identifier.StartsWith(ParentTableName + "." + ChildTableName + ".", StringComparison.Ordinal)
                || identifier.StartsWith(ChildTableName + "." + ParentTableName + ".", StringComparison.Ordinal);
        }
    }
}
