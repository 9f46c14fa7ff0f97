/*
 * Tests MatrixTable's grouping and aggregation, its key-figure arithmetic between two tables and
 * with scalars, and its row and table transforms, using Sample.Sales and small tables built on a
 * MetaData. Each test builds its inputs anew, calls MatrixTable methods, and compares the columns
 * and values read back through the helpers below. The expected numbers trace back to five sample
 * rows, as the tests expect them: north apples 2024, north pears 2024, south apples 2024, south
 * apples 2025 and south pears 2025, with sales 120, 80, 50, 70, 30 and cost 100, 60, 45, 50, 35.
 * Tests of mistakes require only that some exception is thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SyleNor;
using Xunit;
using T = SyleNor.MatrixTable;
using static SyleNor.AggregateOption;
using static SyleNor.Utility;

#pragma warning disable CS0612, CS0618 // AggregateKey_B and TransformTable are marked obsolete

namespace SyleNor.Tests
{
    /// <summary>Aggregation, key-figure arithmetic (between tables, with scalars) and row transforms.</summary>
    public class AggregationTests
    {
        static TextVector V(params string[] names) { return TextVector.CreateVectorWithElements(names); }

        /// <summary>
        /// ThrowsAny accepts an exception of any derived type, so these tests don't tie the library
        /// to one exception class.
        /// </summary>
        static void Fails(Action a) { Assert.ThrowsAny<Exception>(a); }

        static double[] N(params double[] x) { return x; }

        static string[] Cols(MatrixTable t) { return t.ColumnNames.toArray; }

        /// <summary>
        /// Reads one key figure by name, row by row, so comparisons depend on row order.
        /// </summary>
        static double[] Col(MatrixTable t, string kf) { return Enumerable.Range(0, t.RowCount).Select(r => t.GetKeyFigValue(kf, r)).ToArray(); }

        static object[] Vals(MatrixTable t, string field) { return Enumerable.Range(0, t.RowCount).Select(r => t.GetFieldValue(field, r)).ToArray(); }

        /// <summary>Key figure per row, keyed by the given attribute values joined with '|'.</summary>
        static Dictionary<string, double> ByKey(MatrixTable t, string kf, params string[] keys)
        {
            // ToDictionary throws on a duplicate key, so every assertion through ByKey also checks
            // that each group appears only once in the result.
            return Enumerable.Range(0, t.RowCount).ToDictionary(r => string.Join("|", keys.Select(k => t.GetFieldValue(k, r))), r => t.GetKeyFigValue(kf, r));
        }

        static Dictionary<string, double> D(params object[] kv)
        {
            // Pairs alternate as name and value, so D("north", 100, "south", 50) gives two
            // entries; an odd trailing element is dropped by the integer division.
            return Enumerable.Range(0, kv.Length / 2).ToDictionary(i => (string)kv[2 * i], i => Convert.ToDouble(kv[2 * i + 1]));
        }

        /// <summary>region, year, sales, cost: groups north|2024 (2 rows), south|2024, south|2025 (2 rows).</summary>
        static MatrixTable RegionYear() { return T.ExcludeColumns(Sample.Sales(), V("product", "day")); }

        /// <summary>The library calls a table without fields empty.</summary>
        static MatrixTable Empty() { return new MatrixTable(); }

        /// <summary>A table on md with the comma-separated fields, cells row by row.</summary>
        static MatrixTable Table(MetaData md, string fields, params object[] cells)
        {
            // Cells fill the fields in the given order, row after row, so "region,sales", "north",
            // 10.0 is a single row.
            return T.CreateTableWithElements_A(TableFields.CreateTableFields(md, fields.Split(',')), cells);
        }

        /// <summary>
        /// Sales and cost of the five sample rows in row order; the tests compare against these and
        /// never change them.
        /// </summary>
        static readonly double[] Sales0 = { 120, 80, 50, 70, 30 }, Cost0 = { 100, 60, 45, 50, 35 };

        static readonly string[] SalesCols = { "region", "product", "year", "day", "sales", "cost" };

        // ---------- 1. Aggregate ----------

        [Fact]
        public void AggregateTable_TableFieldsForm()
        {
            // the TextVector form: EveryOptionAndItsUserFunction_OnEveryGroupingPath
            var s = Sample.Sales();
            // The TableFields names the attributes to drop plus the key figure to keep, and the
            // empty dictionary leaves cost at the default nMax: the north costs 100 and 60 give
            // 100, the south costs 45, 50 and 35 give 50.
            var b = T.AggregateTable(s, TableFields.CreateTableFields(s.metaData, "product", "year", "day", "cost"), new Dictionary<string, AggregateOption>(), nMax);
            Assert.Equal(new[] { "region", "cost" }, Cols(b));
            Assert.Equal(D("north", 100, "south", 50), ByKey(b, "cost", "region"));
        }

        [Fact]
        public void AggregateTable_UserFunc_BothForms()
        {
            var s = Sample.Sales();
            // Attributes named in either vector are removed, leaving product. Sales use the
            // default Aggregate_Max (apples 120, 50, 70 give 120), while cost uses its own
            // Aggregate_Min (pears 60, 35 give 35).
            var a = T.AggregateTable_UserFunc(s, V("region"), V("year", "day"), V("sales", "cost"),
                new Dictionary<string, AggregateVector> { { "cost", Aggregate_Min } }, Aggregate_Max);
            Assert.Equal(new[] { "product", "sales", "cost" }, Cols(a));
            Assert.Equal(D("apples", 120, "pears", 80), ByKey(a, "sales", "product"));
            Assert.Equal(D("apples", 45, "pears", 35), ByKey(a, "cost", "product"));

            // With a null function the test expects sums: apples 120 + 50 + 70 = 240, pears 80 +
            // 30 = 110.
            var b = T.AggregateTable_UserFunc(s, TableFields.CreateTableFields(s.metaData, "region", "year", "day", "sales"), null);
            Assert.Equal(new[] { "product", "sales" }, Cols(b));
            Assert.Equal(D("apples", 240, "pears", 110), ByKey(b, "sales", "product"));
        }

        [Fact]
        public void AggregateAllKeyFigures_BothForms_PerKeyFigureElseDefault()
        {
            // Grouping is by every remaining attribute. Sales follow nMax (north|2024 max(120, 80)
            // = 120), and cost, which has no entry, is summed (north|2024 100 + 60 = 160).
            var a = T.AggregateAllKeyFigures(RegionYear(), new Dictionary<string, AggregateOption> { { "sales", nMax } });
            Assert.Equal(new[] { "region", "year", "sales", "cost" }, Cols(a));
            Assert.Equal(D("north|2024", 120, "south|2024", 50, "south|2025", 70), ByKey(a, "sales", "region", "year"));
            Assert.Equal(D("north|2024", 160, "south|2024", 45, "south|2025", 85), ByKey(a, "cost", "region", "year"));

            // Here sales, which have no entry, are summed (south|2025 70 + 30 = 100), while cost
            // takes the minimum (35).
            var b = T.AggregateAllKeyFigures_UserFunc(RegionYear(), new Dictionary<string, AggregateVector> { { "cost", Aggregate_Min } });
            Assert.Equal(D("north|2024", 200, "south|2024", 50, "south|2025", 100), ByKey(b, "sales", "region", "year"));
            Assert.Equal(D("north|2024", 60, "south|2024", 45, "south|2025", 35), ByKey(b, "cost", "region", "year"));
        }

        [Fact]
        public void AggregateSelectedKeyFigure_A_BothForms_GroupValueOnEveryRow()
        {
            // No rows are merged; each row gets its group's average appended, e.g. the north|2024
            // rows get (120 + 80) / 2 = 100.
            var a = T.AggregateSelectedKeyFigure_A(RegionYear(), "sales", "avgsales", nAvg);
            Assert.Equal(new[] { "region", "year", "sales", "cost", "avgsales" }, Cols(a));
            Assert.Equal(N(100, 100, 50, 50, 50), Col(a, "avgsales"));

            var b = T.AggregateSelectedKeyFigure_A_UserFunc(RegionYear(), "cost", "mincost", Aggregate_Min);
            Assert.Equal(N(60, 60, 45, 35, 35), Col(b, "mincost"));
        }

        [Fact]
        public void AggregateSelectedKeyFigure_B_BothForms_GroupByChosenAttributes()
        {
            // The vector gives the grouping attributes: apples|2024 covers rows 0 and 2, so 120 +
            // 50 = 170 on both rows, and the other rows stand alone.
            var a = T.AggregateSelectedKeyFigure_B(Sample.Sales(), V("product", "year"), "sales", "sum", nSum);
            Assert.Equal(SalesCols.Concat(new[] { "sum" }), Cols(a));
            Assert.Equal(N(170, 80, 170, 70, 30), Col(a, "sum"));

            var b = T.AggregateSelectedKeyFigure_B_UserFunc(Sample.Sales(), V("day"), "cost", "top", Aggregate_Max);
            // Grouping by day alone leaves each row in its own group, so the maximum returns every
            // cost as it was.
            Assert.Equal(Cost0, Col(b, "top"));
        }

        [Fact]
        public void AggregateAttribute_AggregatesTheAttributeAway()
        {
            // Only year is dropped, and the default is a sum: south 50 + 70 + 30 = 150.
            var a = T.AggregateAttribute(RegionYear(), "year");
            Assert.Equal(new[] { "region", "sales", "cost" }, Cols(a));
            Assert.Equal(D("north", 200, "south", 150), ByKey(a, "sales", "region"));
            Assert.Equal(D("north", 60, "south", 35), ByKey(T.AggregateAttribute(RegionYear(), "year", nMin), "cost", "region"));
        }

        /// <summary>Hierarchies country > city (text leaf) and state > zip (integer leaf).</summary>
        static MetaData GeoMeta()
        {
            MetaData md = MetaData.CreateEmptyMetaData();
            md.AddNewField("country", FieldType.TextAttribute);
            md.AddNewField("city", FieldType.TextAttribute);
            md.AddNewField("state", FieldType.TextAttribute);
            md.AddNewField("zip", FieldType.IntegerAttribute);
            md.AddNewField("sales", FieldType.KeyFigure);
            md.AddNewField("out", FieldType.KeyFigure);
            // Each two-by-two matrix holds one parent and leaf pair per row: de over berlin, fr
            // over paris, s1 over 7, s2 over 3.
            md.AddNewHierarchy(V("country", "city"), TextMatrix.CreateMatrixWithElements(2, 2, "de", "berlin", "fr", "paris"));
            md.AddNewHierarchy(V("state", "zip"), TextMatrix.CreateMatrixWithElements(2, 2, "s1", "7", "s2", "3"));
            return md;
        }

        [Fact]
        public void AggregateKey_B_GroupsByHierarchyLeaf()
        {
            MetaData md = GeoMeta();
            bool ok; string warn;
            // The rows are grouped by leaf value and the result goes in a new column on every row:
            // berlin 1 + 4 = 5 on rows 0 and 2, paris 2.
            var a = T.AggregateKey_B(Table(md, "city,sales", "berlin", 1.0, "paris", 2.0, "berlin", 4.0), "city", "sales", "out", nSum, out ok, out warn);
            Assert.True(ok, warn);
            Assert.Equal(new[] { "city", "sales", "out" }, Cols(a));
            Assert.Equal(N(5, 2, 5), Col(a, "out"));
            // integer leaf: values 7, 3, 7 form two groups
            var z = Table(md, "zip,sales", 7, 1.0, 3, 2.0, 7, 4.0);
            // With nMax, the zip 7 rows give max(1, 4) = 4 and zip 3 gives 2.
            Assert.Equal(N(4, 2, 4), Col(T.AggregateKey_B(z, "zip", "sales", "out", nMax, out ok, out warn), "out"));
            // a table without the leaf field: no success, the table comes back unchanged
            var c = Table(md, "country,sales", "de", 1.0, "fr", 2.0);
            // A missing leaf field is reported through ok being false rather than by an exception.
            Assert.Equal(new[] { "country", "sales" }, Cols(T.AggregateKey_B(c, "city", "sales", "out", nSum, out ok, out warn)));
            Assert.False(ok);
            // the parent level, and a field outside every hierarchy, are refused
            Fails(() => T.AggregateKey_B(c, "country", "sales", "out", nSum, out ok, out warn));
            Fails(() => T.AggregateKey_B(c, "sales", "sales", "out", nSum, out ok, out warn));
        }

        [Theory]
        [InlineData(nSum, 200, 150)]
        [InlineData(nMin, 80, 30)]
        [InlineData(nMax, 120, 70)]
        [InlineData(nAvg, 100, 50)]
        public void EveryOptionAndItsUserFunction_OnEveryGroupingPath(AggregateOption opt, double north, double south)
        {
            // Maps each option to its matching user function, so both forms must give the same
            // numbers on each path.
            AggregateVector f = opt == nSum ? Aggregate_Sum : opt == nMin ? Aggregate_Min
                : opt == nMax ? (AggregateVector)Aggregate_Max : Aggregate_Avg;
            var s = Sample.Sales();
            var perGroup = D("north", north, "south", south);
            // AggregateSelectedKeyFigure_B keeps all five rows, so each row carries its region's
            // value: rows 0 and 1 are north, rows 2 to 4 south.
            var perRow = new[] { north, north, south, south, south };
            Assert.Equal(perGroup, ByKey(T.AggregateTable(s, V("product"), V("year", "day"), V("sales"), null, opt), "sales", "region"));
            Assert.Equal(perGroup, ByKey(T.AggregateTable_UserFunc(s, V("product"), V("year", "day"), V("sales"), null, f), "sales", "region"));
            Assert.Equal(perRow, Col(T.AggregateSelectedKeyFigure_B(s, V("region"), "sales", "g", opt), "g"));
            Assert.Equal(perRow, Col(T.AggregateSelectedKeyFigure_B_UserFunc(s, V("region"), "sales", "h", f), "h"));
        }

        [Fact]
        public void Aggregate_GroupingBranches()
        {
            var s = Sample.Sales();
            // integer attributes only
            var y = T.AggregateTable(s, V("region", "product"), V("day"), V("sales"), null);
            Assert.Equal(new[] { "year", "sales" }, Cols(y));
            Assert.Equal(D("2024", 250, "2025", 100), ByKey(y, "sales", "year"));
            // a single row
            var one = T.AggregateAllKeyFigures(T.SelectRows(y, new NumVector(new[] { 1 })), null);
            Assert.Equal(N(100), Col(one, "sales"));
            // no key figure kept: only the unique attribute rows remain
            var u = T.AggregateTable(s, V("product"), V("day"), V(), null);
            Assert.Equal(new[] { "region", "year" }, Cols(u));
            Assert.Equal(3, u.RowCount);
        }

        [Fact]
        public void Aggregate_Mistakes_Throw()
        {
            var s = Sample.Sales();
            // An empty table; below, an unknown attribute, an attribute passed as a key figure, an
            // unknown key figure, an output named after the existing cost, a key figure used for
            // grouping, a repeated grouping attribute, and aggregating a key figure away.
            Fails(() => T.AggregateTable(Empty(), V(), V(), V(), null));
            Fails(() => T.AggregateAllKeyFigures_UserFunc(Empty(), null));
            Fails(() => T.AggregateTable(s, V("nosuch"), V(), V("sales"), null));
            Fails(() => T.AggregateTable_UserFunc(s, V(), V(), V("region"), null));
            Fails(() => T.AggregateSelectedKeyFigure_A(s, "nosuch", "x", nSum));
            Fails(() => T.AggregateSelectedKeyFigure_A_UserFunc(s, "sales", "cost", Aggregate_Sum));
            Fails(() => T.AggregateSelectedKeyFigure_B(s, V("cost"), "sales", "x", nSum));
            Fails(() => T.AggregateSelectedKeyFigure_B_UserFunc(s, V("region", "region"), "sales", "y", Aggregate_Sum));
            Fails(() => T.AggregateAttribute(s, "sales"));
        }

        // ---------- 2. Key-figure arithmetic between two tables ----------

        [Theory]
        [InlineData("add", 0.0, 130, 90, 52, 72, 32)]
        [InlineData("sub", 1.0, 110, 70, 49, 69, 29)]
        [InlineData("mul", 1.0, 1200, 800, 50, 70, 30)]
        [InlineData("div", 2.0, 12, 8, 25, 35, 15)]
        public void AllKeyFigures_MatchedRowsUseTable2_OthersTheRest(string op, double rest, double s0, double s1, double s2, double s3, double s4)
        {
            MetaData md = Sample.Meta();
            var s = Sample.Sales(md);
            // The add case matches both regions, so rest goes unused; the other cases give only
            // north, leaving the south rows to be combined with rest.
            var t2 = op == "add" ? Table(md, "region,sales", "north", 10.0, "south", 2.0) : Table(md, "region,sales", "north", 10.0);
            var r = op == "add" ? T.AddAllKeyFigures(s, t2, rest) : op == "sub" ? T.SubtractAllKeyFigures(s, t2, rest)
                : op == "mul" ? T.MultiplyAllKeyFigures(s, t2, rest) : T.DivideAllKeyFigures(s, t2, rest);
            Assert.Equal(SalesCols, Cols(r));
            Assert.Equal(N(s0, s1, s2, s3, s4), Col(r, "sales"));
            // The second table has no cost, so cost is left unchanged on every row.
            Assert.Equal(Cost0, Col(r, "cost"));
        }

        [Fact]
        public void SelectedKeyFigures_WriteOutputColumn()
        {
            MetaData md = Sample.Meta();
            var s = Sample.Sales(md);
            var t2 = Table(md, "region,cost", "north", 10.0, "south", 5.0);
            // The first name is the key figure in s and the second in the second table: 120 +
            // north 10 = 130, 50 + south 5 = 55.
            Assert.Equal(N(130, 90, 55, 75, 35), Col(T.AddSelectedKeyFigures(s, t2, "sales", "cost", "total"), "total"));
            var sub = T.SubtractSelectedKeyFigures(s, t2, "sales", "cost", "margin");
            Assert.Equal(SalesCols.Concat(new[] { "margin" }), Cols(sub));
            Assert.Equal(N(110, 70, 45, 65, 25), Col(sub, "margin"));
            // The output may be the input key figure itself, which is then overwritten: 120 × 10 =
            // 1200.
            Assert.Equal(N(1200, 800, 250, 350, 150), Col(T.MultiplySelectedKeyFigures(s, t2, "sales", "cost", "sales"), "sales"));
            var north = Table(md, "region,cost", "north", 10.0);
            // Only north matches, so the south rows are divided by rest 2: 50 / 2 = 25.
            Assert.Equal(N(12, 8, 25, 35, 15), Col(T.DivideSelectedKeyFigures(s, north, "sales", "cost", "ratio", 2.0), "ratio"));
        }

        [Theory]
        [InlineData(true, 125, 85, 50, 1070, 1030)]
        [InlineData(false, 120, 80, 50, 70, 30)]
        public void TwoTableMatching_TextAndIntegerJokers(bool jokers, double s0, double s1, double s2, double s3, double s4)
        {
            MetaData md = Sample.Meta();
            var s = Sample.Sales(md);
            // "ALL" stands for every region, 0 for every year, when jokers are on
            var t2 = Table(md, "region,year,sales", "ALL", 2025, 1000.0, "north", 0, 5.0);
            Assert.Equal(N(s0, s1, s2, s3, s4), Col(T.AddAllKeyFigures(s, t2, 0, jokers), "sales"));
            // year only: matched on the integer attribute
            var y = Table(md, "year,cost", 2024, 1.0);
            // Only the 2024 rows match: 100 − 1 = 99, 45 − 1 = 44; the 2025 costs stay 50 and 35.
            Assert.Equal(N(99, 59, 44, 50, 35), Col(T.SubtractAllKeyFigures(s, y, 0, jokers), "cost"));
        }

        [Fact]
        public void TwoTableArithmetic_Mistakes_Throw()
        {
            MetaData md = Sample.Meta();
            var s = Sample.Sales(md);
            var t2 = Table(md, "region,sales", "north", 1.0);
            // A table built on a different MetaData instance is refused even with the same fields.
            // Below: an empty first table, a duplicate north key, a first table lacking the
            // matching region attribute, an unknown key figure, and an empty second table.
            Fails(() => T.AddAllKeyFigures(s, Table(Sample.Meta(), "region,sales", "north", 1.0)));
            Fails(() => T.SubtractAllKeyFigures(Empty(), s));
            Fails(() => T.MultiplyAllKeyFigures(s, Table(md, "region,sales", "north", 1.0, "north", 2.0)));
            Fails(() => T.DivideAllKeyFigures(T.ExcludeColumns(s, V("region")), t2));
            Fails(() => T.AddSelectedKeyFigures(s, t2, "nosuch", "sales", "x"));
            Fails(() => T.DivideSelectedKeyFigures(s, Empty(), "sales", "sales", "x"));
        }

        // ---------- 3. Key-figure arithmetic with a scalar ----------

        [Fact]
        public void ScalarOnAllKeyFigures()
        {
            var s = Sample.Sales();
            Assert.Equal(N(125, 85, 55, 75, 35), Col(T.AddScalarToAllKeyFigures(s, 5), "sales"));
            Assert.Equal(N(95, 55, 40, 45, 30), Col(T.SubtractScalarFromAllKeyFigures(s, 5), "cost"));
            Assert.Equal(N(240, 160, 100, 140, 60), Col(T.MultiplyAllKeyFiguresWithScalar(s, 2), "sales"));
            // Division leaves fractions unrounded: 50 / 4 = 12.5, 45 / 4 = 11.25.
            var d = T.DivideAllKeyFiguresByScalar(s, 4);
            Assert.Equal(N(30, 20, 12.5, 17.5, 7.5), Col(d, "sales"));
            Assert.Equal(N(25, 15, 11.25, 12.5, 8.75), Col(d, "cost"));
            // The input table keeps its values, so each call returns a new table.
            Assert.Equal(Sales0, Col(s, "sales"));
        }

        [Fact]
        public void ScalarOnSelectedKeyFigure()
        {
            var s = Sample.Sales();
            var a = T.AddScalarToSelectedKeyFigure(s, 5, "sales", "plus");
            Assert.Equal(SalesCols.Concat(new[] { "plus" }), Cols(a));
            Assert.Equal(N(125, 85, 55, 75, 35), Col(a, "plus"));
            Assert.Equal(Sales0, Col(a, "sales"));
            Assert.Equal(N(90, 50, 35, 40, 25), Col(T.SubtractScalarFromSelectedKeyFigure(s, 10, "cost", "cost"), "cost"));
            Assert.Equal(N(360, 240, 150, 210, 90), Col(T.MultiplySelectedKeyFigureByScalar(s, 3, "sales", "x3"), "x3"));
            // The result goes into the existing sales column: cost 45 / 10 = 4.5 replaces sales,
            // and cost stays as it was.
            var d = T.DivideSelectedKeyFigureByScalar(s, 10, "cost", "sales");
            Assert.Equal(N(10, 6, 4.5, 5, 3.5), Col(d, "sales"));
            Assert.Equal(Cost0, Col(d, "cost"));
        }

        [Fact]
        public void ScalarArithmetic_Mistakes_Throw()
        {
            // An empty table, an unknown key figure, a null output name, and an output named after
            // an attribute all fail.
            Fails(() => T.AddScalarToAllKeyFigures(Empty(), 1));
            Fails(() => T.MultiplySelectedKeyFigureByScalar(Sample.Sales(), 2, "nosuch", "x"));
            Fails(() => T.DivideSelectedKeyFigureByScalar(Sample.Sales(), 2, "sales", null));
            Fails(() => T.AddScalarToSelectedKeyFigure(Sample.Sales(), 2, "sales", "region"));
        }

        // ---------- 4. Transform ----------

        [Fact]
        public void TransformKeyFigures_BothForms()
        {
            var s = Sample.Sales();
            var all = T.TransformKeyFigures(s, x => -x);
            Assert.Equal(N(-120, -80, -50, -70, -30), Col(all, "sales"));
            Assert.Equal(N(-100, -60, -45, -50, -35), Col(all, "cost"));

            // The extra arguments reach the function as p, so p[0] = 2.0 halves sales into the new
            // column.
            var half = T.TransformKeyFigures(s, (x, p) => x / (double)p[0], "sales", "half", 2.0);
            Assert.Equal(SalesCols.Concat(new[] { "half" }), Cols(half));
            Assert.Equal(N(60, 40, 25, 35, 15), Col(half, "half"));
            Assert.Equal(Cost0, Col(half, "cost"));
        }

        [Fact]
        public void Round_AllOrOneKeyFigure()
        {
            // Divides by 7 so that every value has a long fraction to round.
            var s = T.DivideAllKeyFiguresByScalar(Sample.Sales(), 7);
            var all = T.Round(s, 2);
            // Values are rounded to two places: 120 / 7 = 17.142… gives 17.14, 30 / 7 = 4.2857…
            // gives 4.29.
            Assert.Equal(N(17.14, 11.43, 7.14, 10, 4.29), Col(all, "sales"));
            var one = T.Round(s, 0, "cost");
            // Rounding to zero places: 60 / 7 = 8.57… gives 9, 35 / 7 = 5.
            Assert.Equal(N(14, 9, 6, 7, 5), Col(one, "cost"));
            Assert.Equal(Col(s, "sales"), Col(one, "sales"));
            // Utility.Round passed as the transform, with 1 as its argument, rounds to one place:
            // 100 / 7 = 14.28… gives 14.3.
            Assert.Equal(N(14.3, 8.6, 6.4, 7.1, 5), Col(T.TransformKeyFigures(s, Utility.Round, "cost", "cost", 1), "cost"));
        }

        [Fact]
        public void TransformRows_WithAndWithoutParameters()
        {
            var s = Sample.Sales();
            var a = T.TransformRows(s, (TransformRowFunc)(row =>
            {
                // Each row is changed in place and returned: cost becomes sales minus cost, e.g.
                // 30 − 35 = −5 on the last row.
                TableRow.SetKeyFigureValue(row, "cost", TableRow.GetKeyFigureValue(row, "sales") - TableRow.GetKeyFigureValue(row, "cost"));
                return row;
            }));
            Assert.Equal(SalesCols, Cols(a));
            Assert.Equal(N(20, 20, 5, 20, -5), Col(a, "cost"));

            var b = T.TransformRows(s, (TransformRowFunc_OP)((row, p) =>
            {
                TableRow.SetTextAttributeValue(row, "region", TableRow.GetTextAttributeValue(row, "region") + (string)p[0]);
                return row;
            }), "_x");
            Assert.Equal(new object[] { "north_x", "north_x", "south_x", "south_x", "south_x" }, Vals(b, "region"));
            // a table with fields but no rows comes back with its fields
            var none = T.TransformRows(T.CreateEmptyTable(s.tableFields), (TransformRowFunc)(row => row));
            Assert.Equal(SalesCols, Cols(none));
            Assert.Equal(0, none.RowCount);
        }

        [Fact]
        public void TransformRowsDic_WithAndWithoutParameters()
        {
            var s = Sample.Sales();
            // The three dictionaries hold a row's text attributes, integer attributes and key
            // figures by name, e.g. 120 + year 2024 = 2144.
            var a = T.TransformRowsDic(s, (ref Dictionary<string, string> t, ref Dictionary<string, int> n, ref Dictionary<string, double> k) =>
            {
                k["sales"] = k["sales"] + n["year"];
                t["product"] = t["product"].ToUpperInvariant();
            });
            Assert.Equal(N(2144, 2104, 2074, 2095, 2055), Col(a, "sales"));
            Assert.Equal(new object[] { "APPLES", "PEARS", "APPLES", "APPLES", "PEARS" }, Vals(a, "product"));

            var b = T.TransformRowsDic(s, (ref Dictionary<string, string> t, ref Dictionary<string, int> n, ref Dictionary<string, double> k, object[] p) =>
            {
                n["year"] += (int)p[0];
            }, 10);
            Assert.Equal(new object[] { 2034, 2034, 2034, 2035, 2035 }, Vals(b, "year"));
        }

        [Fact]
        public void TransformTable_ResultMustCarryTheGivenFields()
        {
            var s = Sample.Sales();
            TableFields tf = TableFields.CreateTableFields(s.metaData, "region", "sales");
            // Selects the given columns and multiplies by p[0], so the result has exactly region
            // and sales.
            TransformTableFunc2_OP keep = (tbl, f, p) => T.MultiplyAllKeyFiguresWithScalar(T.SelectColumns(tbl, f.ColumnNames), (double)p[0]);
            var r = T.TransformTable(s, keep, tf, 10.0);
            Assert.Equal(new[] { "region", "sales" }, Cols(r));
            Assert.Equal(N(1200, 800, 500, 700, 300), Col(r, "sales"));
            // Returning the whole input table, whose columns differ from tf, fails, and so does an
            // exception thrown inside the function.
            Fails(() => T.TransformTable(s, (tbl, f, p) => tbl, tf));
            Fails(() => T.TransformTable(s, (tbl, f, p) => { throw new InvalidOperationException(); }, tf));
        }

        [Theory]
        [InlineData("sales", "prevsales", -1, new object[] { 120.0, 80.0, 50.0, 70.0 })]
        [InlineData("product", "nextproduct", 2, new object[] { "apples", "apples", "pears" })]
        [InlineData("year", "prevyear", 0, new object[] { 2024, 2024, 2024, 2025, 2025 })]
        public void InsertFieldValueFromAnotherRow_ShiftsAndDropsRows(string from, string to, int offset, object[] expected)
        {
            MetaData md = Sample.Meta();
            md.AddNewField("prevsales", FieldType.KeyFigure);
            md.AddNewField("nextproduct", FieldType.TextAttribute);
            md.AddNewField("prevyear", FieldType.IntegerAttribute);
            // Offset −1 copies from the row before and drops the first row; offset 2 copies from
            // two rows later and drops the last two; offset 0 copies within the row and keeps all
            // five.
            var r = T.InsertFieldValueFromAnotherRow(Sample.Sales(md), from, to, offset);
            Assert.Contains(to, Cols(r));
            Assert.Equal(expected, Vals(r, to));
            // The remaining rows' sales show which rows survived: for −1, Sales0 from index 1
            // gives 80, 50, 70, 30.
            Assert.Equal(Sales0.Skip(Math.Max(0, -offset)).Take(expected.Length), Col(r, "sales"));
        }

        [Fact]
        public void Transform_Mistakes_Throw()
        {
            MetaData md = Sample.Meta();
            md.AddNewField("prevsales", FieldType.KeyFigure);
            var s = Sample.Sales(md);
            // An empty table, an unknown source, a null output, and rounding an attribute fail, as
            // do a row returned with different fields and a removed dictionary entry.
            Fails(() => T.TransformKeyFigures(Empty(), x => x));
            Fails(() => T.TransformKeyFigures(s, (x, p) => x, "nosuch", "x"));
            Fails(() => T.TransformKeyFigures(s, x => x, "sales", null));
            Fails(() => T.Round(s, 2, "region"));
            Fails(() => T.TransformRows(s, (TransformRowFunc)(row => TableRow.CreateDefaultTableRow(TableFields.CreateTableFields(md, "region")))));
            Fails(() => T.TransformRowsDic(s, (ref Dictionary<string, string> t, ref Dictionary<string, int> n, ref Dictionary<string, double> k) => k.Remove("sales")));
            // An empty table, an unknown target, a target already in the table, and copying a text
            // attribute into a key figure all fail.
            Fails(() => T.InsertFieldValueFromAnotherRow(Empty(), "sales", "prevsales", 1));
            Fails(() => T.InsertFieldValueFromAnotherRow(s, "sales", "nosuch", 1));
            Fails(() => T.InsertFieldValueFromAnotherRow(s, "sales", "cost", 1));
            Fails(() => T.InsertFieldValueFromAnotherRow(s, "region", "prevsales", 1));
        }
    }
}
