/*
 * Creates chart objects for a designer instance's current project and switches the chart type of
 * an existing chart. CreateNewChart maps the creation type to a pie chart or a clustered
 * horizontal bar chart, copies the given rectangle and assigns the first visible layer.
 * UpdateChartEngine finds the chart either among the top-level objects or, for table field charts,
 * inside report containers. It then adjusts that chart's definition for the new type and returns
 * the item it found.
 */
using evrilix.Reporting.Dom;
using evrilix.Reporting.Web.WebReportDesigner.Server.Enums;
using evrilix.Reporting.Web.WebReportDesigner.Server.Helper;
using evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels;

namespace evrilix.Reporting.Web.WebReportDesigner.Server.Services
{
    internal class ChartService : IChartService
    {
        public ObjectBase CreateNewChart(IWebReportDesignerInstance instance, EnumChartCreationType chartCreationType, PropertyRect rectValue)
        {
            if (instance == null)
            {
                return null;
            }

            // Stays null for any creation type other than the two handled below, so the method
            // returns null without touching position or layer.
            ObjectBase newChartObject = null;

            // Checks the incoming chart creation type and converts the incoming Json data with dimensions
            switch (chartCreationType)
            {
                case EnumChartCreationType.CircleDonut:
                    newChartObject = new ObjectChart(LlChartType.PieChart, instance.CurrentProject.Objects);
                    break;
                case EnumChartCreationType.BarRibbon:
                    newChartObject = new ObjectChart(LlChartType.BarChartHorizontalClustered, instance.CurrentProject.Objects);
                    break;
            }

            if (newChartObject != null)
            {
                // Apply chart position boundaries.
                newChartObject.Position.Left = rectValue.Left;
                newChartObject.Position.Top = rectValue.Top;
                newChartObject.Position.Width = rectValue.Width;
                newChartObject.Position.Height = rectValue.Height;

                // The new chart object is placed on the first visible layer.
                foreach (var layer in instance.CurrentProject.Layers)
                {
                    // Visibility is compared as the string "1"; if no layer matches, LayerId keeps
                    // the value the constructor gave it.
                    if (layer.Visible == "1")
                    {
                        // int.Parse throws a FormatException when the layer ID is not numeric
                        // text.
                        newChartObject.LayerId = int.Parse(layer.LayerId);
                        break;
                    }
                }
            }

            return newChartObject;
        }

        public DomItem UpdateChartEngine(IWebReportDesignerInstance instance, string chartId, bool isTableField, LlChartType chartType)
        {
            if (instance == null)
            {
                return null;
            }

            // Updates the chart styles and objects
            DomItem existingChart = null;
            var objects = instance.CurrentProject.Objects;
            foreach (var obj in objects)
            {
                // The exact type comparison means a subclass of ObjectChart would not match here.
                if (!isTableField && obj.GetType() == typeof(ObjectChart) && obj.InternalId == chartId)
                {
                    existingChart = obj;
                    break;
                }
                // Finds the table field chart object recursively through the table field data sources hierarchy.
                else if (obj.GetType() == typeof(ObjectReportContainer) & isTableField)
                {
                    // Each report container is searched in turn; one without the ID yields null
                    // and the loop moves on to the next object.
                    existingChart = ObjectListIterator.FindDomItemInObject(obj, chartId, typeof(EnumPropertiesToIterateForSubItem));
                    if (existingChart != null)
                    {
                        break;
                    }
                }
            }

            if (existingChart != null)
            {
                // The found item may be a top-level chart, a table field chart or a sub item
                // chart, each with its own Definition, so the casts are tried in that order; an
                // item of any other type is returned unchanged.
                var objectChart = existingChart as ObjectChart;
                if (objectChart != null)
                {
                    evrilix.Reporting.Dom.Helper.AdjustChartDefinitionSettings(chartType, objectChart.Definition);
                }
                else
                {
                    var tableFieldChart = existingChart as TableFieldChart;
                    if (tableFieldChart != null)
                    {
                        evrilix.Reporting.Dom.Helper.AdjustChartDefinitionSettings(chartType, tableFieldChart.Definition);
                    }
                    else
                    {
                        var subItemChart = existingChart as SubItemChart;
                        if (subItemChart != null)
                        {
                            evrilix.Reporting.Dom.Helper.AdjustChartDefinitionSettings(chartType, subItemChart.Definition);
                        }
                    }
                }
            }

            // Null when no item matched the chart ID.
            return existingChart;
        }
    }
}
