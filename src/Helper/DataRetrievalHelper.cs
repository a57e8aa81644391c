/*
 * Builds the data the web report designer shows for the current report: tables and fields from the
 * instance's data structure tree, user constants and variables, and fax project parameters. Tables
 * load lazily. A call with an empty GUID returns only the top-level folders, with empty child
 * lists. A later call with one of those GUIDs returns that folder with its subfolders and fields.
 * Each folder returned is recorded in the instance's CurrentTables dictionary, which is how a
 * later call finds it by GUID.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using evrilix.Reporting.DataProviders;
using evrilix.Reporting.Web.WebReportDesigner.Server;
using evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels;
using evrilix.Reporting.Dom;
using System;
using System.ComponentModel;

namespace evrilix.Reporting.Web.Helper
{
    [EditorBrowsableAttribute(EditorBrowsableState.Never),System.ComponentModel.Browsable(false)]
    public static partial class DataRetrievalHelper
    {
        #region Public Methods
        /// <summary>
        /// Loads the database fields, which are defined in the established project file, recursively in all hierarchy levels of all data sources.
        /// </summary>
        /// <param name="clientInstance">Object that contains properties of the client instance of the report</param>
        /// <param name="currentGuid">Guid of the evaluated table or evaluated folder</param>
        /// <returns>List<DataStructureFieldItem></returns>
        public static List<DataStructureFieldItem> GetDelayedFieldsFromProject(IWebReportDesignerInstance clientInstance, string currentGuid)
        {
            List<DataStructureFieldItem> levels = new List<DataStructureFieldItem>();

            DataStructureTree tree = clientInstance.CurrentTree;

            int languageId;
            // The company LCID is used only when designer languages are configured; otherwise 0 is
            // passed to every GetItemDisplayName call below.
            if (clientInstance.Ll.DesignerWorkspace.DesignerLanguages.LCIDs.Count != 0)
                languageId = (int)clientInstance.Ll.Core.LlGetOption(LlOption.CompanyLcid);
            else
                languageId = 0;

            // Start of recursion: Only the tables of all data sources and without the opened tables will be appended
            if (string.IsNullOrEmpty(currentGuid))
            {
                // The top-level entries get empty Children and Relations lists. They are filled
                // only when the client asks for that folder's GUID in a later call.
                ReadOnlyCollection<DataStructureTreeFolder> folders = tree.GetFolders();
                foreach (DataStructureTreeFolder folder in folders)
                {
                    List<DataStructureField> fields = new List<DataStructureField>();
                    List<DataStructureFieldItem> children = new List<DataStructureFieldItem>();

                    string tableDisplayName = clientInstance.Ll.Dictionary.Tables.GetItemDisplayName(folder.Name, true, languageId);
                    DataStructureFieldItem dsTable = new DataStructureFieldItem(folder.Name, tableDisplayName, folder.Guid, children, fields);

                    levels.Add(dsTable);
                    // Registering the folder here is what lets a later call, given this GUID, find
                    // and expand it.
                    clientInstance.CurrentTables.Add(folder.Guid, folder);
                }      
            }
            // Recursion: if the evaluated table contains folders and fields
            else if(clientInstance.CurrentTables.TryGetValue(System.Guid.Parse(currentGuid), out DataStructureTreeFolder folderToLoad))
            {
                // This branch runs only when currentGuid parses and names a registered folder. An
                // unregistered GUID returns an empty list, and a malformed one makes Guid.Parse
                // throw FormatException.
                List<DataStructureField> fields = new List<DataStructureField>();
                List<DataStructureFieldItem> children = new List<DataStructureFieldItem>();

                string tableDisplayName = clientInstance.Ll.Dictionary.Tables.GetItemDisplayName(folderToLoad.Name, true, languageId);
                DataStructureFieldItem dsTable = new DataStructureFieldItem(folderToLoad.Name, tableDisplayName, folderToLoad.Guid, children, fields);
                // In this branch levels holds only this entry, so levels[0] below always refers to
                // it.
                levels.Add(dsTable);

                ReadOnlyCollection<DataStructureTreeFolder> subFolders = tree.GetFolders(folderToLoad);
                foreach (DataStructureTreeFolder subFolder in subFolders)
                {
                    List<DataStructureField> subFields = new List<DataStructureField>();
                    List<DataStructureFieldItem> subChildren = new List<DataStructureFieldItem>();

                    string subTableDisplayName = clientInstance.Ll.Dictionary.Tables.GetItemDisplayName(subFolder.Name, true, languageId);
                    DataStructureFieldItem dsSubTable = new DataStructureFieldItem(subFolder.Name, subTableDisplayName, subFolder.Guid, subChildren, subFields);
                    // Subfolders go into Relations, not Children. Each is registered so that a
                    // further call can expand it one level deeper.
                    levels[0].Relations.Add(dsSubTable);
                    clientInstance.CurrentTables.Add(subFolder.Guid, subFolder);
                }

                ReadOnlyCollection<DataStructureTreeLeaf> fieldsCollection = tree.GetLeaves(folderToLoad);
                foreach (DataStructureTreeLeaf field in fieldsCollection)
                {
                    DataStructureField dsField = new DataStructureField();
                    // The display name is looked up in the Identifiers dictionary by the leaf's
                    // Label. ColumnName is derived from the leaf's DisplayName instead.
                    dsField.DisplayName = clientInstance.Ll.Dictionary.Identifiers.GetItemDisplayName(field.Label, true, languageId);
                    dsField.Type = ConvertToLlExprType(field.FieldType);
                    dsField.ColumnName = clientInstance.Ll.Core.LlUtilsIDFromOrgID(field.DisplayName);
                    levels[0].Children.Add(dsField);
                }
            }
            

            return levels;
        }

        /// <summary>
        /// Returns a list with all variables.
        /// </summary>
        public static List<DataStructureVariable> GetVariablesFromProject(IWebReportDesignerInstance clientInstance)
        {
            // The order matters: constants are read first, then the scheme fill-mode entries are
            // removed, then variables are appended. The removal therefore only ever sees what the
            // constant enumeration produced.
            List<DataStructureVariable> variables = new List<DataStructureVariable>();
            nint enumHandle;

            #region Constants
            // Reading all constants
            enumHandle = clientInstance.Ll.Core.LlEnumGetFirstConstant(LlFieldType.User);
            GetVariables(clientInstance.Ll, enumHandle, variables);
            #endregion

            RemoveSchemeBackgroundFillModes(variables);

            #region Variables
            // Reading all variables
            enumHandle = clientInstance.Ll.Core.LlEnumGetFirstVar(LlFieldType.User);
            GetVariables(clientInstance.Ll, enumHandle, variables);
            #endregion

            return variables;
        }

        private static void RemoveSchemeBackgroundFillModes(List<DataStructureVariable> variables)
        {
            // Returning early on an empty list keeps the variables[0] access below from throwing.
            if (variables.Count == 0)
                return;

            // Only the first top-level entry's direct children are searched. If none is displayed
            // as "Scheme", schemeVar is null and nothing is removed.
            DataStructureVariable schemeVar = variables[0].Children.FirstOrDefault(child => child.DisplayName == "Scheme");

            schemeVar?.Children.RemoveAll(variable => variable.Name == "LL.Scheme.BackgroundFillMode");
        }

        /// <summary>
        /// Returns a list with all project variables.
        /// </summary>
        public static List<DataStructureProjectVariable> GetProjectVariablesFromProject(IWebReportDesignerInstance clientInstance)
        {
            List<DataStructureProjectVariable> projectVariables = new List<DataStructureProjectVariable>();

            // The list always returns exactly one group node, even when no fax parameters exist.
            // Its Name takes the DisplayName the constructor set.
            DataStructureProjectVariable projectVariable = new DataStructureProjectVariable("@LLFAX",new List<DataStructureProjectVariable>());
            projectVariable.IsLeaf = false;
            projectVariable.Name = projectVariable.DisplayName;
            projectVariables.Add(projectVariable);

            CollectionProjectParameters projectParameters = clientInstance.CurrentProject.ProjectParameters;

            foreach(ProjectParameter param in projectParameters)
            {
                string paramName = param.Name;
                // The match is a case-sensitive substring test, so "FAX" may appear anywhere in
                // the name. For "LL.FAX.RecipName" the last dot segment, "RecipName", becomes the
                // child's display name.
                if (paramName.Contains("FAX"))
                {
                    var splitted = paramName.Split('.');
                    var faxName = splitted[splitted.Length - 1];

                    DataStructureProjectVariable faxVariable = new DataStructureProjectVariable(faxName, new List<DataStructureProjectVariable>())
                    {
                        IsLeaf = true
                    };

                    // The child is attached before its expression is parsed. If parsing or typing
                    // throws, the exception leaves the method and the child stays without Name or
                    // Type.
                    projectVariable.Children.Add(faxVariable);

                    // Compile expression to determine the type of the variable
                    System.IntPtr expr = System.IntPtr.Zero;
                    try
                    {
                        expr = clientInstance.Ll.Core.LlExprParse(param.Contents, false);
                        var fieldType = clientInstance.Ll.Core.LlExprType(expr);

                        // If the group's DisplayName is "@LLFAX", the child's Name becomes
                        // "@LLFAX.RecipName".
                        string name = string.Join(".", projectVariable.DisplayName, faxName);
                        faxVariable.Name = name;
                        faxVariable.Type = fieldType;
                    }
                    finally
                    {
                        // The finally block releases the parsed expression even when LlExprType
                        // throws. Because expr starts as IntPtr.Zero, a failed parse leads to
                        // LlExprFree being called with zero.
                        clientInstance.Ll.Core.LlExprFree(expr);
                    }
                }
            }
            return projectVariables;
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// Appends to a group an another group or a variable and returns it.
        /// </summary>
        private static DataStructureVariable AppendVariable(DataStructureVariable newVar, DataStructureVariable currentVar, bool variableExists)
        {
            // Only direct children are compared, by DisplayName. A match returns the existing
            // child so that a caller can descend into an already present group instead of
            // duplicating it.
            foreach (var child in currentVar.Children)
            {
                if (child.DisplayName == newVar.DisplayName)
                {
                    variableExists = true;
                    currentVar = child;
                    break;
                }
            }
            // On no match, newVar is attached, the parent is marked as a group, and newVar is
            // returned as the new current node. If the caller passes variableExists as true and
            // nothing matches, nothing is added and currentVar comes back unchanged.
            if (variableExists == false)
            {
                currentVar.Children.Add(newVar);
                currentVar.IsLeaf = false;

                currentVar = newVar;
            }
            return currentVar;
        }

        /// <summary>
        /// Converts the LL type of the field into the general LL type.
        /// </summary>
        /// <param name="fieldType">The LL type of the field.</param>
        private static LlExprType ConvertToLlExprType(LlFieldType fieldType)
        {
            // The enum member name is tested in this order, and the first substring hit wins. For
            // example, a name containing both "Numeric" and "Date" maps to Numeric. Any name
            // matching none of the tests maps to String.
            if (fieldType.ToString().Contains("Numeric"))
                return LlExprType.Numeric;
            if (fieldType.ToString().Contains("Boolean"))
                return LlExprType.Boolean;
            if (fieldType.ToString().Contains("Drawing"))
                return LlExprType.Drawing;
            if (fieldType.ToString().Contains("Barcode"))
                return LlExprType.Barcode;
            if (fieldType.ToString().Contains("Date"))
                return LlExprType.Date;
            return LlExprType.String;
        }

        public static ITableRelation GetAllFittingRelations(IDataProvider provider, string parentTableName, string childTableName)
        {
            // A null Relations collection yields null, the same as finding no match.
            if (provider.Relations == null)
                return null;

            foreach (ITableRelation item in provider.Relations)
            {
                // Both names are compared with exact, case-sensitive equality, and only the first
                // matching relation is returned.
                if(item.ParentTableName == parentTableName && item.ChildTableName == childTableName)
                {
                    return item;
                }
            }
            return null;
        }
        #endregion
    }
}
