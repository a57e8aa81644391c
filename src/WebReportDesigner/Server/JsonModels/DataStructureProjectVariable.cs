/*
 * Tree node for a project variable: name, display name, expression type and child nodes, with
 * IsLeaf starting as true; the debugger shows it as "Name : Type".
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
    public class DataStructureProjectVariable
    {
        public string Name
        {
            get; set;
        }
        public string DisplayName
        {
            get; set;
        }
        public List<DataStructureProjectVariable> Children { get; }
        public LlExprType Type
        {
            get; set;
        }
        public bool IsLeaf
        {
            get; set;
        } = true;
        /// <summary>
        /// Only DisplayName and Children are set here; Name and Type keep their defaults, and
        /// IsLeaf stays true until a caller changes it, even when children are passed.
        /// </summary>
        public DataStructureProjectVariable(string displayName, List<DataStructureProjectVariable> children)
        {
            DisplayName = displayName;
            Children = children;
        }
    }
}
