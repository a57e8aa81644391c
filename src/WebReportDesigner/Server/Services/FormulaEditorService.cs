/*
 * Answers formula-editor queries by asking the engine held in the designer instance. It lists the
 * available functions with their parameter names, gives sample output for date and number format
 * strings, and reports the type of an expression. The format and type methods parse an expression,
 * evaluate or type it, and free the parsed handle in finally, so each parse is paired with one
 * free. GetFormulaMethods and the two format methods return null for a null instance, whereas
 * GetExpressionType throws.
 */
using evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels;
using evrilix.Reporting.Web.WebReportDesigner.Server.Services.Interfaces;
using System;
using System.Collections.Generic;

namespace evrilix.Reporting.Web.WebReportDesigner.Server.Services
{
    internal class FormulaEditorService : IFormulaEditorService
    {
        /// <summary>
        /// Builds one FunctionModel per available function, in the order the workspace lists them.
        /// </summary>
        public IReadOnlyCollection<FunctionModel> GetFormulaMethods(IWebReportDesignerInstance instance)
        {
            if (instance == null)
            {
                return null;
            }

            var result = new List<FunctionModel>();

            var functions = instance.Ll.DesignerWorkspace.AvailableFunctions;
            foreach (var function in functions)
            {
                var functionInfo = instance.Ll.DesignerWorkspace.GetFunctionInfo(function);

                // argument names
                List<string> paramNameList = new List<string>();
                // Item2 of ParameterRestrictions is used as the number of parameters to name.
                // Parameters are numbered from 1, so Item2 = 3 asks for parameters 1, 2 and 3, and
                // 0 or less leaves the name list empty.
                int paramNum = functionInfo.ParameterRestrictions.Item2;
                if (paramNum > 0)
                {
                    for (int param = 1; param <= paramNum; param++)
                    {
                        var paramInfo = functionInfo.GetParameterInfo(param);
                        // Item2 of each parameter info is stored as that parameter's name.
                        paramNameList.Add(paramInfo.Item2);
                    }
                }

                result.Add(new FunctionModel(function, functionInfo, paramNameList));
            }

            return result;
        }

        /// <summary>
        /// Returns one description per input format, in input order; an exception from any format
        /// ends the whole call.
        /// </summary>
        public IReadOnlyCollection<string> GetDateFormatDescriptions(IWebReportDesignerInstance instance, IReadOnlyCollection<string> formats)
        {
            if (instance == null)
            {
                return null;
            }

            List<String> list = new List<String>();
            foreach (string format in formats)
            {
                IntPtr parsedExpression = IntPtr.Zero;
                String description = "";
                try
                {
                    // The format is wrapped in a Date$ call on Now(), so each description is the
                    // current time rendered in that format and changes from call to call.
                    var exprTxt = "Date$(Now(), \"" + format + "\")";

                    parsedExpression = instance.Ll.Core.LlExprParse(exprTxt, true);
                    description = instance.Ll.Core.LlExprEvaluate(parsedExpression);

                    list.Add(description);
                }
                finally
                {
                    // Runs even when parsing or evaluation throws; if parsing threw, the handle
                    // passed here is still IntPtr.Zero.
                    instance.Ll.Core.LlExprFree(parsedExpression);
                }
            }
            return list;
        }

        public IReadOnlyCollection<string> GetNumberFormatDescriptions(IWebReportDesignerInstance instance, IReadOnlyCollection<string> formats)
        {
            if (instance == null)
            {
                return null;
            }

            List<String> list = new List<String>();
            foreach (string format in formats)
            {
                IntPtr parsedExpression = IntPtr.Zero;
                String description = "";
                try
                {
                    // A fixed sample number is used, so descriptions for different formats can be
                    // compared side by side.
                    var exprTxt = "Fstr$(3145.21, \"" + format + "\")";

                    parsedExpression = instance.Ll.Core.LlExprParse(exprTxt, true);
                    description = instance.Ll.Core.LlExprEvaluate(parsedExpression);

                    list.Add(description);
                }
                finally
                {
                    instance.Ll.Core.LlExprFree(parsedExpression);
                }
            }
            return list;
        }

        public LlExprType GetExpressionType(IWebReportDesignerInstance instance, string content)
        {
            if (instance == null)
            {
                throw new PlatformNotSupportedException("Platform not supported by List & Label");
            }

            var parsedExpression = IntPtr.Zero;

            try
            {
                // Null content is parsed as an empty expression.
                parsedExpression = instance.Ll.Core.LlExprParse((content == null ? "" : content), true);

                return instance.Ll.Core.LlExprType(parsedExpression);
            }
            catch (Exception)
            {
                // Any failure while parsing or typing is reported as the same
                // PlatformNotSupportedException used for a null instance.
                throw new PlatformNotSupportedException("Platform not supported by List & Label");
            }
            finally
            {
                instance.Ll.Core.LlExprFree(parsedExpression);
            }
        }
    }
}
