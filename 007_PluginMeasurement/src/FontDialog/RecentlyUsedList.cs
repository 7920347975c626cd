/*
 * Keeps items newest first, capped at MaxSize; Add moves a repeated item to the front instead of
 * duplicating it and evicts the oldest when full.
 */
using System.Collections.Generic;

namespace FontDialog
{
    public class RecentlyUsedList<T>
    {
        private int maxSize;
        public RecentlyUsedList(int maxSize)
        {
            this.maxSize = maxSize;
        }
        private List<T> list = new List<T>();
        public T this[int i]
        {
            get { return list[i]; }
        }
        public int MaxSize
        {
            get { return maxSize; }
        }
        public int Count
        {
            get
            {
                return list.Count;
            }
        }
        public void Add(T item)
        {
            int idx = list.IndexOf(item);
            if (idx != -1)
            {
                list.RemoveAt(idx);
            }
            // Checked after removing any duplicate, so re-adding never evicts; with MaxSize 3,
            // [c,b,a] plus d gives [d,c,b].
            if (list.Count == this.MaxSize)
            {
                list.RemoveAt(list.Count - 1);
            }
            list.Insert(0, item);
        }
    }
}
