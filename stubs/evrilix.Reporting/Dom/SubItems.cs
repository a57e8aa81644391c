// Stand-in for the reporting engine: the sub items of a report container (tables, charts, ...),
// their table lines and table fields.
using System.ComponentModel;
using Newtonsoft.Json;

namespace evrilix.Reporting.Dom
{
    /// <summary>
    /// Base of everything a report container or table holds.
    /// </summary>
    public abstract class SubItemCore : DomItem
    {
        public string Name { get; set; } = "";

        [Browsable(false)]
        public string DisplayNameForUI => string.IsNullOrEmpty(Name) ? InternalObjectType : Name;
    }

    public abstract class SubItemBase : SubItemCore
    {
        public string TableId { get; set; } = "";
        public string Filter { get; set; } = "";
    }

    public abstract class SubItemTableBase : SubItemBase
    {
        protected SubItemTableBase()
        {
            SubItems = new CollectionSubItemBases(this);
        }

        public string RelationId { get; set; } = "";
        public CollectionSubItemBases SubItems { get; }
    }

    public class SubItemTable : SubItemTableBase
    {
        public SubItemTable()
        {
            Lines = new PropertyTableLines(this);
            DrillDownLinks = new CollectionDrillDownLinks(this);
        }

        public PropertyTableLines Lines { get; }
        public CollectionDrillDownLinks DrillDownLinks { get; }
    }

    public class SubItemStaticTable : SubItemTableBase
    {
        public SubItemStaticTable()
        {
            Lines = new PropertyTableLinesStaticTable(this);
        }

        public PropertyTableLinesStaticTable Lines { get; }
    }

    public class SubItemChart : SubItemBase
    {
        public SubItemChart()
        {
            Definition = new PropertyChartDefinition(this);
        }

        public string SourceTablePath { get; set; } = "";
        public PropertyChartDefinition Definition { get; }
    }

    public class SubItemCrosstab : SubItemBase
    {
    }

    public class SubItemGanttChart : SubItemBase
    {
    }

    public class SubItemSubReport : SubItemCore
    {
    }

    /// <summary>
    /// The sub items of a report container or table, in print order.
    /// </summary>
    public class CollectionSubItemBases : DomCollectionBase<SubItemCore>
    {
        public CollectionSubItemBases()
        {
        }

        internal CollectionSubItemBases(DomItem parent)
            : base(parent)
        {
        }

        public SubItemTable AddNewTable() => AddItem(new SubItemTable());
        public SubItemStaticTable AddNewStaticTable() => AddItem(new SubItemStaticTable());
        public SubItemCrosstab AddNewCrosstab() => AddItem(new SubItemCrosstab());
        public SubItemGanttChart AddNewGantt() => AddItem(new SubItemGanttChart());

        public SubItemChart AddNewChart(LlChartType chartType)
        {
            var chart = AddItem(new SubItemChart());
            chart.Definition.ChartEngine.ChartType = chartType.ToString();
            return chart;
        }
    }

    /// <summary>
    /// The lines of one section of a table.
    /// </summary>
    public class CollectionTableLines<T> : DomCollectionBase<T>
        where T : TableLineBase, new()
    {
        public CollectionTableLines()
        {
        }

        internal CollectionTableLines(DomItem parent)
            : base(parent)
        {
        }

        public T AddNew() => AddItem(new T());
    }

    public class PropertyTableLines : DomItem
    {
        public PropertyTableLines()
        {
            Header = new CollectionTableLines<TableLineHeader>(this);
            GroupHeader = new CollectionTableLines<TableLineGroupHeader>(this);
            Data = new CollectionTableLines<TableLineData>(this);
            Footer = new CollectionTableLines<TableLineFooter>(this);
            GroupFooter = new CollectionTableLines<TableLineGroupFooter>(this);
        }

        internal PropertyTableLines(DomItem parent)
            : this()
        {
            ParentComponent = parent;
        }

        public CollectionTableLines<TableLineHeader> Header { get; }
        public CollectionTableLines<TableLineGroupHeader> GroupHeader { get; }
        public CollectionTableLines<TableLineData> Data { get; }
        public CollectionTableLines<TableLineFooter> Footer { get; }
        public CollectionTableLines<TableLineGroupFooter> GroupFooter { get; }
    }

    public class PropertyTableLinesStaticTable : DomItem
    {
        public PropertyTableLinesStaticTable()
        {
            Data = new CollectionTableLines<TableLineData>(this);
        }

        internal PropertyTableLinesStaticTable(DomItem parent)
            : this()
        {
            ParentComponent = parent;
        }

        public CollectionTableLines<TableLineData> Data { get; }
    }

    public abstract class TableLineBase : DomItem
    {
        protected TableLineBase()
        {
            Fields = new CollectionTableFields(this);
        }

        public string Name { get; set; } = "";
        public CollectionTableFields Fields { get; }
    }

    public class TableLineHeader : TableLineBase
    {
    }

    public class TableLineData : TableLineBase
    {
    }

    public class TableLineFooter : TableLineBase
    {
    }

    public class TableLineGroupHeader : TableLineBase
    {
    }

    public class TableLineGroupFooter : TableLineBase
    {
    }

    /// <summary>
    /// Base of the cells of a table line.
    /// </summary>
    public abstract class TableFieldBase : DomItem
    {
        protected TableFieldBase()
        {
            Filling = new PropertyFilling(this);
            Frame = new PropertyFrame(this);
        }

        public string Width { get; set; } = "0";
        public PropertyFilling Filling { get; }
        public PropertyFrame Frame { get; }
    }

    public abstract class TableField : TableFieldBase
    {
        private string _contents = "";

        /// <summary>
        /// The field's formula, checked like every formula of a project.
        /// </summary>
        public string Contents
        {
            get => _contents;
            set
            {
                CheckFormula(value);
                _contents = value ?? "";
            }
        }

        /// <summary>
        /// The height of a field's picture: a line of text.
        /// </summary>
        private const string PictureHeight = "4000";

        /// <summary>
        /// Writes an SVG of the field's cell with its contents.
        /// </summary>
        public void RenderAsSvg(string fileName)
        {
            SvgRenderer.Write(fileName, Width, PictureHeight, new[] { Contents });
        }
    }

    public class TableFieldText : TableField, IDomItemWithOutputFormatter, IDomItemWithConditionalFormatter
    {
        public TableFieldText()
        {
            Font = new PropertyFont(this);
            OutputFormatter = new PropertyOutputFormatterBase(this);
            ConditionalFormatter = new CollectionConditionalFormatterItems(this);
        }

        public PropertyFont Font { get; }
        public PropertyOutputFormatterBase OutputFormatter { get; }
        public CollectionConditionalFormatterItems ConditionalFormatter { get; }
    }

    public class TableFieldDrawing : TableField
    {
    }

    public class TableFieldBarcode : TableField, IBarcodeSourceOwner
    {
        public TableFieldBarcode()
        {
            Font = new PropertyFont(this);
            Source = new PropertyBarcodeSource(this);
        }

        public PropertyFont Font { get; }
        private PropertyBarcodeSource _source;

        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public PropertyBarcodeSource Source
        {
            get => _source;
            private set
            {
                value.ParentComponent = this;
                _source = value;
            }
        }

        void IBarcodeSourceOwner.SourceTypeChanged(PropertyBarcodeSource source)
        {
            var replacement = PropertyBarcodeSource.Create(source.BarcodeType, true, this);
            if (replacement.GetType() == source.GetType())
                return;
            replacement.TakeOver(source);
            Source = replacement;
        }
    }

    public class TableFieldCheckbox : TableField
    {
    }

    public class TableFieldPdf : TableField
    {
        public TableFieldPdf()
        {
            Definition = new PropertyPdfDefinition(this);
        }

        public PropertyPdfDefinition Definition { get; }
    }

    public class TableFieldGauge : TableField
    {
        private TableFieldGauge()
        {
            Definition = new PropertyGaugeDefinition(this);
        }

        internal TableFieldGauge(LlDomGaugeType gaugeType)
            : this()
        {
            Definition.GaugeType = gaugeType;
        }

        public PropertyGaugeDefinition Definition { get; }
    }

    public class TableFieldDataGraphic : TableField
    {
        public TableFieldDataGraphic()
        {
            Definition = new PropertyDataGraphicDefinition(this);
        }

        public PropertyDataGraphicDefinition Definition { get; }
    }

    public class TableFieldChart : TableField
    {
        public TableFieldChart()
        {
            Definition = new PropertyChartDefinition(this);
        }

        public PropertyChartDefinition Definition { get; }
    }

    public class TableFieldRtf : TableField
    {
    }

    public class TableFieldHtml : TableField
    {
    }

    public class TableFieldTable : TableField
    {
    }

    public class TableFieldExtensionObject : TableField
    {
    }

    public abstract class TableInputFieldBase : TableField
    {
    }

    public class TableInputFieldEdit : TableInputFieldBase
    {
    }

    public class TableInputFieldCheckbox : TableInputFieldBase
    {
    }

    public class TableInputFieldComboBox : TableInputFieldBase
    {
    }

    public class TableInputFieldButton : TableInputFieldBase
    {
    }

    /// <summary>
    /// The cells of a table line, left to right.
    /// </summary>
    public class CollectionTableFields : DomCollectionBase<TableFieldBase>
    {
        public CollectionTableFields()
        {
        }

        internal CollectionTableFields(DomItem parent)
            : base(parent)
        {
        }

        public TableFieldText AddNewText() => AddItem(new TableFieldText());
        public TableFieldDrawing AddNewDrawing() => AddItem(new TableFieldDrawing());
        public TableFieldBarcode AddNewBarcode() => AddItem(new TableFieldBarcode());
        public TableFieldCheckbox AddNewCheckbox() => AddItem(new TableFieldCheckbox());
        public TableFieldPdf AddNewPdf() => AddItem(new TableFieldPdf());
        public TableFieldGauge AddNewGauge(LlDomGaugeType gaugeType) => AddItem(new TableFieldGauge(gaugeType));
        public TableFieldDataGraphic AddNewDataGraphic() => AddItem(new TableFieldDataGraphic());
        public TableFieldRtf AddNewRtf() => AddItem(new TableFieldRtf());
        public TableFieldHtml AddNewHtml() => AddItem(new TableFieldHtml());
        public TableFieldTable AddNewTable() => AddItem(new TableFieldTable());
        public TableInputFieldEdit AddNewInputEdit() => AddItem(new TableInputFieldEdit());
        public TableInputFieldCheckbox AddNewInputCheckbox() => AddItem(new TableInputFieldCheckbox());
        public TableInputFieldComboBox AddNewInputComboBox() => AddItem(new TableInputFieldComboBox());
        public TableInputFieldButton AddNewInputButton() => AddItem(new TableInputFieldButton());

        public TableFieldChart AddNewChart(LlChartType chartType)
        {
            var chart = AddItem(new TableFieldChart());
            chart.Definition.ChartEngine.ChartType = chartType.ToString();
            return chart;
        }

        /// <summary>
        /// Adds a field of an extension object kind (its internal object type).
        /// </summary>
        public TableFieldExtensionObject AddNewExtensionObject(string internalObjectType)
        {
            var field = AddItem(new TableFieldExtensionObject());
            field.InternalObjectType = internalObjectType;
            return field;
        }
    }
}
