/*
 * ASP.NET Core controller that exposes a client instance's file repository over HTTP for listing,
 * metadata, deleting, locking, streaming content and storing uploads. Each action first validates
 * the instance ID as a GUID, and the item ID where there is one, throwing a 400 response
 * otherwise. It then resolves the repository through the shared client manager for the current
 * user. Repository errors inside an action are logged and returned as the serialized exception
 * with status 520. Log output goes to the logger supplied through SetLogger, or to a dummy logger
 * otherwise.
 */
using evrilix.Reporting.Repository;
using evrilix.Reporting.Web.WindowsClientWebDesigner.Client;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;


namespace evrilix.Reporting.Web.WindowsClientWebDesigner.Server
{
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    [Authorize(Policy = "AuthorizationMode")]
    public class WebDesignerRepositoryController : ControllerBase, ISupportsLogger
    {
        /// <summary>
        /// Taken from the static configuration when the controller is constructed.
        /// </summary>
        private readonly IWebDesignerClientManager _clientManager;
        private ILlLogger _logger;


        public WebDesignerRepositoryController()
        {
            this._clientManager = WindowsClientWebDesignerConfig.ClientManager;
        }

        /// <summary>
        /// The body is the Json.NET serialization of the exception, and the status is the
        /// non-standard 520.
        /// </summary>
        IActionResult SerializeException(Exception e)
        {
            return WebControllerHelper.ResultValue(JsonConvert.SerializeObject(e), (HttpStatusCode)520);
        }

        /// <summary>
        /// Throws an HttpResponseException with 410 Gone and a text message when the instance is
        /// unknown for this user or has no repository. Most actions call this outside their try
        /// block, so that response reaches the framework instead of becoming a 520.
        /// </summary>
        IRepository GetRepositoryOfClient(string clientID)
        {
            var clientInstance = this._clientManager.GetClientInstance(clientID, this.User);
            if (clientInstance == null)
                throw new HttpResponseException(new HttpResponseMessage(System.Net.HttpStatusCode.Gone) { Content = new StringContent("Unknown Client Instance ID") });

            if (clientInstance.FileRepository == null)
                throw new HttpResponseException(new HttpResponseMessage(System.Net.HttpStatusCode.Gone) { Content = new StringContent("No repository available for this client instance.") });
            return clientInstance.FileRepository;
        }

        [Microsoft.AspNetCore.Mvc.HttpGet]
        public IActionResult GetItems(string id)
        {
            // throws an exception if the client instance id is invalid

            if (!WebHelper.IsValidGuid(id))
                throw new HttpResponseException(HttpStatusCode.BadRequest);

            this.Logger.Info(LogCategory.WebApi, "RepositoryController: GetItems(ClientInstance: {0}): Loading items.", id);

            var repo = this.GetRepositoryOfClient(id);

            try
            {
                // Select is lazy, so the items are only enumerated inside SerializeObject, still
                // within the try; errors during enumeration are therefore caught too.
                var itemList = repo.GetAllItems().Select(item => new WebdesignerRepositoryItem(item));
                return WebControllerHelper.ResultValue(JsonConvert.SerializeObject(itemList));
            }
            catch (Exception ex)
            {
                this.Logger.Error(LogCategory.WebApi, "RepositoryController: GetItems(ClientInstance: {0}): Could not load items: {1}", id, ex);

                return this.SerializeException(ex);
            }
        }

        /// <summary>
        /// IsEmpty is filled in explicitly on top of what the item constructor copies.
        /// </summary>
        public IActionResult GetItemMetadata(string id, string repoItemID)
        {
            // throws an exception if the client instance id is invalid
            if (!WebHelper.IsValidGuid(id) || !RepositoryItem.IsValidItemId(repoItemID))
                throw new HttpResponseException(HttpStatusCode.BadRequest);

            this.Logger.Info(LogCategory.WebApi, "RepositoryController: GetItemMetadata(ClientInstance: {0}, RepoItem: '{1}')", id, repoItemID);

            var repo = this.GetRepositoryOfClient(id);

            try
            {
                var item = repo.GetItem(repoItemID);

                WebdesignerRepositoryItem webRepoItem = new WebdesignerRepositoryItem(item)
                {
                    IsEmpty = item.IsEmpty
                };
                return WebControllerHelper.ResultValue(JsonConvert.SerializeObject(webRepoItem));
            }
            catch (Exception ex)
            {
                this.Logger.Error(LogCategory.WebApi, "RepositoryController: GetItems(ClientInstance: {0}): Could not load items: {1}", id, ex);

                return this.SerializeException(ex);
            }
        }

        [Microsoft.AspNetCore.Mvc.HttpPost]
        public IActionResult DeleteItem(string id, string repoItemID)
        {
            // throws an exception if the client instance id is invalid

            if (!WebHelper.IsValidGuid(id) || !RepositoryItem.IsValidItemId(repoItemID))
                throw new HttpResponseException(HttpStatusCode.BadRequest);

            var repo = this.GetRepositoryOfClient(id);

            try
            {
                this.Logger.Info(LogCategory.WebApi, "RepositoryController: DeleteItem(ClientInstance: {0}, RepoItem: '{1}')", id, repoItemID);

                repo.DeleteItem(repoItemID);
                // A successful delete returns a bare 200 without a body.
                return WebControllerHelper.ResultValue(HttpStatusCode.OK);
            }
            catch (Exception ex)
            {
                this.Logger.Error(LogCategory.WebApi, "RepositoryController: DeleteItem(ClientInstance: {0}, RepoItem: '{1}'): Error while deleting item: {2}", id, repoItemID, ex);

                return this.SerializeException(ex);
            }
        }

        [Microsoft.AspNetCore.Mvc.HttpPost]
        public IActionResult SetLockState(string id, string repoItemID, [FromBody] SetLockStateParameters setLockParams)
        {
            // throws an exception if the client instance id is invalid
            if (!WebHelper.IsValidGuid(id) || !RepositoryItem.IsValidItemId(repoItemID))
                throw new HttpResponseException(HttpStatusCode.BadRequest);

            var repo = this.GetRepositoryOfClient(id);

            try
            {
                this.Logger.Info(LogCategory.WebApi, "RepositoryController: SetLockState(ClientInstance: {0}, RepoItem: '{1}', AcquireLock: {2})", id, repoItemID, setLockParams.AquireLock);

                // Acquiring returns the lock outcome as WasLocked in a serialized parameters
                // object; releasing returns a bare 200. A null body throws inside the try and is
                // answered with 520, which is why the catch reads AquireLock with ?..
                if (setLockParams.AquireLock)
                {
                    SetLockStateParameters lockResult = new SetLockStateParameters() { WasLocked = repo.LockItem(repoItemID) };
                    return WebControllerHelper.ResultValue(JsonConvert.SerializeObject(lockResult));
                }
                else
                {
                    repo.UnlockItem(repoItemID);
                    return WebControllerHelper.ResultValue(HttpStatusCode.OK);
                }
            }
            catch (Exception ex)
            {
                this.Logger.Error(LogCategory.WebApi, "RepositoryController: SetLockState(ClientInstance: {0}, RepoItem: '{1}', AcquireLock: {2}): Error while (un)locking item: {3}", id, repoItemID, setLockParams?.AquireLock, ex);

                return this.SerializeException(ex);
            }
        }

        [Microsoft.AspNetCore.Mvc.HttpGet]
        public IActionResult LoadItemContent(string id, string repoItemID)
        {
            // throws an exception if the client instance id is invalid
            if (!WebHelper.IsValidGuid(id) || !RepositoryItem.IsValidItemId(repoItemID))
                throw new HttpResponseException(HttpStatusCode.BadRequest);

            var repository = this.GetRepositoryOfClient(id);

            try
            {
                this.Logger.Info(LogCategory.WebApi, "RepositoryController: LoadItemContent(ClientInstance: {0}, RepoItem: '{1}')", id, repoItemID);

                using (var buffer = new System.IO.MemoryStream(10240))
                {
                    // The callback runs later, when the result is executed and the response is
                    // already being written. Errors from LoadItem are therefore only logged, and
                    // the stream is closed in every case; the outer catch covers only building the
                    // result.
                    var result = new WebPushStreamResult("application/octet-stream", (responseStream) =>
                    {
                        try
                        {
                            repository.LoadItem(repoItemID, responseStream, CancellationToken.None);
                        }
                        catch (System.Exception ex)
                        {
                            this.Logger.Error(LogCategory.WebApi, "RepositoryController: LoadItemContent(ClientInstance: {0}, RepoItem: '{1}'): Error while loading item: {2}", id, repoItemID, ex);
                        }
                        finally
                        {
                            responseStream.Close();
                        }
                    });
                    return result;
                }
            }
            catch (Exception ex)
            {
                this.Logger.Error(LogCategory.WebApi, "RepositoryController: LoadItemContent(ClientInstance: {0}, RepoItem: '{1}'): Error while serving item: {2}", id, repoItemID, ex);

                return this.SerializeException(ex);
            }
        }

        [Microsoft.AspNetCore.Mvc.HttpPost]
        public IActionResult StoreItemContent(string id, [FromBody] StoreRepoItemItemArgs storeParams)
        {
            // Model validation of the body has to pass as well as the GUID check.
            if (!WebHelper.IsValidGuid(id) || !ModelState.IsValid)
                throw new HttpResponseException(HttpStatusCode.BadRequest);

            try
            {
                this.Logger.Info(LogCategory.WebApi, "RepositoryController: StoreItemContent(ClientInstance: {0}, RepoItem: '{1}', Type: '{2}')", id, storeParams?.InternalID, storeParams?.Type);
                this.Logger.Debug(LogCategory.WebApi, "Payload Length: {0} bytes", storeParams?.Payload?.Length);

                // A null body is returned as a 400 result rather than thrown. A null Payload
                // throws inside the try and is answered with 520.
                if (storeParams != null)
                {
                    if (storeParams.Payload.Length > 0)
                    {
                        // The payload is wrapped read-only, without copying it.
                        using (System.IO.MemoryStream stream = new System.IO.MemoryStream(storeParams.Payload, false))
                        {
                            // Here the repository is resolved inside the try, so a 410 thrown by
                            // the lookup is caught and returned as 520.
                            var repository = GetRepositoryOfClient(id);
                            RepositoryItem newRepoItem = new RepositoryItem(storeParams.InternalID, storeParams.Descriptor, storeParams.Type, storeParams.LastModificationUTC);
                            repository.CreateOrUpdateItem(newRepoItem, null, stream);
                        }
                        return WebControllerHelper.ResultValue(HttpStatusCode.OK);
                    }
                }
                return WebControllerHelper.ResultValue(HttpStatusCode.BadRequest);
            }
            catch (Exception ex)
            {
                this.Logger.Error(LogCategory.WebApi, "RepositoryController: StoreItemContent(ClientInstance: {0}, RepoItem: '{1}'): Error while storing item: {2}", id, storeParams?.InternalID, ex);

                return this.SerializeException(ex);
            }
        }

        private ILlLogger Logger
        {
            get
            {
                // Falls back to the dummy logger, so logging calls work before SetLogger has run.
                return this._logger ?? LoggingHelper.DummyLogger;
            }
        }

        public void SetLogger(ILlLogger logger, bool overrideExisting)
        {
            // Keeps the first logger supplied unless overrideExisting is true.
            if (this._logger == null || overrideExisting)
                this._logger = logger;
        }
    }
}
