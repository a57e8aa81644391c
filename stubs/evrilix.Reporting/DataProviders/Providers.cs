// Stand-in for the reporting engine: data provider classes the web layer recognises.
using System.Collections;
using System.Collections.ObjectModel;

namespace evrilix.Reporting.DataProviders
{
    /// <summary>
    /// Several data providers seen as one: tables and relations of all of them.
    /// </summary>
    public class DataProviderCollection : IDataProvider, IEnumerable<IDataProvider>
    {
        private readonly List<IDataProvider> _providers = new List<IDataProvider>();

        public ReadOnlyCollection<ITable> Tables => _providers.SelectMany(p => p.Tables).ToList().AsReadOnly();

        public ReadOnlyCollection<ITableRelation> Relations => _providers.SelectMany(p => p.Relations ?? Enumerable.Empty<ITableRelation>()).ToList().AsReadOnly();

        public ITable GetTable(string tableName)
        {
            return _providers.Select(p => p.GetTable(tableName)).FirstOrDefault(t => t != null);
        }

        public ITableRelation GetRelation(string relationName)
        {
            return _providers.Select(p => p.GetRelation(relationName)).FirstOrDefault(r => r != null);
        }

        public IEnumerator<IDataProvider> GetEnumerator()
        {
            return _providers.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
