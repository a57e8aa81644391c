/*
 * Groups a collection of collection-variable items with a collection of collection-variable
 * columns; both properties are get-only and the class declares no constructor.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using evrilix.Reporting.Dom;

namespace evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    [Browsable(false)]
    public class CollectionItemColumnModel
    {
        public Collection<CollectionVariableCollectionItem> LocalVariableItems { get; }
        public Collection<CollectionVariableColumn> LocalVariableColumns { get; }
    }
}
