// Stand-in for the reporting engine: the dictionary of variables, constants and display names.
namespace evrilix.Reporting
{
    /// <summary>
    /// A list whose items may carry a display name per language.
    /// </summary>
    public interface IQueryableTranslationList
    {
        /// <summary>
        /// Display name of the item; without a translation, the name itself when
        /// <paramref name="returnNameIfNotFound"/> is true, else null.
        /// </summary>
        string GetItemDisplayName(string name, bool returnNameIfNotFound, int lcid);
    }

    /// <summary>
    /// Display names per item and language; language 0 is the default.
    /// </summary>
    public class TranslationList : IQueryableTranslationList
    {
        private readonly Dictionary<(string Name, int Lcid), string> _displayNames = new Dictionary<(string Name, int Lcid), string>();

        public string GetItemDisplayName(string name, bool returnNameIfNotFound)
        {
            return GetItemDisplayName(name, returnNameIfNotFound, 0);
        }

        public string GetItemDisplayName(string name, bool returnNameIfNotFound, int lcid)
        {
            if (name != null)
            {
                if (_displayNames.TryGetValue((name, lcid), out var displayName) || _displayNames.TryGetValue((name, 0), out displayName))
                {
                    return displayName;
                }
            }
            return returnNameIfNotFound ? name : null;
        }
    }

    /// <summary>
    /// Variables and constants defined for a ListLabel instance, and display names of tables
    /// and identifiers.
    /// </summary>
    public class LlDictionary
    {
        internal enum EntryKind
        {
            Variable,
            Constant,
        }

        private sealed class Entry
        {
            public EntryKind Kind;
            public string Name;
            public object Value;
            public LlFieldType FieldType;
        }

        private readonly List<Entry> _entries = new List<Entry>();

        public TranslationList Tables { get; } = new TranslationList();

        public TranslationList Identifiers { get; } = new TranslationList();

        internal bool TryGetValue(string name, out object value)
        {
            foreach (var entry in _entries)
            {
                if (string.Equals(entry.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    value = entry.Value;
                    return true;
                }
            }
            value = null;
            return false;
        }

        internal static LlFieldType FieldTypeOf(Type type)
        {
            if (type == null)
            {
                return LlFieldType.Text;
            }
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(bool))
            {
                return LlFieldType.Boolean;
            }
            if (type == typeof(DateTime) || type == typeof(DateTimeOffset))
            {
                return LlFieldType.Date;
            }
            if (type == typeof(byte[]))
            {
                return LlFieldType.Drawing;
            }
            if (type.IsPrimitive && type != typeof(char) || type == typeof(decimal))
            {
                return LlFieldType.Numeric;
            }
            return LlFieldType.Text;
        }

        /// <summary>
        /// Position (index + 1) of the first entry of the kind from <paramref name="start"/> on, 0 when there is none.
        /// </summary>
        internal nint Enumerate(EntryKind kind, int start, LlFieldType filter)
        {
            for (int i = start; i < _entries.Count; i++)
            {
                if (_entries[i].Kind == kind)
                {
                    return i + 1;
                }
            }
            return 0;
        }

        internal nint EnumerateNext(nint position, LlFieldType filter)
        {
            int index = (int)position - 1;
            if (index < 0 || index >= _entries.Count)
            {
                return 0;
            }
            return Enumerate(_entries[index].Kind, index + 1, filter);
        }

        internal void GetEntry(nint position, out string name, out LlFieldType fieldType)
        {
            int index = (int)position - 1;
            if (index < 0 || index >= _entries.Count)
            {
                throw new LL_Parameter_Exception("Invalid enumeration handle.");
            }
            name = _entries[index].Name;
            fieldType = _entries[index].FieldType;
        }
    }
}
