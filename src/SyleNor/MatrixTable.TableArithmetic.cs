/*
 * Matches the rows of MatrixTable objects on their fields and combines their key figures element
 * by element. FindMatchingRows narrows one table's row indices to those agreeing with a single
 * TableRow, first on text, then on numeric attributes, then on key figures. MapRowMatches runs it
 * for every row of another table and builds index lists in both directions; ComputeRowMatches
 * first cuts both tables down to their attribute columns. The Combine* methods use that mapping to
 * pair each row of the first table with the first matching row of the second and apply a
 * two-argument function, or use a fallback value when there is no match. The scalar methods apply
 * the same kind of function against a constant, and several methods hold a lock named after the
 * method, taken through ProtosHelp and released in finally.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace SyleNor {

    /// <summary>The MatrixTable class is a table composed of a TextMatrix, a NumMatrix 
    /// and a KeyMatrix. Its forst dimension (the rows) enumerates the datasets that the 
    /// table describes. Every row has several attribute fields (also called dimensions) with
    /// text values (e.g. Name, Group, Asset Class) and quantitative attributes such as weight, length, 
    /// age.
    /// In the second step for every 
    /// row there can be several key figure fields (=variables) such as the prices of a security at different dates or near and far prices for 
    /// a future. The key figures take quantitative values the are given by the eky matrix.
    ///
    /// Therefore, the dimensions of the MatrixTable object are: (1) datasets (2) text attributes (3) numerical attributes (4) key figures
    /// </summary> 
    public sealed partial class MatrixTable {

        /// <summary>
        /// Finds the rows of this matrix table whose text attributes, numerical attributes and key figures match those of the given table row.
        /// </summary> 
        [MethodImpl(MethodImplOptions.NoInlining)] internal NumVector FindMatchingRows(TableRow OtherRow, bool JokerMatchesAllvalues = false, string TextJoker = "ALL", int NumJoker = 0, double DefaultForNumericValues = 0.0) {

            // Any failure below is rethrown as a plain Exception whose message carries only the
            // inner message text; the inner exception object is not attached, so callers see
            // neither its type nor its stack trace.
            try {

                if (OtherRow == null || OtherRow.IsEmpty)
                    throw new Exception("Null Row or empty (table row)");

                TextVector Names = OtherRow.ColumnNames;
                MatrixTable ThisTable;

                // When this table already has the row's fields it is used as it is; otherwise
                // SelectColumns cuts it down to the row's columns, so that the matrices below line
                // up column by column with the row's value vectors.
                if (HaveSameFieldsAsRow(OtherRow, false))
                    ThisTable = this;
                else
                    ThisTable = SelectColumns(Names);

                // This check runs after any cut, so a table that lacks some of the row's columns
                // fails here rather than giving indices for misaligned values.
                if (!TextVector.IsEqual<string>(ThisTable.ColumnNames, OtherRow.ColumnNames, false))
                    throw new Exception("Text attributes of MatrixTable and TextVector do not consist of the same text fields");
                
                TextVector OtherText = OtherRow.TextAttribValues;
                NumVector OtherNumbers = OtherRow.NumAttribValues;
                KeyVector OtherKeyFigs = OtherRow.KeyFigValues;

                TextMatrix ThisTextMatrix = ThisTable.TextAttribValues;
                NumMatrix ThisNumMatrix = ThisTable.numData;
                KeyMatrix ThisKeyMatrix = ThisTable.keyData;

                // These starting values are replaced by the matching calls below; a group that is
                // skipped never affects Result.
                NumVector TextResultVec = new NumVector();
                NumVector NumResultVec = new NumVector();
                NumVector KeyResultVec = new NumVector();

                // Result is the starting index set, and each value group below narrows it by
                // intersection; when the row supplies no values in any group, this starting set is
                // returned unchanged.
                NumVector Result = new NumVector(0, 1, ThisTable.RowCount);

                // TEXT
                if (ThisTextMatrix.IsEmpty == false) {
                    // This block runs when this table has text attributes, while the numeric and
                    // key-figure blocks below run when the other row supplies values. The joker
                    // settings are passed through to the matrix-level matcher.
                    TextResultVec = TextMatrix.FindMatchingRows(ThisTextMatrix, OtherText, JokerMatchesAllvalues, TextJoker);
                    // An empty match in any one group means no row can match on all groups, so the
                    // method returns at once with an empty vector.
                    if (TextResultVec.IsEmpty)
                        return new NumVector();
                    // Example: Result {0,1,2,3} intersected with text matches {1,3} gives {1,3};
                    // numeric matches {3,4} would then leave {3}.
                    Result = NumVector.Intersection(Result, TextResultVec);
                    if (Result.IsEmpty)
                        return new NumVector();
                }

                // INTEGER
                if (OtherNumbers.IsEmpty == false) {
                    // NumJoker is the numeric counterpart to TextJoker and is passed through
                    // unchanged.
                    NumResultVec = NumMatrix.FindMatchingRows(ThisNumMatrix, OtherNumbers, JokerMatchesAllvalues, NumJoker);
                    if (NumResultVec.IsEmpty)
                        return new NumVector();
                    Result = NumVector.Intersection(Result, NumResultVec);
                    if (Result.IsEmpty)
                        return new NumVector();
                }

                // KEY FIGURE
                if (OtherKeyFigs.IsEmpty == false) {
                    // Key figures take DefaultForNumericValues in place of a joker. No emptiness
                    // check follows the last intersection, because an empty Result is returned
                    // either way.
                    KeyResultVec = KeyMatrix.FindMatchingRows(ThisKeyMatrix, OtherKeyFigs, JokerMatchesAllvalues, DefaultForNumericValues);
                    if (KeyResultVec.IsEmpty)
                        return new NumVector();
                    Result = NumVector.Intersection(Result, KeyResultVec);
                } // if key figure not empty

                return Result;
            } catch (Exception exc) {
                throw new Exception("Could not generate filtering table row.\n\n" + exc.Message + "\n\n");
            }
        } // search table wit table row


        /// <summary>
        /// For every table row finds such rows in this.MatrixTable that have the same text,
        /// numerical attributes as the this row. If there is no such row in this. MatrixTable then OtherRows[i] has no items in it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal void MapRowMatches(MatrixTable OtherTable, out List<int>[] OtherRows, out List<int>[] ThisTableRows, bool JokerMatchesAllvalues = false, string TextJoker = "ALL", int NumJoker = 0, double DefaultForNumericValues = 0.0) {

            try {
            // An empty this table is an error, but an empty other table is handled below as the
            // case with no matches.
            if (IsEmpty)
                throw new Exception("Empty MatrixTable object");

            // With an empty other table, each row of this table gets an empty list, while
            // OtherRows is set to null rather than an empty array, so callers must check OtherRows
            // before indexing it.
            if (OtherTable.IsEmpty) {
                ThisTableRows = new List<int>[this.RowCount];
                for (int ti = 0; ti < this.RowCount; ti++)
                    ThisTableRows[ti] = new List<int>();
                OtherRows = null;
                return;
            }
            // One list is made per row in both directions, so every slot is non-null even when the
            // row has no match.
            OtherRows = new List<int>[OtherTable.RowCount];
            for (int i = 0; i < OtherTable.RowCount; i++)
                OtherRows[i] = new List<int>();
            ThisTableRows = new List<int>[this.RowCount];
            for (int i = 0; i < this.RowCount; i++)
                ThisTableRows[i] = new List<int>();

            TableRow OtherRow;
            NumVector MatchingRows;

            MatrixTable ThisT;

            // The column cut is done once here, so the call made for each row below can mostly use
            // ThisT as it is instead of cutting the table again for every row.
            if (HaveSameFields(OtherTable, false) == false)
                ThisT = this.SelectColumns(OtherTable.ColumnNames);
            else
                ThisT = this;


            for (int i = 0; i < OtherTable.RowCount; i++) {
                    OtherRow = OtherTable.GetTableRow(i);
                    // The returned indices refer to rows of ThisT.
                    MatchingRows = ThisT.FindMatchingRows(OtherRow, JokerMatchesAllvalues, TextJoker, NumJoker, DefaultForNumericValues);
                    
                    if (MatchingRows.IsEmpty == false) {
                        // OtherRows[i] records every row of this table that matches other row i,
                        // so a row of OtherTable can map to several rows here.
                        OtherRows[i].AddRange( MatchingRows.toArray );
                        // This builds the reverse map. Example: other row 2 matches rows {0,5}, so
                        // OtherRows[2] = {0,5}, and ThisTableRows[0] and ThisTableRows[5] each
                        // gain 2. A row of this table may collect several other rows.
                        for (int j = 0; j < MatchingRows.nLength; j++)
                            ThisTableRows[ MatchingRows[j] ].Add(i);
                    }
                }
            } catch (Exception exc) {
                throw new Exception("Could not generate look-up data structure for both tables.\n\n" + exc.Message);
            }
        } // look-up function

        /// <summary>
        /// Compares this MatrixTable with another MatrixTable along the attribute fields instead of along all available fields like MapRowMatches. For every table row finds such rows in this.MatrixTable
        /// that have the SubTable.ColumnNames text,numerical attributes. 
        /// If there is no such row in this. MatrixTable then indexList[dt1_i] has no items in it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal void ComputeRowMatches(MatrixTable SubTable, out List<int>[] OtherRows, out List<int>[] ThisTableRows, bool JokerMatchesAllvalues = false, string TextJoker = "ALL", int NumJoker = 0) {
            try {
                // Unlike MapRowMatches, an empty SubTable is an error here rather than a case with
                // no matches.
                if (IsEmpty || SubTable == null || SubTable.IsEmpty)
                    throw new Exception("Null value or empty (MatrixTable)");

                // Only the text and numeric attribute fields are joined into the name list. Key
                // figures are left out, so rows are matched on attributes alone and their
                // key-figure values play no part.
                TextVector ThisNames = TextVector.Append(this.TextAttributeFields, this.NumAttributeFields);
                TextVector OtherNames = TextVector.Append(SubTable.TextAttributeFields, SubTable.NumAttributeFields);

                if (ThisNames.IsEmpty)
                    throw new Exception("Empty this attribute name list, thus no intersection");
                if (OtherNames.IsEmpty)
                    throw new Exception("Empty other attribute name list, thus no intersection");

                // Both tables are cut down to their own attribute columns before matching.
                // MapRowMatches then cuts ThisTable again to OtherTable's columns when the field
                // sets differ.
                MatrixTable ThisTable = this.SelectColumns(ThisNames);
                MatrixTable OtherTable = SubTable.SelectColumns(OtherNames);

                // In the output, OtherRows is indexed by the rows of SubTable and holds row
                // indices of this table; ThisTableRows is indexed by the rows of this table and
                // holds row indices of SubTable. No key-figure default is passed, because key
                // figures were removed above.
                ThisTable.MapRowMatches(OtherTable, out OtherRows, out ThisTableRows, JokerMatchesAllvalues, TextJoker, NumJoker);

            } catch (Exception exc) {
                throw new Exception("Could not generate look-up data structure for both tables (based on the attributes of the target table only).\n\n" + exc.Message);
            }
        } // look-up function


        /// <summary>
        /// Applies an arbitrary two-scalar function on a key figure and returns the resulting term
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static MatrixTable CombineKeyFigures2(MatrixTable tbl1, MatrixTable tbl2, TwoScalarArgumentFunc<double> MyFunc, double AddToRest, bool JokerMatchesAllvalues = false, string TextJoker = "ALL", int NumJoker = 0) {
            // The lock name is the method name. It is taken before the try, so every exit from the
            // try, including the validation throws, passes through the release in finally.
            string CurrentMethodName = MethodInfo.GetCurrentMethod().Name;
            ProtosHelp.AcquireInstanceLock(CurrentMethodName);
            try {

                if (tbl1 == null || tbl1.IsEmpty || tbl1.RowCount == 0)
                    throw new Exception("Null MatrixTable or empty (MatrixTable)");

                // The two metaData references are compared with !=. A null tbl2 skips this check
                // and is then handled on the next line.
                if (tbl2 != null && tbl1.metaData != tbl2.metaData)
                    throw new Exception("The metadata objects reference different memory locations, thus different names, and fieldtypes are not identical");

                // With no usable second table, or one that has no key figures, the result is built
                // from tbl1 and MyFunc is never called.
                if (tbl2 == null || tbl2.IsEmpty || tbl2.RowCount==0 || tbl2.KeyFigureFields.nLength == 0)
                    return new MatrixTable(tbl1);
                
                if (!TextVector.IfV2containsV1(tbl2.ColumnNames, tbl1.ColumnNames))
                    throw new Exception("First matrix table contains some attributes that the second does not have");

                // Only the first match of each row, at index [0], is used below. Requiring unique
                // attribute rows in tbl2 keeps that choice from depending on row order.
                if (tbl2.IsUniqueAttributeRows == false)
                    throw new Exception("The matrix table with comparison values has multiple rows of equal attributes");

                List<int>[] MatchingRowsFromTbl2;
                List<int>[] MatchingRowsFromTbl1;

                // The out variables are passed in swapped order on purpose. MatchingRowsFromTbl2
                // receives ThisTableRows, which is indexed by the rows of tbl1 and holds row
                // indices of tbl2; that is the lookup the loop needs.
                tbl1.ComputeRowMatches(tbl2, out MatchingRowsFromTbl1, out MatchingRowsFromTbl2, JokerMatchesAllvalues, TextJoker, NumJoker);
                
                // The loop indexes MatchingRowsFromTbl2 by the rows of ResultTable, relying on
                // ResultTable having the same row order and count as tbl1.
                MatrixTable ResultTable = new MatrixTable(tbl1);
                // The loop runs over tbl2's key figures, so key figures that only tbl1 has keep
                // their values.
                TextVector KF2 = tbl2.KeyFigureFields;

                double NewValue;
                for (int rt1 = 0; rt1 < ResultTable.RowCount; rt1++) {
                    if ( MatchingRowsFromTbl2[rt1].Count > 0) {
                        for (int k = 0; k < KF2.nLength; k++) { 
                            // Example with Utility.Add: the tbl1 value 10 and the matched tbl2
                            // value 3 give 13, which is written into the same key figure of row
                            // rt1.
                            NewValue = MyFunc(ResultTable.GetKeyFigValue(KF2[k], rt1), tbl2.GetKeyFigValue(KF2[k], MatchingRowsFromTbl2[rt1][0])); // k is used to refer to the same key fig field.
                            ResultTable.WriteKeyFig(KF2[k], rt1, NewValue);
                        }
                    } else {
                        for (int k = 0; k < KF2.nLength; k++) {
                            // A row with no match in tbl2 is combined with AddToRest instead, for
                            // every key figure of tbl2.
                            NewValue = MyFunc(ResultTable.GetKeyFigValue(KF2[k], rt1), AddToRest); 
                            ResultTable.WriteKeyFig(KF2[k], rt1, NewValue);
                        }
                    }
                }
                
                return ResultTable;
            } catch (Exception exc) {
                throw new Exception("Could not generate new matrix table through addition.\n\n" + exc.Message);
            } finally {
                // The release is in finally, so the lock is released even when an exception is
                // wrapped and rethrown.
                ProtosHelp.ReleaseInstanceLock(CurrentMethodName);
            }
        }

        /// <summary>
        /// Applies an arbitrary two-scalar function where the second argument is a parameter list on a key figure and returns the resulting term
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static MatrixTable CombineKeyFiguresWithParams(MatrixTable tbl1, MatrixTable tbl2, TwoScalarArgumentFunc_OP<double> MyFunc, double AddToRest, bool JokerMatchesAllvalues = false, string TextJoker = "ALL", int NumJoker = 0, params object[] OtherParameters) {

            // Here the validation runs before the lock is taken and outside the try, so these
            // exceptions reach the caller unwrapped, and no lock is held while they are thrown.
            if (tbl1 == null || tbl1.IsEmpty || tbl1.RowCount == 0)
                throw new Exception("Null MatrixTable or empty (MatrixTable)");

            if (tbl2 != null && tbl1.metaData != tbl2.metaData)
                throw new Exception("The metadata objects reference different memory locations, thus different names, and fieldtypes are not identical");

            if (tbl2 == null || tbl2.IsEmpty || tbl2.RowCount == 0 || tbl2.KeyFigureFields.nLength == 0)
                return new MatrixTable(tbl1);

            if (!TextVector.IfV2containsV1(tbl2.ColumnNames, tbl1.ColumnNames))
                throw new Exception("First matrix table contains some attributes that the second does not have");

            if (tbl2.IsUniqueAttributeRows == false)
                throw new Exception("The matrix table with comparison values has multiple rows of equal attributes");

            string CurrentMethodName = MethodInfo.GetCurrentMethod().Name;
            ProtosHelp.AcquireInstanceLock(CurrentMethodName);

            try {
                List<int>[] MatchingRowsFromTbl2;
                List<int>[] MatchingRowsFromTbl1;

                // The out order is swapped in the same way as in CombineKeyFigures2, so
                // MatchingRowsFromTbl2[rt1] lists the rows of tbl2 that match row rt1 of tbl1.
                tbl1.ComputeRowMatches(tbl2, out MatchingRowsFromTbl1, out MatchingRowsFromTbl2, JokerMatchesAllvalues, TextJoker, NumJoker);

                MatrixTable ResultTable = new MatrixTable(tbl1);
                TextVector KF2 = tbl2.KeyFigureFields;

                double NewValue;
                for (int rt1 = 0; rt1 < ResultTable.RowCount; rt1++) {
                    if (MatchingRowsFromTbl2[rt1].Count > 0) {
                        for (int k = 0; k < KF2.nLength; k++) { 
                            // The same OtherParameters array is passed as the third argument on
                            // every call, for both matched and unmatched rows.
                            NewValue = MyFunc(ResultTable.GetKeyFigValue(KF2[k], rt1), tbl2.GetKeyFigValue(KF2[k], MatchingRowsFromTbl2[rt1][0]), OtherParameters);
                            ResultTable.WriteKeyFig(KF2[k], rt1, NewValue);
                        }
                    } else {
                        for (int k = 0; k < KF2.nLength; k++) {
                            // An unmatched row uses AddToRest as the second argument.
                            NewValue = MyFunc(ResultTable.GetKeyFigValue(KF2[k], rt1), AddToRest, OtherParameters);
                            ResultTable.WriteKeyFig(KF2[k], rt1, NewValue);
                        }
                    }
                }
                return ResultTable;
            } catch (Exception exc) {
                throw new Exception("Could not generate new matrix table through addition (with comparison objects as parameter list).\n\n" + exc.Message);
            } finally {
                ProtosHelp.ReleaseInstanceLock(CurrentMethodName);
            }
        }


        /// <summary>
        /// Adds all key figures together. The resulting matrix table has all dimensions of Tbl1. The key figures are added if there is a row in Tbl2 that has the same attributes as the 
        /// corresponding row of Tbl1. Otherwise they are not added.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public static MatrixTable AddAllKeyFigures(MatrixTable tbl1, MatrixTable tbl2, double AddToRest = 0.0, bool JokerMatchesAllvalues = false, string TextJoker = "ALL", int NumJoker = 0) {
            // Utility.Add is used as the pairing function. Rows of tbl1 with no attribute match in
            // tbl2 are combined with AddToRest, which is 0.0 by default.
            return CombineKeyFigures2(tbl1, tbl2, Utility.Add, AddToRest, JokerMatchesAllvalues, TextJoker, NumJoker);
        }

        /// <summary>
        /// This operator and the others below pass only the two tables, so they always use the
        /// default rest value and jokers stay off.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public static MatrixTable operator +(MatrixTable tbl1, MatrixTable tbl2) {
            return AddAllKeyFigures(tbl1, tbl2);
        }

        [MethodImpl(MethodImplOptions.NoInlining)] public static MatrixTable SubtractAllKeyFigures(MatrixTable tbl1, MatrixTable tbl2, double SubtractFromRest = 0.0, bool JokerMatchesAllvalues = false, string TextJoker = "ALL", int NumJoker = 0) {
            // Rows with no match are combined with SubtractFromRest, which is 0.0 by default.
            return CombineKeyFigures2(tbl1, tbl2, Utility.Subtract, SubtractFromRest, JokerMatchesAllvalues, TextJoker, NumJoker);
        }

        [MethodImpl(MethodImplOptions.NoInlining)] public static MatrixTable operator -(MatrixTable tbl1, MatrixTable tbl2) {
            return SubtractAllKeyFigures(tbl1, tbl2);
        }

        [MethodImpl(MethodImplOptions.NoInlining)] public static MatrixTable MultiplyAllKeyFigures(MatrixTable tbl1, MatrixTable tbl2, double MultiplyRestWith = 1.0, bool JokerMatchesAllvalues = false, string TextJoker = "ALL", int NumJoker = 0) {
            // Rows with no match use MultiplyRestWith, which is 1.0 by default.
            return CombineKeyFigures2(tbl1, tbl2, Utility.Multiply, MultiplyRestWith, JokerMatchesAllvalues, TextJoker, NumJoker);
        }

        [MethodImpl(MethodImplOptions.NoInlining)] public static MatrixTable operator *(MatrixTable tbl1, MatrixTable tbl2) {
            return MultiplyAllKeyFigures(tbl1, tbl2);
        }

        [MethodImpl(MethodImplOptions.NoInlining)] public static MatrixTable DivideAllKeyFigures(MatrixTable tbl1, MatrixTable tbl2, double DivideRestBy = 1.0, bool JokerMatchesAllvalues = false, string TextJoker = "ALL", int NumJoker = 0) {
            // Rows with no match use DivideRestBy, which is 1.0 by default.
            return CombineKeyFigures2(tbl1, tbl2, Utility.Divide, DivideRestBy, JokerMatchesAllvalues, TextJoker, NumJoker);
        }

        [MethodImpl(MethodImplOptions.NoInlining)] public static MatrixTable operator /(MatrixTable tbl1, MatrixTable tbl2) {
            return DivideAllKeyFigures(tbl1, tbl2);
        }

        /// <summary>
        /// Applies a function on two key figures from two different matrix tables using the attributes to synchronize the rows. The result is again a matrix table.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal static MatrixTable CombineSelectedKeyFigures(MatrixTable tbl1, MatrixTable tbl2, TwoScalarArgumentFunc<double> MyFunc, string KeyFig1, string KeyFig2, string OutputKeyFig, double Rest, bool JokerMatchesAllvalues = false, string TextJoker = "ALL", int NumJoker = 0) {
            // The lock is taken before the try, so every validation throw inside it still reaches
            // the release in finally.
            string CurrentMethodName = MethodInfo.GetCurrentMethod().Name;
            ProtosHelp.AcquireInstanceLock(CurrentMethodName);
            try {

                if (tbl1 == null || tbl1.IsEmpty)
                    throw new Exception("Null MatrixTable or empty (MatrixTable)");

                // Unlike CombineKeyFigures2, a null or empty tbl2 is an error here rather than a
                // reason to return a table built from tbl1.
                if (tbl2 == null || tbl2.IsEmpty)
                    throw new Exception("Null MatrixTable or empty (MatrixTable)");

                if (tbl1.metaData != tbl2.metaData)
                    throw new Exception("The metadata objects reference different memory locations, thus different names, and fieldtypes are not identical");

                if (KeyFig1 == null || KeyFig2 == null || OutputKeyFig == null)
                    throw new Exception("At least one parameter for the names of the key figures is invalid (null)");

                // HasField is called on each table with its own input name, so KeyFig1 only has to
                // exist in tbl1 and KeyFig2 only in tbl2.
                if (tbl1.HasField(KeyFig1) == false)
                    throw new Exception("This MatrixTable has no key figure called: " + KeyFig1 + "!.");
                if (tbl2.HasField(KeyFig2) == false)
                    throw new Exception("The other MatrixTable has no key figure called: " + KeyFig2 + "!.");

                // The output field is added to the metadata shared by both tables before the
                // remaining checks run. That addition stays in place even if a later check throws.
                tbl1.metaData.AddFieldIfNew(OutputKeyFig, FieldType.KeyFigure);
                // If the name already existed with another field type, AddFieldIfNew leaves it as
                // it was, and this check rejects it.
                if (tbl1.metaData.GetFieldType(OutputKeyFig) != FieldType.KeyFigure)
                    throw new Exception("Output key-figure field " + OutputKeyFig + " exists already but is not a key-figure field");


                if (tbl2.IsUniqueAttributeRows == false)
                    throw new Exception("The matrix table with comparison values (Table 2) has multiple rows of equal attributes");

                // Text and numeric attribute fields are checked for containment separately; this
                // is where the tables' attribute sets are required to nest.
                if (TextVector.IfV2containsV1(tbl2.TextAttributeFields, tbl1.TextAttributeFields) == false || TextVector.IfV2containsV1(tbl2.NumAttributeFields, tbl1.NumAttributeFields) == false)
                    throw new Exception("Attribute columns of table 2 are not a subset of attribute columns of table 1"); // the matrix with smaller attribute face must be the second argument
                
                // If the output column is missing it is added with 0.0 in every row, and the
                // returned table replaces the one held in ResultMatrixTable, so later writes go to
                // a table that has the column.
                MatrixTable ResultMatrixTable = new MatrixTable(tbl1);
                if (ResultMatrixTable.HasField(OutputKeyFig) == false)
                    ResultMatrixTable = ResultMatrixTable.AddKeyColumn(OutputKeyFig, 0.0); // initialize with zero values if key figure not present

                List<int>[] MatchingRowsFromTbl2;
                List<int>[] MatchingRowsFromTbl1;

                // The out order is swapped as in the other Combine methods, so
                // MatchingRowsFromTbl2 is indexed by the rows of tbl1.
                tbl1.ComputeRowMatches(tbl2, out MatchingRowsFromTbl1, out MatchingRowsFromTbl2, JokerMatchesAllvalues, TextJoker, NumJoker);

                double NewValue;
                for (int rt1 = 0; rt1 < ResultMatrixTable.RowCount; rt1++) {
                    if (MatchingRowsFromTbl2[rt1].Count > 0) {
                        // Only OutputKeyFig is written; KeyFig1 keeps its value unless it has the
                        // same name. Example with Utility.Subtract: a KeyFig1 value of 100 and a
                        // matched KeyFig2 value of 40 give 60.
                        NewValue = MyFunc(ResultMatrixTable.GetKeyFigValue(KeyFig1, rt1), tbl2.GetKeyFigValue(KeyFig2, MatchingRowsFromTbl2[rt1][0]));
                        ResultMatrixTable.WriteKeyFig(OutputKeyFig, rt1, NewValue);
                    } else {
                        // A row of tbl1 with no match in tbl2 is combined with Rest.
                        NewValue = MyFunc(ResultMatrixTable.GetKeyFigValue(KeyFig1, rt1), Rest);
                        ResultMatrixTable.WriteKeyFig(OutputKeyFig, rt1, NewValue);
                    }
                }

                return ResultMatrixTable;
            } catch (Exception exc) {
                throw new Exception("Could not generate matrix table by applying function on key figures.\n\n" + exc.Message);
            } finally {
                ProtosHelp.ReleaseInstanceLock(CurrentMethodName);
            }
        }


        /// <summary>
        /// This function takes a single key figure from each matrix table
        /// and applies a second function on them. 
        /// It returns a matrix table object with the key figure replaced by the output of the function.
        /// The attributes are not manipulated. The result matrix table contains all rows of the first matrix table.
        /// For matching it uses all available attributes. No duplicate attribute rows are allowed in the second matrix table.
        /// </summary> 
        [MethodImpl(MethodImplOptions.NoInlining)] public static MatrixTable AddSelectedKeyFigures(MatrixTable tbl1, MatrixTable tbl2, string InputKeyFigTbl1, string InputKeyFigTbl2, string OutputKeyFig, double AddToRest=0.0, bool JokerMatchesAllvalues = false, string TextJoker = "ALL", int NumJoker = 0) {
            // Rows of tbl1 with no match are combined with AddToRest, which is 0.0 by default.
            return CombineSelectedKeyFigures(tbl1, tbl2, Utility.Add, InputKeyFigTbl1, InputKeyFigTbl2, OutputKeyFig, AddToRest, JokerMatchesAllvalues, TextJoker, NumJoker);
        }
        
        /// <summary>
        /// Counterpart to AddSelectedKeyFigures
        /// </summary> 
        [MethodImpl(MethodImplOptions.NoInlining)] public static MatrixTable SubtractSelectedKeyFigures(MatrixTable tbl1, MatrixTable tbl2, string InputKeyFigTbl1, string InputKeyFigTbl2, string OutputKeyFig, double SubtractFromRest=0.0, bool JokerMatchesAllvalues = false, string TextJoker = "ALL", int NumJoker = 0) {
            // Rows with no match use SubtractFromRest, which is 0.0 by default.
            return CombineSelectedKeyFigures(tbl1, tbl2, Utility.Subtract, InputKeyFigTbl1, InputKeyFigTbl2, OutputKeyFig, SubtractFromRest, JokerMatchesAllvalues, TextJoker, NumJoker);
        }
        
        /// <summary>
        /// Counterpart to AddSelectedKeyFigures
        /// </summary> 
        [MethodImpl(MethodImplOptions.NoInlining)] public static MatrixTable MultiplySelectedKeyFigures(MatrixTable tbl1, MatrixTable tbl2, string InputKeyFigTbl1, string InputKeyFigTbl2, string OutputKeyFig, double MultiplyRestWith=1.0, bool JokerMatchesAllvalues = false, string TextJoker = "ALL", int NumJoker = 0) {
            // Rows with no match use MultiplyRestWith, which is 1.0 by default.
            return CombineSelectedKeyFigures(tbl1, tbl2, Utility.Multiply, InputKeyFigTbl1, InputKeyFigTbl2, OutputKeyFig, MultiplyRestWith, JokerMatchesAllvalues, TextJoker, NumJoker);
        }
        
        /// <summary>
        /// Counterpart to AddSelectedKeyFigures
        /// </summary> 
        [MethodImpl(MethodImplOptions.NoInlining)] public static MatrixTable DivideSelectedKeyFigures(MatrixTable tbl1, MatrixTable tbl2, string InputKeyFigTbl1, string InputKeyFigTbl2, string OutputKeyFig, double DivideRestBy=1.0, bool JokerMatchesAllvalues = false, string TextJoker = "ALL", int NumJoker = 0) {
            // Rows with no match use DivideRestBy, which is 1.0 by default.
            return CombineSelectedKeyFigures(tbl1, tbl2, Utility.Divide, InputKeyFigTbl1, InputKeyFigTbl2, OutputKeyFig, DivideRestBy, JokerMatchesAllvalues, TextJoker, NumJoker);
        }


        /// <summary>
        /// Applies an arbitrary two-scalar function on the (main) key figures and returns the resulting matrix table.  
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal MatrixTable ApplyFunctionToKeyFigures(double x, TwoScalarArgumentFunc_OP<double> MyFunc, string InputKeyFig = null, string OutputKeyFig = null, params object[] OtherParameters) {

            // Unlike ApplyScalarToKeyFigures, this method takes no ProtosHelp lock.
            try {

                if (IsEmpty)
                    throw new EmptyErrors.EmptyTableException();

                // Argument list admissibility check
                if (InputKeyFig != null || OutputKeyFig != null)
                    if (InputKeyFig == null || OutputKeyFig == null)
                        throw new Exception("You must supply either both argument keyfigures or both result keyfigures or none of both");

                // The input field must be one of this table's key figures. The output field is
                // registered in this table's metadata, and that change stays even if a later step
                // fails.
                if (InputKeyFig != null) {
                    if (TextVector.IfValueFoundInSet(InputKeyFig, this.KeyFigureFields) == false)
                        throw new Exception("Input key figure is not a valid (dataset-independent) key figure");

                    this.metaData.AddFieldIfNew(OutputKeyFig, FieldType.KeyFigure);
                    if (this.metaData.GetFieldType(OutputKeyFig) != FieldType.KeyFigure)
                        throw new Exception("Output key-figure field " + OutputKeyFig + " exists already but is not a key-figure field");
                }

                // Apply scalar to every key figure
                MatrixTable Result = new MatrixTable(this);
                // Values are read from this table and written to Result, so MyFunc always receives
                // the values as they were before the call, whatever the order of the writes.
                MatrixTable ThisTable = this;
                TextVector KF = ThisTable.KeyFigureFields;
                double NewValue;
                // When no input field is given, every key figure of every row is replaced by
                // MyFunc(value, x, OtherParameters). For example, if MyFunc multiplies, x = 2
                // turns 5 into 10.
                if (InputKeyFig == null)
                    for (int i = 0; i < ThisTable.RowCount; i++)
                        for (int j = 0; j < KF.nLength; j++) {
                            NewValue = MyFunc(ThisTable.GetKeyFigValue(KF[j], i), x, OtherParameters); 
                            Result.WriteKeyFig(KF[j], i, NewValue);
                        }

                // Apply scalar only to selected key figure
                if (InputKeyFig != null) {
                    // When the output column is missing, Result is rebuilt from this table with
                    // AddKeyColumn, which replaces the table built above.
                    if (Result.HasField(OutputKeyFig) == false) {
                        Result = ThisTable.AddKeyColumn(OutputKeyFig, 0.0); // and initialize it to zero
                    }

                    // Only OutputKeyFig is written, so the input field and every other key figure
                    // keep their values unless the input and output names are the same.
                    for (int i = 0; i < ThisTable.RowCount; i++) {
                        NewValue = MyFunc(ThisTable.GetKeyFigValue(InputKeyFig, i), x, OtherParameters);
                        Result.WriteKeyFig(OutputKeyFig, i, NewValue);
                    }
                }

                return Result;
            } catch (Exception exc) {
                throw new Exception("Could not apply arbitrary two-scalar function to key figures.\n\n" + exc.Message);
            }
        }
        
        /// <summary>
        /// Applies an arbitrary two-scalar function on the (main) key figures and returns the resulting matrix table.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal MatrixTable ApplyScalarToKeyFigures(double x, TwoScalarArgumentFunc<double> MyFunc, string InputKeyFig = null, string OutputKeyFig = null) {
            // This method follows ApplyFunctionToKeyFigures step for step, but with a two-argument
            // function and a lock named after this method, released in finally.
            string CurrentMethodName = MethodInfo.GetCurrentMethod().Name;
            ProtosHelp.AcquireInstanceLock(CurrentMethodName);
            try {

                if (IsEmpty)
                    throw new EmptyErrors.EmptyTableException();

                // Argument list admissibility check
                if (InputKeyFig != null || OutputKeyFig != null)
                    if (InputKeyFig == null || OutputKeyFig == null)
                        throw new Exception("You must supply either both argument keyfigures or both result keyfigures or none of both");

                // The input field must be one of this table's key figures. The output field is
                // registered in the shared metadata before any value is computed.
                if (InputKeyFig != null) {
                    if (TextVector.IfValueFoundInSet(InputKeyFig, this.KeyFigureFields) == false)
                        throw new Exception("Input key figure is not a valid (dataset-independent) key figure");

                    this.metaData.AddFieldIfNew(OutputKeyFig, FieldType.KeyFigure);
                    if (this.metaData.GetFieldType(OutputKeyFig) != FieldType.KeyFigure)
                        throw new Exception("Output key-figure field " + OutputKeyFig + " exists already but is not a key-figure field");
                }

                // Apply scalar to every key figure
                MatrixTable Result = new MatrixTable(this);
                MatrixTable ThisTable = this;
                TextVector KF = ThisTable.KeyFigureFields;
                double NewValue;
                // When no input field is given, every key figure of every row becomes
                // MyFunc(value, x).
                if (InputKeyFig == null)
                    for (int i = 0; i < ThisTable.RowCount; i++)
                        for (int j = 0; j < KF.nLength; j++) {
                            NewValue = MyFunc(ThisTable.GetKeyFigValue(KF[j], i), x);
                            Result.WriteKeyFig(KF[j], i, NewValue);
                        }

                // Apply scalar only to selected key figure
                if (InputKeyFig != null) {
                    // When the output column is missing, Result is rebuilt from this table with
                    // AddKeyColumn, replacing the table built above.
                    if (Result.HasField(OutputKeyFig) == false) {
                        Result = ThisTable.AddKeyColumn(OutputKeyFig, 0.0); // and initialize it to zero
                    }

                    // Only OutputKeyFig is written, from the input field's values in this table.
                    for (int i = 0; i < ThisTable.RowCount; i++) {
                        NewValue = MyFunc(ThisTable.GetKeyFigValue(InputKeyFig, i), x);
                        Result.WriteKeyFig(OutputKeyFig, i, NewValue);
                    }
                }

                return Result;
            } catch (Exception exc) {
                throw new Exception("Could not apply arbitrary two-scalar function to key figures.\n\n" + exc.Message);
            } finally {
                ProtosHelp.ReleaseInstanceLock(CurrentMethodName);
            }
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)] public static MatrixTable AddScalarToAllKeyFigures(MatrixTable tbl, double x) {
            // With no field names given, ApplyScalarToKeyFigures applies Utility.Add with x to
            // every key figure of every row.
            return tbl.ApplyScalarToKeyFigures(x, Utility.Add);
        }

        /// <summary>
        /// The scalar operators forward to the named methods, so they follow the same
        /// all-key-figures path.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public static MatrixTable operator +(MatrixTable tbl, double x) {
            return AddScalarToAllKeyFigures(tbl, x);
        }

        [MethodImpl(MethodImplOptions.NoInlining)] public static MatrixTable SubtractScalarFromAllKeyFigures(MatrixTable tbl, double x) {
            // This calls Utility.Subtract as MyFunc(value, x), with the table value as the first
            // argument.
            return tbl.ApplyScalarToKeyFigures(x, Utility.Subtract);
        }

        [MethodImpl(MethodImplOptions.NoInlining)] public static MatrixTable operator -(MatrixTable tbl, double x) {
            return SubtractScalarFromAllKeyFigures(tbl, x);
        }

        [MethodImpl(MethodImplOptions.NoInlining)] public static MatrixTable MultiplyAllKeyFiguresWithScalar(MatrixTable tbl, double x) {
            // This calls Utility.Multiply as MyFunc(value, x) on every key figure of every row.
            return tbl.ApplyScalarToKeyFigures(x, Utility.Multiply);
        }

        [MethodImpl(MethodImplOptions.NoInlining)] public static MatrixTable operator *(MatrixTable tbl, double x) {
            return MultiplyAllKeyFiguresWithScalar(tbl, x);
        }

        [MethodImpl(MethodImplOptions.NoInlining)] public static MatrixTable DivideAllKeyFiguresByScalar(MatrixTable tbl, double x) {
            // This calls Utility.Divide as MyFunc(value, x), with the table value as the first
            // argument.
            return tbl.ApplyScalarToKeyFigures(x, Utility.Divide);
        }

        [MethodImpl(MethodImplOptions.NoInlining)] public static MatrixTable operator /(MatrixTable tbl, double x) {
            return DivideAllKeyFiguresByScalar(tbl, x);
        }

        [MethodImpl(MethodImplOptions.NoInlining)] public static MatrixTable AddScalarToSelectedKeyFigure(MatrixTable tbl, double x, string InputKeyFig, string OutputKeyFig) {
            // Here both field names are given, so only OutputKeyFig is written, from InputKeyFig
            // combined with x; the output column is added with 0.0 first if it is missing.
            return tbl.ApplyScalarToKeyFigures(x, Utility.Add, InputKeyFig, OutputKeyFig);
        }

    }
}
