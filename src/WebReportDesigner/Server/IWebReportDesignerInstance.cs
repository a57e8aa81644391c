#region Imports
using evrilix.Reporting.DataProviders;
using evrilix.Reporting.Repository;
using evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels;
using evrilix.Reporting.Dom;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
#endregion

namespace evrilix.Reporting.Web.WebReportDesigner.Server
{
    /// <title>Interface IWebReportDesignerInstance</title>
    [EditorBrowsableAttribute(EditorBrowsableState.Never),System.ComponentModel.Browsable(false)]
    public interface IWebReportDesignerInstance : IDisposable
    {
        #region Interface properties
        /// <summary>
        /// Gets the instance ID of this client.
        /// </summary>
        string ID { get; }

        /// <summary>
        /// Id to restore this sessions after a webview restart
        /// </summary>
        string RestoreToken { get; set; }

        /// <summary>
        /// Provides access to the report project files.
        /// </summary>
        IRepository FileRepository { get; set; }

        /// <summary>
        /// Gets or sets the ID of the current project file that is used by this instance.
        /// </summary>
        /// <remarks><list type="bullet">
        /// <item>This property will be null if no file was loaded.</item>
        /// <item>Setting will activate the specified file for this client.</item>
        /// <item>If the file is already locked by another client, an exception will be thrown.</item>
        /// </list></remarks>
        string CurrentRepositoryItemID { get; set; }

        /// <summary>
        /// Gets the current project file.
        /// </summary>
        ProjectBase CurrentProject { get; }


        /// <summary>
        /// Gets or sets the ListLabel instance.
        /// </summary>
        /// <value>
        /// The ListLabel instance.
        /// </value>
        ListLabel Ll { get; }

        /// <summary>
        /// Gets or sets the additional ListLabel instance that can be used for background operations.
        /// </summary>
        /// <value>
        /// ListLabel object.
        /// </value>
        ListLabel ValidationLL { get; }

        #endregion Interface properties

        #region Lifetime management
        /// <summary>
        /// Returns the number of parallel requests in progress
        /// </summary>
        int ActiveRequests { get; }

        /// <summary>
        /// Increments the number of requests in progress.
        /// </summary>
        /// <returns>Active requests after increment</returns>
        int IncrementActiveRequests();

        /// <summary>
        /// Decrements the number of requests in progress.
        /// </summary>
        int DecrementActiveRequests();

        /// <summary>
        /// Marks the instance to be disposed. ActiveRequests shows whether requests are still
        /// running on it.
        /// </summary>
        bool ToDispose { get; set; }

        /// <summary>
        /// Marks that the client asked for the instance to be removed, as distinct from removal by
        /// lifetime expiry.
        /// </summary>
        bool DeletionRequested { get; set; }

        /// <summary>
        /// This is the data structure tree that the helper reads folders and leaves from when the
        /// designer loads tables.
        /// </summary>
        DataStructureTree CurrentTree { get; set; }

        /// <summary>
        /// Stores all opened tables with the GUID as dictionary key.
        /// </summary>
        Dictionary<Guid, DataStructureTreeFolder> CurrentTables { get; }
        #endregion Lifetime management

        #region Interface methods
        /// <summary>
        /// Checks if an action is prohibited.
        /// </summary>
        bool ActionIsProhibited(WebReportDesignerAction prohibitedAction);

        /// <summary>
        /// Returns the action restrictions applied to this session; ActionIsProhibited checks
        /// single actions against them.
        /// </summary>
        ProhibitedActions GetProhibitedActions();

        /// <summary>
        /// Replaces the restrictions for this session.
        /// </summary>
        void SetProhibitedActions(ProhibitedActions prohibitedActions);

        /// <summary>
        /// Expression errors found while the project was being loaded and evaluated at startup.
        /// </summary>
        Collection<FileExpressionErrorModel> StartupEvaluationErrors { get; }

        /// <summary>
        /// Per-session options for this designer instance.
        /// </summary>
        WebReportDesignerSessionOptions Options { get; set; }

        #endregion Interface methods
    }
}
