namespace Selectors
{
    /// <summary>
    /// IOrderedSequence uses this to take each element's sort key.
    /// </summary>
    internal delegate TResult KeySelector<T, TResult>(T a);
}
