using evrilix.Reporting.Dom;

using evrilix.Reporting.Web.WebReportDesigner.Server.Enums;
using evrilix.Reporting.Web.WebReportDesigner.Server.Helper;
using evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels;

namespace evrilix.Reporting.Web.WebReportDesigner.Server.Services
{
    /// <summary>
    /// Business logic regarding output formatters
    /// </summary>
    /// <see cref="IOutputFormatterService"/>
    internal class OutputFormatterService : IOutputFormatterService
    {
        /// <summary>
        /// Fetch the property grid model for the output formatter type that has been selected in the property
        /// grid. The requested formatter object is one of the sub <see cref="DomItem"/>s of an object
        /// (for example: The output formatter of any text object), here identified by
        /// <paramref name="subItemId"/> and <paramref name="objectType"/>.
        /// </summary>
        /// <param name="instance">web report designer instance</param>
        /// <param name="mainItemId">id of the main object (for example the id of the text object)</param>
        /// <param name="subItemId">id of the sub object, here always an output formatter</param>
        /// <param name="propertyToUpdate"></param>
        /// <param name="outputFormatterId">id of the output formatter</param>
        /// <param name="objectType">type of the main object</param>
        /// <param name="subDomItem"></param>
        /// <returns></returns>
        public PropertyGridItem FetchUpdatedOututFormatterPropertyGridItem(IWebReportDesignerInstance instance, string mainItemId, string subItemId,
            string propertyToUpdate, string outputFormatterId, EnumPropertyGridObjectType objectType, DomItem subDomItem)
        {
            // A null instance yields null rather than an exception, so callers must handle a null
            // item.
            if (instance == null) return null;
            

            // Only report parameters and layout objects are handled; any other object type throws
            // below.
            if (objectType == EnumPropertyGridObjectType.ReportParameter)
            {
                // The helper applies the change to the report parameter; a null result means
                // nothing was updated and the method falls through to return null.
                var updatedReportParameter = PropertyUpdateHelper.UpdateReportParameterProperty(instance, propertyToUpdate, mainItemId, subDomItem);
                if (updatedReportParameter != null)
                {
                    PropertyGridDefinitionGenerator pgdg = new PropertyGridDefinitionGenerator(updatedReportParameter, objectType);
                    return pgdg.RecursivelyIterateAndFetchPropertyGridItem(updatedReportParameter, propertyToUpdate, outputFormatterId, instance);
                }
            } else if (objectType == EnumPropertyGridObjectType.Object)
            {
                var objects = instance.CurrentProject.Objects;
                foreach (var obj in objects)
                {
                    // Only the first object whose id matches is used; the method returns from
                    // inside the loop.
                    if (obj.InternalId == mainItemId)
                    {
                        var objectToIterate = ObjectListIterator.FindDomItemInObject(obj, subItemId,
                            typeof(EnumPropertiesToIterateForOutputFormatter));

                        // No matching sub item under the object gives null, not an exception.
                        if (objectToIterate == null)
                            return null;
                        // The null-forgiving cast assumes the found item implements
                        // IDomItemWithOutputFormatter; if it does not, this throws a
                        // NullReferenceException.
                        var outputFormatter = (objectToIterate as IDomItemWithOutputFormatter)!.OutputFormatter;
                        
                        // remember old formatter type
                        var oldFormatterType = outputFormatter.FormatterType;
                        // set new formatter type
                        outputFormatter.FormatterType = (subDomItem as PropertyOutputFormatterBase)!.FormatterType;

                        // ListLabel seems to copy other settings as needed for both types, so we only update our clone if they are equal!
                        if (oldFormatterType == (subDomItem as PropertyOutputFormatterBase)!.FormatterType)
                            outputFormatter.CopyFrom(subDomItem, true);

                        // The grid item is built from the object after the formatter change, so it
                        // reflects the new formatter type.
                        PropertyGridDefinitionGenerator pgdg = new PropertyGridDefinitionGenerator(objectToIterate, objectType);
                        return pgdg.RecursivelyIterateAndFetchPropertyGridItem(objectToIterate, propertyToUpdate, outputFormatterId, instance);
                    }
                }
            }
            else
            {
                // Neither report parameters nor objects: the caller gets an exception, not null.
                throw new InvalidOperationException("Type not supported yet");
            }
            // Reached when no parameter or object matched the id, or the parameter update returned
            // null.
            return null;
        }

        /// <summary>
        /// Returns the output formatter of an object or condition question
        /// </summary>
        /// <param name="instance">web report designer instance</param>
        /// <param name="mainItemId">id of the object or condition question</param>
        /// <param name="subItemId">always id of the output formatter</param>
        /// <param name="objectType">object type of the main object (possible condition question</param>
        /// <returns></returns>
        public DomItem GetUpdatedOutputFormatter(IWebReportDesignerInstance instance, string mainItemId, string subItemId, EnumPropertyGridObjectType objectType)
        {
            if (instance == null) return null;

            // Report parameters keep their formatter on Source, so subItemId is not used for them.
            if (objectType == EnumPropertyGridObjectType.ReportParameter)
            {
                var reportParams = instance.CurrentProject.ReportParameters;
                foreach (var repPara in reportParams)
                {
                    if (repPara.InternalId == mainItemId)
                    {
                        return repPara.Source.OutputFormatter;
                    }
                }
            } else if (objectType == EnumPropertyGridObjectType.Object)
            {
                var objects = instance.CurrentProject.Objects;
                foreach (var obj in objects)
                {
                    if (obj.InternalId == mainItemId)
                    {
                        // The sub item is looked up only among the properties listed in
                        // EnumPropertiesToIterateForOutputFormatter.
                        var outputFormatter = ObjectListIterator.FindDomItemInObject(obj, subItemId,
                            typeof(EnumPropertiesToIterateForOutputFormatter));
                        // A found item without an output formatter does not stop the loop; later
                        // objects with the same id are still checked.
                        if (outputFormatter is IDomItemWithOutputFormatter domItemWithOutputFormatter)
                        {
                            return domItemWithOutputFormatter.OutputFormatter;
                        }
                    }
                }
            }
            else
            {
                throw new InvalidOperationException("Type not supported yet");
            }
            return null;
        }

        /// <summary>
        /// update output formatter
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="mainItemId"></param>
        /// <param name="subItemId"></param>
        /// <param name="objectType"></param>
        /// <param name="subDomItem"></param>
        /// <returns></returns>
        public DomItem SetOutputFormatterPropertyAndGetDomItem(IWebReportDesignerInstance instance, string mainItemId, string subItemId,
            EnumPropertyGridObjectType objectType, DomItem subDomItem)
        {
            if (instance == null) return null;

            if (objectType == EnumPropertyGridObjectType.ReportParameter)
            {
                // The property name "OutputFormatter" is passed as a literal; it must match what
                // the helper expects.
                var updatedReportParam = PropertyUpdateHelper.UpdateReportParameterProperty(instance, "OutputFormatter", mainItemId, subDomItem);

                // Null-forgiving: if the helper returns null, this throws a
                // NullReferenceException.
                return updatedReportParam!.Source.OutputFormatter;
            } else if (objectType == EnumPropertyGridObjectType.Object)
            {
                var objects = instance.CurrentProject.Objects;
                foreach (var obj in objects)
                {
                    if (obj.InternalId == mainItemId)
                    {
                        var objectToIterate = ObjectListIterator.FindDomItemInObject(obj, subItemId,
                            typeof(EnumPropertiesToIterateForOutputFormatter));

                        if (objectToIterate is IDomItemWithOutputFormatter domItemWithOutputFormatter)
                        {
                            // Unlike the fetch method, this copies every setting whether or not
                            // the formatter type changed.
                            domItemWithOutputFormatter.OutputFormatter.CopyFrom(subDomItem);
                            return domItemWithOutputFormatter.OutputFormatter;
                        }
                    }
                }
            }
            else
            {
                throw new InvalidOperationException("Type not supported yet");
            }
            return null;
        }
    }
}
