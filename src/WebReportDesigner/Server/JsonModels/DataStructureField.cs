/*
 * Describes one data field by column name, display name and expression type, as plain settable
 * properties with no constructor logic.
 */
using System.ComponentModel;
using evrilix.Reporting.Dom;

namespace evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    [Browsable(false)]
    public class DataStructureField
    {
        public string ColumnName
        {
            get; set;
        }
        public string DisplayName
        {
            get; set;
        }
        public LlExprType Type
        {
            get; set;
        }
    }
}
