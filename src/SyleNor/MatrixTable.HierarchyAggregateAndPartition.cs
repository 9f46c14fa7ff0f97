/*
 * Derives a new key-figure column by aggregating an existing key figure over the groups formed by
 * a reference attribute, and cuts tables down to chosen rows or columns. The static hierarchy
 * entry point checks that the attribute is the most detailed field of exactly one hierarchy. It
 * then builds that hierarchy's table from the shared metadata and hands off to the instance
 * aggregation. That aggregation merges the hierarchy fields in, groups rows by attribute value and
 * writes each group's aggregate back onto every row of the group. Row and column partitioning copy
 * the selected slices of the text, numeric and key-figure parts into a new table over the same
 * metadata, and wrap any failure in an exception that names the method.
 */
using System;
using System.Data;

using System.Runtime.CompilerServices;

namespace SyleNor
{
    public sealed partial class MatrixTable
    {
        /// <summary>
        /// Returns the merged table plus one key-figure column named OutputKeyFigName, in which
        /// each row carries the aggregate of InputKeyFigName over all rows sharing its RefAttribute
        /// value. Validation failures do not throw: they set Warning, leave IfSuccess false and
        /// return a table built from this one. Only a metadata mismatch throws.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Obsolete]
        internal MatrixTable AggregateKeyFigure(string RefAttribute, string InputKeyFigName, string OutputKeyFigName, MatrixTable HierarchyTbl, AggregateOption AggrOpt, out bool IfSuccess, out string Warning)
        {
            MatrixTable ResultTbl;
            FieldType fieldType;
            MatrixTable MergedTbl;
            KeyVector HierarchyKeyFigValues;

            // IfSuccess starts false so that every early return below reports failure; only the
            // final block sets it true.
            IfSuccess = false;
            ResultTbl = new MatrixTable();
            Warning = "";

            // This compares references, not contents, so a separate MetaData object with equal
            // contents still throws.
            if (!object.ReferenceEquals(metaData, HierarchyTbl.metaData))
            {
                throw new MetaDataMismatchException();
            }

            fieldType = GetFieldType(InputKeyFigName);
            if (fieldType != FieldType.KeyFigure)
            {
                Warning = "InputKeyFigName is not a key figure.";
                return new MatrixTable(this);
            }

            fieldType = GetFieldType(OutputKeyFigName);
            // Undefined means no field of that name exists yet, so the new column cannot clash
            // with an existing text, numeric or key-figure field.
            if (fieldType != FieldType.Undefined)
            {
                Warning = "OutputKeyFigName is already defined.";
                return new MatrixTable(this);
            }

            // Later steps read from MergedTbl rather than this, and the warning produced by the
            // merge is replaced by the generic message below.
            MergedTbl = MergeAttributeField(RefAttribute, HierarchyTbl, out IfSuccess, out Warning);
            if (!IfSuccess)
            {
                Warning = "Arguments are either invalids or not compatibles, or previously used; please check the table fields names.";
                return new MatrixTable(this);
            }

            // The attribute's type is taken from the merged table, because the column may have
            // entered through the merge.
            fieldType = MergedTbl.GetFieldType(RefAttribute);
            HierarchyKeyFigValues = MergedTbl.ReadKeyFigColumn(InputKeyFigName);

            // Attribute may otherwise contain duplicate values
            TextVector Attribute, AttributeOrg;
            NumVector AttributeNum, AttributeOrgNum;
            bool Dum;
            // Both branches leave AttributeNum holding a group number for each row, derived from
            // its attribute value, so text and numeric attributes share one aggregation path.
            if (fieldType == FieldType.TextAttribute)
            {
                Attribute = MergedTbl.ReadTextColumn(RefAttribute);
                AttributeOrg = TextVector.UniqueWithIndices(Attribute, out AttributeOrgNum);
                TextVector.MapToIndices(Attribute, AttributeOrg, out AttributeNum, out Dum);
            }
            else
            {
                AttributeNum = MergedTbl.ReadNumColumn(RefAttribute);
                NumVector AttributeOrgIndex = NumVector.UniqueValues(AttributeNum, out AttributeOrgNum);
                NumVector.FindIndices(AttributeNum, AttributeOrgIndex, out AttributeNum, out Dum);
            }
            KeyVector ResultKeyFigVal, ResultKeyFigVal2;
            // Produces one aggregate per group using AggrOpt. For example, rows with values A, B,
            // A mapped to groups 0, 1, 0 and key figures 5, 4, 2 give group sums of 7 and 4.
            ResultKeyFigVal = KeyVector.AggregateGroups(
                HierarchyKeyFigValues,
                AttributeNum,
                AggrOpt);

            // Indexing the per-group results by each row's group number spreads them back to row
            // length, giving 7, 4, 7 in that example, so the new column lines up with MergedTbl's
            // rows.
            ResultKeyFigVal2 = KeyVector.SelectElements(ResultKeyFigVal, AttributeNum);
            // AppendColumns takes a table, so the vector is reshaped into a one-column key matrix.
            KeyMatrix ResultKeyFigVal3 = KeyVector.VectorToOneDimMatrix(ResultKeyFigVal2, RowColDirection.ColByCol);
            // The field list declares only the output key figure and reuses this table's metadata,
            // matching the empty text and numeric matrices passed with it.
            TableFields TblFields = new TableFields(new TextVector(), new TextVector(), new TextVector(OutputKeyFigName, new string[0]), metaData);

            ResultTbl = MergedTbl.AppendColumns(new MatrixTable(TblFields, new TextMatrix(), new NumMatrix(), ResultKeyFigVal3));

            Warning = "";
            IfSuccess = true;
            return ResultTbl;
        }

        /// <summary>
        /// Aggregates over a hierarchy stored in the table's metadata. RefAttribute must appear in
        /// exactly one hierarchy and be its last field, or this throws instead of returning a
        /// warning. Success and warnings then come from AggregateKeyFigure.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Obsolete]
        public static MatrixTable AggregateKey_B(MatrixTable Tbl, string RefAttribute, string InputKeyFigName, string OutputKeyFigName, AggregateOption AggrOpt, out bool IfSuccess, out string Warnings)
        {
            TextVector[] Hierarchy = Tbl.metaData.HierarchyFields;
            string Warning;
            NumVector HierNums, HierLevels;
            bool IfAttrInHier = MetaData.FindInHierarchies(RefAttribute, Hierarchy, out HierNums, out  HierLevels, out Warning);

            if (!IfAttrInHier)
            {
                throw new System.Exception("Refence attribute field " + RefAttribute + " not found in this table. " + Warning);
            }
            if (HierNums.nLength > 1)
            {
                throw new System.Exception(RefAttribute + " must only be one attribute. It cannot be a stacked attribute.");
            }
            // Levels count from zero, so for a hierarchy of three fields only level 2 passes.
            if (HierLevels[0] < Hierarchy[HierNums[0]].nLength - 1)
            {
                // reference attribute must be the hierarchy component with the most detailed information
                throw new System.Exception(RefAttribute + " is not the I-Hierarchy attribute with the most detailed information.");
            }
            // The hierarchy table holds only the hierarchy fields, its integer levels in the
            // numeric part, and shares Tbl.metaData, which is what lets the reference check in
            // AggregateKeyFigure pass.
            MatrixTable HierarchyTbl = Tbl.metaData.GetHierarchyTable(HierNums[0]);
            return Tbl.AggregateKeyFigure(RefAttribute, InputKeyFigName, OutputKeyFigName, HierarchyTbl, AggrOpt, out IfSuccess, out Warnings);
        }

        /// <summary>
        /// Returns a table with the same fields that holds only the rows listed in RowIndices. An
        /// empty index vector yields an empty table that still carries this table's fields. Every
        /// failure, including the checks inside the try, surfaces as one Exception, for example
        /// "MatrixTable.PartitionRow failed. RowIndices are not valid. No data for manipulation."
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Obsolete]
        public MatrixTable PartitionRow(NumVector RowIndices)
        {
            try
            {
                if (RowIndices == null)
                {
                    throw new System.Exception("RowIndices is not initialized.");
                }
                if (RowIndices.IsEmpty)
                {
                    return MatrixTable.CreateEmptyTable(tableFields);
                }
                // Indices must lie between 0 and RowCount - 1, so for a table of 4 rows an index
                // of 4 fails here.
                if (!NumVector.IsInRange(RowIndices, this.RowCount - 1, 0))
                {
                    throw new System.Exception("RowIndices are not valid.");
                }

                TextMatrix TextData = new TextMatrix();
                NumMatrix NumData = new NumMatrix();
                KeyMatrix KeyData = new KeyMatrix();

                // Each part is sliced only when it holds data, so a table without text fields
                // keeps an empty TextMatrix instead of calling SelectRows on it.
                if (!this.textData.IsEmpty)
                {
                    TextData = TextMatrix.SelectRows(this.textData, RowIndices);
                }
                if (!this.numData.IsEmpty)
                {
                    NumData = NumMatrix.SelectRows(this.numData, RowIndices);
                }
                if (!this.keyData.IsEmpty)
                {
                    KeyData = KeyMatrix.SelectRows(this.keyData, RowIndices);
                }

                return new MatrixTable(this.tableFields, TextData, NumData, KeyData);
            }
            catch (System.Exception ex)
            {
                throw new System.Exception("MatrixTable.PartitionRow failed. " + ex.Message + " No data for manipulation.");
            }
        }

        /// <summary>
        /// Rejects a null or empty table before delegating; this exception is raised outside the
        /// instance method's try, so it is not wrapped a second time.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Obsolete]
        public static MatrixTable PartitionRow(MatrixTable tbl, NumVector RowIndices)
        {
            if (tbl == null || tbl.IsEmpty)
            {
                throw new System.Exception("MatrixTable.PartitionRow failed. Table is not initialized.");
            }
            return tbl.PartitionRow(RowIndices);
        }

        /// <summary>
        /// Returns a table restricted to the named columns. It rebuilds the field list and data of
        /// the text, numeric and key-figure parts separately, so each kept column stays in its own
        /// part. An empty name list returns a default table with no fields, unlike PartitionRow,
        /// which keeps the fields. Names must all exist and be distinct, and failures are wrapped
        /// as in PartitionRow.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Obsolete]
        public MatrixTable PartitionColumn(TextVector ColumnNames)
        {
            try
            {
                if (ColumnNames == null)
                {
                    throw new System.Exception("ColumnNames is not initialized.");
                }
                if (ColumnNames.IsEmpty)
                {
                    return new MatrixTable();
                }
                if (!TextVector.IfV2containsV1(ColumnNames, this.ColumnNames))
                {
                    throw new System.Exception("ColumnNames are not valid.");
                }
                if (!TextVector.IsUnique(ColumnNames))
                {
                    throw new System.Exception("The column names are not unique.");
                }

                TextVector TxtFlds, NumFlds, KeyFigs;
                this.GetFieldNames(out TxtFlds, out NumFlds, out KeyFigs);

                NumVector Indices;
                bool IfAllFound;
                TextVector TextFields_n = new TextVector();
                TextVector NumFields_n = new TextVector();
                TextVector KeyFigs_n = new TextVector();

                TextMatrix TextData = new TextMatrix();
                NumMatrix NumData = new NumMatrix();
                KeyMatrix KeyData = new KeyMatrix();

                // For each part, Indices gives the positions of the requested names within that
                // part's field list, and the same positions select both the field names and the
                // data columns, which keeps names and data aligned.
                if (!TxtFlds.IsEmpty)
                {
                    Indices = TextVector.FindElementsInSet(ColumnNames, TxtFlds, out IfAllFound);
                    if (!Indices.IsEmpty)
                    {
                        TextFields_n = TextVector.SelectElements(TxtFlds, Indices);
                        TextData = TextMatrix.SelectColumns(this.textData, Indices);
                    }
                }
                if (!NumFlds.IsEmpty)
                {
                    Indices = TextVector.FindElementsInSet(ColumnNames, NumFlds, out IfAllFound);
                    if (!Indices.IsEmpty)
                    {
                        NumFields_n = TextVector.SelectElements(NumFlds, Indices);
                        NumData = NumMatrix.SelectColumns(this.numData, Indices);
                    }
                }
                if (!KeyFigs.IsEmpty)
                {
                    Indices = TextVector.FindElementsInSet(ColumnNames, KeyFigs, out IfAllFound);
                    if (!Indices.IsEmpty)
                    {
                        KeyFigs_n = TextVector.SelectElements(KeyFigs, Indices);
                        KeyData = KeyMatrix.SelectColumns(this.keyData, Indices);
                    }
                }

                // The new fields reuse this table's metadata, so the result still passes reference
                // checks such as the one in AggregateKeyFigure.
                TableFields fieldnames = new TableFields(TextFields_n, NumFields_n, KeyFigs_n, metaData);
                return new MatrixTable(fieldnames, TextData, NumData, KeyData);
            }
            catch (System.Exception ex)
            {
                throw new System.Exception("MatrixTable.PartitionColumn failed. " + ex.Message + " No data for manipulation.");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Obsolete]
        public static MatrixTable PartitionColumn(MatrixTable tbl, TextVector ColumnNames)
        {
            return tbl.PartitionColumn(ColumnNames);
        }

        /// <summary>
        /// Rounds to DigitCount decimals with Math.Round(double, int), which rounds midpoints to
        /// even: with DigitCount 0, 0.5 becomes 0 and 1.5 becomes 2. A DigitCount outside 0 to 15
        /// makes Math.Round throw ArgumentOutOfRangeException.
        /// </summary>
        private sealed class DigitRounderPrimary
        {
            public int DigitCount;

            public double RoundValue(double x)
            {
                return Math.Round(x, DigitCount);
            }
        }

        /// <summary>
        /// Rounds exactly as DigitRounderPrimary does, midpoint to even with DigitCount decimals,
        /// but keeps its own DigitCount.
        /// </summary>
        private sealed class DigitRounderSecondary
        {
            public int DigitCount;

            public double RoundValue(double x)
            {
                return Math.Round(x, DigitCount);
            }
        }
    }
}
