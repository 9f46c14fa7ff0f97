namespace ActionsThree
{
    /// <summary>
    /// Callback taking three arguments in type-parameter order and returning nothing.
    /// </summary>
    internal delegate void TripleArgAction<T1, T2, T3>(T1 arg1, T2 arg2, T3 arg3);
}
