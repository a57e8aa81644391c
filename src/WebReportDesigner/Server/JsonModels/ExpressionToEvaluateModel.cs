/*
 * Holds an expression string and the types it may return; the types sit in a private field reached
 * only through GetReturnTypes and SetReturnTypes, not through a property.
 */
using System.ComponentModel;
using evrilix.Reporting.Dom;

namespace evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    [Browsable(false)]
    public class ExpressionToEvaluateModel
    {
        LlExprType[] returnTypes;

        public string Expression { get; set; }

        public LlExprType[] GetReturnTypes()
        {
            return returnTypes;
        }

        public void SetReturnTypes(LlExprType[] value)
        {
            returnTypes = value;
        }

        /// <summary>
        /// returnTypes goes through SetReturnTypes, which stores the caller's array itself, so
        /// later changes to that array show through GetReturnTypes.
        /// </summary>
        public ExpressionToEvaluateModel(string expression, LlExprType[] returnTypes)
        {
            Expression = expression;
            SetReturnTypes(returnTypes);
        }
    }
}
