using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.OleDb;

using Messages = MessageCatalog.MessageLookup;


namespace TableFrames
{
    class DataFrame
    {
        private System.Data.DataTable table;

        /// <summary> Default constructor. Creates an empty DataTable </summary>
        public DataFrame() { table = new System.Data.DataTable(); }

        /// <summary> Creates a new DataFrame from a sheet of an Excel file </summary>
        /// <param name="sheetName"> The name of the sheet to be read</param>
        /// <param name="path"> The path of the Excel file</param>
        public DataFrame(string sheetName, string path)
        {
            try
            {
                // Jet addresses a worksheet as a table named after the sheet with a trailing "$"
                // inside brackets, so "Prices" becomes SELECT * FROM [Prices$]. Any "]" is removed
                // so the name cannot close the bracket early, and a null name becomes an empty
                // one.
                string query = string.Format("SELECT * FROM [{0}$]", (sheetName ?? string.Empty).Replace("]", string.Empty));
                OleDbConnectionStringBuilder builder = new OleDbConnectionStringBuilder();
                builder.Provider = "Microsoft.Jet.OLEDB.4.0";
                builder.DataSource = path;
                // This extended property tells the Jet provider to read the file as an Excel
                // workbook rather than a Jet database.
                builder["Extended Properties"] = "Excel 8.0";
                OleDbDataAdapter oledbAdapter = new OleDbDataAdapter(query, builder.ConnectionString);

                table = new DataTable();
                // The schema is loaded before the rows so each column gets its DataType from the
                // source. TextColumnNames, DateColumnNames and NumericColumnNames all depend on
                // those types.
                oledbAdapter.FillSchema(table, SchemaType.Source);
                oledbAdapter.Fill(table);
            }
            catch (Exception)
            {
                // Whatever the cause (missing file, missing sheet, provider not installed),
                // callers only ever see LoadFailedException.
                throw new TableErrors.LoadFailedException();
            }

        }

        /// <summary> Creates a new DataFrame with the structure of an existing DataTable </summary>
        /// <param name="source"> The DataTable whose structure is cloned</param>
        public DataFrame(System.Data.DataTable source) { table = source.Clone(); }

        /// <summary> Creates a new DataFrame from column names and matrices, the inverse of
        /// ExtractMatrices: the names list the string columns of the text matrix, then the
        /// DateTime columns of the numeric matrix, then the double columns of the key matrix.
        /// Throws a ColumnCountException if the number of names differs from the number of
        /// columns, and a DimensionMismatchException if the matrices differ in rows.</summary>
        /// <param name="columnNames"> The column names</param>
        /// <param name="textData"> The values of the string columns</param>
        /// <param name="dateData"> The date numbers of the DateTime columns</param>
        /// <param name="keyData"> The values of the double columns</param>
        public DataFrame(SyleNor.TextVector columnNames, SyleNor.TextMatrix textData, SyleNor.NumMatrix dateData, SyleNor.KeyMatrix keyData)
        {
            table = new System.Data.DataTable();
            if (columnNames == null || columnNames.nLength != textData.nCols + dateData.nCols + keyData.nCols) { throw new DimensionErrors.ColumnCountException(); }
            int n = Math.Max(textData.nRows, Math.Max(dateData.nRows, keyData.nRows));
            if ((textData.nCols > 0 && textData.nRows != n) || (dateData.nCols > 0 && dateData.nRows != n) || (keyData.nCols > 0 && keyData.nRows != n))
            {
                throw new SyleNor.DimensionMismatchException();
            }

            for (int j = 0; j < columnNames.nLength; j++)
            {
                Type t = j < textData.nCols ? typeof(string) : (j < textData.nCols + dateData.nCols ? typeof(DateTime) : typeof(double));
                table.Columns.Add(columnNames[j], t);
            }
            for (int i = 0; i < n; i++)
            {
                // A null text cell becomes DBNull.Value, since a DataRow does not take null.
                System.Data.DataRow r = table.NewRow();
                int c = 0;
                for (int j = 0; j < textData.nCols; j++, c++) { r[c] = (object)textData[i, j] ?? DBNull.Value; }
                for (int j = 0; j < dateData.nCols; j++, c++) { r[c] = SyleNor.DateFunctions.NumberToDate(dateData[i, j]); }
                for (int j = 0; j < keyData.nCols; j++, c++) { r[c] = keyData[i, j]; }
                table.Rows.Add(r);
            }
        }
        //-------------------------------------------------

        ///<summary> Returns the column names of the DataTable </summary>
        public SyleNor.TextVector ColumnNames
        {
            get
            {
                if (table == null || table.Columns.Count == 0) { return new SyleNor.TextVector(); }
                SyleNor.TextVector names = new SyleNor.TextVector(table.Columns.Count);
                for (int j = 0; j < table.Columns.Count; j++) { names[j] = table.Columns[j].ColumnName; }
                return names;
            }
        }

        ///<summary> Returns the number of columns </summary>
        public int ColumnCount
        {
            get
            {
                if (table == null) { return 0; }
                return table.Columns.Count;
            }
        }

        ///<summary> Returns the number of rows </summary>
        public int RowCount
        {
            get
            {
                if (table == null) { return 0; }
                return table.Rows.Count;
            }
        }

        ///<summary>Returns a reference to the DataTable </summary>
        public System.Data.DataTable RawTable
        {
            // This is the live table rather than a copy, so changes made through it change this
            // frame.
            get { return table; }

        }

        /// <summary>Returns true if the DataTable has no columns</summary>
        public bool IsEmpty
        {
            get
            {
                // Emptiness depends on columns only. A table with columns but no rows is not
                // empty, so callers that need data check RowCount separately.
                if (table == null || table.Columns.Count == 0) { return true; }
                return false;
            }
        }

        /// <summary>Returns a vector containing the names of the colums whose 
        /// class is string</summary>
        public SyleNor.TextVector TextColumnNames
        {
            get
            {
                if (IsEmpty) { return new SyleNor.TextVector(); }
                List<string> names = new List<string>();
                for (int j = 0; j < ColumnCount; j++)
                {
                    if (table.Columns[j].DataType == typeof(string)) { names.Add(table.Columns[j].ColumnName); }
                }
                return new SyleNor.TextVector(names.ToArray());
            }
        }


        /// <summary>Returns a vector containing the names of the colums whose 
        /// class is DateTime</summary>
        public SyleNor.TextVector DateColumnNames
        {
            get
            {
                if (IsEmpty) { return new SyleNor.TextVector(); }
                List<string> names = new List<string>();
                for (int j = 0; j < ColumnCount; j++)
                {
                    if (table.Columns[j].DataType == typeof(DateTime)) { names.Add(table.Columns[j].ColumnName); }
                }
                return new SyleNor.TextVector(names.ToArray());
            }
        }

        /// <summary>Returns a vector containing the names of the colums whose 
        /// class is float, double or decimal</summary>
        public SyleNor.TextVector NumericColumnNames
        {
            get
            {
                if (IsEmpty) { return new SyleNor.TextVector(); }
                List<string> names = new List<string>();
                for (int j = 0; j < ColumnCount; j++)
                {
                    Type dt = table.Columns[j].DataType;
                    // Only these three exact types are listed, so integer-typed columns are not
                    // treated as numeric here.
                    if (dt == typeof(float) || dt == typeof(double) || dt == typeof(decimal)) { names.Add(table.Columns[j].ColumnName); }
                }
                return new SyleNor.TextVector(names.ToArray());
            }
        }

        /// <summary>Returns the rowIndex-th row of the DataTable as a DataRow</summary>
        public System.Data.DataRow this[int rowIndex] { get { return table.Rows[rowIndex]; } }
        /// <summary>Returns the column named columnName of the DataTable as a DataColumn</summary>
        public System.Data.DataColumn this[string columnName] { get { return table.Columns[columnName]; } }

        /// <summary>
        /// The string indexer of DataColumnCollection returns null for an unknown name, so this
        /// throws NullReferenceException rather than a column error.
        /// </summary>
        public Type ColumnType(string columnName) { return table.Columns[columnName].DataType; }
        /// <summary>Returns the generic object of type T contained in the indicated column and row.
        /// If the column is not of the type then throws a ColumnTypeMismatchException. </summary>
        public T GetCell<T>(int columnIndex, int rowIndex)
        {
            // The type must match exactly, with no conversion. The first index is the column and
            // the second is the row. A blank cell holds DBNull.Value, and the cast then throws
            // InvalidCastException.
            if (typeof(T) != table.Columns[columnIndex].DataType) { throw new TypeErrors.ColumnTypeMismatchException(); }
            return (T)table.Rows[rowIndex][columnIndex];
        }

        /// <summary>Returns the generic object of type T contained in the indicated column and row.
        /// If the column is not of the type then throws a ColumnTypeMismatchException. </summary>
        public T GetCellByName<T>(string columnName, int rowIndex)
        {
            if (typeof(T) != table.Columns[columnName].DataType) { throw new TypeErrors.ColumnTypeMismatchException(); }
            return (T)table.Rows[rowIndex][columnName];
        }


        //-----------------------------------------------------

        /// <summary>Creates a new DataTable containing the columns of the given
        /// DataTable whose names appear in a TextVector, in the order of the
        /// TextVector. If some name in the TextVector is not the name of a
        /// column a ColumnNotFoundException will be thrown.</summary>
        public static DataFrame SelectColumns(DataFrame source, SyleNor.TextVector names)
        {
            if (source == null || source.IsEmpty)
            {
                throw new System.Exception(Messages.GetString(103948));
            }

            if (names == null || names.IsEmpty) { throw new System.Exception(Messages.GetString(104060)); }
            // Uniqueness is checked up front because adding a second column with the same name
            // would throw inside DataColumnCollection.Add.
            if (!SyleNor.TextVector.IsUnique(names))
            {
                throw new System.Exception(Messages.GetString(104198));
            }

            DataFrame result = new DataFrame();
            for (int i = 0; i < names.nLength; i++)
            {
                if (!source.table.Columns.Contains(names[i])) { throw new Collections2.ColumnNotFoundException(); }
                // Columns are created in the order of names, so names = ["B","A"] yields column B first,
                // then A.
                result.table.Columns.Add(names[i], source.table.Columns[names[i]].DataType);
            }

            for (int i = 0; i < source.table.Rows.Count; i++)
            {
                // An empty value array appends a row with every cell at its default. Row i of the
                // new table lines up with row i of the source because the new table starts with no
                // rows.
                result.table.Rows.Add(new object[] { });
                // y ahora recorro cada fila

                for (int j = 0; j < names.nLength; j++)
                {
                    result.table.Rows[i][names[j]] = source.table.Rows[i][names[j]];
                }
            }
            return result;
        }

        /// <summary>Creates a new DataTable containing the given
        /// DataTable columns wich indeces appear in a NumVector. The d-th column of the
        /// new DataTable is the NumVector[d]-th column of the original DataTable.
        /// If any index is not in [0, number of columns of DataTable) an exception
        /// IndexRangeException will be thrown.</summary>
        public static DataFrame SelectColumnsByIndex(DataFrame source, SyleNor.NumVector indices)
        {
            if (source == null || source.IsEmpty) { throw new System.Exception(Messages.GetString(104338)); }
            if (indices == null || indices.IsEmpty) { throw new System.Exception(Messages.GetString(104450)); }
            if (!SyleNor.NumVector.IsUnique(indices))
            {
                throw new System.Exception(Messages.GetString(104592));
            }

            DataFrame result = new DataFrame();
            for (int i = 0; i < indices.nLength; i++)
            {
                if (indices[i] < 0 || indices[i] >= source.table.Columns.Count) { throw new RangeErrors2.IndexRangeException(); }
                result.table.Columns.Add(source.table.Columns[indices[i]].ColumnName, source.table.Columns[indices[i]].DataType);
            }

            for (int i = 0; i < source.table.Rows.Count; i++)
            {
                result.table.Rows.Add(new object[] { });
                // y ahora recorro cada fila

                for (int j = 0; j < indices.nLength; j++)
                {
                    // Target columns were added in the order of indices, so position j here matches
                    // source column indices[j].
                    result.table.Rows[i][j] = source.table.Rows[i][indices[j]];
                }
            }
            return result;
        }


        /// <summary>Creates a new DataTable containing the given
        /// DataTable rows wich indeces appear in a NumVector. The columns appear
        /// in the same order as in the original object. The d-th row of the
        /// new DataTable is the NumVector[d]-th row of the original DataTable.
        /// If any index is not in [0, number of rows of DataTable) an exception
        /// IndexRangeException will be thrown.</summary>
        public static DataFrame SelectRows(DataFrame source, SyleNor.NumVector indices)
        {
            if (source.IsEmpty) { throw new EmptyErrors.EmptyTableException(); }
            // An empty index vector gives a frame with no columns at all, and that frame reports
            // IsEmpty as true.
            if (indices.IsEmpty) { return new DataFrame(); }
            // Bounds are checked once on the minimum and maximum before anything is copied.
            // Duplicate indices are allowed, so indices = [2,0,2] returns source rows 2, 0 and 2 in that
            // order.
            if (indices.toArray.Min() < 0 || indices.toArray.Max() >= source.table.Rows.Count) { throw new RangeErrors2.IndexRangeException(); }

            DataFrame result = new DataFrame();
            for (int i = 0; i < source.table.Columns.Count; i++)
            {
                result.table.Columns.Add(source.table.Columns[i].ColumnName, source.table.Columns[i].DataType);
            }

            for (int i = 0; i < indices.nLength; i++)
            {
                result.table.Rows.Add(new object[] { });
                // y ahora recorro cada fila
                for (int j = 0; j < source.table.Columns.Count; j++)
                {
                    result.table.Rows[i][j] = source.table.Rows[indices[i]][j];
                }
            }

            return result;
        }


        /// <summary>Returns a DataFrame generated from the indicated columns and rows
        /// of a given DataFrame. If any index is not in the correct range
        /// then an exception IndexRangeException or ColumnNotFoundException is thrown.</summary>
        public static DataFrame SelectColumnsAndRows(DataFrame source, SyleNor.TextVector names, SyleNor.NumVector indices)
        {
            // Columns are narrowed first and rows second. Any exception from either step reaches
            // the caller unchanged.
            return SelectRows(SelectColumns(source, names), indices);
        }

        /// <summary> Splits the given DataFrame into the names of its string, DateTime and
        /// numeric columns, a text matrix built from the string columns, a numeric matrix
        /// built from the DateTime columns and a key matrix built from the numeric columns.
        /// Throws an exception if the DataFrame is empty or has no rows.</summary>
        public static void ExtractMatrices(DataFrame source, out SyleNor.TextVector names, out SyleNor.TextMatrix textData, out SyleNor.NumMatrix dateData, out SyleNor.KeyMatrix keyData)
        {
            // Unlike the single-matrix conversions, which return empty matrices for zero rows,
            // this requires at least one row.
            if (source.IsEmpty || source.RowCount == 0) { throw new EmptyErrors.EmptyTableException(); }
            names = new SyleNor.TextVector();
            // The name vector is ordered text, then date, then numeric. That is the same grouping
            // used by textData, dateData and keyData, and each group keeps the table's column order.
            names = SyleNor.TextVector.Append(names, source.TextColumnNames);
            names = SyleNor.TextVector.Append(names, source.DateColumnNames);
            names = SyleNor.TextVector.Append(names, source.NumericColumnNames);
            textData = ToTextMatrix(source);
            ToNumMatrix(source, out dateData);
            ToKeyMatrix(source, out keyData);
        }

        /// <summary> Returns the columns of the DataFrame whose class is 
        /// string as a matrix of strings. If the DataFrame is empty throws an exception. </summary>
        public static SyleNor.TextMatrix ToTextMatrix(DataFrame source)
        {
            if (source.IsEmpty) { throw new EmptyErrors.EmptyTableException(); }
            SyleNor.TextVector textNames = source.TextColumnNames;
            // A frame without string columns gives an empty matrix rather than an exception.
            if (textNames.nLength == 0 || source.RowCount == 0) { return new SyleNor.TextMatrix(); }
            SyleNor.TextMatrix result = new SyleNor.TextMatrix(source.RowCount, textNames.nLength);
            for (int i = 0; i < source.RowCount; i++)
            {
                for (int j = 0; j < textNames.nLength; j++)
                {
                    // Cells are read by column name. A blank cell holds DBNull.Value, which makes
                    // this cast throw InvalidCastException.
                    result[i, j] = (string)source.table.Rows[i][textNames[j]];
                }
            }


            return result;
        }

        /// <summary> Returns the columns of the DataFrame whose names are in the 
        /// TextVector as a matrix of strings. If any of the names is not in the DataFrame
        /// of if its class is not string then throws an exception. </summary>
        public static SyleNor.TextMatrix ToTextMatrixByNames(DataFrame source, SyleNor.TextVector names)
        {
            if (source.IsEmpty) { throw new EmptyErrors.EmptyTableException(); }
            if (names.IsEmpty) { throw new ArgumentErrors.EmptyVectorException(); }
            if (!SyleNor.TextVector.IsUnique(names)) { throw new DuplicateErrors.DuplicateNameException(); }

            SyleNor.TextVector textNames = source.TextColumnNames;

            // Names are validated against the string-column list before any row is read. This
            // happens after the emptiness and uniqueness checks, so those errors take precedence.
            if (!SyleNor.Vector<string>.IfV2containsV1(names, textNames)) { throw new Collections2.ColumnNotFoundException(); }
            if (source.RowCount == 0) { return new SyleNor.TextMatrix(); }
            SyleNor.TextMatrix result = new SyleNor.TextMatrix(source.RowCount, names.nLength);
            for (int i = 0; i < source.RowCount; i++)
            {
                for (int j = 0; j < names.nLength; j++)
                {
                    result[i, j] = (string)source.table.Rows[i][names[j]];
                }
            }


            return result;
        }

        /// <summary> Returns the numeric columns of the DataFrame as a matrix of
        /// doubles. If the DataFrame is empty throws an exception. </summary>
        public static void ToKeyMatrix(DataFrame source, out SyleNor.KeyMatrix keyData)
        {
            if (source.IsEmpty) { throw new EmptyErrors.EmptyTableException(); }
            SyleNor.TextVector numericNames = source.NumericColumnNames;
            // A frame with no numeric columns, or with no rows, gives an empty KeyMatrix.
            if (numericNames.nLength == 0 || source.RowCount == 0) { keyData = new SyleNor.KeyMatrix(); return; }
            keyData = new SyleNor.KeyMatrix(source.RowCount, numericNames.nLength);
            for (int j = 0; j < source.RowCount; j++)
            {
                for (int n = 0; n < numericNames.nLength; n++)
                {
                    // A float or decimal cell is converted to double. A blank cell holds DBNull,
                    // which throws InvalidCastException.
                    keyData[j, n] = Convert.ToDouble(source.table.Rows[j][numericNames[n]]);
                }
            }

        }

        /// <summary> Returns the columns of the DataFrame whose names are in the 
        /// TextVector as a matrix of doubles. If any of the names is not a numeric column
        /// of the DataFrame then throws an exception. If the DataFrame is empty throws an exception. </summary>
        public static void ToKeyMatrixByNames(DataFrame source, SyleNor.TextVector names, out SyleNor.KeyMatrix keyData)
        {
            if (source.IsEmpty) { throw new EmptyErrors.EmptyTableException(); }
            if (names.IsEmpty) { throw new ArgumentErrors.EmptyVectorException(); }
            if (!SyleNor.TextVector.IsUnique(names)) { throw new DuplicateErrors.DuplicateNameException(); }

            SyleNor.TextVector numericNames = source.NumericColumnNames;

            // Only numeric-column names pass this check, so naming an existing text or date column
            // is rejected as not found.
            if (!SyleNor.Vector<string>.IfV2containsV1(names, numericNames)) { throw new Collections2.ColumnNotFoundException(); }
            if (source.RowCount == 0) { keyData = new SyleNor.KeyMatrix(); return; }
            keyData = new SyleNor.KeyMatrix(source.RowCount, names.nLength);
            for (int i = 0; i < source.RowCount; i++)
            {
                for (int j = 0; j < names.nLength; j++)
                {
                    keyData[i, j] = Convert.ToDouble(source.table.Rows[i][names[j]]);
                }
            }


        }


        /// <summary> Returns the columns of the DataFrame whose class is 
        /// DateTime as a numeric matrix. If the DataFrame is empty throws an exception. </summary>
        public static void ToNumMatrix(DataFrame source, out SyleNor.NumMatrix dateData)
        {
            if (source.IsEmpty) { throw new EmptyErrors.EmptyTableException(); }
            SyleNor.TextVector dateNames = source.DateColumnNames;
            if (dateNames.nLength == 0 || source.RowCount == 0) { dateData = new SyleNor.NumMatrix(); return; }
            dateData = new SyleNor.NumMatrix(source.RowCount, dateNames.nLength);
            for (int j = 0; j < source.RowCount; j++)
            {
                for (int n = 0; n < dateNames.nLength; n++)
                {
                    // Each DateTime becomes a number through DateFunctions.DateToNumber. The cast
                    // fails on a blank cell because the cell then holds DBNull.Value.
                    dateData[j, n] = SyleNor.DateFunctions.DateToNumber((DateTime)(source.table.Rows[j][dateNames[n]]));
                }
            }

        }

        /// <summary> Returns the columns of the DataFrame whose names are in the 
        /// TextVector as a numeric matrix. If any of the names is not in the DataFrame
        /// or if its class is not DateTime then throws an exception. If the DataFrame is empty throws an exception. </summary>
        public static void ToNumMatrixByNames(DataFrame source, SyleNor.TextVector names, out SyleNor.NumMatrix dateData)
        {
            if (source.IsEmpty) { throw new EmptyErrors.EmptyTableException(); }
            if (names.IsEmpty) { throw new ArgumentErrors.EmptyVectorException(); }
            if (!SyleNor.TextVector.IsUnique(names)) { throw new DuplicateErrors.DuplicateNameException(); }

            SyleNor.TextVector dateNames = source.DateColumnNames;

            // Only DateTime-column names pass this check. Numeric columns cannot be requested
            // here, even though the result is a numeric matrix.
            if (!SyleNor.Vector<string>.IfV2containsV1(names, dateNames)) { throw new Collections2.ColumnNotFoundException(); }
            if (source.RowCount == 0) { dateData = new SyleNor.NumMatrix(); return; }
            dateData = new SyleNor.NumMatrix(source.RowCount, names.nLength);
            for (int i = 0; i < source.RowCount; i++)
            {
                for (int j = 0; j < names.nLength; j++)
                {
                    dateData[i, j] = SyleNor.DateFunctions.DateToNumber((DateTime)(source.table.Rows[i][names[j]]));
                }
            }


        }


        /// <summary> Walks over the columns and rows of a DataTable without producing output. </summary>
        public static void WalkTable(System.Data.DataTable dataTable)
        {
            for (int i = 0; i < dataTable.Columns.Count; i++)
            {
            }

            for (int i = 0; i < dataTable.Rows.Count; i++)
            {
                for (int j = 0; j < dataTable.Columns.Count; j++)
                {
                }
            }
        }

        /// <summary> Walks over the columns and rows of this DataFrame's table </summary>
        public void WalkOwnTable() { WalkTable(table); }
    }
}
