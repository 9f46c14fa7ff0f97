namespace FactoryFunc
{
    /// <summary>
    /// Factory callback that produces a TResult from no arguments.
    /// </summary>
    internal delegate TResult ResultFunc<TResult>();
}
