/*
 * Declares formula evaluation for a designer instance: one expression model at a time, an array
 * that yields one result collection, and a constant test on raw expression text.
 */
namespace evrilix.Reporting.Web.WebReportDesigner.Server.Services;

using System.Collections.Generic;
using global::evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels;

internal interface IEvaluationManagerService
{
  EvaluationExpressionModel CompareFormulaExpressionAndReturnType(IWebReportDesignerInstance instance, ExpressionToEvaluateModel expressionToEvaluate);
  IReadOnlyCollection<EvaluationExpressionModel> EvaluateExpressionFormulas(IWebReportDesignerInstance instance, ExpressionToEvaluateModel[] expressionsToEvaluate);
  bool ExpressionIsConstant(IWebReportDesignerInstance instance, string expression); 
}
