/*
 * Bundles collection variables with CollectionItemColumnModel entries for their items and columns;
 * both collections are get-only, and the attributes hide the type from editor browsing.
 */
using System.ComponentModel;
using evrilix.Reporting.Dom;

namespace evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    [Browsable(false)]
    public class CollectionVariableItemColumnModel
    {
        public System.Collections.ObjectModel.Collection<CollectionVariable> LocalCollectionVariables { get; }
        public System.Collections.ObjectModel.Collection<CollectionItemColumnModel>LocalItemColumnModel { get; }
    }
}
