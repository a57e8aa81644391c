using System.ComponentModel;

namespace evrilix.Reporting.Web.WindowsClientWebDesigner.Client;

/// <summary>
/// The options that are necessary for the remote repository in the web designer.
/// </summary>
[Browsable(false)]
[EditorBrowsable(EditorBrowsableState.Never)]
public class WebDesignerRemoteRepositoryOptions
{
    /// <summary>
    /// The url that points to the url that returns all items for the remote repository.
    /// </summary>
    public string GetItemListUrl { get; set; }
	
    /// <summary>
    /// The url that points to the url that deletes an item from the remote repository.
    /// </summary>
    public string DeleteItemUrl { get; set; }
	
    /// <summary>
    /// The url that points to the url that loads an item from the remote repository.
    /// </summary>
    public string LoadItemContentUrl { get; set; }
	
    /// <summary>
    /// The url that points to the url that stores an item at the remote repository.
    /// </summary>
    public string StoreItemContentUrl { get; set; }
	
    /// <summary>
    /// The url that points to the url that returns the metadata for an item in the remote repository.
    /// </summary>
    public string GetItemMetadataUrl { get; set; }
	
    /// <summary>
    /// The url that points to the url that sets the lock state for an item in the remote repository.
    /// </summary>
    public string SetLockStateUrl { get; set; }
}
