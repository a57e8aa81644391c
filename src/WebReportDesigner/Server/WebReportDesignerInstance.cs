using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using evrilix.Reporting.DataProviders;
using evrilix.Reporting.Dom;
using evrilix.Reporting.Repository;
using evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels;

namespace evrilix.Reporting.Web.WebReportDesigner.Server;

/// <summary>
/// Wraps a <see cref="WebReportDesigner"/> instance.
/// This should only be used internally by <see cref="WebReportDesigner"/> and not accessed by library consumers.
/// </summary>
[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
public class WebReportDesignerInstance : IWebReportDesignerInstance, IDisposable
{
    /// <inheritdoc />
    public string ID => _instanceID;

    private readonly string _instanceID;
    private ProhibitedActions _prohibitedActions;
    /// <inheritdoc />
    public string RestoreToken { get; set; }
    /// <inheritdoc />
    public bool DeletionRequested { get; set; }
    private IRepository _fileRepository;
    /// <inheritdoc />
    public IRepository FileRepository
    {
        get => _fileRepository;
        set => _fileRepository = value;
    }

    /// <inheritdoc />
    public string CurrentRepositoryItemID { get; set; }
    /// <inheritdoc />
    public ProjectBase CurrentProject { get; set; }
    /// <inheritdoc />
    public ListLabel Ll { get; set; }
    /// <inheritdoc />
    public ListLabel ValidationLL { get; set; }
    /// <inheritdoc />
    public DataStructureTree CurrentTree { get; set; }
    /// <inheritdoc />
    public Dictionary<Guid, DataStructureTreeFolder> CurrentTables { get; } = new Dictionary<Guid, DataStructureTreeFolder>();

    /// <inheritdoc />
    public System.Collections.ObjectModel.Collection<FileExpressionErrorModel> StartupEvaluationErrors { get; } = new System.Collections.ObjectModel.Collection<FileExpressionErrorModel>();

    /// <inheritdoc />
    public bool ActionIsProhibited(WebReportDesignerAction prohibitedAction)
    {
        // Throws if SetProhibitedActions has not been called, because the field starts out null.
        return _prohibitedActions.Contains(prohibitedAction);
    }

    /// <summary>
    /// Initializes a new <see cref="WebReportDesignerInstance"/>.
    /// </summary>
    public WebReportDesignerInstance()
    {
        // The random ID identifies the session; two instances never share it in practice.
        _instanceID = Guid.NewGuid().ToString();
    }

    /// <inheritdoc />
    public ProhibitedActions GetProhibitedActions()
    {
        return _prohibitedActions;
    }
    /// <inheritdoc />
    public void SetProhibitedActions(ProhibitedActions prohibitedActions)
    {
        _prohibitedActions = prohibitedActions;
    }

    /// <summary>
    /// Changed only through Interlocked so that concurrent requests keep an exact count.
    /// </summary>
    private int _activeRequests = 0;

    /// <inheritdoc />
    public int ActiveRequests => _activeRequests;
    /// <inheritdoc />
    public int IncrementActiveRequests() => Interlocked.Increment(ref _activeRequests);
    /// <inheritdoc />
    public int DecrementActiveRequests() => Interlocked.Decrement(ref _activeRequests);
    /// <inheritdoc />
    public WebReportDesignerSessionOptions Options { get; set; }
    /// <inheritdoc />
    public bool ToDispose { get; set; }

    #region IDisposable Support

    private bool disposedValue = false; // To detect redundant calls

    protected virtual void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            if (disposing)
            {
                // A repository item ID means a lock is held; it is released before the project and
                // ListLabel are disposed.
                if (CurrentRepositoryItemID != null)
                {
                    FileRepository.UnlockItem(CurrentRepositoryItemID);
                }

                CurrentProject?.Dispose();
                Ll?.Dispose();

                // Set only on the disposing path, so a finalizer run does nothing and still lets a
                // later Dispose release everything.
                disposedValue = true;
            }
        }
    }

    ~WebReportDesignerInstance()
    {
        // Do not change this code. Put cleanup code in Dispose (bool disposing) above.
        Dispose(false);
    }

    /// <inheritdoc />
    public void Dispose()
    {
        // Do not change this code. Put cleanup code in Dispose (bool disposing) above.
        Dispose(true);
        // Dispose already ran, so the finalizer is not needed.
        GC.SuppressFinalize(this);
    }
    #endregion
}
