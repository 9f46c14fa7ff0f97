namespace Tokenization
{
    /// <summary>
    /// The four attributes of a constituent (structure, format, scale, origin) as they stand in
    /// the rows of TokenTable.SymbolAttributes.
    /// </summary>
    internal enum ColumnKind
    {
        nNoIndicator = 0,
        nCategorical = 1,
        nSingleHierarchical = 2,
        nDimensionHierarchical = 3,
        nNumerical = 4,
        nText = 5,
        nQuantitative = 7,
        nQualitative = 8,
        nOriginal = 15,
        nPseudo = 16
    }
}
