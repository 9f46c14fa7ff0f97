namespace ActionTwo
{
    /// <summary>
    /// Callback taking two arguments in type-parameter order and returning nothing.
    /// </summary>
    internal delegate void BinaryAction<T1, T2>(T1 arg1, T2 arg2);
}
