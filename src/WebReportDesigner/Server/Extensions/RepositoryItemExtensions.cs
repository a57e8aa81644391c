using evrilix.Reporting.Repository;

namespace evrilix.Reporting.Web.WebReportDesigner.Server.Extensions
{
    /// <summary>
    /// Lets the repository service read an item's descriptor (UI name and the like) from the
    /// repository with a call on the item itself.
    /// </summary>
    internal static class RepositoryItemExtensions
    {
        /// <summary>
        /// Same as RepositoryItemDescriptor.SyncItemFromRepository(item, flag): the flag is passed on
        /// unchanged.
        /// </summary>
        public static void SyncItemFromRepository(this RepositoryItem item, bool flag)
        {
            RepositoryItemDescriptor.SyncItemFromRepository(item, flag);
        }
    }
}
