namespace Projection
{
    /// <summary>
    /// Function taking three arguments in type-parameter order, returning TResult.
    /// </summary>
    internal delegate TResult TripleArgFunc<T1, T2, T3, TResult>(T1 arg1, T2 arg2, T3 arg3);
}
