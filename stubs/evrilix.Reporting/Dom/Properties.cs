// Stand-in for the reporting engine: the property objects of the Dom (position, font, frame, filling,
// sources, layout, output formatter ...).
using System.ComponentModel;

namespace evrilix.Reporting.Dom
{
    /// <summary>
    /// Position and size of an object, as formulas.
    /// </summary>
    public class PropertyRect : DomItem
    {
        public PropertyRect()
        {
        }

        internal PropertyRect(DomItem parent)
            : base(parent)
        {
        }

        public string Left { get; set; } = "0";
        public string Top { get; set; } = "0";
        public string Width { get; set; } = "0";
        public string Height { get; set; } = "0";
    }

    public class PropertyFont : DomItem
    {
        public PropertyFont()
        {
        }

        internal PropertyFont(DomItem parent)
            : base(parent)
        {
        }

        public string Default { get; set; } = "True";
        public string FaceName { get; set; } = "\"Arial\"";
        public string Size { get; set; } = "10";
        public string Bold { get; set; } = "False";
        public string Color { get; set; } = "0";
    }

    /// <summary>
    /// A font taken over from another item's "Font" object.
    /// </summary>
    public class PropertyFontExt : PropertyFont
    {
        public PropertyFontExt()
        {
        }

        public PropertyFontExt(DomItem font)
        {
            CopyFrom(font);
        }
    }

    public class PropertyFrame : DomItem
    {
        public PropertyFrame()
        {
        }

        internal PropertyFrame(DomItem parent)
            : base(parent)
        {
        }

        public string Width { get; set; } = "0";
    }

    public class PropertyFileInfo : DomItem
    {
        public PropertyFileInfo()
        {
        }

        internal PropertyFileInfo(DomItem parent)
            : base(parent)
        {
        }

        public string FileName { get; set; } = "";
    }

    public class PropertyBitmap : DomItem
    {
        public PropertyBitmap()
        {
            FileInfo = new PropertyFileInfo(this);
        }

        internal PropertyBitmap(DomItem parent)
            : this()
        {
            ParentComponent = parent;
        }

        public PropertyFileInfo FileInfo { get; }
    }

    public class PropertyFilling : DomItem
    {
        public PropertyFilling()
        {
            Bitmap = new PropertyBitmap(this);
        }

        internal PropertyFilling(DomItem parent)
            : this()
        {
            ParentComponent = parent;
        }

        public string Style { get; set; } = "0";
        public PropertyBitmap Bitmap { get; }
    }

    /// <summary>
    /// Source of a drawing or document: Mode 0 file, 1 formula, 2 variable.
    /// </summary>
    public class PropertySourceFile : DomItem
    {
        public PropertySourceFile()
        {
            FileInfo = new PropertyFileInfo(this);
        }

        internal PropertySourceFile(DomItem parent)
            : this()
        {
            ParentComponent = parent;
        }

        public string Mode { get; set; } = "0";
        public string Formula { get; set; } = "";
        public string Variable { get; set; } = "";
        public PropertyFileInfo FileInfo { get; }
    }

    /// <summary>
    /// The data source of a report parameter.
    /// </summary>
    public class PropertySource : DomItem, IDomItemWithOutputFormatter
    {
        public PropertySource()
        {
            OutputFormatter = new PropertyOutputFormatterBase(this);
        }

        internal PropertySource(DomItem parent)
            : this()
        {
            ParentComponent = parent;
        }

        public PropertyOutputFormatterBase OutputFormatter { get; }
    }

    /// <summary>
    /// How a value is formatted for output.
    /// </summary>
    public class PropertyOutputFormatterBase : DomItem
    {
        public PropertyOutputFormatterBase()
        {
        }

        internal PropertyOutputFormatterBase(DomItem parent)
            : base(parent)
        {
        }

        public string FormatterType { get; set; } = "0";
    }

    /// <summary>
    /// Items that have an output formatter.
    /// </summary>
    public interface IDomItemWithOutputFormatter
    {
        PropertyOutputFormatterBase OutputFormatter { get; }
    }

    /// <summary>
    /// Items that have a list of conditional formatters.
    /// </summary>
    public interface IDomItemWithConditionalFormatter
    {
        CollectionConditionalFormatterItems ConditionalFormatter { get; }
    }

    /// <summary>
    /// Source of a barcode: Mode 0 text and value, 1 formula. The kind of barcode decides the source's
    /// class; setting <see cref="BarcodeType"/> on a source held by a barcode replaces it by the fitting kind.
    /// </summary>
    public class PropertyBarcodeSource : DomItem
    {
        private LlBarcodeType _barcodeType;

        public PropertyBarcodeSource()
        {
        }

        internal PropertyBarcodeSource(DomItem parent)
            : base(parent)
        {
        }

        private string _formula = "";

        public string Mode { get; set; } = "0";

        /// <summary>
        /// The barcode's value as a formula (Mode 1); checked like every formula of a project.
        /// </summary>
        public string Formula
        {
            get => _formula;
            set
            {
                CheckFormula(value);
                _formula = value ?? "";
            }
        }

        public LlBarcodeType BarcodeType
        {
            get => _barcodeType;
            set
            {
                _barcodeType = value;
                if (ParentComponent is IBarcodeSourceOwner owner)
                    owner.SourceTypeChanged(this);
            }
        }

        /// <summary>
        /// Takes over id, mode and formula of the source this one replaces (the formula as it is, unchecked).
        /// </summary>
        internal void TakeOver(PropertyBarcodeSource source)
        {
            InternalId = source.InternalId;
            Mode = source.Mode;
            _formula = source._formula;
        }

        internal static PropertyBarcodeSource Create(LlBarcodeType type, bool forTableField, DomItem parent)
        {
            PropertyBarcodeSource source;
            if (type == LlBarcodeType.PremiumAddress)
                source = forTableField ? new PropertyTableFieldPremiumAddressBarcodeSource() : new PropertyPremiumAddressBarcodeSource();
            else if (type == LlBarcodeType.EPC)
                source = forTableField ? new PropertyTableFieldEPCBarcodeSource() : new PropertyEPCBarcodeSource();
            else
                source = new PropertyBarcodeSource();
            source.ParentComponent = parent;
            source._barcodeType = type;
            return source;
        }
    }

    /// <summary>
    /// Objects holding a barcode source; they swap the source when its barcode type changes.
    /// </summary>
    internal interface IBarcodeSourceOwner
    {
        void SourceTypeChanged(PropertyBarcodeSource source);
    }

    public class PropertyPremiumAddress : DomItem
    {
    }

    public class PropertyEPC : DomItem
    {
    }

    public class PropertyPremiumAddressBarcodeSource : PropertyBarcodeSource
    {
        public PropertyPremiumAddressBarcodeSource()
        {
            PremiumAdress = new PropertyPremiumAddress { ParentComponent = this };
        }

        public PropertyPremiumAddress PremiumAdress { get; }
    }

    public class PropertyEPCBarcodeSource : PropertyBarcodeSource
    {
        public PropertyEPCBarcodeSource()
        {
            EPC = new PropertyEPC { ParentComponent = this };
        }

        public PropertyEPC EPC { get; }
    }

    public class PropertyTableFieldPremiumAddressBarcodeSource : PropertyBarcodeSource
    {
        public PropertyTableFieldPremiumAddressBarcodeSource()
        {
            PremiumAdress = new PropertyPremiumAddress { ParentComponent = this };
        }

        public PropertyPremiumAddress PremiumAdress { get; }
    }

    public class PropertyTableFieldEPCBarcodeSource : PropertyBarcodeSource
    {
        public PropertyTableFieldEPCBarcodeSource()
        {
            EPC = new PropertyEPC { ParentComponent = this };
        }

        public PropertyEPC EPC { get; }
    }

    /// <summary>
    /// A ruler guide of the design space.
    /// </summary>
    public class RulerGuide : DomItem
    {
        private RulerGuide()
        {
        }

        public RulerGuide(CollectionRulerGuides list)
        {
            list.Add(this);
        }

        public int Position { get; set; }
        public bool Locked { get; set; }
        public int CatchRangePixels { get; set; }
    }

    public class CollectionRulerGuides : DomCollectionBase<RulerGuide>
    {
        public CollectionRulerGuides()
        {
        }

        internal CollectionRulerGuides(DomItem parent)
            : base(parent)
        {
        }
    }

    public class PropertyRulerGuides : DomItem
    {
        public PropertyRulerGuides()
        {
            Horizontal = new CollectionRulerGuides(this);
            Vertical = new CollectionRulerGuides(this);
        }

        internal PropertyRulerGuides(DomItem parent)
            : this()
        {
            ParentComponent = parent;
        }

        public CollectionRulerGuides Horizontal { get; }
        public CollectionRulerGuides Vertical { get; }
    }

    /// <summary>
    /// The snapping grid of the design space.
    /// </summary>
    public class PropertyGrid : DomItem
    {
        public PropertyGrid()
        {
        }

        internal PropertyGrid(DomItem parent)
            : base(parent)
        {
        }

    }

    /// <summary>
    /// The design space layout of a project.
    /// </summary>
    public class PropertyLayoutBase : DomItem
    {
        public PropertyLayoutBase()
        {
            Grid = new PropertyGrid(this);
            RulerGuides = new PropertyRulerGuides(this);
        }

        internal PropertyLayoutBase(DomItem parent)
            : this()
        {
            ParentComponent = parent;
        }

        public PropertyGrid Grid { get; }
        public PropertyRulerGuides RulerGuides { get; }
    }
}
