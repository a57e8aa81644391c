/*
 * Declares lookups for the formula editor: the available functions, descriptions for given date
 * and number formats, and the LlExprType of a content string. Format lists go in and come out as
 * read-only string collections.
 */
using System.Collections.Generic;
using evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels;

namespace evrilix.Reporting.Web.WebReportDesigner.Server.Services;

internal interface IFormulaEditorService
{
  IReadOnlyCollection<FunctionModel> GetFormulaMethods(IWebReportDesignerInstance instance);
  IReadOnlyCollection<string> GetDateFormatDescriptions(IWebReportDesignerInstance instance, IReadOnlyCollection<string> formats);
  IReadOnlyCollection<string> GetNumberFormatDescriptions(IWebReportDesignerInstance instance, IReadOnlyCollection<string> formats);
  LlExprType GetExpressionType(IWebReportDesignerInstance instance, string content);
}
