/*
 * Adds a new drawing object to the current project, copies the requested position onto it and
 * binds its source to a variable. The variable name is taken from the first entry of the request's
 * contents, which must therefore hold at least one entry.
 */
using evrilix.Reporting.Dom;
using evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels;

namespace evrilix.Reporting.Web.WebReportDesigner.Server.Services
{
    /// <summary>
    /// Service for interacting with the project.
    /// </summary>
    internal class DrawingObjectService : IDrawingObjectService
    {
        #region Interface Implementation
        /// <inheritdoc />
        public ObjectDrawing CreateNewDrawingObjectFromDataStructure(IWebReportDesignerInstance instance, CreateObjectFromDataStructureModel newDrawingObjectInfo)
        {
            if (instance == null)
            {
                return null;
            }

            //new object ObjectDrawing
            var drawingItem = instance.CurrentProject.Objects.AddNewDrawing();
            // The four position values are copied as given, with no conversion or bounds check.
            drawingItem.Position.Left = newDrawingObjectInfo.position.Left;
            drawingItem.Position.Top = newDrawingObjectInfo.position.Top;
            drawingItem.Position.Width = newDrawingObjectInfo.position.Width;
            drawingItem.Position.Height = newDrawingObjectInfo.position.Height;
            drawingItem.Source.Mode = "2"; // Variable
            drawingItem.Source.Variable = newDrawingObjectInfo.contents[0]; // Variable name, i.e. intext.image13

            return drawingItem;
        }
        #endregion
    }
}
