/*
 * RepositoryItem subclass with three constructors. One copies id, descriptor, type, modification
 * time and IsEmpty from another item, one takes explicit values, and one leaves the fields null
 * with DateTime.MinValue.
 */
using System;
using System.ComponentModel;

using evrilix.Reporting.Repository;

namespace evrilix.Reporting.Web.WindowsClientWebDesigner.Client;


[Browsable(false)]
[EditorBrowsable(EditorBrowsableState.Never)]
public class WebdesignerRepositoryItem : RepositoryItem
{
	public WebdesignerRepositoryItem(RepositoryItem originalItem)
		: base(originalItem.InternalID, originalItem.Descriptor, originalItem.Type, originalItem.LastModificationUTC)
	{

		// IsEmpty is not among the base constructor's arguments, so it is copied here.
		this.IsEmpty = originalItem.IsEmpty;
	}
	public WebdesignerRepositoryItem(string internalID, string descriptor, string type, DateTime lastModificationUTC)
		: base(internalID, descriptor, type, lastModificationUTC)
	{
	}

	public WebdesignerRepositoryItem()
		: base(null, null, null, DateTime.MinValue)
	{

	}
}
