using evrilix.Reporting.Repository;
using evrilix.Reporting.Web.WebReportDesigner.Server.Helper;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;
using System.ComponentModel;

namespace evrilix.Reporting.Web.WebReportDesigner.Server
{
    /// <summary>
    /// ListLabel WebReportDesigner per session configuration.
    /// </summary>
    public class WebReportDesignerSessionOptions
    {
        /// <summary>
        /// A null here means no per-session value is set.
        /// </summary>
        private string _tempDirectory = null;
        private string _backupDirectory = null;
        /// <summary>
        /// Defaults to 0, which the setter's floor never touches because the backing field is not
        /// routed through the setter.
        /// </summary>
        private int _autoBackupInterval;

        private ILlLogger _logger = null;

        /// <summary>
        /// Defines the maximum allowed number of iterations to stop for processing a RecordInsufficient report.
        /// </summary>
        public int MaxIterations { get; set; } = 100;

        public WebReportDesignerSessionOptions()
        {

        }

        /// <summary>
        /// Defines where temporary assets will be stored per user session.
        /// </summary>
        [Browsable(true)]
        [NotifyParentProperty(true)]
        public string TempDirectory
        {
            get { return _tempDirectory; }
            set
            {
                _tempDirectory = value;
            }
        }

        /// <summary>
        /// Defines where per session project backup assets will be stored per user session.
        /// </summary>
        [Browsable(true)]
        [NotifyParentProperty(true)]
        public string BackupDirectory
        {
            get { return _backupDirectory; }
            set
            {
                _backupDirectory = value;
            }
        }

        /// <summary>
        /// Per session setting for how often the client should backup project state.
        /// </summary>
        [Browsable(true)]
        [NotifyParentProperty(true)]
        public int AutoBackupInterval
        {
            get { return _autoBackupInterval; }
            // Same rule as the global setting: negative values are kept as given, and 0 to 29
            // become 30.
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
        /// A custom implementation of IRepository.
        /// </summary>
        public evrilix.Reporting.Repository.IRepository FileRepository { get; set; }

        /// <summary>
        /// Server side data specific to this session
        /// </summary>
        public object CustomData { get; set; }

        /// <summary>
        /// Client side data specific to this session
        /// </summary>
        [Browsable(false)]
        public string ClientCustomData { get; set; }

        /// <summary>
        /// Gets the logger.
        /// </summary>
        internal ILlLogger Logger
        {
            // A session logger takes precedence, otherwise the global logger and its own fallback
            // are used.
            get { return _logger ?? WebReportDesignerConfig.Logger; }
        }

        /// <summary>
        /// Sets the logger. Will only overwrite an existing logger if <paramref name="overrideExisting" /> is true.
        /// </summary>
        /// <param name="logger">The logger to use.</param>
        /// <param name="overrideExisting">Whether an already set logger is replaced.</param>
        public void SetLogger(ILlLogger logger, bool overrideExisting)
        {
            // A null logger with overrideExisting clears the session logger, which makes the
            // getter fall back to the global one.
            if (_logger == null || overrideExisting)
            {
                _logger = logger;
            }
        }
    }
}
