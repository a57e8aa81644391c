/*
 * Holds one repository item's metadata plus an optional byte payload. The validation attributes
 * require an id in RepositoryIdFormat, a descriptor, and a type of at most 100 characters.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace evrilix.Reporting.Web.WindowsClientWebDesigner.Client;

[Browsable(false)]
[EditorBrowsable(EditorBrowsableState.Never)]
public class StoreRepoItemItemArgs
{
    [Required]
    [RepositoryIdFormat]
    public string InternalID { get; set; }
    [Required]
    public string Descriptor { get; set; }
    [Required]
    [StringLength(100)]
    public string Type { get; set; }
    public DateTime LastModificationUTC { get; set; }
    public byte[] Payload { get; set; }
}
