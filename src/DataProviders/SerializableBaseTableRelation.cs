using System.ComponentModel;
using evrilix.Reporting.DataProviders;
using Newtonsoft.Json;

namespace evrilix.Reporting.Web.DataProviders
{
    /// <summary>
    /// A relation between two tables as the Web Designer server sends it to its client: the names of tables and columns,
    /// and for relations that cross data provider boundaries the schema and physical table names.
    /// </summary>
    [JsonObject]
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class SerializableBaseTableRelation : ITableRelation
    {
        /// <summary>
        /// Copies the given relation. Schema and physical names are copied when the relation provides them.
        /// </summary>
        public SerializableBaseTableRelation(ITableRelation relation)
        {
            RelationName = relation.RelationName;
            ParentTableName = relation.ParentTableName;
            ParentColumnName = relation.ParentColumnName;
            ChildTableName = relation.ChildTableName;
            ChildColumnName = relation.ChildColumnName;

            if (relation is ISchemaProvider schemaProvider)
            {
                ParentTableSchema = schemaProvider.ParentTableSchema;
                ChildTableSchema = schemaProvider.ChildTableSchema;
                PhysicalParentTableName = schemaProvider.PhysicalParentTableName;
                PhysicalChildTableName = schemaProvider.PhysicalChildTableName;
            }

            if (relation is ICrossProviderTableRelation crossProviderRelation)
            {
                IsCrossProviderRelation = true;
                SupportsGetParentRow = crossProviderRelation.SupportsGetParentRow;
            }
        }

        [JsonConstructor]
        public SerializableBaseTableRelation(string relationName, string parentTableName, string parentColumnName, string childTableName, string childColumnName,
            string parentTableSchema, string childTableSchema, string physicalParentTableName, string physicalChildTableName,
            bool isCrossProviderRelation, bool supportsGetParentRow)
        {
            RelationName = relationName;
            ParentTableName = parentTableName;
            ParentColumnName = parentColumnName;
            ChildTableName = childTableName;
            ChildColumnName = childColumnName;
            ParentTableSchema = parentTableSchema;
            ChildTableSchema = childTableSchema;
            PhysicalParentTableName = physicalParentTableName;
            PhysicalChildTableName = physicalChildTableName;
            IsCrossProviderRelation = isCrossProviderRelation;
            SupportsGetParentRow = supportsGetParentRow;
        }

        public string RelationName { get; private set; }

        public string ParentTableName { get; private set; }

        public string ParentColumnName { get; private set; }

        public string ChildTableName { get; private set; }

        public string ChildColumnName { get; private set; }

        public string ParentTableSchema { get; private set; }

        public string ChildTableSchema { get; private set; }

        public string PhysicalParentTableName { get; private set; }

        public string PhysicalChildTableName { get; private set; }

        /// <summary>
        /// True when the relation connects tables of different data providers.
        /// </summary>
        public bool IsCrossProviderRelation { get; private set; }

        /// <summary>
        /// Whether the parent row can be fetched through a cross provider relation.
        /// </summary>
        public bool SupportsGetParentRow { get; private set; }
    }
}
