using evrilix.Reporting.Repository;
using evrilix.Reporting.Web.DataProviders;
using evrilix.Reporting.Web.WindowsClientWebDesigner.Client;

namespace evrilix.Reporting.Web.Tests.Support;

/// <summary>
/// The desktop designer's part (the same lines as in README.md): its data provider and its repository
/// reach the example host's session over HTTP. serverUrl ends with "/"; sessionId is the id that the host's
/// /WindowsClientDesignerSession shows.
/// </summary>
public static class WindowsClientDesigner
{
    public static WebDesignerDataProvider OpenData(HttpClient http, string serverUrl, string sessionId)
    {
        var client = new SelratecHttpClient(http) { DesignerInstanceID = Guid.Parse(sessionId) };
        return new WebDesignerDataProvider(client, serverUrl + "WindowsClientWebDesigner/", "WindowsClientWebDesigner");
    }

    public static IRepository OpenRepository(HttpClient http, string serverUrl, string sessionId)
    {
        string handler = serverUrl + "WebDesignerHandler/WebDesignerRepository/";
        var options = new WebDesignerRemoteRepositoryOptions
        {
            GetItemListUrl = handler + "GetItems/" + sessionId,
            GetItemMetadataUrl = handler + "GetItemMetadata/" + sessionId + "?repoItemID={0}",
            LoadItemContentUrl = handler + "LoadItemContent/" + sessionId + "?repoItemID={0}",
            StoreItemContentUrl = handler + "StoreItemContent/" + sessionId,
            DeleteItemUrl = handler + "DeleteItem/" + sessionId + "?repoItemID={0}",
            SetLockStateUrl = handler + "SetLockState/" + sessionId + "?repoItemID={0}",
        };
        return new WebDesignerRemoteRepository(new SelratecHttpClient(http), options);
    }
}
