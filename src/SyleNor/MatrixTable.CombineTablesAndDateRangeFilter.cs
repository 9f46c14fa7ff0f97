/*
 * Builds and joins MatrixTable instances. It derives the distinct values of each column of a
 * table, generates tables by combining per-field value lists and adding key figures drawn from
 * value ranges, and forms the cross product of the rows of several tables. It also attaches tbl2's
 * key figures or extra columns to the tbl1 rows that match on shared attributes, and filters rows
 * on a date column. Each public static method delegates to an internal core or instance method
 * that validates input and does the work, and most wrap any failure in a plain Exception whose
 * message names the step. The cross product, the key-figure join and both date filters hold a lock
 * from ProtosHelp, keyed by their own method name, and release it in finally. Tables that are
 * combined must share the very same MetaData object, which is checked by reference.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;


namespace SyleNor
{
    public sealed partial class MatrixTable
    {
        /// <summary>
        /// Scans every column of tbl and keeps, per field, the distinct values that differ from the
        /// default for that field type, in first-seen order. It then hands these value lists and
        /// the defaults to CombinateFieldValuesCore. Example: a text column ["A", "", "B", "A",
        /// null] with default "" yields ["A", "B"], and an integer column [0, 5, 5, 3] with default
        /// 0 yields [5, 3]. A field whose values are all defaults gets no dictionary entry at all.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static MatrixTable CollectDistinctFieldValues(MatrixTable tbl, string defaultTextVal = "", int defaultNumVal = 0,
            double defaultKeyFigVal = 0)
        {
            // Both checks throw before the try block, so these messages reach the caller without
            // the "Problem in creation of Table" prefix.
            if (tbl == null || tbl.IsEmpty)
            {
                throw(new Exception("Parameter 'MatrixTable a' may not be null or empty!"));
            }
            
            if (tbl.RowCount == 0)
            {
                throw(new Exception("Table is empty (zero rows)!"));
            }

            string[] fieldNames = tbl.ColumnNames_arr;
            FieldType fieldType;
            MetaData md = tbl.metaData;
            TextVector textCol;
            NumVector numCol;
            KeyVector keyCol;
            // There is one dictionary per storage kind, keyed by column name. Integer and date
            // columns share numValues because both are read through GetColumnNumericAttribute.
            Dictionary<string, TextVector> textValues = new Dictionary<string, TextVector>();
            Dictionary<string, NumVector> numValues = new Dictionary<string, NumVector>();
            Dictionary<string, KeyVector> keyFigValues = new Dictionary<string, KeyVector>();
            List<string> distinctTexts;
            int i;
            List<int> distinctNums;
            int j;
            List<double> distinctKeyFigs;
            int k;
            MatrixTable result;

            try
            {
                foreach (string field in fieldNames)
                {
                    // The field type decides which typed column getter applies. The switch has no
                    // default branch, so any type other than the four listed passes through
                    // without being collected.
                    fieldType = md.GetFieldType(field);
                    switch (fieldType)
                    {
                        case FieldType.TextAttribute:
                            textCol = tbl.GetColumnTextAttribute(field);
                            distinctTexts = new List<string>();
                            for (i = 0; i < textCol.nLength; i++)
                            {
                                // Text values are dropped when they are null, empty or equal to
                                // defaultTextVal. The List.Contains test keeps each value once,
                                // which makes the scan quadratic in the number of rows of the
                                // column.
                                if ((textCol[i] != null) && (textCol[i] != "") && (textCol[i] != defaultTextVal))
                                {
                                    if (!(distinctTexts.Contains(textCol[i])))
                                    {
                                        distinctTexts.Add(textCol[i]);
                                    }
                                }
                            }
                            if (distinctTexts.Count > 0)
                            {
                                textValues[field] = new TextVector(distinctTexts.ToArray());
                            }
                            break;

                        case FieldType.IntegerAttribute:
                        case FieldType.DateAttribute:
                            numCol = tbl.GetColumnNumericAttribute(field);
                            distinctNums = new List<int>();
                            for (j = 0; j < numCol.nLength; j++)
                            {
                                // Integers and dates are compared against defaultNumVal only, so
                                // with the default of 0 a zero date is treated as unset just like
                                // a zero integer.
                                if (numCol[j] != defaultNumVal)
                                {
                                    if (!(distinctNums.Contains(numCol[j])))
                                    {
                                        distinctNums.Add(numCol[j]);
                                    }
                                }
                            }
                            if (distinctNums.Count > 0)
                            {
                                numValues[field] = new NumVector(distinctNums.ToArray());
                            }
                            break;

                        case FieldType.KeyFigure:
                            keyCol = tbl.GetColumnKeyFigure(field);
                            distinctKeyFigs = new List<double>();
                            for (k = 0; k < keyCol.nLength; k++)
                            {
                                // Key figures use exact double comparison, so a value that differs
                                // from defaultKeyFigVal only by rounding still counts as a
                                // distinct value.
                                if (keyCol[k] != defaultKeyFigVal)
                                {
                                    if (!(distinctKeyFigs.Contains(keyCol[k])))
                                    {
                                        distinctKeyFigs.Add(keyCol[k]);
                                    }
                                }
                            }
                            if (distinctKeyFigs.Count > 0)
                            {
                                keyFigValues[field] = new KeyVector(distinctKeyFigs.ToArray());
                            }
                            break;

                        // An Undefined field aborts the whole scan. The exception is caught below
                        // and rethrown with the table-creation prefix.
                        case FieldType.Undefined:
                            throw (new Exception("Field Type of  colunm '" + field + "' is 'undefined'."));
                    }
                }

                // Only fields with at least one non-default value appear in the dictionaries. The
                // full field layout travels separately in tbl.tableFields.
                result = CombinateFieldValuesCore(tbl.tableFields, textValues, numValues, keyFigValues, defaultTextVal, defaultNumVal, defaultKeyFigVal);
            }
            catch (System.Exception ex)
            {
                // Only ex.Message is carried into the new exception, so callers see neither the
                // inner exception's type nor its stack trace.
                throw (new Exception("Problem in creation of Table:" + ex.Message + "!"));
            }

            return result;
        }


        /// <summary>
        /// Public entry point with the same defaults as CollectDistinctFieldValues, to which it
        /// passes every argument unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MatrixTable CombinateFieldValues_A(MatrixTable tbl, string DefaultTextVal = "", int DefaultNumVal = 0, double DefaultKeyFigVal = 0)
        {
            return CollectDistinctFieldValues(tbl, DefaultTextVal, DefaultNumVal, DefaultKeyFigVal);
        }


        /// <summary>
        /// Generates a table whose attribute rows come from combining per-field value vectors and
        /// whose key figure columns are filled from value ranges. Each text or numeric attribute
        /// uses its entry in TextAttribValues or NumAttribValues, or else a vector built from the
        /// default value, so fields without given values still take part. A key figure uses its
        /// range in RangeForSelectedKeyFigures when that dictionary names it, and defaultRange
        /// otherwise.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static MatrixTable BuildCombinationTable(TableFields tFields, 
            Dictionary<string, TextVector> TextAttribValues, Dictionary<string, NumVector> NumAttribValues, 
            KeyValueRange defaultRange, Dictionary<string, KeyValueRange> RangeForSelectedKeyFigures = null, string defaultTextVal = "EMPTY", int defaultNumVal = 0, int randomSeed = 100)
        {
            if (tFields == null || tFields.IsEmpty)
            {
                throw (new Exception("Parameter TFields may not be null or empty!"));
            }

            if (defaultRange == null)
            {
                throw (new Exception("Parameter RangeForAllKeyFigures must not be null!"));
            }

            // Null dictionaries are treated as empty, so every attribute then falls back to its
            // default vector.
            if (TextAttribValues == null) { TextAttribValues = new Dictionary<string, TextVector>(); }
            if (NumAttribValues == null) { NumAttribValues = new Dictionary<string, NumVector>(); }
            
            try
            {
                List<TextVector> textVectors = new List<TextVector>();
                TextMatrix textMatrix = new TextMatrix();
                int textIndex;
                // Vectors are gathered in the order of tFields.TextAttributes, which fixes the
                // order in which they reach GenerateMatrixByCombinations. Numeric attributes
                // follow the same rule below.
                for (textIndex = 0; textIndex < tFields.TextAttributes.nLength; textIndex++)
                {
                    if (TextAttribValues.ContainsKey(tFields.TextAttributes[textIndex]))
                    {
                        textVectors.Add(TextAttribValues[tFields.TextAttributes[textIndex]]);
                    }
                    else
                    {
                        textVectors.Add(new TextVector(defaultTextVal, new string[0]));
                    }
                }
                // With no text attributes, the empty TextMatrix created above is passed on
                // unchanged. The numeric side behaves the same way.
                if (textVectors.Count > 0)
                {
                    textMatrix = TextMatrix.GenerateMatrixByCombinations(textVectors.ToArray());
                }

                List<NumVector> numVectors = new List<NumVector>();
                NumMatrix numMatrix = new NumMatrix();
                int numIndex;
                for (numIndex = 0; numIndex < tFields.NumAttributes.nLength; numIndex++)
                {
                    if (NumAttribValues.ContainsKey(tFields.NumAttributes[numIndex]))
                    {
                        numVectors.Add(NumAttribValues[tFields.NumAttributes[numIndex]]);
                    }
                    else
                    {
                        numVectors.Add(new NumVector(defaultNumVal, new int[0]));
                    }
                }

                if (numVectors.Count > 0)
                {
                    numMatrix = NumMatrix.GenerateMatrixByCombinations(numVectors.ToArray());
                }

                // The attribute-only table is built from a copy of the field layout with an empty
                // key figure list, which matches the empty KeyMatrix handed to
                // CombinateMatrixRows_A.
                TableFields _TFields = new TableFields(tFields.TextAttributes, tFields.NumAttributes, new TextVector(), tFields.metaData);

                MatrixTable _Table1 = CombinateMatrixRows_A(_TFields, textMatrix, numMatrix, new KeyMatrix());

                TextVector _KeyFigures = tFields.KeyFigures;
                // Without key figures, the attribute table is already the result and is returned
                // as is.
                if (_KeyFigures.IsEmpty) {return _Table1; }
                // Each key figure column gets exactly as many values as the combination step
                // produced rows.
                int _nRows = _Table1.RowCount;
                KeyMatrix _KeyMatrix = new KeyMatrix();
                KeyVector _KeyVectors = new KeyVector();
                int j;
                for (j = 0; j < _KeyFigures.nLength;j++)
                {
                    if ((RangeForSelectedKeyFigures != null) && (RangeForSelectedKeyFigures.ContainsKey(_KeyFigures[j])))
                    {
                        // The seed is shifted by the column index. With randomSeed 100, the first
                        // three key figures use seeds 100, 101 and 102 rather than one shared
                        // seed.
                        _KeyVectors = new KeyVector(_nRows, randomSeed+j, RangeForSelectedKeyFigures[_KeyFigures[j]]);
                    }
                    else
                    {
                        _KeyVectors = new KeyVector(_nRows, randomSeed+j, defaultRange);
                    }
                    // Each generated vector becomes a one-column matrix appended on the right, so
                    // key figure columns follow the order of tFields.KeyFigures.
                    _KeyMatrix = KeyMatrix.AppendMatrix(_KeyMatrix, KeyVector.VectorToOneDimMatrix(_KeyVectors, RowColDirection.ColByCol), MatrixAlignment.nHorizontal);
                }

                // The final table pairs the original tFields, key figures included, with the
                // attribute data of _Table1 and the new key matrix.
                MatrixTable _NewTable = new MatrixTable(tFields, _Table1.textData, _Table1.numData, _KeyMatrix);

                return _NewTable;
            }
            catch (System.Exception ex)
            {
                // Any failure in this method or in the helper calls is reported with the creation
                // prefix and its message only.
                throw (new Exception("Problem in creation of Table:" + ex.Message));
            }
        }
        /// <summary>
        /// this variant has 4 new parameters 
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MatrixTable CombinateFieldValues_B(TableFields TFields,
            Dictionary<string, TextVector> TextAttribValues, Dictionary<string, NumVector> NumAttribValues, 
            KeyValueRange DefaultRangeForAllKeyFigures, Dictionary<string, KeyValueRange> RangeForSelectedKeyFigures = null, 
            string DefaultTextVal = "EMPTY", int DefaultNumVal = 0, int RandomSeed = 100)
        {
            // Forwards all arguments unchanged. The null checks on TFields and
            // DefaultRangeForAllKeyFigures happen in BuildCombinationTable.
            return BuildCombinationTable(TFields, TextAttribValues, NumAttribValues, DefaultRangeForAllKeyFigures, 
                RangeForSelectedKeyFigures, DefaultTextVal, DefaultNumVal, RandomSeed);
        }

        /// <summary>
        /// Builds the cross product of the rows of all given tables, where every output row places
        /// one row from each table side by side in array order. Row counts multiply, so tables of 2
        /// and 3 rows give 6 rows. The tables must share one MetaData object and have disjoint
        /// column names. The combined field lists keep each table's text, numeric and key figure
        /// fields in table order.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static MatrixTable BuildCrossProductTable(params MatrixTable[] TableArray)
        {

            // The lock is keyed by the method name and released in finally, so a thrown validation
            // error does not leave it held.
            string methodName = MethodBase.GetCurrentMethod().Name;
            ProtosHelp.AcquireInstanceLock(methodName);

            try
            {
                // This check sits inside the try, so its message reaches the caller with the
                // "Problem in Combination of Table Rows" prefix.
                if ((TableArray == null) || (TableArray.Length == 0))
                {
                    throw (new Exception("Parameter TableArray may not be null or empty!"));
                }

                TextVector allColumns = new TextVector();
                MetaData md = new MetaData();
                NumVector maxIndexes = new NumVector(TableArray.Length);
                int combinationCount = 1;
                TextVector textFields = new TextVector();
                TextVector numFields = new TextVector();
                TextVector keyFields = new TextVector();
                int t;
                for (t = 0; t < TableArray.Length; t++)
                {
                    if ((TableArray[t] == null) || (TableArray[t].IsEmpty) || (TableArray[t].RowCount == 0))
                    {
                        throw (new Exception("Parameter TableArray may not contain an empty or null table; Table at position " + t + " is empty or null."));
                    }

                    // The first table sets the reference MetaData and starts the running set of
                    // column names that later tables are checked against.
                    if (t == 0)
                    {
                        md = TableArray[t].metaData;
                        allColumns = TableArray[t].ColumnNames;
                    }
                    else
                    {
                        if (!object.ReferenceEquals(TableArray[t].metaData, md))
                        {
                            throw (new Exception("Different MetaData Objects in different tables!"));
                        }
                        // A column name already seen in an earlier table aborts the build. After
                        // the check, the table's names are merged into allColumns.
                        if ((!(TextVector.Intersection(allColumns, TableArray[t].ColumnNames).IsEmpty)))
                        {
                            throw (new Exception("Tables contain same column names (fields)!"));
                        }

                        allColumns = TextVector.Union(allColumns, TableArray[t].ColumnNames);
                    }

                    // maxIndexes holds the highest row index per table and bounds the counter, and
                    // combinationCount is the product of the row counts. Example: tables of 2, 3
                    // and 4 rows give maxIndexes [1, 2, 3] and 24 combinations.
                    maxIndexes[t] = TableArray[t].RowCount - 1;
                    combinationCount = combinationCount * (maxIndexes[t] + 1);

                    textFields = TextVector.Append(textFields, TableArray[t].TextAttributeFields);
                    numFields = TextVector.Append(numFields, TableArray[t].NumAttributeFields);
                    keyFields = TextVector.Append(keyFields, TableArray[t].KeyFigureFields);
                }


                TableFields tFields = TableFields.CreateTableFields(md, textFields, numFields, keyFields);

                MatrixTable result = CreateEmptyTable(tFields);
                NumVector counter = new NumVector();
                int row;
                bool finished = false;
                int tblIndex;
                TableRow newRow;

                // The loop ends after combinationCount rows, or as soon as IncrementMDCounter
                // reports finished, whichever comes first.
                for (row = 0; ((!finished) && (row < combinationCount)); row++)
                {
                    // The counter starts empty and is advanced before each row. Its entry at
                    // position tblIndex is the index of the row read from table tblIndex.
                    NumVector.IncrementMDCounter(ref counter, maxIndexes, out finished);

                    // Each output row starts empty and grows by appending the chosen row of each
                    // table from left to right, in the same table order as the field lists
                    // assembled above.
                    newRow = TableRow.CreateEmptyTableRow(md);

                    for (tblIndex = 0; tblIndex < TableArray.Length; tblIndex++)
                    {
                        newRow = TableRow.AppendRowsHorizontally(newRow, TableArray[tblIndex].GetTableRow(counter[tblIndex]));
                    }

                    // AddRowToTable returns the table, so result is reassigned on each pass.
                    result = AddRowToTable(result, newRow);
                }

                return result;
            }
            catch (System.Exception ex)
            {
                throw (new Exception("Problem in Combination of Table Rows:" + ex.Message));
            }
            finally
            {
                ProtosHelp.ReleaseInstanceLock(methodName);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MatrixTable CombinateTableRows(params MatrixTable[] TableArray)
        {
            return BuildCrossProductTable(TableArray);
        }

        /// <summary>
        /// Returns the text and numeric attribute names present in both tables, ignoring key
        /// figures. Null or empty input gives an empty vector rather than an error.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static TextVector GetCommonAttributeFields(MatrixTable tbl1, MatrixTable tbl2)
        {
            if ((tbl1 == null) || (tbl1.IsEmpty) || (tbl2 == null) || (tbl2.IsEmpty))
            {
                return TextVector.CreateEmptyVector();
            }

            TextVector attribs1 = TextVector.Append(tbl1.TextAttributeFields, tbl1.NumAttributeFields);
            TextVector attribs2 = TextVector.Append(tbl2.TextAttributeFields, tbl2.NumAttributeFields);

            TextVector common = TextVector.Intersection(attribs1, attribs2);
            return common;
        }


        /// <summary>
        /// Works like GetCommonAttributeFields but compares all column names, key figures included.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static TextVector GetCommonColumnNames(MatrixTable tbl1, MatrixTable tbl2)
        {
            if ((tbl1 == null) || (tbl1.IsEmpty) || (tbl2 == null) || (tbl2.IsEmpty))
            {
                return TextVector.CreateEmptyVector();
            }

            TextVector columns1 = tbl1.ColumnNames;
            TextVector columns2 = tbl2.ColumnNames;
            TextVector common = TextVector.Intersection(columns1, columns2);
            return common;
        }


        /// <summary>
        /// Adds every key figure column of tbl2 to a copy of tbl1 and fills it from the matching
        /// tbl2 row, using only the first match. Rows without a match keep the default from
        /// DefaultKeyFigValues, or 0. Example: tbl1 regions [A, B, C] with tbl2 rows A→5 and C→7
        /// give the column [5, default, 7] and matchedRowsTbl1 [0, 2].
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static MatrixTable CombineKeyFiguresCore(MatrixTable tbl1, MatrixTable tbl2,
            Dictionary<string, double> DefaultKeyFigValues, out NumVector matchedRowsTbl1, out NumVector matchedRowsTbl2,
            bool jokerMatchesAllValues = false, string textJoker = "ALL", int numJoker = 0)
        {

            string methodName = MethodBase.GetCurrentMethod().Name;
            ProtosHelp.AcquireInstanceLock(methodName);
            try {
                if ((tbl1 == null) || (tbl1.IsEmpty) || (tbl1.RowCount == 0))
                {
                    throw (new Exception("First parameter tbl1 may not be null or empty or without rows!"));
                }

                if ((tbl2 == null) || (tbl2.IsEmpty) || (tbl2.RowCount == 0))
                {
                    throw (new Exception("Second parameter must not be null or empty or without rows!"));
                }

                if (!object.ReferenceEquals(tbl1.metaData, tbl2.metaData))
                {
                    throw (new Exception("Different meta data objects in tables 1 and 2!"));
                }

                TextVector attribs1 = TextVector.Append(tbl1.TextAttributeFields, tbl1.NumAttributeFields);
                TextVector attribs2 = TextVector.Append(tbl2.TextAttributeFields, tbl2.NumAttributeFields);

                if (attribs2.IsEmpty)
                {
                    throw (new Exception("The second matrix table provides no attribute fields!"));
                }

                // tbl2's attributes must include every attribute of tbl1. Extra attributes in tbl2
                // are allowed but are not copied, since only key figures are transferred.
                if (!(Vector<string>.IfV2containsV1(attribs2, attribs1)))
                {
                    throw(new Exception("Matrix table 2 must contain superset of attributes of matrix table 1!"));
                }

                // Unique attribute rows in tbl2 mean that equal attribute values never point to
                // two different tbl2 rows.
                if (!(tbl2.IsUniqueAttributeRows))
                {
                    throw(new Exception("Matrix table 2 has doublets in its attribute fields!"));
                }

                TextVector keyFigs1 = tbl1.keyFigureFields;
                TextVector keyFigs2 = tbl2.keyFigureFields;

                TextVector commonKeyFigs = TextVector.Intersection(keyFigs1, keyFigs2);
                // Key figure names must be disjoint, because each tbl2 key figure becomes a new
                // column of the result.
                if (!(commonKeyFigs.IsEmpty))
                {
                    throw (new Exception("There are key figures with same name in different tables, which may not be combined!"));
                }
                if (keyFigs2.IsEmpty)
                {
                    throw(new Exception("Matrix 2 provides no key figures!"));
                }

                List<int>[] matchList1;
                List<int>[] matchList2;

                // matchList2 is read below as one list per tbl1 row, holding the indexes of the
                // tbl2 rows that row matches. The joker arguments are passed through unchanged.
                tbl1.ComputeRowMatches(tbl2, out matchList1, out matchList2, jokerMatchesAllValues, textJoker, numJoker);

                MatrixTable result = new MatrixTable(tbl1);
                MatrixTable sourceTbl = tbl2;
                double defaultVal;
                int k;

                // Columns are added first with their default, so every row has a value even when
                // it finds no match.
                for (k = 0; k < keyFigs2.nLength; k++)
                {
                    if ((DefaultKeyFigValues != null) && (DefaultKeyFigValues.ContainsKey(keyFigs2[k])))
                    {
                        defaultVal = DefaultKeyFigValues[keyFigs2[k]];
                    }
                    else
                    {
                        defaultVal = 0;
                    }
                    result = result.AddKeyColumn(keyFigs2[k], defaultVal);


                }

                List<int> matchedRows1 = new List<int>();
                List<int> matchedRows2 = new List<int>();

                int row;
                for (row = 0; row < result.RowCount; row++)
                {
                    // Only the first matched tbl2 row is read, and any further matches for the
                    // same row are ignored.
                    if (matchList2[row].Count > 0)
                    {
                        matchedRows1.Add(row);
                        matchedRows2.Add(matchList2[row][0]);

                        int col;

                        for (col = 0; col < keyFigs2.nLength; col++)
                        {
                            double val=sourceTbl.GetKeyFigValue(keyFigs2[col], matchList2[row][0]);
                            result.WriteKeyFig(keyFigs2[col], row, val);
                           
                        }
                    }
                } // end for

                // matchedRowsTbl1 lists tbl1 row indexes in ascending order. matchedRowsTbl2 lists
                // the tbl2 rows that were used, with duplicates removed, because several tbl1 rows
                // can match one tbl2 row.
                matchedRowsTbl1 = new NumVector(matchedRows1.ToArray());
                matchedRowsTbl2 = NumVector.Unique(new NumVector(matchedRows2.ToArray()));

                return result;
            }
            catch (System.Exception ex)
            {
                throw (new Exception("Problem in combination of key figures:" + ex.Message));
            }
            finally { ProtosHelp.ReleaseInstanceLock(methodName); }
        }

        /// <summary>
        /// Public form that also returns the matched rows. The default for each new key figure is
        /// taken from DefaultKeyFigValues, or is 0 when the key figure is not listed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MatrixTable CombineKeyFigures(MatrixTable tbl1, MatrixTable tbl2,
           Dictionary<string, double> DefaultKeyFigValues,
           out NumVector MatchedRowsTbl1, out NumVector MatchedRowsTbl2,
           bool JokerMatchesAllvalues = false, string TextJoker = "ALL", int NumJoker = 0)

        {
            return CombineKeyFiguresCore(tbl1, tbl2, DefaultKeyFigValues, out MatchedRowsTbl1, out MatchedRowsTbl2, JokerMatchesAllvalues, TextJoker, NumJoker);
        }

        // without specifying values of key figures that get no default any default value of 0 is used.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MatrixTable CombineKeyFigures(MatrixTable tbl1, MatrixTable tbl2,
           bool JokerMatchesAllvalues = false, string TextJoker = "ALL", int NumJoker = 0)
        {
            // The empty default dictionary makes every new key figure start at 0. The matched-row
            // vectors serve only the selection below.
            NumVector _MatchedRowsTbl1;
            NumVector _MatchedRowsTbl2;
            Dictionary<string, double> _DefaultKeyFigValues = new Dictionary<string, double>();
            MatrixTable _Out = CombineKeyFiguresCore(tbl1, tbl2, _DefaultKeyFigValues, out _MatchedRowsTbl1, out _MatchedRowsTbl2, JokerMatchesAllvalues, TextJoker, NumJoker);
            // Selecting _MatchedRowsTbl1 keeps only the tbl1 rows that found a match in tbl2. Unmatched rows,
            // which hold only the default of 0, are dropped.
            return _Out.SelectRows(_MatchedRowsTbl1); // remove added doublets
        }

        /// <summary>
        /// Joins tbl2 onto tbl1 on their shared text and numeric attributes. A tbl1 row without a
        /// match is kept once, with defaults in the columns taken from tbl2. A matched row is
        /// repeated once per matching tbl2 row, or only once when FirstMatch is set, and tbl2's key
        /// figures and extra attributes are copied in. Unlike CombineKeyFiguresCore, it takes no
        /// lock and does not require unique tbl2 rows.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static MatrixTable CombineTablesCore(MatrixTable tbl1, MatrixTable tbl2,
            Dictionary<string, string> DefaultTextAttribValues, Dictionary<string, int> DefaultNumAttribValues, Dictionary<string, double> DefaultKeyFigValues,
            out NumVector MatchedRowsTbl1, out NumVector MatchedRowsTbl2,
            bool JokerMatchesAllvalues = false, string TextJoker = "ALL", int NumJoker = 0, bool FirstMatch = false)
        {
            try
            {                
                // Validation throws inside the try, so these messages arrive prefixed with
                // "Problem in combination of tables".
                if ((tbl1 == null) || (tbl1.IsEmpty) || (tbl1.RowCount == 0))
                {
                    throw (new Exception("First parameter tbl1 may not be null or empty or without rows!"));
                }

                if ((tbl2 == null) || (tbl2.IsEmpty) || (tbl2.RowCount == 0))
                {
                    throw (new Exception("Second parameter must not be null or empty or without rows!"));
                }

                if (!object.ReferenceEquals(tbl1.metaData, tbl2.metaData))
                {
                    throw (new Exception("Different meta data objects in tables 1 and 2!"));
                }

                TextVector textAttribs1 = tbl1.textAttributeFields;
                TextVector textAttribs2 = tbl2.textAttributeFields;

                TextVector numAttribs1 = tbl1.NumAttributeFields;
                TextVector numAttribs2 = tbl2.NumAttributeFields;

                TextVector keyFigs1 = tbl1.keyFigureFields;
                TextVector keyFigs2 = tbl2.keyFigureFields;

                TextVector commonKeyFigs = TextVector.Intersection(keyFigs1, keyFigs2);
                if (!(commonKeyFigs.IsEmpty))
                {
                    throw (new Exception("There are key figures with same name in different tables, which may not be combined!"));
                }

                TextVector commonTextAttribs = TextVector.Intersection(textAttribs1, textAttribs2);
                TextVector commonNumAttribs = TextVector.Intersection(numAttribs1, numAttribs2);

                // At least one shared attribute is required, because shared attributes are the
                // only basis for matching rows.
                if ((commonTextAttribs.IsEmpty) && (commonNumAttribs.IsEmpty))
                {
                    throw (new Exception("There is no common numeric or text attribute for both tables!"));
                }

                // Shared attributes keep tbl1's values. Only tbl2's other attributes and all of
                // its key figures are added.
                TextVector newTextAttribs = TextVector.SetDifference(textAttribs2, commonTextAttribs);
                TextVector newNumAttribs = TextVector.SetDifference(numAttribs2, commonNumAttribs);
                TextVector newKeyFigs = keyFigs2;

                List<int>[] matchList1;
                List<int>[] matchList2;

                TextVector commonAttribs = TextVector.Append(commonTextAttribs, commonNumAttribs);

                // Matching runs against tbl2 reduced to the common attributes, so tbl2's extra
                // columns play no part in deciding a match. The indexes in matchList2 are later
                // read from tbl2 itself through sourceTbl.
                tbl1.ComputeRowMatches(tbl2.SelectColumns(commonAttribs), out matchList1, out matchList2, JokerMatchesAllvalues, TextJoker, NumJoker);

                MatrixTable extTbl = new MatrixTable(tbl1);
                MatrixTable sourceTbl = tbl2;
                double defaultKeyFig;
                int i;
                // New columns are added as key figures first, then numeric attributes, then text
                // attributes. Each starts at its dictionary default, or else at 0 for key figures
                // and numbers and at "" for text.
                for (i = 0; i < newKeyFigs.nLength; i++)
                {
                    if ((DefaultKeyFigValues != null) && (DefaultKeyFigValues.ContainsKey(newKeyFigs[i])))
                    {
                        defaultKeyFig = DefaultKeyFigValues[newKeyFigs[i]];
                    }
                    else
                    {
                        defaultKeyFig = 0;
                    }
                    extTbl = extTbl.AddKeyColumn(newKeyFigs[i], defaultKeyFig);
                }

                int defaultNum;
                for (i = 0; i < newNumAttribs.nLength; i++)
                {
                    if ((DefaultNumAttribValues != null) && (DefaultNumAttribValues.ContainsKey(newNumAttribs[i])))
                    {
                        defaultNum = DefaultNumAttribValues[newNumAttribs[i]];
                    }
                    else
                    {
                        defaultNum = 0;
                    }
                    
                    extTbl = extTbl.AddNumColumn(newNumAttribs[i], defaultNum);
                }

                string defaultText;
                for (i = 0; i < newTextAttribs.nLength; i++)
                {
                    if ((DefaultTextAttribValues != null) && (DefaultTextAttribValues.ContainsKey(newTextAttribs[i])))
                    {
                        defaultText = DefaultTextAttribValues[newTextAttribs[i]];
                    }
                    else
                    {
                        defaultText = "";
                    }
                    extTbl = extTbl.AddTextColumn(newTextAttribs[i], defaultText);
                }

                List<int> matchedRows1 = new List<int>();
                List<int> matchedRows2 = new List<int>();
                double keyFigVal;
                string textVal;
                int numVal;

                // The result starts empty with extTbl's fields and is filled row by row. Once a
                // row matches more than once, result rows no longer line up with tbl1 row indexes.
                MatrixTable result = CreateEmptyTable(extTbl.tableFields);
                int outRowIndex = 0;
                int matchCount;
                TableRow row;
                // outRowIndex counts the rows written to result, and it, not i, is what
                // matchedRows1 records.
                for (i = 0; i < extTbl.RowCount; i++)
                {
                    row = extTbl.GetTableRow(i);

                    // A row with no match is copied once with its default values and is not
                    // recorded as matched.
                    if (matchList2[i].Count < 1)
                    {
                        result = result.AppendRow(row);
                        outRowIndex++;
                    }
                    else
                    {
                        // When FirstMatch is set, only the first tbl2 match produces a row;
                        // otherwise every match produces its own row.
                        if (FirstMatch) { matchCount = 1; }
                        else { matchCount = matchList2[i].Count; }

                        for (int j = 0; j < matchCount; j++)
                        {
                            matchedRows2.Add(matchList2[i][j]);
                            // Each match starts from a fresh clone of the tbl1 row, so values
                            // written for one match do not carry into the next.
                            TableRow _newRow = TableRow.CloneTableRow(row);

                            int k;
                            for (k = 0; k < newKeyFigs.nLength; k++)
                            {
                                keyFigVal = sourceTbl.GetKeyFigValue(newKeyFigs[k], matchList2[i][j]);
                                _newRow.WriteKeyFigure(newKeyFigs[k], keyFigVal);
                            }

                            for (k = 0; k < newTextAttribs.nLength; k++)
                            {
                                textVal = sourceTbl.GetTextAttribValue(newTextAttribs[k], matchList2[i][j]);
                                _newRow.WriteTextValue(newTextAttribs[k], textVal);
                            }

                            for (k = 0; k < newNumAttribs.nLength; k++)
                            {
                                numVal = sourceTbl.GetNumAttribValue(newNumAttribs[k], matchList2[i][j]);
                                _newRow.WriteNumValue(newNumAttribs[k], numVal);
                            }
                            result = result.AppendRow(_newRow);
                            // MatchedRowsTbl1 therefore holds result row indexes. Example: if tbl1
                            // row 0 has no match and row 1 matches tbl2 rows 3 and 5, result has
                            // three rows, MatchedRowsTbl1 is [1, 2] and MatchedRowsTbl2 is [3, 5].
                            matchedRows1.Add(outRowIndex);
                            outRowIndex++;
                        }
                    }
                }

                MatchedRowsTbl1 = new NumVector(matchedRows1.ToArray());
                // Duplicate tbl2 indexes, which arise when several tbl1 rows match the same tbl2
                // row, are removed from MatchedRowsTbl2.
                MatchedRowsTbl2 = NumVector.Unique(new NumVector(matchedRows2.ToArray()));

                return result;
            }
            catch (System.Exception ex)
            {
                throw (new Exception("Problem in combination of tables:" + ex.Message));
            }
        }

        /// <summary>
        /// Keeps all tbl1 rows, matched or not, and uses every match. Callers can pick out the
        /// matched rows through MatchedRowsTbl1.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MatrixTable CombineTables(MatrixTable tbl1, MatrixTable tbl2,
            Dictionary<string, string> DefaultTextAttribValues, Dictionary<string, int> DefaultNumAttribValues, Dictionary<string, double> DefaultKeyFigValues,
            out NumVector MatchedRowsTbl1, out NumVector MatchedRowsTbl2,
            bool JokerMatchesAllvalues = false, string TextJoker = "ALL", int NumJoker = 0)
        {
            
            return CombineTablesCore(tbl1, tbl2, DefaultTextAttribValues, DefaultNumAttribValues, DefaultKeyFigValues, out MatchedRowsTbl1, out MatchedRowsTbl2, JokerMatchesAllvalues, TextJoker, NumJoker, false);
        }
        /// <summary>
        /// variant, which select only rows, where value in tbl1 occurs in tbl2 an if changes only occuring key figures in tbl1
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MatrixTable CombineTables(MatrixTable tbl1, MatrixTable tbl2,
            bool JokerMatchesAllvalues = false, string TextJoker = "ALL", int NumJoker = 0)

        {
            // The empty default dictionaries leave unmatched rows holding 0 or "". Those rows are
            // then removed by the selection below.
            NumVector _MatchedRowsTbl1;
            NumVector _MatchedRowsTbl2;
            Dictionary<string, string> _DefaultTextAttribValues = new Dictionary<string, string>();
            Dictionary<string, int> _DefaultNumAttribValues = new Dictionary<string, int>();
            Dictionary<string, double> _DefaultKeyFigValues = new Dictionary<string, double>();

            MatrixTable _result = CombineTablesCore(tbl1, tbl2, _DefaultTextAttribValues, _DefaultNumAttribValues, _DefaultKeyFigValues, out _MatchedRowsTbl1, out _MatchedRowsTbl2, JokerMatchesAllvalues, TextJoker, NumJoker, false);
            // Keeping only the rows listed in _MatchedRowsTbl1 drops the tbl1 rows that found no match. The
            // result holds one row per match, like an inner join.
            MatrixTable _newMtrx = _result.SelectRows (_MatchedRowsTbl1); // remove added doublets from rows of table 2
            return (_newMtrx);
        }

        
        /// <summary>
        /// Works like the short CombineTables overload but passes FirstMatch as true. Each matched
        /// tbl1 row then appears exactly once, joined with its first tbl2 match, and unmatched rows
        /// are dropped.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MatrixTable CombineTablesFirstMatch(MatrixTable tbl1, MatrixTable tbl2, 
                bool JokerMatchesAllvalues = false, string TextJoker = "ALL", int NumJoker = 0)
        {
            
            NumVector _MatchedRowsTbl1;
            NumVector _MatchedRowsTbl2;
            Dictionary<string, string> _DefaultTextAttribValues = new Dictionary<string, string>();
            Dictionary<string, int> _DefaultNumAttribValues = new Dictionary<string, int>();
            Dictionary<string, double> _DefaultKeyFigValues = new Dictionary<string, double>();

            MatrixTable _result = CombineTablesCore(tbl1, tbl2, _DefaultTextAttribValues, _DefaultNumAttribValues, _DefaultKeyFigValues, out _MatchedRowsTbl1, out _MatchedRowsTbl2, JokerMatchesAllvalues, TextJoker, NumJoker, true);
            MatrixTable _newMtrx = _result.SelectRows (_MatchedRowsTbl1); // remove added doublets from rows of table 2
            return (_newMtrx);
        }

        /// <summary>
        /// Keeps the rows whose date DateFunctions.GetIndexesInRange picks for firstDayOfRange and
        /// lastDayOfRange, or all other rows when excludeDateRange is set. The checks run before
        /// the lock, so their exceptions reach the caller unwrapped. A table without rows returns
        /// an empty table with the same fields and takes no lock.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal MatrixTable FilterRowsByDateRange(string dateField, int firstDayOfRange, int lastDayOfRange, bool excludeDateRange = false)
        {
            if ((dateField == null) || (dateField == ""))
            {
                throw (new Exception("DateField may not be empty or null!"));
            }

            if (!(HasField(dateField)))
            {
                throw(new Exception("The col '" + dateField + "' does not exist in this table!"));
            }

            MetaData md = metaData;
            // Only columns typed DateAttribute qualify, even though integer columns are read
            // through the same numeric getter.
            if (md.GetFieldType(dateField) != FieldType.DateAttribute)
            {
                throw (new Exception("The Field '" + dateField + "' is not a date-formatted field!"));
            }
            if (RowCount == 0)
            {
                return CreateEmptyTable(tableFields);
            }

            string methodName = MethodBase.GetCurrentMethod().Name;
            ProtosHelp.AcquireInstanceLock(methodName);

            try
            {
                
                NumVector dates = GetColumnNumericAttribute(dateField);
                
                NumVector rowIndexes = DateFunctions.GetIndexesInRange(dates, firstDayOfRange, lastDayOfRange);
                if (excludeDateRange)
                {
                    // Excluding takes the complement against the index sequence built from 0 with
                    // step 1 over all rows. Example: with 5 rows and picked rows [1, 3], the rows
                    // kept are [0, 2, 4].
                    rowIndexes = NumVector.SetDifference(NumVector.CreateSequenceVector(0, 1, dates.nLength), rowIndexes);
                }

                // The selection uses the static SelectRows overload with this table as the source.
                return SelectRows(this, rowIndexes);
            }
            catch (System.Exception ex) { throw (new Exception("Problem in DateRangeFilter: " + ex.Message)); }
            finally { ProtosHelp.ReleaseInstanceLock(methodName); }
        }

        /// <summary>
        /// Public static wrapper whose own null or empty check runs before the instance call, so a
        /// null Tbl is reported with a message instead of failing on the call.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MatrixTable DateRangeFilter(MatrixTable Tbl, string DateField, int FirstDayOfRange, int LastDayOfRange, bool ExcludeDateRange = false)
        {
            if ((Tbl == null) || (Tbl.IsEmpty))
            {
                throw(new Exception("Tbl may not be null or empty!"));
            }
            return Tbl.FilterRowsByDateRange(DateField, FirstDayOfRange, LastDayOfRange, ExcludeDateRange);
        }


        /// <summary>
        /// Keeps the rows whose date passes DateFunctions.FilterDatesByMonthDays, given the first
        /// and last day and the allowed month days and week days. Unlike FilterRowsByDateRange,
        /// validation runs inside the locked try block, so its messages arrive wrapped, and there
        /// is no early return for tables without rows.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal MatrixTable FilterRowsByDateSelection(string dateField, int firstDay, int lastDay, NumVector allowMonthDays, NumVector allowWeekDays)
        {

            string methodName = MethodBase.GetCurrentMethod().Name;
            ProtosHelp.AcquireInstanceLock(methodName);
            try
            {
                if ((dateField == null) || (dateField == ""))
                {
                    throw (new Exception("DateField may not be empty or null!"));
                }

                if (!(HasField(dateField)))
                {
                    throw (new Exception("The col '" + dateField + "' does not exist in this table!"));
                }

                MetaData md = metaData;
                if (md.GetFieldType(dateField) != FieldType.DateAttribute)
                {
                    throw (new Exception("The Field '" + dateField + "' is not a date-formatted field!"));
                }

                
                NumVector dates = GetColumnNumericAttribute(dateField);
                
                NumVector rowIndexes = DateFunctions.FilterDatesByMonthDays(dates, firstDay, lastDay, allowMonthDays, allowWeekDays);

                // Here the instance SelectRows overload is applied to the chosen row indexes.
                return SelectRows(rowIndexes);
            }
            catch (System.Exception ex) { throw (new Exception("Problem in CumulativeSumFilter: " + ex.Message)); }
            finally { ProtosHelp.ReleaseInstanceLock(methodName); }
        }
    }
}
