// Stand-in for the reporting engine: helpers of the designer around data providers.
using evrilix.Reporting.DataProviders;

namespace evrilix.Reporting.Designer
{
    public static class DataProviderHelper
    {
        /// <summary>
        /// Adds each child table of the table with the relation that leads to it.
        /// </summary>
        public static void GetChildTableNamesWithRelations(IDataProvider provider, string tableName, ref List<(string TargetTable, ITableRelation Relationship)> childRelations)
        {
            if (provider?.Relations == null)
            {
                return;
            }
            foreach (var relation in provider.Relations)
            {
                if (relation.ParentTableName == tableName)
                {
                    childRelations.Add((relation.ChildTableName, relation));
                }
            }
        }
    }
}
