/*
 * Stores a table as three groups of column names (text attributes, numeric attributes and key
 * figures) with one value matrix per group, plus a MetaData object that gives each field its type.
 * Every constructor ends in the core constructor, which takes the names and matrices, checks that
 * each matrix has one column per field of its group, and checks that all groups agree on the row
 * count; the element constructors then fill the matrices from a flat list given row by row. The
 * static Create methods wrap these constructors and prefix their error messages. Column positions
 * run text fields first, then numeric, then key figures, and RowCount, the integer indexer, the
 * text output and the field comparisons all read through that grouping. IsEqual requires both
 * tables to refer to the same MetaData object.
 */
using System;
using System.Text;
using System.Data;

// class for storing a matrix of attribute and key figure values
// for a given set of attribute and key figure fields
namespace SyleNor
{
    public sealed partial class MatrixTable
    {
        /// <summary>
        /// Starts with no fields, no rows and its own new MetaData, so IsEmpty is true and RowCount
        /// is 0.
        /// </summary>
        public MatrixTable()
        {
            textAttributeFields = new TextVector();
            numAttributeFields = new TextVector();
            keyFigureFields = new TextVector();
            textData = new TextMatrix();
            numData = new NumMatrix();
            keyData = new KeyMatrix();
            metaStore = new MetaData();
            
            ProtosHelp.TrackUsage(true, false);
        }

        /// <summary>
        /// Gives a table with the fields of TFields and no rows. The core constructor builds and
        /// validates it with empty matrices, and CopyFrom then adopts all of its members, replacing
        /// the empty ones set just above, including the MetaData.
        /// </summary>
        public MatrixTable(TableFields TFields)
        {
            textAttributeFields = new TextVector();
            numAttributeFields = new TextVector();
            keyFigureFields = new TextVector();
            textData = new TextMatrix();
            numData = new NumMatrix();
            keyData = new KeyMatrix();
            metaStore = new MetaData();

            ProtosHelp.TrackUsage(true, false);

            try
            {
                MatrixTable TempTable = new MatrixTable(TFields, new TextMatrix(), new NumMatrix(), new KeyMatrix());
                this.CopyFrom(TempTable);
            }
            catch (Exception ex)
            {
                // Failures from the core constructor, such as a null TFields, are rethrown with
                // this constructor's name prefixed to the message.
                throw new Exception("MatrixTable(TableFields TFields) failed. Error Message:" + ex.Message);
            }
        }

        /// <summary>
        /// Copies tbl. The copy has its own field names and matrices and shares only the MetaData
        /// object with tbl.
        /// </summary>
        public MatrixTable(MatrixTable tbl)
            : this()
        {
            // The chained default constructor has already run; CopyFrom then overwrites every
            // member, so the result reflects only tbl.
            if (tbl == null)
                throw new Exception("MatrixTable(MatrixTable tbl) failed. The table to copy is not defined.");
            // The core constructor copies the field names and the matrices.
            this.CopyFrom(new MatrixTable(tbl.tableFields, tbl.textData, tbl.numData, tbl.keyData));
        }

        /// <summary>
        /// The core constructor: the table takes copies of the field names and of the matrices,
        /// and the MetaData of TFields. A non-empty matrix needs one column per field of its group,
        /// and every group with fields needs the same number of rows; an empty matrix means no
        /// rows.
        /// </summary>
        public MatrixTable(TableFields TFields, TextMatrix TextAttribValues, NumMatrix NumAttribValues,
            KeyMatrix KeyFigValues)
        {
            ProtosHelp.TrackUsage(true, false);
            // A null TFields stops construction before any member is set.
            if (TFields == null)
                throw new Exception("MatrixTable: TableFields are not defined.");

            // The order of each field vector fixes the column order of the matching matrix.
            textAttributeFields = new TextVector(TFields.TextAttributes);
            numAttributeFields = new TextVector(TFields.NumAttributes);
            keyFigureFields = new TextVector(TFields.KeyFigures);
            // The matrix copies turn a null or element-less matrix into an empty 0x0 one.
            textData = new TextMatrix(TextAttribValues);
            numData = new NumMatrix(NumAttribValues);
            keyData = new KeyMatrix(KeyFigValues);
            // The table refers to whatever MetaData TFields.metaData returns, and IsEqual compares
            // tables by that reference.
            metaStore = TFields.metaData;

            // For example, with two text fields a 4x3 text matrix fails here, while an empty text
            // matrix passes and counts as zero rows.
            if ((!textData.IsEmpty && textData.nCols != textAttributeFields.nLength) ||
                (!numData.IsEmpty && numData.nCols != numAttributeFields.nLength) ||
                (!keyData.IsEmpty && keyData.nCols != keyFigureFields.nLength))
                throw new DimensionMismatchException();
            // RowCount takes its value from the first non-empty matrix, checked text, then
            // numeric, then key figure, and every group that has fields must match it. For
            // example, a 4-row text matrix with key figure fields but an empty key matrix fails,
            // because 0 differs from 4.
            int nRows = this.RowCount;
            if ((!textAttributeFields.IsEmpty && textData.nRows != nRows) ||
                (!numAttributeFields.IsEmpty && numData.nRows != nRows) ||
                (!keyFigureFields.IsEmpty && keyData.nRows != nRows))
                throw new DimensionMismatchException();
        }

        /// <summary>
        /// ColumnNames are sorted into text, numeric and key figure fields by their type in md,
        /// keeping their order within each group; each matrix holds the columns of its group in
        /// that order.
        /// </summary>
        public MatrixTable(MetaData md, TextVector ColumnNames, TextMatrix TextAttribValues,
            NumMatrix NumAttribValues, KeyMatrix KeyFigValues)
            : this(new TableFields(ColumnNames, md, true), TextAttribValues, NumAttribValues, KeyFigValues)
        {
        }

        /// <summary>
        /// TableElements hold the table row by row, each row in the order of TFields.ColumnNames: a
        /// string for a text attribute, an int for an integer or date attribute, a double for a key
        /// figure. No elements give a table with no rows.
        /// </summary>
        public MatrixTable(TableFields TFields, params object[] TableElements)
            : this(TFields, new TextMatrix(), new NumMatrix(), new KeyMatrix())
        {
            // ColumnNames here is the property, built from the three field groups, so it gives the
            // order in which each row's elements are read.
            FillFromElements(this.ColumnNames, TableElements);
        }

        /// <summary>
        /// As MatrixTable(TableFields, params object[]), with each row of TableElements in the order
        /// of ColumnNames.
        /// </summary>
        public MatrixTable(MetaData md, TextVector ColumnNames, params object[] TableElements)
            : this(new TableFields(ColumnNames, md, true), new TextMatrix(), new NumMatrix(), new KeyMatrix())
        {
            // ColumnNames here is the parameter, not the property, so elements are read in the
            // caller's order even where the groups are interleaved. For example, with the columns
            // region (text), sales (key figure) and year (integer), the elements "N", 1.5, 2020,
            // "S", 2.0, 2021 give two rows, and sales is read from positions 1 and 4.
            FillFromElements(ColumnNames, TableElements);
        }

        /// <summary>
        /// Fills the matrices from elements given row by row, each row in the order of
        /// ElementOrder, which lists every column once.
        /// </summary>
        private void FillFromElements(TextVector ElementOrder, object[] TableElements)
        {
            // With no elements, the empty matrices set by the core constructor remain, so the
            // table keeps its fields and has no rows.
            if (TableElements == null || TableElements.Length == 0)
                return;
            int nCols = ElementOrder.nLength;
            // Elements given with no columns, or a count that the column count does not divide,
            // cannot form whole rows. For example, 7 elements over 3 columns fail, while 6
            // elements give 2 rows.
            if (nCols == 0 || TableElements.Length % nCols != 0)
                throw new DimensionMismatchException();
            int nRows = TableElements.Length / nCols;

            // Each matrix is sized by its own group's field count, not by nCols, because it holds
            // only that group's columns.
            TextMatrix tm = new TextMatrix(nRows, textAttributeFields.nLength);
            NumMatrix nm = new NumMatrix(nRows, numAttributeFields.nLength);
            KeyMatrix km = new KeyMatrix(nRows, keyFigureFields.nLength);
            for (int c = 0; c < nCols; c++)
            {
                // The name is lower-cased before it is looked up in the three field groups.
                string FName = ElementOrder[c].ToLower();
                bool Found;
                int TextCol = Vector<string>.FindElementInSet(FName, textAttributeFields, out Found);
                bool IsText = Found;
                int NumCol = Vector<string>.FindElementInSet(FName, numAttributeFields, out Found);
                bool IsNum = Found;
                // A column found in neither the text group nor the numeric group is written to the
                // key figure matrix.
                int KeyCol = Vector<string>.FindElementInSet(FName, keyFigureFields, out Found);
                object o = null;
                try
                {
                    // Unboxing needs exactly the field's type, as in SetFieldValue.
                    for (int r = 0; r < nRows; r++)
                    {
                        // Row r, column c sits at r * nCols + c; with 3 columns, row 1, column 2
                        // is element 5.
                        o = TableElements[r * nCols + c];
                        if (IsText)
                            tm[r, TextCol] = (string)o;
                        else if (IsNum)
                            nm[r, NumCol] = (int)o;
                        else
                            km[r, KeyCol] = (double)o;
                    }
                }
                catch (Exception)
                {
                    // A failed cast is reported with the element, its runtime type and the field
                    // name. A null element fails only for numeric and key figure fields, because
                    // casting null to string succeeds.
                    throw new Exception("Element " + (o == null ? "null" : o + ", " + o.GetType()) +
                        " does not have the type of field " + FName + ".");
                }
            }

            // Only groups that have fields receive the new matrices; the others keep the empty
            // ones from the constructor, which RowCount skips.
            if (!textAttributeFields.IsEmpty)
                textData = tm;
            if (!numAttributeFields.IsEmpty)
                numData = nm;
            if (!keyFigureFields.IsEmpty)
                keyData = km;
        }

        /// <summary>
        /// Callers pass a table built only for this call and then drop it, so afterwards the shared
        /// members belong to this table alone.
        /// </summary>
        internal void CopyFrom(MatrixTable source)
        {
            // Each member is assigned directly and no new vectors or matrices are created, so this
            // table and source end up referring to the same members.
            textAttributeFields = source.textAttributeFields;
            numAttributeFields = source.numAttributeFields;
            keyFigureFields = source.keyFigureFields;
            textData = source.textData;
            numData = source.numData;
            keyData = source.keyData;
            // metaData returns the source's MetaData reference itself, so both tables end up on
            // the same object.
            metaStore = source.metaData;
        }

        /// <summary>
        /// Builds through the core constructor, so its column and row checks apply; any failure is
        /// rethrown with this method's name prefixed to the original message.
        /// </summary>
        public static MatrixTable CreateTableWithMatrices_A(TableFields TblFields, TextMatrix TextAttribValues,
            NumMatrix NumAttribValues, KeyMatrix KeyFigValues)
        {
            //-------------
            //PreConditions: 
            //1) # of rows and columns need to be the same for TextAttribValues, NumAttribValues and KeyFigValues
            //2) Blank matrices MUST be referenced as NULL
            //-------------
            try
            {
                MatrixTable NewTable = new MatrixTable(TblFields, TextAttribValues, NumAttribValues, KeyFigValues);
                return NewTable;
            }
            catch (Exception ex)
            {
                throw new Exception("CreateTableWithMatrices_A method failed. Error message:" + ex.Message);
            }
        }

        //----
        //Convert all TextAttribValues, NumAttribValues, and KeyFigValues from arrays to the corresponding Matrix classes.
        //----
        public static MatrixTable CreateTableWithMatrices_A(TableFields TblFields, string[,] TextAttribValues,
            int[,] NumAttribValues, double[,] KeyFigValues)
        {
            try
            {
                // Each array is wrapped in its matrix class before the core constructor checks the
                // dimensions.
                MatrixTable NewTable = new MatrixTable(TblFields, new TextMatrix(TextAttribValues),
                    new NumMatrix(NumAttribValues), new KeyMatrix(KeyFigValues));
                return NewTable;
            }
            catch (Exception ex)
            {
                throw new Exception("CreateTableWithMatrices_A method failed. Error message:" + ex.Message);
            }
        }

        /// <summary>
        /// The MetaData constructor sorts ColumnNames into groups by their type in md, and the core
        /// constructor then checks the matrices against those groups. The columns of each matrix
        /// must therefore follow the order in which that group's names appear in ColumnNames.
        /// </summary>
        public static MatrixTable CreateTableWithMatrices_B(MetaData md,
            TextVector ColumnNames, TextMatrix TextAttribValues,
            NumMatrix NumAttribValues, KeyMatrix KeyFigValues)
        {
            //-------------
            //PreConditions: 
            //1) md must have necessary field-name/field-type information.
            //2) # of rows and columns need to be the same for TextAttribValues, NumAttribValues and KeyFigValues
            //3) Blank matrices MUST be referenced as NULL
            //-------------
            try
            {
                MatrixTable NewTable = new MatrixTable(md, ColumnNames, TextAttribValues, NumAttribValues, KeyFigValues);
                return NewTable;
            }
            catch (Exception ex)
            {
                throw new Exception("CreateTableWithMatrices_B method failed. Error message:" + ex.Message);
            }
        }

        //----
        //Convert all inputs from arrays to the corresponding vector and matrix  classes.
        //----
        public static MatrixTable CreateTableWithMatrices_B(MetaData md,
            string[] ColumnNames, string[,] TextAttribValues,
            int[,] NumAttribValues, double[,] KeyFigValues)
        {
            try
            {
                // Names and values are wrapped in vector and matrix classes, then take the same
                // path as the overload above.
                MatrixTable NewTable = new MatrixTable(md, new TextVector(ColumnNames), new TextMatrix(TextAttribValues),
                    new NumMatrix(NumAttribValues), new KeyMatrix(KeyFigValues));
                return NewTable;
            }
            catch (Exception ex)
            {
                throw new Exception("CreateTableWithMatrices_B method failed. Error message:" + ex.Message);
            }
        }

        //----
        //attribute/ key figure fields and associated values are provided as arrays or vectors or matrices of corresponding data-types
        //----
        public static MatrixTable CreateTableWithMatrices_C(MetaData md,
            TextVector TextAttributes, TextVector IntegerAttributes,
            TextVector DateAttributes, TextVector KeyFigures, TextMatrix TextAttribVal,
            NumMatrix IntegerAttribVal, NumMatrix DateAttribVal, KeyMatrix KeyFigVal)
        {
            //-------------
            //PreConditions: 
            //1) # of fields/ columns match the number of values provided
            //2) # of rows and columns need to be the same for all non-blank matrices
            //3) Blank matrices MUST be referenced as NULL or ommitted
            //-------------
            try
            {
                // A null md is replaced by a new MetaData. Each such call therefore creates its
                // own MetaData, and IsEqual reports two tables built this way as unequal.
                if (md == null)
                {
                    md = new MetaData();

                }
                int i;
                // Each name is registered in md with the type of the list it comes in; a null list
                // is skipped.
                if (TextAttributes != null)
                    for (i = 0; i < TextAttributes.nLength; i++)
                        md.AddFieldIfNew(TextAttributes[i], FieldType.TextAttribute);
                if (IntegerAttributes != null)
                    for (i = 0; i < IntegerAttributes.nLength; i++)
                        md.AddFieldIfNew(IntegerAttributes[i], FieldType.IntegerAttribute);
                if (DateAttributes != null)
                    for (i = 0; i < DateAttributes.nLength; i++)
                        md.AddFieldIfNew(DateAttributes[i], FieldType.DateAttribute);
                if (KeyFigures != null)
                    for (i = 0; i < KeyFigures.nLength; i++)
                        md.AddFieldIfNew(KeyFigures[i], FieldType.KeyFigure);

                // Columns are listed text, integer, date, key figure. The integer and date
                // matrices are joined side by side with the integer columns first, so once the
                // constructor groups integer and date names together in list order, the numeric
                // matrix's columns line up with them. For example, integer field qty and date
                // field day give a numeric matrix with qty in column 0 and day in column 1.
                TextVector ColumnNames = TextVector.AppendVectors(TextAttributes,
                  IntegerAttributes, DateAttributes, KeyFigures);
                NumMatrix NumAttribValues = NumMatrix.AppendMatrix(IntegerAttribVal,
                  DateAttribVal, MatrixAlignment.nHorizontal);

                // The joined names and matrices are wrapped again before the constructor call.
                MatrixTable NewTable = new MatrixTable(md,
                  new TextVector(ColumnNames), new TextMatrix(TextAttribVal),
                  new NumMatrix(NumAttribValues), new KeyMatrix(KeyFigVal));
                return NewTable;
            }
            catch (Exception ex)
            {
                throw new Exception("CreateTableWithMatrices_C method failed. Error message:" + ex.Message);
            }
        }

        //----
        //Convert all inputs from arrays to the corresponding vector and matrix classes.
        //----
        public static MatrixTable CreateTableWithMatrices_C(MetaData md,
            string[] TextAttributes, string[] IntegerAttributes,
            string[] DateAttributes, string[] KeyFigures, string[,] TextAttribVal,
            int[,] IntegerAttribVal, int[,] DateAttribVal, double[,] KeyFigVal)
        {
            try
            {
                // The arrays are wrapped and passed to the vector overload. That overload already
                // prefixes its errors with this method's name, so failures from it arrive with the
                // prefix twice.
                MatrixTable NewTable = CreateTableWithMatrices_C(md,
                    new TextVector(TextAttributes), new TextVector(IntegerAttributes),
                  new TextVector(DateAttributes), new TextVector(KeyFigures),
                  new TextMatrix(TextAttribVal), new NumMatrix(IntegerAttribVal),
                  new NumMatrix(DateAttribVal), new KeyMatrix(KeyFigVal));
                return NewTable;
            }
            catch (Exception ex)
            {
                throw new Exception("CreateTableWithMatrices_C method failed. Error message:" + ex.Message);
            }
        }

        /// <summary>
        /// The result has the fields of TFields and no rows.
        /// </summary>
        public static MatrixTable CreateEmptyTable(TableFields TFields)
        {
            return new MatrixTable(TFields);
        }

        /// <summary>
        /// Uses the copy constructor; a null tbl fails there and is rethrown with this method's
        /// name.
        /// </summary>
        public static MatrixTable CloneTable(MatrixTable tbl)
        {
            try
            {
                return new MatrixTable(tbl);
            }
            catch (Exception ex)
            {
                throw new Exception("CloneTable method failed. Error message:" + ex.Message);
            }
        }

        public static MatrixTable CreateTableWithElements_A(TableFields TFields,
           params object[] TableElements)
        {
            try
            {
                // Elements are read row by row in the order of the table's ColumnNames; type and
                // count errors are rethrown with this method's name.
                MatrixTable NewTable = new MatrixTable(TFields, TableElements);
                return NewTable;
            }
            catch (Exception ex)
            {
                throw new Exception("CreateTableWithElements_A method failed. Error message:" + ex.Message);
            }
        }

        public static MatrixTable CreateTableWithElements_B(MetaData md, TextVector ColumnNames,
           params object[] TableElements)
        {
            try
            {
                // Elements follow the order of the caller's ColumnNames, not the grouped order.
                MatrixTable NewTable = new MatrixTable(md, ColumnNames, TableElements);
                return NewTable;
            }
            catch (Exception ex)
            {
                throw new Exception("CreateTableWithElements_B method failed. Error message:" + ex.Message);
            }
        }

        // field at [a,b] returns it object equivalent
        public object this[string FieldName, int RowInd]
        {
            get { return GetFieldValue(FieldName, RowInd); }
            // Writes go through SetFieldValue, whose unboxing needs exactly the field's type.
            set { SetFieldValue(FieldName, RowInd, value); }
        }

        // field at 0-based position [a,b] 
        public object this[int FieldInd, int RowInd]
        {
            get
            {
                // FieldInd counts columns in ColumnNames order: text fields, then numeric, then
                // key figures. For example, with two text fields, one numeric and one key figure,
                // index 2 is the numeric field and index 4 throws.
                if (FieldInd < 0)
                    throw new Exception("Invalid field Index");
                else if (FieldInd >= this.ColumnCount)
                    throw new Exception("Invalid field index. Index exceeds " +
                        "existing number of columns in the table.");
                string FName = ColumnNames[FieldInd];
                return GetFieldValue(FName, RowInd);
            }
            set
            {
                // The same index rules as the getter apply; the value is then stored by field
                // name.
                if (FieldInd < 0)
                    throw new Exception("Invalid field Index");
                else if (FieldInd >= this.ColumnCount)
                    throw new Exception("Invalid field index. Index exceeds " +
                        "existing number of columns in the table.");
                string FName = ColumnNames[FieldInd];
                SetFieldValue(FName, RowInd, value);
            }
        }

        public bool IsEmpty
        {
            get
            {
                // True only when no group has any fields; a table with fields but no rows is not
                // empty.
                if (this.TextAttributeFields.IsEmpty && this.NumAttributeFields.IsEmpty &&
                    this.KeyFigureFields.IsEmpty)
                    return true;
                else
                    return false;
            }
        }

        public TextVector ColumnNames
        {
            // Built anew on each read by appending the three groups, which fixes the positions
            // used by the integer indexer.
            get { return TextVector.AppendVectors(textAttributeFields, numAttributeFields, keyFigureFields); }
        }

        public string[] ColumnNames_arr
        {
            get
            {
                // Returns an empty array rather than null when there are no columns; each mention
                // of ColumnNames here builds the vector again.
                if ((ColumnNames == null) || ColumnNames.IsEmpty)
                    return new string[0];
                else
                    return ColumnNames.toArray;
            }
        }

        public TextVector TextAttributeFields
        {
            get { return textAttributeFields; }
        }

        public string[] TextAttributeFields_arr
        {
            get
            {
                // Returns an empty array rather than null when there are no text fields; the other
                // field-name arrays below follow the same rule.
                if ((TextAttributeFields == null) || TextAttributeFields.IsEmpty
                    )
                    return new string[0];
                else
                    return TextAttributeFields.toArray;
            }

        }

        public TextVector NumAttributeFields
        {
            get { return numAttributeFields; }
        }

        public string[] NumAttributeFields_arr
        {
            get
            {
                if ((NumAttributeFields == null) || NumAttributeFields.IsEmpty)
                    return new string[0];
                else
                    return NumAttributeFields.toArray;
            }
        }

        public TextVector KeyFigureFields
        {
            get { return keyFigureFields; }
        }

        public string[] KeyFigureFields_arr
        {
            get
            {
                if ((KeyFigureFields == null) || KeyFigureFields.IsEmpty)
                    return new string[0];
                else
                    return KeyFigureFields.toArray;
            }
        }

        public TextMatrix TextAttribValues
        {
            get { return textData; }
        }

        public string[,] TextAttribValues_arr
        {
            get
            {
                // Returns a 0x0 array when the text matrix is empty; the numeric and key figure
                // arrays follow the same rule.
                if ((TextAttribValues == null) || TextAttribValues.IsEmpty)
                    return new String[0, 0];
                else
                    return TextAttribValues.toArray;
            }
        }

        public NumMatrix NumAttribValues
        {
            get { return numData; }
        }

        public int[,] NumAttribValues_arr
        {
            get
            {
                if ((NumAttribValues == null) || NumAttribValues.IsEmpty)
                    return new int[0, 0];
                else
                    return NumAttribValues.toArray;
            }
        }

        public KeyMatrix KeyFigValues
        {
            get { return keyData; }
        }

        public double[,] KeyFigValues_arr
        {
            get
            {
                if ((KeyFigValues == null) || KeyFigValues.IsEmpty)
                    return new double[0, 0];
                else
                    return KeyFigValues.toArray;
            }
        }

        public int ColumnCount
        {
            get
            {
                // Counts the same appended names as ColumnNames, and returns 0 when no group has
                // fields.
                TextVector ColNames = TextVector.AppendVectors(textAttributeFields, numAttributeFields, keyFigureFields);
                if ((ColNames == null) || ColNames.IsEmpty)
                    return 0;
                else
                    return ColNames.nLength;
            }
        }

        public int RowCount
        {
            get
            {
                // For example, with no text fields and a 5x2 numeric matrix, the count is 5.
                if ((textData != null) && (!textData.IsEmpty))
                    return textData.nRows;
                else if ((numData != null) && (!numData.IsEmpty))
                    return numData.nRows;
                else if ((keyData != null) && (!keyData.IsEmpty))
                    return keyData.nRows;
                else
                    return 0;
            }
        }

        public TableFields tableFields
        {
            // A new TableFields is built on each read from the current field groups and the
            // table's MetaData. The copy constructor passes it to the core constructor.
            get { return new TableFields(textAttributeFields, numAttributeFields, keyFigureFields, metaStore); }
        }

        public MetaData metaData
        {
            get { return metaStore; }
        }

        public bool IsUniqueAttributeRows
        {
            get
            {
                // Rows are compared only on the text and numeric attribute columns, and key
                // figures are ignored. The property throws for a table with no fields or no rows,
                // and for a table that has only key figures.
                if (IsEmpty || (RowCount == 0))
                    throw new Exception(
                        "Function not defined for empty tables or tables with no rows");
                TextVector Attribs, Date, KeyFig;
                // The group named Date here holds every numeric attribute field, integer as well
                // as date.
                GetFieldNames(out Attribs, out Date, out KeyFig);
                if (Attribs.IsEmpty && Date.IsEmpty)
                    // can not compare 
                    throw new Exception(
                        "Function not defined, no attribute fields are present.");

                TextVector FieldsToSelect = TextVector.Append(Attribs, Date);
                // The attribute columns are first selected into a separate table, whose rows are
                // then compared.
                MatrixTable AttribTable = SelectColumns(FieldsToSelect);
                // Each pair with k < i is checked once, so n rows take n(n-1)/2 comparisons; with
                // 3 rows the pairs are (0,1), (0,2) and (1,2). The first identical pair returns
                // false.
                for (int k = 0; k < AttribTable.RowCount; k++)
                {
                    TableRow row1 = AttribTable.GetTableRow(k);
                    for (int i = k + 1; i < AttribTable.RowCount; i++)
                    {
                        TableRow TRow = AttribTable.GetTableRow(i);
                        if (row1.HasIdenticalContent(TRow, false))
                            return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Renders the table as plain text: a header of column names, a rule of dashes, then one
        /// line per row with values in the grouped column order, each followed by a space.
        /// </summary>
        internal string TextTableVerticalStructuredTextToText()
        {
            // Key figures are printed rounded to 2 decimal places.
            int ResultRounding = 2;

            // A table with fields but no rows still prints the header and the rule.
            if (this.IsEmpty)
                return "EMPTY TABLE";

            StringBuilder sb = new StringBuilder();
            TextVector Cols = this.ColumnNames;
            for (int i = 0; i < this.ColumnCount; i++)
            {
                sb.Append(Cols[i] + " ");
            }
            sb.AppendLine();

            // The rule is as long as the header text so far, line break included, plus one dash
            // per column. For example, columns a and bb give the 5-character header "a bb "; with
            // a one-character line break and 2 columns, the rule has 8 dashes.
            int Total = sb.ToString().Length + this.ColumnCount;
            for (int i = 0; i < Total; i++)
            {
                sb.Append("-");
            }
            sb.AppendLine();

            for (int i = 0; i < this.RowCount; i++)
            {
                TableRow row = this.GetTableRow(i);
                for (int j = 0; j < this.TextAttributeFields.nLength; j++)
                    sb.Append(row.ReadTextValue(this.TextAttributeFields[j]) + " ");

                FieldType ft;
                for (int j = 0; j < this.NumAttributeFields.nLength; j++)
                {
                    // A numeric field's type comes from metaData. Integers print as numbers, dates
                    // go through DateFunctions.NumberToDateString, and any other type stops the
                    // output with an exception.
                    ft = this.metaData.GetFieldType(this.NumAttributeFields[j]);
                    switch (ft)
                    {
                        case FieldType.IntegerAttribute:
                            sb.Append(row.ReadNumValue(this.NumAttributeFields[j]) + " ");
                            break;
                        case FieldType.DateAttribute:
                            sb.Append(DateFunctions.NumberToDateString(
                                row.ReadNumValue(this.NumAttributeFields[j]))
                                + " ");
                            break;
                        default:
                            throw new Exception("Invalid Data Type Found");
                    }
                }

                for (int j = 0; j < this.KeyFigureFields.nLength; j++)
                    sb.Append(Math.Round(row.ReadKeyFigure(this.KeyFigureFields[j])
                        , ResultRounding) + " ");

                sb.AppendLine();
            }

            return sb.ToString();
        }

        public override string ToString()
        {
            // String conversion of a table with no fields therefore gives EMPTY TABLE.
            return this.TextTableVerticalStructuredTextToText();
        }

        public MatrixTable Clone()
        {
            try
            {
                // Same as CloneTable, with its own error prefix.
                MatrixTable Result = new MatrixTable(this);
                return Result;
            }
            catch (Exception ex)
            {
                throw new Exception("Clone operation failed Error message:" + ex.Message);
            }
        }

        public bool IsEqual(MatrixTable tbl2, double KeyFigTolerance = 1e-06, bool IgnoreFieldOrder = true, bool IgnoreRowOrder = true)
        {
            MatrixTable tprimary = this;
            MatrixTable tsecondary = tbl2;
            try
            {
                // The checks run in order from cheapest to dearest: reference, null, MetaData
                // object, emptiness, fields, row count, and only then row contents.
                if (ReferenceEquals(tprimary, tsecondary))
                    return true;
                if (tsecondary == null)
                    return false;
                // Tables on different MetaData objects are unequal even if their contents match.
                if (!ReferenceEquals(tprimary.metaData, tsecondary.metaData))
                    return false;
                if (tprimary.IsEmpty && tsecondary.IsEmpty)
                    return true;
                else if (tprimary.IsEmpty || tsecondary.IsEmpty)
                    return false;

                // Fields must match group by group; with IgnoreFieldOrder, only the order within
                // each group may differ.
                if (!tprimary.HaveSameFields(tsecondary, IgnoreFieldOrder))
                    return false;
                if (tprimary.RowCount != tsecondary.RowCount)
                    return false;
                // Both tables are put into row order by SortRows, on every column of the first table,
                // so that rows can be matched by index; the results replace the local references.
                if (IgnoreRowOrder)
                {
                    // The sort key lists every column of the first table, joined by commas; once
                    // the fields match, the second table has all of them.
                    string AllColumns = String.Join(",", tprimary.ColumnNames.toArray);
                    tprimary = tprimary.SortRows(AllColumns);
                    tsecondary = tsecondary.SortRows(AllColumns);
                }
                for (int i = 0; i < tprimary.RowCount; i++)
                {
                    TableRow t1 = tprimary.GetTableRow(i);
                    TableRow t2 = tsecondary.GetTableRow(i);
                    // Rows at the same index are compared, with KeyFigTolerance passed on to
                    // TableRow.IsEqual.
                    if (!t1.IsEqual(t2, KeyFigTolerance))
                        return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any exception, including one from sorting, is rethrown with this method's name
                // prefixed.
                throw new Exception("MatrixTable.IsEqual function failed. Error message:" + ex.Message);
            }
        }

        public void GetFieldNames(out TextVector AttribFields, out TextVector DateFields,
            out TextVector KeyFigFields)
        {
            // Returns new vectors built from the three groups; DateFields receives every numeric
            // attribute field, integer as well as date.
            AttribFields = new TextVector(TextAttributeFields);
            DateFields = new TextVector(NumAttributeFields);
            KeyFigFields = new TextVector(KeyFigureFields);
            return;
        }

        public FieldType GetFieldType(string FieldName)
        {
            // A null or empty name throws, while a name that is not among the columns returns
            // Undefined. Text and key figure fields take their type from their group, and numeric
            // fields ask metaData whether they are integer or date.
            if ((FieldName == null) || (FieldName == ""))
                throw new Exception("Invalid input field name");

            bool Found;
            Vector<string>.FindElementInSet(FieldName, this.ColumnNames, out Found);
            if (!Found)
                return FieldType.Undefined;

            TextVector Attribs, Dates, KeyFigs;
            this.GetFieldNames(out Attribs, out Dates, out KeyFigs);

            if (!Attribs.IsEmpty)
            {
                Vector<string>.FindElementInSet(FieldName, Attribs, out Found);
                if (Found)
                    return FieldType.TextAttribute;
            }

            if (!Dates.IsEmpty)
            {
                Vector<string>.FindElementInSet(FieldName, Dates, out Found);
                if (Found)
                    return this.metaData.GetFieldType(FieldName);
            }

            if (!KeyFigs.IsEmpty)
            {
                Vector<string>.FindElementInSet(FieldName, KeyFigs, out Found);
                if (Found)
                    return FieldType.KeyFigure;
            }

            return FieldType.Undefined;
    }

        internal bool HaveSameFields(MatrixTable other, bool IgnoreFieldOrder = true)
        {
            // Two tables with no fields match. Otherwise the column counts must agree, and each
            // group must hold the same names, so a name in the text group of one table and the
            // numeric group of the other gives false.
            if (this.IsEmpty && other.IsEmpty)
                return true;

            if (this.ColumnNames.nLength != other.ColumnNames.nLength)
                return false;
            TextVector Attrib1, Date1, KeyFig1;
            this.GetFieldNames(out Attrib1, out Date1, out KeyFig1);

            TextVector Attrib2, Date2, KeyFig2;
            other.GetFieldNames(out Attrib2, out Date2, out KeyFig2);

            if (Vector<string>.IsEqual(Attrib1, Attrib2, IgnoreFieldOrder) && Vector<string>.IsEqual(Date1, Date2, IgnoreFieldOrder)
                && Vector<string>.IsEqual(KeyFig1, KeyFig2, IgnoreFieldOrder))
                return true;
            else
                return false;
        }

        public static bool IfIdenticalFields(MatrixTable tbl1, MatrixTable tbl2, bool IgnoreFieldOrder = true)
        {
            // Calling the instance method on a null tbl1 throws NullReferenceException.
            return tbl1.HaveSameFields(tbl2, IgnoreFieldOrder);
        }

        internal bool HaveSameFieldsAsRow(TableRow row, bool IgnoreFieldOrder = true)
        {
            // Same rule as HaveSameFields, with the row's column groups in place of a second
            // table's.
            if (this.IsEmpty && row.IsEmpty)
                return true;

            if (this.ColumnNames.nLength != row.ColumnNames.nLength)
                return false;
            TextVector Attrib1, Date1, KeyFig1;
            this.GetFieldNames(out Attrib1, out Date1, out KeyFig1);

            TextVector Attrib2, Date2, KeyFig2;
            row.GetColumnGroups(out Attrib2, out Date2, out KeyFig2);

            if (Vector<string>.IsEqual(Attrib1, Attrib2, IgnoreFieldOrder) && Vector<string>.IsEqual(Date1, Date2, IgnoreFieldOrder)
                && Vector<string>.IsEqual(KeyFig1, KeyFig2, IgnoreFieldOrder))
                return true;
            else
                return false;
        }

        public static bool IfIdenticalFields(MatrixTable tbl, TableRow trow, bool IgnoreFieldOrder = true)
        {
            return tbl.HaveSameFieldsAsRow(trow, IgnoreFieldOrder);
        }

        internal bool HasField(string FieldName)
        {
            // Because this goes through GetFieldType, a null or empty name throws rather than
            // returning false.
            if (this.GetFieldType(FieldName) == FieldType.Undefined)
                return false;
            else
                return true;
        }

        public static bool IfFieldExistsInTable(MatrixTable tbl, string FieldName)
        {
            return tbl.HasField(FieldName);
        }

        public object GetFieldValue(string FieldName, int RowInd)
        {
            if ((FieldName == null) || (FieldName == ""))
                throw new Exception("Invalid function parameter");
            if (IsEmpty)
                throw new Exception("GetFieldValue function failed. Table is empty.");

            // The name is lower-cased before the MetaData lookup and the read.
            FieldName = FieldName.ToLower();
            MetaData MD = this.metaData;
            // Existence is checked against metaData rather than against this table's column
            // groups.
            if (!MD.IfFieldExists(FieldName))
                throw new Exception("GetFieldValue function failed. Field name :" +
                    FieldName + " is not valid.");

            // Valid rows run from 0 to RowCount - 1; with 3 rows, index 3 throws.
            if ((RowInd < 0) || (RowInd > (this.RowCount - 1)))
                throw new Exception("GetFieldValue function failed. Valid range for RowInd is [0," +
                    (this.RowCount - 1) + "] and RowInd is specified as :" + RowInd);

            object o = null;
            FieldType ft = MD.GetFieldType(FieldName);
            // Integer and date fields are both read from the numeric matrix. A type outside the
            // four cases leaves o null, and null is returned.
            switch (ft)
            {
                case FieldType.TextAttribute:
                    o = GetTextAttribValue(FieldName, RowInd);
                    break;
                case FieldType.IntegerAttribute:
                    o = GetNumAttribValue(FieldName, RowInd);
                    break;
                case FieldType.DateAttribute:
                    o = GetNumAttribValue(FieldName, RowInd);
                    break;
                case FieldType.KeyFigure:
                    o = GetKeyFigValue(FieldName, RowInd);
                    break;
            }
            return o;
        }

        public static object GetFieldValue(MatrixTable tbl, string FieldName, int RowInd)
        {
            // A null table or one with no fields throws here with its own message, before the
            // instance checks run.
            if ((tbl == null) || tbl.IsEmpty)
                throw new Exception("GetFieldValue function failed. Empty Table is referenced.");
            return tbl.GetFieldValue(FieldName, RowInd);
        }

        /// <summary>
        /// Each vector's order is the column order of the matching matrix below; ColumnNames, the
        /// integer indexer and the text output read the groups in the order text, numeric, key
        /// figure.
        /// </summary>
        private TextVector textAttributeFields; // vector of text attribute fields
        private TextVector numAttributeFields; // vector of date(numeric) attribute fields
        private TextVector keyFigureFields; // vector of key figures
        private TextMatrix textData; // a N x p text matrix.  
                                            // where N is number of rows in table
                                            //       p is number of text attributes,
        private NumMatrix numData; // a N x q matrix of attribute values
                                      // where N is number of rows in table
                                      //       q is number of date(numeric) attributes
        private KeyMatrix keyData; // a N x r matrix of key figure values
                                           // where N is number of rows in table
                                           //       r is number of key figures                        
        private MetaData metaStore;
    }
}
