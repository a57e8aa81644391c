/*
 * Evaluates formula text through the instance's Ll.Core expression functions and packs the outcome
 * into an EvaluationExpressionModel. EvaluateExpressionFormula parses the text, reads its type,
 * value and constant flag, then frees the parse handle. When the result type is Nothing,
 * GetNullableValue substitutes a default chosen from the caller's expected return types. Parse
 * failures and the two caught library exception types become error models carrying LlExprError
 * text instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels;

namespace evrilix.Reporting.Web.WebReportDesigner.Server.Helper
{
    /// <summary>
    /// Class helper for the <see cref="EvaluationHelper"/>
    /// </summary>
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public static class EvaluationHelper
    {

        /// <summary>
        /// Maps the expected return types of a formula into the to return value.
        /// </summary>
        public static string GetNullableValue(IReadOnlyCollection<LlExprType> returnTypes)
        {
            // Number is checked before Boolean, so expected types {Boolean, Number} give "0". A
            // collection with neither type, including an empty one, gives an empty string.
            if (returnTypes.Contains(LlExprType.Number))
            {
                return "0";
            }

            if (returnTypes.Contains(LlExprType.Boolean))
            {
                return "False";
            }

            return "";
        }

        /// <summary>
        /// Evaluates a formula from a given <paramref name="expressionToEvaluate"/>
        /// on the <paramref name="instance"/>. This will be done using the <see cref="ILlWebDesigner"/> of the given <paramref name="instance"/>.
        /// </summary>
        /// <returns></returns>
        public static EvaluationExpressionModel EvaluateExpressionFormula(IWebReportDesignerInstance instance, ExpressionToEvaluateModel expressionToEvaluate)
        {
            // A null instance yields null rather than an error model, so callers must handle both
            // outcomes.
            if(instance == null)
            {
                return null;
            }

            IntPtr parseObj = IntPtr.Zero;

            try
            {
                parseObj = instance.Ll.Core.LlExprParse(expressionToEvaluate.Expression, true);

                // A zero handle means the parse failed, and LlExprError then supplies the message
                // for that failure.
                if (parseObj == IntPtr.Zero)
                {
                    string errorMessage = instance.Ll.Core.LlExprError();

                    return new EvaluationExpressionModel(true, errorMessage, expressionToEvaluate.Expression, false, new List<LlExprType>());
                }
                else
                {
                    LlExprType llExprType = instance.Ll.Core.LlExprType(parseObj);
                    var llValue = instance.Ll.Core.LlExprEvaluate(parseObj);

                    List<LlExprType> returnTypeList = new List<LlExprType>();
                    bool isLlConstant = instance.Ll.Core.LlExprIsConstant(parseObj);

                    returnTypeList.Add(llExprType);

                    // An expression with no value is still reported as a success, with a default
                    // such as "0" for an expected Number or "False" for an expected Boolean. The
                    // type list keeps Nothing.
                    if (llExprType == LlExprType.Nothing)
                    {
                        llValue = GetNullableValue(expressionToEvaluate.GetReturnTypes());
                    }

                    return new EvaluationExpressionModel(false, llValue, expressionToEvaluate.Expression, isLlConstant, returnTypeList);
                }
            }
            catch (Exception ex) when (ex is LL_InvalidOperation_Exception || ex is LL_Parameter_Exception)
            {
                return new EvaluationExpressionModel(true, instance.Ll.Core.LlExprError(), expressionToEvaluate.Expression, false, new List<LlExprType>());
            }
            finally
            {
                // Runs on every exit path, including the early error returns, so every successful
                // parse is released.
                instance.Ll.Core.LlExprFree(parseObj);
            }
        }

    }
}
