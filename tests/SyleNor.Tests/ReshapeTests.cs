/*
 * Exercises MatrixTable's reshaping operations on the five-row sales table and field definitions
 * from Sample: selecting, partitioning, appending, ordering, editing columns and splitting into
 * sub-tables. Each test builds a table, applies an operation, and compares column names and
 * per-row values read back through Col as invariant text. Tests that combine two tables build both
 * from one MetaData instance, because a second Sample.Meta() call yields separate metadata, which
 * the mistake tests expect to be rejected. The assembly attribute in Sample.cs turns off parallel
 * runs, so these tests run one at a time.
 */
using System;
using System.Globalization;
using System.Linq;
using SyleNor;
using Xunit;

#pragma warning disable CS0612 // PartitionRow / PartitionColumn are marked obsolete but are jobs of their own

namespace SyleNor.Tests
{
    /// <summary>Reshaping tables: columns and rows, append, order, column edits, sub-tables.</summary>
    public class ReshapeTests
    {
        /// <summary>
        /// Wraps column names into a TextVector for the selection, exclusion and sub-table calls.
        /// </summary>
        private static TextVector V(params string[] s) { return TextVector.CreateVectorWithElements(s); }
        /// <summary>
        /// Wraps row indices into a NumVector; the indices refer to Sample.Sales rows 0 to 4.
        /// </summary>
        private static NumVector I(params int[] i) { return new NumVector(i); }
        /// <summary>
        /// Expected arrays are compared in ColumnNames_arr order, which the tests show is not
        /// always the requested order (see SelectColumns and ReOrderColumns).
        /// </summary>
        private static string[] Names(MatrixTable t) { return t.ColumnNames_arr; }
        /// <summary>
        /// Five copies, one per row of Sample.Sales, for checking that a new column is filled on
        /// every row.
        /// </summary>
        private static string[] Five(string x) { return Enumerable.Repeat(x, 5).ToArray(); }

        /// <summary>The values of one column, row by row, as invariant text.</summary>
        private static string[] Col(MatrixTable t, string field)
        {
            // Reads one cell per row and formats it with the invariant culture, so 2.5 comes out
            // as "2.5" and 120.0 as "120" on any machine. Date cells come out as the number
            // Sample.Day gives.
            return Enumerable.Range(0, t.RowCount)
                .Select(r => Convert.ToString(t.GetFieldValue(field, r), CultureInfo.InvariantCulture)).ToArray();
        }

        /// <summary>Sample metadata plus spare fields for renaming and new columns.</summary>
        private static MetaData Meta2()
        {
            // Each call returns new metadata. The extra fields give a rename or insert target of
            // each kind: area (text), qty (integer) and price (key figure).
            MetaData md = Sample.Meta();
            md.AddNewField("area", FieldType.TextAttribute);
            md.AddNewField("qty", FieldType.IntegerAttribute);
            md.AddNewField("price", FieldType.KeyFigure);
            return md;
        }

        /// <summary>Three text and three key figures: room for a 3-cycle.</summary>
        private static MatrixTable Wide(MetaData md)
        {
            // Two rows and no integer or date column, so each kind of column can be rotated by one
            // place while the column groups stay intact.
            return MatrixTable.CreateTableWithElements_A(
                TableFields.CreateTableFields(md, "region", "product", "area", "sales", "cost", "price"),
                "n1", "p1", "a1", 1.0, 2.0, 3.0,
                "n2", "p2", "a2", 4.0, 5.0, 6.0);
        }

        // 1. columns and rows

        [Fact]
        public void SelectColumns_GroupsByTypeAndKeepsValues()
        {
            // Requested as sales, region, year, but expected back as region, year, sales: the text
            // column comes first, then the integer column, then the key figure.
            MatrixTable t = Sample.Sales().SelectColumns(V("sales", "region", "year"));
            Assert.Equal(new[] { "region", "year", "sales" }, Names(t));
            Assert.Equal(new[] { "north", "north", "south", "south", "south" }, Col(t, "region"));
            Assert.Equal(new[] { "120", "80", "50", "70", "30" }, Col(t, "sales"));
        }

        [Fact]
        public void ExcludeColumns_AndExcludeColumn_DropOnlyThoseNamed()
        {
            MatrixTable s = Sample.Sales();
            // Dropping product and cost leaves the other four columns in their original order.
            MatrixTable t = MatrixTable.ExcludeColumns(s, V("product", "cost"));
            Assert.Equal(new[] { "region", "year", "day", "sales" }, Names(t));
            // Excluding sales must leave cost with the source values 100, 60, 45, 50, 35.
            Assert.Equal(new[] { "100", "60", "45", "50", "35" }, Col(s.ExcludeColumn("sales"), "cost"));
            Assert.Equal(new[] { "region", "product", "year", "sales", "cost" }, Names(MatrixTable.ExcludeColumn(s, "day")));
        }

        [Fact]
        public void SelectRows_PicksRowsInGivenOrder()
        {
            // Row order follows the index list: row 4 (pears, 30), then row 0 (apples, 120), then
            // row 3 (apples, 70).
            MatrixTable t = MatrixTable.SelectRows(Sample.Sales(), I(4, 0, 3));
            Assert.Equal(new[] { "pears", "apples", "apples" }, Col(t, "product"));
            Assert.Equal(new[] { "30", "120", "70" }, Col(t, "sales"));
        }

        [Fact]
        public void Partition_CutsRowsAndColumns()
        {
            MatrixTable s = Sample.Sales();
            // Rows 1 and 3 give (pears, 80) and (apples, 70). The columns come back as product
            // then sales, not in the requested order.
            MatrixTable t = MatrixTable.PartitionTable(s, V("sales", "product"), I(1, 3));
            Assert.Equal(new[] { "product", "sales" }, Names(t));
            Assert.Equal(new[] { "pears", "apples" }, Col(t, "product"));
            Assert.Equal(new[] { "80", "70" }, Col(t, "sales"));
            // The instance form with one column and row 2 leaves a single cell, cost 45.
            Assert.Equal(new[] { "45" }, Col(s.Partition(V("cost"), I(2)), "cost"));
        }

        [Fact]
        public void PartitionRow_AndPartitionColumn()
        {
            MatrixTable s = Sample.Sales();
            // PartitionRow keeps every column and takes rows 2 then 1, so cost reads 45 then 60.
            MatrixTable r = MatrixTable.PartitionRow(s, I(2, 1));
            Assert.Equal(Names(s), Names(r));
            Assert.Equal(new[] { "45", "60" }, Col(r, "cost"));
            // PartitionColumn keeps all five rows but returns the three columns as product, day,
            // cost.
            MatrixTable c = MatrixTable.PartitionColumn(s, V("cost", "day", "product"));
            Assert.Equal(new[] { "product", "day", "cost" }, Names(c));
            Assert.Equal(new[] { "100", "60", "45", "50", "35" }, Col(c, "cost"));
        }

        [Fact]
        public void ColumnsAndRows_Mistakes()
        {
            MatrixTable s = Sample.Sales();
            // ThrowsAny accepts any exception type, so these lines pin only that the call fails.
            // The cases are an unknown name, a repeated name, row 5 of a 0–4 table, an empty
            // table, a negative index, an unknown column and an empty name.
            Assert.ThrowsAny<Exception>(() => s.SelectColumns(V("region", "nosuch")));
            Assert.ThrowsAny<Exception>(() => s.SelectColumns(V("region", "region")));
            Assert.ThrowsAny<Exception>(() => s.SelectRows(I(0, 5)));
            Assert.ThrowsAny<Exception>(() => MatrixTable.SelectRows(new MatrixTable(), I(0)));
            Assert.ThrowsAny<Exception>(() => MatrixTable.PartitionTable(new MatrixTable(), V("region"), I(0)));
            Assert.ThrowsAny<Exception>(() => s.PartitionRow(I(-1)));
            Assert.ThrowsAny<Exception>(() => s.PartitionColumn(V("nosuch")));
            Assert.ThrowsAny<Exception>(() => MatrixTable.ExcludeColumn(s, ""));
        }

        [Fact]
        public void ColumnsAndRows_EmptyRequests()
        {
            MatrixTable s = Sample.Sales();
            // no rows keep the fields, no columns give a table without fields
            MatrixTable noRows = s.SelectRows(new NumVector());
            Assert.Equal(Names(s), Names(noRows));
            Assert.Equal(0, noRows.RowCount);
            Assert.True(s.SelectColumns(new TextVector()).IsEmpty);
            Assert.True(s.ExcludeColumns(s.ColumnNames).IsEmpty);
            // Excluding nothing keeps all column names.
            Assert.Equal(Names(s), Names(s.ExcludeColumns(new TextVector())));
        }

        // 2. append

        [Fact]
        public void AppendRows_StacksRowsMatchingColumnsByName()
        {
            MetaData md = Sample.Meta();
            MatrixTable s = Sample.Sales(md);
            MatrixTable top = s.SelectRows(I(0, 1));
            // the second table has its columns in another order
            MatrixTable bottom = s.SelectRows(I(4, 2)).ReOrderColumns(
                TableFields.CreateTableFields(md, "product", "region", "day", "year", "cost", "sales"));
            MatrixTable t = MatrixTable.AppendRowsToTable(top, bottom);
            Assert.Equal(Names(s), Names(t));
            Assert.Equal(new[] { "north", "north", "south", "south" }, Col(t, "region"));
            Assert.Equal(new[] { "2024", "2024", "2025", "2024" }, Col(t, "year"));
            Assert.Equal(new[] { "100", "60", "35", "45" }, Col(t, "cost"));
            // Appending an empty table on either side leaves top's two rows, so the two counts sum
            // to 2 + 2 = 4.
            Assert.Equal(4, top.AppendRows(new MatrixTable()).RowCount + new MatrixTable().AppendRows(top).RowCount);

            // columns rotated (a 3-cycle) in the second table are matched by name too
            MetaData md2 = Meta2();
            MatrixTable w = Wide(md2);
            // Every column in w2 sits in another position than in w, so a match by position
            // instead of by name would put area values under region.
            MatrixTable w2 = Wide(md2).ReOrderColumns(TableFields.CreateTableFields(md2, "area", "region", "product", "price", "sales", "cost"));
            MatrixTable ww = w.AppendRows(w2);
            Assert.Equal(new[] { "a1", "a2", "a1", "a2" }, Col(ww, "area"));
            Assert.Equal(new[] { "3", "6", "3", "6" }, Col(ww, "price"));
        }

        [Fact]
        public void AppendColumns_PutsColumnsSideBySide()
        {
            MatrixTable s = Sample.Sales();
            MatrixTable left = s.SelectColumns(V("region", "sales"));
            MatrixTable right = s.SelectColumns(V("product", "year", "cost"));
            // left (region, sales) plus right (product, year, cost) is expected as region,
            // product, year, sales, cost. Columns of one kind come together, left's before
            // right's.
            MatrixTable t = MatrixTable.AppendColumnsToTable(left, right);
            Assert.Equal(new[] { "region", "product", "year", "sales", "cost" }, Names(t));
            Assert.Equal(new[] { "north", "north", "south", "south", "south" }, Col(t, "region"));
            Assert.Equal(new[] { "apples", "pears", "apples", "apples", "pears" }, Col(t, "product"));
            Assert.Equal(new[] { "100", "60", "45", "50", "35" }, Col(t, "cost"));
        }

        [Fact]
        public void Append_Mistakes()
        {
            MatrixTable s = Sample.Sales();
            // overlapping columns
            Exception e = Assert.ThrowsAny<Exception>(() => s.SelectColumns(V("region", "sales")).AppendColumns(s.SelectColumns(V("sales"))));
            Assert.Contains("AppendColumns", e.Message);
            // unequal row counts
            Assert.ThrowsAny<Exception>(() => s.SelectColumns(V("region")).AppendColumns(s.SelectColumns(V("sales")).SelectRows(I(0))));
            // other field set, other metadata
            Assert.ThrowsAny<Exception>(() => s.AppendRows(s.SelectColumns(V("region", "sales"))));
            // Sample.Sales() without an argument makes its own metadata through Meta(). The field
            // names are identical, but the metadata object differs, and appending is still
            // expected to fail.
            Assert.ThrowsAny<Exception>(() => s.AppendRows(Sample.Sales()));
            Assert.ThrowsAny<Exception>(() => s.SelectColumns(V("region")).AppendColumns(Sample.Sales().SelectColumns(V("sales"))));
        }

        // 3. order

        [Fact]
        public void ReOrderColumns_FollowsTheGivenFields()
        {
            MetaData md = Sample.Meta();
            MatrixTable s = Sample.Sales(md);
            // The given order is cost, product, day, region, year, sales, but the result is
            // product, region, day, year, cost, sales. Day values must move with their column
            // unchanged.
            MatrixTable t = MatrixTable.ReOrderColumns(s, TableFields.CreateTableFields(md, "cost", "product", "day", "region", "year", "sales"));
            Assert.Equal(new[] { "product", "region", "day", "year", "cost", "sales" }, Names(t));
            Assert.Equal(Col(s, "day"), Col(t, "day"));

            // a rotation, on a table without integer columns
            MatrixTable w = Wide(Meta2());
            // Using w.metaData ties the requested fields to the table's own metadata, as the
            // AppendRows test does with md2.
            MatrixTable r = w.ReOrderColumns(TableFields.CreateTableFields(w.metaData, "area", "region", "product", "price", "sales", "cost"));
            Assert.Equal(new[] { "area", "region", "product", "price", "sales", "cost" }, Names(r));
            Assert.Equal(new[] { "a1", "a2" }, Col(r, "area"));
            Assert.Equal(new[] { "3", "6" }, Col(r, "price"));
        }

        [Fact]
        public void SortRows_DefaultSortsByAttributesTextFirst()
        {
            // product before day; day first would give rows 0, 1, 2, 3, 4
            MatrixTable s = Sample.Sales().SelectColumns(V("product", "day", "sales"));
            // Sorting by product then day gives the apples rows 0, 2, 3, then the pears rows 1, 4.
            // Since days rise with the row index, sorting by day first would instead give 0 to 4,
            // so this order shows which column leads.
            MatrixTable sorted = s.SelectRows(I(0, 2, 3, 1, 4));
            MatrixTable mixed = s.SelectRows(I(3, 1, 4, 0, 2));
            MatrixTable t = MatrixTable.SortRows(mixed);
            Assert.Equal(Names(sorted), Names(t));
            foreach (string c in Names(t))
                Assert.Equal(Col(sorted, c), Col(t, c));
            // the input keeps its order
            Assert.Equal(new[] { "70", "80", "30", "120", "50" }, Col(mixed, "sales"));
        }

        [Theory]
        [InlineData("sales DESC", "north,north,south,south,south", "120,80,70,50,30")]
        [InlineData("product DESC, year DESC, sales", "south,north,south,south,north", "30,80,70,50,120")]
        public void SortRows_WithSortString(string sort, string regions, string sales)
        {
            // In the second case, pears come first: row 4 (2025, 30) before row 1 (2024, 80). Then
            // the apples: row 3 (2025, 70), then rows 2 and 0 of 2024 by ascending sales, 50
            // before 120.
            MatrixTable t = Sample.Sales().SelectRows(I(2, 4, 0, 3, 1)).SortRows(sort);
            Assert.Equal(regions.Split(','), Col(t, "region"));
            Assert.Equal(sales.Split(','), Col(t, "sales"));
        }

        [Fact]
        public void UniqueAttributeRows_DropsKeyFiguresAndRepeats()
        {
            MatrixTable s = Sample.Sales().SelectColumns(V("region", "product", "sales"));
            NumVector ind1, indU;
            // Rows 2 and 3 share (south, apples), so ind1 maps both to unique row 2. indU maps
            // unique row 2 to row 2 and unique row 3 (south, pears) to row 4. The key figure sales
            // is dropped from u.
            MatrixTable u = MatrixTable.UniqueAttributeRows(s, out ind1, out indU);
            Assert.Equal(new[] { "region", "product" }, Names(u));
            Assert.Equal(new[] { "north", "north", "south", "south" }, Col(u, "region"));
            Assert.Equal(new[] { "apples", "pears", "apples", "pears" }, Col(u, "product"));
            // row -> its unique row; unique row -> a source row
            Assert.Equal(new[] { 0, 1, 2, 2, 3 }, ind1.toArray);
            Assert.Equal(new[] { 0, 1, 2, 4 }, indU.toArray);
        }

        [Fact]
        public void UniqueAttributeRows_IntegersCountWithText()
        {
            MatrixTable s = Sample.Sales().SelectColumns(V("product", "year"));
            NumVector ind1, indU;
            // The (product, year) pairs are apples/2024 in rows 0 and 2, then pears/2024,
            // apples/2025 and pears/2025, giving 4. Year alone gives 2, one row gives 1, and a
            // table with only a key figure has no attribute columns, so the result reports
            // IsEmpty.
            Assert.Equal(4, MatrixTable.UniqueAttributeRows(s, out ind1, out indU).RowCount);
            Assert.Equal(2, MatrixTable.UniqueAttributeRows(s.SelectColumns(V("year")), out ind1, out indU).RowCount);
            Assert.Equal(1, MatrixTable.UniqueAttributeRows(s.SelectRows(I(3)), out ind1, out indU).RowCount);
            Assert.True(MatrixTable.UniqueAttributeRows(Sample.Sales().SelectColumns(V("sales")), out ind1, out indU).IsEmpty);
        }

        [Fact]
        public void ShuffleRows_SameSeedSameOrder()
        {
            MatrixTable s = Sample.Sales();
            // The static and instance forms with the same arguments must give the same order. The
            // third argument 8 instead of 7 must give another order, and 7 must move at least one
            // row.
            MatrixTable a = MatrixTable.ShuffleRows(s, 20, 7);
            MatrixTable b = s.ShuffleRows(20, 7);
            Assert.Equal(Col(a, "sales"), Col(b, "sales"));
            Assert.NotEqual(Col(a, "sales"), Col(s.ShuffleRows(20, 8), "sales"));
            Assert.NotEqual(Col(s, "sales"), Col(a, "sales"));
            // same rows, only moved: the cells of a row stay together
            Func<MatrixTable, string[]> rows = x => Enumerable.Range(0, 5)
                .Select(r => Col(x, "product")[r] + Col(x, "sales")[r] + Col(x, "cost")[r]).OrderBy(y => y).ToArray();
            Assert.Equal(rows(s), rows(a));
            // With a second argument of 0 the rows keep their original order.
            Assert.Equal(Col(s, "sales"), Col(s.ShuffleRows(0, 7), "sales"));
        }

        [Fact]
        public void Order_Mistakes()
        {
            MetaData md = Sample.Meta();
            MatrixTable s = Sample.Sales(md);
            // The cases are an unknown sort field, shuffling an empty table, and reordering with
            // fields that cover only two of the six columns.
            Assert.ThrowsAny<Exception>(() => s.SortRows("nosuch"));
            Assert.ThrowsAny<Exception>(() => MatrixTable.ShuffleRows(new MatrixTable(), 3));
            Assert.ThrowsAny<Exception>(() => s.ReOrderColumns(TableFields.CreateTableFields(md, "region", "sales")));
        }

        // 4. edit columns

        [Fact]
        public void RenameColumn_KeepsValuesAndPlace()
        {
            // Meta2 provides the target names. before is taken first and must keep "region" after
            // the rename, while s itself is renamed in place and keeps its column positions.
            MatrixTable s = Sample.Sales(Meta2());
            MatrixTable before = s.SelectRows(I(0));
            MatrixTable.RenameColumn(s, "region", "area");
            Assert.Equal("region", Names(before)[0]);
            Assert.Equal(new[] { "area", "product", "year", "day", "sales", "cost" }, Names(s));
            Assert.Equal(new[] { "north", "north", "south", "south", "south" }, Col(s, "area"));
            // Each rename stays within one kind: text to text, integer to integer and key figure
            // to key figure.
            s.RenameColumn("year", "qty");
            Assert.Equal(new[] { "2024", "2024", "2024", "2025", "2025" }, Col(s, "qty"));
            s.RenameColumn("cost", "price");
            Assert.Equal(new[] { "area", "product", "qty", "day", "sales", "price" }, Names(s));
            Assert.Equal(new[] { "100", "60", "45", "50", "35" }, Col(s, "price"));
        }

        [Fact]
        public void CopyColumnValues_CopiesEachType()
        {
            MatrixTable s = Sample.Sales();
            // The argument order is source then target: cost is overwritten with the sales values
            // and s changes in place.
            MatrixTable.CopyColumnValues(s, "sales", "cost");
            Assert.Equal(new[] { "120", "80", "50", "70", "30" }, Col(s, "cost"));
            s.CopyColumnValues("product", "region");
            Assert.Equal(new[] { "apples", "pears", "apples", "apples", "pears" }, Col(s, "region"));
            // Inserting qty with 1 gives an integer target, into which year's values are then
            // copied.
            MatrixTable q = MatrixTable.InsertNewColumn(Sample.Sales(Meta2()), "qty", 1);
            q.CopyColumnValues("year", "qty");
            Assert.Equal(new[] { "2024", "2024", "2024", "2025", "2025" }, Col(q, "qty"));
        }

        [Fact]
        public void InsertNewColumn_AllFourForms()
        {
            // s keeps only region and sales. The text column area is expected after region, and
            // the key figure price is expected at the end.
            MatrixTable s = Sample.Sales(Meta2()).SelectColumns(V("region", "sales"));
            MatrixTable t = MatrixTable.InsertNewColumn(s, "area", "west");
            Assert.Equal(new[] { "region", "area", "sales" }, Names(t));
            Assert.Equal(Five("west"), Col(t, "area"));
            t = MatrixTable.InsertNewColumn(s, "qty", 7);
            Assert.Equal(Five("7"), Col(t, "qty"));
            t = MatrixTable.InsertNewColumn(s, "price", 2.5);
            Assert.Equal(new[] { "region", "sales", "price" }, Names(t));
            Assert.Equal(Five("2.5"), Col(t, "price"));
            // the mixed form takes the kind from the metadata
            t = MatrixTable.InsertNewColumn(s, "Price", "x", 3, 1.5);
            Assert.Equal(Five("1.5"), Col(t, "price"));
            t = MatrixTable.InsertNewColumn(s, "qty", "x", 3, 1.5);
            Assert.Equal(Five("3"), Col(t, "qty"));
            t = MatrixTable.InsertNewColumn(s, "area", "x", 3, 1.5);
            Assert.Equal(Five("x"), Col(t, "area"));
            // the source table is left as it was
            Assert.Equal(new[] { "region", "sales" }, Names(s));
        }

        [Fact]
        public void EditColumns_Mistakes()
        {
            MatrixTable s = Sample.Sales(Meta2());
            // The cases are an unknown source, a target that is already a column, a
            // text-to-integer rename and a field not in the metadata. Copying year into day
            // crosses kinds, and price is defined in the metadata but is not a column of s.
            Assert.ThrowsAny<Exception>(() => s.RenameColumn("nosuch", "area"));
            Assert.ThrowsAny<Exception>(() => s.RenameColumn("region", "product"));
            Assert.ThrowsAny<Exception>(() => s.RenameColumn("region", "qty"));
            Assert.ThrowsAny<Exception>(() => s.RenameColumn("region", "undefined"));
            Assert.ThrowsAny<Exception>(() => s.CopyColumnValues("year", "day"));
            Assert.ThrowsAny<Exception>(() => s.CopyColumnValues("sales", "price"));
            Assert.ThrowsAny<Exception>(() => MatrixTable.CopyColumnValues(new MatrixTable(), "sales", "cost"));
            Assert.ThrowsAny<Exception>(() => MatrixTable.InsertNewColumn(s, "region", "", 0, 0));
            Assert.ThrowsAny<Exception>(() => MatrixTable.InsertNewColumn(s, "undefined", "", 0, 0));
            Assert.ThrowsAny<Exception>(() => MatrixTable.InsertNewColumn(new MatrixTable(), "area", "", 0, 0));
            // After all these failures, s must still have its original six columns in order.
            Assert.Equal(new[] { "region", "product", "year", "day", "sales", "cost" }, Names(s));
        }

        // 5. sub-tables

        [Fact]
        public void GetSubTables_ByColumnNames()
        {
            MatrixTable s = Sample.Sales();
            MatrixTable u;
            MatrixTable[] subs;
            // Naming year, day, sales and cost leaves region and product to form the unique rows
            // in u. subs[k] holds the named columns for the source rows of unique row k.
            MatrixTable.GetSubTables(s, V("year", "day", "sales", "cost"), out u, out subs);
            Assert.Equal(new[] { "region", "product" }, Names(u));
            Assert.Equal(new[] { "north", "north", "south", "south" }, Col(u, "region"));
            Assert.Equal(new[] { "apples", "pears", "apples", "pears" }, Col(u, "product"));
            // sub-table k holds the rows of unique row k
            Assert.Equal(new[] { "year", "day", "sales", "cost" }, Names(subs[2]));
            // Unique row 2 (south, apples) covers rows 2 and 3, so its sub-table's sales read "50
            // 70".
            Assert.Equal(new[] { "120", "80", "50 70", "30" }, subs.Select(x => string.Join(" ", Col(x, "sales"))));
        }

        [Fact]
        public void GetSubTables_ByTableFields()
        {
            MetaData md = Sample.Meta();
            MatrixTable s = Sample.Sales(md);
            MatrixTable u;
            MatrixTable[] subs;
            // The remaining region and year give (north, 2024) for rows 0 and 1, (south, 2024) for
            // row 2, and (south, 2025) for rows 3 and 4, hence the product lists.
            MatrixTable.GetSubTables(s, TableFields.CreateTableFields(md, "product", "day", "sales", "cost"), out u, out subs);
            Assert.Equal(new[] { "region", "year" }, Names(u));
            Assert.Equal(new[] { "north", "south", "south" }, Col(u, "region"));
            Assert.Equal(new[] { "2024", "2024", "2025" }, Col(u, "year"));
            Assert.Equal(new[] { "apples pears", "apples", "apples pears" }, subs.Select(x => string.Join(" ", Col(x, "product"))));
        }

        [Fact]
        public void GetSubTables_Mistakes()
        {
            MatrixTable s = Sample.Sales();
            MatrixTable u;
            MatrixTable[] subs;
            // The cases are an unknown name, a repeated name, an empty list, an empty table, and
            // TableFields built on metadata other than the table's.
            Assert.ThrowsAny<Exception>(() => MatrixTable.GetSubTables(s, V("nosuch"), out u, out subs));
            Assert.ThrowsAny<Exception>(() => MatrixTable.GetSubTables(s, V("sales", "sales"), out u, out subs));
            Assert.ThrowsAny<Exception>(() => MatrixTable.GetSubTables(s, new TextVector(), out u, out subs));
            Assert.ThrowsAny<Exception>(() => MatrixTable.GetSubTables(new MatrixTable(), V("sales"), out u, out subs));
            Assert.ThrowsAny<Exception>(() => MatrixTable.GetSubTables(s, TableFields.CreateTableFields(Sample.Meta(), "sales"), out u, out subs));
        }
    }
}
