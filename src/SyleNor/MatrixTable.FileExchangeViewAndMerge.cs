using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;


namespace SyleNor
{
    /// <summary>
    /// Part of the MatrixTable class: 
    /// The Basic Routines for Export and import to XML and CSV files
    /// as well as importing and exporting to and from datatables
    /// </summary>
    public sealed partial class MatrixTable
    {
        #region BasicExportAndImportRoutines
        /// <summary>
        /// Exports matrix table to an XML file
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] public static void Export_table_to_XML(MatrixTable tbl, string Filename, string FileDir = "", bool IfAddTimeStamp = true)
        {
            // Any failure is rethrown as a plain Exception whose text is a catalog prefix followed
            // by the inner message. Callers cannot catch it by its original type.
            try
            {
                DataTable dt = tbl.ToDataTable();
                dt.FQ_StoreTableAsXMLfile(Filename, FileDir, IfAddTimeStamp);
            }
            catch (Exception ex) { throw new Exception(MessageCatalog.MessageLookup.GetString(190480) + ex.Message); }
        }


        /// <summary>
        /// Imports matrix table from an XML file
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] public static MatrixTable Import_table_from_XML(MetaData md, string Filename, string FileDir = "", string TextReplaceNull = "NULL", int NumReplaceNull = 0, double KeyFigReplaceNull = 0)
        {
            try
            {
                // The empty DataTable only serves as the receiver of the extension call; the table
                // read from the file replaces it.
                DataTable tbl = new DataTable();
                tbl = tbl.FQ_ReadTableFromXMLfile(Filename, FileDir);
                MatrixTable MT = tbl.FQ_ConvertToMatrixTable(md, TextReplaceNull, NumReplaceNull, KeyFigReplaceNull);
                // The row count is checked before returning, and a failure here is wrapped by the
                // catch like any other.
                ProtosHelp.ValidateRowCount(MT);
                return MT;
            }
            catch (Exception ex) { throw new Exception(MessageCatalog.MessageLookup.GetString(190552) + ex.Message); }
        }


        /// <summary>
        /// Exports matrix table to a CSV file
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] public static void Export_to_CSVfile(MatrixTable tbl, string filepath)
        {
            try
            {
                DataTable dt = tbl.ToDataTable();
                dt.FQ_ExportToCSVfile(filepath);
            }
            catch (Exception ex) { throw new Exception(MessageCatalog.MessageLookup.GetString(190628) + ex.Message); }
        }
        /// <summary>
        /// Exports matrix table to a CSV file
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] public static void Export_to_CSVfile(MatrixTable tbl)
        {
            try
            {
                DataTable dt = tbl.ToDataTable();
                // No path is given here, so where the file goes is left to the parameterless
                // FQ_ExportToCSVfile.
                dt.FQ_ExportToCSVfile();
            }
            catch (Exception ex) { throw new Exception(MessageCatalog.MessageLookup.GetString(190696) + ex.Message); }
        }

        /// <summary>
        /// Imports matrix table from a CSV file
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] public static MatrixTable Import_from_CSVfile(MetaData md, string filepath)
        {
            try
            {
                DataTable tbl = new DataTable();
                tbl = tbl.FQ_ImportFromCSVfile(md, filepath);
                // The DataTable read from the file still has to be turned into a MatrixTable
                // against md before the row check.
                MatrixTable MT = Import_from_DataTable(tbl, md, MessageCatalog.MessageLookup.GetString(190764));
                ProtosHelp.ValidateRowCount(MT);
                return MT;
            }
            catch (Exception ex) { throw new Exception(MessageCatalog.MessageLookup.GetString(190776) + ex.Message); }
        }

        #endregion BasicExportAndImportRoutines






        #region Visualization and Interaction
        /// <summary>
        /// This function visualizes the matrix table in a form
        /// that displays the table converted to a DataTable
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] public static Form_TableViewer View_MatrixTable(MatrixTable tbl, string header)
        {
            DataTable dt = tbl.ToDataTable();
            return dt.FQ_ViewTable(header);
        }


        /// <summary>
        /// This function visualizes the caller matrix table in a form
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] public Form_TableViewer ViewTable(string header)
        {
            return View_MatrixTable(this, header);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] public static Form_TableViewer View_MatrixTable2(MatrixTable tbl, string header)
        {
            DataTable dt = tbl.ToDataTable();
            return dt.FQ_ViewTable2(header);
        }


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] public static Form_TableViewer View_MatrixTable(MatrixTable tbl, string header, TextVector OrderedFields)
        {
            // Unlike the other viewer methods, this overload wraps failures, such as those from
            // FQ_PartitionColumn, with a catalog prefix.
            try
            {
                DataTable dt = tbl.ToDataTable();
                dt = dt.FQ_PartitionColumn(OrderedFields);
                return dt.FQ_ViewTable(header);
            }
            catch (Exception ex) { throw new Exception(MessageCatalog.MessageLookup.GetString(190848) + ex.Message); }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] public Form_TableViewer ViewTable(string header, TextVector OrderedFields)
        {
            return View_MatrixTable(this, header, OrderedFields);
        }
        #endregion Visualization and Interaction





        /// <summary>
        /// This function rounds all key figures to a Digit Count
        /// </summary>
        #region RoundingFunctions

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] public static MatrixTable Round(MatrixTable tbl, int DigitCount)
        {
            try
            {
                // Math.Round(double, int) rounds midpoints to even, so 0.125 at two digits gives
                // 0.12 while 0.375 gives 0.38. DigitCount outside 0..15 raises
                // ArgumentOutOfRangeException, which the catch wraps.
                return TransformKeyFigures(tbl, (x => Math.Round(x, DigitCount)));
            }
            catch (Exception ex) { throw new Exception(MessageCatalog.MessageLookup.GetString(190914) + ex.Message); }
        }
        /// <summary>
        /// This function rounds the values of a certain key figure
        /// to a DigitCount
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] public static MatrixTable Round(MatrixTable tbl, int DigitCount, string KeyFigure)
        {
            try
            {
                // This uses the same rounding rules as the overload above, applied through
                // TransformKeyFigures with KeyFigure for both field-name arguments.
                return TransformKeyFigures(tbl, (x => Math.Round(x, DigitCount)), KeyFigure, KeyFigure);
            }
            catch (Exception ex) { throw new Exception(MessageCatalog.MessageLookup.GetString(190958) + ex.Message); }
        }
        #endregion RoundingFunctions



        #region AggregationRoutines
        /// <summary>
        /// This function aggregates the key figures of the matrix table over 
        /// a date, integer or text attribute by excluding the attribute field
        /// By default it aggregates based on sum. However, other 
        /// aggregation type may be specified 
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] public static MatrixTable AggregateAttribute(MatrixTable tbl, string AttributeField, AggregateOption AggrOpt = AggregateOption.nSum)
        {
            // These checks run before the try, so their messages do not get the prefix added by
            // the catch below.
            if (tbl == null || tbl.IsEmpty) { throw new Exception(MessageCatalog.MessageLookup.GetString(191002)); }
            if (AttributeField == null || AttributeField == "") { throw new Exception(MessageCatalog.MessageLookup.GetString(191124)); }
            FieldType field_type = tbl.GetFieldType(AttributeField);
            // Key figures and undefined fields cannot be aggregated over; only date, integer and
            // text attributes qualify.
            if (field_type != FieldType.DateAttribute &&
                field_type != FieldType.IntegerAttribute &&
                field_type != FieldType.TextAttribute) { throw new Exception(MessageCatalog.MessageLookup.GetString(191266)); }
            if (tbl.KeyFigureFields.IsEmpty) { throw new Exception(MessageCatalog.MessageLookup.GetString(191448)); }
            try
            {
                // Dropping the attribute column before aggregating lets rows that differed only in
                // that attribute be combined. Example with nSum over a year field: rows (X, 2020,
                // 5) and (X, 2021, 7) give (X, 12).
                MatrixTable tbl0 = ExcludeColumns(tbl, TextVector.CreateVectorWithElements(AttributeField));
                return AggregateAllKeyFigures(tbl0, null, AggrOpt);
            }
            catch (Exception ex) { throw new Exception(MessageCatalog.MessageLookup.GetString(191636) + ex.Message); }
        }
        #endregion AggregationRoutines






        /// <summary>
        /// This method inserts a field value for FieldName2 in the current table
        /// This it takes from another value in the FieldName1 in the table as per shifting row values
        /// by the RowOffset value
        /// Rows for which the shifted row does not exist are left out of the output table
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] public static MatrixTable InsertFieldValueFromAnotherRow(MatrixTable InputTbl, string FieldName1, string FieldName2, int RowOffset)
        {
            if (InputTbl == null || InputTbl.IsEmpty) { throw new Exception(MessageCatalog.MessageLookup.GetString(191706)); }
            var md = InputTbl.metaData;
            if (InputTbl.GetFieldType(FieldName1) == FieldType.Undefined)
            { throw new Exception(MessageCatalog.MessageLookup.GetString(191852) + FieldName1 + MessageCatalog.MessageLookup.GetString(191956)); }
            // FieldName2 must be defined in the metadata but absent from the table, and have the
            // same metadata type as FieldName1, so the copied value fits the new column.
            if (MetaData.IfFieldExists(md, FieldName2) == false)
            { throw new Exception(MessageCatalog.MessageLookup.GetString(192010) + FieldName2 + MessageCatalog.MessageLookup.GetString(192114)); }
            if (InputTbl.GetFieldType(FieldName2) != FieldType.Undefined)
            { throw new Exception(MessageCatalog.MessageLookup.GetString(192176) + FieldName2 + MessageCatalog.MessageLookup.GetString(192280)); }
            if (md.GetFieldType(FieldName1) != md.GetFieldType(FieldName2))
            { throw new Exception(MessageCatalog.MessageLookup.GetString(192342)); }
            // The new column starts with the default for its type ("", 0 or 0d), and kept rows
            // have it overwritten below.
            MatrixTable NewTbl = InsertNewColumn(InputTbl, FieldName2, "", 0, 0d);
            // The output starts empty with the widened fields, so kept rows are appended in input
            // order.
            MatrixTable OutputTbl = CreateEmptyTable(NewTbl.tableFields);
            int NRows = NewTbl.RowCount;
            TableRow CurrRow, OtherRow;
            for (int ri = 0; ri < NRows; ri++)
            {
                CurrRow = NewTbl.GetTableRow(ri);
                // Rows whose partner index ri + RowOffset falls outside 0..NRows-1 are dropped.
                // The output therefore keeps NRows - |RowOffset| rows in input order, or none once
                // |RowOffset| >= NRows. Example: with 5 rows and RowOffset -1, row 0 is dropped
                // and rows 1 to 4 take FieldName1 from rows 0 to 3. A RowOffset of 0 copies the
                // value within each row.
                if (ri + RowOffset < 0 || ri + RowOffset > NRows - 1) { continue; }
                OtherRow = NewTbl.GetTableRow(ri + RowOffset);
                TableRow.SetFieldValue(CurrRow, FieldName2, TableRow.GetFieldValue(OtherRow, FieldName1));
                OutputTbl = AddRowToTable(OutputTbl, CurrRow);
            }
            return OutputTbl;
        }

        /// <summary>
        /// This function tests whether the caller of the function
        /// has identical table rows than another matrix table provided 
        /// as input in the function
        /// Each row in the caller must correspond to a distinct row
        /// of the other matrix table
        /// </summary>
        [System.Obsolete]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] private bool HasMatchingRows(MatrixTable OtherTable, bool IfStrictlyCheckFieldValues = true, bool IfStrictlyCheckFieldNames = true)
        {
            // Two empty tables match. If only one is empty, the field and row-count checks below
            // decide.
            if (IsEmpty && OtherTable.IsEmpty) { return true; }
            if (HaveSameFields(OtherTable, true) == false) { return false; }
            if (RowCount != OtherTable.RowCount) { return false; }
            MatrixTable MT0;
            // Fields that pass the check with true but fail it with false are brought into the
            // caller's column layout by selecting the caller's column names. This lets rows be
            // compared cell by cell.
            if (HaveSameFields(OtherTable, false) == false) { MT0 = OtherTable.SelectColumns(ColumnNames); }
            else { MT0 = OtherTable; }
            // Holds the indices of the other table's rows that are already claimed. Each row there
            // can match only one caller row, so duplicate rows must occur equally often in both
            // tables. Example: caller rows A, A against other rows A, B gives false, because the
            // second A finds no unclaimed match.
            List<int> BlackRowList = new List<int>();
            bool IfMatched;
            for (int i = 0; i < RowCount; i++)
            {
                TableRow CurrRow = GetTableRow(i);
                IfMatched = false;
                // Bounding j by the caller's RowCount is valid only because the row counts were
                // checked equal above.
                for (int j = 0; j < RowCount; j++)
                {
                    if (BlackRowList.Contains(j) == true) { continue; }
                    TableRow BuffRow = MT0.GetTableRow(j);
                    if (CurrRow.HasIdenticalContent(BuffRow, false))
                    {
                        BlackRowList.Add(j);
                        IfMatched = true;
                        break;
                    }
                }
                if (IfMatched == false) { return false; }
            }
            return true;
        }

        /// <summary>
        /// This function tests whether the first matrix table
        /// has identical table rows than the second matrix table
        /// </summary>
        [System.Obsolete]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] private static bool AreRowsMatching(MatrixTable tbl1, MatrixTable tbl2, bool IfStrictlyCheckFieldValues = true, bool IfStrictlyCheckFieldNames = true)
        {
            return tbl1.HasMatchingRows(tbl2, IfStrictlyCheckFieldValues, IfStrictlyCheckFieldNames);
        }



        /// <summary>
        /// This function transforms the present matrix table
        /// based on a table transformation function
        /// and checks that the output table has the expected table fields
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] internal MatrixTable TransformWithCheck(TransformTableFunc2_OP MyFunc, TableFields OutputTblFields, params object[] OtherParameters)
        {
            MatrixTable BuffMT = this;
            MatrixTable OutputMatrixTable;
            // Only exceptions from MyFunc are wrapped here; the field mismatch below is thrown
            // with its own message.
            try { OutputMatrixTable = MyFunc(BuffMT, OutputTblFields, OtherParameters); }
            catch (Exception omX) { throw new Exception(MessageCatalog.MessageLookup.GetString(192534) + omX.Message); }
            // The result must carry exactly OutputTblFields. A function that returns other fields
            // is rejected even if it ran without error.
            if (OutputTblFields.IsEqual(OutputMatrixTable.tableFields, true) == false)
            { throw new Exception(MessageCatalog.MessageLookup.GetString(192686)); }
            return OutputMatrixTable;
        }


        [System.Obsolete]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] public static MatrixTable TransformTable(MatrixTable tbl, TransformTableFunc2_OP MyFunc, TableFields OutputTblFields, params object[] OtherParameters)
        {
            return tbl.TransformWithCheck(MyFunc, OutputTblFields, OtherParameters);
        }


        /// <summary>
        /// This function finds the rows of the present matrix table
        /// that match a table row provided as input
        /// and returns their indices
        /// IMPORTANT: TABLE ROWS ONLY MATCH FOR THE KEYFIG, TIMESTAMP, ATTRIB ENTRIES
        /// THAT ARE PRESENT/DO EXIST IN THE TABLE ROW
        /// </summary>
        [System.Obsolete]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] internal NumVector FindMatchingRows(TableRow tblRow)
        {
            if (tblRow == null || tblRow.IsEmpty) { throw new Exception(MessageCatalog.MessageLookup.GetString(192830)); }
            TextVector ct = tblRow.ColumnNames;
            MatrixTable MT;
            try
            {
                // Only the row's columns take part in matching, so the table is narrowed to them
                // when its fields differ.
                if (this.HaveSameFieldsAsRow(tblRow, false) == false) 
                { MT = this.SelectColumns(ct); }
                else { MT = this; }
            }

            catch (Exception ex) { Utility.LogError(MessageCatalog.MessageLookup.GetString(192966)); throw ex; }
            // After narrowing, the table must have exactly the row's columns in the same order,
            // because the value vectors below are matched by position.
            if (Vector<string>.IsEqual(MT.ColumnNames, tblRow.ColumnNames, false) == false)
            { throw new Exception(MessageCatalog.MessageLookup.GetString(193096)); }

            // now match the attribute value indices
            TextVector tv = tblRow.TextAttribValues;
            NumVector nv = tblRow.NumAttribValues;
            KeyVector kv = tblRow.KeyFigValues;
            TextMatrix tm = MT.TextAttribValues;
            NumMatrix nm = MT.numData;
            KeyMatrix km = MT.keyData;
            NumVector IndicesInCaller_T = new NumVector();
            NumVector IndicesInCaller_N = new NumVector();
            NumVector IndicesInCaller_K = new NumVector();
            // if all attribute vectors are empty, then just return 
            // the index vector of the caller
            NumVector Indices = new NumVector(0, 1, MT.RowCount);
            // disregard textual attributes if empty
            if (tm.IsEmpty == false)
            {
                // Indices starts as every row of MT (start 0, step 1, RowCount elements), and each
                // non-empty group of values narrows it by intersection. Example: text matches 0,
                // 2, 5 and numeric matches 2, 3, 5 leave 2 and 5. Any empty step returns an empty
                // vector at once.
                IndicesInCaller_T = TextMatrix.FindMatchingRows(tm, tv, false, MessageCatalog.MessageLookup.GetString(193198));
                if (IndicesInCaller_T.IsEmpty) { return new NumVector(); }
                Indices = NumVector.Intersection(Indices, IndicesInCaller_T);
                if (Indices.IsEmpty) { return new NumVector(); }
            }
            if (nv.IsEmpty == false)
            {
                IndicesInCaller_N = NumMatrix.FindMatchingRows(nm, nv, false);
                if (IndicesInCaller_N.IsEmpty) { return new NumVector(); }
                Indices = NumVector.Intersection(Indices, IndicesInCaller_N);
                if (Indices.IsEmpty) { return new NumVector(); }
            }
            if ((kv.IsEmpty == false))
            {
                IndicesInCaller_K = KeyMatrix.FindMatchingRows(km, kv, false);
                if (IndicesInCaller_K.IsEmpty) { return new NumVector(); }
                Indices = NumVector.Intersection(Indices, IndicesInCaller_K);
            }
            return Indices;
        }

        /// <summary>
        /// This function aggregates a key figure with respect to the sorted
        /// values of an attribute and returns the result as a matrix table
        /// with a new key figure field
        /// </summary>
        [System.Obsolete]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] internal MatrixTable AggregateByAttribute(string AttributeField, string KeyFigField, string NewKeyFigField, AggregateOption AggrOpt, out bool IfSuccess, out string Message)
        {
            // Failures in this method are reported through Message, with IfSuccess false and an
            // unchanged copy of the caller; they are not thrown.
            IfSuccess = false;
            MatrixTable OutputTable = new MatrixTable();
            Message = "";
            FieldType tp = this.GetFieldType(AttributeField);
            if (tp != FieldType.TextAttribute && tp != FieldType.DateAttribute && tp != FieldType.IntegerAttribute)
            {
                Message = MessageCatalog.MessageLookup.GetString(193208);
                return new MatrixTable(this);
            }
            FieldType res;
            res = this.GetFieldType(KeyFigField);
            if (res != FieldType.KeyFigure)
            {
                Message = MessageCatalog.MessageLookup.GetString(193308);
                return new MatrixTable(this);
            }
            if (this.HasField(NewKeyFigField) == true)
            {
                Message = MessageCatalog.MessageLookup.GetString(193402) + NewKeyFigField + MessageCatalog.MessageLookup.GetString(193434);
                return new MatrixTable(this);
            }
            // NewKeyFigField must be absent from the table but defined as a key figure in the
            // metadata.
            res = this.metaData.GetFieldType(NewKeyFigField);
            if (res != FieldType.KeyFigure)
            {
                Message = MessageCatalog.MessageLookup.GetString(193512);
                return new MatrixTable(this);
            }
            // capture the values of the keyfigure with which
            // to aggregate the resulting row
            KeyVector KeyFigs = this.ReadKeyFigColumn(KeyFigField);
            NumVector indices, order, OrderedIndices;
            TextVector tv1,tv2 = null;
            NumVector nv1, nv2;
            bool bl;
            // now use the right attribute and sort the resulting table with respect to it
            if (tp == FieldType.TextAttribute)
            {
                tv1 = this.ReadTextColumn(AttributeField);
                // sort the input textual attribute vector ascending
                tv2 = TextVector.UniqueWithIndices(tv1, out order);
                // sort the sorted vector with the original textual attribute vector
                // so that the resulting indices output vector also give the indices
                // for sorting tv1 into tv2
                Vector<string>.MapToIndices(tv1, tv2, out OrderedIndices, out bl);
            }
            else
            {
                // read the numeric attribute vector
                nv1 = this.ReadNumColumn(AttributeField);
                // sort the input numeric attribute vector
                nv2 = NumVector.UniqueValues(nv1, out order);
                // sort the sorted vector with the original numeric attribute vector
                // so that the resulting indices output vector also give the indices
                // for sorting nv1 into nv2
                NumVector.FindIndices(nv1, nv2, out OrderedIndices, out bl);
            }
            // now aggregate the keyfigure vector with respect to the ordered 
            // indices
            KeyVector OrderedKeyFigs = KeyVector.SelectElements(KeyVector.AggregateGroups(KeyFigs, OrderedIndices, AggrOpt), OrderedIndices);
            // KeyFigs is aggregated once per group of equal attribute values, and SelectElements
            // spreads the group results back over OrderedIndices so every input row gets its
            // group's value. Example with nSum: attribute b, a, b and key figure 2, 3, 4 give
            // group values 3 for a and 6 for b, so the new column reads 6, 3, 6.
            KeyMatrix OrderedKeyFigs_KM = KeyVector.VectorToOneDimMatrix(OrderedKeyFigs, RowColDirection.ColByCol);
            TableFields tf3 = new TableFields(new TextVector(), new TextVector(),
                new TextVector(NewKeyFigField), this.metaData);
            OutputTable = new MatrixTable(tf3, new TextMatrix(), new NumMatrix(), OrderedKeyFigs_KM);
            // tf3 names only the new key figure, which is appended to the columns of this table.
            OutputTable = this.AppendColumns(OutputTable);
            Message = MessageCatalog.MessageLookup.GetString(193612);
            IfSuccess = true;
            return OutputTable;
        }

        /// <summary>
        /// This function appends an attribute field of another matrix table 
        /// to the caller by matching the values of the shared attribute field
        /// with the largest index in the other matrix table
        /// </summary>
        [System.Obsolete]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] internal MatrixTable MergeAttributeField(string AttributeField, MatrixTable OtherTable, out bool IfSuccess, out string Message)
        {
            IfSuccess = false;
            MatrixTable OutputTable = new MatrixTable();
            Message = "";
            // Both tables must have the same metadata. This failure is thrown, not reported
            // through Message like the checks below.
            if (this.metaData != OtherTable.metaData)
            { throw new MetaDataMismatchException(); }
            if (AttributeField == null || AttributeField == "")
            {
                Message = MessageCatalog.MessageLookup.GetString(193686);
                return new MatrixTable(this);
            }
            if (OtherTable.IsEmpty)
            {
                Message = MessageCatalog.MessageLookup.GetString(193776);
                return new MatrixTable(this);
            }
            FieldType tp = this.metaData.GetFieldType(AttributeField);
            if (tp == FieldType.Undefined || tp == FieldType.KeyFigure)
            {
                Message = MessageCatalog.MessageLookup.GetString(193826) + AttributeField + MessageCatalog.MessageLookup.GetString(193858);
                return new MatrixTable(this);
            }
            TextVector CallerTextAttribs, CallerNumAttribs, CallerKeyFigs;
            // Matching needs a shared text or integer attribute column, so a caller without any
            // attribute fields cannot be merged.
            this.GetFieldNames(out CallerTextAttribs, out CallerNumAttribs, out CallerKeyFigs);
            // there must be the cross section of at least textual
            // and date attribute fields to conduct the merge procedure
            if (CallerTextAttribs.IsEmpty && CallerNumAttribs.IsEmpty)
            {
                Message = MessageCatalog.MessageLookup.GetString(193920);
                return new MatrixTable(this);
            }
            // if the attribute field already exists in the caller, then report that
            tp = this.GetFieldType(AttributeField);
            // If the caller already has the field, IfSuccess is true but the result is an
            // unchanged copy. Only Message tells this apart from a real merge, and
            // AggregateWithOptions carries on in that case.
            if (tp != FieldType.Undefined)
            {
                Message = MessageCatalog.MessageLookup.GetString(194020);
                IfSuccess = true;
                return new MatrixTable(this);
            }
            tp = OtherTable.GetFieldType(AttributeField);
            // Only text and integer attributes can be merged. For any other type in the other
            // table, including the field's absence there, a copy of the caller is returned.
            if (tp != FieldType.TextAttribute && tp != FieldType.IntegerAttribute)
            {
                Message = MessageCatalog.MessageLookup.GetString(194148);
                return new MatrixTable(this);
            }
            TextVector OtherTextAttribs, OtherNumAttribs, OtherKeyFigs;
            NumVector indices;
            bool IfFieldFound;
            bool IfKeyFound;
            bool success;
            int maxIndex, indexOfField;
            string LargestAttributeName;
            TextMatrix tm1, tm2;
            NumMatrix nm1, nm2;
            TextVector CallerKeyValues;
            OtherTable.GetFieldNames(out OtherTextAttribs, out OtherNumAttribs, out OtherKeyFigs);
            // now capture the field with the largest index that overlaps in both matrices
            if (tp == FieldType.TextAttribute)
            {
                // find elements of One attribute in the other attribute field
                indices = Vector<string>.FindElementsInSet(CallerTextAttribs, OtherTextAttribs, out success);
                // indices holds the positions, in the other table's text fields, of the caller's
                // text fields that the other table also has. Their maximum is the rightmost shared
                // column, whose values serve as the lookup key. With no shared field there is no
                // key to match on.
                if (indices.IsEmpty)
                {
                    Message = MessageCatalog.MessageLookup.GetString(194314);
                    return new MatrixTable(this);
                }
                // find the element in indices with the largest value
                // this index indicates the column index in the textual attribute matrix
                // of the other matrix table
                maxIndex = System.Linq.Enumerable.Max(indices.toArray);
                // now I need to find the index of the requested attribute
                indexOfField = Vector<string>.FindElementInSet(AttributeField, OtherTextAttribs, out IfFieldFound);
                // if the indexOfField value is larger then we exclude the attribute value
                if (indexOfField >= maxIndex)
                {
                    // The requested field must lie left of the shared key column in the other
                    // table's field order. A field at or right of it is not merged. Example: if
                    // the other fields are Region, Country, City and City is the rightmost shared
                    // field, maxIndex is 2, so only Region or Country can be merged.
                    Message = MessageCatalog.MessageLookup.GetString(194494);
                    return new MatrixTable(this);
                }
                // otherwise we retrieve the largest name value
                LargestAttributeName = OtherTextAttribs[maxIndex];
                // get the location of the largest attribute name in the caller
                int columnIndex = Vector<string>.FindElementInSet(LargestAttributeName, CallerTextAttribs, out IfKeyFound);
                // create textmatrix equating to the caller
                tm1 = this.textData;
                // now select textmatrix columns from both matrices
                CallerKeyValues = TextMatrix.ToVector(tm1, MatrixAlignment.nVertical, columnIndex);
                // now create matrix by appending the attribute value field from the right hand table to
                // the left hand table
                TextVector OtherFieldValues = TextMatrix.ToVector(OtherTable.textData, MatrixAlignment.nVertical, indexOfField);
                TextVector OtherKeyValues = TextMatrix.ToVector(OtherTable.textData, MatrixAlignment.nVertical, maxIndex);
                // Each caller row's key value is looked up in the other table's key column. The
                // found positions then pick the requested field's value from those same rows of
                // the other table. If the lookup does not succeed, a copy of the caller is
                // returned.
                Vector<string>.MapToIndices(CallerKeyValues, OtherKeyValues, out indices, out success);
                if (!success)
                {
                    Message = MessageCatalog.MessageLookup.GetString(194642);
                    return new MatrixTable(this);
                }
                TextVector MergedValues = TextVector.SelectElements(OtherFieldValues, indices);
                // The merged column is appended at the right of the caller's text matrix, matching
                // its name being appended last to the text attribute names below. Numeric and
                // key-figure data stay the caller's.
                TextMatrix MergedTextData = new TextMatrix(TextMatrix.AppendMatrix(tm1, TextVector.VectorToOneDimMatrix
                    (MergedValues, RowColDirection.ColByCol), MatrixAlignment.nHorizontal).toArray);
                // create the TableFields of the output matrix table
                TextVector OutputAttributeNames = TextVector.Append(CallerTextAttribs, new TextVector(AttributeField));
                TableFields tf1 = new TableFields(OutputAttributeNames, CallerNumAttribs, CallerKeyFigs, metaData);
                OutputTable = new MatrixTable(tf1, MergedTextData, this.numData, this.keyData);
            }
            if (tp == FieldType.IntegerAttribute)
            {
                // find elements of One attribute in the other attribute field
                indices = Vector<string>.FindElementsInSet(CallerNumAttribs, OtherNumAttribs, out success);
                // This is the same procedure as the text branch, run on the integer attribute
                // fields and the numeric matrix; without a shared integer field there is no key
                // column.
                if (indices.IsEmpty)
                {
                    Message = MessageCatalog.MessageLookup.GetString(194876);
                    return new MatrixTable(this);
                }
                // find the element in indices with the largest value
                // this index indicates the column index in the numeric attribute matrix
                // of the other matrix table
                maxIndex = System.Linq.Enumerable.Max(indices.toArray);
                // now I need to find the index of the requested attribute
                indexOfField = Vector<string>.FindElementInSet(AttributeField, OtherNumAttribs, out IfFieldFound);
                // if the indexOfField value is larger then we exclude the attribute value
                if (indexOfField >= maxIndex)
                {
                    Message = MessageCatalog.MessageLookup.GetString(195062);
                    return new MatrixTable(this);
                }
                // otherwise we retrieve the largest name value
                LargestAttributeName = OtherNumAttribs[maxIndex];
                // get the location of the largest attribute name in the caller
                int columnIndex = Vector<string>.FindElementInSet(LargestAttributeName, CallerNumAttribs, out IfKeyFound);
                // create nummatrix equating to the caller
                nm1 = this.numData;
                // now select nummatrix columns from both matrices
                NumVector CallerKeyNums = NumMatrix.ToVector(nm1, MatrixAlignment.nVertical, columnIndex);
                // now create matrix by appending the attribute value field from the right hand table to
                // the left hand table
                nm2 = OtherTable.numData;
                NumVector OtherFieldNums = NumMatrix.ToVector(nm2, MatrixAlignment.nVertical, indexOfField);
                NumVector OtherKeyNums = NumMatrix.ToVector(nm2, MatrixAlignment.nVertical, maxIndex);
                Vector<int>.MapToIndices(CallerKeyNums, OtherKeyNums, out indices, out success);
                if (!success)
                {
                    Message = MessageCatalog.MessageLookup.GetString(195216);
                    return new MatrixTable(this);
                }
                NumVector MergedNums = NumVector.SelectElements(OtherFieldNums, indices);
                NumMatrix MergedNumData = new NumMatrix(NumMatrix.AppendMatrix(nm1, NumVector.VectorToOneDimMatrix
                    (MergedNums, RowColDirection.ColByCol), MatrixAlignment.nHorizontal).toArray);
                TextVector OutputAttributeNames = TextVector.Append(CallerNumAttribs, new TextVector(AttributeField));
                // The new integer column goes last in both the numeric matrix and the numeric
                // attribute names, so names and columns stay aligned.
                TableFields tf1 = new TableFields(CallerTextAttribs, OutputAttributeNames, CallerKeyFigs, metaData);
                OutputTable = new MatrixTable(tf1, this.textData, MergedNumData, this.keyData);
            }
            // if we arrive here then all went well
            IfSuccess = true;
            // The type check above admits only text and integer attributes, so one of the two
            // branches has always set OutputTable by this point.
            Message = MessageCatalog.MessageLookup.GetString(195450);
            return OutputTable;
        }

        /// <summary>
        /// This function merges an attribute field of another matrix table into the caller,
        /// removes the attribute fields of the other table that follow the given attribute field
        /// and aggregates the key figures with the aggregation option given per key figure
        /// If the merge is not possible, a copy of the caller is returned
        /// </summary>
        [System.Obsolete]
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] internal MatrixTable AggregateWithOptions(string AttributeField, MatrixTable OtherTable, Dictionary<string, AggregateOption> AggrOptPerKeyFig, out bool IfSuccess, out string Message)
        {
            IfSuccess = false;
            MatrixTable OutputTable = new MatrixTable();
            Message = "";
            // check if the metadatas of both matrices are identical
            // this is necessary otherwise, we cannot combine the matrix tables
            if (this.metaData != OtherTable.metaData)
            { throw new MetaDataMismatchException(); }
            // first merge the attribute field into the caller
            MatrixTable MT = this.MergeAttributeField(AttributeField, OtherTable, out IfSuccess, out Message);
            // A failed merge returns a copy of the caller, and this method's message replaces the
            // one from MergeAttributeField.
            if (!IfSuccess)
            {
                Message = MessageCatalog.MessageLookup.GetString(195560);
                return new MatrixTable(this);
            }
            // capture the attribute type
            FieldType fieldtype = OtherTable.GetFieldType(AttributeField);
            if (fieldtype != FieldType.TextAttribute && fieldtype != FieldType.IntegerAttribute)
            {
                Message = MessageCatalog.MessageLookup.GetString(195700);
                return new MatrixTable(this);
            }
            TextVector OtherTextAttribs, OtherNumAttribs, OtherKeyFigs;
            OtherTable.GetFieldNames(out OtherTextAttribs, out OtherNumAttribs, out OtherKeyFigs);
            TextVector AttribNames;
            if (fieldtype == FieldType.TextAttribute)
            {
                AttribNames = OtherTextAttribs;
            }
            else
            {
                AttribNames = OtherNumAttribs;
            }
            bool IfFound;
            int IndexAttrib = Vector<string>.FindElementInSet(AttributeField, AttribNames, out IfFound);
            // If the attribute field is the last (most right) attribute, then the 
            // join is not possible
            if (IndexAttrib == AttribNames.nLength - 1)
            {
                Message = MessageCatalog.MessageLookup.GetString(195870);
                return new MatrixTable(this);
            }
            // extract subvector beginning with index+1
            NumVector IndicesAfterAttrib = new NumVector(IndexAttrib + 1, 1, AttribNames.nLength - IndexAttrib - 1);
            TextVector ColsToJoin = TextVector.SelectElements(AttribNames, IndicesAfterAttrib);
            TextVector MTColumns = MT.ColumnNames;
            List<string> KeyFigsToJoin = new List<string>();
            for (int i = 0; i < MTColumns.nLength; i++)
            {
                // Columns found in ColsToJoin are left out and must have the attribute's type.
                // Every other column, attribute or key figure, goes into KeyFigsToJoin.
                if (TextVector.IfValueFoundInSet(MTColumns[i], ColsToJoin, MessageCatalog.MessageLookup.GetString(196058)) == true)
                {
                    // a column to leave out must have the field type of the attribute field
                    if (MT.GetFieldType(MTColumns[i]) != fieldtype)
                    {
                        Message = MessageCatalog.MessageLookup.GetString(196068);
                        return new MatrixTable(this);
                    }
                }
                else
                {
                    KeyFigsToJoin.Add(MTColumns[i]);
                }
            }
            TextVector KeyFigsToJoin_TV = new TextVector(KeyFigsToJoin.ToArray());
            // The kept columns are selected in MT's order, and the aggregation then applies the
            // option given for each key figure in AggrOptPerKeyFig.
            OutputTable = MT.SelectColumns(KeyFigsToJoin_TV).AggregateKeyFigures(AggrOptPerKeyFig);
            Message = MessageCatalog.MessageLookup.GetString(196156);
            IfSuccess = true;
            return OutputTable;
        }
    }
}
