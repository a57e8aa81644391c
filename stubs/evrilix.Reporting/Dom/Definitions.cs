// Stand-in for the reporting engine: the definitions of charts, gauges, data graphics and PDF objects.
namespace evrilix.Reporting.Dom
{
    /// <summary>
    /// The engine of a chart; <see cref="ChartType"/> holds the name of the chart type.
    /// </summary>
    public class PropertyChartEngineBase : DomItem
    {
        public PropertyChartEngineBase()
        {
        }

        internal PropertyChartEngineBase(DomItem parent)
            : base(parent)
        {
        }

        public string ChartType { get; set; } = "";
    }

    public class PropertyChartDefinition : DomItem
    {
        public PropertyChartDefinition()
        {
            ChartEngine = new PropertyChartEngineBase(this);
        }

        internal PropertyChartDefinition(DomItem parent)
            : this()
        {
            ParentComponent = parent;
        }

        public PropertyChartEngineBase ChartEngine { get; }
    }

    /// <summary>
    /// Chart helpers.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// The chart type of a chart engine; an unknown name gives the default chart type.
        /// </summary>
        public static LlChartType SafeChartTypeCast(PropertyChartEngineBase chartEngine)
        {
            return chartEngine != null && Enum.TryParse(chartEngine.ChartType, out LlChartType chartType) ? chartType : default;
        }

        /// <summary>
        /// Switches a chart definition to another chart type.
        /// </summary>
        public static void AdjustChartDefinitionSettings(LlChartType chartType, PropertyChartDefinition definition)
        {
            definition.ChartEngine.ChartType = chartType.ToString();
        }
    }

    public class SignalItem : DomItem
    {
        private SignalItem()
        {
        }

        /// <summary>
        /// Creates a signal range and appends it to <paramref name="list"/>.
        /// </summary>
        public SignalItem(CollectionSignalItems list)
        {
            list.AddItem(this);
        }
    }

    public class TextItem : DomItem
    {
        private TextItem()
        {
        }

        /// <summary>
        /// Creates a label and appends it to <paramref name="list"/>.
        /// </summary>
        public TextItem(CollectionTextItems list)
        {
            list.AddItem(this);
        }
    }

    public class IconRangeItem : DomItem
    {
        private IconRangeItem()
        {
        }

        /// <summary>
        /// Creates an icon range and appends it to <paramref name="list"/>.
        /// </summary>
        public IconRangeItem(CollectionIconRangeItems list)
        {
            list.AddItem(this);
        }
    }

    public class ColorRangeItem : DomItem
    {
        private ColorRangeItem()
        {
        }

        /// <summary>
        /// Creates a color range and appends it to <paramref name="list"/>.
        /// </summary>
        public ColorRangeItem(CollectionColorRangeItems list)
        {
            list.AddItem(this);
        }
    }

    public class CollectionSignalItems : DomArrayBase<SignalItem>
    {
    }

    public class CollectionTextItems : DomArrayBase<TextItem>
    {
    }

    public class CollectionIconRangeItems : DomArrayBase<IconRangeItem>
    {
    }

    public class CollectionColorRangeItems : DomArrayBase<ColorRangeItem>
    {
    }

    public class PropertySignalRanges : DomItem
    {
        public PropertySignalRanges()
        {
            List = new CollectionSignalItems { ParentComponent = this };
        }

        public CollectionSignalItems List { get; }
    }

    public class PropertyLabels : DomItem
    {
        public PropertyLabels()
        {
            List = new CollectionTextItems { ParentComponent = this };
        }

        public CollectionTextItems List { get; }
    }

    public class PropertyGaugeDefinition : DomItem
    {
        public PropertyGaugeDefinition()
        {
            SignalRanges = new PropertySignalRanges { ParentComponent = this };
            Labels = new PropertyLabels { ParentComponent = this };
        }

        internal PropertyGaugeDefinition(DomItem parent)
            : this()
        {
            ParentComponent = parent;
        }

        public LlDomGaugeType GaugeType { get; set; }
        public PropertySignalRanges SignalRanges { get; }
        public PropertyLabels Labels { get; }
    }

    public class PropertyIconRanges : DomItem
    {
        public PropertyIconRanges()
        {
            List = new CollectionIconRangeItems { ParentComponent = this };
        }

        public CollectionIconRangeItems List { get; }
    }

    public class PropertyColorRanges : DomItem
    {
        public PropertyColorRanges()
        {
            List = new CollectionColorRangeItems { ParentComponent = this };
        }

        public CollectionColorRangeItems List { get; }
    }

    public class PropertyDataGraphicIcon : DomItem
    {
        public PropertyDataGraphicIcon()
        {
            IconRanges = new PropertyIconRanges { ParentComponent = this };
        }

        public PropertyIconRanges IconRanges { get; }
    }

    public class PropertyDataGraphicBar : DomItem
    {
        public PropertyDataGraphicBar()
        {
            ColorRanges = new PropertyColorRanges { ParentComponent = this };
        }

        public PropertyColorRanges ColorRanges { get; }
    }

    public class PropertyDataGraphicDefinition : DomItem
    {
        public PropertyDataGraphicDefinition()
        {
            Icon = new PropertyDataGraphicIcon { ParentComponent = this };
            Bar = new PropertyDataGraphicBar { ParentComponent = this };
        }

        internal PropertyDataGraphicDefinition(DomItem parent)
            : this()
        {
            ParentComponent = parent;
        }

        public PropertyDataGraphicIcon Icon { get; }
        public PropertyDataGraphicBar Bar { get; }
    }

    public class PropertyPdfDefinition : DomItem
    {
        public PropertyPdfDefinition()
        {
            Source = new PropertySourceFile(this);
        }

        internal PropertyPdfDefinition(DomItem parent)
            : this()
        {
            ParentComponent = parent;
        }

        public PropertySourceFile Source { get; }
    }
}
