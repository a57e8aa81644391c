/*
 * Serves as a read-only view of a designer instance's file repository. Lookups, listing, locking
 * and unlocking go straight to the wrapped repository, while create, update and delete always
 * throw NotSupportedException. Loading the item that the instance currently has open is answered
 * from a fresh copy of the in-memory project, so the caller gets the unsaved edits and not the
 * stored version. Every other id is loaded from the wrapped repository.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;

using evrilix.Reporting.Dom;
using evrilix.Reporting.Repository;

namespace evrilix.Reporting.Web.WebReportDesigner.Server
{
	[EditorBrowsable(EditorBrowsableState.Never)]
	[Browsable(false)]
	public class ClientInstanceFileRepository : IRepository
	{
		private readonly IRepository _baseRepository;
		private readonly IWebReportDesignerInstance _WebReportDesignerInstance;

		internal static ILlLogger Logger => WebReportDesignerConfig.Logger;

		#region IRepository Implementations

		public ClientInstanceFileRepository(IWebReportDesignerInstance WebReportDesignerInstance)
		{
			_WebReportDesignerInstance = WebReportDesignerInstance ?? throw new ArgumentNullException(nameof(WebReportDesignerInstance));
			// The wrapped repository is read once here, so if the instance's FileRepository
			// property is reassigned later, this object keeps using the old one.
			_baseRepository = WebReportDesignerInstance.FileRepository;
		}

		public bool ContainsItem(string id)
		{
			return _baseRepository.ContainsItem(id);
		}
		
		public void CreateOrUpdateItem(RepositoryItem item, string importUserData, Stream sourceStream)
		{
			throw new NotSupportedException("Items cannot be created or updated since the ClientInstanceFileRepository is readonly.");
		}

		public void DeleteItem(string id)
		{
			throw new NotSupportedException("Items cannot be deleted since the ClientInstanceFileRepository is readonly.");
		}

		public IEnumerable<RepositoryItem> GetAllItems()
		{
			return _baseRepository.GetAllItems();
		}

		public RepositoryItem GetItem(string id)
		{
			return _baseRepository.GetItem(id);
		}

		public void LoadItem(string id, Stream destinationStream, CancellationToken cancelToken)
		{
            // Only an exact, case-sensitive string match with the instance's current item id takes
            // the temp-file path.
            if (id == _WebReportDesignerInstance.CurrentRepositoryItemID)
            {
                // First save the current project to a temp file. By doing this we ensure that we actually export the current changes and not the ones that are in the repositoy.
                string tmpFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                Logger.Debug(LogCategory.Controller, $"Saving current project ({_WebReportDesignerInstance.CurrentProject.InternalId}) to {tmpFile} and return as {id}");
                try
                {
                    // If saving or copying throws, the exception reaches the caller, but only
                    // after the finally block has tried to delete the temp file.
                    _WebReportDesignerInstance.CurrentProject.SaveCopyAs(tmpFile);
                    // The read stream is disposed before the finally block runs, so the file is no
                    // longer held open when it is deleted.
                    using (var readStream = new FileStream(tmpFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        // Copies the whole temp file into the caller's stream at that stream's
                        // current position; cancelToken is not checked on this path.
                        readStream.CopyTo(destinationStream);
                    }
                }
                finally
                {
                    try
                    {
                        // Failures while deleting the temp file are logged and swallowed. This way
                        // they never replace an exception from the save or copy, and never fail a
                        // load that succeeded.
                        if (File.Exists(tmpFile))
                            File.Delete(tmpFile);
                    }
                    catch (Exception ex) when (ex is ArgumentException or ArgumentNullException or DirectoryNotFoundException or IOException or NotSupportedException or PathTooLongException or UnauthorizedAccessException)
                    {
                        Logger.Error(LogCategory.Controller, $"Error while deleting temp file {tmpFile}: {ex}");
                    }
                }
            }
            else
            {
                _baseRepository.LoadItem(id, destinationStream, cancelToken);
            }
		}

		public bool LockItem(string id)
		{
			return _baseRepository.LockItem(id);
		}
		
		public void UnlockItem(string id)
		{
			_baseRepository.UnlockItem(id);
		}

		#endregion
	}
}
