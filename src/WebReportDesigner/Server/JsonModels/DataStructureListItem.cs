/*
 * Gathers the fields, variables and project variables of a data structure into one model, each
 * list stored as passed.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    [Browsable(false)]
    public class DataStructureListItem
    {
        public DataStructureListItem(List<DataStructureFieldItem> fields,
                        List<DataStructureVariable> variables,
                        List<DataStructureProjectVariable> projectVariables)
        {
            Fields = fields;
            Variables = variables;
            ProjectVariables = projectVariables;
        }

        /// <summary>
        /// The fields-only constructor leaves Variables and ProjectVariables null, so consumers
        /// must be ready for null here rather than empty lists.
        /// </summary>
        public DataStructureListItem(List<DataStructureFieldItem> fields)
        {
            Fields = fields;
        }

        public List<DataStructureFieldItem> Fields { get; }
        public List<DataStructureVariable> Variables { get; }
        public List<DataStructureProjectVariable> ProjectVariables { get; }
    }
}
