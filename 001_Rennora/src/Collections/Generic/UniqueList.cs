/*
 * Keeps one copy of each value: Add and AddRange through this type skip any item that Contains
 * already finds in the list.
 */
using System.Collections.Generic;

namespace Rennora.Collections.Generic
{
    public class UniqueList<T> : List<T>
    {
        public void Add(T item)
        {
            if (!Contains(item))
                base.Add(item);
        }

        public void AddRange(IEnumerable<T> list)
        {
            foreach (T item in list)
                Add(item);
        }
    }
}
