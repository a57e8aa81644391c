/*
 * Reports an expression error with the offending contents, the error text and a hierarchy path
 * given as strings.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    [Browsable(false)]
    public class FileExpressionErrorModel
    {
        string[] _hierarchy;

        /// <summary>
        /// Hierarchy exposes the stored array as an IReadOnlyCollection without copying, so it
        /// reflects later changes the caller makes to the array and is null if null was passed.
        /// </summary>
        public IReadOnlyCollection<string> Hierarchy 
        { 
            get => _hierarchy;
        }

        public FileExpressionErrorModel(string contents, string errorText, string[] hierarchy)
        {
            Contents = contents;
            ErrorText = errorText;
            _hierarchy = hierarchy;
        }

        public string Contents { get; private set; }
        public string ErrorText { get; private set; }
    }
}
