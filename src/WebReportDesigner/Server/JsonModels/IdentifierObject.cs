/*
 * Names a designer object by its ID string and its EnumIdentifierObjType kind, both settable after
 * construction and hidden from editor browsing.
 */
using System.ComponentModel;
using evrilix.Reporting.Dom;

namespace evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    [Browsable(false)]
    public class IdentifierObject
    {
        public string Id { get; set; }
        public EnumIdentifierObjType Type { get; set; }

        public IdentifierObject(string id, EnumIdentifierObjType type)
        {
            Id = id;
            Type = type;
        }
    }
}
