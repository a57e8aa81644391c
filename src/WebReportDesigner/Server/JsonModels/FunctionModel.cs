/*
 * Describes an expression function: its name, its FunctionInfo from the reporting DOM and a list
 * of strings for its parameters.
 */
using System.Collections.Generic;
using System.ComponentModel;
using evrilix.Reporting.Dom;

namespace evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    [Browsable(false)]
    public class FunctionModel
    {
        public string FunctionName { get; set; }

        public FunctionInfo FunctionInfo { get; set; }

        /// <summary>
        /// ParametersInfo is get-only and holds the list passed in, so the list can be edited in
        /// place but not replaced.
        /// </summary>
        public List<string> ParametersInfo { get; }

        public FunctionModel(string name, FunctionInfo info, List<string> parametersInfo)
        {
            FunctionName = name;
            FunctionInfo = info;
            ParametersInfo = parametersInfo;
        }
    }
}
