using System.Collections.Generic;
using System.Linq;

namespace ElreRo.Collections
{
    /// <summary>
    /// Hands out the items of a set that its owner keeps filling.
    /// </summary>
    public class HashSetItemsProvider<T>
    {
        private readonly HashSet<T> _items;

        public HashSetItemsProvider(HashSet<T> items)
        {
            _items = items;
        }

        public List<T> FetchAll() => _items.ToList();
    }
}
