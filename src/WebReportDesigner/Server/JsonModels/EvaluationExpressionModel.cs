/*
 * Result of checking an expression: an error flag with a feedback message, the expression text,
 * whether the expression is constant, and its possible return types.
 */
using System.Collections.Generic;
using System.ComponentModel;
using evrilix.Reporting.Dom;

namespace evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    [Browsable(false)]
    public class EvaluationExpressionModel
    {
        public bool InvalidExpression { get; set; }
        public string FeedbackMessage { get; set; }
        public string Expression { get; set; }
        public bool ExpressionIsConstant { get; set; }
        public IEnumerable<LlExprType> ReturnTypes { get; set; }

        /// <summary>
        /// Parameter names differ from the properties: isError fills InvalidExpression, message
        /// fills FeedbackMessage and isConstant fills ExpressionIsConstant; returnTypes is kept as
        /// the passed sequence and is not enumerated here.
        /// </summary>
        public EvaluationExpressionModel(bool isError, string message, string expression, bool isConstant,
            IEnumerable<LlExprType> returnTypes)
        {
            InvalidExpression = isError;
            FeedbackMessage = message;
            Expression = expression;
            ExpressionIsConstant = isConstant;
            ReturnTypes = returnTypes;
        }
    }
}
