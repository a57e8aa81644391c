// Stand-in for the reporting engine: the database data providers the web layer recognises.
using System.Collections.ObjectModel;

namespace evrilix.Reporting.DataProviders
{
    /// <summary>
    /// Base of a data provider over a database connection.
    /// </summary>
    public abstract class DbConnectionDataProvider : IDataProvider
    {
        /// <summary>
        /// Whether column lists are cached between queries.
        /// </summary>
        public bool ColumnCaching { get; set; } = true;

        public abstract ReadOnlyCollection<ITable> Tables { get; }

        public abstract ReadOnlyCollection<ITableRelation> Relations { get; }

        public abstract ITable GetTable(string tableName);

        public abstract ITableRelation GetRelation(string relationName);
    }

    /// <summary>
    /// Base of a data provider over a set of database commands.
    /// </summary>
    public abstract class DbCommandSetDataProvider : IDataProvider
    {
        public bool ColumnCaching { get; set; } = true;

        public abstract ReadOnlyCollection<ITable> Tables { get; }

        public abstract ReadOnlyCollection<ITableRelation> Relations { get; }

        public abstract ITable GetTable(string tableName);

        public abstract ITableRelation GetRelation(string relationName);
    }
}
