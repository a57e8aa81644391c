/*
 * Checks formula expressions against the return types a caller allows and packs each outcome into
 * an EvaluationExpressionModel with an error flag. A check parses the expression through the
 * instance core, then evaluates it, reads its type and tests whether it is constant. Every parse
 * handle is passed to LlExprFree in a finally block. Batch evaluation of several expressions is
 * handed to EvaluationHelper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using evrilix.Reporting.Web.WebReportDesigner.Server.Helper;
using evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels;

namespace evrilix.Reporting.Web.WebReportDesigner.Server.Services
{
    /// <summary>
    /// Service for interacting with the report manager services.
    /// </summary>
    internal class EvaluationManagerService : IEvaluationManagerService
    {
        private IFormulaEditorService _formulaEditorService;

        public EvaluationManagerService(IFormulaEditorService formulaEditorService)
        {
            _formulaEditorService = formulaEditorService;
        }

        /// <inheritdoc />
        public EvaluationExpressionModel CompareFormulaExpressionAndReturnType(IWebReportDesignerInstance instance, ExpressionToEvaluateModel expressionToEvaluate)
        {
            if (instance == null)
            {
                return null;
            }

            // Starting at IntPtr.Zero gives the finally block a defined value to free if parsing
            // throws before a handle exists.
            var expressionPtr = IntPtr.Zero;

            // The allowed types are read before the try block so the catch block can return them.
            LlExprType[] expressionTypes = expressionToEvaluate.GetReturnTypes();

            try
            {
                expressionPtr = instance.Ll.Core.LlExprParse(expressionToEvaluate.Expression, true);
                string evaluationResult = instance.Ll.Core.LlExprEvaluate(expressionPtr);
                LlExprType expressionType = instance.Ll.Core.LlExprType(expressionPtr);
                var renderTypesSupported = new List<LlExprType>();
                var expressionIsConstant = instance.Ll.Core.LlExprIsConstant(expressionPtr);

                // For an Undefined type, the result is replaced by a value from
                // EvaluationHelper.GetNullableValue for the allowed types. It is still reported
                // without error, with Undefined as the only supported type.
                if (expressionType == LlExprType.Undefined) // expression Type is invalid (not numeric, not string and not bool), set a dummy value
                {
                    evaluationResult = EvaluationHelper.GetNullableValue(expressionTypes);
                    renderTypesSupported.Add(expressionType);
                    return new EvaluationExpressionModel(false, evaluationResult, expressionToEvaluate.Expression, expressionIsConstant, renderTypesSupported);
                }

                // If the actual type is one of the allowed types, the evaluated value is returned
                // with the error flag false.
                if (expressionTypes.Contains(expressionType))
                {
                    renderTypesSupported.Add(expressionType);
                    return new EvaluationExpressionModel(false, evaluationResult, expressionToEvaluate.Expression, expressionIsConstant, renderTypesSupported);
                }

                renderTypesSupported.Add(expressionType);

                // On a type mismatch, the message is built from the loaded resource string, which
                // marks its placeholders with %s.
                string errorMessageResource = instance.Ll.Core.LoadString(773);
                MatchCollection matches = Regex.Matches(errorMessageResource, "%s");
                int offset = 0;
                // Each %s becomes a numbered placeholder for string.Format. Each "{i}" is one
                // character longer than "%s", so later match indices shift by offset. For example,
                // with "x %s y %s" the matches are at 2 and 7; the second is replaced at 8, giving
                // "x {0} y {1}".
                for (int i = 0; i < matches.Count; i++)
                {
                    var pos = matches[i].Index + offset;
                    errorMessageResource = errorMessageResource.Remove(pos, matches[i].Length).Insert(pos, "{" + i + "}");
                    offset++;
                }

                var supportedEvaluationTypes = string.Join(", ", expressionTypes);
                // The first placeholder receives the allowed types, joined with ", " by their enum
                // names; the second receives the actual type.
                string errorMessage = string.Format(errorMessageResource, supportedEvaluationTypes, expressionType.ToString());

                return new EvaluationExpressionModel(true, errorMessage, expressionToEvaluate.Expression, expressionIsConstant, renderTypesSupported);
            }
            catch (Exception ex) when (ex is LL_InvalidOperation_Exception || ex is LL_Parameter_Exception) //exception messages from expression parsing, e.g. unclosed string
            {
                // A parse failure returns the parser's error text with IsConstant false. The
                // requested types are reported as supported.
                return new EvaluationExpressionModel(true, instance.Ll.Core.LlExprError(), expressionToEvaluate.Expression, false, expressionTypes);
            }
            finally
            {
                instance.Ll.Core.LlExprFree(expressionPtr);
            }
        }

        /// <inheritdoc />
        public IReadOnlyCollection<EvaluationExpressionModel> EvaluateExpressionFormulas(IWebReportDesignerInstance instance, ExpressionToEvaluateModel[] expressionsToEvaluate)
        {
            if (instance == null)
            {
                return null;
            }

            var resultEvaluationModels = new List<EvaluationExpressionModel>();
            // One result is produced for each input expression, in input order.
            foreach (var expressionToEvaluate in expressionsToEvaluate)
            {
                resultEvaluationModels.Add(EvaluationHelper.EvaluateExpressionFormula(instance, expressionToEvaluate));
            }

            return resultEvaluationModels;
        }

        /// <inheritdoc />
        public bool ExpressionIsConstant(IWebReportDesignerInstance instance, string expression)
        {
            if (instance == null)
            {
                return false;
            }

            var expressionPtr = IntPtr.Zero;

            try
            {
                expressionPtr = instance.Ll.Core.LlExprParse(expression);

                if (expressionPtr == IntPtr.Zero)
                {
                    // If parsing returns no handle, the expression is reported as constant.
                    return true;
                }

                return instance.Ll.Core.LlExprIsConstant(expressionPtr);
            }
            catch (Exception ex) when (ex is LL_InvalidOperation_Exception || ex is LL_Parameter_Exception) //exception messages from expression parsing, e.g. unclosed string
            {
                // An expression that fails to parse is also reported as constant.
                return true;
            }
            finally
            {
                instance.Ll.Core.LlExprFree(expressionPtr);
            }
        }
    }
}
