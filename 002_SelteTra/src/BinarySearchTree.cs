using System.Collections.Generic;

namespace SelteTra
{
    /// <summary>
    /// A sorted set of values: Add returns false when the value is there already.
    /// </summary>
    class BinarySearchTree<T>
    {
        private readonly SortedSet<T> items = new SortedSet<T>();

        public bool Add(T value)
        {
            return items.Add(value);
        }

        public bool Contains(T value)
        {
            return items.Contains(value);
        }

        public int Count => items.Count;
    }
}
