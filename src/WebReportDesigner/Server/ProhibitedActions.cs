using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Security.Principal;

using evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels;

namespace evrilix.Reporting.Web.WebReportDesigner.Server
{
	/// <summary>
	/// Maps each prohibited designer action to whether the front end should display it.
	/// </summary>
	public class ProhibitedActions
	{
		/// <summary>
		/// Creates one model per entry, including entries whose display flag is false.
		/// </summary>
		internal Collection<ProhibitedActionModel> GetProhibitedActionsAsJsonModel()
		{
			Collection<ProhibitedActionModel> result = new Collection<ProhibitedActionModel>();
			foreach (KeyValuePair<WebReportDesignerAction, bool> prohibitedAction in this._prohibitedActions)
			{
				result.Add(new ProhibitedActionModel(prohibitedAction.Key, prohibitedAction.Value));
			}

			return result;
		}

		/// <summary>
		/// Mark a designer action as prohibited.
		/// </summary>
		/// <param name="action">The action to prohibit.</param>
		public void Add(WebReportDesignerAction action)
		{
			// Adding again overwrites the flag, so an action appears only once.
			if (_prohibitedActions.ContainsKey(action))
				this._prohibitedActions[action] = true;
			else
				this._prohibitedActions.Add(action, true);
		}

		/// <summary>
		/// Mark a designer action as prohibited, and indicate wheter it should be displayed in the front end or not.
		/// </summary>
		/// <param name="action">The action to prohibit.</param>
		/// <param name="displayInFrontend">A boolean indicating whether the prohibited action should be displayed in the front end. TRUE: The prohibited action will be displayed in the front end. FALSE: The prohibited action will not be displayed in the front end.</param>
		public void Add(WebReportDesignerAction action, bool displayInFrontend)
		{
			// A repeated call replaces the earlier display flag rather than adding a duplicate
			// entry.
			if (_prohibitedActions.ContainsKey(action))
				this._prohibitedActions[action] = displayInFrontend;
			else
				this._prohibitedActions.Add(action, displayInFrontend);
		}

		/// <summary>
		/// Determines whether the <paramref name="action"/> is prohibited.
		/// </summary>
		/// <param name="action">The action to look for.</param>
		/// <returns><see langword="true"/> if the action is prohibited, otherwise false.</returns>
		public bool Contains(WebReportDesignerAction action)
		{
			// Checks the key only, so actions hidden from the front end still count as prohibited.
			return this._prohibitedActions.ContainsKey(action);
		}

		/// <summary>
		/// Removes the <paramref name="action"/> from the prohibited actions.
		/// </summary>
		/// <param name="action">The action to remove.</param>
		/// <returns><see langword="true"/> if the action was removed, otherwise false.</returns>
		public bool Remove(WebReportDesignerAction action)
		{
			// Returns false when the action was not present.
			return this._prohibitedActions.Remove(action);
		}

		private readonly Dictionary<WebReportDesignerAction, bool> _prohibitedActions = new Dictionary<WebReportDesignerAction, bool>();
	}

	/// <summary>
	/// Callback context for choosing prohibited actions per user; it always starts with an empty
	/// list.
	/// </summary>
	public class ProvideProhibitedActionsContext : ProvideInformationReadOnlyBase
	{
		private ProvideProhibitedActionsContext() { }
		internal ProvideProhibitedActionsContext(string instanceId, string repositoryId, string tempDirectory, string backupDirectory, int autoBackupInterval, object customData, string clientCustomData, ILlLogger logger, IPrincipal userContext) : base(instanceId, repositoryId, tempDirectory, backupDirectory, autoBackupInterval, customData, clientCustomData, logger)
		{
			UserContext = userContext;
			ProhibitedActions = new ProhibitedActions();
		}

		/// <summary>
		/// If authentication is enabled, you can access the current principal to retrieve credentials, identity or any other authentication data used within the current request.
		/// </summary>
		public IPrincipal UserContext { get; }

		/// <summary>
		/// The list of actions that should be prohibited for the current web designer instance.
		/// </summary>
		public ProhibitedActions ProhibitedActions { get; private set; }
	}
}
