using System.Collections.Generic;
using Groupings;
namespace KeyedLookups
{
    /// <summary>
    /// Enumerating yields whole groups; the indexer yields the elements of one key.
    /// </summary>
    internal interface IKeyedGroups<TKey, TElement> : IEnumerable<IGrouping<TKey, TElement>>
    {
        bool Contains(TKey key);
        int Count { get; }
        IEnumerable<TElement> this[TKey key] { get; }
    }
}
