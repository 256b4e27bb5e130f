using System.Collections.ObjectModel;

namespace ElreRo.Collections
{
    /// <summary>
    /// The provider's items as they are when this is built, loaded at once; callers build a new
    /// one for each change of the set.
    /// </summary>
    public class AsyncVirtualizingCollection<T> : ObservableCollection<T>
    {
        public AsyncVirtualizingCollection(HashSetItemsProvider<T> provider) : base(provider.FetchAll())
        {
        }
    }
}
