using System.IO;

using evrilix.Reporting.Repository;

namespace evrilix.Reporting.Web.WindowsClientWebDesigner.Client;

/// <summary>
/// Connects a SelratecHttpClient to RemoteRepositoryBase. The base class calls the two TryHttp
/// overrides, which send the request, log a failed response, and report the outcome as a bool with
/// a default body. On create or update, PrinterConfig and SketchImage items are dropped without
/// error, and every other item is rewrapped as a WebdesignerRepositoryItem before the base stores
/// it.
/// </summary>
internal class WebDesignerRemoteRepository : RemoteRepositoryBase<WebdesignerRepositoryItem>
{
	private readonly SelratecHttpClient _httpClient;

	public WebDesignerRemoteRepository(SelratecHttpClient httpClient, WebDesignerRemoteRepositoryOptions options) : base(options)
	{
		_httpClient = httpClient;
	}

	protected override bool TryHttpGet<T>(string url, out T responseBody)
	{
		var response = _httpClient.Get(url);
		if (!response.Success)
		{
			HandleErrorResponse(response);
			responseBody = default;
			return false;
		}

		// The as cast gives null rather than throwing when Result is not a T, and the method still
		// returns true in that case.
		responseBody = response.Result as T;
		return true;
	}

	public override void CreateOrUpdateItem(RepositoryItem modifiedItem, string importUserData, Stream sourceStream)
	{
		if (modifiedItem.Type == RepositoryItemType.PrinterConfig.Value || modifiedItem.Type == RepositoryItemType.SketchImage.Value)
		{
			return;
		}

		WebdesignerRepositoryItem item;
		if (RepoItems.TryGetValue(modifiedItem.InternalID, out var oldItem))
		{
			item = new WebdesignerRepositoryItem(modifiedItem); //Without Option to change original item
		}
		else
		{
			item = new WebdesignerRepositoryItem(modifiedItem);
		}

		base.CreateOrUpdateItem(item, importUserData, sourceStream);
	}

	protected override bool TryHttpPost<T>(string url, string requestBody, bool isJsonContent, out T responseBody)
	{
		var response = _httpClient.Post(requestBody, url, isJsonContent);
		if (!response.Success)
		{
			HandleErrorResponse(response);
			responseBody = default;
			return false;
		}

		responseBody = response.Result as T;
		return true;
	}

	private void HandleErrorResponse(SelratecHttpResponse response)
	{
		Logger.Error(LogCategory.Remote, "Error Response ({0}): {1}", response.StatusCode, response.Result);
	}
}
