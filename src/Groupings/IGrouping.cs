using System.Collections.Generic;
namespace Groupings
{
    /// <summary>
    /// TKey is covariant, so a grouping can be used where a wider key type is expected.
    /// </summary>
    internal interface IGrouping<out TKey, TElement> : IEnumerable<TElement>
    {
        TKey Key
        {
            get;
        }
    }
}
