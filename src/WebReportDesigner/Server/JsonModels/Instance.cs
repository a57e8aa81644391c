/*
 * Model classes used by the web report designer server. They cover session start data with the
 * restore token and backup list, label stock definitions, project settings and options, object
 * tree and SVG entries, ruler guides, property-grid definitions with their groups and items,
 * regions, and small request and result records. Most are plain holders filled through
 * constructors or setters. PropertyGridItem differs in that it computes HasFormula from the
 * DomItem passed to its constructor together with its own PropertyName and PropertyType.
 * ObjectListItem.Children, PropertyGridGroup.SubGroups and PropertyGridItem.Children form trees,
 * and their lists are stored as passed, not copied.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using evrilix.Reporting;
using evrilix.Reporting.Dom;

namespace evrilix.Reporting.Web.WebReportDesigner.Server.JsonModels
{
    /// <summary>
    /// Start data for one designer instance: its ID, its restore token, the automatic backup
    /// interval and a list of FileInformationModel backups, the list type that
    /// AutoBackupHelper.CheckForProjectBackup returns.
    /// </summary>
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class Instance
    {
        public Instance(string instanceId, string restoreToken, int backupIntervalInSec,  List<FileInformationModel> backupFiles)
        {
            InstanceID = instanceId;
            RestoreToken = restoreToken;
            BackupInterval = backupIntervalInSec;
            BackupFiles = backupFiles;
        }


        public string InstanceID { get; }

        public string RestoreToken { get; }

        public int BackupInterval { get;  }

        public List<FileInformationModel> BackupFiles { get;  }
    }

    /// <summary>
    /// Carries a collection of label definitions together with a Hash string. Both are settable,
    /// and nothing here computes or checks the hash.
    /// </summary>
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class LabelDefinitionsTransferObject
    {
        public IReadOnlyCollection<LabelDefinition> LabelDefinitions { get; set; }

        public string Hash { get; set; }
    }
    /// <summary>
    /// One label stock entry identified by UUID, with label size, spacing, per-row and per-column
    /// counts and margins. All setters are private and only the constructor assigns them, so values
    /// are fixed after construction.
    /// </summary>
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class LabelDefinition
    {
        public string UUID { get; private set; }

        public string Manufacturer { get; private set; }
        public string ProductCode { get; private set; }
        public string Description { get; private set; }

        public float SizeWidth { get; private set; }
        public float SizeHeight { get; private set; }
        public float DistanceWidth { get; private set; }
        public float DistanceHeight { get; private set; }
        public int LabelsPerRow { get; private set; }
        public int LabelsPerColumn { get; private set; }

        public float MarginSizeLeftRight { get; private set; }

        public float MarginSizeTopBottom { get; private set; }


        public LabelDefinition(string uuid, string manufacturer, string productCode, string description, float sizeWidth, float sizeHeight, float distanceWidth, float distanceHeight, int labelsPerRow, int labelsPerColumn, float marginSizeLeftRight, float marginSizeTopBottom)
        {
            UUID = uuid;
            Manufacturer = manufacturer;
            ProductCode = productCode;
            Description = description;
            SizeWidth = sizeWidth;
            SizeHeight = sizeHeight;
            DistanceWidth = distanceWidth;
            DistanceHeight = distanceHeight;
            LabelsPerRow = labelsPerRow;
            LabelsPerColumn = labelsPerColumn;
            MarginSizeLeftRight = marginSizeLeftRight;
            MarginSizeTopBottom = marginSizeTopBottom;
        }
    }

    /// <summary>
    /// Project type, unit and the Printerless flag as one record. The constructor sets all three,
    /// and they remain writable afterwards.
    /// </summary>
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class SettingsModel
    {
        public SettingsModel(string projectType, WebReportDesignerUnit projectUnit, bool printerless)
        {
            ProjectType = projectType;
            ProjectUnit = projectUnit;
            Printerless = printerless;
        }

        public string ProjectType { get; set; }

        public WebReportDesignerUnit ProjectUnit { get; set; }

        public bool Printerless { get; set; }
    }

    /// <summary>
    /// Pairs a nullable ObjectId with an Index; no range check is made on Index here.
    /// </summary>
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class MoveTreeObjectModel
    {
        public string? ObjectId { get; set; }

        public int Index { get; set; }
    }

    /// <summary>
    /// One node of an object tree, with Children holding nested ObjectListItem nodes.
    /// </summary>
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class ObjectListItem
    {
        // The DOM object id formatted such as "{00000000-0000-0000-0000-000000000000}|SectionType". It is used to check the type of the DOM object and to be able to open the property grid of the selected tree node
        public string InternalId { get; set; }

        public string ObjectTypeForPropertyGrid { get; set; }

        public string InternalObjectType { get; set; }

        public string ObjectType { get; set; }

        public string Name { get; set; }

        public string UUID { get; set; }

        public string LinkUUID { get; set; }

        public int LinkMode { get; set; }

        public string Locked { get; set; }

        public string Direction { get; set; }

        /// <summary>
        /// Get-only, but the list is the caller's instance and stays mutable, so nodes can still be
        /// added after construction.
        /// </summary>
        public List<ObjectListItem> Children { get; }

        /// <summary>
        /// Parameter names differ from the properties: objectID goes to InternalId, objectName to
        /// Name, objectUUID to UUID and rotation to Direction.
        /// </summary>
        public ObjectListItem(string objectID, string objectTypeForPropertyGrid, string internalObjectType, string objectType, string objectName, string objectUUID, string linkUUID, int linkMode, string locked, string rotation, List<ObjectListItem> children)
        {
            InternalId = objectID;
            ObjectTypeForPropertyGrid = objectTypeForPropertyGrid;
            InternalObjectType = internalObjectType;
            ObjectType = objectType;
            Name = objectName;
            UUID = objectUUID;
            LinkUUID = linkUUID;
            LinkMode = linkMode;
            Locked = locked;
            Direction = rotation;
            Children = children;
        }
    }

    /// <summary>
    /// Filled only through setters; the empty constructor leaves every property null.
    /// </summary>
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class ObjectSVGModel
    {
        public ObjectSVGModel()
        {

        }

        public string InternalID { get; set; }

        public string InternalObjectType { get; set; }

        public string RenderIndex { get; set; }

        public string SVG { get; set; }

        public string SubId { get; set; }
    }

    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class PrefetchedObjectModel
    {
        // The DOM object id formatted such as "{00000000-0000-0000-0000-000000000000}|SectionType". It is used to check the type of the DOM object and to be able to open the property grid of the selected tree node
        public string InternalId { get; set; }

        public string InternalObjectType { get; set; }

        public string? ObjectTypeForPropertyGrid { get; set; }

        /// <summary>
        /// Null when no position is supplied.
        /// </summary>
        public PropertyRect? Position { get; set; }

        public int LayerId { get; set; }
        
    }

    /// <summary>
    /// A title flag with row and column counts. The counts are stored without validation, so zero
    /// or negative values pass through.
    /// </summary>
    public class CreateStartUpLabelObjects
    {
        public CreateStartUpLabelObjects(bool createTitle, int labelsPerRow, int labelsPerColumn)
        {
            CreateTitle = createTitle;
            LabelsPerRow = labelsPerRow;
            LabelsPerColumn = labelsPerColumn;
        }

        public bool CreateTitle { get; set; }

        public int LabelsPerRow { get; set; }

        public int LabelsPerColumn { get; set; }
    }

    /// <summary>
    /// A page-number flag plus a title choice taken from EnumCreateTitleInListProject rather than a
    /// simple flag.
    /// </summary>
    public class CreateStartUpListObjects
    {
        public CreateStartUpListObjects(bool createPageNumber , EnumCreateTitleInListProject createTitle)
        {
            CreatePageNumber = createPageNumber;
            CreateTitle = createTitle;
        }

        public bool CreatePageNumber { get; set; }

        public EnumCreateTitleInListProject CreateTitle { get; set; }
    }

    /// <summary>
    /// A title flag with per-row and per-column object counts, stored without validation.
    /// </summary>
    public class CreateStartUpCardObjects
    {
        public CreateStartUpCardObjects(bool createTitle, int objectsPerRow, int objectsPerColumn)
        {
            CreateTitle = createTitle;
            ObjectsPerRow = objectsPerRow;
            ObjectsPerColumn = objectsPerColumn;
        }

        public bool CreateTitle { get; set; }

        public int ObjectsPerRow { get; set; }

        public int ObjectsPerColumn { get; set; }
    }






    /// <summary>
    /// Project parameters attached to one object, identified by an InternalId in the same format as
    /// ObjectListItem.
    /// </summary>
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class ProjectObjectItem
    {
        // The DOM object id formatted such as "{00000000-0000-0000-0000-000000000000}|SectionType". It is used to check the type of the DOM object and to be able to open the property grid of the selected tree node
        public string InternalId { get; set; }

        public string InternalObjectType { get; set; }

        /// <summary>
        /// Computed from the runtime type, so it returns "ProjectObjectItem" or a subclass's own
        /// name, and it cannot be set.
        /// </summary>
        public string ObjectTypeForPropertyGrid { get { return GetType().Name; } }

        public CollectionProjectParameters Parameters { get; }

        public ProjectObjectItem(string internalId, string internalObjectType, CollectionProjectParameters parameters)
        {
            InternalId = internalId;
            InternalObjectType = internalObjectType;
            Parameters = parameters;
        }
    }

    /// <summary>
    /// Decimals is held as a string, while DefaultFont and Layout are stored as the objects passed
    /// in.
    /// </summary>
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class ProjectOptions
    {
        public ProjectOptions(string decimals, PropertyFont defaultFont, PropertyLayoutBase layout, string projectOptionsInternalId)
        {
            Decimals = decimals;
            DefaultFont = defaultFont;
            Layout = layout;
            ProjectOptionsInternalId = projectOptionsInternalId;
        }

        public string ProjectOptionsInternalId { get; set; }

        public string Decimals { get; set; }    

        public PropertyFont DefaultFont { get; set; }

        public PropertyLayoutBase Layout { get; set; }
    }

    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class RulerGuideModel
    {
        public RulerGuideModel(int catchRangePixels, bool locked, int position)
        {
            CatchRangePixels = catchRangePixels;
            Locked = locked;
            Position = position;
        }


        public int CatchRangePixels { get; set; }

        public bool Locked { get; set; }

        public int Position { get; set; }
    }

    /// <summary>
    /// Guides split into vertical and horizontal lists, each stored as passed.
    /// </summary>
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class RulerGuideListModel
    {
        public RulerGuideListModel(List<RulerGuideModel> verticalList, List<RulerGuideModel> horizontalList)
        {
            VerticalList = verticalList;
            HorizontalList = horizontalList;
        }

        public List<RulerGuideModel> VerticalList { get;  }
        public List<RulerGuideModel> HorizontalList { get;  }
    }

    /// <summary>
    /// Property grid for one item: its ID, its object type and its top-level groups.
    /// </summary>
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class PropertyGridDefinition
    {
        public string ItemID { get; set; } // The toolbar object id formatted such as "{00000000-0000-0000-0000-000000000000}|SectionType". It is used to check the type of the DOM object and to be able to open the property grid of the selected tree node

        public List<PropertyGridGroup> Groups { get; }

        public EnumPropertyGridObjectType ObjectType { get; }

        public PropertyGridDefinition(string itemID, List<PropertyGridGroup> groups, EnumPropertyGridObjectType objectType)
        {
            ItemID = itemID;
            Groups = groups;
            ObjectType = objectType;
        }
    }

    /// <summary>
    /// Groups nest through SubGroups, so a grid is a tree of groups, each holding its own items.
    /// </summary>
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    [DebuggerDisplay("GroupName: {GroupName}")]
    public class PropertyGridGroup
    {
        public string GroupName { get; set; }

        public List<PropertyGridItem> Items { get; }

        public List<PropertyGridGroup> SubGroups { get; }

        public PropertyGridGroup(string groupName, List<PropertyGridItem> items, List<PropertyGridGroup> subGroups)
        {
            GroupName = groupName;
            Items = items;
            SubGroups = subGroups;
        }

    }

    /// <summary>
    /// One property row of the grid, where Values holds dropdown choices and Children holds nested
    /// properties.
    /// </summary>
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    [DebuggerDisplay("PropertyName: {PropertyName}; DisplayName: {DisplayName}")]
    public class PropertyGridItem
    {
        /// <summary>
        /// item is read only to compute HasFormula and is not kept.
        /// </summary>
        public PropertyGridItem(DomItem item,

                                string propertyName,
                                string propertyType,
                                string displayName,
                                string description,
                                string editorType,
                                string groupName,
                                LlDomPropertyType llType,
                                string uuid,
                                List<PropertyGridItemDropdownValue> values,
                                List<PropertyGridItem> children,
                                bool enabledInUI, int llTypeValue)
        {
            PropertyName = propertyName;
            PropertyType = propertyType;
            DisplayName = displayName;
            Description = description;
            GroupName = groupName;
            LlType = llType;
            LlTypeValue = llTypeValue;   
            UUID = uuid;
            EditorType = editorType;
            Values = values;
            Children = children;
            // Must stay after PropertyName and PropertyType are assigned, because GetHasFormula
            // reads both. Run earlier, PropertyType would still be null and the result would
            // always be false.
            HasFormula = GetHasFormula(item);
            EnabledInUI = enabledInUI;
        }

        public string PropertyName { get; set; }

        public string PropertyType { get; set; }

        public string DisplayName { get; set; }

        public string Description { get; set; }

        public string EditorType { get; set; }

        public string GroupName { get; set; }

        public LlDomPropertyType LlType { get; set; }

        public int LlTypeValue { get; set; }

        public string UUID { get; set; }

        /// <summary>
        /// Not set by the constructor, so it stays null until assigned.
        /// </summary>
        public string? ObjectSubPropertyName { get; set; }

        public List<PropertyGridItemDropdownValue> Values { get; }

        public List<PropertyGridItem> Children { get; }

        /// <summary>
        /// Starts as a new empty list for every item and is filled, if at all, after construction.
        /// </summary>
        public List<PropertyGridItem> ArrayChildren { get; } = new List<PropertyGridItem>();

        public bool HasFormula { get; set; }

        public bool EnabledInUI { get; set; }




        /// <summary>
        /// Decides whether a property can hold a formula, and only String, Boolean and Int32
        /// properties qualify. When the DomItem reports an expression flag, that flag and its
        /// editor options decide. Otherwise a fixed list of property names decides, and any name
        /// not listed qualifies.
        /// </summary>
        private bool GetHasFormula(DomItem item)
        {
            // True when PropertyType is none of the three, so for example a "Double" property
            // returns false here.
            if ((this.PropertyType != "String" && this.PropertyType != "Boolean" && this.PropertyType != "Int32") != false)
                return false;
            // A null result means the item gives no expression flag for this property, and the
            // name-based rules below apply instead.
            bool? isExpression = item.GetPropertyIsExpression(this.PropertyName, true);
            if (isExpression.HasValue)
            {
                // Option 0 is read only for expression properties, and options 3 and 1000 only
                // when option 0 is "1".
                string editorOption1 = isExpression.Value ? item.GetPropertyEditorOption(this.PropertyName, 0) : "";
                string editorOption2 = editorOption1 == "1" ? item.GetPropertyEditorOption(this.PropertyName, 3) : "";
                string editorOption3 = editorOption1 == "1" ? item.GetPropertyEditorOption(this.PropertyName, 1000) : "";
                // The result is false whenever the flag is false. With the flag true, any option 0
                // other than "1" is enough; with option 0 "1", either option 3 "1" or option 1000
                // "168" is needed. Example: flag true, option 0 "1", option 3 "0" and option 1000
                // "168" give true.
                return (editorOption1 != "1" || editorOption2 == "1" || editorOption3 == "168") && isExpression.Value;
            }
            // Fallback by name. The names tested are all distinct, so the order of these checks
            // does not change the result.
            if (this.PropertyName == "Visible" || this.PropertyName == "Style" || (this.PropertyName == "Level" || this.PropertyName == "Animation") || this.PropertyName == "Trigger")
                return true;
            if (this.PropertyName == "PartialAreaOnly")
                return false;
            if (this.PropertyName == "Line" || this.PropertyName == "FormatterType" || this.PropertyName == "SampleText")
                return true;
            if (this.PropertyName == "Count")
                return true;
            if (this.PropertyName == "KeepTogetherDataLine")
                return false;
            if (this.PropertyName == "Contents")
                return true;
            if (this.PropertyName == "SaveAsImage" || this.PropertyName == "FileNameIsRelative")
                return false;
            // Formatter settings such as Unit, CountOfDecimals and CurrencySymbol never get a
            // formula.
            if (this.PropertyName == "ExponentialFormat" || this.PropertyName == "Unit" || (this.PropertyName == "DecimalSeparatorCharType" || this.PropertyName == "ForceZeroBeforeDecimalSeparator") || (this.PropertyName == "RemoveTrailingZeroes" || this.PropertyName == "CountOfDecimals" || (this.PropertyName == "EmptyStringIfZero" || this.PropertyName == "NegativeFormatType")) || ((this.PropertyName == "ForceSign" || this.PropertyName == "PositiveFormatType" || (this.PropertyName == "FormatTemplate" || this.PropertyName == "FormatType")) || (this.PropertyName == "Separator" || this.PropertyName == "TimeAtLeft" || (this.PropertyName == "ThousandsSeparatorCharType" || this.PropertyName == "CurrencySymbol")) || (this.PropertyName == "MultiplyBy100" || this.PropertyName == "InputDataType" || this.PropertyName == "OmitEmptyParts")))
                return false;
            if (this.PropertyName == "Color")
                return false;
            // Name is excluded, and every other unlisted name, for example "Text", gets true.
            return !(this.PropertyName == "Name");
        }
    }

    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class PropertyGridItemDropdownValue
    {
        public string InternalValue { get; set; }

        public string DisplayName { get; set; }
    }

    /// <summary>
    /// A region collection plus the project parameter of the active region.
    /// </summary>
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class RegionObjectModel
    {
        /// <summary>
        /// The initializer runs first, but the constructor replaces RegionsList with the passed
        /// collection, which may be null.
        /// </summary>
        public CollectionRegions RegionsList { get;  } = new CollectionRegions();

        public ProjectParameter ActiveRegionProjectParameter { get; set; }

        public RegionObjectModel(CollectionRegions regionsList, ProjectParameter activeRegionProjectParameter)
        {
            RegionsList = regionsList;
            ActiveRegionProjectParameter = activeRegionProjectParameter;
        }
    }

    /// <summary>
    /// Pairs a chart InternalId with a TableLineBase; both have private setters and are fixed after
    /// construction.
    /// </summary>
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class ReportContainerObjectCreationChartResult
    {
        public ReportContainerObjectCreationChartResult(string chartInternalId, TableLineBase resultTableLine)
        {
            ChartInternalId = chartInternalId;
            ResultTableLine = resultTableLine;
        }

        public string ChartInternalId { get;  private set; }

        public TableLineBase ResultTableLine { get; private set; }
    }

    /// <summary>
    /// A repository entry with its UI name and LlProject type. The lowercase property names are
    /// kept exactly as declared.
    /// </summary>
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class RepositoryProject
    {
        public string uiName { get; set; }

        public LlProject projectType { get; set; }
    }


    /// <summary>
    /// A prohibited designer action together with whether it is shown in the front end.
    /// </summary>
    [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
    public class ProhibitedActionModel
    {

        public WebReportDesignerAction ActionProhibition { get; set; }

        public bool DisplayInFrontend { get; set; }

        public ProhibitedActionModel(WebReportDesignerAction actionProhibition, bool displayInFrontend)
        {
            ActionProhibition = actionProhibition;

            DisplayInFrontend = displayInFrontend;
        }
    }

    /// <summary>
    /// Uses public fields rather than properties, and the constructor copies its PascalCase
    /// parameters into the camelCase fields.
    /// </summary>
    public class SubItemContentChangeModel
    {
        // The DOM object id formatted such as "{00000000-0000-0000-0000-000000000000}|SectionType". It is used to check the type of the DOM object and to be able to open the property grid of the selected tree node
        public string subItemId;

        public string newContent;

        public EnumPropertyGridSubObjectType subObjType;

        public bool forceSaveInvalidFormula;

        public SubItemContentChangeModel(string SubItemId, string NewContent, EnumPropertyGridSubObjectType SubObjType, bool ForceSaveInvalidFormula)
        {
            subItemId = SubItemId;
            newContent = NewContent;
            subObjType = SubObjType;
            forceSaveInvalidFormula = ForceSaveInvalidFormula;
        }
    }


}
