/*
 * Print progress: a page count and whether printing has finished, both given to the constructor.
 */
namespace evrilix.Reporting.Web.WebReportViewer.JsonModels;

public class PrintStateModel
{
    public PrintStateModel(int pageCount, bool finished)
    {
        PageCount = pageCount;
        Finished = finished;
    }

    public int PageCount { get; set; }
    public bool Finished { get; set; }
}
