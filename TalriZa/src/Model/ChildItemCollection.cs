/*
 * Wraps an IList so that each item's Parent follows its membership. Items that enter through Add,
 * Insert or the indexer get the owning parent. Items that leave through Remove, RemoveAt,
 * RemoveAll, Clear or replacement get null. Reads, searches and enumeration pass straight to the
 * wrapped list, and null items are stored but skipped when Parent is set. The second constructor
 * wraps the given list as is and does not set Parent on items it already holds.
 */
using System.Collections;
using System.Collections.Generic;

namespace TalriZa.Model
{
    public class ChildItemCollection<P, T> : IList<T> where T : class, IChildItem<P> 
        where P : class
    {
        private IList<T> _collection;
        private P _parent;

        public ChildItemCollection(P parent)
        {
            this._parent = parent;
            _collection = new List<T>();
        }

        public ChildItemCollection(P parent, IList<T> collection)
        {
            this._parent = parent;
            _collection = collection;
        }

        public int Count => _collection.Count;

        public bool IsReadOnly => _collection.IsReadOnly;

        public P Parent => _parent;

        public T this[int index]
        {
            get { return _collection[index]; }
            // The new value is given its parent before it is stored. The old value is cleared only
            // when it is a different object, so writing the same item back to its index keeps its
            // Parent.
            set
            {
                var oldValue = _collection[index];

                if (value != null)
                    value.Parent = _parent;
                _collection[index] = value;

                if (oldValue != null && !ReferenceEquals(oldValue, value))
                    oldValue.Parent = null;
            }
        }

        public void Add(T item)
        {
            if (item != null)
                item.Parent = _parent;
            _collection.Add(item);
        }

        public void Clear()
        {
            // Parents are cleared before the list is emptied, while the items can still be
            // reached.
            foreach (var item in _collection)
            {
                if (item != null)
                    item.Parent = null;
            }

            _collection.Clear();
        }

        public bool Contains(T item)
        {
            return _collection.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            _collection.CopyTo(array, arrayIndex);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _collection.GetEnumerator();
        }

        public int IndexOf(T item)
        {
            return _collection.IndexOf(item);
        }

        public void Insert(int index, T item)
        {
            if (item != null)
                item.Parent = _parent;
            _collection.Insert(index, item);
        }

        public bool Remove(T item)
        {
            var result = _collection.Remove(item);

            if (item != null)
                item.Parent = null;

            return result;
        }

        /// <summary>
        /// Removes every item that matches, clearing their Parent as Remove does.
        /// </summary>
        public int RemoveAll(System.Predicate<T> match)
        {
            var removed = 0;
            // The loop walks backwards so that RemoveAt shifting later items down never skips one.
            // For example, with matches at 1 and 2, removing 2 first leaves index 1 unchanged.
            for (var i = _collection.Count - 1; i >= 0; i--)
            {
                if (match(_collection[i]))
                {
                    RemoveAt(i);
                    removed++;
                }
            }

            return removed;
        }

        public void RemoveAt(int index)
        {
            var oldValue = _collection[index];
            _collection.RemoveAt(index);

            if (oldValue != null)
                oldValue.Parent = null;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _collection.GetEnumerator();
        }
    }
}
