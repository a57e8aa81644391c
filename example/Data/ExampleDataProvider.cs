/*
 * Serves two fixed in-memory tables to the reporting engine and narrows them by data source
 * parameter, filter and sort. The provider owns the parameter values, and each table reads them in
 * Refresh, which rebuilds the visible rows from the table's full row list. GetTable hands out
 * refreshed copies, so each caller sorts and filters its own instance. Rows follow a relation by
 * getting the related table from the provider and matching the key by value.
 */
using System.Collections.ObjectModel;
using evrilix.Reporting.DataProviders;

namespace evrilix.Reporting.Web.Example.Data;

/// <summary>
/// The example's data: two related in-memory tables, Customers and their Orders, joined by the
/// relation "Customers2Orders" (Customers.CustomerID = Orders.CustomerID). One data source parameter,
/// "City": once it has a value, the tables with a City column keep only the rows of that city.
/// </summary>
public class ExampleDataProvider : IDataProvider, ISupportsParameters, IParameterBinder
{
    private readonly List<ITable> _tables;
    private readonly List<ITableRelation> _relations;
    /// <summary>
    /// Its keys are the only parameters the provider accepts; a null value narrows nothing, because
    /// Refresh skips null values.
    /// </summary>
    private readonly Dictionary<string, object> _parameterValues = new() { ["City"] = null };

    public ExampleDataProvider()
    {
        var customers = new ExampleTable(this, "Customers", new[] { "CustomerID", "Name", "City" }, new[]
        {
            new object[] { 1, "Alfred Muller", "Berlin" },
            new object[] { 2, "Ana Trujillo", "Madrid" },
            new object[] { 3, "Thomas Hardy", "London" },
            new object[] { 4, "Maria Larsson", "Berlin" },
        });
        var orders = new ExampleTable(this, "Orders", new[] { "OrderID", "CustomerID", "Product", "Amount" }, new[]
        {
            new object[] { 101, 1, "Tea", 12.5 },
            new object[] { 102, 1, "Coffee", 20.0 },
            new object[] { 103, 2, "Chocolate", 7.25 },
            new object[] { 104, 3, "Biscuits", 4.0 },
            new object[] { 105, 3, "Tea", 12.5 },
            new object[] { 106, 4, "Honey", 9.75 },
        });
        _tables = new List<ITable> { customers, orders };
        _relations = new List<ITableRelation> { new ExampleRelation("Customers2Orders", "Customers", "CustomerID", "Orders", "CustomerID") };
    }

    public ReadOnlyCollection<ITable> Tables => _tables.AsReadOnly();

    public ReadOnlyCollection<ITableRelation> Relations => _relations.AsReadOnly();

    /// <summary>
    /// A new table instance each time, without the sort, filter and options of earlier reads.
    /// </summary>
    public ITable GetTable(string tableName) => _tables.Cast<ExampleTable>().FirstOrDefault(t => t.TableName == tableName)?.Copy();

    public ITableRelation GetRelation(string relationName) => _relations.FirstOrDefault(r => r.RelationName == relationName);

    /// <summary>
    /// Goes through GetTable, so the result is a fresh copy already narrowed by the current
    /// parameter values; an unknown name gives null.
    /// </summary>
    internal ExampleTable GetExampleTable(string tableName) => (ExampleTable)GetTable(tableName);

    internal IReadOnlyDictionary<string, object> ParameterValues => _parameterValues;

    event EventHandler<UpdateDatasourceParametersEventArgs> ISupportsParameters.BeforeUpdateParameterValues { add { } remove { } }

    event EventHandler<UpdateDatasourceParametersEventArgs> ISupportsParameters.AfterUpdateParameterValues { add { } remove { } }

    event EventHandler<UpdateDatasourceParameterEventArgs> ISupportsParameters.BeforeUpdateDatasourceParameter { add { } remove { } }

    public bool IsParametrized => true;

    public IParameterBinder ParameterBinder => this;

    public void RefreshParametersForTable(string tableName)
    {
    }

    public bool HasBindings => true;

    public ReadOnlyCollection<DatasourceParameter> GetParameters() => _parameterValues.Keys.Select(_ => new DatasourceParameter()).ToList().AsReadOnly();

    /// <summary>
    /// Takes the values of the known parameters and reads the tables again with them.
    /// </summary>
    public void UpdateParameterValues(Dictionary<string, object> paramValues)
    {
        // Keys the provider does not know are dropped: with City = Berlin and Other = 1, only City
        // is stored.
        foreach (var pair in paramValues.Where(p => _parameterValues.ContainsKey(p.Key)))
        {
            _parameterValues[pair.Key] = pair.Value;
        }

        // Copies handed out earlier keep their materialized rows until their own next Refresh.
        _tables.ForEach(t => ((ExampleTable)t).Refresh());
    }

    public ReadOnlyCollection<string> GetUsedIdentifiers(LlIdentifierType identifierType) => _parameterValues.Keys.ToList().AsReadOnly();
}

/// <summary>
/// One table over a list of value rows. A filter "Column = value" keeps the rows whose column equals the
/// value; a sort "Column ASC" or "Column DESC" orders them. Table options are kept as they are set;
/// a MaximumRecordCount above zero limits the rows.
/// </summary>
public class ExampleTable : ITable, ISupportTableOptions
{
    private readonly ExampleDataProvider _provider;
    private readonly string[] _columns;
    private readonly List<object[]> _allRows;
    /// <summary>
    /// The rows after parameters, filter and sort; _allRows stays as given, and each Refresh starts
    /// again from it.
    /// </summary>
    private IEnumerable<object[]> _rows;
    private string _sort;
    private string _filter;
    private readonly Dictionary<TableOption, object> _options = new();

    public ExampleTable(ExampleDataProvider provider, string name, string[] columns, IEnumerable<object[]> rows)
    {
        _provider = provider;
        TableName = name;
        _columns = columns;
        _allRows = rows.ToList();
        _rows = _allRows;
    }

    /// <summary>
    /// The new table starts with the matching rows and no parameter, filter or sort applied, until
    /// its first Refresh, ApplyFilter or ApplySort.
    /// </summary>
    internal ExampleTable Where(Func<object[], bool> predicate) =>
        new ExampleTable(_provider, TableName, _columns, _allRows.Where(predicate));

    internal ExampleTable Copy()
    {
        // Refresh is needed because Where leaves the rows unnarrowed by the current parameter
        // values.
        var copy = Where(_ => true);
        copy.Refresh();
        return copy;
    }

    internal int ColumnIndex(string column) => Array.IndexOf(_columns, column);

    public bool SupportsCount => true;

    public bool SupportsSorting => true;

    public bool SupportsAdvancedSorting => false;

    public bool SupportsFiltering => true;

    /// <summary>
    /// Counts the narrowed rows without the MaximumRecordCount limit that Rows applies.
    /// </summary>
    public int Count => _rows.Count();

    public string TableName { get; }

    /// <summary>
    /// An option of 2 gives Take(2); a missing option, zero or a negative value gives int.MaxValue,
    /// so no limit.
    /// </summary>
    private int MaximumRecordCount => _options.TryGetValue(TableOption.MaximumRecordCount, out var max) && Convert.ToInt32(max) > 0 ? Convert.ToInt32(max) : int.MaxValue;

    public IEnumerable<ITableRow> Rows => _rows.Take(MaximumRecordCount).Select(values => (ITableRow)new ExampleRow(_provider, this, _columns, values)).ToList();

    /// <summary>
    /// Takes the first of all rows, whatever the parameters or filter, so the table needs at least
    /// one row.
    /// </summary>
    public ITableRow SchemaRow => new ExampleRow(_provider, this, _columns, _allRows[0]);

    /// <summary>
    /// Lists every column in both directions, in the form Refresh parses: three columns give six
    /// entries.
    /// </summary>
    public ReadOnlyCollection<string> SortDescriptions =>
        _columns.SelectMany(c => new[] { c + " ASC", c + " DESC" }).ToList().AsReadOnly();

    public void ApplySort(string sortDescription)
    {
        _sort = sortDescription;
        Refresh();
    }

    public void ApplyFilter(string filter)
    {
        _filter = filter;
        Refresh();
    }

    public bool SetOption(TableOption option, object value)
    {
        _options[option] = value;
        return true;
    }

    public bool GetOption(TableOption option, ref object value) => _options.TryGetValue(option, out value);

    internal void Refresh()
    {
        IEnumerable<object[]> rows = _allRows;
        // Only parameters with a value and a column of the same name narrow the table: City =
        // Berlin keeps customers 1 and 4, while Orders, having no City column, stays whole.
        foreach (var parameter in _provider.ParameterValues.Where(p => p.Value != null && ColumnIndex(p.Key) >= 0))
        {
            int column = ColumnIndex(parameter.Key);
            // Both sides compare as invariant-culture strings, so a parameter "1" matches a stored
            // 1.
            rows = rows.Where(r => Equals(Convert.ToString(r[column], System.Globalization.CultureInfo.InvariantCulture), Convert.ToString(parameter.Value, System.Globalization.CultureInfo.InvariantCulture)));
        }

        if (!string.IsNullOrWhiteSpace(_filter))
        {
            // Splits at the first equals sign only: "Name = 'Ana Trujillo'" gives column Name and,
            // after spaces and quotes are trimmed, the value Ana Trujillo.
            var parts = _filter.Split('=', 2);
            int index = ColumnIndex(parts[0].Trim());
            string value = parts.Length > 1 ? parts[1].Trim().Trim('\'', '"') : string.Empty;
            // An unknown column keeps no rows, and a filter without an equals sign compares
            // against the empty string; Amount = 12.5 matches because 12.5 formats as "12.5".
            rows = rows.Where(r => index >= 0 && Convert.ToString(r[index], System.Globalization.CultureInfo.InvariantCulture) == value);
        }

        if (!string.IsNullOrWhiteSpace(_sort))
        {
            // "Amount DESC" gives column index 3 and descending order; any other or missing second
            // word sorts ascending, and an unknown column leaves the order unchanged.
            var parts = _sort.Trim().Split(' ');
            int index = ColumnIndex(parts[0]);
            if (index >= 0)
            {
                rows = parts.Length > 1 && parts[1].Equals("DESC", StringComparison.OrdinalIgnoreCase)
                    ? rows.OrderByDescending(r => r[index])
                    : rows.OrderBy(r => r[index]);
            }
        }

        // Materializing fixes the result, so later parameter changes leave these rows as they are
        // until the next Refresh.
        _rows = rows.ToList();
    }
}

public class ExampleRow : ITableRow
{
    private readonly ExampleDataProvider _provider;
    private readonly object[] _values;

    public ExampleRow(ExampleDataProvider provider, ExampleTable table, string[] columns, object[] values)
    {
        _provider = provider;
        _values = values;
        TableName = table.TableName;
        // Pairs names and values by position, so values needs at least as many entries as columns.
        Columns = columns.Select((c, i) => (ITableColumn)new ExampleColumn(c, values[i])).ToList().AsReadOnly();
    }

    public bool SupportsGetParentRow => true;

    public string TableName { get; }

    public ReadOnlyCollection<ITableColumn> Columns { get; }

    /// <summary>
    /// Throws when the row has no column of that name, because First finds nothing.
    /// </summary>
    private object Value(string column) => Columns.First(c => c.ColumnName == column).Content;

    public ITableRow GetParentRow(ITableRelation relation)
    {
        var parent = _provider.GetExampleTable(relation.ParentTableName);
        int index = parent.ColumnIndex(relation.ParentColumnName);
        object key = Value(relation.ChildColumnName);
        // Where starts from all parent rows, so the parent is found whatever the City value: order
        // 104 with CustomerID 3 gives the Thomas Hardy row, and no match gives null.
        return parent.Where(r => Equals(r[index], key)).Rows.FirstOrDefault();
    }

    public ITable GetChildTable(ITableRelation relation)
    {
        var child = _provider.GetExampleTable(relation.ChildTableName);
        int index = child.ColumnIndex(relation.ChildColumnName);
        object key = Value(relation.ParentColumnName);
        // Customer 1 gives orders 101 and 102; the returned table is not refreshed, so parameters
        // take effect only once it is sorted or filtered.
        return child.Where(r => Equals(r[index], key));
    }
}

public class ExampleColumn : ITableColumn
{
    public ExampleColumn(string name, object content)
    {
        ColumnName = name;
        Content = content;
    }

    public string ColumnName { get; }

    public Type DataType => Content?.GetType() ?? typeof(string);

    public object Content { get; }
}

public class ExampleRelation : ITableRelation
{
    public ExampleRelation(string name, string parentTable, string parentColumn, string childTable, string childColumn)
    {
        RelationName = name;
        ParentTableName = parentTable;
        ParentColumnName = parentColumn;
        ChildTableName = childTable;
        ChildColumnName = childColumn;
    }

    public string RelationName { get; }

    public string ParentTableName { get; }

    public string ParentColumnName { get; }

    public string ChildTableName { get; }

    public string ChildColumnName { get; }
}
