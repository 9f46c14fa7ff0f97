/*
 * Checks MatrixTable's operations for joining tables, generating tables, deriving attributes and
 * routing functions over sub-tables, in four sections of xUnit tests. Small helpers build each
 * table from a comma-separated field list plus a flat element list given row by row, and read
 * columns back as plain arrays for comparison. Tables that are combined must share one MetaData,
 * so each test builds a single instance from Sample.Meta or a variant and passes it to every table
 * it makes. Error cases go through Fails, which expects System.Exception itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SyleNor;
using Xunit;
using static SyleNor.MatrixTable;

namespace SyleNor.Tests
{
    public class CombineTests
    {
        static TextVector V(params string[] s) => TextVector.CreateVectorWithElements(s);
        /// <summary>
        /// Splits the field list on commas without trimming, so a space after a comma would become
        /// part of the next field name. The elements are listed row by row in field order:
        /// "apples", 1, "pears", 2 gives two rows of product and year.
        /// </summary>
        static MatrixTable T(MetaData md, string fields, params object[] e) =>
            CreateTableWithElements_A(TableFields.CreateTableFields(md, fields.Split(',')), e);
        /// <summary>
        /// Txt, Num and Key each read one column of a fixed type (text attribute, integer attribute
        /// or key figure), so a test must pick the reader that matches the field's type.
        /// </summary>
        static string[] Txt(MatrixTable t, string f) => t.GetColumnTextAttribute(f).toArray;
        static int[] Num(MatrixTable t, string f) => t.GetColumnNumericAttribute(f).toArray;
        static double[] Key(MatrixTable t, string f) => t.GetColumnKeyFigure(f).toArray;
        static string[] Cols(MatrixTable t) => t.ColumnNames.toArray;
        /// <summary>
        /// Assert.Throws&lt;T&gt; matches the exact type, so an exception derived from Exception
        /// would make a Fails check fail.
        /// </summary>
        static void Fails(Func<object> f) => Assert.Throws<Exception>(f);

        // ---------- 1. combining two tables ----------

        static MatrixTable Products(MetaData md) => T(md, "product,year", "apples", 1, "pears", 2, "apples", 3);
        /// <summary>
        /// Products holds apples twice (years 1 and 3) and pears once. Regions holds apples twice
        /// (n and s) and kiwi once. On the shared product field this gives 2 × 2 = 4 joined rows:
        /// pears has no partner in Regions and kiwi has none in Products.
        /// </summary>
        static MatrixTable Regions(MetaData md) => T(md, "product,region,cost", "apples", "n", 5.0, "apples", "s", 6.0, "kiwi", "x", 7.0);

        [Fact]
        public void CombineTables_GivesOneRowPerMatch()
        {
            var md = Sample.Meta();
            var r = CombineTables(Products(md), Regions(md));
            // The expected order puts the attributes first (product, region, year) and the key
            // figure cost last, with Regions' region ahead of Products' year.
            Assert.Equal(new[] { "product", "region", "year", "cost" }, Cols(r));
            // Each apples row of Products pairs with both apples rows of Regions, in Regions
            // order, so n, s repeats once for year 1 and once for year 3.
            Assert.Equal(new[] { "n", "s", "n", "s" }, Txt(r, "region"));
            Assert.Equal(new[] { 1, 1, 3, 3 }, Num(r, "year"));
            Assert.Equal(new[] { 5.0, 6.0, 5.0, 6.0 }, Key(r, "cost"));
        }

        [Fact]
        public void CombineTables_WithDefaults_KeepsUnmatchedRowsAndReportsMatches()
        {
            var md = Sample.Meta();
            NumVector m1, m2;
            // The defaults keep unmatched rows of the first table: the pears row stays in place as
            // row 2 with region "none" and cost -1. The integer dictionary is empty because year
            // always comes from Products.
            var r = CombineTables(Products(md), Regions(md), new Dictionary<string, string> { { "region", "none" } },
                new Dictionary<string, int>(), new Dictionary<string, double> { { "cost", -1 } }, out m1, out m2);
            Assert.Equal(new[] { "n", "s", "none", "n", "s" }, Txt(r, "region"));
            Assert.Equal(new[] { 5.0, 6.0, -1.0, 5.0, 6.0 }, Key(r, "cost"));
            // The expected m1 lists the result rows that found a match (0, 1, 3, 4), leaving out
            // the pears row at 2. The expected m2 holds 0 and 1, the two apples rows of Regions;
            // kiwi at 2 is missing.
            Assert.Equal(new[] { 0, 1, 3, 4 }, m1.toArray);
            Assert.Equal(new[] { 0, 1 }, m2.toArray);
        }

        [Fact]
        public void CombineTablesFirstMatch_TakesOnlyTheFirstMatch()
        {
            var md = Sample.Meta();
            var r = CombineTablesFirstMatch(Products(md), Regions(md));
            // With first match only, each apples row takes just Regions' first apples row (n).
            // Pears still drops out, leaving years 1 and 3.
            Assert.Equal(new[] { "n", "n" }, Txt(r, "region"));
            Assert.Equal(new[] { 1, 3 }, Num(r, "year"));
        }

        [Fact]
        public void CombineKeyFigures_AddsTheKeyFiguresOfMatchingRows()
        {
            var md = Sample.Meta();
            var t1 = T(md, "region,sales", "north", 1.0, "south", 2.0, "west", 3.0);
            var t2 = T(md, "region,cost", "south", 20.0, "north", 10.0);
            // Without defaults, west has no cost row and is dropped. The result follows t1's row
            // order (north, south), not t2's order (south, north).
            var r = CombineKeyFigures(t1, t2);
            Assert.Equal(new[] { "north", "south" }, Txt(r, "region"));
            Assert.Equal(new[] { 10.0, 20.0 }, Key(r, "cost"));

            NumVector m1, m2;
            // With a default cost, all three t1 rows stay and west gets -1. The expected m1 = [0,
            // 1] are the matched t1 rows. The expected m2 = [1, 0] gives the t2 row used by each
            // match in turn: north found t2 row 1, south found t2 row 0.
            r = CombineKeyFigures(t1, t2, new Dictionary<string, double> { { "cost", -1 } }, out m1, out m2);
            Assert.Equal(new[] { 1.0, 2.0, 3.0 }, Key(r, "sales"));
            Assert.Equal(new[] { 10.0, 20.0, -1.0 }, Key(r, "cost"));
            Assert.Equal(new[] { 0, 1 }, m1.toArray);
            Assert.Equal(new[] { 1, 0 }, m2.toArray);
        }

        [Fact]
        public void CombinateTableRows_GivesEveryPairOfRows()
        {
            var md = Sample.Meta();
            // The cross product has 2 × 2 × 2 = 8 rows. The first table varies slowest and the
            // last fastest, so product alternates x, y on every row while region changes only
            // after four rows.
            var r = CombinateTableRows(T(md, "region", "n", "s"), T(md, "year,sales", 1, 1.5, 2, 2.5), T(md, "product", "x", "y"));
            Assert.Equal(new[] { "region", "product", "year", "sales" }, Cols(r));
            Assert.Equal(new[] { "n", "n", "n", "n", "s", "s", "s", "s" }, Txt(r, "region"));
            Assert.Equal(new[] { "x", "y", "x", "y", "x", "y", "x", "y" }, Txt(r, "product"));
            Assert.Equal(new[] { 1, 1, 2, 2, 1, 1, 2, 2 }, Num(r, "year"));
            Assert.Equal(new[] { 1.5, 1.5, 2.5, 2.5, 1.5, 1.5, 2.5, 2.5 }, Key(r, "sales"));
        }

        [Fact]
        public void Combining_RejectsHarmlessMistakes()
        {
            var md = Sample.Meta();
            // Each call breaks a single rule: an empty second table, tables built on two separate
            // MetaData instances, tables with no shared attribute (region against product and
            // year), and two tables that both carry region for a cross product.
            var empty = CreateEmptyTable(TableFields.CreateTableFields(md, "product", "cost"));
            Fails(() => CombineTables(Products(md), empty));
            Fails(() => CombineKeyFigures(T(md, "region,sales", "n", 1.0), T(Sample.Meta(), "region,cost", "n", 2.0)));
            Fails(() => CombineTablesFirstMatch(Products(md), T(md, "region,cost", "n", 1.0)));
            Fails(() => CombinateTableRows(T(md, "region", "n"), T(md, "region", "s")));
        }

        [Fact]
        public void Combining_JokerMatchesEveryValueOnlyWhenAllowed()
        {
            var md = Sample.Meta();
            // "ALL" sits in q's product field and matches every product only when the joker flag
            // is passed as true.
            var q = T(md, "product,region,cost", "ALL", "n", 5.0, "pears", "s", 6.0);
            var r = CombineTables(Products(md), q, true);
            // Trace with the joker: apples 1 matches the ALL row (n). Pears 2 matches ALL (n) and
            // then pears (s). Apples 3 matches ALL (n). That gives products apples, pears, pears,
            // apples and regions n, n, s, n.
            Assert.Equal(new[] { "apples", "pears", "pears", "apples" }, Txt(r, "product"));
            Assert.Equal(new[] { "n", "n", "s", "n" }, Txt(r, "region"));
            // Without the flag, "ALL" is an ordinary value that no product equals, so only pears
            // joins, with region s.
            Assert.Equal(new[] { "s" }, Txt(CombineTables(Products(md), q), "region"));
            // With the joker and first match only, every row first hits the ALL row, so all three
            // years survive exactly once.
            Assert.Equal(new[] { 1, 2, 3 }, Num(CombineTablesFirstMatch(Products(md), q, true), "year"));

            var t1 = T(md, "region,year,sales", "north", 2024, 1.0, "south", 2025, 2.0);
            var costs = T(md, "year,cost", -9, 7.0);
            // The numeric joker -9 in costs' year matches both 2024 and 2025, so both rows receive
            // cost 7. Without the joker no year equals -9, and this overload, which takes no
            // defaults, returns zero rows.
            Assert.Equal(new[] { 7.0, 7.0 }, Key(CombineKeyFigures(t1, costs, true, "ALL", -9), "cost"));
            Assert.Equal(0, CombineKeyFigures(t1, costs).RowCount);
        }

        [Fact]
        public void CombineKeyFigures_RejectsAmbiguousOrUnfitSecondTable()
        {
            var md = Sample.Meta();
            // Every second table below shares region with t1, so each failure comes only from the
            // rule named above it.
            var t1 = T(md, "region,sales", "north", 1.0);
            // doublets in the attributes of table 2
            Fails(() => CombineKeyFigures(t1, T(md, "region,cost", "north", 1.0, "north", 2.0)));
            // the same key figure in both tables
            Fails(() => CombineKeyFigures(t1, T(md, "region,sales", "north", 1.0)));
            // table 2 has an attribute that table 1 lacks
            Fails(() => CombineKeyFigures(t1, T(md, "region,product,cost", "north", "apples", 1.0)));
        }

        // ---------- 2. generating tables ----------

        static TableFields Gen(MetaData md) => TableFields.CreateTableFields(md, "region", "year", "sales", "cost");
        /// <summary>
        /// Regions2 is a 2×1 text matrix and Years3 a 3×1 integer matrix. Each row of a matrix is
        /// one value combination for the text or integer fields of Gen, in field order.
        /// </summary>
        static TextMatrix Regions2() => TextMatrix.CreateMatrixWithElements(2, 1, "n", "s");
        static NumMatrix Years3() => NumMatrix.CreateMatrixWithElements(3, 1, 1, 2, 3);

        [Fact]
        public void CombinateMatrixRows_A_CombinesEveryRowOfEachMatrix()
        {
            // The result has 2 × 3 × 1 = 6 rows, with region changing slowest. The key matrix's
            // single row has one column per key figure: 1.5 for sales and 2.5 for cost.
            var r = CombinateMatrixRows_A(Gen(Sample.Meta()), Regions2(), Years3(), KeyMatrix.CreateMatrixWithElements(1, 2, 1.5, 2.5));
            Assert.Equal(new[] { "region", "year", "sales", "cost" }, Cols(r));
            Assert.Equal(new[] { "n", "n", "n", "s", "s", "s" }, Txt(r, "region"));
            Assert.Equal(new[] { 1, 2, 3, 1, 2, 3 }, Num(r, "year"));
            // Every row carries the same key row, so sales has only 1.5 and cost only 2.5, and
            // their distinct values concatenate to [1.5, 2.5].
            Assert.Equal(new[] { 1.5, 2.5 }, Key(r, "sales").Distinct().Concat(Key(r, "cost").Distinct()));
        }

        [Fact]
        public void CombinateMatrixRows_B_DrawsKeyFiguresFromTheirRanges()
        {
            // The plain KeyValueRange covers every key figure missing from the dictionary (here
            // sales). The dictionary entry overrides it for cost, and 7 is the base seed.
            var r = CombinateMatrixRows_B(Gen(Sample.Meta()), Regions2(), Years3(), new KeyValueRange { LowerLimit = 0, UpperLimit = 1 },
                new Dictionary<string, KeyValueRange> { { "cost", new KeyValueRange { LowerLimit = 100, UpperLimit = 110 } } }, 7);
            Assert.Equal(new[] { 1, 2, 3, 1, 2, 3 }, Num(r, "year"));
            Assert.All(Key(r, "sales"), v => Assert.InRange(v, 0, 1));
            Assert.All(Key(r, "cost"), v => Assert.InRange(v, 100, 110));
            // each key figure draws with seed + its index
            Assert.Equal(KeyVector.CreateRandomVector_B(6, 7, 0, 1).toArray, Key(r, "sales"));
            Assert.Equal(KeyVector.CreateRandomVector_B(6, 8, 100, 110).toArray, Key(r, "cost"));
        }

        [Fact]
        public void CombinateFieldValues_A_CombinesGivenValuesAndDefaults()
        {
            // Fields without given values add one default each and do not multiply the row count:
            // year takes 9, cost takes -1, and "E" would fill any text field left out. Region (2
            // values) × sales (1.0, 2.0) gives 4 rows, with region slowest.
            var r = CombinateFieldValues_A(Gen(Sample.Meta()),
                new Dictionary<string, TextVector> { { "region", V("n", "s") } }, new Dictionary<string, NumVector>(),
                new Dictionary<string, KeyVector> { { "sales", KeyVector.CreateSequenceVector(1, 1, 2) } }, "E", 9, -1);
            Assert.Equal(new[] { "n", "n", "s", "s" }, Txt(r, "region"));
            Assert.Equal(new[] { 9, 9, 9, 9 }, Num(r, "year"));
            Assert.Equal(new[] { 1.0, 2.0, 1.0, 2.0 }, Key(r, "sales"));
            Assert.Equal(new[] { -1.0 }, Key(r, "cost").Distinct());
        }

        [Fact]
        public void CombinateFieldValues_A_FromTable_CombinesDistinctValuesButDefaults()
        {
            var s = Sample.Sales().SelectColumns(V("region", "product", "sales"));
            var r = CombinateFieldValues_A(s);
            // The count expects two distinct regions, two products and five distinct sales values,
            // all combined with each other.
            Assert.Equal(2 * 2 * 5, r.RowCount);
            // Key figures vary fastest: the five distinct sales values repeat in order of first
            // appearance for each of the first two region/product pairs.
            Assert.Equal(new[] { 120.0, 80, 50, 70, 30, 120, 80, 50, 70, 30 }, Key(r, "sales").Take(10));
            // the default text is left out of the values and only stands for an empty field
            r = CombinateFieldValues_A(s, "north");
            // With "north" as the default text, only south remains for region: 1 × 2 × 5 = 10
            // rows.
            Assert.Equal(10, r.RowCount);
            Assert.All(Txt(r, "region"), v => Assert.Equal("south", v));
        }

        [Fact]
        public void CombinateFieldValues_B_CombinesValuesAndDrawsKeyFigures()
        {
            // Key figures are drawn, not combined, so the two regions give just 2 rows. Year takes
            // the default 7. Sales draws from 5..6 with seed 3, and cost, the next key figure,
            // draws with seed 4.
            var r = CombinateFieldValues_B(Gen(Sample.Meta()), new Dictionary<string, TextVector> { { "region", V("n", "s") } }, null,
                new KeyValueRange { LowerLimit = 5, UpperLimit = 6 }, new Dictionary<string, KeyValueRange> { { "cost", new KeyValueRange { LowerLimit = 100, UpperLimit = 110 } } }, "E", 7, 3);
            Assert.Equal(new[] { "n", "s" }, Txt(r, "region"));
            Assert.Equal(new[] { 7, 7 }, Num(r, "year"));
            Assert.Equal(KeyVector.CreateRandomVector_B(2, 3, 5, 6).toArray, Key(r, "sales"));
            Assert.Equal(KeyVector.CreateRandomVector_B(2, 4, 100, 110).toArray, Key(r, "cost"));
        }

        [Fact]
        public void AssignRandomValues_FillsOneColumnWithinLimitsRepeatablyBySeed()
        {
            var s = Sample.Sales();
            var a = AssignRandomValues(s, "sales", 10.0, 20.0, 5);
            Assert.All(Key(a, "sales"), v => Assert.InRange(v, 10, 20));
            // The same seed reproduces the values exactly, and a different seed must change them.
            Assert.Equal(Key(a, "sales"), Key(AssignRandomValues(s, "sales", 10.0, 20.0, 5), "sales"));
            Assert.NotEqual(Key(a, "sales"), Key(AssignRandomValues(s, "sales", 10.0, 20.0, 6), "sales"));
            // Equal limits leave nothing to draw, so every one of the five rows gets 3 even
            // without a seed.
            Assert.Equal(new[] { 3.0, 3, 3, 3, 3 }, Key(AssignRandomValues(s, "sales", 3.0, 3.0), "sales"));

            var i = AssignRandomValues(s, "year", 1, 4, 5);
            // The integer overload with limits 1 and 4 is expected to give only 1 to 3, so the
            // upper limit itself is never produced.
            Assert.All(Num(i, "year"), v => Assert.InRange(v, 1, 3));
            Assert.Equal(Num(i, "year"), Num(AssignRandomValues(s, "year", 1, 4, 5), "year"));
        }

        [Fact]
        public void Generating_RejectsHarmlessMistakes()
        {
            var md = Sample.Meta();
            var s = Sample.Sales(md);
            // Gen has two key figures, but this key matrix has only one column.
            Fails(() => CombinateMatrixRows_A(Gen(md), Regions2(), Years3(), KeyMatrix.CreateMatrixWithElements(1, 1, 1.5)));
            // An empty table has no distinct values to combine.
            Fails(() => CombinateFieldValues_A(CreateEmptyTable(Gen(md))));
            Fails(() => CombinateFieldValues_B(Gen(md), null, null, null));
            // These three calls pass an unknown field, a lower limit above the upper, and double
            // limits on the text column region.
            Fails(() => AssignRandomValues(s, "nosuch", 1, 4));
            Fails(() => AssignRandomValues(s, "sales", 20.0, 10.0));
            Fails(() => AssignRandomValues(s, "region", 1.0, 2.0));
        }

        // ---------- 3. derived attributes ----------

        // hierarchy country > zone (integer) > region; only north and central are mapped
        static MetaData HierarchyMeta()
        {
            var md = Sample.Meta();
            md.AddNewField("country", FieldType.TextAttribute);
            md.AddNewField("zone", FieldType.IntegerAttribute);
            // Each matrix row gives one path of country, zone and region. Zone is written as text
            // here but read back as the integer 12.
            md.AddNewHierarchy(V("country", "zone", "region"), TextMatrix.CreateMatrixWithElements(2, 3, "de", "12", "north", "it", "7", "central"));
            return md;
        }

        [Fact]
        public void InsertHierarchicallyRelatedAttribute_MapsTheNearestLowerLevel()
        {
            var s = Sample.Sales(HierarchyMeta());
            // zone is not a column, so country is found from region
            var c = InsertHierarchicallyRelatedAttribute(s, "country", "none");
            // Only north and central have hierarchy rows, and the expected values show north only
            // in the first two rows. Every other row gets the not-found text "none".
            Assert.Equal(new[] { "de", "de", "none", "none", "none" }, Txt(c, "country"));
            // When zone is the target, the integer default -1 fills the rows that are not found;
            // the text default is passed but has no text column to fill.
            var z = InsertHierarchicallyRelatedAttribute(s, "zone", "none", -1);
            Assert.Equal(new[] { 12, 12, -1, -1, -1 }, Num(z, "zone"));
            // an integer column as the source; default not-found text
            var fromZone = InsertHierarchicallyRelatedAttribute(z.SelectColumns(V("zone", "sales")), "country");
            // Rows with zone -1 have no hierarchy entry. With no not-found text passed, they get
            // "NOT FOUND".
            Assert.Equal(new[] { "de", "de", "NOT FOUND", "NOT FOUND", "NOT FOUND" }, Txt(fromZone, "country"));
        }

        /// <summary>
        /// The expected parts hold together as calendar values. For example, day 5 of month 3 in
        /// 2024 is day 31 + 29 + 5 = 65 of the leap year, and day-of-quarter equals day-of-year
        /// within quarter 1.
        /// </summary>
        [Theory]
        [InlineData(DateRelation.DayOfWeek, new[] { 1, 6, 2, 1, 2 })]
        [InlineData(DateRelation.DayOfMonth, new[] { 15, 10, 5, 30, 1 })]
        [InlineData(DateRelation.DayOfQuarter, new[] { 15, 41, 65, 91, 1 })]
        [InlineData(DateRelation.DayOfYear, new[] { 15, 41, 65, 181, 182 })]
        [InlineData(DateRelation.Month, new[] { 1, 2, 3, 6, 7 })]
        [InlineData(DateRelation.Quarter, new[] { 1, 1, 1, 2, 3 })]
        [InlineData(DateRelation.Year, new[] { 2024, 2024, 2024, 2025, 2025 })]
        public void InsertDateRelatedAttribute_AddsTheDatePart(DateRelation rel, int[] expected)
        {
            var r = InsertDateRelatedAttribute(Sample.Sales(), "day", "part", rel);
            Assert.Equal(expected, Num(r, "part"));
            // The new integer column goes right after the existing integer attributes year and
            // day, ahead of the key figures sales and cost.
            Assert.Equal(new[] { "region", "product", "year", "day", "part", "sales", "cost" }, Cols(r));
        }

        [Fact]
        public void InsertDateRelatedAttribute_OverwritesAnExistingIntegerColumn()
        {
            var r = InsertDateRelatedAttribute(Sample.Sales(), "day", "year", DateRelation.Month);
            Assert.Equal(new[] { 1, 2, 3, 6, 7 }, Num(r, "year"));
            // Naming an existing integer column as the target overwrites it in place, so the
            // column count stays at the table's six.
            Assert.Equal(6, Cols(r).Length);
        }

        [Fact]
        public void DerivedAttributes_RejectHarmlessMistakes()
        {
            var md = HierarchyMeta();
            var s = Sample.Sales(md);
            // In order, these calls pass an unknown field, region (which the table already holds
            // and which is the lowest hierarchy level), a table with no column from the hierarchy,
            // an integer source in place of the day column, and a text column as the date target.
            Fails(() => InsertHierarchicallyRelatedAttribute(s, "nosuch"));
            Fails(() => InsertHierarchicallyRelatedAttribute(s, "region"));
            Fails(() => InsertHierarchicallyRelatedAttribute(s.SelectColumns(V("product", "sales")), "country"));
            Fails(() => InsertDateRelatedAttribute(s, "year", "part", DateRelation.Month));
            Fails(() => InsertDateRelatedAttribute(s, "day", "region", DateRelation.Month));
        }

        // ---------- 4. function routers ----------

        // sum of sales (times parameter 0); first key figure times parameter 0 (default 2); total of the first key figure
        static MatrixTable SumSales(MatrixTable t, params object[] p)
        {
            // p[0] is unboxed directly as double, so passing an int such as 10 would throw
            // InvalidCastException. With no parameters the factor is 1.
            double f = p != null && p.Length > 0 ? (double)p[0] : 1.0;
            // The function returns a new one-row table built on the input's metadata, holding only
            // the scaled total of sales.
            return T(t.metaData, "sales", Key(t, "sales").Sum() * f);
        }

        static void Scale(NumMatrix n, KeyMatrix k, out NumMatrix no, out KeyMatrix ko, params object[] p)
        {
            // Scale touches only key column 0 and returns an empty integer matrix, so any integer
            // outputs disappear. The factor defaults to 2.
            double f = p != null && p.Length > 0 ? (double)p[0] : 2.0;
            no = new NumMatrix();
            ko = new KeyMatrix(k.nRows, 1);
            for (int i = 0; i < k.nRows; i++) ko[i, 0] = k[i, 0] * f;
        }

        static void Total(NumMatrix n, KeyMatrix k, out NumMatrix no, out KeyMatrix ko, params object[] p)
        {
            no = new NumMatrix();
            ko = new KeyMatrix(1, 1);
            // Total collapses every row of its key matrix into one row, so each sub-matrix
            // produces a single output row.
            for (int i = 0; i < k.nRows; i++) ko[0, 0] += k[i, 0];
        }

        static readonly TransformSubMatrixFunc_OP[] ScaleF = { Scale };
        static readonly TransformTableFunc_OP[] SumF = { SumSales };

        /// <summary>
        /// cond_region carries conditions on region for router C, and rule labels the function
        /// applied in the association tables.
        /// </summary>
        static MetaData RouterMeta()
        {
            var md = Sample.Meta();
            md.AddNewField("cond_region", FieldType.TextAttribute);
            md.AddNewField("rule", FieldType.TextAttribute);
            return md;
        }

        /// <summary>
        /// The sub-table fields go to the function; the remaining base column, region, becomes the
        /// grouping that prefixes each result.
        /// </summary>
        static TableFields Sub(MetaData md) => TableFields.CreateTableFields(md, "product", "year", "day", "sales");
        /// <summary>
        /// Builds two condition lists, each holding one cell: region = north and region = south.
        /// </summary>
        static ConditionList[] RegionLists(MetaData md) => new[] { "north", "south" }.Select(v =>
        {
            var cl = ConditionList.CreateEmptyList();
            ConditionList.AddCellToList(cl, ConditionCell.CreateConditionCell_A(md, "region", v));
            return cl;
        }).ToArray();

        [Fact]
        public void TransformSubTables_AppliesTheFunctionToEverySubTable()
        {
            var md = RouterMeta();
            var r = TransformSubTables(Sample.Sales(md), Sub(md), SumSales);
            Assert.Equal(new[] { "region", "sales" }, Cols(r));
            Assert.Equal(new[] { "north", "south" }, Txt(r, "region"));
            // Summed per region, north's sales are 200 and south's are 150. The extra parameter
            // 10.0 reaches SumSales as p[0] and scales them to 2000 and 1500.
            Assert.Equal(new[] { 200.0, 150.0 }, Key(r, "sales"));
            Assert.Equal(new[] { 2000.0, 1500.0 }, Key(TransformSubTables(Sample.Sales(md), Sub(md), SumSales, 10.0), "sales"));
        }

        [Fact]
        public void TransformSubMatrices_AppliesTheFunctionToEverySubMatrix()
        {
            var r = TransformSubMatrices(Sample.Sales(), V("year", "day"), V("sales"), null, V("sales"), Total);
            Assert.Equal(new[] { "region", "product", "sales" }, Cols(r));
            Assert.Equal(new[] { "apples", "pears", "apples", "pears" }, Txt(r, "product"));
            // Year and day are left out, so rows group by region and product, and Total sums each
            // group: north apples 120, north pears 80, south apples 50 + 70 = 120, south pears 30.
            Assert.Equal(new[] { 120.0, 80.0, 120.0, 30.0 }, Key(r, "sales"));
            r = TransformSubMatrices(Sample.Sales(), null, V("sales"), null, V("sales"), Scale, 3.0);
            // With nothing left out, every row forms its own group, and Scale uses 3.0 in place of
            // its default 2: 120 × 3 = 360, and so on.
            Assert.Equal(new[] { 360.0, 240, 150, 210, 90 }, Key(r, "sales"));
        }

        [Fact]
        public void FunctionRouters_ApplyEachFunctionToTheRowsOfItsCondition()
        {
            var md = RouterMeta();
            var s = Sample.Sales(md);
            var cond = T(md, "region", "north", "south");
            // A single function serves every condition row.
            var a = FunctionRouterA(s, Sub(md), cond, SumF, null);
            Assert.Equal(new[] { "north", "south" }, Txt(a, "region"));
            Assert.Equal(new[] { 200.0, 150.0 }, Key(a, "sales"));
            // one parameter set per condition, and an association row per function
            a = FunctionRouterA(s, Sub(md), cond, new TransformTableFunc_OP[] { SumSales, SumSales }, T(md, "rule", "x", "y"),
                false, "ALL", 0, false, new object[] { 1.0 }, new object[] { 100.0 });
            Assert.Equal(new[] { "region", "rule", "sales" }, Cols(a));
            Assert.Equal(new[] { "x", "y" }, Txt(a, "rule"));
            Assert.Equal(new[] { 200.0, 15000.0 }, Key(a, "sales"));

            // Each condition list applies SumF with factor 2.0, and the one rule row z labels both
            // results: 400 and 300.
            var b = FunctionRouterB(s, Sub(md), RegionLists(md), SumF, T(md, "rule", "z"), false, true, false, new object[] { 2.0 });
            Assert.Equal(new[] { "z", "z" }, Txt(b, "rule"));
            Assert.Equal(new[] { 400.0, 300.0 }, Key(b, "sales"));
            // Router C reads the cond_region values as conditions on region and returns results in
            // condition order, south before north.
            var c = FunctionRouterC(s, Sub(md), T(md, "cond_region", "south", "north"), SumF, null);
            Assert.Equal(new[] { "south", "north" }, Txt(c, "region"));
            Assert.Equal(new[] { 150.0, 200.0 }, Key(c, "sales"));
        }

        [Fact]
        public void MatrixFunctionRouters_ApplyEachFunctionToTheRowsOfItsCondition()
        {
            var md = RouterMeta();
            var s = Sample.Sales(md);
            var scaleThenTotal = new TransformSubMatrixFunc_OP[] { Scale, Total };
            var a = MatrixFunctionRouterA(s, V("year", "day"), V("sales"), null, V("sales"), T(md, "region", "north", "south"), scaleThenTotal, T(md, "rule", "x", "y"));
            Assert.Equal(new[] { "region", "product", "rule", "sales" }, Cols(a));
            Assert.Equal(new[] { "x", "x", "y", "y" }, Txt(a, "rule"));
            // North goes through Scale with its default factor 2: apples 120 × 2 = 240, pears 80 ×
            // 2 = 160. South goes through Total per product: apples 50 + 70 = 120, pears 30.
            Assert.Equal(new[] { 240.0, 160.0, 120.0, 30.0 }, Key(a, "sales"));
            var b = MatrixFunctionRouterB(s, null, V("sales"), null, V("sales"), RegionLists(md), scaleThenTotal, null);
            // Nothing is left out, so each south row is its own group and Total returns it
            // unchanged: 50, 70, 30.
            Assert.Equal(new[] { 240.0, 160.0, 50.0, 70.0, 30.0 }, Key(b, "sales"));
            var c = MatrixFunctionRouterC(s, null, V("sales"), null, V("sales"), T(md, "cond_region", "south"),
                ScaleF, null, false, true, false, new object[] { 10.0 });
            Assert.Equal(new[] { "south", "south", "south" }, Txt(c, "region"));
            // Only the south condition is given, so the north rows are absent, and factor 10 turns
            // 50, 70, 30 into 500, 700, 300.
            Assert.Equal(new[] { 500.0, 700.0, 300.0 }, Key(c, "sales"));
        }

        [Fact]
        public void Routers_JokerConditionAndFirstMatchOnly()
        {
            var md = RouterMeta();
            var s = Sample.Sales(md);
            var cond = T(md, "region", "ALL", "south");
            // With the joker, ALL matches both regions (200, 150), and the south row matches again
            // (150).
            Assert.Equal(new[] { 200.0, 150.0, 150.0 }, Key(FunctionRouterA(s, Sub(md), cond, SumF, null, true), "sales"));
            // The ninth argument true keeps only the first match: the south rows are already taken
            // by ALL, so the later south condition adds nothing.
            Assert.Equal(new[] { 200.0, 150.0 }, Key(FunctionRouterA(s, Sub(md), cond, SumF, null, true, "ALL", 0, true), "sales"));
            // Without the joker, ALL is a literal value that no row holds, so only south yields
            // 150.
            Assert.Equal(new[] { 150.0 }, Key(FunctionRouterA(s, Sub(md), cond, SumF, null), "sales"));
            var m = MatrixFunctionRouterA(s, null, V("sales"), null, V("sales"), cond, ScaleF, null, true, "ALL", 0, true);
            // Every row first matches ALL and is scaled by Scale's default factor 2; the south
            // condition then finds no free rows.
            Assert.Equal(new[] { 240.0, 160, 100, 140, 60 }, Key(m, "sales"));
        }

        [Fact]
        public void Routers_RejectHarmlessMistakes()
        {
            var md = RouterMeta();
            var s = Sample.Sales(md);
            var cond = T(md, "region", "north", "south");
            // a sub-table field the base table lacks
            Fails(() => TransformSubTables(s, TableFields.CreateTableFields(md, "rule", "sales"), SumSales));
            // an output named like a forwarded column
            Fails(() => TransformSubMatrices(s, null, V("sales"), null, V("cost"), Scale));
            // the function gives fewer columns than the outputs named
            Fails(() => TransformSubMatrices(s, null, V("sales", "cost"), null, V("sales", "cost"), Scale));
            // three functions for two conditions
            Fails(() => FunctionRouterA(s, Sub(md), cond, new TransformTableFunc_OP[] { SumSales, SumSales, SumSales }, null));
            // An empty array of condition lists.
            Fails(() => FunctionRouterB(s, Sub(md), new ConditionList[0], SumF, null));
            // A condition table with no cond_ column for router C to read.
            Fails(() => FunctionRouterC(s, Sub(md), T(md, "region", "north"), SumF, null));
            // three parameter sets for two conditions
            Fails(() => MatrixFunctionRouterA(s, null, V("sales"), null, V("sales"), cond, ScaleF, null,
                false, "ALL", 0, false, new object[0], new object[0], new object[0]));
            // A null condition table.
            Fails(() => MatrixFunctionRouterC(s, null, V("sales"), null, V("sales"), null, ScaleF, null));
        }
    }
}
