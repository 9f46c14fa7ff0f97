namespace FuncDelegates4
{
    /// <summary>
    /// Function taking four arguments in type-parameter order, returning TResult.
    /// </summary>
    internal delegate TResult QuadArgFunc<T1, T2, T3, T4, TResult>(T1 arg1, T2 arg2, T3 arg3, T4 arg4);
}
