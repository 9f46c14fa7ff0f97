namespace ActionDelegates4
{
    /// <summary>
    /// Callback taking four arguments in type-parameter order and returning nothing.
    /// </summary>
    internal delegate void QuadArgAction<T1, T2, T3, T4>(T1 arg1, T2 arg2, T3 arg3, T4 arg4);
}
