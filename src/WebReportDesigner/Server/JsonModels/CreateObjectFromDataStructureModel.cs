/*
 * Describes a report object to create from data structure entries: its expression contents with
 * their return types, source table, target rectangle, insertion mode, filter and relation. The
 * values sit in public fields copied one to one from the constructor, so callers can still change
 * them. TextObjectService.CreateTextObjectWithParagraphs reads position and contents from it.
 */
using System.ComponentModel;
using evrilix.Reporting.Dom;

namespace evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    [Browsable(false)]
    public class CreateObjectFromDataStructureModel
    {
        public CreateObjectFromDataStructureModel(string[] Contents, LlExprType[] ContentsReturnTypes,
            string TableId, PropertyRect Position, EnumAddObjectAs AddObjectAs, string FilterCondition, string RelationId)
        {
            contents = Contents;
            contentsReturnTypes = ContentsReturnTypes;
            tableId = TableId;
            position = Position;
            addObjAs = AddObjectAs;
            filterCondition = FilterCondition;
            relationId = RelationId;
        }

        public string[] contents;
        public LlExprType[] contentsReturnTypes;
        public string tableId;
        public PropertyRect position;
        public EnumAddObjectAs addObjAs;
        public string filterCondition;
        public string relationId;
    }
}
