/*
 * Tests how a MatrixTable moves to and from a DataTable, XML files and CSV files, how the viewer
 * window shows it, and where the row limit stops an import. The constructor gives each test a
 * fresh temporary directory and Dispose removes it, so file tests never see each other's output. A
 * call that opens a modal window is wrapped in a WindowCloser created just before the call. The
 * closer's timer ticks inside that window's message loop, finds the window, checks or drives it,
 * and closes it so the call can return. Tests that need a program's own running loop go through
 * RunInHost, which does the work on a separate STA thread under Application.Run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using SyleNor;
using Xunit;

namespace SyleNor.Tests
{
    /// <summary>
    /// Exchange with DataTable, XML and CSV, the table viewer, the product information window and
    /// the row limit. All window tests live in this one class so that they run one after another.
    /// </summary>
    public class ExchangeTests : IDisposable
    {
        /// <summary>
        /// Ends in a directory separator, so tests build a path by appending a file name with +.
        /// </summary>
        readonly string dir;

        public ExchangeTests()
        {
            // xUnit builds a new instance for every test, so each test gets its own directory, and
            // the GUID keeps the name unique.
            dir = Path.Combine(Path.GetTempPath(), "t11-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            // The delete is recursive, so the files the test wrote go with the directory.
            Directory.Delete(dir, true);
        }

        static void AssertSameTable(MatrixTable expected, MatrixTable actual)
        {
            // Two tables match only if they have the same columns in the same order and the same
            // values, split the same way into text, number and key-figure arrays.
            Assert.Equal(expected.ColumnNames_arr, actual.ColumnNames_arr);
            Assert.Equal(expected.RowCount, actual.RowCount);
            Assert.Equal(expected.TextAttribValues_arr, actual.TextAttribValues_arr);
            Assert.Equal(expected.NumAttribValues_arr, actual.NumAttribValues_arr);
            Assert.Equal(expected.KeyFigValues_arr, actual.KeyFigValues_arr);
        }

        static IEnumerable<T> Find<T>(Control c) where T : Control
        {
            // Walks the control tree depth first and yields each control before the ones nested in
            // it, so callers see matches at any depth.
            foreach (Control k in c.Controls)
            {
                if (k is T) yield return (T)k;
                foreach (T x in Find<T>(k)) yield return x;
            }
        }

        /// <summary>
        /// Starts a timer that, once a window matching the predicate is open, hands it to act and
        /// then closes it if act has not. A failure in act is kept in Failure.
        /// </summary>
        sealed class WindowCloser : IDisposable
        {
            /// <summary>
            /// This is a Windows Forms timer. Its Tick runs on the creating thread, and only while
            /// that thread pumps messages. During a blocking call, that means inside the modal
            /// window's own loop.
            /// </summary>
            readonly Timer timer = new Timer { Interval = 100 };
            /// <summary>
            /// Set inside Tick and rethrown in Dispose, so a failed check surfaces in the test
            /// rather than inside the tick.
            /// </summary>
            public Exception Failure;
            /// <summary>
            /// Lets Dispose prove that a matching window did open.
            /// </summary>
            public bool Seen;

            public WindowCloser(Func<Form, bool> match, Action<Form> act)
            {
                timer.Tick += (s, e) =>
                {
                    // Each tick looks at every open form, and nothing happens until one matches.
                    Form f = Application.OpenForms.Cast<Form>().FirstOrDefault(match);
                    if (f == null) return;
                    // The timer stops before act runs, so a slow act or a window that stays open
                    // is not handled twice.
                    timer.Stop();
                    Seen = true;
                    // Afterwards the window is closed unless act already closed or disposed it,
                    // which lets the blocking call that opened it return.
                    try { act(f); }
                    catch (Exception ex) { Failure = ex; }
                    finally { if (!f.IsDisposed && f.Visible) f.Close(); }
                };
                timer.Start();
            }

            public void Dispose()
            {
                timer.Stop();
                timer.Dispose();
                // The failure is reported before Seen is checked, so a window whose check threw
                // gives that error rather than a bare assertion.
                if (Failure != null) throw new Exception("window check failed", Failure);
                // Fails when no window matched before disposal, for example when the call returned
                // without opening one.
                Assert.True(Seen);
            }
        }

        /// <summary>
        /// Runs act from the Shown handler of a host form that runs its own message loop under
        /// Application.Run, as a program that calls the library from its window does, then closes the
        /// host. Fails when the host's loop does not end within a minute.
        /// </summary>
        static void RunInHost(Action act)
        {
            // Written on the host thread and read only after Join has returned.
            Exception failure = null;
            // A background thread, so a hung loop cannot keep the test process alive after Join
            // gives up.
            var thread = new System.Threading.Thread(() =>
            {
                Form host = new Form();
                // Shown fires once the host is on screen and its loop is running, so act runs from
                // inside that loop.
                host.Shown += (s, e) =>
                {
                    // Closing the host in finally ends Application.Run even when act throws, so
                    // the thread can finish.
                    try { act(); }
                    catch (Exception ex) { failure = ex; }
                    finally { host.Close(); }
                };
                // Blocks this thread until the host closes.
                Application.Run(host);
            }) { IsBackground = true };
            // Windows Forms windows and dialogs need a single-threaded apartment.
            thread.SetApartmentState(System.Threading.ApartmentState.STA);
            thread.Start();
            // Waits at most 60000 ms for the host thread.
            Assert.True(thread.Join(60000), "the host's message loop did not end");
            // Rethrows on the test thread and keeps the original stack trace.
            if (failure != null) ExceptionDispatchInfo.Capture(failure).Throw();
        }

        /// <summary>Types the path into a save dialog's file name box and presses Save.</summary>
        static void PickFile(Form dialog, string path)
        {
            // Takes only controls whose exact type is ComboBox, leaving out subclasses, and uses
            // the topmost one as the file name box.
            ComboBox name = Find<ComboBox>(dialog).Where(c => c.GetType() == typeof(ComboBox))
                                                  .OrderBy(c => c.Location.Y).First();
            name.Text = path;
            // The button is found by its caption, so the dialog must show the text Save.
            Find<Button>(dialog).First(b => b.Text == "Save").PerformClick();
        }

        static bool IsSaveDialog(Form f)
        {
            // Save dialogs are recognised by their title alone.
            return f.Text == "Save As";
        }

        static void AssertGridShows(Form_TableViewer viewer, DataTable expected)
        {
            // Lets pending messages run, so the grid has bound and laid out its rows before it is
            // read.
            Application.DoEvents();
            DataGridView grid = Find<DataGridView>(viewer).Single();
            // Headers are compared in display order, the order the user sees, not the order of the
            // Columns collection.
            Assert.Equal(expected.Columns.Cast<DataColumn>().Select(c => c.ColumnName),
                         grid.Columns.Cast<DataGridViewColumn>().OrderBy(c => c.DisplayIndex).Select(c => c.HeaderText));
            Assert.Equal(expected.Rows.Count, grid.Rows.Count);
            // Cells are looked up by column name, so the check holds however the grid stores its
            // columns.
            for (int i = 0; i < expected.Rows.Count; i++)
                for (int j = 0; j < expected.Columns.Count; j++)
                    Assert.Equal(expected.Rows[i][j], grid.Rows[i].Cells[expected.Columns[j].ColumnName].Value);
        }

        // ---- 1. DataTable ----

        [Fact]
        public void ToDataTable_GivesOneColumnPerFieldWithItsTypeAndTheValues()
        {
            MatrixTable sales = Sample.Sales();
            DataTable dt = sales.ToDataTable();

            // Expects texts first, then number attributes, then key figures, with day carried as
            // DateTime.
            Assert.Equal(new[] { "region", "product", "year", "day", "sales", "cost" },
                         dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(new[] { typeof(string), typeof(string), typeof(int), typeof(DateTime), typeof(double), typeof(double) },
                         dt.Columns.Cast<DataColumn>().Select(c => c.DataType));
            Assert.Equal(5, dt.Rows.Count);
            // Row 3 is checked value by value, with its day number shown as a date.
            Assert.Equal(new object[] { "south", "apples", 2025, new DateTime(2025, 6, 30), 70.0, 50.0 }, dt.Rows[3].ItemArray);

            // The static export must give the same values, in the same order, as the instance
            // method.
            DataTable dt2 = MatrixTable.Export_To_DataTable(sales);
            Assert.Equal(dt.Rows.Cast<DataRow>().SelectMany(r => r.ItemArray), dt2.Rows.Cast<DataRow>().SelectMany(r => r.ItemArray));
        }

        /// <summary>The sample table with texts holding separators, quotes, a line break or nothing, and key figures of 17 digits.</summary>
        static MatrixTable Tricky()
        {
            MatrixTable t = Sample.Sales();
            // The comma, and the quotes and line break below, test CSV quoting. The round trips
            // expect the empty region back as an empty text.
            t.SetFieldValue("region", 0, "north, east");
            t.SetFieldValue("product", 0, "say \"hi\"");
            t.SetFieldValue("region", 1, "");
            t.SetFieldValue("product", 1, "two\nlines");
            // 1/3 and 0.1+0.2 need all 17 significant digits to come back bit for bit, and a
            // shorter format would round them.
            t.SetFieldValue("sales", 0, 1.0 / 3);
            t.SetFieldValue("sales", 1, 0.1 + 0.2);
            return t;
        }

        [Fact]
        public void DataTable_RoundTripGivesTheSameTable()
        {
            MatrixTable tricky = Tricky();
            // The table's own metaData tells the import which group each column belongs to.
            AssertSameTable(tricky, MatrixTable.Import_from_DataTable(tricky.ToDataTable(), tricky.metaData));
        }

        [Fact]
        public void Import_from_DataTable_ReplacesNullsAndSortsColumnsIntoGroups()
        {
            MetaData md = Sample.Meta();
            DataTable dt = new DataTable();
            // Columns in any order and casing; "day" holds day numbers, not DateTime.
            dt.Columns.Add("Sales", typeof(double));
            dt.Columns.Add("day", typeof(int));
            dt.Columns.Add("year", typeof(int));
            dt.Columns.Add("region", typeof(string));
            dt.Rows.Add(1.5, Sample.Day(2024, 5, 1), 2024, "north");
            dt.Rows.Add(DBNull.Value, DBNull.Value, DBNull.Value, DBNull.Value);

            // The last three arguments replace missing text, number and key-figure values.
            MatrixTable t = MatrixTable.Import_from_DataTable(dt, md, "none", -1, -2.5);

            // "Sales" comes back lower-cased. Columns are grouped as texts, number attributes,
            // then key figures, and each group keeps the input order: day came before year in the
            // DataTable and still does.
            Assert.Equal(new[] { "region", "day", "year", "sales" }, t.ColumnNames_arr);
            Assert.Equal(new[] { "north", "none" }, t.TextAttribValues_arr.Cast<string>());
            // The second row's nulls become -1 in both number columns.
            Assert.Equal(new[] { Sample.Day(2024, 5, 1), 2024, -1, -1 }, t.NumAttribValues_arr.Cast<int>());
            Assert.Equal(new[] { 1.5, -2.5 }, t.KeyFigValues_arr.Cast<double>());

            // Default replacements: "NULL", 0, 0.0.
            MatrixTable d = MatrixTable.Import_from_DataTable(dt, md);
            Assert.Equal("NULL", d.GetFieldValue("region", 1));
            Assert.Equal(0, d.GetFieldValue("year", 1));
            Assert.Equal(0.0, d.GetFieldValue("sales", 1));

            // Day numbers typed long, as database readers often hand them over.
            DataTable days = new DataTable();
            days.Columns.Add("day", typeof(long));
            // A long column is accepted for this int field.
            days.Rows.Add((long)Sample.Day(2024, 5, 1));
            Assert.Equal(Sample.Day(2024, 5, 1), MatrixTable.Import_from_DataTable(days, md).GetFieldValue("day", 0));
        }

        [Fact]
        public void DataTable_Mistakes()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("region", typeof(string));
            dt.Columns.Add("colour", typeof(string));
            dt.Rows.Add("north", "red");
            // An unknown column stops the import, and the message names the column.
            Exception ex = Assert.Throws<Exception>(() => MatrixTable.Import_from_DataTable(dt, Sample.Meta()));
            Assert.Contains("colour", ex.Message);

            // A table without columns, or none at all, gives an empty table, and back.
            Assert.True(MatrixTable.Import_from_DataTable(new DataTable(), Sample.Meta()).IsEmpty);
            Assert.True(MatrixTable.Import_from_DataTable(null, Sample.Meta()).IsEmpty);
            Assert.Empty(new MatrixTable().ToDataTable().Columns);

            // A value that doesn't convert to the field's type.
            DataTable bad = new DataTable();
            bad.Columns.Add("year", typeof(string));
            bad.Rows.Add("soon");
            // A text that doesn't parse as a number throws instead of becoming the missing-value
            // replacement.
            Assert.Throws<Exception>(() => MatrixTable.Import_from_DataTable(bad, Sample.Meta()));
        }

        // ---- 2. XML ----

        [Fact]
        public void Xml_RoundTripWithoutTimeStamp()
        {
            MatrixTable sales = Sample.Sales();
            // false turns off the time stamp, so the files are named exactly sales.xml and
            // sales.schema.xml.
            MatrixTable.Export_table_to_XML(sales, "sales", dir, false);
            Assert.True(File.Exists(dir + "sales.xml"));
            Assert.True(File.Exists(dir + "sales.schema.xml"));

            AssertSameTable(sales, MatrixTable.Import_table_from_XML(sales.metaData, "sales", dir));
        }

        [Fact]
        public void Xml_RoundTripWithTimeStamp()
        {
            MatrixTable sales = Sample.Sales();
            MatrixTable.Export_table_to_XML(sales, "sales", dir);
            // The pattern also matches the schema file, so that file is filtered out to leave the
            // one data file.
            string data = Directory.GetFiles(dir, "sales_*.xml").Single(f => !f.EndsWith(".schema.xml"));
            string stamped = Path.GetFileNameWithoutExtension(data);
            // The test pins the stamp down only to digits and underscores.
            Assert.Matches("^sales_[0-9_]+$", stamped);
            Assert.True(File.Exists(dir + stamped + ".schema.xml"));

            // Import takes the stamped name, and the schema file is found by the same base name.
            AssertSameTable(sales, MatrixTable.Import_table_from_XML(sales.metaData, stamped, dir));
        }

        [Fact]
        public void Xml_ImportReplacesMissingValuesAndKeepsATableWithoutRows()
        {
            MetaData md = Sample.Meta();
            DataTable dt = new DataTable();
            dt.Columns.Add("region", typeof(string));
            dt.Columns.Add("year", typeof(int));
            dt.Columns.Add("sales", typeof(double));
            dt.Rows.Add("north", 2024, 1.5);
            dt.Rows.Add(DBNull.Value, DBNull.Value, DBNull.Value);
            // Written with the DataTable extension instead of the table export, so this checks
            // that the import reads that format and replaces its nulls.
            dt.FQ_StoreTableAsXMLfile("gaps", dir, false);
            MatrixTable t = MatrixTable.Import_table_from_XML(md, "gaps", dir, "none", -1, -2.5);
            Assert.Equal(new object[] { "north", "none", 2024, -1, 1.5, -2.5 },
                new object[] { t.GetFieldValue("region", 0), t.GetFieldValue("region", 1), t.GetFieldValue("year", 0),
                               t.GetFieldValue("year", 1), t.GetFieldValue("sales", 0), t.GetFieldValue("sales", 1) });

            // The table has columns but no rows, and the round trip must keep the columns.
            MatrixTable noRows = new MatrixTable(TableFields.CreateTableFields(md, "region", "day", "cost"));
            MatrixTable.Export_table_to_XML(noRows, "none", dir, false);
            MatrixTable back = MatrixTable.Import_table_from_XML(md, "none", dir);
            Assert.Equal(new[] { "region", "day", "cost" }, back.ColumnNames_arr);
            Assert.Equal(0, back.RowCount);
        }

        [Fact]
        public void Xml_Mistakes()
        {
            // A name with no file in the directory throws.
            Assert.Throws<Exception>(() => MatrixTable.Import_table_from_XML(Sample.Meta(), "missing", dir));
            // Stored under other fields than md knows.
            MatrixTable.Export_table_to_XML(Sample.Sales(), "sales", dir, false);
            MetaData other = MetaData.CreateEmptyMetaData();
            other.AddNewField("region", FieldType.TextAttribute);
            // The file holds fields that other doesn't know, and the message names product, one of
            // them.
            Exception ex = Assert.Throws<Exception>(() => MatrixTable.Import_table_from_XML(other, "sales", dir));
            Assert.Contains("product", ex.Message);
        }

        // ---- 3. CSV ----

        [Fact]
        public void Csv_RoundTripWithPath()
        {
            MatrixTable sales = Tricky();
            string path = dir + "sales.csv";
            MatrixTable.Export_to_CSVfile(sales, path);
            // A byte order mark, if one was written, is stripped before the header is compared.
            Assert.StartsWith("region,product,year,day,sales,cost", File.ReadAllText(path).TrimStart('\uFEFF'));

            // The tricky texts and 17-digit numbers must survive CSV too.
            AssertSameTable(sales, MatrixTable.Import_from_CSVfile(sales.metaData, path));
        }

        [Fact]
        public void Csv_WithoutPathWritesWhereTheUserPicks()
        {
            MatrixTable sales = Sample.Sales();
            string path = dir + "picked.csv";
            // The closer is in place before the export blocks on its save dialog.
            using (new WindowCloser(IsSaveDialog, f => PickFile(f, path)))
                MatrixTable.Export_to_CSVfile(sales);
            AssertSameTable(sales, MatrixTable.Import_from_CSVfile(sales.metaData, path));

            // Cancelled: nothing is written.
            using (new WindowCloser(IsSaveDialog, f => Find<Button>(f).First(b => b.Text == "Cancel").PerformClick()))
                MatrixTable.Export_to_CSVfile(sales);
            // Only the file from the first export exists, so the cancelled export wrote nothing.
            Assert.Equal(new[] { path }, Directory.GetFiles(dir));
        }

        [Fact]
        public void Csv_Mistakes()
        {
            Assert.Throws<Exception>(() => MatrixTable.Import_from_CSVfile(Sample.Meta(), dir + "missing.csv"));
            // The third line has one field where the header has two.
            File.WriteAllText(dir + "short.csv", "region,year\nnorth,2024\nsouth\n");
            Assert.Throws<Exception>(() => MatrixTable.Import_from_CSVfile(Sample.Meta(), dir + "short.csv"));
            File.WriteAllText(dir + "unknown.csv", "region,colour\nnorth,red\n");
            Exception ex = Assert.Throws<Exception>(() => MatrixTable.Import_from_CSVfile(Sample.Meta(), dir + "unknown.csv"));
            Assert.Contains("colour", ex.Message);

            // An empty table gives a file that reads back as an empty table.
            MatrixTable.Export_to_CSVfile(new MatrixTable(), dir + "empty.csv");
            // Read back, the file gives an empty table.
            Assert.True(MatrixTable.Import_from_CSVfile(Sample.Meta(), dir + "empty.csv").IsEmpty);
            // Empty fields are missing values: numbers become 0.
            File.WriteAllText(dir + "gaps.csv", "region,year,sales\nnorth,,\n");
            MatrixTable t = MatrixTable.Import_from_CSVfile(Sample.Meta(), dir + "gaps.csv");
            Assert.Equal(new object[] { "north", 0, 0.0 }, new[] { t.GetFieldValue("region", 0), t.GetFieldValue("year", 0), t.GetFieldValue("sales", 0) });
        }

        // ---- 4. Viewer ----

        [Fact]
        public void View_ShowsTheTableInTheGrid()
        {
            MatrixTable sales = Sample.Sales();
            DataTable dt = sales.ToDataTable();

            // Returns with the window still open, so the test must close it.
            Form_TableViewer v = MatrixTable.View_MatrixTable(sales, "Sales");
            try { Assert.True(v.Visible); AssertGridShows(v, dt); Assert.Contains("Sales", v.Text); }
            finally { v.Close(); }
        }

        [Fact]
        public void View_WithOrderedFieldsShowsThoseColumnsInThatOrder()
        {
            MatrixTable sales = Sample.Sales();
            TextVector order = TextVector.CreateVectorWithElements("sales", "region", "day");
            // DataView.ToTable with a column list gives the expected columns in that order.
            DataTable expected = new DataView(sales.ToDataTable()).ToTable(false, "sales", "region", "day");

            Form_TableViewer v = MatrixTable.View_MatrixTable(sales, "Sales", order);
            try { AssertGridShows(v, expected); }
            finally { v.Close(); }

            // An unknown field throws and leaves no viewer window behind.
            Assert.Throws<Exception>(() => sales.ViewTable("Sales", TextVector.CreateVectorWithElements("colour")));
            Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => f is Form_TableViewer);
        }

        [Fact]
        public void View_MatrixTable2_WaitsUntilClosed()
        {
            MatrixTable sales = Sample.Sales();
            Form_TableViewer shown = null;
            // The grid is checked from the tick while the viewer is still open, because
            // View_MatrixTable2 returns only after it closes.
            using (new WindowCloser(f => f is Form_TableViewer, f => { shown = (Form_TableViewer)f; AssertGridShows(shown, sales.ToDataTable()); }))
            {
                Form_TableViewer v = MatrixTable.View_MatrixTable2(sales, "Sales");
                // The returned form is the one that was on screen, and it is no longer visible.
                Assert.Same(shown, v);
                Assert.False(v.Visible);
            }
        }

        [Fact]
        public void View_ExportButtonWritesTheShownTable()
        {
            MatrixTable sales = Sample.Sales();
            string path = dir + "shown.csv";
            // The columns are asked for as cost, then product.
            Form_TableViewer v = sales.ViewTable("Sales", TextVector.CreateVectorWithElements("cost", "product"));
            try
            {
                // Clicking the export button opens the save dialog that the closer fills in.
                using (new WindowCloser(IsSaveDialog, f => PickFile(f, path)))
                    Find<Button>(v).Single(b => b.Text == "Export this Table").PerformClick();
            }
            finally { v.Close(); }
            MatrixTable back = MatrixTable.Import_from_CSVfile(sales.metaData, path);
            // The table reads back in group order, text product before key figure cost, whatever
            // order the viewer showed.
            AssertSameTable(sales.SelectColumns(TextVector.CreateVectorWithElements("product", "cost")), back);
        }

        // ---- 5. Row limit ----

        static DataTable Years(int rows)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("year", typeof(int));
            // One int column holding 0 to rows-1.
            for (int i = 0; i < rows; i++) dt.Rows.Add(i);
            return dt;
        }

        [Fact]
        public void RowLimit_TenThousandRowsPass()
        {
            // 10000 rows reach the limit without passing it, and are accepted.
            MatrixTable t = MatrixTable.Import_from_DataTable(Years(10000), Sample.Meta());
            Assert.Equal(10000, t.RowCount);
            // The last row holds 9999.
            Assert.Equal(9999, t.GetFieldValue("year", 9999));
        }

        // ---- 6. Product information and the row-limit alert, from a host form's running loop ----

        [Fact]
        public void ProductInformation_ThenMoreRowsThanTheLimit_OpenTheirWindowsFromAHostForm()
        {
            string[] texts = null;
            string caption = null;
            Exception ex = null;
            // Both windows are opened one after another from the host's running loop.
            RunInHost(() =>
            {
                // Forms are matched by their type name.
                using (new WindowCloser(f => f.GetType().Name == "ProductInformationForm",
                                        f => texts = Find<Label>(f).Select(l => l.Text).ToArray()))
                    ProtosHelp.ProductInformation();
                // One row over the limit shows a message box before the import throws, and the
                // closer records its caption and checks its text.
                using (new WindowCloser(f => f.GetType().Name == "Form_MessageBox",
                                        f => { caption = f.Text; Assert.Contains(Find<Label>(f), l => l.Text.Contains("maximum of 10000")); }))
                    ex = Assert.Throws<Exception>(() => MatrixTable.Import_from_DataTable(Years(10001), Sample.Meta()));
            });
            // One label reads SyleNor exactly, and another contains the assembly version.
            Assert.Contains("SyleNor", texts);
            Assert.Contains(texts, t => t.Contains(typeof(MatrixTable).Assembly.GetName().Version.ToString()));
            Assert.Equal("Logging Alert", caption);
            // The exception message is checked once the alert has been handled.
            Assert.Equal("Business logic exception failed to load", ex.Message);
        }
    }
}
