/*
 * Declares the enums that classify designer objects, sub-items, table lines and fields, chart
 * creation kinds and chart engines, and the property groups listed for output formatters,
 * sub-items and charts. No member has an explicit value, so each enum numbers its members from 0
 * in declaration order, and inserting a member renumbers every member after it.
 */
namespace evrilix.Reporting.Web.WebReportDesigner.Server.Enums;

public enum EnumChartCreationType
{
	CircleDonut,
	BarRibbon,
	LineSymbol,
	Areas,
	BubbleDots,
	Funnel,
	MapShapefile,
	RadarWeb,
	Treemap,
	Rscript
}

public enum EnumChartEngineType
{
	PropertyChartEnginePie2D,
	PropertyChartEngineDonut2D,
	PropertyChartEnginePie3D,
	PropertyChartEngineDonut3D,
}

public enum EnumObjectType
{
  ObjectBarcode,
  ObjectChart,
  ObjectCheckbox,
  ObjectCrosstab,
  ObjectDrawing,
  ObjectEllipse,
  ObjectInputBase,
  ObjectGantt,
  ObjectLine,
  ObjectRectangle,
  ObjectReportContainer,
  ObjectText,
  ObjectGauge,
  ObjectDataGraphic,
  ObjectPdf,
}

/// <summary>
/// The first six names match EnumPropertiesToIterateForSubItem with the same values 0 to 5. The
/// next eight match EnumPropertiesToIterateInChart but are shifted: PropertyChartDefinition is 6
/// here and 0 there, so converting between those two enums must go by name, not by a numeric cast.
/// </summary>
public enum EnumPropertiesToIterateForOutputFormatter
{
  ObjectBase,
  
  SubItemBase,
  TableLineBase,
  TableFieldBase,
  
  PropertyTableLines,
  PropertyTableLinesStaticTable,

  PropertyChartDefinition,
  PropertyChartEngineBase,
  PropertyValueAxisPie2D,
  PropertyChartTitle,
  PropertyCategoryAxisPie,
  PropertyChartLabelCoordinateOthers,
  PropertyChartLabelPie,
  PropertyChartLabelCoordinateOnObjectPie,

  PropertyGaugeDefinition,

  PropertyScaleLabels,
  PropertyLabels,
  CollectionTextItems,

  PropertyDataGraphicDefinition,
  PropertyDataGraphicData,
  PropertyDataGraphicDisplay
};

public enum EnumPropertiesToIterateForSubItem
{
  ObjectBase,

  SubItemBase,
  TableLineBase,
  TableFieldBase,

  PropertyTableLines,
  PropertyTableLinesStaticTable,
};    

public enum EnumPropertiesToIterateInChart 
{      
  PropertyChartDefinition,
  PropertyChartEngineBase,
  PropertyValueAxisPie2D,
  PropertyChartTitle,
  PropertyCategoryAxisPie,
  PropertyChartLabelCoordinateOthers,
  PropertyChartLabelPie,
  PropertyChartLabelCoordinateOnObjectPie,
};

public enum EnumSpecialObjectTypes
{
  ProjectObjectItem,
};

public enum EnumSubItemType
{
  SubItemTable,
  SubItemChart,
  SubItemCrosstab,
  SubItemGanttChart,
  SubItemSubReport,
  SubItemStaticTable,
};

/// <summary>
/// TableFieldBase is 0 and TableInputFieldBase is 15, so a default-initialised value of this type
/// reads as TableFieldBase.
/// </summary>
public enum EnumTableFieldType
{
  TableFieldBase,
  TableFieldText,
  TableFieldDrawing,
  TableFieldBarcode,
  TableFieldRtf,
  TableInputFieldEdit,
  TableInputFieldCheckbox,
  TableInputFieldComboBox,
  TableInputFieldButton,
  TableFieldTable,
  TableFieldCheckbox,
  TableFieldDataGraphic,
  TableFieldGauge,
  TableFieldHtml,
  TableFieldChart,
  TableInputFieldBase,
  TableFieldPdf
}

public enum EnumTableLineType
{
   TableLineBase,
   TableLineData,
   TableLineGroupHeader,
   TableLineHeader,
   TableLineGroupFooter,
   TableLineFooter,
};
