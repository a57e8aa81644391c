/*
 * Tree node for a variable with the same shape as DataStructureProjectVariable: display name,
 * name, expression type, child nodes and an IsLeaf flag that starts as true.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using evrilix.Reporting.Dom;

namespace evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    [Browsable(false)]
    [DebuggerDisplay("{Name} : {Type} ")]
    public class DataStructureVariable
    {
        public string DisplayName
        {
            get; set;
        }

        public string Name
        {
            get; set;
        }
        public List<DataStructureVariable> Children { get; }
        public LlExprType Type
        {
            get; set;
        }
        public bool IsLeaf
        {
            get; set;
        } = true;
        /// <summary>
        /// Only DisplayName and Children are set; Children is the caller's own list, and IsLeaf is
        /// not derived from whether that list has entries.
        /// </summary>
        public DataStructureVariable(string displayName, List<DataStructureVariable> children)
        {
            DisplayName = displayName;
            Children = children;
        }
    }
}
