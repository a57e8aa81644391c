/*
 * Carries the kind of sub-item to create and the data source tables offered for it; the
 * constructor stores both as given, so Tables is the caller's own list, null included.
 */
using System.Collections.Generic;
using System.ComponentModel;
using evrilix.Reporting.Web.WebReportDesigner.Server.Enums;

namespace evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    [Browsable(false)]
    public class CreateNewSubItemBaseModel
    {
        public CreateNewSubItemBaseModel(EnumSubItemType subItemType, List<DataSourceStructureItem> tables)
        {
            SubItemType = subItemType;
            Tables = tables;
        }

        public EnumSubItemType SubItemType { get; }
        public List<DataSourceStructureItem> Tables { get; }
    }
}
