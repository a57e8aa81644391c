/*
 * A Stack that also carries an integer drill-down level.
 */
namespace evrilix.Reporting.Web.WebReportViewer;

class ViewerStack<T> : Stack<T>
{
    internal int DrillDownLevel;
}
