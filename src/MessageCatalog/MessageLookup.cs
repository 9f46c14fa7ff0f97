namespace MessageCatalog
{
    /// <summary>
    /// The library's message texts are hidden behind numeric ids, and their store is not part of
    /// this source. This lookup does not decode them: it answers every id the same way, with a
    /// neutral placeholder made from the id alone.
    /// </summary>
    internal static class MessageLookup
    {
        internal static string GetString(int id)
        {
            return "[message " + id + "]";
        }
    }
}
