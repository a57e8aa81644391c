// Stand-in for the reporting engine: the base of every object of the project model (the Dom),
// with the reflection-based property access the designer uses.
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using Newtonsoft.Json;

namespace evrilix.Reporting.Dom
{
    /// <summary>
    /// Kind of a Dom property as the property grid sees it.
    /// </summary>
    public enum LlDomPropertyType
    {
        None = 0,
        String = 1,
        Boolean = 2,
        Number = 3,
        Enumeration = 4,
        Object = 5,
        Collection = 6
    }

    /// <summary>
    /// Base of every item of the project model. Values are held in plain properties; the
    /// string-based access (GetProperty/SetProperty) and the property grid helpers read them by reflection.
    /// </summary>
    public abstract class DomItem
    {
        protected DomItem()
        {
            InternalId = Guid.NewGuid().ToString();
            InternalObjectType = GetType().Name;
        }

        protected DomItem(DomItem parent)
            : this()
        {
            ParentComponent = parent;
        }

        /// <summary>
        /// The item that holds this one (a collection or an object); not part of the saved data.
        /// </summary>
        [JsonIgnore]
        internal DomItem ParentComponent { get; set; }

        [Browsable(false)]
        public string InternalId { get; set; }

        [Browsable(false)]
        public string InternalObjectType { get; set; }

        [Browsable(false)]
        public string ObjectTypeForPropertyGrid => GetType().Name;

        #region value access

        private static bool IsValueType(Type type)
        {
            return type == typeof(string) || type.IsPrimitive || type.IsEnum || type == typeof(decimal)
                || (Nullable.GetUnderlyingType(type) is Type t && (t.IsPrimitive || t.IsEnum));
        }

        internal static string ValueToString(object value)
        {
            switch (value)
            {
                case null:
                    return "";
                case bool b:
                    return b ? "True" : "False";
                case Enum e:
                    return Convert.ToInt64(e, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                default:
                    return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        internal static object StringToValue(string value, Type type)
        {
            var underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null)
            {
                if (string.IsNullOrEmpty(value))
                    return null;
                type = underlying;
            }
            if (type == typeof(string))
                return value;
            if (type == typeof(bool))
                return value == "1" || string.Equals(value, "True", StringComparison.OrdinalIgnoreCase);
            if (type.IsEnum)
                return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) ? Enum.ToObject(type, n) : Enum.Parse(type, value, true);
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        private static PropertyInfo FindProperty(object owner, string name)
        {
            return owner?.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
        }

        /// <summary>
        /// Walks a dotted path ("Font.Size") to the object that holds the last part.
        /// </summary>
        private object ResolveOwner(string path, out string lastName)
        {
            object owner = this;
            var parts = path.Split('.');
            for (var i = 0; i < parts.Length - 1 && owner != null; i++)
                owner = FindProperty(owner, parts[i])?.GetValue(owner);
            lastName = parts[parts.Length - 1];
            return owner;
        }

        /// <summary>
        /// Returns the value of a property as text; an unknown property throws when <paramref name="throwIfUnknown"/>
        /// is set and gives an empty string otherwise.
        /// </summary>
        public virtual string GetProperty(string propertyName, bool throwIfUnknown)
        {
            var owner = ResolveOwner(propertyName, out var name);
            var property = FindProperty(owner, name);
            if (property == null || !IsValueType(property.PropertyType))
            {
                if (throwIfUnknown)
                    throw new LL_InvalidOperation_Exception("Unknown property: " + propertyName);
                return "";
            }
            return ValueToString(property.GetValue(owner));
        }

        /// <summary>
        /// Sets a property from its text.
        /// </summary>
        public void SetProperty(string propertyName, string value)
        {
            var owner = ResolveOwner(propertyName, out var name);
            var property = FindProperty(owner, name);
            if (property == null || !property.CanWrite || !IsValueType(property.PropertyType))
                throw new LL_InvalidOperation_Exception("Unknown or read-only property: " + propertyName);
            object converted;
            try
            {
                converted = StringToValue(value, property.PropertyType);
            }
            catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is OverflowException)
            {
                throw new LL_InvalidOperation_Exception("Invalid value for " + propertyName + ": " + value);
            }
            property.SetValue(owner, converted, BindingFlags.DoNotWrapExceptions, null, null, null);
        }

        /// <summary>
        /// Returns a sub object (for example "Font") by name.
        /// </summary>
        public DomItem GetObject(string objectName, bool throwIfUnknown)
        {
            var owner = ResolveOwner(objectName, out var name);
            var value = FindProperty(owner, name)?.GetValue(owner) as DomItem;
            if (value == null && throwIfUnknown)
                throw new LL_InvalidOperation_Exception("Unknown object: " + objectName);
            return value;
        }

        /// <summary>
        /// The engine option that switches the formula syntax check off (1) while set.
        /// </summary>
        internal const int FormulaSyntaxCheckOption = 377;

        /// <summary>
        /// The engine of the project this item belongs to; null while the item is not part of a project.
        /// </summary>
        internal ListLabel FindEngine()
        {
            return FindProject()?.Parent;
        }

        private ProjectBase FindProject()
        {
            var item = this;
            while (item != null && item is not ProjectBase)
                item = item.ParentComponent;
            return item as ProjectBase;
        }

        /// <summary>
        /// Checks a formula of an item that belongs to a project through the engine's expression
        /// evaluation (the data's fields and the project's report parameters and variables are known);
        /// an invalid formula throws <see cref="LL_Expression_Exception"/> unless the engine's syntax
        /// check is switched off.
        /// </summary>
        internal void CheckFormula(string formula)
        {
            var project = FindProject();
            var engine = project?.Parent;
            if (engine == null || string.IsNullOrWhiteSpace(formula) || engine.Core.LlGetOption(FormulaSyntaxCheckOption) != 0)
                return;
            var identifiers = new Dictionary<string, object>();
            foreach (var parameter in project.ReportParameters)
                identifiers[parameter.Identifier] = parameter.CurrentContents;
            foreach (var variable in project.SumVariables)
                identifiers[variable.Name] = 0d;
            foreach (var variable in project.UserVariables)
                identifiers[variable.Name] = "";
            var evaluator = new ExpressionEvaluator(engine, true) { CurrentRow = identifiers };
            if (!evaluator.TryEvaluate(formula.Trim(), out _, out _, out var error))
                throw new LL_Expression_Exception(error);
        }

        #endregion

        #region copy

        /// <summary>
        /// Copies the values of another item of the same kind into this one.
        /// </summary>
        public void CopyFrom(DomItem source, bool forceSaveInvalidFormula = false)
        {
            CopyFrom(source, false, false, forceSaveInvalidFormula);
        }

        /// <summary>
        /// Copies the values of another item into this one: plain values are assigned, sub objects are
        /// copied into the existing ones, collections are replaced by copies of the source's items (unless
        /// <paramref name="ignoreCollections"/>). With <paramref name="overwrite"/> the internal ids are taken
        /// over as well, otherwise this item and new collection items keep their own ids.
        /// </summary>
        public void CopyFrom(DomItem source, bool ignoreCollections, bool overwrite, bool forceSaveInvalidFormula)
        {
            if (source == null || ReferenceEquals(source, this))
                return;
            if (overwrite)
                InternalId = source.InternalId;
            // Forcing an invalid formula switches the engine's formula syntax check off for the copy.
            var core = forceSaveInvalidFormula ? FindEngine()?.Core : null;
            var syntaxCheckOff = core?.LlGetOption(FormulaSyntaxCheckOption) ?? 0;
            core?.LlSetOption(FormulaSyntaxCheckOption, 1);
            try
            {
                CopyValues(source, ignoreCollections, overwrite, forceSaveInvalidFormula);
            }
            finally
            {
                core?.LlSetOption(FormulaSyntaxCheckOption, syntaxCheckOff);
            }
        }

        internal virtual void CopyValues(DomItem source, bool ignoreCollections, bool overwrite, bool forceSaveInvalidFormula)
        {
            foreach (var property in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.GetIndexParameters().Length > 0 || property.DeclaringType == typeof(DomItem))
                    continue;
                var sourceProperty = source.GetType().GetProperty(property.Name, BindingFlags.Public | BindingFlags.Instance);
                if (sourceProperty == null || sourceProperty.GetIndexParameters().Length > 0)
                    continue;
                if (!overwrite && property.IsDefined(typeof(IdentityPropertyAttribute), true))
                    continue;
                var sourceValue = sourceProperty.GetValue(source);
                if (IsValueType(property.PropertyType) || property.PropertyType == typeof(byte[]))
                {
                    if (property.CanWrite && property.PropertyType.IsAssignableFrom(sourceProperty.PropertyType))
                        property.SetValue(this, sourceValue, BindingFlags.DoNotWrapExceptions, null, null, null);
                    continue;
                }
                var ownValue = property.GetValue(this);
                if (ownValue == null && sourceValue is DomItem newItem && property.CanWrite && property.PropertyType.IsInstanceOfType(newItem))
                {
                    property.SetValue(this, CreateCopy(newItem, this, overwrite, forceSaveInvalidFormula));
                    continue;
                }
                if (ownValue is DomItem ownItem && sourceValue is DomItem sourceItem)
                {
                    if (ignoreCollections && ownItem is IDomCollection)
                        continue;
                    if (overwrite)
                        ownItem.InternalId = sourceItem.InternalId;
                    ownItem.CopyValues(sourceItem, ignoreCollections, overwrite, forceSaveInvalidFormula);
                }
            }
        }

        /// <summary>
        /// Creates a copy of an item (same type, values copied) that belongs to <paramref name="parent"/>.
        /// </summary>
        internal static DomItem CreateCopy(DomItem source, DomItem parent, bool overwrite, bool forceSaveInvalidFormula)
        {
            var copy = (DomItem)Activator.CreateInstance(source.GetType(), nonPublic: true);
            copy.ParentComponent = parent;
            copy.InternalObjectType = source.InternalObjectType;
            copy.CopyFrom(source, false, overwrite, forceSaveInvalidFormula);
            return copy;
        }

        #endregion

        #region property metadata for the property grid

        private PropertyDescriptor Describe(string propertyName)
        {
            return TypeDescriptor.GetProperties(this)[propertyName];
        }

        public string GetLlPropertyNameFromPropertyName(string propertyName)
        {
            return propertyName;
        }

        /// <summary>
        /// The category (group) of a property: its [Category] text.
        /// </summary>
        public string GetPropertyCategory(string propertyName, string attributeName)
        {
            var descriptor = Describe(propertyName);
            return descriptor == null ? "" : descriptor.Category;
        }

        public bool PropertyExists(string propertyName)
        {
            var descriptor = Describe(propertyName);
            return descriptor != null && IsValueType(descriptor.PropertyType);
        }

        public bool ObjectExists(string propertyName)
        {
            var descriptor = Describe(propertyName);
            return descriptor != null && typeof(DomItem).IsAssignableFrom(descriptor.PropertyType);
        }

        public string ModifyGroupName(string propertyName, string groupName)
        {
            return groupName;
        }

        /// <summary>
        /// The stand-in knows no custom commands; every command answers with an empty text.
        /// </summary>
        public string GetPropertyCustomCommand(string propertyName, string command)
        {
            return "";
        }

        public LlDomPropertyType GetPropertyType(string propertyName, ref int indentSize)
        {
            var descriptor = Describe(propertyName);
            if (descriptor == null)
                return LlDomPropertyType.None;
            var type = Nullable.GetUnderlyingType(descriptor.PropertyType) ?? descriptor.PropertyType;
            if (type == typeof(string))
                return LlDomPropertyType.String;
            if (type == typeof(bool))
                return LlDomPropertyType.Boolean;
            if (type.IsEnum)
                return LlDomPropertyType.Enumeration;
            if (type.IsPrimitive)
                return LlDomPropertyType.Number;
            if (typeof(IEnumerable).IsAssignableFrom(type))
                return LlDomPropertyType.Collection;
            return LlDomPropertyType.Object;
        }

        /// <summary>
        /// Name of the sub property that stands for a sub object's contents; the stand-in's objects have none.
        /// </summary>
        public string GetPropertyAliasForContents(string propertyName)
        {
            return null;
        }

        public string GetPath(string propertyName)
        {
            return propertyName;
        }

        public string GetPropertyPositionHint(string propertyName)
        {
            return "";
        }

        public string GetPropertyDescription(string propertyName)
        {
            return Describe(propertyName)?.Description ?? "";
        }

        public string GetPropertyEditorName(string propertyName)
        {
            return "";
        }

        public bool? GetPropertyEnabledUI(string propertyName, bool defaultValue)
        {
            var descriptor = Describe(propertyName);
            return descriptor == null ? defaultValue : !descriptor.IsReadOnly || typeof(DomItem).IsAssignableFrom(descriptor.PropertyType);
        }

        /// <summary>
        /// The choices of an enumeration property (value -> name); empty for other properties.
        /// </summary>
        public virtual Dictionary<string, string> GetPropertyValues(string propertyName)
        {
            var values = new Dictionary<string, string>();
            var type = Describe(propertyName)?.PropertyType;
            type = type == null ? null : Nullable.GetUnderlyingType(type) ?? type;
            if (type != null && type.IsEnum)
            {
                foreach (var value in Enum.GetValues(type))
                    values[ValueToString(value)] = value.ToString();
            }
            return values;
        }

        /// <summary>
        /// Text properties hold formulas; other properties do not.
        /// </summary>
        public bool? GetPropertyIsExpression(string propertyName, bool defaultValue)
        {
            var descriptor = Describe(propertyName);
            return descriptor == null ? defaultValue : descriptor.PropertyType == typeof(string);
        }

        public string GetPropertyEditorOption(string propertyName, int option)
        {
            return "";
        }

        #endregion
    }

    /// <summary>
    /// Marks a property that identifies an item within its project (like a layer id); a copy takes it
    /// over only when ids are overwritten.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    internal sealed class IdentityPropertyAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks the Dom collections (for copying).
    /// </summary>
    internal interface IDomCollection
    {
    }
}
