/*
 * Adds starter objects for label, list and card projects to the current project's object list,
 * then returns a light snapshot of every object in that list, not only the new ones. The label and
 * card methods follow the same path: read the paper size, optionally add a title text with a line
 * under it, then fill the remaining vertical band with a grid of text objects. The list method
 * adds an optional title, which can be limited to a first-page layer, then a report container
 * below it and an optional page-number text. All positions are fractions of the paper width and
 * height, written back as strings.
 */
using evrilix.Reporting.Dom;
using evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels;
using evrilix.Reporting.Web.WebReportDesigner.Server.Services.Interfaces;

namespace evrilix.Reporting.Web.WebReportDesigner.Server.Services;

/// <summary>
/// Service that contains all business logic regarding newly created application-level objects
/// automatically or via the wizard. Those include objects like title, headline, text objects ...
/// </summary>
/// <see cref="IProjectAssistantService"/>
internal class ProjectAssistantService : IProjectAssistantService
{
    /// <summary>
    /// Create new automatically created label objects from the wizard all in one url call
    /// </summary>
    /// <param name="instance"></param>
    /// <param name="createStartUpLabelObjectsModel"></param>
    /// <returns></returns>
    public IReadOnlyCollection<PrefetchedObjectModel>? CreateNewLabelObjects(IWebReportDesignerInstance? instance, CreateStartUpLabelObjects createStartUpLabelObjectsModel)
    {
        if (instance == null) return null;

        List<PrefetchedObjectModel> prefetchedObjects = new List<PrefetchedObjectModel>();

        var objects = instance.CurrentProject.Objects;
        // Label projects take their size from the first region's Layout (XSize/YSize), while the
        // list and card methods read the first region's Paper extent.
        var paper = instance.CurrentProject.Regions[0].Layout;

        // int.Parse throws FormatException unless both size strings are plain integers, so
        // fractional sizes stop the whole call before any object is added.
        var width = int.Parse(paper.XSize);
        var height = int.Parse(paper.YSize);
        // The grid band defaults to 5%–95% of the height; a title moves its top edge down.
        var offsetTop = height * 0.05;
        var offsetBottom = height * 0.95;

        

        if (createStartUpLabelObjectsModel.CreateTitle)
        {
            var obj = objects.AddNewText();
            var paragraph = obj.Paragraphs.AddNew();
            try
            {
                // The loaded text is wrapped in quotes so that Contents holds a string-literal
                // expression; if loading fails, an empty literal is stored instead.
                paragraph.Contents = "\"" + instance.Ll.Core.LoadString(35051) + "\"";
            }
            catch (LL_Expression_Exception)
            {
                paragraph.Contents = "\"\"";
            }

            paragraph.Font.Default = "False";
            paragraph.Font.Size = "5";
            paragraph.Font.FaceName = "Null()";
            obj.Position.Left = (width * .05).ToString();
            obj.Position.Width = (width * .9).ToString();
            obj.Position.Top = (height * .03).ToString();
            obj.Position.Height = (height * .07).ToString();

            // The line sits at 11%–13% of the height, just below the title's 3%–10% band.
            var line = objects.AddNewLine();
            line.Position.Left = (width * .05).ToString();
            line.Position.Width = (width * .9).ToString();
            line.Position.Top = (height * .11).ToString();
            line.Position.Height = (height * .02).ToString();
            line.Width = "200";
            line.LineDirection = "2";

            // The grid starts at 14%, below the title and line, so the two never overlap.
            offsetTop = height * .14;
        }

        // Both counts are capped at 10; with zero or a negative count the loops below add nothing.
        var rows = createStartUpLabelObjectsModel.LabelsPerColumn > 10 ? 10 : createStartUpLabelObjectsModel.LabelsPerColumn;
        var cols = createStartUpLabelObjectsModel.LabelsPerRow > 10 ? 10 : createStartUpLabelObjectsModel.LabelsPerRow;

        // The rows count divides the width and the cols count divides the height. For example,
        // width 200000 and rows 4 give (200000 × 0.9) / 4 = 45000 per label.
        var labelWidth = (width * .9) / rows;
        var labelHeight = (offsetBottom - offsetTop) / cols;


        // i steps horizontally and j steps vertically. With the numbers above, i = 2 gives Left =
        // 10000 + 2 × 45000 = 100000.
        for (var i = 0; i < rows; i++)
        {
            for (var j = 0; j < cols; j++)
            {
                var obj = objects.AddNewText();
                var paragraph = obj.Paragraphs.AddNew();
                try
                {
                    paragraph.Contents = "\"" + instance.Ll.Core.LoadString(35050) + "\"";
                }
                catch (LL_Expression_Exception)
                {
                    paragraph.Contents = "\"\"";
                }

                paragraph.Font.Default = "False";
                paragraph.Font.Size = "10";
                obj.Position.Left = (width * .05 + i * labelWidth).ToString();
                obj.Position.Width = labelWidth.ToString();
                // Without a title and with height 100000 and cols 3, the band is 90000 high, so
                // labelHeight = 30000 and j = 1 sits at Top 35000.
                obj.Position.Top = (offsetTop + j * labelHeight).ToString();
                obj.Position.Height = labelHeight.ToString();
            }
        }

        // The loop walks the whole object list, so objects that existed before this call are
        // returned as well. Position is passed as the object's own value rather than being
        // rebuilt.
        foreach (var o in objects)
        {
            // use everything we should need. Could be changed upon feedback...
            prefetchedObjects.Add(new PrefetchedObjectModel()
            {
                InternalId = o.InternalId, InternalObjectType = o.InternalObjectType,
                ObjectTypeForPropertyGrid = o.ObjectTypeForPropertyGrid, Position = o.Position, LayerId = o.LayerId

            });
        }

        return prefetchedObjects;
    }

    /// <summary>
    /// Create new automatically created list objects from the wizard all in one url call
    /// </summary>
    /// <param name="instance"></param>
    /// <param name="createStartUpListObjectsModel"></param>
    /// <returns></returns>
    public IReadOnlyCollection<PrefetchedObjectModel>? CreateNewListObjects(IWebReportDesignerInstance? instance, CreateStartUpListObjects createStartUpListObjectsModel)
    {
        if (instance == null) return null;

        List<PrefetchedObjectModel> prefetchedObjects = new List<PrefetchedObjectModel>();

        var objects = instance.CurrentProject.Objects; 

        var paper = instance.CurrentProject.Regions[0].Paper;

        var width = int.Parse(paper.Extent.Horizontal);
        var height = int.Parse(paper.Extent.Vertical);
        var offsetTop = height * 0.05;

        ObjectText? firstPageTitleObject = null;

        // The variable stays null when no title is requested; the link step below depends on that.
        if (createStartUpListObjectsModel.CreateTitle != EnumCreateTitleInListProject.None)
        {
            firstPageTitleObject = objects.AddNewText();
            var paragraph = firstPageTitleObject.Paragraphs.AddNew();
            try
            {
                paragraph.Contents = "\"" + instance.Ll.Core.LoadString(35049) + "\"";
            }
            catch (LL_Expression_Exception)
            {
                paragraph.Contents = "\"\"";
            }

            paragraph.Font.Default = "False";
            paragraph.Font.Size = "24";
            paragraph.Font.Bold = "True";
            firstPageTitleObject.Position.Left = (width * .05).ToString();
            firstPageTitleObject.Position.Width = (width * .9).ToString();
            firstPageTitleObject.Position.Top = (offsetTop).ToString();
            firstPageTitleObject.Position.Height = (height * .1).ToString();

            // The title covers 5%–15% of the height, so the container starts at 15%.
            offsetTop = height * .15;

            if (createStartUpListObjectsModel.CreateTitle == EnumCreateTitleInListProject.OnlyOnFirstPage)
            {
                // Layers.First throws InvalidOperationException when no layer has exactly the
                // condition "Page() = 1". Both caught exceptions leave the title on its default
                // layer.
                try
                {
                    // set layer to first page only
                    var layer = instance.CurrentProject.Layers.First(x => x.Condition == "Page() = 1");

                    firstPageTitleObject.LayerId = int.Parse(layer.LayerId);
                }
                catch (ArgumentNullException)
                {
                    // we don't really care if conditional title on first page
                    // is not existent
                }
                catch (InvalidOperationException)
                {
                }
            }
            
        }


        // create report container and link to title, if title is only on first page
        var report = objects.AddNewReportContainer();
        report.Position.Left = (width * .05).ToString();
        report.Position.Width = (width * .9).ToString();
        report.Position.Top = offsetTop.ToString();
        // The container fills the space down to 95%. For example, height 100000 with a title gives
        // 95000 − 15000 = 80000, and a page number takes 7000 more, leaving 73000.
        var valueHeight = height * .95 - offsetTop;

        if (createStartUpListObjectsModel.CreatePageNumber)
            valueHeight -= height * .07;

        report.Position.Height = valueHeight.ToString();
        // The link is made only when the title exists and is limited to the first page.
        if (createStartUpListObjectsModel.CreateTitle == EnumCreateTitleInListProject.OnlyOnFirstPage && firstPageTitleObject != null)
        {
            report.LinkTo(firstPageTitleObject);
            report.LinkMode = 8224;
        }
            

        // create page number object
        if (createStartUpListObjectsModel.CreatePageNumber)
        {
            // The variable is reused for the page-number text. This only works because the link
            // above has already been made; moving this block earlier would link the container to
            // the page number.
            firstPageTitleObject = objects.AddNewText();
            firstPageTitleObject.Position.Left = (width * .3).ToString();
            firstPageTitleObject.Position.Width = (width * .4).ToString();
            firstPageTitleObject.Position.Top = (height * .94).ToString();
            firstPageTitleObject.Position.Height = (height * .03).ToString();
            var paragraph = firstPageTitleObject.Paragraphs.AddNew();
            try
            {
                // This text is used without surrounding quotes. Because Alignment is set inside
                // the same try, a failed load leaves both Contents and Alignment unset.
                paragraph.Contents = instance.Ll.Core.LoadString(35052);
                paragraph.Alignment = "1";
            }
            catch (LL_Expression_Exception)
            {
            }
        }


        // As in the label method, every object in the project is returned, not only the ones added
        // here.
        foreach (var o in objects)
        {
            // use everything we should need. Could be changed upon feedback...
            prefetchedObjects.Add(new PrefetchedObjectModel()
            {
                InternalId = o.InternalId,
                InternalObjectType = o.InternalObjectType,
                ObjectTypeForPropertyGrid = o.ObjectTypeForPropertyGrid,
                Position = o.Position,
                LayerId = o.LayerId
            });
        }

        return prefetchedObjects;
    }

    /// <summary>
    /// Create new automatically created text objects from the wizard all in one url call
    /// </summary>
    /// <param name="instance"></param>
    /// <param name="createStartUpCardObjectsModel"></param>
    /// <returns></returns>
    public IReadOnlyCollection<PrefetchedObjectModel>? CreateNewCardObjects(IWebReportDesignerInstance? instance, CreateStartUpCardObjects createStartUpCardObjectsModel)
    {
        if (instance == null) return null;

        List<PrefetchedObjectModel> prefetchedObjects = new List<PrefetchedObjectModel>();

        var objects = instance.CurrentProject.Objects;
        // Unlike the label method, the size comes from the Paper extent, but the layout steps
        // after this match the label method.
        var paper = instance.CurrentProject.Regions[0].Paper;

        var width = int.Parse(paper.Extent.Horizontal);
        var height = int.Parse(paper.Extent.Vertical);
        var offsetTop = height * 0.05;
        var offsetBottom = height * 0.95;



        // The title block matches the label title: text at 3%–10%, a line at 11%–13%, and the grid
        // starting at 14%.
        if (createStartUpCardObjectsModel.CreateTitle)
        {
            var obj = objects.AddNewText();
            var paragraph = obj.Paragraphs.AddNew();
            try
            {
                paragraph.Contents = "\"" + instance.Ll.Core.LoadString(35051) + "\"";
            }
            catch (LL_Expression_Exception)
            {
                paragraph.Contents = "\"\"";
            }

            paragraph.Font.Default = "False";
            paragraph.Font.Size = "5";
            paragraph.Font.FaceName = "Null()";
            obj.Position.Left = (width * .05).ToString();
            obj.Position.Width = (width * .9).ToString();
            obj.Position.Top = (height * .03).ToString();
            obj.Position.Height = (height * .07).ToString();

            var line = objects.AddNewLine();
            line.Position.Left = (width * .05).ToString();
            line.Position.Width = (width * .9).ToString();
            line.Position.Top = (height * .11).ToString();
            line.Position.Height = (height * .02).ToString();
            line.Width = "200";
            line.LineDirection = "2";

            offsetTop = height * .14;
        }

        // ObjectsPerColumn sets how many columns divide the width and ObjectsPerRow how many rows
        // divide the height, each capped at 10.
        var rows = createStartUpCardObjectsModel.ObjectsPerColumn > 10 ? 10 : createStartUpCardObjectsModel.ObjectsPerColumn;
        var cols = createStartUpCardObjectsModel.ObjectsPerRow > 10 ? 10 : createStartUpCardObjectsModel.ObjectsPerRow;

        var labelWidth = (width * .9) / rows;
        var labelHeight = (offsetBottom - offsetTop) / cols;


        for (var i = 0; i < rows; i++)
        {
            for (var j = 0; j < cols; j++)
            {
                var obj = objects.AddNewText();
                var paragraph = obj.Paragraphs.AddNew();
                try
                {
                    // Only the string id differs from the label grid; a load failure again leaves
                    // an empty literal.
                    paragraph.Contents = "\"" + instance.Ll.Core.LoadString(35086) + "\"";
                }
                catch (LL_Expression_Exception)
                {
                    paragraph.Contents = "\"\"";
                }

                paragraph.Font.Default = "False";
                paragraph.Font.Size = "10";
                obj.Position.Left = (width * .05 + i * labelWidth).ToString();
                obj.Position.Width = labelWidth.ToString();
                obj.Position.Top = (offsetTop + j * labelHeight).ToString();
                obj.Position.Height = labelHeight.ToString();
            }
        }

        // The snapshot again covers the whole project object list, including objects that existed
        // before this call.
        foreach (var o in objects)
        {
            // use everything we should need. Could be changed upon feedback...
            prefetchedObjects.Add(new PrefetchedObjectModel()
            {
                InternalId = o.InternalId,
                InternalObjectType = o.InternalObjectType,
                ObjectTypeForPropertyGrid = o.ObjectTypeForPropertyGrid,
                Position = o.Position,
                LayerId = o.LayerId
            });
        }

        return prefetchedObjects;
    }
}
