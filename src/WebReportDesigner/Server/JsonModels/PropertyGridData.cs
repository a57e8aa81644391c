/*
 * Declares four enums that classify identifiers, property grid objects and sub-objects, and how an
 * object is added. Browsable(false) and EditorBrowsable(Never) hide each one from designers and
 * IntelliSense.
 */
using System.ComponentModel;

namespace evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels;

[Browsable(false)]
[EditorBrowsable(EditorBrowsableState.Never)]
public enum EnumIdentifierObjType
{
  SumVariable,
  UserVariable,
  CollectionVariable,
  ReportParameter,
};

[Browsable(false)]
[EditorBrowsable(EditorBrowsableState.Never)]
public enum EnumPropertyGridObjectType
{
  Project,
  Object,
  ReportParameter,
  Region,
  ProjectSettings,
  ProjectParameters
};

[Browsable(false)]
[EditorBrowsable(EditorBrowsableState.Never)]
public enum EnumPropertyGridSubObjectType
{
  /// <summary>
  /// None is value 0, so it is what a field of this type holds before it is set.
  /// </summary>
  None,
  Paragraph,
  ReportContainerSubObject,
  GaugePropertyItem,
  DataGraphicPropertyItem
};

[Browsable(false)]
[EditorBrowsable(EditorBrowsableState.Never)]
public enum EnumAddObjectAs
{
  MainObject,
  Table,
  SubTable
}
