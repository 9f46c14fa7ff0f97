using System.Collections.Generic;
using Selectors;
namespace Ordering
{
    internal interface IOrderedSequence<TElement> : IEnumerable<TElement>
    {
        /// <summary>
        /// Returning IOrderedSequence lets further key orderings be chained on the result.
        /// </summary>
        IOrderedSequence<TElement> CreateOrderedEnumerable<TKey>(KeySelector<TElement, TKey> keySelector, IComparer<TKey> comparer, bool descending);
    }
}
