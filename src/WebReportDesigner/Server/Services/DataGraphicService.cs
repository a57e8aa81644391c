using System.Collections.Generic;
using evrilix.Reporting.Dom;
using evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels;
using evrilix.Reporting.Web.WebReportDesigner.Server.Services.Interfaces;

namespace evrilix.Reporting.Web.WebReportDesigner.Server.Services
{
    /// <summary>
    /// Implementation for Interface <see cref="IDataGraphicService"/>, which is used in WebReportDesigner with "Dependency Injection"
    /// </summary>
    public class DataGraphicService : IDataGraphicService
    {
        /// <summary>
        /// Adds a new IconRangeItem to the correct data graphic
        /// </summary>
        /// <param name="instance">the webreportdesigner instance</param>
        /// <param name="dataGraphicId">the id of the corresponding webreport designer instance</param>
        /// <returns>the default</returns>
        public ObjectDataGraphic AddIconRangeItem(IWebReportDesignerInstance instance, string dataGraphicId)
        {
            if (instance == null)
            {
                return null;
            }
            CollectionObjectBases objects = instance.CurrentProject.Objects;
            foreach (ObjectBase item in objects)
            {
                if (item.InternalId == dataGraphicId)
                {
                    // Only ObjectDataGraphic objects are handled; an object with the right id but
                    // another type is skipped and the search goes on.
                    if (item is ObjectDataGraphic dataGraphic)
                    {
                        // Constructing IconRangeItem with the list is the whole add step; the null
                        // test after new can never fail, so a matching data graphic is always
                        // returned.
                        if (new IconRangeItem(dataGraphic.Definition.Icon.IconRanges.List) != null)
                        {
                            return dataGraphic;
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// removes an icon range item from the icon range item of the corresponding data graphic
        /// </summary>
        /// <param name="instance">the webreportdesigner instance</param>
        /// <param name="dataGraphicId">the id of the corresponding data graphic object</param>
        /// <param name="iconRangeItemId">the id of the corresponding icon range item</param>
        /// <returns>the data graphic object</returns>
        public ObjectDataGraphic RemoveIconRangeItem(IWebReportDesignerInstance instance, string dataGraphicId, string iconRangeItemId)
        {
            if (instance == null)
            {
                return null;
            }

            CollectionObjectBases objects = instance.CurrentProject.Objects;
            foreach (ObjectBase item in objects)
            {
                if (item.InternalId == dataGraphicId)
                {
                    if (item is ObjectDataGraphic dataGraphic)
                    {
                        // Find IiconRangeItem
                        IconRangeItem itemToDelete = null;
                        // The loop does not stop at the first hit, so when ids repeat, the last
                        // matching range item is the one removed.
                        foreach (IconRangeItem iconRangeItem in dataGraphic.Definition.Icon.IconRanges.List)
                        {
                            if (iconRangeItem.InternalId == iconRangeItemId)
                            {
                                itemToDelete = iconRangeItem;
                            }
                        }

                        // remove item
                        if (itemToDelete != null)
                        {
                            dataGraphic.Definition.Icon.IconRanges.List.RemoveDomItem(itemToDelete);
                        }

                        // The data graphic is returned even when no range item matched, so a
                        // non-null result does not prove anything was removed.
                        return dataGraphic;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Adds a new ColorRangeItem to the correct data graphic
        /// </summary>
        /// <param name="instance">the webreportdesigner instance</param>
        /// <param name="dataGraphicId">the id of the corresponding webreport designer instance</param>
        /// <returns>the default</returns>
        public ObjectDataGraphic AddColorRangeItem(IWebReportDesignerInstance instance, string dataGraphicId)
        {
            if (instance == null)
            {
                return null;
            }

            CollectionObjectBases objects = instance.CurrentProject.Objects;
            foreach (ObjectBase item in objects)
            {
                if (item.InternalId == dataGraphicId)
                {
                    if (item is ObjectDataGraphic dataGraphic)
                    {
                        // As with icon ranges, the constructor does the adding, and this branch
                        // always returns the data graphic.
                        if (new ColorRangeItem(dataGraphic.Definition.Bar.ColorRanges.List) != null)
                        {
                            return dataGraphic;
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// removes an color range item to the color range item of the corresponding data graphic
        /// </summary>
        /// <param name="instance">the webreportdesigner instance</param>
        /// <param name="dataGraphicId">the id of the corresponding data graphic object</param>
        /// <param name="colorRangeItemId">the id of the corresponding color range item</param>
        /// <returns>the data graphic object</returns>
        public ObjectDataGraphic RemoveColorRangeItem(IWebReportDesignerInstance instance, string dataGraphicId, string colorRangeItemId)
        {
            if (instance == null)
            {
                return null;
            }

            CollectionObjectBases objects = instance.CurrentProject.Objects;
            foreach (ObjectBase item in objects)
            {
                if (item.InternalId == dataGraphicId)
                {
                    if (item is ObjectDataGraphic dataGraphic)
                    {
                        // Find colorRangeItem
                        ColorRangeItem itemToDelete = null;
                        // Scanning the whole list picks the last matching color range item if ids
                        // repeat.
                        foreach (ColorRangeItem colorRangeItem in dataGraphic.Definition.Bar.ColorRanges.List)
                        {
                            if (colorRangeItem.InternalId == colorRangeItemId)
                            {
                                itemToDelete = colorRangeItem;
                            }
                        }

                        // remove item
                        if (itemToDelete != null)
                        {
                            dataGraphic.Definition.Bar.ColorRanges.List.RemoveDomItem(itemToDelete);
                        }

                        // Returned whether or not anything was removed.
                        return dataGraphic;
                    }
                }
            }

            return null;
        }
    }
}
