// Stand-in for the reporting engine: the tree of tables and fields a data provider offers.
using System.Collections.ObjectModel;
using evrilix.Reporting.DataProviders;

namespace evrilix.Reporting
{
    /// <summary>
    /// A table in the data structure tree.
    /// </summary>
    public class DataStructureTreeFolder
    {
        internal DataStructureTreeFolder(string name, string path, string displayName)
        {
            Name = name;
            Path = path;
            DisplayName = displayName;
            Guid = System.Guid.NewGuid();
        }

        /// <summary>
        /// Name of the table.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Display name of the table from the dictionary, else its name.
        /// </summary>
        public string DisplayName { get; }

        /// <summary>
        /// Dotted path from the root table, e.g. "Customers.Orders".
        /// </summary>
        public string Path { get; }

        public Guid Guid { get; }
    }

    /// <summary>
    /// A field (column) in the data structure tree.
    /// </summary>
    public class DataStructureTreeLeaf
    {
        internal DataStructureTreeLeaf(string label, string displayName, LlFieldType fieldType)
        {
            Label = label;
            DisplayName = displayName;
            FieldType = fieldType;
        }

        /// <summary>
        /// Identifier of the field, "Table.Column".
        /// </summary>
        public string Label { get; }

        public string DisplayName { get; }

        public LlFieldType FieldType { get; }
    }

    /// <summary>
    /// Tables, child tables (through relations) and fields of a data provider, read lazily.
    /// </summary>
    public class DataStructureTree
    {
        private readonly ListLabel _listLabel;
        private readonly IDataProvider _provider;

        public DataStructureTree(ListLabel listLabel, IDataProvider provider)
        {
            _listLabel = listLabel;
            _provider = provider;
        }

        private DataStructureTreeFolder NewFolder(string name, string path)
        {
            var displayName = _listLabel?.Dictionary.Tables.GetItemDisplayName(name, true) ?? name;
            return new DataStructureTreeFolder(name, path, displayName);
        }

        /// <summary>
        /// The root tables: tables that are not the child of a relation.
        /// </summary>
        public ReadOnlyCollection<DataStructureTreeFolder> GetFolders()
        {
            var result = new List<DataStructureTreeFolder>();
            if (_provider == null)
            {
                return result.AsReadOnly();
            }
            var childTables = new HashSet<string>((_provider.Relations ?? new ReadOnlyCollection<ITableRelation>(new List<ITableRelation>())).Select(r => r.ChildTableName));
            foreach (var table in _provider.Tables)
            {
                if (!childTables.Contains(table.TableName))
                {
                    result.Add(NewFolder(table.TableName, table.TableName));
                }
            }
            return result.AsReadOnly();
        }

        /// <summary>
        /// The child tables of the folder's table.
        /// </summary>
        public ReadOnlyCollection<DataStructureTreeFolder> GetFolders(DataStructureTreeFolder folder)
        {
            var result = new List<DataStructureTreeFolder>();
            if (_provider?.Relations == null || folder == null)
            {
                return result.AsReadOnly();
            }
            foreach (var relation in _provider.Relations.Where(r => r.ParentTableName == folder.Name))
            {
                result.Add(NewFolder(relation.ChildTableName, folder.Path + "." + relation.ChildTableName));
            }
            return result.AsReadOnly();
        }

        /// <summary>
        /// The columns of the folder's table, from its schema row or its first row.
        /// </summary>
        public ReadOnlyCollection<DataStructureTreeLeaf> GetLeaves(DataStructureTreeFolder folder)
        {
            var result = new List<DataStructureTreeLeaf>();
            var table = folder == null ? null : _provider?.GetTable(folder.Name);
            if (table == null)
            {
                return result.AsReadOnly();
            }
            ITableRow row = null;
            try
            {
                row = table.SchemaRow;
            }
            catch (NotImplementedException)
            {
            }
            row = row ?? table.Rows.FirstOrDefault();
            if (row?.Columns != null)
            {
                foreach (var column in row.Columns)
                {
                    var label = folder.Path + "." + column.ColumnName;
                    result.Add(new DataStructureTreeLeaf(label, label, LlDictionary.FieldTypeOf(column.DataType)));
                }
            }
            return result.AsReadOnly();
        }
    }
}
