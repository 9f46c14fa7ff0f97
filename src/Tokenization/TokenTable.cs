using System;
using System.Collections.Generic;
using System.Linq;
using SyleNor;

namespace Tokenization
{
    internal class TokenTable
    {
        public TextVector Symbols;                                      // Name of constituent
        public NumMatrix SymbolAttributes;                              // Structure type parameters per constituent
        public Dictionary<string, int> SymbolIndex;                     // Name to number mapping

        public TextVector RangeNames;
        /// <summary>
        /// GroupMembers[k] and GroupTables[k] describe the same hierarchy and must have the same
        /// count.
        /// </summary>
        public NumVector[] GroupMembers;
        public NumMatrix[] GroupTables;

        /// <summary>
        /// Indexed by constituent id; lookup ids start at 1.
        /// </summary>
        public Dictionary<int, string>[] IdToSymbol;                    // Number to name mapping per constituent
        private Dictionary<string, int>[] SymbolToId;                   // Name to number mapping per constituent

        public void Load()
        {
            // Initialization with hardcoded basic constituent definitions
            Symbols = new TextVector(new string[] { "dRangeCode", "dLedgerCode", "dAccountCode", "dValueRowID", "dOriginCode", "dValueTypeCode", "dValue", "dScaleCode", "dCurrencyCode" });
            SymbolIndex = new Dictionary<string, int>();
            for (int index = 0; index < Symbols.nLength; index++)
            {
                SymbolIndex[Symbols[index]] = index;
            }
            SymbolAttributes = new NumMatrix(new int[,] { { 1, 5, 8, 16 }, { 1, 5, 8, 15 }, { 1, 5, 8, 0 }, { 1, 5, 8, 16 }, { 1, 5, 8, 16 }, { 1, 5, 8, 16 }, { 1, 5, 8, 15 }, { 2, 4, 7, 0 }, { 1, 4, 6, 0 } });
            // Ranges
            RangeNames = new TextVector(new string[] { "A/Bilanz", "B/Erfolgsrechnung", "C/Kapitalflussrechnung" });
            // Ledgers
            GroupMembers = new NumVector[3];
            // Each group lists constituent ids from top to bottom. Groups 0 and 2 share the bottom
            // constituent 1, which ValidateSymbols allows.
            GroupMembers[0] = new NumVector(new int[] { 0, 1 });
            GroupMembers[1] = new NumVector(new int[] { 4, 5, 6 });
            GroupMembers[2] = new NumVector(new int[] { 3, 1 });
            // Hierarchy
            GroupTables = new NumMatrix[3];
            // GroupTables[k] has one column per entry of GroupMembers[k], in the same order, and
            // holds lookup ids; each row is one path from top to leaf.
            GroupTables[0] = new NumMatrix(new int[,] { { 1, 1 }, { 1, 2 }, { 1, 3 }, { 1, 4 }, { 2, 5 }, { 2, 6 }, { 3, 7 }, { 3, 8 } });
            GroupTables[1] = new NumMatrix(new int[,] { { 1, 1, 1 }, { 1, 1, 2 }, { 1, 2, 3 }, { 1, 2, 4 }, { 2, 3, 5 }, { 2, 3, 6 }, { 2, 3, 7 }, { 2, 4, 8 } });
            GroupTables[2] = new NumMatrix(new int[,] { { 1, 1 }, { 1, 2 }, { 3, 3 }, { 4, 4 }, { 1, 5 }, { 2, 6 }, { 2, 7 }, { 3, 8 } });
            // Accounts
            string[] accountsA = new string[] { "A_100", "A_200", "A_300" };
            string[] accountsB = new string[] { "B_100", "B_200", "B_300", "B_400", "B_500", "B_600", "B_700", "B_800" };
            string[] accountsC = new string[] { "C_100", "C_200", "C_300", "C_400" };
            string[] codesKBiM = new string[] { "KBiM_001", "KBiM_002", "KBiM_003" };
            string[] codesKBS = new string[] { "KBS_001", "KBS_002" };
            string[] codesKBiD = new string[] { "KBiD_001", "KBiD_002", "KBiD_003", "KBiD_004" };
            string[] codesChanges = new string[] { "C_100_Bestand", "C_100_Mutation", "C_200_Bestand", "C_200_Mutation", "C_300_Bestand", "C_300_Mutation", "C_400_Bestand", "C_400_Mutation" };
            TextVector[] values = new TextVector[7];
            values[0] = new TextVector(accountsA);
            values[1] = new TextVector(accountsB);
            values[2] = new TextVector(accountsC);
            values[3] = new TextVector(codesKBiM);
            values[4] = new TextVector(codesKBS);
            values[5] = new TextVector(codesKBiD);
            values[6] = new TextVector(codesChanges);
            NumVector ids = new NumVector(new int[] { 0, 1, 2, 3, 4, 5, 6 });
            // Value list i becomes the lookup of constituent id i. Only ids 0 to 6 get a slot, so
            // ids 7 and 8 have none.
            BuildLookups(values, ids);
        }

        /// <summary>
        /// GroupMembers, GroupTables and both lookup arrays stay null until Load or TryBuildTable
        /// sets them.
        /// </summary>
        public TokenTable()
        {
            // Default overall structure
            Symbols = new TextVector();
            SymbolAttributes = new NumMatrix();
            SymbolIndex = new Dictionary<string, int>();
            RangeNames = new TextVector();
        }

        public bool TryBuildTable(TextMatrix symbolTable, TextMatrix[] groupTables, out string message)
        {
            // Initial checks
            message = "";
            bool symbolsEmpty = false;                        // indicator if constituent vector is empty
            bool groupsEmpty = false;                         // indicator if database is empty
            // An empty side is allowed as long as the other one is present.
            if (symbolTable == null || symbolTable.toArray == null)
                symbolsEmpty = true;
            if (groupTables == null || groupTables[0] == null || groupTables[0].toArray == null)
                groupsEmpty = true;
            if (symbolsEmpty && groupsEmpty)
            {
                message = "Constituent and database both not set";
                return false;
            }

            // Constituent checks
            TextVector symbolNames = null;
            if (!symbolsEmpty)
                symbolNames = TextMatrix.ToVector(symbolTable, MatrixAlignment.nHorizontal, 0);
            // Database check
            TextVector[] groupNames = null;
            TextMatrix[] groupBodies = null;
            NumVector rowSelection = new NumVector();
            if (!groupsEmpty)
            {
                groupNames = new TextVector[groupTables.Length];
                groupBodies = new TextMatrix[groupTables.Length];
                for (int group = 0; group < groupTables.Length; group++)
                {
                    groupNames[group] = TextMatrix.ToVector(groupTables[group], MatrixAlignment.nHorizontal, 0);
                    // Row 0 of each table holds the constituent names and is kept apart. This
                    // selects every row after it, for example 4 rows when nRows is 5.
                    rowSelection = new NumVector(1, 1, groupTables[group].nRows - 1);
                    groupBodies[group] = TextMatrix.SelectRows(groupTables[group], rowSelection);
                }
            }
            // Validation has to come before RegisterSymbols, because AddSymbol uses
            // Dictionary.Add, which throws on a name that is already present.
            bool valid = ValidateSymbols(symbolNames, groupNames, out message);
            if (valid == false)
                return false;
            RegisterSymbols(symbolNames, groupNames);
            // Database check
            if (!groupsEmpty)
            {
                // The names are already registered at this point, so a false return here leaves
                // them in Symbols and SymbolIndex.
                for (int group = 0; group < groupBodies.Length; group++)
                {
                    valid = CheckColumnPairs(groupBodies[group], out message);
                    if (valid == false)
                        return false;
                }
            }

            // Create output
            TextVector[] values = new TextVector[Symbols.nLength];
            if (!symbolsEmpty)
            {
                rowSelection = new NumVector(1, 1, symbolTable.nRows - 1);
            }
            // The value list goes into slot column. That equals the id AddSymbol assigned only
            // when Symbols was empty before RegisterSymbols, as the constructor leaves it; after
            // Load the ids would be shifted by the nine built-in names.
            for (int column = 0; !symbolsEmpty && (column < symbolNames.nLength); column++)
            {
                int symbolId;
                symbolId = column;
                values[column] = new TextVector();
                TextVector columnValues;
                columnValues = TextMatrix.ToVector(symbolTable, MatrixAlignment.nVertical, symbolId);
                columnValues = TextVector.SelectElements(columnValues, rowSelection);
                values[symbolId] = TextVector.Append(values[symbolId], columnValues);
            }
            for (int group = 0; !groupsEmpty && (group < groupTables.Length); group++)
            {
                TextMatrix table;
                table = groupTables[group];
                for (int column = 0; column < table.nCols; column++)
                {
                    TextVector columnValues;
                    columnValues = TextMatrix.ToVector(table, MatrixAlignment.nVertical, column);
                    NumVector columnSelection;
                    columnSelection = new NumVector(1, 1, table.nRows - 1);
                    columnValues = TextVector.Sort(TextVector.SelectElements(columnValues, columnSelection), SortOrder.Ascending);
                    int symbolId;
                    // The header name was registered by RegisterSymbols, so the lookup cannot miss
                    // here.
                    symbolId = SymbolIndex[groupNames[group][column]];
                    if (values[symbolId] == null)
                        values[symbolId] = new TextVector();
                    values[symbolId] = TextVector.Append(values[symbolId], columnValues);
                    // Sorting before BuildLookups makes ids follow ascending text order rather
                    // than file order. Duplicates across columns or tables are left in and
                    // collapse to one id there.
                    values[symbolId] = TextVector.Sort(values[symbolId], SortOrder.Ascending);
                }
            }
            NumVector ids;
            // One id for each registered constituent, 0 to Symbols.nLength - 1. Every slot of
            // values must be non-null by now, because BuildLookup throws on a null list.
            ids = new NumVector(0, 1, Symbols.nLength);
            BuildLookups(values, ids);
            // Update phrase vectors
            if (!groupsEmpty && groupTables.Length > 0)
            {
                // Must run after BuildLookups, because EncodeMatrix reads the SymbolToId maps
                // built there.
                GroupTables = new NumMatrix[groupTables.Length];
                for (int group = 0; group < groupTables.Length; group++)
                {
                    GroupTables[group] = EncodeMatrix(groupTables[group], 0);
                }
            }

            // Everything went fine
            message = "Creation of data manager successfull: FdtRawDataManager is set";
            return true;
        }

        /// <summary>
        /// Maps each element of vector to its index in reference. For example, reference [4, 5, 6]
        /// and vector [5, 9] give positions [1] and indices [0] and return false because 9 is
        /// missing. Null, empty or duplicate input throws rather than returning false.
        /// </summary>
        public static bool MatchPositions(NumVector reference, NumVector vector, out NumVector positions, out NumVector indices)
        {
            // Initial checks
            Dictionary<int, int> positionByValue = null;
            if (reference != null && vector != null && !reference.IsEmpty && !vector.IsEmpty)
            {
                // Checks passed, initialize internal structures
                if (!NumVector.IsUnique(reference) || !NumVector.IsUnique(vector))
                {
                    throw new DuplicateElementException();
                }
                positionByValue = new Dictionary<int, int>();

                for (int index = 0; index < reference.nLength; index++)
                {
                    positionByValue.Add(reference[index], index);
                }
            }
            else
            {
                throw new ArgumentErrors.EmptyVectorException();
            }
            List<int> positionList = new List<int>();
            List<int> indexList = new List<int>();
            bool allFound = true;
            for (int index = 0; index < vector.nLength; index++)
            {
                if (positionByValue.ContainsKey(vector[index]))
                {
                    positionList.Add(positionByValue[vector[index]]);
                    indexList.Add(index);
                }
                else
                {
                    allFound = false;
                }
            }
            if (positionList.Count > 0)
            {
                positions = new NumVector(positionList.ToArray());
                indices = new NumVector(indexList.ToArray());
            }
            else
            {
                positions = new NumVector();
                indices = new NumVector();
            }

            // Everything went fine
            return allFound;
        }

        /// <summary>
        /// Row 0 must hold registered constituent names, or the SymbolIndex lookup throws. The
        /// remaining rows are encoded with each column's lookup.
        /// </summary>
        public NumMatrix EncodeMatrix(TextMatrix table, int option = 0)
        {
            if (table.IsEmpty)
            {
                throw new EmptyMatrixException();
            }

            // Extract codes
            NumVector symbolIds = new NumVector(table.nCols);
            for (int i = 0; i < table.nCols; i++)
            {
                symbolIds[i] = SymbolIndex[table[0, i]];
            }

            // Prepare remaining part of matrix
            NumVector rowSelection = new NumVector(1, 1, table.nRows - 1);
            TextMatrix body = TextMatrix.SelectRows(table, rowSelection);

            // Create hierarchy
            return EncodeRows(body, symbolIds, 0);
        }

        /// <summary>
        /// rows must have one column per entry of symbolIds. A constituent without a lookup
        /// contributes a null dictionary.
        /// </summary>
        public NumMatrix EncodeRows(TextMatrix rows, NumVector symbolIds, int option = 0)
        {
            // Initial checks
            if (rows.IsEmpty)
            {
                throw new EmptyMatrixException();
            }
            if (symbolIds.IsEmpty)
            {
                throw new ArgumentErrors.EmptyVectorException();
            }
            if (rows.nCols != symbolIds.nLength)
            {
                throw new DimensionMismatchException();
            }

            // Create name - number mappings for the records given in each column
            Dictionary<string, int>[] lookups = new Dictionary<string, int>[symbolIds.nLength];
            for (int i = 0; i < symbolIds.nLength; i++)
            {
                lookups[i] = GetSymbolToId(symbolIds[i]);
            }

            // Return columnwise created numeric matrix
            return TextMatrix.ApplyColumnDictionaries(rows, lookups, option);
        }

        /// <summary>
        /// Checks the id range against Symbols before searching GroupMembers.
        /// </summary>
        private bool FindSymbolInGroups(int symbolId, out NumVector groups, out NumVector positions, out string message)
        {
            // Initial checks
            groups = null;
            positions = null;
            message = "";
            if (symbolId < 0 || symbolId >= Symbols.nLength)
            {
                message = "Invalid argument: Constituent number out of range";
                return false;
            }
            if (GroupMembers == null || GroupMembers.Length < 1)
            {
                message = "Invalid argument: Ledger structure is empty";
                return false;
            }

            return FindInGroups(symbolId, GroupMembers, out groups, out positions, out message);
        }

        /// <summary>
        /// Collects every (group, position) pair where symbolId occurs, because one constituent may
        /// sit in several groups. With Load's GroupMembers, constituent 1 gives groups [0, 2] and
        /// positions [1, 1].
        /// </summary>
        private static bool FindInGroups(int symbolId, NumVector[] groupMembers, out NumVector groups, out NumVector positions, out string message)
        {
            // Search each element of the composite construct
            groups = null;
            positions = null;
            message = "";
            bool found = false;
            if (groupMembers == null || groupMembers.Length < 1)
            {
                message = "Null pointer or no entries found";
                return false;
            }

            List<int> groupList = new List<int>();
            List<int> positionList = new List<int>();
            for (int i = 0; i < groupMembers.Length; i++)
            {
                for (int j = 0; j < groupMembers[i].nLength; j++)
                {
                    if (symbolId == groupMembers[i][j])
                    {
                        groupList.Add(i);
                        positionList.Add(j);
                        found = true;
                    }
                }
            }
            if (found)
            {
                groups = new NumVector(groupList.ToArray());
                positions = new NumVector(positionList.ToArray());
                message = "Successfully completed";
                return true;
            }
            else
            {
                groups = new NumVector();
                positions = new NumVector();
                message = "Nothing found";
                return false;
            }
        }

        /// <summary>
        /// The last name of each group is its bottom level. It is exempt from both checks below, so
        /// several groups may share a bottom constituent and it may also be a plain constituent.
        /// Every upper level must be in no constituent list and in no other group.
        /// </summary>
        public static bool ValidateSymbols(TextVector symbols, TextVector[] groups, out string message)
        {
            // Phrase vector not tested for last (empty) element

            // Initial checks
            message = "";
            // Fails only when both sides are missing; either one alone is enough.
            if ((symbols == null || symbols[0] == null || symbols[0] == "") && (groups == null || groups[0] == null || groups[0][0] == null || groups[0][0] == ""))
            {
                message = "Null pointer";
                return false;
            }

            // Check if uniqueness is ensured
            Dictionary<string, bool> symbolSet = new Dictionary<string, bool>();
            Dictionary<string, bool> groupSet = new Dictionary<string, bool>();
            if (symbols != null)
            {
                if (!TextVector.IsUnique(symbols))
                {
                    message = "Constituent vector not unique";
                    return false;
                }
                for (int i = 0; i < symbols.nLength; i++)
                {
                    if (symbols[i] == null || symbols[i] == "")
                    {
                        message = "Null pointer or empty element in constituent vector";
                        return false;
                    }
                    symbolSet.Add(symbols[i], true);
                }
            }
            if (groups != null)
            {
                for (int j = 0; j < groups.Length; j++)
                {
                    // A group needs at least a top and a bottom level. This also ensures that each
                    // group table has two columns, so CheckColumnPairs never takes its
                    // single-column branch from TryBuildTable.
                    if (groups[j].nLength < 2)
                    {
                        message = "Top- and bottom code do not suffice for quasi analytic structure";
                        return false;
                    }
                    if (!TextVector.IsUnique(groups[j]))
                    {
                        message = "Database vector [" + j.ToString() + "] not unique";
                        return false;
                    }
                    for (int k = 0; k < groups[j].nLength; k++)
                    {
                        if (groups[j][k] == null || groups[j][k] == "")
                        {
                            message = "Null pointer or empty element in database vector [" + j.ToString() + "]";
                            return false;
                        }
                        if (k < groups[j].nLength - 1)
                        {
                            if (symbolSet.ContainsKey(groups[j][k]))
                            {
                                message = "Violation of analytical disjunction at pos. [" + j.ToString() + "]";
                                return false;
                            }
                            if (groupSet.ContainsKey(groups[j][k]))
                            {
                                message = "Violation of uniqueness property in database vector [" + j.ToString() + "] at pos. " + k.ToString();
                                return false;
                            }
                            groupSet.Add(groups[j][k], true);
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// The new id is the position in Symbols, the key in SymbolIndex and the row of
        /// SymbolAttributes; these three must stay aligned. The name must be new, because
        /// SymbolIndex.Add throws only after Symbols has already grown.
        /// </summary>
        public int AddSymbol(string name, ColumnKind structure, ColumnKind format, ColumnKind scale, ColumnKind origin)
        {
            // Append the new name
            List<string> names;
            if (Symbols != null && Symbols.nLength > 0)
                names = new List<string>(Symbols.toArray);
            else
                names = new List<string>();
            names.Add(name);
            Symbols = new TextVector(names.ToArray());
            int symbolId = Symbols.nLength - 1;
            if (SymbolIndex == null)
                SymbolIndex = new Dictionary<string, int>();
            SymbolIndex.Add(name, symbolId);

            // Save structure type paramaters
            NumMatrix attributes;
            int[,] attributeValues = { { (int)structure, (int)format, (int)scale, (int)origin } };
            attributes = new NumMatrix(attributeValues);

            // Append to constituent definition matrix
            if (SymbolAttributes == null)
                SymbolAttributes = new NumMatrix();
            SymbolAttributes = NumMatrix.AppendMatrix(SymbolAttributes, attributes, MatrixAlignment.nVertical);

            // Constituent number
            return symbolId;
        }

        /// <summary>
        /// Imported constituents are added as original. Upper group levels that are new are added
        /// as pseudo and new bottom levels as original; names already known keep their id.
        /// GroupMembers is replaced as a whole.
        /// </summary>
        public void RegisterSymbols(TextVector symbols, TextVector[] groups)
        {
            // Add constituents (the stated structure types are reasonable standard settings, but can be adapted if needed)
            string name;
            int symbolId;
            if (symbols != null && symbols.nLength > 0)
            {
                for (int index = 0; index < symbols.nLength; index++)
                {
                    name = symbols[index];
                    symbolId = AddSymbol(name, ColumnKind.nCategorical, ColumnKind.nText, ColumnKind.nQualitative, ColumnKind.nOriginal);
                }
            }
            if (groups != null && groups.Length > 0 && groups[0].nLength > 0)
            {
                List<int>[] memberLists = new List<int>[groups.Length];
                GroupMembers = new NumVector[groups.Length];
                for (int group = 0; group < groups.Length; group++)
                {
                    memberLists[group] = new List<int>();
                    for (int column = 0; column < groups[group].nLength; column++)
                    {
                        name = groups[group][column];
                        if (!SymbolIndex.ContainsKey(name))
                        {
                            if (column < groups[group].nLength - 1)
                                symbolId = AddSymbol(name, ColumnKind.nCategorical, ColumnKind.nText, ColumnKind.nQualitative, ColumnKind.nPseudo);
                            else
                                symbolId = AddSymbol(name, ColumnKind.nCategorical, ColumnKind.nText, ColumnKind.nQualitative, ColumnKind.nOriginal);
                        }
                        else
                            symbolId = SymbolIndex[name];
                        memberLists[group].Add(symbolId);
                    }
                    GroupMembers[group] = new NumVector(memberLists[group].ToArray());
                }
            }
        }

        /// <summary>
        /// Converts a text key to the constituent's numeric code. Numerical constituents are parsed
        /// directly, so text that is not an integer makes Convert.ToInt32 throw. Unknown text
        /// throws rather than returning 0.
        /// </summary>
        public int ResolveSymbolId(string text, int symbolId)
        {
            // Exception handling
            if (text == null || text == "")
                throw new EmptyKeyException();
            bool found;
            string name;
            ColumnKind structure, format, scale, origin;
            GetAttributesById(symbolId, out name, out structure, out format, out scale, out origin, out found);
            if (found == false)
                throw new InvalidRecordException();
            if (structure != ColumnKind.nCategorical)
                throw new FieldErrors.InvalidLayoutException();

            // If the keys are numeric already no number table lookup is needed
            if (format == ColumnKind.nNumerical)
                return Convert.ToInt32(text);

            // Get the relevant lookup vector
            Dictionary<string, int> lookup = GetSymbolToId(symbolId);

            // Return the numeric code
            if (lookup.ContainsKey(text))
                return lookup[text];
            else
                throw new KeyErrorTypes.MissingKeyException();
        }

        private void BuildLookups(TextVector[] values, NumVector symbolIds)
        {
            // Exception handling
            if (values == null || symbolIds.toArray == null)
            {
                throw new NullErrors.NullArgumentException();
            }
            if (values.Length != symbolIds.nLength)
            {
                throw new DimensionMismatchException();
            }
            // The lookup arrays are replaced by arrays with maxId + 1 slots. Ids not listed in
            // symbolIds stay null, and ids above maxId have no slot at all.
            int maxId = symbolIds.toArray.Max();

            // Update internal structures (Process of checks on codes and ranks is pooled in next loop)
            IdToSymbol = new Dictionary<int, string>[maxId + 1];
            SymbolToId = new Dictionary<string, int>[maxId + 1];
            for (int i = 0; i < symbolIds.nLength; i++)
            {
                int symbolId = symbolIds[i];
                BuildLookup(values[i], symbolIds[i], out SymbolToId[symbolId], out IdToSymbol[symbolId]);
            }
        }

        /// <summary>
        /// Builds the name-to-id and id-to-name maps of one constituent. The constituent must exist
        /// and be categorical text.
        /// </summary>
        private void BuildLookup(TextVector values, int symbolId, out Dictionary<string, int> nameToId, out Dictionary<int, string> idToName)
        {
            // Exception handling and definitions
            if (values == null)
            {
                throw new ArgumentErrors.EmptyVectorException();
            }

            // Create new definitions
            string name;
            ColumnKind structure, format, scale, origin;
            bool found;
            GetAttributesById(symbolId, out name, out structure, out format, out scale, out origin, out found);
            if (found == false)
                throw new InvalidRecordException();
            if (structure != ColumnKind.nCategorical || format != ColumnKind.nText)
                throw new FieldErrors.InvalidLayoutException();

            // Creation of new lookup vectors
            nameToId = new Dictionary<string, int>();
            idToName = new Dictionary<int, string>();
            // Because ids start at 1, the value 0 never names a real entry, so the set methods can
            // use 0 (their default) as the "all values" wildcard.
            int nextId = 1;                     // numbering starts at 1
            for (int index = 0; index < values.nLength; index++)
            {
                // Null entries are skipped and a repeated name keeps its first id: ["A", "B", "A",
                // null, "C"] gives A=1, B=2, C=3.
                if (values[index] != null && !nameToId.ContainsKey(values[index]))
                {
                    nameToId.Add(values[index], nextId);
                    idToName.Add(nextId, values[index]);
                    nextId++;
                }
            }
        }

        /// <summary>
        /// Checks that matrix forms a hierarchy, holds only known ids, and uses every known id of
        /// each upper column at least once. The last column may leave ids unused. On a false
        /// return, message stays empty.
        /// </summary>
        public bool ValidateMatrix(NumMatrix matrix, NumVector symbolIds, out string message)
        {
            // Initial checks
            if (matrix.toArray == null || symbolIds.toArray == null)
                throw new NullErrors.NullArgumentException();
            if (matrix.nCols != symbolIds.nLength)
                throw new DimensionErrors.ColumnCountException();  // There are database matrix columns without adequate level
            message = "";

            // Check (1): The columns must form a hierarchy, i.e. the name of a value at an upper level can be mapped uniquely to a value at the lower level
            if (!HasConsistentColumns(matrix))
                return false;

            // Check (2): Each value in a level must occur at least once
            Dictionary<int, bool> seen = new Dictionary<int, bool>();
            Dictionary<int, string> known = new Dictionary<int, string>();
            for (int i = 0; i < matrix.nCols; i++)
            {
                seen.Clear();
                int symbolId;
                symbolId = symbolIds[i];

                // Check for constituent matching
                if (!MatchesAttributes(symbolId, ColumnKind.nCategorical, ColumnKind.nText, ColumnKind.nNoIndicator, ColumnKind.nNoIndicator))
                    throw new InvalidRecordException();
                for (int j = 0; j < matrix.nRows; j++)
                {
                    // IsIdInSet throws instead of returning false when the constituent is not
                    // categorical text.
                    if (!IsIdInSet(matrix[j, i], symbolId))
                        throw new ConsistencyException();
                    seen[matrix[j, i]] = true;
                }
                // The leaf column is exempt from the coverage check, so leaf values may be unused.
                if (i != matrix.nCols - 1)
                {
                    known = GetIdToSymbol(symbolId);
                    foreach (int key in known.Keys)
                    {
                        if (!seen.ContainsKey(key))
                            throw new ConsistencyException();
                    }
                }
            }

            // Everything went fine
            return true;
        }

        /// <summary>
        /// Every value of a column must have exactly one value to its left, so each child has a
        /// single parent. A matrix with one column returns false, not true, which makes
        /// ValidateMatrix reject it.
        /// </summary>
        public static bool HasConsistentColumns(NumMatrix matrix)
        {
            // Exception handling
            if (matrix.toArray == null)
            {
                throw new EmptyMatrixException();
            }

            // No checks needed for matrices with less than two columns
            if (matrix.nCols == 1)
                return false;

            // Checks for hierarchic structure in matrices with at least two columns
            Dictionary<int, int> parents = new Dictionary<int, int>();
            // Walks adjacent column pairs from the right and records, for each value in column c,
            // the value beside it in column c - 1. A second occurrence with a different left
            // neighbour breaks the hierarchy. With rows {1, 3} and {2, 3}, value 3 in column 1 has
            // parents 1 and 2, so the result is false.
            for (int c = matrix.nCols - 1; c > 0; c--)
            {
                parents.Clear();
                for (int i = 0; i < matrix.nRows; i++)
                {
                    // Check if record in level c is already registered
                    if (parents.ContainsKey(matrix[i, c]) && parents[matrix[i, c]] != matrix[i, c - 1])
                        return false;
                    else
                        parents[matrix[i, c]] = matrix[i, c - 1];
                }
            }
            return true;
        }

        /// <summary>
        /// Text form of HasConsistentColumns used on imported table bodies, comparing strings
        /// case-sensitively. Columns 1 and up must not hold null or empty cells.
        /// </summary>
        public static bool CheckColumnPairs(TextMatrix matrix, out string message)
        {
            // Exception handling
            message = "";
            if (matrix.toArray == null)
            {
                throw new EmptyMatrixException();
            }

            // No checks needed for matrices with less than two columns
            if (matrix.nCols == 1)
            {
                message = "No checks needed for data matrices with less than two columns";
                return false;
            }

            // Checks for hierarchic structure in matrices with at least two columns
            // Case sensitivity assumed
            Dictionary<string, string> parents = new Dictionary<string, string>();
            for (int c = matrix.nCols - 1; c > 0; c--)
            {
                parents.Clear();
                for (int i = 0; i < matrix.nRows; i++)
                {
                    // Check if element at row index i and column index c is not null and not empty
                    if (matrix[i, c] == null || matrix[i, c] == "")
                    {
                        message = "Null reference or empty string encountered in column " + c.ToString();
                        return false;
                    }

                    // Check for new record in either strictly lower level and equal level (unique in each column)
                    if (parents.ContainsKey(matrix[i, c]))
                    {
                        if (parents[matrix[i, c]] != matrix[i, c - 1])
                        {
                            // The body excludes the header row, so i + 1 is the row's index in the
                            // full imported table.
                            message = "Quasi hierarchical structure violated: Data matrix column [" + c.ToString() + ", " + (i + 1).ToString() + "] is misplaced";
                            return false;
                        }
                    }
                    else
                    {
                        parents[matrix[i, c]] = matrix[i, c - 1];
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Translates the text rows (columns named by rowSymbols) and the condition rows (columns
        /// named by conditionSymbols) into ids through table's lookups before matching.
        /// </summary>
        public static NumVector[] ComputeSetsFromTables(TextMatrix rows, TextVector rowSymbols, TextMatrix conditions, TextVector conditionSymbols, TokenTable table,
                                        MatchMode mode = MatchMode.Category, int wildcard = 0)
        {
            // Initial checks
            if (rows == null || rows.IsEmpty)
                throw new EmptyMatrixException();
            if (rowSymbols == null || rowSymbols.IsEmpty)
                throw new ArgumentErrors.EmptyVectorException();
            if (conditionSymbols == null || conditionSymbols.IsEmpty)
                throw new ArgumentErrors.EmptyVectorException();
            if (rows.nCols != rowSymbols.nLength)
                throw new DimensionMismatchException();
            if (conditions.nCols != conditionSymbols.nLength)
                throw new DimensionMismatchException();

            // Obtain references to value list keys
            Dictionary<string, int> symbolIndex = table.SymbolIndex;
            NumVector rowSymbolIds = TextVector.EncodeWithDictionary(rowSymbols, symbolIndex, 0);
            NumVector conditionSymbolIds = TextVector.EncodeWithDictionary(conditionSymbols, symbolIndex, 0);

            // Create key to dictionary lookup structures and keymap matrices
            Dictionary<string, int>[] rowLookups = new Dictionary<string, int>[rowSymbols.nLength];

            // Load keymaps
            for (int j = 0; j < rowSymbols.nLength; j++)
            {
                rowLookups[j] = table.GetSymbolToId(rowSymbolIds[j]);
            }
            NumMatrix rowMatrix = TextMatrix.ConvertWithDictionaries(rows, rowLookups, false, 0);    // Natural ordering

            // Notification: Second set needed for hierarchical structure
            Dictionary<string, int>[] conditionLookups = new Dictionary<string, int>[conditionSymbols.nLength];
            for (int j = 0; j < conditionSymbols.nLength; j++)
            {
                conditionLookups[j] = table.GetSymbolToId(conditionSymbolIds[j]);
            }
            // The condition rows are converted with the reversal flag, unlike the data rows.
            NumMatrix conditionMatrix = TextMatrix.ConvertWithDictionaries(conditions, conditionLookups, true, 0);    // Reversal requested (implicit order correction)

            // Call the real function
            return ComputeSetsFromVectors(rowMatrix, rowSymbolIds, conditionMatrix, conditionSymbolIds, table, mode, wildcard);
        }

        public static NumVector[] ComputeSetsFromVectors(NumMatrix rows, NumVector rowSymbolIds, NumMatrix conditions, NumVector conditionSymbolIds, TokenTable table,
                                        MatchMode mode = MatchMode.Category, int wildcard = 0)
        {
            // Exception handling
            if (rows == null || rows.IsEmpty)
                throw new EmptyMatrixException();
            if (rowSymbolIds == null || rowSymbolIds.IsEmpty)
                throw new ArgumentErrors.EmptyVectorException();
            if (conditionSymbolIds == null || conditionSymbolIds.IsEmpty)
                throw new ArgumentErrors.EmptyVectorException();
            if (rows.nCols != rowSymbolIds.nLength)
                throw new DimensionMismatchException();
            if (conditions.nCols != conditionSymbolIds.nLength)
                throw new DimensionMismatchException();

            // Fetch data (keep prepared for analytic exploitation)
            NumVector leafIds;
            NumVector[][] sets;
            // leafIds only keeps the leaf ids of the last condition row. Leaf ids depend only on
            // conditionSymbolIds and the group structure, never on the row values, so every row
            // gives the same list and the last one stands for all.
            ComputeAllRowSets(conditions, conditionSymbolIds, table.GroupMembers, table.GroupTables, out leafIds, out sets, wildcard);
            return ComputeMatches(rows, rowSymbolIds, leafIds, sets, wildcard, mode);      // Function call to second method
        }

        /// <summary>
        /// For each row of rows, returns the indices k of the condition rows in sets whose leaf sets
        /// accept the row's values in the leaf columns. In Category mode every leaf id in leafIds
        /// must be a column of rows.
        /// </summary>
        public static NumVector[] ComputeMatches(NumMatrix rows, NumVector symbolIds, NumVector leafIds, NumVector[][] sets, int wildcard = 0,
                                        MatchMode mode = MatchMode.Category)
        {
            // Initial checks
            if (rows == null || rows.IsEmpty)
                throw new EmptyMatrixException();
            if (symbolIds == null || symbolIds.IsEmpty)
                throw new ArgumentErrors.EmptyVectorException();
            if (rows.nCols != symbolIds.nLength)
                throw new DimensionMismatchException();
            if (leafIds == null || leafIds.IsEmpty)
                throw new ArgumentErrors.EmptyVectorException();
            if (sets == null || sets.Length < 1)
                throw new NullErrors.NullArgumentException();

            // Prepare for analytic exploitation
            bool allFound;
            NumVector positions, indices;
            // positions are the indices into symbolIds of those leaf ids in leafIds that symbolIds
            // contains, in the order of leafIds. For example, symbolIds = [0, 2, 5] and leafIds =
            // [2, 5] give [1, 2]. Both vectors must be free of duplicates, or MatchPositions throws.
            allFound = MatchPositions(symbolIds, leafIds, out positions, out indices);
            if (allFound == false && mode == MatchMode.Category)
                throw new MissingElementException();  // Some constituent not in condition
            NumVector allGroups = new NumVector(0, 1, sets.Length);
            NumVector[] result = new NumVector[rows.nRows];
            List<int> matches = new List<int>();
            for (int row = 0; row < rows.nRows; row++)
            {
                if (positions.IsEmpty)
                {
                    // When none of the leaf ids is a column of rows, no condition restricts the
                    // row, so it matches every condition row 0 to sets.Length - 1.
                    result[row] = new NumVector(allGroups);
                }
                else
                {
                    NumVector selected;
                    NumVector rowVector = NumMatrix.ToVector(rows, MatrixAlignment.nHorizontal, row);
                    selected = NumVector.SelectElements(rowVector, positions);
                    matches.Clear();
                    for (int k = 0; k < sets.Length; k++)
                    {
                        NumVector[] candidate = sets[k];
                        if (candidate == null)
                        {
                            throw new NullErrors.NullArgumentException();
                        }
                        if (leafIds.nLength != candidate.Length)
                        {
                            throw new DimensionMismatchException();
                        }
                        // The row values and candidate are aligned by leaf through positions; each
                        // candidate must hold one set per entry of leafIds.
                        if (NumVector.AllValuesFound(selected, candidate, wildcard))
                        {
                            matches.Add(k);
                        }
                    }
                    result[row] = new NumVector(matches.ToArray());
                }
            }
            return result;
        }

        /// <summary>
        /// Single-row counterpart of ComputeMatches; without overlap between symbolIds and leafIds, every
        /// condition index is returned.
        /// </summary>
        public static NumVector ComputeMatchIndices(NumVector values, NumVector symbolIds, NumVector leafIds, NumVector[][] sets, int wildcard = 0,
                                        MatchMode mode = MatchMode.Category)
        {
            // Initial checks (considerably simplified version of the above function)
            if (values == null || values.IsEmpty || symbolIds == null || symbolIds.IsEmpty)
                throw new ArgumentErrors.EmptyVectorException();
            if (values.nLength != symbolIds.nLength)
                throw new DimensionMismatchException();
            if (leafIds == null || leafIds.IsEmpty)
                throw new ArgumentErrors.EmptyVectorException();
            if (sets == null)
                throw new NullErrors.NullArgumentException();

            // Prepare for analytic exploitation
            bool allFound;
            NumVector positions, indices;
            allFound = MatchPositions(symbolIds, leafIds, out positions, out indices);
            if (allFound == false && mode == MatchMode.Category)
                throw new MissingElementException();  // Some constituent not in condition

            // No constituent of symbolIds is included in the condition
            if (positions.IsEmpty)
                return new NumVector(0, 1, sets.Length);
            NumVector selected = NumVector.SelectElements(values, positions);
            NumVector[] candidate;
            List<int> matches = new List<int>();
            for (int k = 0; k < sets.Length; k++)
            {
                candidate = sets[k];
                if (candidate == null)
                    throw new NullErrors.NullArgumentException();
                if (leafIds.nLength != candidate.Length)
                    throw new DimensionMismatchException();
                // Check coverage
                if (NumVector.AllValuesFound(selected, candidate, wildcard))
                    matches.Add(k);
            }
            return new NumVector(matches.ToArray());
        }

        public void ComputeRowSets(NumMatrix rows, NumVector symbolIds, out NumVector leafIds, out NumVector[][] sets, int wildcard = 0)
        {
            // Exception handling
            if (rows == null || rows.IsEmpty)
                throw new EmptyMatrixException();
            if (symbolIds == null || symbolIds.IsEmpty)
                throw new ArgumentErrors.EmptyVectorException();
            if (rows.nCols != symbolIds.nLength)
                throw new DimensionMismatchException();

            // Prepare for analytic exploitation
            int rowCount = rows.nRows;
            leafIds = new NumVector();
            sets = new NumVector[rowCount][];
            for (int row = 0; row < rowCount; row++)
            {
                NumVector rowVector;
                rowVector = NumMatrix.ToVector(rows, MatrixAlignment.nHorizontal, row);
                // leafIds is overwritten for each row; since it depends only on symbolIds and
                // GroupMembers, every row gives the same list.
                ComputeRowSet(rowVector, symbolIds, out leafIds, out sets[row], wildcard);
            }
        }

        public void ComputeRowSet(NumVector values, NumVector symbolIds, out NumVector leafIds, out NumVector[] sets, int wildcard = 0)
        {
            // Prepare for analytic exploitation
            if (values == null || symbolIds == null || values.nLength < 1 || symbolIds.nLength < 1)
            {
                throw new ArgumentErrors.EmptyVectorException();
            }
            if (values.nLength != symbolIds.nLength)
            {
                throw new DimensionMismatchException();
            }

            for (int k = 0; k < symbolIds.nLength; k++)
            {
                if (!IsValidId(symbolIds[k]))
                {
                    throw new InvalidRecordException();
                }
                // There is no wildcard exemption here: ids start at 1, so a value of 0 is in no
                // lookup and throws.
                if (!IsIdInSet(values[k], symbolIds[k]))
                    throw new ConsistencyException();
            }
            MergeRowSets(values, symbolIds, GroupMembers, GroupTables, out leafIds, out sets, wildcard);
        }

        public static void ComputeAllRowSets(NumMatrix rows, NumVector symbolIds, NumVector[] groupMembers, NumMatrix[] groupTables,
                                        out NumVector leafIds, out NumVector[][] sets, int wildcard = 0)
        {
            // Initial checks
            if (rows == null || rows.IsEmpty)
                throw new EmptyMatrixException();
            if (symbolIds == null || symbolIds.IsEmpty)
                throw new ArgumentErrors.EmptyVectorException();
            if (rows.nCols != symbolIds.nLength)
                throw new DimensionMismatchException();

            // Prepare for analytic exploitation
            int rowCount = rows.nRows;
            leafIds = new NumVector();
            sets = new NumVector[rowCount][];
            for (int row = 0; row < rowCount; row++)
            {
                NumVector rowVector;
                rowVector = NumMatrix.ToVector(rows, MatrixAlignment.nHorizontal, row);
                MergeRowSets(rowVector, symbolIds, groupMembers, groupTables, out leafIds, out sets[row], wildcard);
            }
        }

        public static void MergeRowSets(NumVector values, NumVector symbolIds, NumVector[] groupMembers, NumMatrix[] groupTables,
                                        out NumVector leafIds, out NumVector[] sets, int wildcard = 0)
        {
            // Initial checks (considerably simplified version of the above function)
            if (values == null || symbolIds == null || values.nLength < 1 || symbolIds.nLength < 1)
                throw new ArgumentErrors.EmptyVectorException();
            if (values.nLength != symbolIds.nLength)
                throw new DimensionMismatchException();

            // Create dictionary for fitting ledger levels with values
            Dictionary<int, NumVector> setsByLeaf = new Dictionary<int, NumVector>();
            List<int> leafOrder = new List<int>();

            // Select values resulting from original (symbolIds) plus overlay conditions (groupMembers[]/groupTables[])
            int leafId;
            NumVector set;
            // The same leaf id can come back for several constituents of one hierarchy, which are
            // then merged below. The argument order is swapped on purpose: ComputeSetForSymbol
            // takes groupTables before groupMembers, the reverse of this method.
            for (int k = 0; k < symbolIds.nLength; k++)
            {
                // Obtain one analytic string
                ComputeSetForSymbol(values[k], symbolIds[k], groupTables, groupMembers, out leafId, out set, wildcard);

                // Adding new element
                if (setsByLeaf.ContainsKey(leafId))
                {
                    // Constituents that share a leaf narrow each other. For example, with the
                    // tables from Load, constituent 4 = 2 gives leaf 6 with [5, 6, 7, 8], and
                    // constituent 5 = 3 gives leaf 6 with [5, 6, 7]; the kept set is [5, 6, 7].
                    setsByLeaf[leafId] = IntersectVectors(setsByLeaf[leafId], set);
                }
                else
                {
                    setsByLeaf.Add(leafId, set);
                    leafOrder.Add(leafId);
                }

            }
            // Function return argument conversion
            leafIds = new NumVector(leafOrder.ToArray());
            sets = new NumVector[leafOrder.Count];
            for (int k = 0; k < leafOrder.Count; k++)
            {
                sets[k] = setsByLeaf[leafOrder[k]];
            }
        }

        public void ComputeSymbolSet(int valueId, int symbolId, out int leafId, out NumVector set, int wildcard = 0)
        {
            // Security checks
            if (!IsValidId(symbolId))
                throw new InvalidRecordException();
            // A valueId equal to wildcard skips the lookup check, since 0 is never a real id.
            if (valueId != wildcard && !IsIdInSet(valueId, symbolId))
                throw new ConsistencyException();

            // Execute analytic exploitation
            ComputeSetForSymbol(valueId, symbolId, GroupTables, GroupMembers, out leafId, out set, wildcard);
        }

        /// <summary>
        /// Computes the leaf key leafId and the leaf value set for one constituent symbolId with
        /// value valueId, from the group tables and the group member lists.
        /// </summary>
        public static void ComputeSetForSymbol(int valueId, int symbolId, NumMatrix[] groupTables, NumVector[] groupMembers, out int leafId, out NumVector set, int wildcard = 0)
        {
            if ((groupMembers != null) && (groupMembers.Length >= 1))
            {
                // Search ledger(s) being part of the structural condition
                NumVector groups, positions;
                string message;
                bool found;
                // A constituent can occur in several groups, but only the first hit, groups[0], is
                // used. With Load's tables, constituent 1 resolves through group 0 only.
                found = FindInGroups(symbolId, groupMembers, out groups, out positions, out message);

                // If a treated constituent is not inside any condition,
                if (!found)
                {
                    // When the constituent is in no group, or is itself the leaf, it is its own
                    // key and the set is just its value.
                    leafId = symbolId;
                    set = new NumVector(new int[] { valueId });
                    return;
                }

                // the constituent already is the leaf of its group
                if (groupMembers[groups[0]].nLength == positions[0] + 1)
                {
                    leafId = symbolId;
                    set = new NumVector(new int[] { valueId });
                    return;
                }

                // If a treated constituent is inside the reference analytic condition, expand the analytic tree
                int groupLength;
                // The leaf of the group is its last member; that is the key the caller merges on.
                groupLength = groupMembers[groups[0]].nLength;
                leafId = groupMembers[groups[0]][groupLength - 1];
                // The wildcard is tested after the leaf is known, so a wildcard still lands under
                // its group's leaf and IntersectVectors can treat [0] as "all".
                if (valueId == wildcard)
                {
                    set = new NumVector(new int[] { wildcard });
                    return;
                }
                // Maps the value at the constituent's level to all leaf-level values below it, for
                // example with Load's GroupTables[1], position 0, value 2 gives [5, 6, 7, 8].
                NumMatrix table = groupTables[groups[0]];
                set = SelectMatchingLast(table, positions[0], valueId);
            }
            else
            {
                // Ledger definition not available
                leafId = symbolId;
                set = new NumVector(new int[] { valueId });
            }
        }

        public static NumVector IntersectAll(List<NumVector> VectorList, int wildcard = 0)
        {
            if (VectorList == null)
                throw new NullErrors.NullArgumentException();
            // A single vector is returned as the same instance, not deduplicated. An empty list
            // makes First() throw.
            if (VectorList.Count == 1)
                return VectorList.First();

            // Simultaneous unique elements
            NumVector next;
            NumVector result = VectorList.First();
            for (int i = 1; i < VectorList.Count; i++)
            {
                next = VectorList[i];
                result = IntersectVectors(next, result, wildcard);
            }
            return result;
        }

        /// <summary>
        /// Intersects two id sets. A vector starting with wildcard means "all", so [0] with [3, 3, 4]
        /// gives [3, 4].
        /// </summary>
        public static NumVector IntersectVectors(NumVector first, NumVector second, int wildcard = 0)
        {
            if (first == null || second == null)
                throw new ArgumentErrors.EmptyVectorException();
            // An empty side wins over a wildcard: [0] with [] gives []. Only index 0 is tested for
            // the wildcard, and two wildcards give [0], which stays a wildcard.
            if (first.IsEmpty || second.IsEmpty)
                return new NumVector();

            // A leading wildcard stands for all elements
            if (first[0] == wildcard)
                return NumVector.Unique(second);
            else if (second[0] == wildcard)
                return NumVector.Unique(first);
            else
                return NumVector.Intersection(first, second);
        }

        /// <summary>
        /// Returns the distinct values of column targetIndex in the rows where column searchIndex
        /// equals value. With Load's GroupTables[0], searchIndex = 0, value = 2 and targetIndex = 1
        /// give [5, 6]. When searchIndex equals targetIndex, [value] is returned without checking
        /// that value occurs.
        /// </summary>
        public static NumVector SelectMatching(NumMatrix table, int searchIndex, int value, int targetIndex)
        {
            // Initial checks
            if (table.toArray == null)
                throw new EmptyMatrixException();
            if (searchIndex < 0 || searchIndex >= table.nCols || targetIndex < 0 || targetIndex >= table.nCols)
                throw new RangeErrors2.IndexRangeException();

            // Select column including top constituent
            if (searchIndex == targetIndex)
                return new NumVector(new int[] { value });                // Speed up case
            NumVector searchColumn;
            searchColumn = NumMatrix.ToVector(table, MatrixAlignment.nVertical, searchIndex);

            //  Extract the rows holding value
            NumVector foundIndices;
            NumVector foundValues;
            bool anyFound;
            NumVector.FindElements(searchColumn, ComparisonOption.Equal, value, out foundIndices, out foundValues, out anyFound);
            if (!anyFound)
                return new NumVector();                             // no record found
            // Assign founded records (may contain repetitions in relevant column)
            NumVector targetColumn;
            targetColumn = NumMatrix.ToVector(table, MatrixAlignment.nVertical, targetIndex);
            return NumVector.Unique(NumVector.SelectElements(targetColumn, foundIndices));
        }

        /// <summary>
        /// Same as SelectMatching with the last column as target. With Load's GroupTables[2],
        /// searchIndex = 0 and value = 1 give [1, 2, 5].
        /// </summary>
        public static NumVector SelectMatchingLast(NumMatrix table, int searchIndex, int value)
        {
            // Initial checks
            if (table.toArray == null)
                throw new EmptyMatrixException();
            if (searchIndex < 0 || searchIndex >= table.nCols)
                throw new RangeErrors2.IndexRangeException();                            // 'OutsideRange'

            // Select column including top constituent
            if (searchIndex == table.nCols - 1)
                return new NumVector(new int[] { value });            // Speed up case
            NumVector searchColumn;
            searchColumn = NumMatrix.ToVector(table, MatrixAlignment.nVertical, searchIndex);

            //  Extract the rows holding value
            NumVector foundIndices;
            NumVector foundValues;
            bool anyFound;
            NumVector.FindElements(searchColumn, ComparisonOption.Equal, value, out foundIndices, out foundValues, out anyFound);
            if (!anyFound)
                return new NumVector();                 // No record found
            // Assign founded records (may contain repetitions in relevant column)
            NumVector lastColumn;
            lastColumn = NumMatrix.ToVector(table, MatrixAlignment.nVertical, table.nCols - 1);
            return NumVector.Unique(NumVector.SelectElements(lastColumn, foundIndices));
        }

        private Dictionary<int, string> GetIdToSymbol(int symbolId)
        {
            // Number to name map of the constituent
            return IdToSymbol[symbolId];
        }

        private Dictionary<string, int> GetSymbolToId(int symbolId)
        {
            // Name to number map of the constituent
            return SymbolToId[symbolId];
        }

        public bool ContainsSymbol(string name)
        {
            // Return check result
            if (name == null || SymbolIndex == null || !SymbolIndex.ContainsKey(name))
                return false;

            // Return positive result
            return true;
        }

        public bool IsValidId(int symbolId)
        {
            // Return check result
            if (symbolId < 0 || Symbols == null || symbolId >= Symbols.nLength)
                return false;

            // Return positive result
            return true;
        }

        public bool MatchesAttributes(int symbolId, ColumnKind requiredStructure, ColumnKind requiredFormat,
                                    ColumnKind requiredScale, ColumnKind requiredOrigin)
        {
            // Check whether input constituent exists in all or some structural and range aspects.

            // Check existence
            bool found;
            string name;
            ColumnKind structure, format, scale, origin;
            GetAttributesById(symbolId, out name, out structure, out format, out scale, out origin, out found);
            if (found == false)
                return false;

            // Check structure and range aspects
            if (requiredStructure != ColumnKind.nNoIndicator && requiredStructure != structure)
                return false;
            if (requiredFormat != ColumnKind.nNoIndicator && requiredFormat != format)
                return false;
            if (requiredScale != ColumnKind.nNoIndicator && requiredScale != scale)
                return false;
            return true;
        }

        /// <summary>
        /// Unlike ContainsSymbol, this throws when symbolId is unknown or not categorical text, and
        /// returns false only for a missing value id.
        /// </summary>
        public bool IsIdInSet(int valueId, int symbolId)
        {
            // Check existence and definition
            if (!MatchesAttributes(symbolId, ColumnKind.nCategorical, ColumnKind.nText, ColumnKind.nNoIndicator, ColumnKind.nNoIndicator))
                throw new InvalidRecordException();
            Dictionary<int, string> idToName = GetIdToSymbol(symbolId);

            if (idToName.ContainsKey(valueId))
                return true;
            return false;
        }

        /// <summary>
        /// Name-based counterpart of GetAttributesById.
        /// </summary>
        public void TryGetAttributes(string name, out int symbolId, out ColumnKind structure, out ColumnKind format,
                                   out ColumnKind scale, out ColumnKind origin, out bool found)
        {
            // Check existence
            if (name != null && SymbolIndex.ContainsKey(name))
            {
                found = true;
                symbolId = SymbolIndex[name];
                structure = (ColumnKind)SymbolAttributes[symbolId, 0];
                format = (ColumnKind)SymbolAttributes[symbolId, 1];
                scale = (ColumnKind)SymbolAttributes[symbolId, 2];
                origin = (ColumnKind)SymbolAttributes[symbolId, 3];
            }
            else
            {
                found = false;
                // 0 is also a valid constituent id, so callers must check found rather than symbolId.
                symbolId = 0;
                structure = ColumnKind.nNoIndicator;
                format = ColumnKind.nNoIndicator;
                scale = ColumnKind.nNoIndicator;
                origin = ColumnKind.nNoIndicator;
            }
        }

        /// <summary>
        /// Looks up by position in Symbols and the row of SymbolAttributes, so both must have the
        /// same length.
        /// </summary>
        public void GetAttributesById(int symbolId, out string name, out ColumnKind structure, out ColumnKind format,
                                   out ColumnKind scale, out ColumnKind origin, out bool found)
        {
            // Check constituent index and definition
            if (symbolId >= 0 && symbolId < Symbols.nLength)
            {
                found = true;
                name = Symbols[symbolId];
                structure = (ColumnKind)SymbolAttributes[symbolId, 0];
                format = (ColumnKind)SymbolAttributes[symbolId, 1];
                scale = (ColumnKind)SymbolAttributes[symbolId, 2];
                origin = (ColumnKind)SymbolAttributes[symbolId, 3];
            }
            else
            {
                found = false;
                name = null;
                structure = ColumnKind.nNoIndicator;
                format = ColumnKind.nNoIndicator;
                scale = ColumnKind.nNoIndicator;
                origin = ColumnKind.nNoIndicator;
            }
        }

        private void SetAttributes(int symbolId, ColumnKind structure, ColumnKind format, ColumnKind scale, ColumnKind origin)
        {
            // Exception handling
            if (!IsValidId(symbolId))
                throw new InvalidRecordException();
            switch (structure)
            {
                case ColumnKind.nNoIndicator:
                case ColumnKind.nCategorical:
                case ColumnKind.nSingleHierarchical:
                case ColumnKind.nDimensionHierarchical:
                    break;
                default:
                    throw new HierarchyStructureException();
            }
            // nNoIndicator in any argument leaves that attribute unchanged; other values outside
            // the listed kinds throw before anything is written for that attribute.
            if (structure != ColumnKind.nNoIndicator)
                SymbolAttributes[symbolId, 0] = (int)structure;
            switch (format)
            {
                case ColumnKind.nNoIndicator:
                case ColumnKind.nNumerical:
                    break;
                default:
                    if (format != ColumnKind.nText)
                        throw new HierarchyStructureException();
                    break;
            }
            if (format != ColumnKind.nNoIndicator)
                SymbolAttributes[symbolId, 1] = (int)format;
            switch (scale)
            {
                case ColumnKind.nNoIndicator:
                case ColumnKind.nQualitative:
                    break;
                default:
                    if (scale != ColumnKind.nQuantitative)
                        throw new HierarchyStructureException();
                    break;
            }
            if (scale != ColumnKind.nNoIndicator)
                SymbolAttributes[symbolId, 2] = (int)scale;

            // Currently existing only for value subsets
            if (origin != ColumnKind.nNoIndicator)
            {
                // Only original and pseudo are accepted as origin.
                if (origin != ColumnKind.nOriginal && origin != ColumnKind.nPseudo)
                    throw new HierarchyStructureException();
                SymbolAttributes[symbolId, 3] = (int)origin;
            }
        }
    }
}
