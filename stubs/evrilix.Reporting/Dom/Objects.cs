// Stand-in for the reporting engine: the report objects of a project and their collection.
using System.ComponentModel;
using Newtonsoft.Json;

namespace evrilix.Reporting.Dom
{
    /// <summary>
    /// Gauge kinds.
    /// </summary>
    public enum LlDomGaugeType
    {
        Radial = 0,
        Linear = 1
    }

    /// <summary>
    /// Base of every object on a project's page.
    /// </summary>
    public abstract class ObjectBase : DomItem
    {
        protected ObjectBase()
        {
            Position = new PropertyRect(this);
            UUID = Guid.NewGuid().ToString();
        }

        public string Name { get; set; } = "";
        public PropertyRect Position { get; }
        public int LayerId { get; set; }
        [IdentityProperty]
        public string UUID { get; set; }
        public string LinkUUID { get; set; } = "";
        public int LinkMode { get; set; }
        public string Locked { get; set; } = "False";

        /// <summary>
        /// Links this object to another one (it follows the other's position and size).
        /// </summary>
        public void LinkTo(ObjectBase target)
        {
            LinkUUID = target.UUID;
        }

        /// <summary>
        /// The text lines shown in the object's picture.
        /// </summary>
        internal virtual IEnumerable<string> GetDisplayLines()
        {
            return new[] { string.IsNullOrEmpty(Name) ? InternalObjectType : Name };
        }

        /// <summary>
        /// Writes an SVG of the object's rectangle with its text.
        /// </summary>
        public void RenderAsSvg(string fileName)
        {
            SvgRenderer.Write(fileName, Position.Left, Position.Top, Position.Width, Position.Height, GetDisplayLines());
        }
    }

    public class ObjectText : ObjectBase
    {
        public ObjectText()
        {
            Paragraphs = new CollectionParagraphs(this);
        }

        public CollectionParagraphs Paragraphs { get; }

        internal override IEnumerable<string> GetDisplayLines()
        {
            return Paragraphs.Select(p => p.Contents);
        }
    }

    public class ObjectTemplate : ObjectBase
    {
    }

    public class ObjectRtf : ObjectBase
    {
    }

    public class ObjectHtml : ObjectBase
    {
    }

    public class ObjectCrosstab : ObjectBase
    {
    }

    public class ObjectInputBase : ObjectBase
    {
    }

    public class ExtensionObject : ObjectBase
    {
    }

    public class ObjectCheckbox : ObjectBase
    {
    }

    public class ObjectPdf : ObjectBase
    {
        public ObjectPdf()
        {
            Definition = new PropertyPdfDefinition(this);
        }

        public PropertyPdfDefinition Definition { get; }
    }

    public class ObjectLine : ObjectBase
    {
        public string Width { get; set; } = "0";
        public string LineDirection { get; set; } = "0";
    }

    public class ObjectRectangle : ObjectBase
    {
        public ObjectRectangle()
        {
            Frame = new PropertyFrame(this);
            Filling = new PropertyFilling(this);
        }

        public PropertyFrame Frame { get; }
        public PropertyFilling Filling { get; }
    }

    public class ObjectEllipse : ObjectBase
    {
        public ObjectEllipse()
        {
            Frame = new PropertyFrame(this);
            Filling = new PropertyFilling(this);
        }

        public PropertyFrame Frame { get; }
        public PropertyFilling Filling { get; }
    }

    public class ObjectDrawing : ObjectBase
    {
        public ObjectDrawing()
        {
            Source = new PropertySourceFile(this);
        }

        public PropertySourceFile Source { get; }

        internal override IEnumerable<string> GetDisplayLines()
        {
            return new[] { Source.Mode == "2" ? Source.Variable : Source.Mode == "1" ? Source.Formula : Source.FileInfo.FileName };
        }
    }

    public class ObjectBarcode : ObjectBase, IBarcodeSourceOwner
    {
        public ObjectBarcode()
        {
            Source = new PropertyBarcodeSource(this);
        }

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
            var replacement = PropertyBarcodeSource.Create(source.BarcodeType, false, this);
            if (replacement.GetType() == source.GetType())
                return;
            replacement.TakeOver(source);
            Source = replacement;
        }

        internal override IEnumerable<string> GetDisplayLines()
        {
            return new[] { Source.Formula };
        }
    }

    public class ObjectChart : ObjectBase
    {
        private ObjectChart()
        {
            Definition = new PropertyChartDefinition(this);
        }

        /// <summary>
        /// Creates a chart of the given type and adds it to <paramref name="objects"/>.
        /// </summary>
        public ObjectChart(LlChartType chartType, CollectionObjectBases objects)
            : this()
        {
            Definition.ChartEngine.ChartType = chartType.ToString();
            objects.Add(this);
        }

        public PropertyChartDefinition Definition { get; }
    }

    public class ObjectGauge : ObjectBase
    {
        private ObjectGauge()
        {
            Definition = new PropertyGaugeDefinition(this);
        }

        internal ObjectGauge(LlDomGaugeType gaugeType)
            : this()
        {
            Definition.GaugeType = gaugeType;
        }

        public PropertyGaugeDefinition Definition { get; }
    }

    public class ObjectDataGraphic : ObjectBase
    {
        public ObjectDataGraphic()
        {
            Definition = new PropertyDataGraphicDefinition(this);
        }

        public PropertyDataGraphicDefinition Definition { get; }
    }

    public class ObjectReportContainer : ObjectBase
    {
        public ObjectReportContainer()
        {
            SubItems = new CollectionSubItemBases(this);
        }

        public CollectionSubItemBases SubItems { get; }

        /// <summary>
        /// The engine's string option that names the sub-item (by its index) the designer draws; empty
        /// draws the first one.
        /// </summary>
        internal const int TableRenderLayerOption = 89;

        /// <summary>
        /// The drawn sub-item's name and, for a table, one line per table line with its fields' contents.
        /// </summary>
        internal override IEnumerable<string> GetDisplayLines()
        {
            int.TryParse(FindEngine()?.Core.LlGetOptionString(TableRenderLayerOption), out var index);
            if (index < 0 || index >= SubItems.Count)
            {
                return base.GetDisplayLines();
            }
            var subItem = SubItems[index];
            var lines = new List<string> { subItem is SubItemBase b && !string.IsNullOrEmpty(b.TableId) ? b.TableId : subItem.InternalObjectType };
            IEnumerable<TableLineBase> tableLines = subItem switch
            {
                SubItemTable table => table.Lines.Header.Cast<TableLineBase>().Concat(table.Lines.GroupHeader).Concat(table.Lines.Data)
                    .Concat(table.Lines.GroupFooter).Concat(table.Lines.Footer),
                SubItemStaticTable staticTable => staticTable.Lines.Data,
                _ => Enumerable.Empty<TableLineBase>()
            };
            lines.AddRange(tableLines.Select(line => string.Join(" | ", line.Fields.OfType<TableField>().Select(f => f.Contents))));
            return lines;
        }
    }

    /// <summary>
    /// The objects of a project, in drawing order.
    /// </summary>
    public class CollectionObjectBases : DomCollectionBase<ObjectBase>
    {
        public CollectionObjectBases()
        {
        }

        internal CollectionObjectBases(DomItem parent)
            : base(parent)
        {
        }

        public ObjectText AddNewText() => AddItem(new ObjectText());
        public ObjectLine AddNewLine() => AddItem(new ObjectLine());
        public ObjectRectangle AddNewRectangle() => AddItem(new ObjectRectangle());
        public ObjectEllipse AddNewEllipse() => AddItem(new ObjectEllipse());
        public ObjectBarcode AddNewBarcode() => AddItem(new ObjectBarcode());
        public ObjectDrawing AddNewDrawing() => AddItem(new ObjectDrawing());
        public ObjectReportContainer AddNewReportContainer() => AddItem(new ObjectReportContainer());
        public ObjectCheckbox AddNewCheckbox() => AddItem(new ObjectCheckbox());
        public ObjectGauge AddNewGauge(LlDomGaugeType gaugeType) => AddItem(new ObjectGauge(gaugeType));
        public ObjectDataGraphic AddNewDataGraphic() => AddItem(new ObjectDataGraphic());
        public ObjectPdf AddNewPdf() => AddItem(new ObjectPdf());
    }
}
