using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.OleDb;

using o = MessageCatalog.MessageLookup;


namespace TableFrames
{
    class DataFrame
    {
        private System.Data.DataTable table;

        /// <summary> Default constructor. Creates an empty DataTable </summary>
        public DataFrame() { table = new System.Data.DataTable(); }

        /// <summary> Creates a new DataFrame from a sheet of an Excel file </summary>
        /// <param name="a"> The name of the sheet to be read</param>
        /// <param name="d"> The path of the Excel file</param>
        public DataFrame(string a, string d)
        {
            try
            {
                // Jet addresses a worksheet as a table named after the sheet with a trailing "$"
                // inside brackets, so "Prices" becomes SELECT * FROM [Prices$]. Any "]" is removed
                // so the name cannot close the bracket early, and a null name becomes an empty
                // one.
                string f = string.Format("SELECT * FROM [{0}$]", (a ?? string.Empty).Replace("]", string.Empty));
                OleDbConnectionStringBuilder builder = new OleDbConnectionStringBuilder();
                builder.Provider = "Microsoft.Jet.OLEDB.4.0";
                builder.DataSource = d;
                // This extended property tells the Jet provider to read the file as an Excel
                // workbook rather than a Jet database.
                builder["Extended Properties"] = "Excel 8.0";
                OleDbDataAdapter oledbAdapter = new OleDbDataAdapter(f, builder.ConnectionString);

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
        /// <param name="a"> The DataTable whose structure is cloned</param>
        public DataFrame(System.Data.DataTable a) { table = a.Clone(); }

        /// <summary> Creates a new DataFrame from column names and matrices, the inverse of
        /// ExtractMatrices: the names list the string columns of the text matrix, then the
        /// DateTime columns of the numeric matrix, then the double columns of the key matrix.
        /// Throws a ColumnCountException if the number of names differs from the number of
        /// columns, and a DimensionMismatchException if the matrices differ in rows.</summary>
        /// <param name="a"> The column names</param>
        /// <param name="d"> The values of the string columns</param>
        /// <param name="e"> The date numbers of the DateTime columns</param>
        /// <param name="g"> The values of the double columns</param>
        public DataFrame(SyleNor.TextVector a, SyleNor.TextMatrix d, SyleNor.NumMatrix e, SyleNor.KeyMatrix g)
        {
            table = new System.Data.DataTable();
            if (a == null || a.nLength != d.nCols + e.nCols + g.nCols) { throw new DimensionErrors.ColumnCountException(); }
            int n = Math.Max(d.nRows, Math.Max(e.nRows, g.nRows));
            if ((d.nCols > 0 && d.nRows != n) || (e.nCols > 0 && e.nRows != n) || (g.nCols > 0 && g.nRows != n))
            {
                throw new SyleNor.DimensionMismatchException();
            }

            for (int j = 0; j < a.nLength; j++)
            {
                Type t = j < d.nCols ? typeof(string) : (j < d.nCols + e.nCols ? typeof(DateTime) : typeof(double));
                table.Columns.Add(a[j], t);
            }
            for (int i = 0; i < n; i++)
            {
                // A null text cell becomes DBNull.Value, since a DataRow does not take null.
                System.Data.DataRow r = table.NewRow();
                int c = 0;
                for (int j = 0; j < d.nCols; j++, c++) { r[c] = (object)d[i, j] ?? DBNull.Value; }
                for (int j = 0; j < e.nCols; j++, c++) { r[c] = SyleNor.DateFunctions.NumberToDate(e[i, j]); }
                for (int j = 0; j < g.nCols; j++, c++) { r[c] = g[i, j]; }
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
                SyleNor.TextVector a = new SyleNor.TextVector(table.Columns.Count);
                for (int d = 0; d < table.Columns.Count; d++) { a[d] = table.Columns[d].ColumnName; }
                return a;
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
                List<string> l1 = new List<string>();
                for (int d = 0; d < ColumnCount; d++)
                {
                    if (table.Columns[d].DataType == typeof(string)) { l1.Add(table.Columns[d].ColumnName); }
                }
                return new SyleNor.TextVector(l1.ToArray());
            }
        }


        /// <summary>Returns a vector containing the names of the colums whose 
        /// class is DateTime</summary>
        public SyleNor.TextVector DateColumnNames
        {
            get
            {
                if (IsEmpty) { return new SyleNor.TextVector(); }
                List<string> l1 = new List<string>();
                for (int d = 0; d < ColumnCount; d++)
                {
                    if (table.Columns[d].DataType == typeof(DateTime)) { l1.Add(table.Columns[d].ColumnName); }
                }
                return new SyleNor.TextVector(l1.ToArray());
            }
        }

        /// <summary>Returns a vector containing the names of the colums whose 
        /// class is float, double or decimal</summary>
        public SyleNor.TextVector NumericColumnNames
        {
            get
            {
                if (IsEmpty) { return new SyleNor.TextVector(); }
                List<string> l1 = new List<string>();
                for (int d = 0; d < ColumnCount; d++)
                {
                    Type dt = table.Columns[d].DataType;
                    // Only these three exact types are listed, so integer-typed columns are not
                    // treated as numeric here.
                    if (dt == typeof(float) || dt == typeof(double) || dt == typeof(decimal)) { l1.Add(table.Columns[d].ColumnName); }
                }
                return new SyleNor.TextVector(l1.ToArray());
            }
        }

        /// <summary>Returns the a-th row of the DataTable as a DataRow</summary>
        public System.Data.DataRow this[int a] { get { return table.Rows[a]; } }
        /// <summary>Returns the column named a of the DataTable as a DataColumn</summary>
        public System.Data.DataColumn this[string a] { get { return table.Columns[a]; } }

        /// <summary>
        /// The string indexer of DataColumnCollection returns null for an unknown name, so this
        /// throws NullReferenceException rather than a column error.
        /// </summary>
        public Type ColumnType(string a) { return table.Columns[a].DataType; }
        /// <summary>Returns the generic object of type T contained in the indicated column and row.
        /// If the column is not of the type then throws a ColumnTypeMismatchException. </summary>
        public T GetCell<T>(int a, int d)
        {
            // The type must match exactly, with no conversion. The first index is the column and
            // the second is the row. A blank cell holds DBNull.Value, and the cast then throws
            // InvalidCastException.
            if (typeof(T) != table.Columns[a].DataType) { throw new TypeErrors.ColumnTypeMismatchException(); }
            return (T)table.Rows[d][a];
        }

        /// <summary>Returns the generic object of type T contained in the indicated column and row.
        /// If the column is not of the type then throws a ColumnTypeMismatchException. </summary>
        public T GetCellByName<T>(string a, int d)
        {
            if (typeof(T) != table.Columns[a].DataType) { throw new TypeErrors.ColumnTypeMismatchException(); }
            return (T)table.Rows[d][a];
        }


        //-----------------------------------------------------

        /// <summary>Creates a new DataTable containing the columns of the given
        /// DataTable whose names appear in a TextVector, in the order of the
        /// TextVector. If some name in the TextVector is not the name of a
        /// column a ColumnNotFoundException will be thrown.</summary>
        public static DataFrame SelectColumns(DataFrame a, SyleNor.TextVector d)
        {
            if (a == null || a.IsEmpty)
            {
                throw new System.Exception(o.GetString(103948));
            }

            if (d == null || d.IsEmpty) { throw new System.Exception(o.GetString(104060)); }
            // Uniqueness is checked up front because adding a second column with the same name
            // would throw inside DataColumnCollection.Add.
            if (!SyleNor.TextVector.IsUnique(d))
            {
                throw new System.Exception(o.GetString(104198));
            }

            DataFrame l = new DataFrame();
            for (int i = 0; i < d.nLength; i++)
            {
                if (!a.table.Columns.Contains(d[i])) { throw new Collections2.ColumnNotFoundException(); }
                // Columns are created in the order of d, so d = ["B","A"] yields column B first,
                // then A.
                l.table.Columns.Add(d[i], a.table.Columns[d[i]].DataType);
            }

            for (int i = 0; i < a.table.Rows.Count; i++)
            {
                // An empty value array appends a row with every cell at its default. Row i of the
                // new table lines up with row i of the source because the new table starts with no
                // rows.
                l.table.Rows.Add(new object[] { });
                // y ahora recorro cada fila

                for (int j = 0; j < d.nLength; j++)
                {
                    l.table.Rows[i][d[j]] = a.table.Rows[i][d[j]];
                }
            }
            return l;
        }

        /// <summary>Creates a new DataTable containing the given
        /// DataTable columns wich indeces appear in a NumVector. The d-th column of the
        /// new DataTable is the NumVector[d]-th column of the original DataTable.
        /// If any index is not in [0, number of columns of DataTable) an exception
        /// IndexRangeException will be thrown.</summary>
        public static DataFrame SelectColumnsByIndex(DataFrame a, SyleNor.NumVector d)
        {
            if (a == null || a.IsEmpty) { throw new System.Exception(o.GetString(104338)); }
            if (d == null || d.IsEmpty) { throw new System.Exception(o.GetString(104450)); }
            if (!SyleNor.NumVector.IsUnique(d))
            {
                throw new System.Exception(o.GetString(104592));
            }

            DataFrame l1 = new DataFrame();
            for (int i = 0; i < d.nLength; i++)
            {
                if (d[i] < 0 || d[i] >= a.table.Columns.Count) { throw new RangeErrors2.IndexRangeException(); }
                l1.table.Columns.Add(a.table.Columns[d[i]].ColumnName, a.table.Columns[d[i]].DataType);
            }

            for (int i = 0; i < a.table.Rows.Count; i++)
            {
                l1.table.Rows.Add(new object[] { });
                // y ahora recorro cada fila

                for (int j = 0; j < d.nLength; j++)
                {
                    // Target columns were added in the order of d, so position j here matches
                    // source column d[j].
                    l1.table.Rows[i][j] = a.table.Rows[i][d[j]];
                }
            }
            return l1;
        }


        /// <summary>Creates a new DataTable containing the given
        /// DataTable rows wich indeces appear in a NumVector. The columns appear
        /// in the same order as in the original object. The d-th row of the
        /// new DataTable is the NumVector[d]-th row of the original DataTable.
        /// If any index is not in [0, number of rows of DataTable) an exception
        /// IndexRangeException will be thrown.</summary>
        public static DataFrame SelectRows(DataFrame a, SyleNor.NumVector d)
        {
            if (a.IsEmpty) { throw new EmptyErrors.EmptyTableException(); }
            // An empty index vector gives a frame with no columns at all, and that frame reports
            // IsEmpty as true.
            if (d.IsEmpty) { return new DataFrame(); }
            // Bounds are checked once on the minimum and maximum before anything is copied.
            // Duplicate indices are allowed, so d = [2,0,2] returns source rows 2, 0 and 2 in that
            // order.
            if (d.toArray.Min() < 0 || d.toArray.Max() >= a.table.Rows.Count) { throw new RangeErrors2.IndexRangeException(); }

            DataFrame l1 = new DataFrame();
            for (int i = 0; i < a.table.Columns.Count; i++)
            {
                l1.table.Columns.Add(a.table.Columns[i].ColumnName, a.table.Columns[i].DataType);
            }

            for (int i = 0; i < d.nLength; i++)
            {
                l1.table.Rows.Add(new object[] { });
                // y ahora recorro cada fila
                for (int j = 0; j < a.table.Columns.Count; j++)
                {
                    l1.table.Rows[i][j] = a.table.Rows[d[i]][j];
                }
            }

            return l1;
        }


        /// <summary>Returns a DataFrame generated from the indicated columns and rows
        /// of a given DataFrame. If any index is not in the correct range
        /// then an exception IndexRangeException or ColumnNotFoundException is thrown.</summary>
        public static DataFrame SelectColumnsAndRows(DataFrame a, SyleNor.TextVector d, SyleNor.NumVector e)
        {
            // Columns are narrowed first and rows second. Any exception from either step reaches
            // the caller unchanged.
            DataFrame l1 = SelectColumns(a, d);
            return SelectRows(l1, e);
        }

        /// <summary> Splits the given DataFrame into the names of its string, DateTime and
        /// numeric columns, a text matrix built from the string columns, a numeric matrix
        /// built from the DateTime columns and a key matrix built from the numeric columns.
        /// Throws an exception if the DataFrame is empty or has no rows.</summary>
        public static void ExtractMatrices(DataFrame a, out SyleNor.TextVector d, out SyleNor.TextMatrix e, out SyleNor.NumMatrix g, out SyleNor.KeyMatrix i)
        {
            // Unlike the single-matrix conversions, which return empty matrices for zero rows,
            // this requires at least one row.
            if (a.IsEmpty || a.RowCount == 0) { throw new EmptyErrors.EmptyTableException(); }
            d = new SyleNor.TextVector();
            // The name vector is ordered text, then date, then numeric. That is the same grouping
            // used by e, g and i, and each group keeps the table's column order.
            d = SyleNor.TextVector.Append(d, a.TextColumnNames);
            d = SyleNor.TextVector.Append(d, a.DateColumnNames);
            d = SyleNor.TextVector.Append(d, a.NumericColumnNames);
            e = ToTextMatrix(a);
            ToNumMatrix(a, out g);
            ToKeyMatrix(a, out i);
        }

        /// <summary> Returns the columns of the DataFrame whose class is 
        /// string as a matrix of strings. If the DataFrame is empty throws an exception. </summary>
        public static SyleNor.TextMatrix ToTextMatrix(DataFrame a)
        {
            if (a.IsEmpty) { throw new EmptyErrors.EmptyTableException(); }
            SyleNor.TextVector j1 = a.TextColumnNames;
            // A frame without string columns gives an empty matrix rather than an exception.
            if (j1.nLength == 0 || a.RowCount == 0) { return new SyleNor.TextMatrix(); }
            SyleNor.TextMatrix l1 = new SyleNor.TextMatrix(a.RowCount, j1.nLength);
            for (int i = 0; i < a.RowCount; i++)
            {
                for (int j = 0; j < j1.nLength; j++)
                {
                    // Cells are read by column name. A blank cell holds DBNull.Value, which makes
                    // this cast throw InvalidCastException.
                    l1[i, j] = (string)a.table.Rows[i][j1[j]];
                }
            }


            return l1;
        }

        /// <summary> Returns the columns of the DataFrame whose names are in the 
        /// TextVector as a matrix of strings. If any of the names is not in the DataFrame
        /// of if its class is not string then throws an exception. </summary>
        public static SyleNor.TextMatrix ToTextMatrixByNames(DataFrame a, SyleNor.TextVector d)
        {
            if (a.IsEmpty) { throw new EmptyErrors.EmptyTableException(); }
            if (d.IsEmpty) { throw new ArgumentErrors.EmptyVectorException(); }
            if (!SyleNor.TextVector.IsUnique(d)) { throw new DuplicateErrors.DuplicateNameException(); }

            SyleNor.TextVector j1 = a.TextColumnNames;

            // Names are validated against the string-column list before any row is read. This
            // happens after the emptiness and uniqueness checks, so those errors take precedence.
            if (!SyleNor.Vector<string>.IfV2containsV1(d, j1)) { throw new Collections2.ColumnNotFoundException(); }
            if (a.RowCount == 0) { return new SyleNor.TextMatrix(); }
            SyleNor.TextMatrix l1 = new SyleNor.TextMatrix(a.RowCount, d.nLength);
            for (int i = 0; i < a.RowCount; i++)
            {
                for (int j = 0; j < d.nLength; j++)
                {
                    l1[i, j] = (string)a.table.Rows[i][d[j]];
                }
            }


            return l1;
        }

        /// <summary> Returns the numeric columns of the DataFrame as a matrix of
        /// doubles. If the DataFrame is empty throws an exception. </summary>
        public static void ToKeyMatrix(DataFrame a, out SyleNor.KeyMatrix d)
        {
            if (a.IsEmpty) { throw new EmptyErrors.EmptyTableException(); }
            SyleNor.TextVector i = a.NumericColumnNames;
            // A frame with no numeric columns, or with no rows, gives an empty KeyMatrix.
            if (i.nLength == 0 || a.RowCount == 0) { d = new SyleNor.KeyMatrix(); return; }
            d = new SyleNor.KeyMatrix(a.RowCount, i.nLength);
            for (int j = 0; j < a.RowCount; j++)
            {
                for (int n = 0; n < i.nLength; n++)
                {
                    // A float or decimal cell is converted to double. A blank cell holds DBNull,
                    // which throws InvalidCastException.
                    d[j, n] = Convert.ToDouble(a.table.Rows[j][i[n]]);
                }
            }

        }

        /// <summary> Returns the columns of the DataFrame whose names are in the 
        /// TextVector as a matrix of doubles. If any of the names is not a numeric column
        /// of the DataFrame then throws an exception. If the DataFrame is empty throws an exception. </summary>
        public static void ToKeyMatrixByNames(DataFrame a, SyleNor.TextVector d, out SyleNor.KeyMatrix e)
        {
            if (a.IsEmpty) { throw new EmptyErrors.EmptyTableException(); }
            if (d.IsEmpty) { throw new ArgumentErrors.EmptyVectorException(); }
            if (!SyleNor.TextVector.IsUnique(d)) { throw new DuplicateErrors.DuplicateNameException(); }

            SyleNor.TextVector j1 = a.NumericColumnNames;

            // Only numeric-column names pass this check, so naming an existing text or date column
            // is rejected as not found.
            if (!SyleNor.Vector<string>.IfV2containsV1(d, j1)) { throw new Collections2.ColumnNotFoundException(); }
            if (a.RowCount == 0) { e = new SyleNor.KeyMatrix(); return; }
            e = new SyleNor.KeyMatrix(a.RowCount, d.nLength);
            for (int i = 0; i < a.RowCount; i++)
            {
                for (int j = 0; j < d.nLength; j++)
                {
                    e[i, j] = Convert.ToDouble(a.table.Rows[i][d[j]]);
                }
            }


        }


        /// <summary> Returns the columns of the DataFrame whose class is 
        /// DateTime as a numeric matrix. If the DataFrame is empty throws an exception. </summary>
        public static void ToNumMatrix(DataFrame a, out SyleNor.NumMatrix d)
        {
            if (a.IsEmpty) { throw new EmptyErrors.EmptyTableException(); }
            SyleNor.TextVector i = a.DateColumnNames;
            if (i.nLength == 0 || a.RowCount == 0) { d = new SyleNor.NumMatrix(); return; }
            d = new SyleNor.NumMatrix(a.RowCount, i.nLength);
            for (int j = 0; j < a.RowCount; j++)
            {
                for (int n = 0; n < i.nLength; n++)
                {
                    // Each DateTime becomes a number through DateFunctions.DateToNumber. The cast
                    // fails on a blank cell because the cell then holds DBNull.Value.
                    d[j, n] = SyleNor.DateFunctions.DateToNumber((DateTime)(a.table.Rows[j][i[n]]));
                }
            }

        }

        /// <summary> Returns the columns of the DataFrame whose names are in the 
        /// TextVector as a numeric matrix. If any of the names is not in the DataFrame
        /// or if its class is not DateTime then throws an exception. If the DataFrame is empty throws an exception. </summary>
        public static void ToNumMatrixByNames(DataFrame a, SyleNor.TextVector d, out SyleNor.NumMatrix e)
        {
            if (a.IsEmpty) { throw new EmptyErrors.EmptyTableException(); }
            if (d.IsEmpty) { throw new ArgumentErrors.EmptyVectorException(); }
            if (!SyleNor.TextVector.IsUnique(d)) { throw new DuplicateErrors.DuplicateNameException(); }

            SyleNor.TextVector j1 = a.DateColumnNames;

            // Only DateTime-column names pass this check. Numeric columns cannot be requested
            // here, even though the result is a numeric matrix.
            if (!SyleNor.Vector<string>.IfV2containsV1(d, j1)) { throw new Collections2.ColumnNotFoundException(); }
            if (a.RowCount == 0) { e = new SyleNor.NumMatrix(); return; }
            e = new SyleNor.NumMatrix(a.RowCount, d.nLength);
            for (int i = 0; i < a.RowCount; i++)
            {
                for (int j = 0; j < d.nLength; j++)
                {
                    e[i, j] = SyleNor.DateFunctions.DateToNumber((DateTime)(a.table.Rows[i][d[j]]));
                }
            }


        }


        /// <summary> Walks over the columns and rows of a DataTable without producing output. </summary>
        public static void WalkTable(System.Data.DataTable a)
        {
            for (int i = 0; i < a.Columns.Count; i++)
            {
            }

            for (int i = 0; i < a.Rows.Count; i++)
            {
                for (int j = 0; j < a.Columns.Count; j++)
                {
                }
            }
        }

        /// <summary> Walks over the columns and rows of this DataFrame's table </summary>
        public void WalkOwnTable() { WalkTable(table); }
    }
}
