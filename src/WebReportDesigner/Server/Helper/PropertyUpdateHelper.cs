/*
 * Applies designer edits to report DOM objects by walking their browsable properties through
 * TypeDescriptor. The three Update entry points each find a target in the client's current
 * project: a report parameter, a paragraph inside a text object, or a table line inside a report
 * container. They pass it to RecursivelyIteratePropertiesAndSetValue, which searches depth-first
 * for the named property and copies the value from a caller-supplied DomItem. Companion methods
 * read a nested DomItem by name, test a string value by setting and then restoring it, and force a
 * value in by relaxing a core option for one retry.
 */
using System;
using System.ComponentModel;
using System.Text.Json;
using evrilix.Reporting.Dom;
using evrilix.Reporting.Web.WebReportDesigner.Server.Enums;
using evrilix.Reporting.Web.WebReportDesigner.Server.Services;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;

namespace evrilix.Reporting.Web.WebReportDesigner.Server.Helper
{
    /// <summary>
    /// Static helper shared by the designer server; the two attributes hide it from property grids
    /// and from editor IntelliSense.
    /// </summary>
    [Browsable(false)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    internal static class PropertyUpdateHelper
    {
        /// <summary>
        /// Option id read, changed and restored around the retry in ForceUpdateOfProperty.
        /// </summary>
        private const int FormulaSyntaxCheckOption = 377;

        #region ##### Methods #####

        /// <summary>
        /// Returns the matched parameter only if the property was actually changed; otherwise the
        /// loop keeps scanning, and null means no parameter with this id accepted the change.
        /// </summary>
        public static ReportParameter UpdateReportParameterProperty(IWebReportDesignerInstance clientInstance, string propertyToUpdate, string reportParameterId, DomItem subDomItem, bool forceSaveInvalidFormula = false)
        {
            foreach (ReportParameter reportParameter in clientInstance.CurrentProject.ReportParameters)
            {
                if (reportParameter.InternalId == reportParameterId)
                {
                    bool propertyUpdated = RecursivelyIteratePropertiesAndSetValue(reportParameter, subDomItem, propertyToUpdate, forceSaveInvalidFormula);
                    if (propertyUpdated)
                        return reportParameter;
                }
            }
            return null;
        }

        public static Paragraph UpdateParagraphProperty(IWebReportDesignerInstance clientInstance, string propertyToUpdate, string paragraphID, string textObjectId, DomItem subDomItem, bool forceSaveInvalidFormula = false)
        {
            foreach (ObjectBase obj in clientInstance.CurrentProject.Objects)
            {
                if (obj.InternalId == textObjectId)
                {
                    // The cast throws InvalidCastException if the object with this id is not an
                    // ObjectText.
                    ObjectText textObject = (ObjectText)obj;
                    foreach (Paragraph paragraph in textObject.Paragraphs)
                    {
                        if (paragraph.InternalId == paragraphID)
                        {
                            // Paragraph ids are only searched inside the object whose id matches
                            // textObjectId.
                            bool propertyUpdated = RecursivelyIteratePropertiesAndSetValue(paragraph, subDomItem, propertyToUpdate, forceSaveInvalidFormula);
                            if (propertyUpdated)
                                return paragraph;
                        }
                    }
                }
            }
            return null;
        }

        public static DomItem UpdateTableLineProperty(IWebReportDesignerInstance clientInstance, string propertyToUpdate, string tableLineId, DomItem subDomItem, bool forceSaveInvalidFormula = false)
        {

            DomItem searchedDomItem = null;
            CollectionObjectBases objects = clientInstance.CurrentProject.Objects;
            foreach (ObjectBase obj in objects)
            {
                // Exact type comparison, so only ObjectReportContainer itself is searched and
                // derived types are skipped.
                if (obj.GetType() == typeof(ObjectReportContainer))
                {
                    // The first container that holds an item with tableLineId ends the search.
                    searchedDomItem = ObjectListIterator.FindDomItemInObject(obj, tableLineId, typeof(EnumPropertiesToIterateForSubItem));
                    if (searchedDomItem != null)
                        break;
                }
            }

            if (searchedDomItem != null)
            {
                bool propertyUpdated = RecursivelyIteratePropertiesAndSetValue(searchedDomItem, subDomItem, propertyToUpdate, forceSaveInvalidFormula);
                if (propertyUpdated)
                    return searchedDomItem;
            }

            return null;
        }

        private static string PromptFromParameterName(string parameterName)
        {
            if (!parameterName.StartsWith("@"))
                throw new ArgumentException("parameterName must start with \"@\"");
            return "\"" + parameterName.Substring(1) + "\"";
        }

        /// <summary>
        /// Depth-first search over browsable properties that returns the first DomItem-valued
        /// property named propertyName, at any nesting depth.
        /// </summary>
        public static DomItem RecursivelyIterateAndGetValue(DomItem item, string propertyName)
        {
            PropertyDescriptorCollection propertyDescriptors =
                TypeDescriptor.GetProperties(item, new Attribute[] { new BrowsableAttribute(true) });
            foreach (PropertyDescriptor propertyDescriptor in propertyDescriptors)
            {
                // Getting the value of the Property Descriptor by calling its GetValue method.

                if (!(propertyDescriptor.GetValue(item) is DomItem value))
                    continue;

                if (propertyDescriptor.Name == propertyName)
                    return value;

                DomItem foundItem = RecursivelyIterateAndGetValue(value, propertyName);
                if (foundItem != null)
                    return foundItem;
            }
            return null;
        }

        /// <summary>
        /// Depth-first; the first property whose name matches ends the search at that level with
        /// its case's result, and nothing below it is visited.
        /// </summary>
        public static bool RecursivelyIteratePropertiesAndSetValue(DomItem item, DomItem subDomItem, string propertyName, bool forceSaveInvalidFormula)
        {
            PropertyDescriptorCollection propertyDescriptors =
                TypeDescriptor.GetProperties(item, new Attribute[] { new BrowsableAttribute(true) });

            foreach (PropertyDescriptor propertyDescriptor in propertyDescriptors)
            {
                // Getting the name of the Property Descriptor by accessing its Name property..

                if (propertyDescriptor.Name == propertyName)
                {
                    // Formatters are not assigned directly. The item's own formatter is switched
                    // to the requested FormatterType and then filled from subDomItem.
                    if (propertyDescriptor.PropertyType == typeof(PropertyOutputFormatterBase))
                    {
                        PropertyOutputFormatterBase formatter = null;
                        string neededFormatter = ((PropertyOutputFormatterBase)subDomItem).FormatterType;
                        IDomItemWithOutputFormatter domItem = item as IDomItemWithOutputFormatter;
                        // Items that do not implement IDomItemWithOutputFormatter leave formatter
                        // null, so the method returns false.
                        if (domItem != null)
                        {
                            formatter = domItem.OutputFormatter;
                            if (formatter.FormatterType != neededFormatter)
                            {
                                formatter.SetProperty("FormatterType", neededFormatter);
                                // Read again so the type comparison below sees the formatter as it
                                // is after the type change.
                                formatter = domItem.OutputFormatter;
                            }
                        }

                        if (formatter == null)
                            return false;

                        // Values are copied only when runtime types agree; the method still
                        // returns true when they differ.
                        if (formatter.GetType() == subDomItem.GetType())
                            formatter.CopyFrom(subDomItem, forceSaveInvalidFormula);
                        return true;
                    }
                    else if (propertyDescriptor.PropertyType == typeof(PropertySource))
                    {
                        ((ReportParameter)item).Source.CopyFrom(subDomItem, forceSaveInvalidFormula);
                        return true;
                    }
                    else if (propertyDescriptor.Name == "Identifier")
                    {
                        string oldIdentifier = ((ReportParameter)item).Identifier;
                        string oldPrompt = ((ReportParameter)item).Prompt;
                        string newIdentifier = ((ReportParameter)subDomItem).Identifier;
                        ((ReportParameter)item).Identifier = newIdentifier;
                        // An empty identifier is rejected: the old one is put back and the method
                        // falls through to return false.
                        if (!string.IsNullOrEmpty(((ReportParameter)item).Identifier))
                        {
                            // The prompt follows the rename only while it still equals the default
                            // for the old name. For example, "@Region" with prompt "\"Region\""
                            // renamed to "@Area" gets "\"Area\"", while a custom prompt is kept.
                            if (PromptFromParameterName(oldIdentifier) == oldPrompt)
                                ((ReportParameter)item).Prompt = PromptFromParameterName(newIdentifier);
                            return true;
                        }
                        else
                        {
                            ((ReportParameter)item).Identifier = oldIdentifier;
                        }
                    }
                    else if (propertyDescriptor.Name == "Prompt")
                    {
                        ((ReportParameter)item).SetProperty("Prompt", ((ReportParameter)subDomItem).Prompt);
                        return true;
                    }

                    // A matching name with no handled type or name is reported as not updated.
                    return false;
                }

                // Getting the value of the Property Descriptor by calling its GetValue method.
                object value = propertyDescriptor.GetValue(item);

                // Recursing on a non-DomItem value passes null; TypeDescriptor returns an empty
                // collection for null, so that branch yields false.
                bool propertyUpdated = RecursivelyIteratePropertiesAndSetValue(value as DomItem, subDomItem, propertyName, forceSaveInvalidFormula);
                if (propertyUpdated)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true when the property, found depth-first by name, accepts newValue unchanged.
        /// The original value is always written back, so the item ends as it began.
        /// </summary>
        public static bool RecursivelyIteratePropertiesAndValidateCurrentValue(DomItem item, string newValue, string propertyName)
        {
            PropertyDescriptorCollection propertyDescriptors =
                TypeDescriptor.GetProperties(item, new Attribute[] { new BrowsableAttribute(true) });

            foreach (PropertyDescriptor propertyDescriptor in propertyDescriptors)
            {
                // Getting the name of the Property Descriptor by accessing its Name property..
                if (propertyDescriptor.Name == propertyName)
                {
                    string currentValue = item.GetProperty(propertyName, true);
                    try
                    {
                        item.SetProperty(propertyName, newValue);
                        // Compares the value read back, so a setter that silently normalises or
                        // rejects the input counts as invalid.
                        if (item.GetProperty(propertyName, true) == newValue)
                        {
                            item.SetProperty(propertyName, currentValue);
                            return true;
                        }
                        item.SetProperty(propertyName, currentValue);
                        return false;
                    }
                    catch (Exception ex) when (ex is LL_InvalidOperation_Exception)
                    {
                        // in Error case, set back old value.
                        item.SetProperty(propertyName, currentValue);
                        return false;
                    }
                }

                // Getting the value of the Property Descriptor by calling its GetValue method.
                object value = propertyDescriptor.GetValue(item);

                bool propertyValid = RecursivelyIteratePropertiesAndValidateCurrentValue(value as DomItem, newValue, propertyName);
                if (propertyValid)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Tries a plain set first. Only when that throws and forceSaveInvalidFormula is true does
        /// it retry with the core option set to 1; otherwise the original exception is rethrown
        /// with its stack trace.
        /// </summary>
        public static void ForceUpdateOfProperty(DomItem item, string newValue, string propertyName, bool forceSaveInvalidFormula, LlCore core)
        {
            try
            {
                item.SetProperty(propertyName, newValue);
            }
            catch(Exception ex)
            {
                if (forceSaveInvalidFormula == true)
                {
                    // The previous option value is kept so the finally block can restore it even
                    // if the retry throws.
                    var cancelSyntaxChecking = core.LlGetOption(FormulaSyntaxCheckOption);
                    core.LlSetOption(FormulaSyntaxCheckOption, 1);
                    try
                    {
                        item.SetProperty(propertyName, newValue);
                    }
                    finally
                    {
                        core.LlSetOption(FormulaSyntaxCheckOption, cancelSyntaxChecking);
                    }
                }
                else
                {
                    throw;
                }
            }
        }

        #endregion
    }
}
