/*
 * Declares project-level settings: saving, project options, identifiers, label definitions
 * together with their hash, LL settings and ruler guides.
 */
namespace evrilix.Reporting.Web.WebReportDesigner.Server.Services;

using System.Collections.Generic;
using evrilix.Reporting.Dom;
using evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels;

internal interface IProjectSettingsService
{
  bool SaveProject(IWebReportDesignerInstance instance);
  ProjectOptions GetProjectOptions(IWebReportDesignerInstance instance);
  bool UpdateProjectOptions(IWebReportDesignerInstance instance, ProjectOptions updatedProjectOptions);
  IReadOnlyCollection<IdentifierObject> GetIdentifiersInProject(IWebReportDesignerInstance instance);
  /// <summary>
  /// The label definitions hash is a separate string query, apart from GetLabelDefinitions.
  /// </summary>
  string GetLabelDefinitionsHash(IWebReportDesignerInstance instance);
  IReadOnlyCollection<LabelDefinition> GetLabelDefinitions(IWebReportDesignerInstance instance);
  SettingsModel GetLLSettings(IWebReportDesignerInstance instance);
  /// <summary>
  /// Ruler guides come in three forms: both lists in one RulerGuideListModel, a single list with
  /// useVertical choosing the axis, and a whole PropertyRulerGuides object set directly, which
  /// returns a bool.
  /// </summary>
  PropertyRulerGuides UpdateAllRulerGuides(IWebReportDesignerInstance instance, RulerGuideListModel guideLists);
  PropertyRulerGuides UpdateRulerGuides(IWebReportDesignerInstance instance, List<RulerGuideModel> guideList, bool useVertical);
  bool SetProjectPropertyRulerGuides(IWebReportDesignerInstance instance, PropertyRulerGuides propertyRulerGuideObject);
}
