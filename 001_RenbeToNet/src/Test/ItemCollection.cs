/*
 * Wraps a plain object list as the item store of an IMenuListButton. Every method that changes the
 * list then calls the owner's UpdateCollection, which rebuilds the visible menu entries. Read-only
 * members such as Count, the indexer getter, IndexOf, Contains and GetEnumerator do not notify the
 * owner, while CopyTo does even though it only copies out.
 */
using PluginInterface;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace RenbeTo.Net.Test
{
    public class ItemCollection : IItemCollection
    {
        /// <summary>
        /// Receives UpdateCollection after each change; must be non-null for any mutating call to
        /// succeed.
        /// </summary>
        private IMenuListButton _owner;
        private List<object> _items = new List<object>();

        public ItemCollection(IMenuListButton owner)
        {
            _owner = owner;
        }
        public int Count 
        { 
            get 
            {
                return _items.Count;
            }
        }

        public object this[int index] 
        { 
            get 
            {
                return _items[index];
            } 
            // An out-of-range index throws from the list before the owner is notified.
            set 
            {
                _items[index] = value;
                _owner.UpdateCollection();
            }
        }

        public int Add(object item)
        {
            _items.Add(item);
            _owner.UpdateCollection();
            // Returns the added item's index.
            return _items.Count - 1;
        }

        public void AddRange(object[] value)
        {
            // The owner is notified once for the whole batch, not once per item.
            _items.AddRange(value);
            _owner.UpdateCollection();
        }

        public void Insert(int index,object value)
        {
            _items.Insert(index, value);
            _owner.UpdateCollection();
        }

        public bool IsFixedSize { get { return false; } }

        public bool IsReadOnly { get { return false; } }

        public int IndexOf(object value)
        {
            // Uses Equals, as Contains and Remove do.
            return _items.IndexOf(value);
        }

        public void Remove(object value)
        {
            _items.Remove(value);
            _owner.UpdateCollection();
        }
        public void RemoveAt(int index)
        {
            _items.RemoveAt(index);
            _owner.UpdateCollection();
        }
        public System.Collections.IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        public void CopyTo(System.Array array, int index)
        {
            ((System.Collections.ICollection)_items).CopyTo(array, index);
            _owner.UpdateCollection();
        }

        public bool IsSynchronized { get { return false; } }

        /// <summary>
        /// IsSynchronized reports false and no member locks on this root, so callers that share the
        /// collection across threads must do their own locking.
        /// </summary>
        public object SyncRoot { get { return this; } }

        public void Clear() 
        {
            _items.Clear();
            _owner.UpdateCollection();
        }

        public bool Contains(object value)
        {
            return _items.Contains(value);
        }
    }
}
