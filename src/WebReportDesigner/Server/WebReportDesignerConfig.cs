using evrilix.Reporting.Repository;
using evrilix.Reporting.Web.WebReportDesigner.Server.Helper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;

namespace evrilix.Reporting.Web.WebReportDesigner.Server
{
    /// <summary>
    /// ListLabel WebReportDesigner configuration.
    /// </summary>
    public static class WebReportDesignerConfig
    {
        /// <summary>
        /// Seconds. The default matches DEFAULT_CLIENT_LIFETIME in the client manager.
        /// </summary>
        private static int _autoBackupInterval = 300;
        private static string _backupDirectory = Path.GetTempPath();
        private static bool _backupDirectoryCleaned = false;
        private static string _tempDirectory = Path.GetTempPath();
        private static bool _tempDirectoryCleaned = false;
        private static readonly object _tempDirectoryLock = new object();
        private static ILlLogger _defaultLogger = null;

        internal static string WebReportDesignerRouteName { get; private set; }
        internal static string WebReportDesignerRoutePrefix { get; private set; }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal static LicenseType CurrentLicense { get; private set; }

        [Browsable(true)]
        [DefaultValue(false)]
        [NotifyParentProperty(true)]
        private static bool RouteRegistered { get; set; }

        /// <summary>
        /// The first read after TempDirectory is set deletes the whole evrilix/WRD subtree once,
        /// so leftovers from earlier runs are wiped.
        /// </summary>
        internal static string ResolvedTempDirectory
        {
            get
            {
                var path = WebReportDesignerConfig.TempDirectory;

                var tmpPath = Path.GetFullPath(Path.Combine(path, "evrilix", "WRD"));

                // The flag is set even when the folder does not exist yet, so a later read never
                // deletes what this run has written there.
                lock (_tempDirectoryLock)
                {
                    if (!_tempDirectoryCleaned && Directory.Exists(tmpPath))
                    {
                        Directory.Delete(tmpPath, recursive: true);
                    }
                    _tempDirectoryCleaned = true;
                }

                return tmpPath;
            }
        }

        /// <summary>
        /// Defines where temporary assets will be stored.
        /// </summary>
        [Browsable(true)]
        [DefaultValue("Path.GetTempPath()")]
        [NotifyParentProperty(true)]
        public static string TempDirectory
        {
            get { return _tempDirectory; }
            set
            {
                _tempDirectory = value;
                _tempDirectoryCleaned = false;
            }
        }

        /// <summary>
        /// Unlike the temp directory, old backups are pruned by AutoBackupHelper and not deleted
        /// wholesale. This path is not made absolute.
        /// </summary>
        internal static string ResolvedBackupDirectory
        {
            get
            {
                var path = WebReportDesignerConfig.BackupDirectory;

                var backupPath = Path.Combine(path, "evrilix", "WRDBackups");

                // Nothing in this class sets _backupDirectoryCleaned, so cleanup runs on every
                // read while the folder exists.
                if (!_backupDirectoryCleaned && Directory.Exists(backupPath))
                {
                    AutoBackupHelper.CleanUpBackupFiles(backupPath);
                }

                return backupPath;
            }
        }
        /// <summary>
        /// Defines where report project backup assets will be stored.
        /// </summary>
        [Browsable(true)]
        [DefaultValue("Path.GetTempPath()")]
        [NotifyParentProperty(true)]
        public static string BackupDirectory
        {
            get { return _backupDirectory; }
            set
            {
                _backupDirectory = value;
            }
        }

        /// <summary>
        /// Global setting for how often the client should backup project state.
        /// </summary>
        [Browsable(true)]
        [DefaultValue(300)]
        [NotifyParentProperty(true)]
        public static int AutoBackupInterval
        {
            get { return _autoBackupInterval; }
            // Negative values are kept as given. Values from 0 to 29 are raised to 30, e.g. 10
            // becomes 30 and -1 stays -1.
            set
            {
                // Auto backup on unload at least every 30 secs
                if (value < 0 || value >= 30)
                {
                    _autoBackupInterval = value;
                }
                else
                {
                    _autoBackupInterval = 30;
                }
            }
        }

        /// <summary>
        /// This property should only be changed to a different implementation for testing only.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static IWebReportDesignerClientManager ClientManager { get; set; } = new WebReportDesignerClientManager();

        /// <summary>
        /// URL to the product documentation. Must contain a trailing slash at the end, which usually is the place to add a language ID.
        /// </summary>
        [Browsable(true)]
        [DefaultValue("https://documentation.example/")]
        [NotifyParentProperty(true)]
        public static string DocumentationURL { get; set; } = "https://documentation.example/";

        /// <summary>
        /// Controls debug options, like diagnostics output.
        /// </summary>
        [Browsable(true)]
        [DefaultValue(false)]
        [NotifyParentProperty(true)]
        public static bool Debug { get; set; } = false;

        /// <summary>
        /// Registers the required routes.
        /// </summary>
        /// <param name="endpointRouteBuilder">The endpoint route builder to register the routes with.</param>
        /// <param name="webReportDesignerRouteName">The name of the route.</param>
        /// <param name="webReportDesignerRoutePrefix">The prefix of the route.</param>
        [Obsolete("RegisterRoutes is deprecated and may be removed in future versions. Please use app.UseWebReportDesigner()")]
        public static void RegisterRoutes(IEndpointRouteBuilder endpointRouteBuilder, string webReportDesignerRouteName = "WebReportDesigner", string webReportDesignerRoutePrefix = "WebReportDesigner")
        { 
            RegisterRoutesInternal(endpointRouteBuilder, webReportDesignerRouteName, webReportDesignerRoutePrefix);
        }

        /// <summary>
        /// The last call wins for the route name and prefix, because the statics are overwritten on
        /// each call.
        /// </summary>
        internal static void RegisterRoutesInternal(IEndpointRouteBuilder endpointRouteBuilder, string webReportDesignerRouteName, string webReportDesignerRoutePrefix)
        {
            WebReportDesignerRouteName = webReportDesignerRouteName;
            WebReportDesignerRoutePrefix = webReportDesignerRoutePrefix;

            var webReportDesignerControllers = GetWebReportDesignerImplementations();
            foreach (var controller in webReportDesignerControllers)
            {
                // For example, "MyDesignerController" gives the route value "mydesigner".
                var controllerName = controller.Name.ToLower().Replace("controller", "");
                // All actions are served under the prefix, e.g. "WebReportDesigner/SomeAction/42",
                // with an optional id.
                endpointRouteBuilder.MapControllerRoute(WebReportDesignerRouteName, WebReportDesignerRoutePrefix + @"/{action}/{id?}", new { controller = controllerName });
            }
            RouteRegistered = true;
        }

        private static IEnumerable<Type> GetWebReportDesignerImplementations()
        {
            // Exactly one implementation is required, because the single route name could not map
            // two controllers.
            var webReportDesignerControllers = ReflectionHelper.GetImplementationTypesOf<WebReportDesignerController>();
            
            if (!webReportDesignerControllers.Any())
            {
                throw new InvalidOperationException("WebReportDesignerController is not implemented by any controller.");
            }

            if (webReportDesignerControllers.Count() > 1)
            {
                throw new InvalidOperationException("WebReportDesignerController can only be implemented once.");
            }

            return webReportDesignerControllers;
        }

        /// <summary>
        /// Throws until RegisterRoutesInternal has run at least once in this process.
        /// </summary>
        internal static void CheckForValidConfig()
        {
            if (!(WebReportDesignerConfig.RouteRegistered))
            {
                throw new ListLabelException("The required routes for List & Label WebReportDesigner are not registered. Please call WebReportDesignerConfig.RegisterRoutes().");
            }
        }

        /// <summary>
        /// Specifies the currently used license type.
        /// </summary>
        /// <param name="license">Current license type.</param>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal static void SetLicenseVersion(LicenseType license)
        {
            CurrentLicense = license;
        }

        /// <summary>
        /// Gets the logger.
        /// </summary>
        internal static ILlLogger Logger
        {
            // Falls back to the core debug-output logger while none has been set, so callers
            // always get a logger.
            get { return _defaultLogger ?? LoggingHelper.LlCoreDebugOutputLogger; }
        }

        /// <summary>
        /// Sets the logger. Will only overwrite an existing logger if <paramref name="overrideExisting" /> is true.
        /// </summary>
        /// <param name="logger">The logger to use.</param>
        /// <param name="overrideExisting">Whether an already set logger is replaced.</param>
        public static void SetLogger(ILlLogger logger, bool overrideExisting)
        {
            // The first logger set wins unless overrideExisting is true. Passing null with
            // overrideExisting restores the fallback.
            _defaultLogger = (_defaultLogger == null || overrideExisting) ? logger : _defaultLogger;
        }

    }
}
