/*
 * Checks condition cells, condition lists and the MatrixTable row filters against a five-row
 * sample sales table, and reads each result from the sales values of the rows that remain. Cells
 * are built from a condition string, a typed vector or params values; lists apply their cells'
 * Intersect, Exclude or Include logic in order; the filters select rows by a condition table, a
 * cell, a list, a delegate or a day range, and most can return the unmatched rows instead. The
 * expectations show the sample regions as north, north, south, south, south and the products as
 * apples, pears, apples, apples, pears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SyleNor;
using Xunit;

namespace SyleNor.Tests
{
    /// <summary>Condition cells, condition lists and the table filters.</summary>
    public class ConditionTests
    {
        // Sales column of the sample table: 120, 80, 50, 70, 30 (rows 0..4).
        private static string Sales(MatrixTable t)
        {
            // Each value is formatted with "0", so the string holds whole numbers and keeps the
            // filtered table's row order, which exact comparisons rely on.
            return string.Join(",", t.GetColumnKeyFigure("sales").toArray.Select(v => v.ToString("0")));
        }

        // The same, in ascending order, for results whose row order the filter does not promise.
        private static string SortedSales(MatrixTable t)
        {
            // Sorting happens on the numbers before formatting, so 30 comes before 120 and not
            // after it as text would.
            return string.Join(",", t.GetColumnKeyFigure("sales").toArray.OrderBy(v => v).Select(v => v.ToString("0")));
        }

        private static string SortedRows(NumVector v)
        {
            // Sorts the row indices, so the expectations hold in whatever order FindRows returns
            // them.
            return string.Join(",", v.toArray.OrderBy(i => i));
        }

        // The sample fields plus the text fields cond_region and cond_year of a condition table.
        private static MetaData CondMeta()
        {
            // Sample.Meta() gives new metadata on each call, so tables built on it share one
            // metadata object only within a test; the cond_ fields name the columns of condition
            // tables.
            MetaData md = Sample.Meta();
            md.AddNewField("cond_region", FieldType.TextAttribute);
            md.AddNewField("cond_year", FieldType.TextAttribute);
            return md;
        }

        // Five rows whose values rise in row order in every column: product a..e, year 2020..2024,
        // day 2024-01-01..05, sales 10..50.
        private static MatrixTable Rising(MetaData md)
        {
            // Because every column rises with the row, year minus 2020 equals the row index, and
            // the cell-type theory reads the kept rows that way.
            TableFields tf = TableFields.CreateTableFields(md, "product", "year", "day", "sales");
            return MatrixTable.CreateTableWithElements_A(tf,
                "a", 2020, Sample.Day(2024, 1, 1), 10.0,
                "b", 2021, Sample.Day(2024, 1, 2), 20.0,
                "c", 2022, Sample.Day(2024, 1, 3), 30.0,
                "d", 2023, Sample.Day(2024, 1, 4), 40.0,
                "e", 2024, Sample.Day(2024, 1, 5), 50.0);
        }

        // ---------------- condition cells ----------------

        [Theory]
        [InlineData("product", "pears, apples", "120,80,50,70,30")]
        [InlineData("year", ">=2025", "70,30")]
        [InlineData("sales", ">70", "120,80")]
        [InlineData("sales", "<=70", "50,70,30")]
        [InlineData("sales", "<70", "50,30")]
        [InlineData("sales", "[50,80]", "80,50,70")]
        [InlineData("sales", "[50,80)", "50,70")]
        [InlineData("sales", "(50,80]", "80,70")]
        [InlineData("sales", "(50,80)", "70")]
        [InlineData("Region", "north", "120,80")]
        public void CreateConditionCell_A_ParsesTheConditionString(string field, string cond, string expected)
        {
            // Traces: "[50,80)" keeps 50 and 70 but not 80; "(50,80)" keeps only 70; "Region",
            // with a capital, still finds the region field; "pears, apples" names every product,
            // so all five rows stay.
            MatrixTable t = Sample.Sales();
            ConditionCell c = ConditionCell.CreateConditionCell_A(t.metaData, field, cond);
            Assert.Equal(expected, Sales(t.FilterTableB(c)));
        }

        // Bounds are the values of rows 1 and 3 for ranges, of row 2 for inequalities; the list is rows 1 and 4.
        [Theory]
        [InlineData(ConditionCellType.ValueList, "1,4")]
        [InlineData(ConditionCellType.Range_OpenOpen, "2")]
        [InlineData(ConditionCellType.Range_OpenClosed, "2,3")]
        [InlineData(ConditionCellType.Range_ClosedOpen, "1,2")]
        [InlineData(ConditionCellType.Range_ClosedClosed, "1,2,3")]
        [InlineData(ConditionCellType.LargerThanOrEqual, "2,3,4")]
        [InlineData(ConditionCellType.LargerThan, "3,4")]
        [InlineData(ConditionCellType.SmallerThanOrEqual, "0,1,2")]
        [InlineData(ConditionCellType.SmallerThan, "0,1")]
        public void CreateConditionCell_B_SelectsByEveryCellTypeForTextDateAndKeyFigures(ConditionCellType ct, string expected)
        {
            MetaData md = Sample.Meta();
            MatrixTable t = Rising(md);
            // Indices into the rising sequences: ValueList takes rows 1 and 4, a range takes rows
            // 1 and 3 as its bounds, and an inequality takes row 2. For Range_OpenClosed the
            // bounds are (b,d], (day 2, day 4] and (20,40], so each cell keeps rows 2 and 3.
            int[] pick = ct == ConditionCellType.ValueList ? new[] { 1, 4 }
                : ct.ToString().StartsWith("Range") ? new[] { 1, 3 } : new[] { 2 };
            string[] text = { "a", "b", "c", "d", "e" };
            ConditionCell[] cells =
            {
                ConditionCell.CreateConditionCell_B(md, "product", new TextVector(pick.Select(i => text[i]).ToArray()), ct),
                ConditionCell.CreateConditionCell_B(md, "day", new NumVector(pick.Select(i => Sample.Day(2024, 1, 1 + i)).ToArray()), ct),
                ConditionCell.CreateConditionCell_B(md, "sales", new KeyVector(pick.Select(i => 10.0 * (i + 1)).ToArray()), ct),
            };
            // The text, date and key-figure cells must each select the same rows, reported as year
            // minus 2020.
            foreach (ConditionCell c in cells)
                Assert.Equal(expected, string.Join(",", t.FilterTableB(c).GetColumnNumericAttribute("year").toArray.Select(y => y - 2020)));
        }

        [Fact]
        public void CreateConditionCell_C_TakesValuesAsParams()
        {
            MetaData md = Sample.Meta();
            MatrixTable t = Sample.Sales(md);
            // The sample years run 2024, 2024, 2024, 2025, 2025, so the list 2024, 2023 keeps rows
            // 0 to 2; 2023 matches nothing.
            Assert.Equal("120,80,50", Sales(t.FilterTableB(ConditionCell.CreateConditionCell_C(md, "year", ConditionCellType.ValueList, ConditionLogic.Intersect, 2024, 2023))));
            Assert.Equal("80,30", Sales(t.FilterTableB(ConditionCell.CreateConditionCell_C(md, "product", ConditionCellType.ValueList, ConditionLogic.Intersect, "pears"))));
            // The sample costs are 100, 60, 45, 50, 35; [50,100) matches 60 and 50, rows 1 and 3.
            // FilterTableB keeps those rows although the cell's logic is Exclude.
            Assert.Equal("80,70", Sales(t.FilterTableB(ConditionCell.CreateConditionCell_C(md, "cost", ConditionCellType.Range_ClosedOpen, ConditionLogic.Exclude, 50.0, 100.0))));
            // Values with more than 15 significant digits are matched exactly.
            MatrixTable p = MatrixTable.CreateTableWithElements_A(TableFields.CreateTableFields(md, "product", "sales"),
                "a", 1.0 / 3, "b", 0.1 + 0.2, "c", 2.5);
            // Both list values come from the same double arithmetic as the stored values, and 2.5
            // is not in the list, so only rows a and b are returned.
            Assert.Equal("a,b", string.Join(",", p.FilterTableB(ConditionCell.CreateConditionCell_C(md, "sales",
                ConditionCellType.ValueList, ConditionLogic.Intersect, 1.0 / 3, 0.1 + 0.2)).GetColumnTextAttribute("product").toArray));
        }

        [Fact]
        public void ConditionCell_ToString_NamesFieldTypeOperatorValuesAndLogic()
        {
            MetaData md = Sample.Meta();
            // Only the prefix, the value and the suffix are checked, so the exact text of 70.5
            // inside the values part stays open.
            string s = ConditionCell.CreateConditionCell_A(md, "sales", "<=70.5", ConditionLogic.Exclude).ToString();
            Assert.StartsWith("Field name: sales, field type: Number, operator: SmallerThanOrEqual, values: ", s);
            Assert.Contains("70.5", s);
            Assert.EndsWith(", logic: Exclude", s);
            // A text field reports "Text" where the key figure reported "Number".
            Assert.Contains("field type: Text, operator: ValueList", ConditionCell.CreateConditionCell_C(md, "region", ConditionCellType.ValueList, ConditionLogic.Include, "north").ToString());
        }

        [Fact]
        public void ConditionCell_Mistakes_AreRejected()
        {
            MetaData md = Sample.Meta();
            // Each call breaks one rule: an unknown field, a year that is not a number, a range
            // with lower bound above upper, an inequality with two values, a text vector for a key
            // figure, a text range whose start sorts after its end, and a range with one bound.
            Assert.ThrowsAny<Exception>(() => ConditionCell.CreateConditionCell_A(md, "colour", "red"));
            Assert.ThrowsAny<Exception>(() => ConditionCell.CreateConditionCell_A(md, "year", "soon"));
            Assert.ThrowsAny<Exception>(() => ConditionCell.CreateConditionCell_A(md, "sales", "[80,50]"));
            Assert.ThrowsAny<Exception>(() => ConditionCell.CreateConditionCell_A(md, "sales", ">5,6"));
            Assert.ThrowsAny<Exception>(() => ConditionCell.CreateConditionCell_B(md, "sales", new TextVector(new[] { "1" }), ConditionCellType.ValueList));
            Assert.ThrowsAny<Exception>(() => ConditionCell.CreateConditionCell_C(md, "region", ConditionCellType.Range_ClosedClosed, ConditionLogic.Intersect, "south", "north"));
            Assert.ThrowsAny<Exception>(() => ConditionCell.CreateConditionCell_C(md, "year", ConditionCellType.Range_OpenOpen, ConditionLogic.Intersect, 2024));
        }

        // ---------------- condition lists ----------------

        private static ConditionCell Cell(MetaData md, string field, string cond, ConditionLogic logic = ConditionLogic.Intersect)
        {
            // Logic defaults to Intersect, the narrowing case.
            return ConditionCell.CreateConditionCell_A(md, field, cond, logic);
        }

        [Fact]
        public void ConditionList_AddDeleteReplace_ChangeTheCellsInOrder()
        {
            MetaData md = Sample.Meta();
            ConditionList cl = ConditionList.CreateEmptyList();
            Assert.True(cl.IsEmpty);
            // The null between the two cells is passed over, so the list ends with three cells,
            // not four.
            ConditionList.AddCellToList(cl, Cell(md, "region", "south"), null, Cell(md, "year", "2025"));
            ConditionList.AddCellToList(cl, Cell(md, "sales", ">40"));
            Assert.Equal(new[] { "region", "year", "sales" }, Enumerable.Range(0, cl.CellCount).Select(i => cl[i].CondFieldName));

            // Deleting index 1 drops year and moves sales to index 1, which ReplaceCell then swaps
            // for product apples. The list south plus apples keeps rows 2 and 3.
            ConditionList.DeleteCell(ref cl, 1);
            ConditionList.ReplaceCell(ref cl, 1, Cell(md, "product", "apples"));
            Assert.Equal(new[] { "region", "product" }, Enumerable.Range(0, cl.CellCount).Select(i => cl[i].CondFieldName));
            Assert.Equal("50,70", Sales(Sample.Sales(md).FilterTableC(cl)));
        }

        [Fact]
        public void ConditionList_ToString_AndConditionMatrixToStr_ListEveryCell()
        {
            MetaData md = Sample.Meta();
            ConditionCell a = Cell(md, "region", "south"), b = Cell(md, "year", "2025");
            ConditionList cl = ConditionList.CreateEmptyList();
            ConditionList.AddCellToList(cl, a, b);
            // Each cell's own ToString follows its indexed header line, and the cells are numbered
            // from 0.
            Assert.Equal("ConditionList[0]: \n" + a + "ConditionList[1]: \n" + b, cl.ToString());
            Assert.Equal("empty ConditionList", ConditionList.CreateEmptyList().ToString());

            ConditionList one = ConditionList.CreateEmptyList();
            ConditionList.AddCellToList(one, b);
            // Each list is numbered as a matrix row, and its own ToString is embedded unchanged.
            Assert.Equal("Matrix Row[0]:\n" + cl + "Matrix Row[1]:\n" + one, ConditionList.ConditionMatrixToStr(new[] { cl, one }));
            Assert.Equal("Matrix: empty", ConditionList.ConditionMatrixToStr(new ConditionList[0]));
        }

        [Fact]
        public void CreateConditionMatrix_MakesOneListPerRowOfExactValues()
        {
            MetaData md = Sample.Meta();
            MatrixTable t = Sample.Sales(md);
            // The empty year in the second row makes no cell, so that list holds only region north
            // and keeps both north rows. South with 2024 keeps row 2 alone.
            ConditionList[] lists = ConditionList.CreateConditionMatrix(TextVector.CreateVectorWithElements("region", "year"),
                TextMatrix.CreateMatrixWithElements(3, 2, "south", "2024", "north", "", "south", "2025"), md);
            Assert.Equal(3, lists.Length);
            Assert.Equal(new[] { 2, 1, 2 }, lists.Select(l => l.CellCount));
            Assert.Equal(new[] { "50", "120,80", "70,30" }, lists.Select(l => Sales(t.FilterTableC(l))));
        }

        [Fact]
        public void CreateConditionListArray_ReadsCondFieldsOfAConditionTable()
        {
            MetaData md = CondMeta();
            MatrixTable t = Sample.Sales(md);
            MatrixTable cond = MatrixTable.CreateTableWithElements_A(TableFields.CreateTableFields(md, "cond_region", "cond_year"),
                "north", "2024",
                "south", "2025");
            // Each condition-table row becomes one list, and the cond_ prefix is removed from its
            // field, as lists[1][0] naming region shows.
            ConditionList[] lists = ConditionList.CreateConditionListArray(cond);
            Assert.Equal(new[] { "120,80", "70,30" }, lists.Select(l => Sales(t.FilterTableC(l))));
            Assert.Equal("region", lists[1][0].CondFieldName);
        }

        [Fact]
        public void ConditionList_Mistakes_AreRejected()
        {
            MetaData md = Sample.Meta();
            ConditionList empty = ConditionList.CreateEmptyList();
            // An empty list has no index 0 to delete or replace.
            Assert.ThrowsAny<Exception>(() => ConditionList.DeleteCell(ref empty, 0));
            Assert.ThrowsAny<Exception>(() => ConditionList.ReplaceCell(ref empty, 0, Cell(md, "region", "south")));
            ConditionList cl = ConditionList.CreateEmptyList();
            ConditionList.AddCellToList(cl, Cell(md, "region", "south"));
            Assert.ThrowsAny<Exception>(() => ConditionList.AddCellToList(null, Cell(md, "year", "2025")));
            Assert.ThrowsAny<Exception>(() => ConditionList.DeleteCell(ref cl, 3));
            Assert.ThrowsAny<Exception>(() => ConditionList.ReplaceCell(ref cl, 0, null));
            // The failed calls above leave cl with its single cell.
            Assert.Equal(1, cl.CellCount);
            // width differs from the field count; unknown field; a condition table with a bare name
            Assert.ThrowsAny<Exception>(() => ConditionList.CreateConditionMatrix(TextVector.CreateVectorWithElements("region"),
                TextMatrix.CreateMatrixWithElements(1, 2, "south", "2024"), md));
            Assert.ThrowsAny<Exception>(() => ConditionList.CreateConditionMatrix(TextVector.CreateVectorWithElements("colour"),
                TextMatrix.CreateMatrixWithElements(1, 1, "red"), md));
            // The column is a bare region and not a cond_ field, so it is not read as a condition
            // table.
            Assert.ThrowsAny<Exception>(() => ConditionList.CreateConditionListArray(
                Sample.Sales(md).SelectColumns(TextVector.CreateVectorWithElements("region"))));
        }

        // Cells apply in list order: Intersect narrows, Exclude removes, Include adds back.
        [Theory]
        [InlineData("south:I,pears:E,north:+", "50,70,80,120")]
        [InlineData("north:+,south:I", "30,50,70")]
        [InlineData("pears:E", "50,70,120")]
        public void FilterTableC_CombinesCellsByTheirLogicInListOrder(string spec, string expected)
        {
            MetaData md = Sample.Meta();
            ConditionList cl = ConditionList.CreateEmptyList();
            foreach (string part in spec.Split(','))
            {
                string[] p = part.Split(':');
                string field = p[0] == "pears" ? "product" : "region";
                ConditionLogic logic = p[1] == "I" ? ConditionLogic.Intersect : p[1] == "E" ? ConditionLogic.Exclude : ConditionLogic.Include;
                ConditionList.AddCellToList(cl, Cell(md, field, p[0], logic));
            }
            // First spec: Intersect south leaves 50, 70, 30; Exclude pears drops 30; Include north
            // adds 120 and 80. The second spec gives every south row, which fits a start from all
            // rows: Include north changes nothing, then Intersect south narrows.
            Assert.Equal(expected, SortedSales(Sample.Sales(md).FilterTableC(cl)));
        }

        // ---------------- filters ----------------

        private static MatrixTable CondTable(MetaData md, params object[] regionProductYear)
        {
            // The values come three to a row, in the order region, product, year.
            return MatrixTable.CreateTableWithElements_A(TableFields.CreateTableFields(md, "region", "product", "year"), regionProductYear);
        }

        [Fact]
        public void FilterTableA_AndFindRows_KeepRowsMatchingAnyConditionRow()
        {
            MetaData md = Sample.Meta();
            MatrixTable t = Sample.Sales(md);
            // A condition row matches only when all three of its fields match, and a table row is
            // kept if any condition row matches it: (south, apples, 2025) hits row 3 (70) and
            // (north, pears, 2024) hits row 1 (80).
            MatrixTable cond = CondTable(md, "south", "apples", 2025, "north", "pears", 2024);
            Assert.Equal("70,80", SortedSales(t.FilterTableA(cond)));
            // With true the filter returns the other rows, 0, 2 and 4.
            Assert.Equal("30,50,120", SortedSales(MatrixTable.FilterTableA(t, cond, true)));
            // FindRows gives the same selection as row indices.
            Assert.Equal("1,3", SortedRows(MatrixTable.FindRows(t, cond)));
            Assert.Equal("0,2,4", SortedRows(t.FindRows(cond, true)));
        }

        [Theory]
        [InlineData("ALL", 0, false, "ALL", 0, "")]
        [InlineData("ALL", 0, true, "ALL", 0, "30,50,70")]
        [InlineData("apples", 0, true, "ALL", 0, "50,70")]
        [InlineData("ALL", 2025, true, "ALL", 0, "30,70")]
        [InlineData("*", 2025, true, "*", -1, "30,70")]
        [InlineData("ALL", 2025, true, "*", -1, "")]
        public void FilterTableA_JokerMatchesAllValuesOnlyWhenAsked(string product, int year, bool joker, string textJoker, int numJoker, string expected)
        {
            MetaData md = Sample.Meta();
            MatrixTable t = Sample.Sales(md);
            MatrixTable cond = CondTable(md, "south", product, year);
            // With the joker on, "ALL" and 0 match any product or year, so (south, ALL, 0) keeps
            // every south row. With it off, "ALL" is compared as a product name and matches
            // nothing. In the last case the joker text is "*", so "ALL" is literal again.
            Assert.Equal(expected, SortedSales(t.FilterTableA(cond, false, joker, textJoker, numJoker)));
            // An empty expected string splits into one empty part, which counts as zero, so the
            // row count of FindRows must equal the number of rows kept.
            Assert.Equal(expected.Split(',').Count(x => x != ""), t.FindRows(cond, false, joker, textJoker, numJoker).nLength);
        }

        [Fact]
        public void FilterTableB_ExcludesMatchedRowsWhenAsked()
        {
            MetaData md = Sample.Meta();
            MatrixTable t = Sample.Sales(md);
            ConditionCell c = Cell(md, "product", "apples");
            // Apples are rows 0, 2 and 3; with true only the pears rows 1 and 4 stay.
            Assert.Equal("120,50,70", Sales(MatrixTable.FilterTableB(t, c)));
            Assert.Equal("80,30", Sales(t.FilterTableB(c, true)));
        }

        [Fact]
        public void FilterTableD_KeepsRowsMatchingAnyRowOfTheConditionCellTable()
        {
            MetaData md = CondMeta();
            MatrixTable t = Sample.Sales(md);
            // an empty cell sets no condition on its field
            MatrixTable cond = MatrixTable.CreateTableWithElements_A(TableFields.CreateTableFields(md, "cond_region", "cond_year"),
                "north", "",
                "south", "2025");
            // The north row, with an empty year, keeps rows 0 and 1; south with 2025 keeps rows 3
            // and 4.
            Assert.Equal("30,70,80,120", SortedSales(MatrixTable.FilterTableD(t, cond)));
            MatrixTable none = MatrixTable.CreateTableWithElements_A(TableFields.CreateTableFields(md, "cond_region", "cond_year"), "north", "2025");
            // No row is north in 2025; the empty result still has the source table's columns.
            MatrixTable empty = MatrixTable.FilterTableD(t, none);
            Assert.Equal(0, empty.RowCount);
            Assert.Equal(t.ColumnNames.toArray, empty.ColumnNames.toArray);
        }

        [Fact]
        public void FilterRowsDic_KeepsOrDropsTheRowsTheFunctionPasses()
        {
            MatrixTable t = Sample.Sales();
            // The delegate gets each row's text, integer and key-figure fields in dictionaries
            // keyed by field name. Rows 0, 1 and 3 have sales above 60 and a year of 2024 or
            // later.
            FilterRowFuncDic big = (ref Dictionary<string, string> tx, ref Dictionary<string, int> n, ref Dictionary<string, double> k) => k["sales"] > 60 && n["year"] >= 2024;
            Assert.Equal("120,80,70", Sales(MatrixTable.FilterRowsDic(t, big)));
            Assert.Equal("50,30", Sales(MatrixTable.FilterRowsDic(t, big, true)));

            FilterRowFuncDic_OP of = (ref Dictionary<string, string> tx, ref Dictionary<string, int> n, ref Dictionary<string, double> k, object[] p) =>
                tx["region"] == (string)p[0] && k["sales"] > (double)p[1];
            // The trailing values arrive in p in order: p[0] is the region and p[1] the sales
            // floor. The south rows above 40 are rows 2 and 3.
            Assert.Equal("50,70", Sales(MatrixTable.FilterRowsDic(t, of, false, "south", 40.0)));
            Assert.Equal("120,80,30", Sales(MatrixTable.FilterRowsDic(t, of, true, "south", 40.0)));
        }

        [Fact]
        public void DateRangeFilter_KeepsOrDropsTheDaysInTheClosedRange()
        {
            MatrixTable t = Sample.Sales();
            // Row 1's day equals the lower bound and row 3's the upper, and both are kept, so both
            // ends are inclusive.
            Assert.Equal("80,50,70", Sales(MatrixTable.DateRangeFilter(t, "day", Sample.Day(2024, 2, 10), Sample.Day(2025, 6, 30))));
            Assert.Equal("120,30", Sales(MatrixTable.DateRangeFilter(t, "day", Sample.Day(2024, 2, 10), Sample.Day(2025, 6, 30), true)));
        }

        [Fact]
        public void Filters_Mistakes_AreRejected()
        {
            MetaData md = Sample.Meta();
            MatrixTable t = Sample.Sales(md);
            ConditionCell c = Cell(md, "region", "south");
            // A new MatrixTable has no rows or fields, and each filter refuses it as the table or
            // as the condition.
            Assert.ThrowsAny<Exception>(() => MatrixTable.FilterTableB(new MatrixTable(), c));
            Assert.ThrowsAny<Exception>(() => MatrixTable.FilterTableC(new MatrixTable(), ConditionList.CreateEmptyList()));
            Assert.ThrowsAny<Exception>(() => MatrixTable.FilterTableD(t, new MatrixTable()));
            Assert.ThrowsAny<Exception>(() => t.FilterTableA(new MatrixTable()));
            Assert.ThrowsAny<Exception>(() => MatrixTable.FindRows(new MatrixTable(), CondTable(md, "south", "apples", 2025)));
            // a condition table or cell on other metadata
            Assert.ThrowsAny<Exception>(() => t.FilterTableA(CondTable(Sample.Meta(), "south", "apples", 2025)));
            Assert.ThrowsAny<Exception>(() => t.FilterTableB(Cell(Sample.Meta(), "region", "south")));
            // not a date field, unknown field, reversed range
            Assert.ThrowsAny<Exception>(() => MatrixTable.DateRangeFilter(t, "year", 0, 100000));
            Assert.ThrowsAny<Exception>(() => MatrixTable.DateRangeFilter(t, "when", 0, 100000));
            Assert.ThrowsAny<Exception>(() => MatrixTable.DateRangeFilter(t, "day", 100000, 0));
            // Reading a field the dictionary lacks makes FilterRowsDic throw.
            FilterRowFuncDic bad = (ref Dictionary<string, string> tx, ref Dictionary<string, int> n, ref Dictionary<string, double> k) => k["colour"] > 0;
            Assert.ThrowsAny<Exception>(() => MatrixTable.FilterRowsDic(t, bad));
        }

        // With the default options a cell on a field the table lacks selects every row; asked to, it throws.
        [Fact]
        public void FilterTableB_CellOnAFieldTheTableLacks()
        {
            MetaData md = Sample.Meta();
            // Only region and sales remain, so the year cell names a field the table lacks.
            MatrixTable t = Sample.Sales(md).SelectColumns(TextVector.CreateVectorWithElements("region", "sales"));
            ConditionCell c = Cell(md, "year", "2025");
            Assert.Equal(5, t.FilterTableB(c).RowCount);
            // With these trailing flags the missing field throws instead of matching all rows.
            Assert.ThrowsAny<Exception>(() => t.FilterTableB(c, false, true, true));
        }
    }
}
