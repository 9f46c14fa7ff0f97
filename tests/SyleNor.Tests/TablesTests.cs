/*
 * Exercises the SyleNor table library through xUnit: metadata of typed fields and hierarchies,
 * table field sets, matrix tables built several ways, single rows and value access. The short
 * static helpers at the top wrap the library's factory calls so each test can state its data
 * inline, and Hier and Hier3 build on Sample.Meta to give the hierarchy tests shared starting
 * metadata. Each test builds its own metadata and tables, so no state passes between tests; the
 * XML test removes its temporary directory in a finally block. Failure cases go through X, and
 * several tests then check that the object was left as it was.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using SyleNor;
using Xunit;
using static SyleNor.FieldType;

namespace SyleNor.Tests;

/// <summary>Metadata, table fields, tables, rows and field values.</summary>
public class TablesTests
{
    static TextVector V(params string[] a) => TextVector.CreateVectorWithElements(a);
    static TextMatrix M(int r, int c, params string[] a) => TextMatrix.CreateMatrixWithElements(r, c, a);
    static string[] S(params string[] a) => a;
    static TableFields TF(MetaData md, params string[] f) => TableFields.CreateTableFields(md, f);
    static TableRow TR(TableFields tf, params object[] v) => TableRow.CreateTableRowWithElements(tf, v);
    /// <summary>
    /// Reads row i in the table's own column order, boxing text, integer and double values, so a
    /// whole row can be compared against one object[] literal.
    /// </summary>
    static object[] Row(MatrixTable t, int i) => Array.ConvertAll(t.ColumnNames.toArray, f => t.GetFieldValue(f, i));
    /// <summary>
    /// Upper-cases each column name before the lookup, so every test that uses this helper also
    /// checks that row field lookup ignores case.
    /// </summary>
    static object[] Row(TableRow r) => Array.ConvertAll(r.ColumnNames.toArray, f => r.GetFieldValue(f.ToUpper()));
    /// <summary>
    /// The two overloads let void calls bind to Action and value-returning calls such as
    /// GetFieldName bind to Func&lt;object&gt;. ThrowsAny passes on any exception type, so these
    /// checks do not pin down which exception is thrown.
    /// </summary>
    static void X(Action a) => Assert.ThrowsAny<Exception>(a);
    static void X(Func<object> a) => Assert.ThrowsAny<Exception>(a);

    /// <summary>Sample fields plus area, zone (text), store (integer); hierarchy 0 is [region, product].</summary>
    static MetaData Hier()
    {
        var md = Sample.Meta();
        md.AddNewFields(S("area", "store", "zone"), S("textattribute", "integerattribute", "textattribute"));
        md.AddNewHierarchy(V("Region", "product"), M(2, 2, "north", "apples", "south", "pears"));
        return md;
    }

    /// <summary>Hier() plus [store, zone, area] (integer level first) and [year, day] (numeric only).</summary>
    static MetaData Hier3()
    {
        var md = Hier();
        md.AddNewHierarchy(V("store", "zone", "area"), M(3, 3, "1", "z1", "a1", "1", "z2", "a2", "3", "z3", "a3"));
        MetaData.AddNewHierarchy(md, V("year", "day"), M(2, 2, "2024", "45306", "2025", "45838"));
        return md;
    }

    // ---- 1. MetaData ----

    [Fact]
    public void MetaData_AddsFieldsAndLooksThemUp()
    {
        var md = MetaData.CreateEmptyMetaData();
        md.AddNewField("Zone", TextAttribute);
        md.AddNewFields(S("A", "b", "c", "d"), S("TextAttrib", "intattribute", "DateAttribute", "keyfig"));
        md.AddNewFields(V("e"), V("key"));
        md.AddFieldIfNew("ZONE", TextAttribute);   // already there with that type
        md.AddFieldIfNew("g", DateAttribute);
        // "e" already exists as a key figure, so only "h" is added; on the next line "h" repeats
        // with its type and only "i" is new.
        md.AddFieldsIfNew(S("e", "h"), S("keyfigure", "textattribute"));
        md.AddFieldsIfNew(V("h", "i"), V("textattribute", "intattrib"));
        Assert.Equal(S("date", "owner", "keyfigure", "zone", "a", "b", "c", "d", "e", "g", "h", "i"), md.AllFields.toArray);
        // An unknown name yields Undefined instead of throwing.
        Assert.Equal(new[] { TextAttribute, IntegerAttribute, DateAttribute, KeyFigure, Undefined },
            new[] { md.GetFieldType("A"), md.GetFieldType("i"), md.GetFieldType("g"), MetaData.GetFieldType(md, "D"), md.GetFieldType("nope") });
        // Index 3 is the first user field, because indexes 0 to 2 hold the built-in fields.
        Assert.Equal("zone", MetaData.GetFieldName(md, 3));
        Assert.True(md.IfFieldExists("ZONE"));
        Assert.False(MetaData.IfFieldExists(md, "zon"));

        Assert.Equal(new[] { true, false, false }, new[] { md.CheckFieldAndType("E", KeyFigure, out string m1),
            MetaData.CheckFieldAndType(md, "e", TextAttribute, out string m2), md.CheckFieldAndType("nope", KeyFigure, out string m3) });
        // The three messages differ, so a caller can tell a match, a type mismatch and an unknown
        // field apart by the message alone.
        Assert.Equal(3, new[] { m1, m2, m3 }.Distinct().Count());
        Assert.True(MetaData.CheckIfProperFieldName("a_1"));
        Assert.False(MetaData.CheckIfProperFieldName("a b"));
    }

    [Fact]
    public void MetaData_FieldMistakesThrow()
    {
        var md = Sample.Meta();
        X(() => md.AddNewField("Sales", KeyFigure));   // names are stored lowercase: a duplicate
        X(() => md.AddNewField("a b", KeyFigure));
        // "number" is not a recognised type name.
        X(() => md.AddNewFields(V("x"), V("number")));
        X(() => md.AddFieldIfNew("region", KeyFigure));
        // FieldCount is 9, so valid indexes run 0 to 8.
        X(() => md.GetFieldName(9));
        Assert.Equal(9, md.FieldCount);
    }

    [Fact]
    public void MetaData_HierarchiesAreAddedAndReadBack()
    {
        var md = Hier3();
        Assert.Equal(3, md.HierarchyCount);
        Assert.Equal(S("region", "product"), md.GetHierarchyFields(0).toArray);
        Assert.Equal(S("store", "zone", "area"), MetaData.GetHierarchyFields(md, 1).toArray);
        // Every level comes back as a string, including the integer store level.
        Assert.Equal(new[,] { { "1", "z1", "a1" }, { "1", "z2", "a2" }, { "3", "z3", "a3" } }, MetaData.GetHierarchyMatrix(md, 1).toArray);
        // Table form: its columns are put into the order of the fields.
        var m2 = Hier();
        m2.AddNewHierarchy(V("store", "zone", "area"), md.GetHierarchyTable(1));
        Assert.Equal(MetaData.GetHierarchyMatrix(md, 1).toArray, MetaData.GetHierarchyMatrix(m2, 1).toArray);

        // Hierarchy tables, text columns first: text only, mixed, numeric only.
        var t1 = md.GetHierarchyTable(1);
        // Hierarchy 0 is all text, so its row 1 reads back as the second matrix row.
        Assert.Equal(new object[] { "south", "pears" }, Row(md.GetHierarchyTable(0), 1));
        // Text columns come first: zone and area, then store, even though the hierarchy lists
        // store first.
        Assert.Equal(S("zone", "area", "store"), t1.ColumnNames.toArray);
        // In the table form the store value comes back as the int 3, not the string "3".
        Assert.Equal(new object[] { "z3", "a3", 3 }, Row(t1, 2));
        // The date field day comes back as its plain number, 45838.
        Assert.Equal(new object[] { 2025, 45838 }, Row(md.GetHierarchyTable(2), 1));
        // Three hierarchies exist, so valid indexes are 0 to 2.
        X(() => md.GetHierarchyFields(3));
        X(() => md.GetHierarchyTable(-1));
        // Sample.Meta has no hierarchies, so even index 0 is out of range.
        X(() => MetaData.GetHierarchyMatrix(Sample.Meta(), 0));
    }

    [Theory]
    [InlineData("area,product", 1, "a1,apples", true)]   // a leaf may end two hierarchies
    [InlineData("region,nope", 1, "north,x", false)]     // a field unknown to the metadata
    [InlineData("zone", 1, "z", false)]                  // one level only
    [InlineData("region,zone", 1, "north,z", false)]     // a non-leaf of another hierarchy
    [InlineData("zone,region", 1, "z,north", false)]     // leaf that is a parent elsewhere
    [InlineData("area,zone", 1, "a-1,z", false)]         // a cell with a hyphen
    [InlineData("area,zone", 2, "a1,z,a2,z", false)]     // one zone under two areas
    public void MetaData_AddNewHierarchy_Rules(string fields, int rows, string cells, bool ok)
    {
        var md = Hier();
        string[] c = cells.Split(',');
        // The column count is cells divided by rows: "a1,z,a2,z" with rows 2 gives a 2×2 matrix.
        Action add = () => md.AddNewHierarchy(V(fields.Split(',')), M(rows, c.Length / rows, c));
        if (ok) add(); else X(add);
        // A failed add must leave only Hier's one hierarchy; a successful add makes two.
        Assert.Equal(ok ? 2 : 1, md.HierarchyCount);
    }

    [Theory]
    [InlineData(3, "e,r1,e,r2,w,r3", true)]
    [InlineData(2, "e,r1,w,r1", false)]   // r1 under two parents
    [InlineData(2, "e,w", false)]         // one column
    [InlineData(2, "e,,w,r", false)]      // an empty cell
    public void MetaData_CheckIfHieararchy(int rows, string cells, bool expected)
    {
        string[] c = cells.Split(',');
        Assert.Equal(expected, MetaData.CheckIfHieararchy(M(rows, c.Length / rows, c), out string msg));
        // The message is empty exactly when the matrix passes.
        Assert.Equal(expected, msg == "");
    }

    [Fact]
    public void MetaData_ToStringListsFieldsAndHierarchies()
    {
        var s = Hier().ToString();
        // Each field sits on its own line as "name : Type;". Hierarchies are numbered from 1 here,
        // although GetHierarchyFields counts from 0.
        Assert.Contains("\nregion : TextAttribute;\nproduct : TextAttribute;\nyear : IntegerAttribute;\nday : DateAttribute;\nsales : KeyFigure;", s);
        Assert.Contains("Hierarchy #1:", s);
    }

    [Fact]
    public void MetaData_ReadFieldsFromDataTableAndExportToDataSet()
    {
        // The reader takes field names and types from the PropertyName and PropertyType columns.
        var dt = new DataTable();
        dt.Columns.Add("PropertyName", typeof(string));
        dt.Columns.Add("PropertyType", typeof(string));
        dt.Rows.Add("City", "TextAttribute");
        dt.Rows.Add("born", "dateattrib");
        dt.Rows.Add("owner", "textattribute");   // already in every MetaData
        var md = MetaData.ReadFieldsFromDataTable(dt);
        // "City" is lowercased, and the owner row adds nothing because owner already exists with
        // that type.
        Assert.Equal(S("date", "owner", "keyfigure", "city", "born"), md.AllFields.toArray);
        Assert.Equal(DateAttribute, md.GetFieldType("born"));
        dt.Rows.Add("x", "number");
        // One unrecognised type name makes the whole read throw.
        X(() => MetaData.ReadFieldsFromDataTable(dt));

        var ds = MetaData.ExportToDataSet(Hier());
        Assert.Equal(3, ds.Tables.Count);
        // Table 0 lists fields in metadata order: date, owner, keyfigure, region, product, year,
        // day, so row 6 is day.
        Assert.Equal(S("day", "DateAttribute"), S((string)ds.Tables[0].Rows[6][0], (string)ds.Tables[0].Rows[6][1]));
        // Table 1 holds the hierarchy cells under column names that match the level fields.
        Assert.Equal("pears", ds.Tables[1].Rows[1]["product"]);
        Assert.Equal("product", ds.Tables[2].Rows[1][0]);
    }

    [Fact]
    public void MetaData_XmlFilesRoundTrip()
    {
        var md = Hier3();
        var dir = Path.Combine(Path.GetTempPath(), "t5_md_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        try
        {
            var d = dir + Path.DirectorySeparatorChar;
            MetaData.ExportToXMLfile(md, "md", d, false);
            var back = MetaData.ImportFromXMLfile("md", d);
            // The import adds the text field "hierarchy" after the fields it reads.
            string[] names = md.AllFields.toArray;
            Assert.Equal(names.Concat(S("hierarchy")), back.AllFields.toArray);
            // Only the original names are compared, since the import adds "hierarchy" at the end.
            Assert.Equal(Array.ConvertAll(names, md.GetFieldType), Array.ConvertAll(names, back.GetFieldType));
            Assert.Equal(3, back.HierarchyCount);
            for (int h = 0; h < 3; h++)
            {
                Assert.Equal(md.GetHierarchyFields(h).toArray, back.GetHierarchyFields(h).toArray);
                Assert.Equal(MetaData.GetHierarchyMatrix(md, h).toArray, MetaData.GetHierarchyMatrix(back, h).toArray);
            }

            // Exported again, the re-read metadata (which lists "hierarchy") imports once more.
            MetaData.ExportToXMLfile(back, "md2", d, false);
            // Re-exporting metadata that already lists "hierarchy" does not add it a second time.
            Assert.Equal(back.AllFields.toArray, MetaData.ImportFromXMLfile("md2", d).AllFields.toArray);

            // With a time stamp both files get "_<stamp>" after the name.
            MetaData.ExportToXMLfile(md, "st", d);
            // Assert.Single requires exactly one stamped schema file.
            var stamped = Path.GetFileName(Assert.Single(Directory.GetFiles(dir, "st_*.schema.xml")));
            // The import takes the stamped name without its ".schema.xml" ending.
            Assert.Equal(3, MetaData.ImportFromXMLfile(stamped.Replace(".schema.xml", ""), d).HierarchyCount);
            // A name with no file behind it throws.
            X(() => MetaData.ImportFromXMLfile("missing", d));
        }
        finally
        {
            // Deletes recursively, so the exported files go with the directory.
            Directory.Delete(dir, true);
        }
    }

    // ---- 2. TableFields ----

    [Fact]
    public void TableFields_CreateAddCompareClone()
    {
        var md = Sample.Meta();
        var a = TF(md, "Sales", "region", "day", "year", "product");
        // Fields are grouped into text, numeric and key figure sections, keeping the given order
        // within each section.
        Assert.Equal(S("region", "product", "day", "year", "sales"), a.ColumnNames.toArray);
        Assert.Equal(S("region", "cost"), TableFields.CreateTableFields(V("cost", "nope", "Region"), md).ColumnNames.toArray);
        // The three vectors are the text, numeric and key figure sections, in that order.
        Assert.Equal(S("region", "day", "sales"), TableFields.CreateTableFields(md, V("Region"), V("day"), V("sales")).ColumnNames.toArray);

        var e = TableFields.CreateEmptyTableFields(md);
        Assert.True(e.IsEmpty);
        e.AddNewField("Cost");
        e.AddNewField("qty", KeyFigure);              // also added to the metadata
        TableFields.AddNewField(e, "City", "textattribute");
        // city is a text attribute, so it comes before the key figures cost and qty.
        Assert.Equal(S("city", "cost", "qty"), e.ColumnNames.toArray);
        Assert.Equal(TextAttribute, md.GetFieldType("city"));
        Assert.Equal(new[] { true, false }, new[] { e.IfFieldExists("QTY"), TableFields.IfFieldExists(e, "product") });

        var b = TF(md, "product", "year", "day", "region", "sales");
        Assert.True(a.IsEqual(b));
        // Passing false makes column order count: b holds the same fields, but product comes
        // before region.
        Assert.False(a.IsEqual(b, false));
        // Same names in another MetaData object are not equal, so equality needs the same metadata
        // instance.
        Assert.False(a.IsEqual(TF(Sample.Meta(), "Sales", "region", "day", "year", "product")));
        var c = a.Clone();
        Assert.True(c.IsEqual(a, false));
        c.AddNewField("cost");
        // Adding to the clone leaves the original with its five fields.
        Assert.Equal(5, a.ColumnCount);
        Assert.Matches(@"^\{ TextAttributes :\s+region\s+product; NumAttributes :\s+day\s+year; KeyFigures :\s+sales\}$", a.ToString());
    }

    [Fact]
    public void TableFields_MistakesThrow()
    {
        var md = Sample.Meta();
        X(() => TF(md, "sales", "nope"));
        X(() => TableFields.CreateTableFields(md, V("sales"), new TextVector(), new TextVector()));
        var tf = TF(md, "region");
        // Names are compared without case, so "Region" duplicates region.
        X(() => tf.AddNewField("Region"));
        X(() => tf.AddNewField("x", "number"));
        // sales already exists in the metadata as a key figure, so declaring it as text throws.
        X(() => tf.AddNewField("sales", TextAttribute));
        Assert.Equal(S("region"), tf.ColumnNames.toArray);
    }

    // ---- 3. Creating tables ----

    [Fact]
    public void MatrixTable_CreateWithMatricesAndElements()
    {
        var md = Sample.Meta();
        var tf = TF(md, "region", "year", "sales");
        var tm = M(2, 1, "n", "s");
        var nm = NumMatrix.CreateMatrixWithElements(2, 1, 2024, 2025);
        var km = KeyMatrix.CreateMatrixWithElements(2, 1, 1.5, 2.5);
        string[,] ta = { { "n" }, { "s" } };
        int[,] na = { { 2024 }, { 2025 } };
        double[,] ka = { { 1.5 }, { 2.5 } };
        // Six construction routes must give the same table. The _A forms take values in the field
        // set's order, while the _B forms take any field order and regroup the columns.
        foreach (MatrixTable t in new[] {
            MatrixTable.CreateTableWithMatrices_A(tf, tm, nm, km), MatrixTable.CreateTableWithMatrices_A(tf, ta, na, ka),
            MatrixTable.CreateTableWithMatrices_B(md, V("sales", "Region", "year"), tm, nm, km),
            MatrixTable.CreateTableWithMatrices_B(md, S("sales", "region", "year"), ta, na, ka),
            MatrixTable.CreateTableWithElements_A(tf, "n", 2024, 1.5, "s", 2025, 2.5),
            MatrixTable.CreateTableWithElements_B(md, V("sales", "region", "year"), 1.5, "n", 2024, 2.5, "s", 2025) })
        {
            Assert.Equal(S("region", "year", "sales"), t.ColumnNames.toArray);
            Assert.Equal(new object[] { "s", 2025, 2.5 }, Row(t, 1));
        }
        // Null matrices stand for empty sections when the field set has no numeric or key fields.
        Assert.Equal(new object[] { "s" }, Row(MatrixTable.CreateTableWithMatrices_A(TF(md, "region"), ta, null, null), 1));
        Assert.Equal(0, MatrixTable.CreateEmptyTable(tf).RowCount);

        // The numeric matrix has one row while the others have two.
        X(() => MatrixTable.CreateTableWithMatrices_A(tf, tm, NumMatrix.CreateMatrixWithElements(1, 1, 2024), km));
        X(() => MatrixTable.CreateTableWithMatrices_B(md, V("region", "nope"), M(1, 1, "n"), null, null));
        // Four values cannot fill whole rows of three fields.
        X(() => MatrixTable.CreateTableWithElements_A(tf, "n", 2024, 1));
        // Three values cannot fill whole rows of two fields.
        X(() => MatrixTable.CreateTableWithElements_B(md, V("sales", "region"), 1.5, "n", 2.5));
    }

    [Fact]
    public void MatrixTable_CreateWithMatrices_C_AddsFieldsAndJoinsIntegerThenDate()
    {
        var md = MetaData.CreateEmptyMetaData();
        // The C form takes names and matrices for text, integer, date and key figure fields, adds
        // unknown fields to the metadata with those types, and places integer columns before date
        // columns.
        var t = MatrixTable.CreateTableWithMatrices_C(md, V("city"), V("qty"), V("when"), V("price"),
            M(2, 1, "a", "b"), NumMatrix.CreateMatrixWithElements(2, 1, 1, 2), NumMatrix.CreateMatrixWithElements(2, 1, 100, 200),
            KeyMatrix.CreateMatrixWithElements(2, 1, 1.5, 2.5));
        Assert.Equal(new[] { IntegerAttribute, DateAttribute }, new[] { md.GetFieldType("qty"), md.GetFieldType("when") });
        Assert.Equal(S("city", "qty", "when", "price"), t.ColumnNames.toArray);
        Assert.Equal(new object[] { "b", 2, 200, 2.5 }, Row(t, 1));
        // Null metadata is accepted; the table still comes out with city and when.
        var u = MatrixTable.CreateTableWithMatrices_C(null, S("city"), null, S("when"), null,
            new[,] { { "a" }, { "b" } }, null, new[,] { { 100 }, { 200 } }, null);
        Assert.Equal(new object[] { "b", 200 }, Row(u, 1));
        // sales already exists in Sample.Meta as a key figure, so declaring it as text throws.
        X(() => MatrixTable.CreateTableWithMatrices_C(Sample.Meta(), S("sales"), null, null, null, new[,] { { "a" } }, null, null, null));
    }

    [Fact]
    public void MatrixTable_CloneIsEqualAndFieldQueries()
    {
        var md = Sample.Meta();
        var t = Sample.Sales(md);
        var c = MatrixTable.CloneTable(t);
        // Changes only the clone by 5e-7, so the next line sees 45.0 in the original.
        c.SetFieldValue("cost", 2, 45.0000005);
        Assert.Equal(45.0, t.GetKeyFigValue("cost", 2));
        // The default tolerance absorbs a 5e-7 difference, while 1e-9 on the next line does not.
        Assert.True(c.IsEqual(t));
        Assert.False(c.IsEqual(t, 1e-9));
        var reversed = t.SelectRows(new NumVector(new[] { 4, 3, 2, 1, 0 })).Clone();
        // Row order is ignored by default, so the reversed rows still match.
        Assert.True(reversed.IsEqual(t));
        // With the last argument false, row order counts and the reversed table no longer matches.
        Assert.False(reversed.IsEqual(t, 1e-6, true, false));
        Assert.True(t.SelectColumns(V("cost", "sales", "day", "year", "product", "region")).IsEqual(t));
        var ps = TF(md, "product", "sales");
        // Rows are matched regardless of order even when the same product appears twice.
        Assert.True(MatrixTable.CreateTableWithElements_A(ps, "a", 1.0, "a", 2.0, "b", 3.0)
            .IsEqual(MatrixTable.CreateTableWithElements_A(ps, "a", 2.0, "b", 3.0, "a", 1.0)));
        var other = MatrixTable.CreateTableWithElements_B(md, V("product", "region", "year", "day", "cost", "sales"),
            "apples", "north", 2024, Sample.Day(2024, 1, 15), 100.0, 120.0);
        var first = t.SelectRows(new NumVector(new[] { 0 }));
        Assert.True(first.IsEqual(other));
        // Sample.Sales() without an argument builds its own metadata, so the tables are not equal.
        Assert.False(t.IsEqual(Sample.Sales()));            // another MetaData object

        // Splits the names into text (a), numeric (n) and key figure (k) sections.
        t.GetFieldNames(out TextVector a, out TextVector n, out TextVector k);
        Assert.Equal(S("region", "product", "year", "day", "sales", "cost"), S(a[0], a[1], n[0], n[1], k[0], k[1]));
        Assert.Equal(new[] { TextAttribute, IntegerAttribute, DateAttribute, KeyFigure, Undefined },
            new[] { t.GetFieldType("product"), t.GetFieldType("year"), t.GetFieldType("day"), t.GetFieldType("cost"), t.GetFieldType("owner") });
        Assert.True(MatrixTable.IfIdenticalFields(t, other));
        // other lists product before region, so an order-sensitive check fails.
        Assert.False(MatrixTable.IfIdenticalFields(t, other, false));
        // A table and a row from it share one field set.
        Assert.True(MatrixTable.IfIdenticalFields(t, t.GetTableRow(2)));
        Assert.Equal(new[] { true, false }, new[] { MatrixTable.IfFieldExistsInTable(t, "cost"), MatrixTable.IfFieldExistsInTable(t, "owner") });
    }

    [Fact]
    public void MatrixTable_ToStringPrintsHeaderRuleAndRows()
    {
        int day = Sample.Day(2024, 1, 15);
        var t = MatrixTable.CreateTableWithElements_A(TF(Sample.Meta(), "region", "year", "day", "sales"), "n", 2024, day, 2.567, "s", 2025, day, 3.0);
        string[] lines = t.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.None);
        Assert.Equal("region year day sales ", lines[0]);
        // The rule line is 4 hyphens longer than the header plus the newline length.
        Assert.Equal(new string('-', lines[0].Length + Environment.NewLine.Length + 4), lines[1]);
        // Dates print through NumberToDateString, and key figures are rounded to two places: 2.567
        // prints as 2.57 and 3.0 as "3". Concatenating 2.57 uses the current culture, the same one
        // the output uses.
        Assert.Equal("n 2024 " + DateFunctions.NumberToDateString(day) + " " + 2.57 + " ", lines[2]);
        Assert.Equal("s 2025 " + DateFunctions.NumberToDateString(day) + " 3 ", lines[3]);
    }

    // ---- 4. Rows and values ----

    [Fact]
    public void TableRow_CreateCloneGetAndSet()
    {
        var md = Sample.Meta();
        var tf = TF(md, "region", "year", "day", "sales");
        // CreateConstantVector(1, 2.5) gives one element, 2.5, which fills the single key figure
        // sales.
        Assert.Equal(new object[] { "n", 7, 45306, 2.5 }, Row(TableRow.CreateTableRow(tf, V("n"), new NumVector(new[] { 7, 45306 }), KeyVector.CreateConstantVector(1, 2.5))));
        // A default row holds an empty string and zeros.
        Assert.Equal(new object[] { "", 0, 0, 0.0 }, Row(TableRow.CreateDefaultTableRow(tf)));
        Assert.True(TableRow.CreateEmptyTableRow(md).IsEmpty);

        var w = TR(tf, "s", 8, 45307, 3.5);
        var c = TableRow.CloneTableRow(w);
        TableRow.SetFieldValue(c, "Region", "x");
        // The date field day takes a plain int such as 99.
        TableRow.SetFieldValue(c, "day", 99);
        TableRow.SetFieldValue(c, "sales", 1.25);
        TableRow.SetNumAttributeValue(c, "year", 2032);
        Assert.Equal(new object[] { "x", 2032, 99, 1.25 }, Row(c));
        // Changes to the clone leave w untouched.
        Assert.Equal(new object[] { "s", 8, 45307, 3.5 }, Row(w.Clone()));
        TableRow.SetTextAttributeValue(c, "region", "east");
        TableRow.SetKeyFigureValue(c, "sales", 9.25);
        Assert.Equal(new object[] { "east", 2032, 9.25, 99 }, new[] { TableRow.GetTextAttributeValue(c, "region"),
            TableRow.GetNumAttributeValue(c, "year"), TableRow.GetKeyFigureValue(c, "sales"), TableRow.GetFieldValue(c, "DAY") });
    }

    [Fact]
    public void TableRow_MistakesThrow()
    {
        var tf = TF(Sample.Meta(), "region", "year", "sales");
        var r = TR(tf, "n", 7, 2.5);
        // A double is not accepted for the integer field year.
        X(() => TableRow.SetFieldValue(r, "year", 2.0));
        X(() => r.GetFieldValue("owner"));
        X(() => TableRow.GetNumAttributeValue(r, "sales"));    // a field of another section
        // A missing key figure throws this specific exception type.
        Assert.Throws<Collections2.ColumnNotFoundException>(() => TableRow.GetKeyFigureValue(r, "cost"));
        // Two values cannot fill three fields.
        X(() => TR(tf, "n", 7));
        // Two text values are given for a single text field.
        X(() => TableRow.CreateTableRow(tf, V("n", "m"), new NumVector(new[] { 7 }), KeyVector.CreateConstantVector(1)));
        Assert.Equal(new object[] { "n", 7, 2.5 }, Row(r));
    }

    [Fact]
    public void TableRow_IsEqualIsEqualExactAndAppend()
    {
        var md = Sample.Meta();
        var tf = TF(md, "region", "year", "sales");
        TableRow a = TR(tf, "n", 7, 2.5), near = TR(tf, "n", 7, 2.5000005), far = TR(tf, "n", 7, 2.6);
        // The default tolerance accepts a 5e-7 difference but not 0.1, which a tolerance of 0.2
        // does accept. IsEqualExact rejects even 5e-7.
        Assert.Equal(new[] { true, false, true, false, false, false, true },
            new[] { a.IsEqual(near), a.IsEqual(far), a.IsEqual(far, 0.2), a.IsEqual(TR(tf, "n", 8, 2.5)), a.IsEqual(TR(tf, "m", 7, 2.5)),
                TableRow.IsEqualExact(a, near), TableRow.IsEqualExact(a, a.Clone()) });
        Assert.False(a.IsEqual(TR(TF(Sample.Meta(), "region", "year", "sales"), "n", 7, 2.5)));
        var x = TR(TF(md, "region", "product", "cost", "sales"), "n", "p", 1.0, 2.0);
        var y = TR(TF(md, "product", "region", "sales", "cost"), "p", "n", 2.0, 1.0);
        // Field order is ignored unless the third argument is false, for both IsEqual and
        // IsEqualExact.
        Assert.Equal(new[] { true, false, true, false }, new[] { x.IsEqual(y), x.IsEqual(y, 1e-6, false),
            TableRow.IsEqualExact(x, y), TableRow.IsEqualExact(x, y, false) });

        var s = TR(TF(md, "region", "sales"), "n", 1.0);
        // The merged row regroups fields into sections: text region and product, then year, then
        // sales and cost.
        var c = TableRow.AppendRowsHorizontally(s, TR(TF(md, "product", "year", "cost"), "p", 7, 2.0));
        Assert.Equal(S("region", "product", "year", "sales", "cost"), c.ColumnNames.toArray);
        Assert.Equal(new object[] { "n", "p", 7, 1.0, 2.0 }, Row(c));
        // The two rows share fields, so the append throws.
        X(() => TableRow.AppendRowsHorizontally(s, s.Clone()));
        // The second row uses another MetaData object.
        X(() => TableRow.AppendRowsHorizontally(s, TR(TF(Sample.Meta(), "cost"), 1.0)));
    }

    [Fact]
    public void MatrixTable_AddRowAndGetTableRow()
    {
        var md = Sample.Meta();
        var t = Sample.Sales(md);
        // Fields in another order: the row is put into the table's order.
        var row = TR(TF(md, "product", "region", "day", "year", "cost", "sales"), "figs", "west", 12, 2030, 2.0, 1.0);
        // Returns a new table: t keeps 5 rows while u has 6.
        var u = MatrixTable.AddRowToTable(t, row);
        Assert.Equal(new[] { 5, 6 }, new[] { t.RowCount, u.RowCount });
        Assert.Equal(new object[] { "west", "figs", 2030, 12, 1.0, 2.0 }, Row(u, 5));
        // An empty table made from the row's own fields keeps the row's order.
        Assert.Equal(new object[] { "figs", "west", 12, 2030, 2.0, 1.0 }, Row(MatrixTable.AddRowToTable(MatrixTable.CreateEmptyTable(row.GetTableFields), row), 0));

        Assert.Equal(new object[] { "south", "apples", 2025, Sample.Day(2025, 6, 30), 70.0, 50.0 }, Row(t.GetTableRow(3)));
        TextVector tv; NumVector nv; KeyVector kv;
        t.GetTableRow(1, out tv, out nv, out kv);
        Assert.Equal(new object[] { "north", "pears", 2024, Sample.Day(2024, 2, 10), 80.0, 60.0 }, new object[] { tv[0], tv[1], nv[0], nv[1], kv[0], kv[1] });
        // Only the listed fields are returned, so tv holds product, nv is empty and kv holds cost.
        t.GetTableRow(4, V("cost", "product"), out tv, out nv, out kv);
        Assert.Equal(new object[] { 1, 0, "pears", 35.0 }, new object[] { tv.nLength, nv.nLength, tv[0], kv[0] });

        // A row with only region lacks the table's other fields.
        X(() => MatrixTable.AddRowToTable(t, TR(TF(md, "region"), "n")));
        // Rows run 0 to 4.
        X(() => t.GetTableRow(5));
    }

    [Fact]
    public void MatrixTable_GetAndSetFieldValues()
    {
        var t = Sample.Sales();
        // The integer indexer is [column, row]: t[4, 2] is sales (column 4) in row 2, and t[0, 0]
        // is region in row 0. Name lookups ignore case.
        Assert.Equal(new object[] { "pears", 2025, Sample.Day(2024, 1, 15), 50.0, "north", "south", 2025, 30.0 },
            new[] { t.GetFieldValue("Product", 1), MatrixTable.GetFieldValue(t, "year", 3), t["day", 0], t[4, 2], t[0, 0],
                t.GetTextAttribValue("Region", 4), t.GetNumAttribValue("Year", 4), t.GetKeyFigValue("Sales", 4) });
        MatrixTable.SetTextAttribValue(t, "Region", 0, "x");
        MatrixTable.SetNumAttribValue(t, "Year", 1, 1999);
        MatrixTable.SetKeyFigValue(t, "Cost", 2, 7.5);
        MatrixTable.SetFieldValue(t, "product", 3, "kiwi");
        t.SetFieldValue("DAY", 4, 5);
        // Sets column 4 (sales) in row 0.
        t[4, 0] = 1.25;
        Assert.Equal(S("x", "north", "south", "south", "south"), t.GetColumnTextAttribute("region").toArray);
        Assert.Equal(new[] { 2024, 1999, 2024, 2025, 2025 }, t.GetColumnNumericAttribute("year").toArray);
        Assert.Equal(new[] { 100.0, 60.0, 7.5, 50.0, 35.0 }, t.GetColumnKeyFigure("cost").toArray);
        Assert.Equal(new object[] { "kiwi", 5, 1.25 }, new[] { t[1, 3], t[3, 4], t[4, 0] });
    }

    [Fact]
    public void MatrixTable_ValueMistakesThrow()
    {
        var t = Sample.Sales();
        X(() => t.GetFieldValue("year", 5));
        X(() => t.GetFieldValue("owner", 0));   // in the metadata, not in the table
        // An int is rejected for the key figure sales.
        X(() => t.SetFieldValue("sales", 0, 5));
        // region is text, so the key figure getter throws; the next line does the same for the
        // numeric column getter.
        X(() => t.GetKeyFigValue("region", 0));
        X(() => t.GetColumnNumericAttribute("region"));
        // None of the failed calls changed row 0.
        Assert.Equal(new object[] { "north", "apples", 2024, Sample.Day(2024, 1, 15), 120.0, 100.0 }, Row(t, 0));
    }
}
