/*
 * Reads, writes and slices a MatrixTable whose values sit in three typed matrices: textData holds
 * strings, numData holds ints for both integer and date attributes, and keyData holds doubles. A
 * value's matrix column is found by lower-casing its name and looking it up in the matching
 * per-type name list (text, numeric or key figure), so each list's order must match its matrix's
 * column order. SetFieldValue reads the field type from metaData and passes the value to the typed
 * Write* method for that type. The getters first check the name against all columns, then find its
 * position in the per-type list from GetFieldNames. SelectRows, SelectColumns and Partition build
 * new tables and leave this one as it is, and the row and column readers copy values out into
 * vectors.
 */
using System;

namespace SyleNor
{
    public sealed partial class MatrixTable
    {
        // -----------------------------------------------------------
        // setters
        // -----------------------------------------------------------

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SetFieldValue(string FieldName, int RowInd, object FieldValue)
        {
           
                // Checks run in a fixed order: name, table emptiness, then lower-casing, field
                // existence and row range. So an empty table reports Error 2 even when the name
                // does not exist.
                if ((FieldName == null) || (FieldName == ""))
                    throw new Exception("SetFieldValue: Error 1");
                if (IsEmpty == true)
                    throw new Exception("SetFieldValue: Error 2");
                // The name is lower-cased before the metadata lookup, as in the other accessors,
                // so "Qty" and "qty" become the same lookup key.
                FieldName = FieldName.ToLower();
              
                MetaData meta = this.metaData;
                if (meta.IfFieldExists(FieldName) == false)
                    throw new Exception("SetFieldValue: Error 3. Field " + FieldName + " doesn't exist.");
                // Valid rows are 0 to RowCount - 1. With RowCount 5, RowInd 5 throws Error 4. The
                // Write* methods do not check the row themselves, so this is the only row check on
                // this path.
                if ((RowInd < 0) || (RowInd > RowCount - 1))
                    throw new Exception("SetFieldValue: Error 4");
               
                // The field type decides which matrix receives the value. A type outside the four
                // cases below writes nothing and returns without an error.
                FieldType ftype = meta.GetFieldType(FieldName);
                try
                {
                    switch (ftype)
                    {
                        case FieldType.TextAttribute:
                            // A cast to string lets null through, so a null value is stored in
                            // textData as null. The int and double casts below are unboxings and
                            // need exactly that boxed type.
                            WriteTextAttrib(FieldName, RowInd, (string)FieldValue);
                            break;
                        case FieldType.IntegerAttribute:
                            // Unboxing needs an exact int: a boxed long or double such as 3.0
                            // throws InvalidCastException, and a null throws
                            // NullReferenceException. Either is caught below and reported as Error
                            // 5.
                            WriteNumAttrib(FieldName, RowInd, (int)FieldValue);
                            break;
                        case FieldType.DateAttribute:
                            // Dates share the integer path and are stored as ints in numData, in
                            // the same column list as integer attributes.
                            WriteNumAttrib(FieldName, RowInd, (int)FieldValue);
                            break;
                        case FieldType.KeyFigure:
                            // A boxed int such as 7 fails here because it is not a double. The
                            // caller must pass 7.0 or (double)7.
                            WriteKeyFig(FieldName, RowInd, (double)FieldValue);
                            break;
                    }
                }
                catch (System.Exception e)
                {
                    // The message joins the inner message, the value and its runtime type ("null"
                    // when absent). Only the text is kept, because a new Exception is thrown
                    // without the inner one attached.
                    throw new Exception("SetFieldValue: Error 5. One of the following problems can occurr: (a) " + e.Message + ", (b) value type " + FieldValue + ", " + (FieldValue == null ? "null" : FieldValue.GetType().ToString()) + " is not same as field type " + ftype + ".");
                }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void SetFieldValue(MatrixTable tbl, string FieldName, int RowInd, object FieldValue)
        {
            // This wrapper rejects a null or empty table with its own message, so a null table
            // does not reach the instance call as a NullReferenceException.
            if ((tbl == null) || (tbl.IsEmpty == true))
                throw new Exception("SetFieldValue: Error 1.");
            tbl.SetFieldValue(FieldName, RowInd, FieldValue);
        }

        // text getters and setters
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string GetTextAttribValue(string TextAttribName, int RowInd)
        {
            try
            {
               
                // Any exception from these checks, including the ColumnNotFoundException below, is
                // caught at the end and rethrown as a plain Exception. Callers therefore cannot
                // catch the specific type.
                if ((TextAttribName == null) || (TextAttribName == ""))
                    throw new Exception("GetTextAttribValue: Error 1.");

                TextAttribName = TextAttribName.ToLower();
                int cind; bool found;
                // This lookup against all column names only confirms the column exists; cind is
                // replaced below by its position among the text attributes.
                cind = Vector<string>.FindElementInSet(TextAttribName, this.ColumnNames, out found);
                if (found == false)
                    throw new Collections2.ColumnNotFoundException();
                // The row check comes after the existence check, so an unknown name with a bad row
                // reports the name failure.
                if ((RowInd < 0) || (RowInd > this.RowCount - 1))
                    throw new Exception("GetTextAttribValue: Error 2.");

                TextVector NumAttributeFields;
                TextVector TextAttributeFields;
                TextVector KeyFigures;
                // GetFieldNames splits the column names by type. For columns [region, qty, city]
                // with region and city as text, the text list is [region, city], and city gets
                // cind 1.
                GetFieldNames(out TextAttributeFields, out NumAttributeFields, out KeyFigures);
                // A table without text columns fails here even though the name passed the first
                // lookup, for example when the name belongs to a key figure.
                if (TextAttributeFields.IsEmpty == true)
                    throw new Exception("GetTextAttribValue: Error 3.");
                cind = Vector<string>.FindElementInSet(TextAttribName, TextAttributeFields, out found);
                if (found == false)
                   throw new Exception("GetTextAttribValue: Error 4. Text attribute name can't be located.");
            
               
                // The row comes from RowInd and the column from the text-list position, so
                // textData[RowInd, 1] in the example above.
                return (this.textData[RowInd, cind]);
            }
            catch (Exception e)
            {
                throw new Exception("GetTextAttribValue: Error:" + e.Message);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal void WriteTextAttrib(string TextAttribName, int RowInd, string TextAttribValue)
        {
            // This is the shared write path for SetFieldValue and SetTextAttribValue. It reads the
            // textAttributeFields field directly rather than calling GetFieldNames.
            try
            {
                if ((TextAttribName == null) || (TextAttribName == ""))
                    throw new Exception("SetTextAttribValue: Error 1.");
            
                TextVector TextAttributes = this.textAttributeFields;
                if (TextAttributes.IsEmpty == true)
                    throw new Exception("SetTextAttribValue: Error 2.");
                // The name is lower-cased after the emptiness checks, so the lookup key matches
                // the one used by GetTextAttribValue.
                TextAttribName = TextAttribName.ToLower();
                bool found;
                int cind = Vector<string>.FindElementInSet(TextAttribName, TextAttributes, out found);
                if (found == false)
                    throw new Exception("SetTextAttribValue: Error 4. Text attribute name can't be located.");

               
                // The row index is used unchecked here, so an out-of-range row is left to the
                // textData indexer. Its exception is caught and rewrapped below.
                this.textData[RowInd, cind] = TextAttribValue;
            }
            catch (Exception e)
            {
                throw new Exception("SetTextAttribValue: Error:" + e.Message);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void SetTextAttribValue(MatrixTable tbl, string TextAttribName, int RowInd, string TextAttribValue)
        {
            // This static wrapper has no null check of its own. A null tbl throws
            // NullReferenceException at the call, outside the wrapping try block.
            tbl.WriteTextAttrib(TextAttribName, RowInd, TextAttribValue);
        }

        // numeric getters and setters
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public int GetNumAttribValue(string NumAttribName, int RowInd)
        {
            try
            {
                
                // The checks mirror GetTextAttribValue: existence among all columns, row range,
                // then position in the numeric list.
                if ((NumAttribName == null) || (NumAttribName == ""))
                    throw new Exception("GetNumAttribValue: Error 1.");

                NumAttribName = NumAttribName.ToLower();
                int cind; bool found;
                cind = Vector<string>.FindElementInSet(NumAttribName, ColumnNames, out found);
                if (found == false)
                    throw new Exception("GetNumAttribValue: Error 2.");
                if ((RowInd < 0) || (RowInd > RowCount - 1))
                    throw new Exception("GetNumAttribValue: Error 3.");

                TextVector NumAttributeFields;
                TextVector TextAttributeFields;
                TextVector KeyFigures;
                // The numeric list mixes integer and date fields. With numeric names [year,
                // orderdate], orderdate maps to numData column 1.
                GetFieldNames(out TextAttributeFields, out NumAttributeFields, out KeyFigures);
                if (NumAttributeFields.IsEmpty == true)
                    throw new Exception("GetNumAttribValue: Error 4.");
                // The earlier cind from the full column list is discarded. Only this numeric-list
                // position indexes numData.
                cind = Vector<string>.FindElementInSet(NumAttribName, NumAttributeFields, out found);
                if (found == false)
                   throw new Exception("GetNumAttribValue: Error 5. Numeric attribute name can't be located.");
                
                // numData column cind is the cind-th numeric attribute name, so integer and date
                // columns are counted together.
                return(this.numData[RowInd, cind]);
            }
            catch (Exception e)
            {
                throw new Exception("GetNumAttribValue: Error:" + e.Message);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal void WriteNumAttrib(string NumAttribName, int RowInd, int NumAttribValue)
        {
            try
            {
              
                // Integer and date writes from SetFieldValue both arrive here with an int already
                // unboxed.
                if ((NumAttribName == null) || (NumAttribName == ""))
                    throw new Exception("SetNumAttribValue: Error 1.");
               
                // The lookup uses the NumAttributeFields property, which is the list that also
                // drives the numData column order in GetNumAttribValue.
                if (this.NumAttributeFields.IsEmpty == true)
                    throw new Exception("SetNumAttribValue: Error 2.");
                NumAttribName = NumAttribName.ToLower();
                bool found;
                int cind = Vector<string>.FindElementInSet(NumAttribName, this.NumAttributeFields, out found);
                if (found == false)
                    throw new Exception("SetNumAttribValue: Error 3. Numeric attribute name can't be located.");

               
                // No row check is done here. An out-of-range row fails in the numData indexer and
                // is rethrown below with ". Error 4." appended.
                this.numData[RowInd, cind] = NumAttribValue;
            }
            catch (Exception e)
            {
                // Unlike the getters, the message puts the inner text first and the error number
                // last.
                throw new Exception("SetNumAttribValue: " + e.Message + ". Error 4.");
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void SetNumAttribValue(MatrixTable tbl, string NumAttribName, int RowInd, int NumAttribValue)
        {
            // Like the other static Set wrappers, this has no null or row check before forwarding.
            tbl.WriteNumAttrib(NumAttribName, RowInd, NumAttribValue);
        }

        // key figure getters and setters
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public double GetKeyFigValue(string KeyFigName, int RowInd)
        {
            try
            {
               
                if ((KeyFigName == null) || (KeyFigName == ""))
                    throw new Exception("GetKeyFigValue: Error 1.");

                // Lower-cased like the text and numeric getters and SetKeyFigValue.
                KeyFigName = KeyFigName.ToLower();
                int cind; bool found;
                // This existence check against all column names only tells "no such column" (Error
                // 2) apart from "not a key figure" (Error 5).
                cind = Vector<string>.FindElementInSet(KeyFigName, this.ColumnNames, out found);
                if (found == false)
                    throw new Exception("GetKeyFigValue: Error 2.");
                if ((RowInd < 0) || (RowInd > this.RowCount - 1))
                    throw new Exception("GetKeyFigValue: Error 3.");

                TextVector NumAttributeFields;
                TextVector TextAttributeFields;
                TextVector KeyFigures;
                // The key figure list gives keyData's column order. With key figures [amount,
                // cost], cost is column 1 whatever its place among all columns.
                GetFieldNames(out TextAttributeFields, out NumAttributeFields, out KeyFigures);
                if (KeyFigures.IsEmpty == true)
                    throw new Exception("GetKeyFigValue: Error 4.");
                cind = Vector<string>.FindElementInSet(KeyFigName, KeyFigures, out found);
                if (found == false)
                    throw new Exception("GetKeyFigValue: Error 5. Key figure name can't be located.");

                // keyData column cind is the cind-th key figure name, not the column's position in
                // the full list.
                return (this.keyData[RowInd, cind]);
            }
            catch (Exception e)
            {
                throw new Exception("GetKeyFigValue: Error:" + e.Message);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal void WriteKeyFig(string KeyFigName, int RowInd, double KeyFigValue)
        {
            try
            { 
                if ((KeyFigName == null) || (KeyFigName == ""))
                    throw new Exception("SetKeyFigValue: Error 1.");

                // The lookup goes through the KeyFigureFields property. Failures are rethrown with
                // both a "SetKeyFigValue: Error :" prefix and an ". Error 4." suffix.
                TextVector KeyFigures = this.KeyFigureFields;
                if (KeyFigures.IsEmpty == true)
                    throw new Exception("SetKeyFigValue: Error 2.");
                KeyFigName = KeyFigName.ToLower();
                bool found;
                int cind = Vector<string>.FindElementInSet(KeyFigName, KeyFigures, out found);
                if (found == false)
                    throw new Exception("SetKeyFigValue: Error 3. Key figure name can't be located.");

                // The double is stored without a row check, so the keyData indexer handles an
                // out-of-range row.
                this.keyData[RowInd, cind] = KeyFigValue;
            }
            catch (Exception e)
            {
                throw new Exception("SetKeyFigValue: Error :" + e.Message + ". Error 4.");
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void SetKeyFigValue(MatrixTable tbl, string KeyFigName, int RowInd, double KeyFigValue)
        {
            // The static form forwards to WriteKeyFig without checking tbl or the row.
            tbl.WriteKeyFig(KeyFigName, RowInd, KeyFigValue);
        }

        // -----------------------------------------------------------
        // check schema
        // -----------------------------------------------------------

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal bool MatchesLayout(TextVector ColumnNames, FieldType[] FieldTypes)
        {
            
                // An empty name list with no types counts as a match only when this table is empty
                // or has zero columns.
                if ((ColumnNames.IsEmpty == true) && ((FieldTypes == null) || (FieldTypes.Length == 0)))
                    return (this.IsEmpty == true) || (this.ColumnCount == 0);
                // If exactly one of names and types is empty, the inputs contradict each other,
                // and the method throws rather than returning false.
                if ((ColumnNames.IsEmpty == true) || ((FieldTypes == null) || (FieldTypes.Length == 0)))
                    throw new DimensionMismatchException();
                // The count is compared before names, so a table with 3 columns never matches a
                // 4-name layout, whatever the names.
                if (this.ColumnCount != ColumnNames.nLength)
                    return false;
                // The name comparison is delegated to Vector<string>.IsEqual. Only after it passes
                // are the types checked one by one.
                if (Vector<string>.IsEqual(this.ColumnNames, ColumnNames, true) == false)
                    return false;
                for (int j = 0; j < FieldTypes.Length; ++j)
                {
                    // FieldTypes[j] is paired with ColumnNames[j] and compared with the type this
                    // table records for that name. The loop therefore checks as many columns as
                    // FieldTypes has entries.
                    if (FieldTypes[j] != this.GetFieldType(ColumnNames[j]))
                        return false;
                }
                return (true);
            

        }

        // -----------------------------------------------------------
        // misc
        // -----------------------------------------------------------

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static Type GetFieldClrType(FieldType ftype)
        {
            // Only text, integer and key figure map to a CLR type. DateAttribute and Undefined,
            // like any other value, return null.
            switch (ftype)
            {
                case FieldType.TextAttribute:
                    return typeof(string);
                 
                case FieldType.IntegerAttribute:
                    return typeof(int);
                   
                case FieldType.KeyFigure:
                    return typeof(double);
                    
                case FieldType.Undefined:
                    return (null);                     
                default:
                    return (null);
            }
        } 
        // -----------------------------------------------------------
        // single row access
        // -----------------------------------------------------------

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void GetTableRow(int RowInd, out TextVector TextAttribValues, out NumVector NumAttribValues, out KeyVector KeyFigValues)
        {
            
                // The out vectors are assigned first, so an empty table returns three empty
                // vectors instead of throwing.
                TextAttribValues = new TextVector();
                NumAttribValues = new NumVector();
                KeyFigValues = new KeyVector();

                if (this.IsEmpty == true)
                    return;
                // The range check follows the empty-table return, so any RowInd on an empty table
                // is accepted and yields empty vectors.
                if ((RowInd < 0) || (RowInd > this.RowCount - 1))
                    throw new Exception("GetTableRow: Error 1.");
                // Each matrix is read only when it is non-empty. A table without key figures, for
                // example, returns an empty KeyVector for that part.
                if (this.textData.IsEmpty == false)
                    TextAttribValues = TextMatrix.ToVector(this.textData, MatrixAlignment.nHorizontal, RowInd);
                if (this.numData.IsEmpty == false)
                    NumAttribValues = NumMatrix.ToVector(this.numData, MatrixAlignment.nHorizontal, RowInd);
                if (this.keyData.IsEmpty == false)
                    KeyFigValues = KeyMatrix.ToVector(this.keyData, MatrixAlignment.nHorizontal, RowInd);
          
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public TableRow GetTableRow(int RowInd)
        {
            TextVector TextAttribValues;
            NumVector NumAttribValues;
            KeyVector KeyFigValues;

            GetTableRow(RowInd, out TextAttribValues, out NumAttribValues, out KeyFigValues);

            // The row pairs the table's full tableFields with the three vectors, which stay
            // positionally aligned with the per-type name lists.
            return new TableRow(tableFields, TextAttribValues, NumAttribValues, KeyFigValues);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void GetTableRow(int RowInd, TextVector ColumnNames, out TextVector TextAttribValues, out NumVector NumAttribValues, out KeyVector KeyFigValues)
        {
           
                // Partition selects the one row first, then the named columns, so each resulting
                // matrix has a single row. Bad names or a bad row fail with Partition's wrapped
                // messages.
                MatrixTable tbl = this.Partition(ColumnNames, new NumVector(new int[] { RowInd }));
                // When none of the requested columns has this type, the one-row table has an empty
                // matrix for it, and an empty vector is returned.
                if (tbl.textData.IsEmpty == true)
                    TextAttribValues = new TextVector();
                else
                    TextAttribValues = TextMatrix.OneDimMatrixToVector(tbl.textData);
                if (tbl.numData.IsEmpty == true)
                    NumAttribValues = new NumVector();
                else
                    NumAttribValues = NumMatrix.OneDimMatrixToVector(tbl.numData);
                if (tbl.keyData.IsEmpty == true)
                    KeyFigValues = new KeyVector();
                else
                    KeyFigValues = KeyMatrix.OneDimMatrixToVector(tbl.keyData);
          
        }


        // -----------------------------------------------------------
        // select columns
        // -----------------------------------------------------------

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public MatrixTable SelectColumns(TextVector ColumnNames)
        {
            try
            {
               
                if (ColumnNames == null)
                    throw new Exception("SelectColumns: Error 1.");
                // An empty name list returns a new MatrixTable built with no fields, not a
                // zero-column copy of this table's layout.
                if (ColumnNames.IsEmpty == true)
                    return new MatrixTable();
                // Every requested name must be a column of this table, and none may repeat, before
                // any matrix is sliced.
                if (Vector<string>.IfV2containsV1(ColumnNames, this.ColumnNames) == false)
                    throw new Exception("SelectColumns: Error 2.");
                if (TextVector.IsUnique(ColumnNames) == false)
                    throw new Exception("SelectColumns: Error 3.");
             
                TextVector NumAttributeFields;
                TextVector TextAttributeFields;
                TextVector KeyFigures;
                // Each type is filtered on its own: matching positions are found in that type's
                // name list, then the same positions pick both names and matrix columns.
                GetFieldNames(out TextAttributeFields, out NumAttributeFields, out KeyFigures);
                NumVector ColumnIndices;
                bool AlreadyMissing;

                TextVector TextAttribNames = new TextVector();
                TextVector NumAttribNames = new TextVector();
                TextVector KeyFigureNames = new TextVector();

                TextMatrix TextAttribValues = new TextMatrix();
                NumMatrix NumAttribValues = new NumMatrix();
                KeyMatrix KeyFigValues = new KeyMatrix();

                if (TextAttributeFields.IsEmpty == false)
                {
                    // The positions refer to TextAttributeFields, and textData shares that column
                    // order, so one index set serves both selections below.
                    ColumnIndices = Vector<string>.FindElementsInSet(ColumnNames, TextAttributeFields, out AlreadyMissing);
                    if (ColumnIndices.IsEmpty == false)
                    {
                        // Names and values are selected with the same ColumnIndices, so the new
                        // table's text list and text matrix stay aligned.
                        TextAttribNames = TextVector.SelectElements(TextAttributeFields, ColumnIndices);
                        TextAttribValues = TextMatrix.SelectColumns(this.textData, ColumnIndices);
                    }
                }
                if (NumAttributeFields.IsEmpty == false)
                {
                    ColumnIndices = Vector<string>.FindElementsInSet(ColumnNames, NumAttributeFields, out AlreadyMissing);
                    if (ColumnIndices.IsEmpty == false)
                    {
                        NumAttribNames = TextVector.SelectElements(NumAttributeFields, ColumnIndices);
                        NumAttribValues = NumMatrix.SelectColumns(this.numData, ColumnIndices);
                    }
                }
                if (KeyFigures.IsEmpty == false)
                {
                    ColumnIndices = Vector<string>.FindElementsInSet(ColumnNames, KeyFigures, out AlreadyMissing);
                    if (ColumnIndices.IsEmpty == false)
                    {
                        KeyFigureNames = TextVector.SelectElements(KeyFigures, ColumnIndices);
                        KeyFigValues = KeyMatrix.SelectColumns(this.keyData, ColumnIndices);
                    }
                }

                // The new TableFields take the three filtered name lists and this table's
                // metaData, so field types carry over to the result.
                TableFields tblfields = new TableFields(TextAttribNames, NumAttribNames, KeyFigureNames, metaData);

                // Every row is kept. Only columns are removed, and types with no selected columns
                // get empty matrices.
                return new MatrixTable(tblfields,  TextAttribValues, NumAttribValues, KeyFigValues);
            }
            catch (Exception e)
            {
                throw new Exception("SelectColumns: Error:" + e.Message + ". Error 4.");
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static MatrixTable SelectColumns(MatrixTable tbl, TextVector ColumnNames)
        {
            return tbl.SelectColumns(ColumnNames);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public MatrixTable ExcludeColumns(TextVector ExclColumnNames)
        {
            // With nothing to exclude, the result is whatever CloneTable returns rather than this
            // instance itself.
            if ((ExclColumnNames == null) || (ExclColumnNames.IsEmpty == true))
                return MatrixTable.CloneTable(this);
            // The remaining names go through SelectColumns. Excluding every column gives an empty
            // list and so a new MatrixTable with no fields.
            TextVector ColumnNames = TextVector.SetDifference(this.ColumnNames, ExclColumnNames);
            return (this.SelectColumns(ColumnNames));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static MatrixTable ExcludeColumns(MatrixTable tbl, TextVector ExclColumnNames)
        {
            return (tbl.ExcludeColumns(ExclColumnNames));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static MatrixTable ExcludeColumn(MatrixTable tbl, string ExclColumnName)
        {
          
                if (tbl == null)
                    throw new Exception("ExcludeColumns static method: Error 1.");
                if ((ExclColumnName == null) || (ExclColumnName == ""))
                    throw new Exception("ExcludeColumns static method: Error 2.");
                // The single name is wrapped in a one-element vector and handled by the
                // multi-column path.
                TextVector ExclColumnNames = TextVector.CreateVectorWithElements(new string[] { ExclColumnName });
                return (MatrixTable.ExcludeColumns(tbl, ExclColumnNames));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public MatrixTable ExcludeColumn(string ExclColumnName)
        {
            // The instance form forwards to the static form, which does the null and empty-name
            // checks.
            return (MatrixTable.ExcludeColumn(this, ExclColumnName));
        }

        // -----------------------------------------------------------
        // select rows
        // -----------------------------------------------------------

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public MatrixTable SelectRows(NumVector RowIndices)
        {
            try
            { 
                if (RowIndices == null)
                    throw new Exception("SelectRows: Error 1.");
                // An empty index list keeps the layout: CreateEmptyTable(tableFields) gives the
                // same fields and no rows.
                if (RowIndices.IsEmpty == true)
                    return (MatrixTable.CreateEmptyTable(tableFields));
                // Each index must lie within 0 to RowCount - 1 as checked by NumVector.IsInRange.
                // Duplicate indices are not rejected here.
                if (NumVector.IsInRange(RowIndices, this.RowCount - 1, 0) == false)
                    throw new Exception("SelectRows: Error 2.");

                TextMatrix TextAttribValues = new TextMatrix();
                NumMatrix NumAttribValues = new NumMatrix();
                KeyMatrix KeyFigValues = new KeyMatrix();

                // Only non-empty matrices are sliced, and each uses the same RowIndices, so row k
                // of every result comes from the same source row.
                if (this.textData.IsEmpty == false)
                    TextAttribValues = TextMatrix.SelectRows(this.textData, RowIndices);
                if (this.numData.IsEmpty == false)
                    NumAttribValues = NumMatrix.SelectRows(this.numData, RowIndices);
                if (this.keyData.IsEmpty == false)
                    KeyFigValues = KeyMatrix.SelectRows(this.keyData, RowIndices);

                // Columns do not change, so the original tableFields describe the new matrices as
                // well.
                return new MatrixTable(tableFields, TextAttribValues, NumAttribValues, KeyFigValues);
            }
            catch (Exception e)
            {
                throw new Exception("SelectRows: Error:" + e.Message + ". Error 3.");
            }
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static MatrixTable SelectRows(MatrixTable tbl, NumVector RowIndices)
        {
            // The static form also rejects an empty table. The instance form instead goes on to
            // the range check, which an empty table would fail.
            if ((tbl == null) || (tbl.IsEmpty == true))
                throw new Exception("SelectRows static method: Error 1.");
            
            return tbl.SelectRows(RowIndices);
        } 

        // -----------------------------------------------------------
        // partition
        // -----------------------------------------------------------

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public MatrixTable Partition(TextVector ColumnNames, NumVector RowIndices)
        {
            // Rows are selected first, then columns. An empty RowIndices gives a zero-row table
            // with the full layout, which SelectColumns then narrows.
            MatrixTable tbl = this.SelectRows(RowIndices);
            tbl = tbl.SelectColumns(ColumnNames);
            return tbl;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static MatrixTable PartitionTable(MatrixTable tbl, TextVector ColumnNames, NumVector RowIndices)
        {
           
                // A null or empty table is rejected here before Partition runs.
                if ((tbl == null) || (tbl.IsEmpty == true))
                    throw new Exception("PartitionTable: Error 1.");
                return tbl.Partition(ColumnNames, RowIndices);
            
        }

        // -----------------------------------------------------------
        // single column access
        // -----------------------------------------------------------

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal TextVector ReadTextColumn(string ColumnName)
        {
            
                // Unlike the value getters, the name is not lower-cased here, so it must match the
                // stored text-field name exactly. There is no try block, so exceptions reach the
                // caller unwrapped.
                if (ColumnName == null)
                    throw new Exception("GetColumn_TextAttribute: Error 1.");
                
                TextVector NumAttributeFields;
                TextVector TextAttributeFields;
                TextVector KeyFigures;
                GetFieldNames(out TextAttributeFields, out NumAttributeFields, out KeyFigures);

                if (TextAttributeFields.IsEmpty == true)
                    throw new Exception("GetColumn_TextAttribute: Error 2.");
                int cind;
                bool found;
                cind = Vector<string>.FindElementInSet(ColumnName, TextAttributeFields, out found);
                if (found == false)
                    throw new Exception("GetColumn_TextAttribute: Error 3.");
              
                // The column is copied cell by cell into a new vector of textData.nRows elements.
                TextVector Column = new TextVector(this.textData.nRows);
                for (int k = 0; k < this.textData.nRows; ++k)
                {
                    Column[k] = this.textData[k,cind];
                }
                return (Column);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public TextVector GetColumnTextAttribute(string ColumnName)
        {
            // The public text-column reader forwards to the internal one and keeps its exact-match
            // rule.
            return (ReadTextColumn(ColumnName));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal NumVector ReadNumColumn(string ColumnName)
        {
            
                // Like ReadTextColumn, this uses the name as given, without lower-casing, and
                // searches the numeric list shared by integer and date fields.
                if (ColumnName == null)
                    throw new Exception("GetColumn_NumericAttribute: Error 1.");

                TextVector NumAttributeFields;
                TextVector TextAttributeFields;
                TextVector KeyFigures;
                GetFieldNames(out TextAttributeFields, out NumAttributeFields, out KeyFigures);
                if (NumAttributeFields.IsEmpty == true)
                    throw new Exception("GetColumn_NumericAttribute: Error 2.");
                int cind;
                bool found;
                cind = Vector<string>.FindElementInSet(ColumnName, NumAttributeFields, out found);
                if (found == false)
                    throw new Exception("GetColumn_NumericAttribute: Error 3.");

                // The vector holds one int per numData row, read from the numeric-list position
                // cind.
                NumVector Column = new NumVector(this.numData.nRows);
                for (int k = 0; k < this.numData.nRows; ++k)
                {
                    Column[k] = this.numData[k, cind];
                }
                return (Column);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public NumVector GetColumnNumericAttribute(string ColumnName)
        {
            return (ReadNumColumn(ColumnName));
        }

        /// <summary>
        /// The key figure column reader follows the same pattern: a null check, an exact-name
        /// lookup in the key figure list, then a row-by-row copy.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal KeyVector ReadKeyFigColumn(string ColumnName)
        {
            
                if (ColumnName == null)
                    throw new Exception("GetColumn_KeyFigure: Error 1.");

                TextVector NumAttributeFields;
                TextVector TextAttributeFields;
                TextVector KeyFigures;
                GetFieldNames(out TextAttributeFields, out NumAttributeFields, out KeyFigures);
                if (KeyFigures.IsEmpty == true)
                    throw new Exception("GetColumn_KeyFigure: Error 2.");
                int cind;
                bool found;
                cind = Vector<string>.FindElementInSet(ColumnName, KeyFigures, out found);
                if (found == false)
                    throw new Exception("GetColumn_KeyFigure: Error 3.");

                // The result has keyData.nRows doubles, taken in row order from column cind.
                KeyVector Column = new KeyVector(this.keyData.nRows);
                for (int k = 0; k < this.keyData.nRows; ++k)
                {
                    Column[k] = this.keyData[k, cind];
                }
                return (Column);

        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public KeyVector GetColumnKeyFigure(string ColumnName)
        {
            // The public form forwards to ReadKeyFigColumn without extra checks.
            return (ReadKeyFigColumn(ColumnName));
        }



    } // end of class defn
} // end of namespace
