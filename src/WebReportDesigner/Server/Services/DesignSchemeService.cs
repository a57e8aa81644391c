/*
 * Builds the dropdown entries for design schemes from the project parameter named
 * "LL.DesignScheme". GetDesignSchemes returns null when the instance, the current project or that
 * parameter is missing. Otherwise it maps each key/value pair of the parameter through
 * GenerateDesignSchemeItem. That helper joins the value with the last segment of a per-scheme
 * "ContentsDetails_" property.
 */
using System.Collections.Generic;
using evrilix.Reporting.Designer;
using evrilix.Reporting.Dom;
using evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels;
using evrilix.Reporting.Web.WebReportDesigner.Server.Services.Interfaces;
using System.Linq;

namespace evrilix.Reporting.Web.WebReportDesigner.Server.Services
{
    /// <summary>
    /// Implementation for Interface <see cref="IDesignSchemeService"/>, which is used in WebReportDesigner with "Dependency Injection"
    /// </summary>
    internal class DesignSchemeService : IDesignSchemeService
    {
        /// <summary>
        /// Gets the Design Schemes
        /// </summary>
        /// <returns></returns>
        public List<PropertyGridItemDropdownValue> GetDesignSchemes(IWebReportDesignerInstance instance)
        {
            if (instance == null)
            {
                return null;
            }

            var currentProject = instance.CurrentProject;
            if (currentProject == null)
            {
                return null;
            }

            // The match is on the exact name, and FirstOrDefault gives null when no parameter has
            // it.
            var propDesignScheme = currentProject.ProjectParameters.FirstOrDefault(prop => prop.Name == "LL.DesignScheme");
            if (propDesignScheme == null)
            {
                return null;
            }

            var designSchemePropVal = propDesignScheme.GetPropertyValues("");

            List<PropertyGridItemDropdownValue> lstDropdownValues = new List<PropertyGridItemDropdownValue>();

            // If the parameter has no values, the result is an empty list, not null.
            foreach (var propValue in designSchemePropVal)
            {
                var designSchemeItem = GenerateDesignSchemeItem(propDesignScheme, propValue);
                lstDropdownValues.Add(designSchemeItem);
            }

            return lstDropdownValues;
        }

        /// <summary>
        /// Generates a designschemeitem
        /// </summary>
        /// <param name="propDesignScheme">the propertygrid which needs to be filled with items</param>
        /// <param name="propValue">the designscheme</param>
        /// <returns>the gernated item</returns>
        private static PropertyGridItemDropdownValue GenerateDesignSchemeItem(ProjectParameter propDesignScheme, KeyValuePair<string, string> propValue)
        {
            // Quotes become spaces and are then trimmed from the ends, so a key "\"A\"" becomes A
            // for the details lookup.
            string schemeKey = propValue.Key.Replace('"', ' ').Trim();
            string contentsValue = propDesignScheme.GetProperty("ContentsDetails_" + schemeKey, true);
            // Split always returns at least one element, so the last index is valid; with no
            // arrow, the whole details string is used. For example, "x⇒y" with value V gives
            // "V|y".
            string[] contentsValueAsArray = contentsValue.Split('⇒');
            string propVal = propValue.Value + "|" + contentsValueAsArray[contentsValueAsArray.Length - 1];

            // InternalValue keeps the untouched key, quotes included; only the details lookup uses
            // the cleaned key.
            return new PropertyGridItemDropdownValue { InternalValue = propValue.Key, DisplayName = propVal };
        }
    }
}
