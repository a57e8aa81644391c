/*
 * Declares one query that returns the design schemes as a mutable list of property grid dropdown
 * values.
 */
namespace evrilix.Reporting.Web.WebReportDesigner.Server.Services;

using evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels;

using System.Collections.Generic;

internal interface IDesignSchemeService
{
  List<PropertyGridItemDropdownValue> GetDesignSchemes(IWebReportDesignerInstance instance);
}
