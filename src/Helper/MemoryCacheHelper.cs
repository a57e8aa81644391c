using Microsoft.Extensions.Caching.Memory;

namespace evrilix.Reporting.Web
{
    /// <summary>
    /// The one memory cache of this process that holds the viewer and designer sessions.
    /// </summary>
    public static class MemoryCacheHelper
    {
        private static readonly MemoryCache _default = new MemoryCache(new MemoryCacheOptions());

        /// <summary>
        /// The shared cache; every caller gets the same instance.
        /// </summary>
        public static IMemoryCache Default => _default;
    }
}
