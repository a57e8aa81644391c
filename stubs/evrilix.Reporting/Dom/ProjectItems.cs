// Stand-in for the reporting engine: the project-level items of the Dom (paragraphs, layers, regions,
// report parameters, variables, conditional formatters, project parameters) and their collections.
using System.ComponentModel;

namespace evrilix.Reporting.Dom
{
    public class Paragraph : DomItem
    {
        public Paragraph()
        {
            Font = new PropertyFont(this);
        }

        private string _contents = "";

        /// <summary>
        /// The paragraph's formula; once the paragraph belongs to a project an invalid formula is refused
        /// (<see cref="LL_Expression_Exception"/>) unless the engine's syntax check is off.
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

        public string Alignment { get; set; } = "0";
        public PropertyFont Font { get; }
    }

    public class CollectionParagraphs : DomCollectionBase<Paragraph>
    {
        public CollectionParagraphs()
        {
        }

        internal CollectionParagraphs(DomItem parent)
            : base(parent)
        {
        }

        public Paragraph AddNew() => AddItem(new Paragraph());
    }

    /// <summary>
    /// A layer: objects on it are shown when its condition holds.
    /// </summary>
    public class Layer : DomItem
    {
        [IdentityProperty]
        public string LayerId { get; set; } = "0";
        public string Name { get; set; } = "";

        private string _condition = "True";

        /// <summary>
        /// The layer's condition (a formula), checked like every formula of a project.
        /// </summary>
        public string Condition
        {
            get => _condition;
            set
            {
                CheckFormula(value);
                _condition = value ?? "";
            }
        }

        public string Visible { get; set; } = "1";
    }

    public class CollectionLayers : DomCollectionBase<Layer>
    {
        public CollectionLayers()
        {
        }

        internal CollectionLayers(DomItem parent)
            : base(parent)
        {
        }

        /// <summary>
        /// Adds a layer with the next free id.
        /// </summary>
        public Layer AddNew()
        {
            var id = this.Select(l => int.TryParse(l.LayerId, out var n) ? n : 0).DefaultIfEmpty(-1).Max() + 1;
            return AddItem(new Layer { LayerId = id.ToString(), Name = "Layer" + id });
        }
    }

    public class PropertyExtent : DomItem
    {
        public string Horizontal { get; set; } = "210000";
        public string Vertical { get; set; } = "297000";
    }

    public class PropertyPaper : DomItem
    {
        public PropertyPaper()
        {
            Extent = new PropertyExtent { ParentComponent = this };
        }

        public PropertyExtent Extent { get; }
    }

    /// <summary>
    /// Size of a label of a label project.
    /// </summary>
    public class PropertyRegionLayout : DomItem
    {
        public string XSize { get; set; } = "210000";
        public string YSize { get; set; } = "297000";
    }

    /// <summary>
    /// A page region (paper and label layout) of a project.
    /// </summary>
    public class Region : DomItem
    {
        public Region()
        {
            Paper = new PropertyPaper { ParentComponent = this };
            Layout = new PropertyRegionLayout { ParentComponent = this };
        }

        public string Name { get; set; } = "";

        private string _condition = "True";

        /// <summary>
        /// The region's condition (a formula), checked like every formula of a project.
        /// </summary>
        public string Condition
        {
            get => _condition;
            set
            {
                CheckFormula(value);
                _condition = value ?? "";
            }
        }

        public PropertyPaper Paper { get; }
        public PropertyRegionLayout Layout { get; }
    }

    public class CollectionRegions : DomCollectionBase<Region>
    {
        public CollectionRegions()
        {
        }

        internal CollectionRegions(DomItem parent)
            : base(parent)
        {
        }

        public Region AddNew() => AddItem(new Region { Name = "Region" + (Count + 1) });
    }

    /// <summary>
    /// A report parameter the user is asked for before printing.
    /// </summary>
    public class ReportParameter : DomItem
    {
        public ReportParameter()
        {
            Source = new PropertySource(this);
        }

        private static readonly System.Text.RegularExpressions.Regex IdentifierPattern = new System.Text.RegularExpressions.Regex("^@[A-Za-z_][A-Za-z0-9_]*$");
        private string _identifier = "";

        public string Id { get; set; } = "";

        /// <summary>
        /// The parameter's name in formulas ("@Name"). A name that is not of that form, or that another
        /// parameter of the same project already has, is refused: the identifier becomes empty.
        /// </summary>
        public string Identifier
        {
            get => _identifier;
            set
            {
                var valid = value != null && IdentifierPattern.IsMatch(value)
                    && !(ParentComponent is CollectionReportParameters list && list.Any(p => !ReferenceEquals(p, this) && string.Equals(p.Identifier, value, StringComparison.OrdinalIgnoreCase)));
                _identifier = valid ? value : "";
            }
        }

        public string Prompt { get; set; } = "";
        public string CurrentContents { get; set; } = "";
        public PropertySource Source { get; }

        /// <summary>
        /// Field (Table.Column) whose distinct values are the keys of the choices; empty for a free text.
        /// </summary>
        public string ChoiceKeyField { get; set; } = "";

        /// <summary>
        /// Field (Table.Column) shown for a choice; empty shows the key.
        /// </summary>
        public string ChoiceTextField { get; set; } = "";

        /// <summary>
        /// Id of the parameter whose selection narrows this one's choices, and the field of the choice
        /// table that holds the parent's key.
        /// </summary>
        public string ParentId { get; set; } = "";
        public string ParentField { get; set; } = "";

        public bool MultipleChoice { get; set; }
        public bool MayBeEmpty { get; set; }

        /// <summary>
        /// Pattern a value must match, and the text shown when a value is not valid.
        /// </summary>
        public string MatchPattern { get; set; } = "";
        public string ValidationFailedHint { get; set; } = "";
    }

    public class CollectionReportParameters : DomCollectionBase<ReportParameter>
    {
        public CollectionReportParameters()
        {
        }

        internal CollectionReportParameters(DomItem parent)
            : base(parent)
        {
        }

        /// <summary>
        /// Adds a parameter with an identifier ("@Parameter1", ...) and id not used yet.
        /// </summary>
        public ReportParameter AddNew()
        {
            var n = 1;
            while (this.Any(p => p.Identifier == "@Parameter" + n))
                n++;
            return AddItem(new ReportParameter { Identifier = "@Parameter" + n, Prompt = "\"Parameter" + n + "\"", Id = "{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}" });
        }
    }

    public class SumVariable : DomItem
    {
        public string Name { get; set; } = "";
        public string Contents { get; set; } = "";
    }

    public class CollectionSumVariables : DomCollectionBase<SumVariable>
    {
        public CollectionSumVariables()
        {
        }

        internal CollectionSumVariables(DomItem parent)
            : base(parent)
        {
        }

        /// <summary>
        /// Adds a sum variable with a name not used yet ("@Sum01", ...).
        /// </summary>
        public SumVariable AddNew()
        {
            var n = 1;
            while (this.Any(v => v.Name == "@Sum" + n.ToString("00")))
                n++;
            return AddItem(new SumVariable { Name = "@Sum" + n.ToString("00") });
        }
    }

    public class UserVariable : DomItem
    {
        public string Name { get; set; } = "";
        public string Contents { get; set; } = "";
    }

    public class CollectionUserVariables : DomCollectionBase<UserVariable>
    {
        public CollectionUserVariables()
        {
        }

        internal CollectionUserVariables(DomItem parent)
            : base(parent)
        {
        }

        /// <summary>
        /// Adds a user variable with a name not used yet ("@Variable01", ...).
        /// </summary>
        public UserVariable AddNew()
        {
            var n = 1;
            while (this.Any(v => v.Name == "@Variable" + n.ToString("00")))
                n++;
            return AddNew("@Variable" + n.ToString("00"), "");
        }

        public UserVariable AddNew(string name, string contents)
        {
            return AddItem(new UserVariable { Name = name, Contents = contents });
        }
    }

    public class CollectionVariableColumn : DomItem
    {
        public string Name { get; set; } = "";
        public string Contents { get; set; } = "";
    }

    public class CollectionCollectionVariableColumns : DomCollectionBase<CollectionVariableColumn>
    {
        public CollectionCollectionVariableColumns()
        {
        }

        internal CollectionCollectionVariableColumns(DomItem parent)
            : base(parent)
        {
        }

        public CollectionVariableColumn AddNew(string name) => AddItem(new CollectionVariableColumn { Name = name });
    }

    /// <summary>
    /// One row of a collection variable: its condition and its column values.
    /// </summary>
    public class CollectionVariableCollectionItem : DomItem
    {
        public CollectionVariableCollectionItem()
        {
            Items = new CollectionCollectionVariableColumns(this);
        }

        public string Condition { get; set; } = "True";
        public CollectionCollectionVariableColumns Items { get; }
    }

    public class CollectionCollectionVariableItems : DomCollectionBase<CollectionVariableCollectionItem>
    {
        public CollectionCollectionVariableItems()
        {
        }

        internal CollectionCollectionVariableItems(DomItem parent)
            : base(parent)
        {
        }

        public CollectionVariableCollectionItem AddNew(string condition) => AddItem(new CollectionVariableCollectionItem { Condition = condition });
    }

    public class CollectionVariable : DomItem
    {
        public CollectionVariable()
        {
            Items = new CollectionCollectionVariableItems(this);
        }

        public string NamePrefix { get; set; } = "";
        public CollectionCollectionVariableItems Items { get; }
    }

    public class CollectionCollectionVariables : DomCollectionBase<CollectionVariable>
    {
        public CollectionCollectionVariables()
        {
        }

        internal CollectionCollectionVariables(DomItem parent)
            : base(parent)
        {
        }

        /// <summary>
        /// Adds a collection variable; a name prefix already in use throws.
        /// </summary>
        public CollectionVariable AddNew(string namePrefix)
        {
            if (this.Any(v => v.NamePrefix == namePrefix))
                throw new LL_InvalidOperation_Exception("A collection variable named " + namePrefix + " exists already.");
            return AddItem(new CollectionVariable { NamePrefix = namePrefix });
        }
    }

    public class ConditionalFormatterItem : DomItem
    {
        public string Condition { get; set; } = "True";
    }

    public class CollectionConditionalFormatterItems : DomCollectionBase<ConditionalFormatterItem>
    {
        public CollectionConditionalFormatterItems()
        {
        }

        internal CollectionConditionalFormatterItems(DomItem parent)
            : base(parent)
        {
        }

        public ConditionalFormatterItem AddNew() => AddItem(new ConditionalFormatterItem());
    }

    /// <summary>
    /// A drill-down link of a table: a click on a data row prints the target project with the rows
    /// of the child table that the relation gives for that row.
    /// </summary>
    public class DrillDownLink : DomItem
    {
        public string TargetProject { get; set; } = "";
        public string Relation { get; set; } = "";
    }

    public class CollectionDrillDownLinks : DomCollectionBase<DomItem>
    {
        public CollectionDrillDownLinks()
        {
        }

        internal CollectionDrillDownLinks(DomItem parent)
            : base(parent)
        {
        }
    }

    /// <summary>
    /// A named project setting ("LL.ProjectDescription", ...).
    /// </summary>
    public class ProjectParameter : DomItem
    {
        public string Name { get; set; } = "";
        public string Contents { get; set; } = "";

        [Browsable(false)]
        public string LocalizedName => Name;

        [Browsable(false)]
        public bool IsVisible { get; set; } = true;

        internal const string DefaultDesignScheme = "\"Default\"";

        /// <summary>
        /// The engine's design schemes (the choices of "LL.DesignScheme"): key (a formula) -> name and
        /// the colours the scheme uses.
        /// </summary>
        private static readonly (string Key, string Name, string Colors)[] DesignSchemes =
        {
            (DefaultDesignScheme, "Default", "#000000 #808080 #C0C0C0"),
            ("\"Blue\"", "Blue", "#1F3864 #2E75B6 #BDD7EE"),
            ("\"Green\"", "Green", "#385723 #70AD47 #C5E0B4"),
        };

        /// <summary>
        /// The choices of this parameter ("" stands for the parameter itself): the design schemes for
        /// "LL.DesignScheme", none for the others.
        /// </summary>
        public override Dictionary<string, string> GetPropertyValues(string propertyName)
        {
            if (propertyName == "" && Name == "LL.DesignScheme")
                return DesignSchemes.ToDictionary(s => s.Key, s => s.Name);
            return base.GetPropertyValues(propertyName);
        }

        /// <summary>
        /// "ContentsDetails_&lt;scheme&gt;" gives the description of a design scheme ("Colors⇒..."); other
        /// names are the parameter's own properties.
        /// </summary>
        public override string GetProperty(string propertyName, bool throwIfUnknown)
        {
            const string details = "ContentsDetails_";
            if (Name == "LL.DesignScheme" && propertyName.StartsWith(details, StringComparison.Ordinal))
            {
                var key = propertyName.Substring(details.Length);
                foreach (var scheme in DesignSchemes)
                {
                    if (scheme.Key.Trim('"') == key)
                        return "Colors⇒" + scheme.Colors;
                }
            }
            return base.GetProperty(propertyName, throwIfUnknown);
        }
    }

    public class CollectionProjectParameters : DomCollectionBase<ProjectParameter>
    {
        public CollectionProjectParameters()
        {
        }

        internal CollectionProjectParameters(DomItem parent)
            : base(parent)
        {
        }

        internal ProjectParameter AddNew(string name, string contents) => AddItem(new ProjectParameter { Name = name, Contents = contents });
    }
}
