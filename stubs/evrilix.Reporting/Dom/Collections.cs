// Stand-in for the reporting engine: the Dom collection and array bases.
using System.Collections;
using System.ComponentModel;
using Newtonsoft.Json;

namespace evrilix.Reporting.Dom
{
    /// <summary>
    /// An ordered list of Dom items held by an object or project.
    /// </summary>
    public abstract class DomCollectionBase<T> : DomItem, IList<T>, ICollection, IDomCollection
        where T : DomItem
    {
        private readonly List<T> _items = new List<T>();

        protected DomCollectionBase()
        {
        }

        protected DomCollectionBase(DomItem parent)
            : base(parent)
        {
        }

        public T this[int index]
        {
            get => _items[index];
            set
            {
                value.ParentComponent = this;
                _items[index] = value;
            }
        }

        [Browsable(false)]
        public int Count => _items.Count;

        bool ICollection<T>.IsReadOnly => false;

        bool ICollection.IsSynchronized => false;

        object ICollection.SyncRoot => _items;

        /// <summary>
        /// Appends an item and returns it.
        /// </summary>
        protected TItem AddItem<TItem>(TItem item)
            where TItem : T
        {
            Add(item);
            return item;
        }

        public void Add(T item)
        {
            item.ParentComponent = this;
            _items.Add(item);
        }

        public void Insert(int index, T item)
        {
            item.ParentComponent = this;
            _items.Insert(index, item);
        }

        public bool Remove(T item)
        {
            return _items.Remove(item);
        }

        public void RemoveAt(int index)
        {
            _items.RemoveAt(index);
        }

        /// <summary>
        /// Removes an item given as any Dom item; false when it is not in this collection.
        /// </summary>
        public bool RemoveDomItem(DomItem item)
        {
            return item is T typed && _items.Remove(typed);
        }

        public void Clear()
        {
            _items.Clear();
        }

        /// <summary>
        /// Moves the item at <paramref name="oldIndex"/> so that it ends up at <paramref name="newIndex"/>.
        /// </summary>
        public void Move(int oldIndex, int newIndex)
        {
            var item = _items[oldIndex];
            _items.RemoveAt(oldIndex);
            _items.Insert(Math.Max(0, Math.Min(newIndex, _items.Count)), item);
        }

        public int IndexOf(T item)
        {
            return _items.IndexOf(item);
        }

        public bool Contains(T item)
        {
            return _items.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            _items.CopyTo(array, arrayIndex);
        }

        void ICollection.CopyTo(Array array, int index)
        {
            ((ICollection)_items).CopyTo(array, index);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        /// <summary>
        /// Replaces the items by copies of the source collection's items.
        /// </summary>
        internal override void CopyValues(DomItem source, bool ignoreCollections, bool overwrite, bool forceSaveInvalidFormula)
        {
            if (source is not IEnumerable sourceItems)
                return;
            var copies = new List<T>();
            foreach (var item in sourceItems)
            {
                if (item is T typed)
                    copies.Add((T)CreateCopy(typed, this, overwrite, forceSaveInvalidFormula));
            }
            _items.Clear();
            foreach (var copy in copies)
                Add(copy);
        }
    }

    /// <summary>
    /// A fixed-shape array of Dom items (for example the entries of a preset), filled by index.
    /// </summary>
    [JsonObject]
    public abstract class DomArrayBase<T> : DomItem, IEnumerable<T>, IDomCollection
        where T : DomItem
    {
        private readonly List<T> _items = new List<T>();

        protected DomArrayBase()
        {
        }

        [Browsable(false), JsonIgnore]
        public T[] Items => _items.ToArray();

        /// <summary>
        /// The items as the stand-in's storage format keeps them.
        /// </summary>
        [JsonProperty("Items")]
        private T[] StoredItems
        {
            get => _items.ToArray();
            set
            {
                _items.Clear();
                foreach (var item in value ?? Array.Empty<T>())
                    AddItem(item);
            }
        }

        public T this[int index] => _items[index];

        [Browsable(false)]
        public int Count => _items.Count;

        /// <summary>
        /// Puts an item at an index, growing the array as needed (used when an array is read back).
        /// </summary>
        internal void SetItem(int index, T item)
        {
            while (_items.Count <= index)
                _items.Add(null);
            item.ParentComponent = this;
            _items[index] = item;
        }

        /// <summary>
        /// Appends an item.
        /// </summary>
        internal void AddItem(T item)
        {
            SetItem(_items.Count, item);
        }

        /// <summary>
        /// Removes an item given as any Dom item; false when it is not in this array.
        /// </summary>
        public bool RemoveDomItem(DomItem item)
        {
            return item is T typed && _items.Remove(typed);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        internal override void CopyValues(DomItem source, bool ignoreCollections, bool overwrite, bool forceSaveInvalidFormula)
        {
            base.CopyValues(source, ignoreCollections, overwrite, forceSaveInvalidFormula);
            if (source is not DomArrayBase<T> sourceArray)
                return;
            _items.Clear();
            var index = 0;
            foreach (var item in sourceArray)
                SetItem(index++, (T)CreateCopy(item, this, overwrite, forceSaveInvalidFormula));
        }
    }

    /// <summary>
    /// A list of texts kept as one separated string.
    /// </summary>
    public class SeparatedStringCollection : DomItem
    {
    }
}
