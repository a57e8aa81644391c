/*
 * Holds the state of one designer session: a random ID, client configuration, file paths, a
 * repository, an upload callback and the datasource. Disposal frees that datasource when it is
 * IDisposable and deletes the saved job state file. WebdesignerClientManager calls Dispose when
 * the cached instance is evicted.
 */
using System;
using System.Collections.Generic;
using evrilix.Reporting.DataProviders;
using evrilix.Reporting.Repository;

namespace evrilix.Reporting.Web.WindowsClientWebDesigner.Server
{
    public class WebdesignerInstance : IWebDesignerInstance, IDisposable
    {
        /// <summary>
        /// Set at the end of the first Dispose run, so later calls from Dispose or the finalizer do
        /// nothing.
        /// </summary>
        private bool disposedValue;
        private readonly string _instanceID;
        private Dictionary<string, string> _filePath;

        public string ID => _instanceID;
        public bool ClientHasStarted { get; set; } = false;
        public string ClientConfigData { get; set; }
        public string SavedJobStateFile { get; set; }
        public string ProjectFile { get; set; }
        public IRepository FileRepository { get; set; }

        public Action<byte[]> UploadCompleteAction { get; set; }

        public IDataProvider Datasource { get; set; }

        public Dictionary<string, string> FilePath
        {
            get
            {
                // The dictionary is created on first read, so FilePath never returns null even
                // though nothing assigns it.
                if (this._filePath == null)
                {
                    this._filePath = new Dictionary<string, string>();
                }
                return this._filePath;
            }
        }

        public WebdesignerInstance()
        {
            // A new GUID per instance; it is the key under which WebdesignerClientManager caches
            // the session.
            this._instanceID = Guid.NewGuid().ToString();
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                // Only an explicit Dispose touches the datasource; on the finalizer path
                // (disposing false) it may already have been finalized.
                if (disposing)
                {
                    if (this.Datasource != null && this.Datasource is IDisposable disposable)
                    {
                        disposable.Dispose();

                        // The reference is cleared only when it was disposed, so a datasource that
                        // is not IDisposable stays attached.
                        this.Datasource = null;
                    }
                }
                try
                {

                    // The file is deleted on both the Dispose and the finalizer path, and any
                    // error from the check or the delete is swallowed so cleanup cannot throw.
                    if (!string.IsNullOrEmpty(this.SavedJobStateFile) && System.IO.File.Exists(this.SavedJobStateFile))
                    {
                        System.IO.File.Delete(this.SavedJobStateFile);
                    }
                }
                catch (Exception) { 
                    // ignore any exception
                }
                this.disposedValue = true;
            }
        }

        ~WebdesignerInstance()
        {
            this.Dispose(disposing: false);
        }

        public void Dispose()
        {
            this.Dispose(disposing: true);
            // The work is done, so the finalizer is no longer needed.
            GC.SuppressFinalize(this);
        }
    }
}
