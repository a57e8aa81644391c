// Stand-in for the reporting engine: the designer workspace of a ListLabel instance.
namespace evrilix.Reporting
{
    /// <summary>
    /// Languages offered in the designer.
    /// </summary>
    public class DesignerLanguages
    {
        public List<int> LCIDs { get; } = new List<int>();
    }

    /// <summary>
    /// Description of a function of the expression language.
    /// </summary>
    public class FunctionInfo
    {
        private readonly List<Tuple<LlExprType, string>> _parameters;

        internal FunctionInfo(string name, LlExprType returnType, int minParameters, params Tuple<LlExprType, string>[] parameters)
        {
            Name = name;
            ReturnType = returnType;
            _parameters = new List<Tuple<LlExprType, string>>(parameters);
            ParameterRestrictions = Tuple.Create(minParameters, _parameters.Count);
        }

        public string Name { get; }

        public LlExprType ReturnType { get; }

        /// <summary>
        /// Minimum and maximum number of parameters.
        /// </summary>
        public Tuple<int, int> ParameterRestrictions { get; }

        /// <summary>
        /// Type and name of the parameter with the 1-based index.
        /// </summary>
        public Tuple<LlExprType, string> GetParameterInfo(int index)
        {
            if (index < 1 || index > _parameters.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }
            return _parameters[index - 1];
        }
    }

    /// <summary>
    /// Settings of the designer: prohibited functions, languages, available functions.
    /// </summary>
    public class DesignerWorkspace
    {
        private static readonly FunctionInfo[] _functions =
        {
            new FunctionInfo("Date$", LlExprType.String, 1, Tuple.Create(LlExprType.Date, "Date"), Tuple.Create(LlExprType.String, "Format")),
            new FunctionInfo("DateTime", LlExprType.Date, 3, Tuple.Create(LlExprType.Number, "Year"), Tuple.Create(LlExprType.Number, "Month"), Tuple.Create(LlExprType.Number, "Day"), Tuple.Create(LlExprType.Number, "Hour"), Tuple.Create(LlExprType.Number, "Minute"), Tuple.Create(LlExprType.Number, "Second")),
            new FunctionInfo("Fstr$", LlExprType.String, 2, Tuple.Create(LlExprType.Number, "Value"), Tuple.Create(LlExprType.String, "Format")),
            new FunctionInfo("Now", LlExprType.Date, 0),
            new FunctionInfo("Null", LlExprType.Undefined, 0),
            new FunctionInfo("Page", LlExprType.Number, 0),
            new FunctionInfo("Sum", LlExprType.Number, 1, Tuple.Create(LlExprType.Number, "Value"), Tuple.Create(LlExprType.Boolean, "Reset")),
        };

        private readonly List<string> _passedProhibitions = new List<string>();

        public List<string> ProhibitedFunctions { get; } = new List<string>();

        public DesignerLanguages DesignerLanguages { get; } = new DesignerLanguages();

        /// <summary>
        /// Names of the functions that are not prohibited.
        /// </summary>
        public IEnumerable<string> AvailableFunctions
        {
            get
            {
                return _functions.Select(f => f.Name)
                    .Where(name => !_passedProhibitions.Contains(name, StringComparer.OrdinalIgnoreCase))
                    .ToList();
            }
        }

        /// <summary>
        /// Applies <see cref="ProhibitedFunctions"/>.
        /// </summary>
        public void PassProhibitions()
        {
            _passedProhibitions.Clear();
            _passedProhibitions.AddRange(ProhibitedFunctions);
        }

        public FunctionInfo GetFunctionInfo(string functionName)
        {
            return _functions.FirstOrDefault(f => string.Equals(f.Name, functionName, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>
    /// File extensions of the project types.
    /// </summary>
    public class FileExtensions
    {
        /// <summary>
        /// Extension (without dot) of a project file of the type.
        /// </summary>
        public string GetFileExtension(LlProject projectType, LlFileType fileType)
        {
            switch (projectType)
            {
                case LlProject.Label:
                    return "lbl";
                case LlProject.Card:
                    return "crd";
                default:
                    return "lst";
            }
        }
    }
}
