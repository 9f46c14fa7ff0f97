/*
 * Combines, reshapes and edits MatrixTable objects. Each table holds three column blocks: text
 * attributes (textData), integer or date attributes (numData) and key figures (keyData), with
 * their names kept per kind. Every operation here works block by block and then builds a table
 * from the blocks and a field list. Row appends stack the blocks vertically after lining up
 * columns by name, column appends join them side by side, and reordering picks columns by mapped
 * indices. GetUniqueRows turns attribute rows into text and groups equal rows; SplitIntoSubTables
 * uses the group number of each row to build sub-tables, and AggregateByFields collapses each
 * sub-table and stacks the results again through AppendRowsToTable. SortRows, RenameColumn,
 * CopyColumnValues and ShuffleRows take a ProtosHelp instance lock named after the method and
 * release it in finally. Most methods catch any failure and throw a plain Exception whose message
 * is the method name plus the caught message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Win32;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using System.Windows.Forms;


namespace SyleNor
{
    public sealed partial class MatrixTable
    {
        /// <summary>
        /// Builds a new table holding this table's rows followed by Tbl2's rows. When both tables
        /// have rows, they must share metaData and pass HaveSameFields(Tbl2, true). The result
        /// keeps this table's tableFields, so each block of Tbl2 is first reordered into this
        /// table's column order.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MatrixTable AppendRows(MatrixTable Tbl2)
        {
            // DD Append rows: This means that the rows of "Tbl2" are inserted after
            // the last row of table "1"

            try
            {
                // An empty side short-circuits, and a new MatrixTable is built from the other
                // table. The metaData and field checks below are then skipped entirely.
                if (IsEmpty)
                {
                    return new MatrixTable(Tbl2);
                }
                if (Tbl2.IsEmpty) { return new MatrixTable(this); }

                // This is a plain != comparison of the two metaData members. Tables built against
                // different metadata objects are rejected even if their contents look alike.
                if (metaData != Tbl2.metaData)
                {
                    throw new System.Exception("Table cannot be AppendRows, as metadata definitions are different.");
                }

                if (!HaveSameFields(Tbl2, true))
                {
                    throw new System.Exception("Cannot append rows as second table has non-unique rows.");
                }

                // The names of each kind are fetched per table, so columns can be matched by name
                // within each block rather than by position.
                TextVector tf1_TxAttrib;
                TextVector tf1_NumAttrib;
                TextVector tf1_KeyFig;
                this.GetFieldNames(out tf1_TxAttrib, out tf1_NumAttrib, out tf1_KeyFig);

                TextVector tf2_TxAttrib;
                TextVector tf2_NumAttrib;
                TextVector tf2_KeyFig;
                Tbl2.GetFieldNames(out tf2_TxAttrib, out tf2_NumAttrib, out tf2_KeyFig);

                // These start empty and are only replaced for kinds that have fields. A table with
                // no key figures therefore passes an empty KeyMatrix to the constructor at the
                // end.
                TextMatrix NewTextAttribs = new TextMatrix();
                NumMatrix NewNumAttribs = new NumMatrix();
                KeyMatrix NewKeyFigures = new KeyMatrix();

                NumVector Tbl2ColIndices;
                bool blnAFoundIn2;

                if (!tf1_TxAttrib.IsEmpty) {
                    // Maps each of this table's fields to its position in Tbl2, so Tbl2's columns
                    // are picked in this table's order before stacking. For example, this [A,B]
                    // against Tbl2 [B,A] gives Tbl2ColIndices [1,0].
                    Vector<string>.MapToIndices(tf1_TxAttrib, tf2_TxAttrib, out Tbl2ColIndices, out blnAFoundIn2);
                    NewTextAttribs = new TextMatrix(Matrix<string>.Concatenate(textData, TextMatrix.SelectColumns(Tbl2.textData, Tbl2ColIndices), MatrixAlignment.nVertical).toArray);
                }
                if (!tf1_NumAttrib.IsEmpty) {
                    // The same name-to-index mapping and vertical stacking is done for the integer
                    // and date attributes. Tbl2ColIndices is simply overwritten for each kind.
                    Vector<string>.MapToIndices(tf1_NumAttrib, tf2_NumAttrib, out Tbl2ColIndices, out blnAFoundIn2);
                    NewNumAttribs = new NumMatrix(Matrix<int>.Concatenate(numData, NumMatrix.SelectColumns(Tbl2.numData, Tbl2ColIndices), MatrixAlignment.nVertical).toArray);
                }
                if (!tf1_KeyFig.IsEmpty) {
                    Vector<string>.MapToIndices(tf1_KeyFig, tf2_KeyFig, out Tbl2ColIndices, out blnAFoundIn2);
                    // Key figures are aligned and stacked the same way. For example, 3 rows here
                    // plus 2 in Tbl2 give 5 rows, with Tbl2's rows placed at positions 3 and 4.
                    NewKeyFigures = new KeyMatrix(Matrix<double>.Concatenate(keyData, KeyMatrix.SelectColumns(Tbl2.keyData, Tbl2ColIndices), MatrixAlignment.nVertical).toArray);
                }

                // The field list is this table's own tableFields, which matches the column order
                // produced above.
                return new MatrixTable(tableFields, NewTextAttribs, NewNumAttribs, NewKeyFigures);
            }
            catch (Exception ee)
            {
                // Only the caught message is carried over into the new exception, with "EXCEPT"
                // appended. The original exception is not attached as the inner exception.
                throw new System.Exception("Exception in AppendRows: " + ee.Message + "EXCEPT");
            }
        }

        /// <summary>
        /// A static form of AppendRows with Tbl1 as the table that receives the rows.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MatrixTable AppendRowsToTable(MatrixTable Tbl1, MatrixTable Tbl2)
        {
            return Tbl1.AppendRows(Tbl2);
        }

        /// <summary>
        /// Joins Tbl2's columns to the right of this table's columns, row by row. Unlike
        /// AppendRows, an empty side returns the other table object itself rather than a new table.
        /// Otherwise the two tables need equal RowCount, the same metaData and no field name shared
        /// within any kind.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MatrixTable AppendColumns(MatrixTable Tbl2)
        {
            try
            {
            if (this.IsEmpty) { return Tbl2; }
            if (Tbl2.IsEmpty) { return this; }
            // Rows are paired by position, so row i of this table is joined with row i of Tbl2.
            // Any difference in row count is rejected here.
            if (this.RowCount != Tbl2.RowCount)
                {
                    throw new System.Exception("The tables to be merged should be of same length!");
                }

            if (metaData != Tbl2.metaData)
            {
                    throw new System.Exception("Table cannot be AppendRows, as metadata definitions are different.");
                }

                TextVector tf1_TxAttrib;
                TextVector tf1_NumAttrib;
                TextVector tf1_KeyFig;
                this.GetFieldNames(out tf1_TxAttrib, out tf1_NumAttrib, out tf1_KeyFig);

                TextVector tf2_TxAttrib;
                TextVector tf2_NumAttrib;
                TextVector tf2_KeyFig;
                Tbl2.GetFieldNames(out tf2_TxAttrib, out tf2_NumAttrib, out tf2_KeyFig);

                TextVector NewTextAttribs, NewNumAttribs, NewKeyFigures;

                // Overlap is checked per kind. For example, both tables having a text field "A"
                // raises OverlappingColumnException. The catch below turns it into a plain
                // Exception whose message is prefixed with "Exception in AppendColumns: ".
                if (!TextVector.Intersection(tf1_TxAttrib, tf2_TxAttrib).IsEmpty || !TextVector.Intersection(tf1_NumAttrib, tf2_NumAttrib).IsEmpty || !TextVector.Intersection(tf1_KeyFig, tf2_KeyFig).IsEmpty)
                {
                    throw new OverlappingColumnException();
                }

                // This table's names come first within each kind, so [A,B] plus [C] gives [A,B,C].
                // That matches the horizontal concatenation order of the data blocks below.
                NewTextAttribs = TextVector.Append(tf1_TxAttrib, tf2_TxAttrib);
                NewNumAttribs = TextVector.Append(tf1_NumAttrib, tf2_NumAttrib);
                NewKeyFigures = TextVector.Append(tf1_KeyFig, tf2_KeyFig);

                // Each block is concatenated side by side. Text columns only ever join text
                // columns, and the same holds for integer and key figure columns.
                TextMatrix NewTextAttributes = new TextMatrix(Matrix<string>.Concatenate(textData, Tbl2.textData, MatrixAlignment.nHorizontal).toArray);
                NumMatrix NewNumAttributes = new NumMatrix(Matrix<int>.Concatenate(numData, Tbl2.numData, MatrixAlignment.nHorizontal).toArray);
                KeyMatrix NewKeyFigs = new KeyMatrix(Matrix<double>.Concatenate(keyData, Tbl2.keyData, MatrixAlignment.nHorizontal).toArray);

                // The combined name lists are wrapped with this table's metaData, which the
                // earlier check found equal to Tbl2's.
                TableFields NewtableFields = new TableFields(NewTextAttribs, NewNumAttribs, NewKeyFigures, metaData);

                return new MatrixTable(NewtableFields, NewTextAttributes, NewNumAttributes, NewKeyFigs);
            }
            catch (Exception ee)
            {
                throw new System.Exception("Exception in AppendColumns: " + ee.Message + "EXCEPT");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MatrixTable AppendColumnsToTable(MatrixTable Tbl1, MatrixTable Tbl2)
        {
            return Tbl1.AppendColumns(Tbl2);
        }

        /// <summary>
        /// Returns a new table whose columns follow the order given by tfields. A failing
        /// IsEqual(tfields, true) rejects the call. A passing IsEqual(tfields, false) returns a
        /// table built from this one unchanged; only otherwise are columns picked by index.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MatrixTable ReOrderColumns(TableFields tfields)
        {
            // Matches own field with tfields and then reorders all columns of the table

            try
            {
                if (!tableFields.IsEqual(tfields, true))
                {
                    throw new System.Exception("Different set of fields (Text+Num+KeyFig) detected than are found in the table.");
                }

            
                if (tableFields.IsEqual(tfields, false))  // order of fields are already as desired
                {
                    return new MatrixTable(this); 
                }
                else
                {
                    // Each requested field is mapped to its current column. For example, current
                    // [A,B,C] and requested [C,A,B] give [2,0,1]. A kind without fields keeps empty
                    // indices (MapToIndices rejects empty vectors), as TableRow's reordering does.
                    NumVector newTextInd = new NumVector(), newNumInd = new NumVector(), newKeyInd = new NumVector();
                    if (!tfields.TextAttributes.IsEmpty) Vector<string>.MapToIndices(tfields.TextAttributes, tableFields.TextAttributes, out newTextInd, out _);
                    if (!tfields.NumAttributes.IsEmpty) Vector<string>.MapToIndices(tfields.NumAttributes, tableFields.NumAttributes, out newNumInd, out _);
                    if (!tfields.KeyFigures.IsEmpty) Vector<string>.MapToIndices(tfields.KeyFigures, tableFields.KeyFigures, out newKeyInd, out _);

                    // The result takes tfields as its field list. Column i of each block therefore
                    // holds the field that tfields names at position i for that kind.
                    return new MatrixTable(tfields, TextMatrix.SelectColumns(textData, newTextInd), NumMatrix.SelectColumns(numData, newNumInd), KeyMatrix.SelectColumns(keyData, newKeyInd));
                }
            }
            catch (Exception ee)
            {
                throw new System.Exception("Exception in ReOrderColumns: " + ee.Message + "EXCEPION");
            }

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MatrixTable ReOrderColumns(MatrixTable Tbl, TableFields tfields)
        {
            return Tbl.ReOrderColumns(tfields);
        }

        /// <summary>
        /// Returns the distinct combinations of all attribute values, with key figure columns left
        /// out. RowInd1 and RowIndU come straight from TextMatrix.UniqueRows. SplitIntoSubTables
        /// treats RowInd1 as the group number of each input row, and Partition uses RowIndU to pick
        /// the rows of the result.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal MatrixTable GetUniqueRows(out NumVector RowInd1, out NumVector RowIndU)
        {
            try
            {
                // The out parameters are assigned first, so the early returns below hand back
                // empty index vectors along with the empty table.
                RowInd1 = new NumVector();
                RowIndU = new NumVector();

            if (this.IsEmpty) { return new MatrixTable(); }

            // A table with key figures but no attribute columns has nothing to group by, so it
            // yields an empty table.
            if (textData.IsEmpty && numData.IsEmpty)
                {
                    return new MatrixTable();
                }

                // DD combine string and numerical attribute fields such that whole attribute vector is unique, not only of each category
                TextVector textFields, numFields, keyFields;
                this.GetFieldNames(out textFields, out numFields, out keyFields);

                // Text names come before integer names. This is the same column order as the
                // combined text matrix built below, and it is the order Partition receives.
                TextVector AllAttributes = TextVector.Append(textFields, numFields);

                TextMatrix AttribTextMatrix;
                // With one row there is nothing to compare. Both index vectors become a single 0,
                // since new int[1] is zero-filled, and the attribute columns are returned as they
                // are.
                if (RowCount == 1)
                {
                    RowInd1 = new NumVector(new int[1]);
                    RowIndU = new NumVector(new int[1]);
                    return this.SelectColumns(AllAttributes);
                }

                if (textData.IsEmpty)
                {
                    // Integer attributes are turned into text so that text and integer columns can
                    // be compared as one string row.
                    AttribTextMatrix = NumMatrix.ToTextMatrix(numData, 0);
                }
                else if (numData.IsEmpty)
                {
                    AttribTextMatrix = textData;
                }
                else
                {
                    // For example, the text attribute "X" and the integer 5 become the row
                    // ["X","5"]. Two rows count as equal only when every attribute value in them
                    // matches.
                    AttribTextMatrix = new TextMatrix(Matrix<string>.Concatenate(textData, NumMatrix.ToTextMatrix(numData, 0), MatrixAlignment.nHorizontal).toArray);
                }

                // The unique text matrix itself is discarded. Only the index vectors are used, so
                // the result keeps the original typed columns instead of their text form.
                TextMatrix.UniqueRows(AttribTextMatrix, out TextMatrix _, out RowInd1, out RowIndU);
                return Partition(AllAttributes, RowIndU);

            }
            catch (Exception ee)
            {
                // The message names UniqueAttributeRows, the public wrapper, rather than this
                // method.
                throw new System.Exception("Exception in UniqueAttributeRows: " + ee.Message + "EXCEPT");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MatrixTable UniqueAttributeRows(MatrixTable Tbl, out NumVector RowInd1, out NumVector RowIndU)
        {
            return Tbl.GetUniqueRows(out RowInd1, out RowIndU);
        }

        /// <summary>
        /// Sorts by round-tripping through a DataTable. The table is exported, sorted with FQ_Sort
        /// using a comma-separated field list, and converted back with this table's metaData.
        /// Without SortStr, the list is every text attribute followed by every integer attribute;
        /// for example, fields Region and Year give "Region,Year". Key figures do not take part in
        /// the default order.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MatrixTable SortRows(string SortStr = null)
        {
            // The lock is keyed by the method's name. The NoInlining attribute keeps
            // GetCurrentMethod reporting this method rather than a caller. The lock is taken
            // before the try, and the finally block releases it on both success and failure.
            string strFCT = MethodBase.GetCurrentMethod().Name; ProtosHelp.AcquireInstanceLock(strFCT); 
            try
            {
            // tmpTable refers to this same table, not a copy.
            MatrixTable tmpTable = this;

                string SortSpec;
                // A null SortStr and an empty SortStr both fall back to the default attribute
                // order.
                if (SortStr == null || SortStr == "")
                {
                    TextVector allfields = TextVector.Append(tmpTable.TextAttributeFields, tmpTable.NumAttributeFields);
                    SortSpec = String.Join(",", allfields.toArray);   //  use default sort order (Attributes only, not Key Figures)
                }
                else
                {
                    SortSpec = SortStr;
                }

                DataTable newfieldDT = FQ_DataTable_Extensions.FQ_Sort(Export_To_DataTable(tmpTable), SortSpec);
                return FQ_DataTable_Extensions.FQ_ConvertToMatrixTable(newfieldDT, tmpTable.metaData, null, 0, 0d);

            }
            catch (Exception ee)
            {
                throw new System.Exception("Exception in SortRows: " + ee.Message);
            }
            finally
            {
                ProtosHelp.ReleaseInstanceLock(strFCT);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MatrixTable SortRows(MatrixTable Tbl, string SortStr = null)
        {
            return Tbl.SortRows(SortStr);
        }

        // Simple macro to put data into a table object 
        // Generic version for different assignments
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AssignValueToField<T>(string FieldName, T FieldValue, NumVector RowIndices)
        {
                // Writes one value into FieldName for each index in RowIndices, choosing a branch
                // by the runtime type of FieldValue. A double must target a KeyFigure field, an
                // int a DateAttribute or IntegerAttribute field, and a string a TextAttribute
                // field. A value of any other type, or a null, matches no branch, so nothing is
                // written and nothing is thrown. An empty RowIndices also writes nothing.
                try
            {
                MetaData tmpMetaData = metaData;

                if (FieldName == null || FieldName == "")
                {
                    throw new System.Exception("Invalid FieldName supplied: " + FieldName);
                }

                // The as-casts do no numeric conversion. For example, passing the int 5 for a key
                // figure field "Qty" skips this branch, enters the int branch and then throws
                // because "Qty" is not an integer or date field.
                if ((FieldValue as double?) != null)
                {
                    if (tmpMetaData.GetFieldType(FieldName) != FieldType.KeyFigure)
                    {
                        throw new System.Exception("FieldName = " + FieldName + " did not match incoming FieldValue");
                    }

                    double value = (FieldValue as double?).Value;

                    // The same value goes to each listed row in turn. A failure part way through
                    // leaves the earlier rows already written.
                    for (int iRowInd = 0; iRowInd < RowIndices.nLength; iRowInd++)
                    {
                        this.WriteKeyFig(FieldName, RowIndices[iRowInd], value);
                    }
                }
                else if ((FieldValue as int?) != null)
                {
                    if (tmpMetaData.GetFieldType(FieldName) != FieldType.DateAttribute && tmpMetaData.GetFieldType(FieldName) != FieldType.IntegerAttribute)
                    {
                        throw new System.Exception("FieldName = " + FieldName + " did not match incoming FieldValue");
                    }

                    int value = (FieldValue as int?).Value;

                    for (int iRowInd = 0; iRowInd < RowIndices.nLength; iRowInd++)
                    {
                        this.WriteNumAttrib(FieldName, RowIndices[iRowInd], value);
                    }
                }
                else if ((FieldValue as string) != null)
                {
                    if (tmpMetaData.GetFieldType(FieldName) != FieldType.TextAttribute)
                    {
                        throw new System.Exception("FieldName = " + FieldName + " did not match incoming FieldValue");
                    }

                    string value = FieldValue as string;

                    for (int iRowInd = 0; iRowInd < RowIndices.nLength; iRowInd++)
                    {
                        this.WriteTextAttrib(FieldName, RowIndices[iRowInd], value);
                    }
                }
            }
            catch (Exception ee)
            {
                throw new System.Exception("Exception in AssignValueToField: " + ee.Message);
            }
        }

        /// <summary>
        /// Rejects a null or empty table before dispatching, so the instance method never runs on
        /// such a table.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void AssignValueToField<T>(MatrixTable Tbl, string FieldName, T FieldValue, NumVector RowIndices)
        {
            if (Tbl == null || Tbl.IsEmpty)
            {
                throw new System.Exception("Cannot assign values to Table. Invalid table supplied!");
            }

            Tbl.AssignValueToField(FieldName, FieldValue, RowIndices);
        }

        // Use a rowCondition Table. RowIndices are derived from CondTbl
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AssignValueToField<T>(string FieldName, T FieldValue, MatrixTable CondTbl, bool ExcludeMatchedRows = false, bool JokerMatchesAllvalues = false, string TextJoker = "ALL", int NumJoker = 0)
        {
            // The target rows are chosen by matching this table against CondTbl through FindRows,
            // with the matching options passed along as given. An error raised inside the inner
            // overload ends up with the "Exception in AssignValueToField: " prefix twice.
            try
            {
                NumVector RowIndices = this.FindRows(CondTbl, ExcludeMatchedRows, JokerMatchesAllvalues, TextJoker, NumJoker);

                this.AssignValueToField<T>(FieldName, FieldValue, RowIndices);
            }
            catch (Exception ee)
            {
                throw new System.Exception("Exception in AssignValueToField: " + ee.Message);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void AssignValueToField<T>(MatrixTable BaseTbl, string FieldName, T FieldValue, MatrixTable CondTbl, bool ExcludeMatchedRows = false, bool JokerMatchesAllvalues = false, string TextJoker = "ALL", int NumJoker = 0)
        {
            if (BaseTbl == null || BaseTbl.IsEmpty)
            {
                throw new System.Exception("Cannot assign values to Table. Invalid table supplied!");
            }

            BaseTbl.AssignValueToField<T>(FieldName, FieldValue, CondTbl, ExcludeMatchedRows, JokerMatchesAllvalues, TextJoker, NumJoker);
        }

        /// <summary>
        /// Renames a column only in this table's list of field names for its kind. The data blocks
        /// are not touched, because the column keeps its position. The old name must be in the
        /// table and the new name must not be. The new name must exist in metaData with the same
        /// field type as the old one.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RenameColumn(string OldFieldName, string NewFieldName)
        {
            string strFCT = MethodBase.GetCurrentMethod().Name; ProtosHelp.AcquireInstanceLock(strFCT); 
            try
            {
            if (OldFieldName == null || OldFieldName == "")
                {
                    throw new System.Exception("OldFieldName was not supplied");
                }

                if (NewFieldName == null || NewFieldName == "")
                {
                    throw new System.Exception("NewFieldName was not supplied");
                }

                // ColumnNames covers all three kinds, so the new name may not clash with any
                // existing column, whatever its kind.
                if (!TextVector.IfValueFoundInSet(OldFieldName, ColumnNames, ""))
                {
                    throw new System.Exception(OldFieldName + " was not found in the table");
                }

                if (TextVector.IfValueFoundInSet(NewFieldName, ColumnNames, ""))
                {
                    throw new System.Exception(NewFieldName + " was already found in the table");
                }

                MetaData tmpMetaData = metaData;

                // The new name must be known to metaData, because its field type is read from
                // there in the next check.
                if (!tmpMetaData.IfFieldExists(NewFieldName))
                {
                    throw new System.Exception(NewFieldName + " does not exist in the proto types tables, new and old field names must exist in meta data collection first");
                }


                if (tmpMetaData.GetFieldType(OldFieldName) != tmpMetaData.GetFieldType(NewFieldName))
                {
                    throw new System.Exception("Could not rename the field, as source and destination field types do not match between tables");
                }

                FieldType ToType = tmpMetaData.GetFieldType(OldFieldName);
                TextVector tmpStr = new TextVector();
                // The field type selects which list of names holds the column. Integer and date
                // attributes share numAttributeFields.
                switch (ToType)
                {
                    case FieldType.TextAttribute:
                        tmpStr = textAttributeFields;
                        break;
                    case FieldType.IntegerAttribute:
                    case FieldType.DateAttribute:
                        tmpStr = numAttributeFields;
                        break;
                    case FieldType.KeyFigure:
                        tmpStr = keyFigureFields;
                        break;
                }

                // This finds the position of the old name within its kind's list. For example,
                // text fields [Region, Product] with "Product" renamed give index 1, and the list
                // becomes [Region, NewName].
                int indAtt = Vector<string>.FindElementInSet<string>(OldFieldName, tmpStr, out _);
                tmpStr[indAtt] = NewFieldName; // rename the field

                // The edited vector is written back through the same kind's member, so the rename
                // is stored there.
                switch (ToType)
                {
                    case FieldType.TextAttribute:
                        textAttributeFields = tmpStr;
                        break;
                    case FieldType.IntegerAttribute:
                    case FieldType.DateAttribute:
                        numAttributeFields = tmpStr;
                        break;
                    case FieldType.KeyFigure:
                        keyFigureFields = tmpStr;
                        break;
                }
            }
            catch (Exception ee)
            {
                throw new System.Exception("Exception in RenameColumn: " + ee.Message);
            }
            finally
            {
                ProtosHelp.ReleaseInstanceLock(strFCT);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RenameColumn(MatrixTable Tbl, string OldFieldName, string NewFieldName)
        {
            if (Tbl == null || Tbl.IsEmpty)
            {
                throw new System.Exception("Cannot rename column to Table. Invalid table supplied!");
            }

            Tbl.RenameColumn(OldFieldName, NewFieldName);
        }

        // Copy the fields from source to destination column
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CopyColumnValues(string FieldCopyFrom, string FieldCopyTo)
        {
                // Overwrites every row of FieldCopyTo with the value FieldCopyFrom has in that
                // row; the source column is left unchanged. Both fields must be present in the
                // table and share a field type in metaData. Copying a field onto itself passes
                // those checks and then returns without writing.
                string strFCT = MethodBase.GetCurrentMethod().Name; ProtosHelp.AcquireInstanceLock(strFCT); 
            try
            {
            if (FieldCopyFrom == null || FieldCopyFrom == "")
                {
                    throw new System.Exception("OldFieldName was not supplied");
                }

                if (FieldCopyTo == null || FieldCopyTo == "")
                {
                    throw new System.Exception("NewFieldName was not supplied");
                }

                if (!TextVector.IfValueFoundInSet(FieldCopyFrom, ColumnNames, ""))
                {
                    throw new System.Exception(FieldCopyFrom + " was not found in the table");
                }

                if (!TextVector.IfValueFoundInSet(FieldCopyTo, ColumnNames, ""))
                {
                    throw new System.Exception(FieldCopyTo + " was not found in the table");
                }

                // check if old and new fields belong to same base
                MetaData tmpMetaData = metaData;
                if (tmpMetaData.GetFieldType(FieldCopyFrom) != tmpMetaData.GetFieldType(FieldCopyTo))
                {
                    throw new System.Exception("Could not copy the column, as source and destination field types do not match between tables");
                }

                if (FieldCopyFrom == FieldCopyTo)
                {
                    return;
                }

                FieldType FromType = tmpMetaData.GetFieldType(FieldCopyFrom);
                // The loop goes row by row, reading each value and writing it through the accessor
                // for its kind. With 3 rows, that means 3 reads and 3 writes.
                for (int iR = 0; iR < RowCount; iR++)
                {
                    switch (FromType)
                    {
                        case FieldType.TextAttribute:
                            {
                                // Get Value
                                string tmpStr = this.GetTextAttribValue(FieldCopyFrom, iR);
                                // Set Value
                                this.WriteTextAttrib(FieldCopyTo, iR, tmpStr);
                            }
                            break;
                        case FieldType.IntegerAttribute:
                        case FieldType.DateAttribute:
                            {
                                // Get Value
                                int tmpN = this.GetNumAttribValue(FieldCopyFrom, iR);
                                // Set Value
                                this.WriteNumAttrib(FieldCopyTo, iR, tmpN);
                            }
                            break;
                        case FieldType.KeyFigure:
                            {
                                // Get Value
                                double tmpD = this.GetKeyFigValue(FieldCopyFrom, iR);
                                // Set Value
                                this.WriteKeyFig(FieldCopyTo, iR, tmpD);
                            }
                            break;
                    }
                }
            }
            catch (Exception ee)
            {
                throw new System.Exception("Exception in CopyColumnValues: " + ee.Message);
            }
            finally
            {
                ProtosHelp.ReleaseInstanceLock(strFCT);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CopyColumnValues(MatrixTable Tbl, string FieldCopyFrom, string FieldCopyTo)
        {
            if (Tbl == null || Tbl.IsEmpty)
            {
                throw new System.Exception("Cannot copy column to Table. Invalid table supplied!");
            }

            Tbl.CopyColumnValues(FieldCopyFrom, FieldCopyTo);
        }

        /// <summary>
        /// Builds a list of row indices, mixes it through MixVectorElements using N and the seed,
        /// and returns the rows in the resulting order. Only SeqInd itself is passed on to
        /// SelectRows, because the mixing call's result is not used. For a given table, N and seed,
        /// the same inputs go to MixVectorElements each time.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        // pick N random rows and copy into output
        // nRandomSeed 100 as Seed parameter to ensure consistency in stochastic process
        public MatrixTable ShuffleRows(int N, int nRandomSeed = 100)
        {
            string strFCT = MethodBase.GetCurrentMethod().Name; ProtosHelp.AcquireInstanceLock(strFCT);
            try
            {
                // The starting index vector is built from 0, a step of 1 and RowCount, so it
                // refers to this table's rows.
                NumVector SeqInd = NumVector.CreateSequenceVector(0, 1, RowCount);
                Vector<int>.MixVectorElements<int>(SeqInd, N, nRandomSeed);
                return this.SelectRows(SeqInd);

            }
            catch (Exception ee)
            {
                throw new System.Exception("Exception in ShuffleRows: " + ee.Message);
            }
            finally
            {
                ProtosHelp.ReleaseInstanceLock(strFCT);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MatrixTable ShuffleRows(MatrixTable Tbl, int N, int nRandomSeed = 100)
        {
            if (Tbl == null || Tbl.IsEmpty)
            {
                throw new System.Exception("Cannot shuffle rows of table . Invalid table supplied!");
            }

            return Tbl.ShuffleRows(N, nRandomSeed);
        }

        /// <summary>
        /// Groups rows by the attribute columns that are not in GrpCols. UniqueAttributeTbl holds
        /// one row per distinct combination of those columns. SubTables[i] holds the GrpCols
        /// columns of the rows in group i. For example, attributes Region, Product and Year with
        /// GrpCols [Product, Year] give one row per Region, and each sub-table holds the Product
        /// and Year values of that Region's rows. Key figures reach the sub-tables only if GrpCols
        /// names them.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SplitIntoSubTables(MatrixTable Tbl, TextVector GrpCols, out MatrixTable UniqueAttributeTbl, out MatrixTable[] SubTables)
        {
            try
            {
                if (GrpCols == null || GrpCols.IsEmpty)
                {
                    throw new System.Exception("Cannot split rows. Invalid GrpCols vector supplied!");
                }

                if (Tbl == null || Tbl.IsEmpty)
                {
                    throw new System.Exception("Cannot split rows. Empty table supplied.");
                }

                if (!TextVector.IsUnique(GrpCols))
                {
                    throw new System.Exception("Cannot split rows. Group Columns contain non-unique values!");
                }

                // GrpCols is checked against all column names, so it may name key figures as well
                // as attributes.
                if (!Vector<string>.IfV2containsV1(GrpCols, Tbl.ColumnNames))
                {
                    throw new System.Exception("Cannot split rows. Attrib Columns are not found in table!");
                }

                // create a list of columns not present in the grouping parameters set
                TextVector TxArributes, NuArributes, KeyFigures;
                Tbl.GetFieldNames(out TxArributes, out NuArributes, out KeyFigures);
                TextVector allattribs = TextVector.Append(TxArributes, NuArributes);
                // Only attributes are candidates for grouping, so key figures are never part of
                // the group key.
                TextVector KeptCols = TextVector.SetDifference(allattribs, GrpCols);

                // now make unique rows of this table excluding the Key Columns
                NumVector RowInd1, RowIndU;
                // RowInd1 here gives, for each row of Tbl, the number of its group among the kept
                // columns.
                UniqueAttributeTbl = Tbl.SelectColumns(KeptCols).GetUniqueRows(out RowInd1, out RowIndU);


                MatrixTable GrpColsTbl = Tbl.SelectColumns(GrpCols);

                //DD convert take RowInd1 and convert into a dictionary that takes 
                // as a key (which is an integer indicating an attribute) which points to a vector of indices to the rows
                Dictionary<int, NumVector> KeyToVectorRows = NumVector.FindGroups(RowInd1);
                int CntRows = UniqueAttributeTbl.RowCount;
                SubTables = new MatrixTable[CntRows];

                for (int i = 0; i < CntRows; i++)
                {
                    // Row indices refer to Tbl's rows. That holds because GrpColsTbl and the
                    // kept-column table both keep Tbl's row order.
                    SubTables[i] = GrpColsTbl.SelectRows(KeyToVectorRows[i]);
                }
            }
            catch (Exception ee)
            {
                throw new System.Exception("Exception in SplitIntoSubTables: " + ee.Message + "EXCEPT");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void GetSubTables(MatrixTable Tbl, TextVector SubColumns, out MatrixTable UniqueAttributeTbl, out MatrixTable[] SubTables)
        {
            SplitIntoSubTables(Tbl, SubColumns, out UniqueAttributeTbl, out SubTables);
        }

        /// <summary>
        /// Splits by the columns named in GrpTableFields, which must carry the same metaData as
        /// Tbl. All of those column names become GrpCols for SplitIntoSubTables.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SplitByFieldSet(MatrixTable Tbl, TableFields GrpTableFields, out MatrixTable UniqueAttributeTbl, out MatrixTable[] SubTables)

        {
            if (GrpTableFields == null || GrpTableFields.IsEmpty)
            {
                throw new System.Exception("Cannot split rows. Invalid GrpTableFields vector supplied!");
            }

            if (Tbl.metaData != GrpTableFields.metaData)
            {
                throw new System.Exception("Cannot split rows. Attrib Columns are not found in table!");
            }

            TextVector FormalColumns = GrpTableFields.ColumnNames;

            SplitIntoSubTables(Tbl, FormalColumns, out UniqueAttributeTbl, out SubTables);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void GetSubTables(MatrixTable Tbl, TableFields SubTableFields, out MatrixTable UniqueAttributeTbl, out MatrixTable[] SubTables)
        {
            SplitByFieldSet(Tbl, SubTableFields, out UniqueAttributeTbl, out SubTables);
        }

        /// <summary>
        /// Groups Tbl by every attribute not listed in AggrTableFields and collapses each group
        /// into one row. AggregateAllKeyFigures aggregates each sub-table using AggrOptPerKeyFig,
        /// with AggrOpt passed alongside it. AppendTableRow then adds the group's attribute values,
        /// and the per-group results are stacked with AppendRowsToTable. Only key figures named in
        /// AggrTableFields reach the sub-tables, so only those can be aggregated.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static MatrixTable AggregateByFields(MatrixTable Tbl, TableFields AggrTableFields, Dictionary<string, AggregateOption> AggrOptPerKeyFig, AggregateOption AggrOpt = AggregateOption.nSum)
        {
            // aggregate function sum,min,max etc to a table assumes entire table has same group by object metafields
            try
            {
                if (AggrTableFields == null || AggrTableFields.IsEmpty)
                {
                    throw new System.Exception("Empty GrpTableFields supplied!");
                }

                if (Tbl == null || Tbl.IsEmpty)
                {
                    throw new System.Exception("Cannot make copies. Source table is empty!");
                }

                TextVector SubCols = AggrTableFields.ColumnNames;

                if (!Vector<string>.IfV2containsV1(SubCols, Tbl.ColumnNames))
                {
                    throw new System.Exception("Cannot generate sub-table. Specified columns not found in source table!");
                }

                MatrixTable UniqueAttributeTbl;
                MatrixTable[] SubTables;
                SplitByFieldSet(Tbl, AggrTableFields, out UniqueAttributeTbl, out SubTables);

                // The first group's result starts the output. At least one group must exist,
                // because SubTables[0] is read directly.
                MatrixTable NewTable = AggregateAllKeyFigures(SubTables[0], AggrOptPerKeyFig, AggrOpt).AppendTableRow(UniqueAttributeTbl.GetTableRow(0));
                // loop through and merge these two tables
                for (int i = 1; i < SubTables.Length; i++)
                {
                    // Each further group is stacked under the rows built so far. With 3 groups,
                    // the output is built from group 0 and then grows at i = 1 and i = 2. Every
                    // step goes through AppendRows, so each group's result must pass its metaData
                    // and field checks.
                    NewTable = AppendRowsToTable(NewTable, AggregateAllKeyFigures(SubTables[i], AggrOptPerKeyFig, AggrOpt).AppendTableRow(UniqueAttributeTbl.GetTableRow(i)));
                }

                return NewTable;
            }
            catch (Exception ee)
            {
                throw new System.Exception("Exception in AggregateByFields: " + ee.Message + "EXCEPT");
            }
        }
    }
}
