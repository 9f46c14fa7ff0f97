/*
 * Runs DataStore and PersistentTableArray against a database file made afresh for each test,
 * covering the connection, whole tables, keyed table instances with their info rows, locks, and
 * the array that wraps the store. Whole tables are written from DataTables and read back as
 * MatrixTable or DataTable. Table instances are row sets stored under a key row and, if given, a
 * network and node, and the expectations show table names, key values and networks compared
 * ignoring case. Helpers build tables and key rows on one shared metadata object and check each
 * result by joining one column of the rows read back.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using SyleNor;
using Xunit;

namespace SyleNor.Tests
{
    /// <summary>
    /// DataStore and PersistentTableArray over the SQL Server stand-in ("SqlServerStandIn"), each test on
    /// a database file in a temp folder of its own.
    /// </summary>
    public class DataStoreTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own random folder,
        /// metadata and connection.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "datastore_" + Guid.NewGuid().ToString("N"));
        private readonly DataStore ds = new DataStore("SqlServerStandIn");
        private readonly MetaData md = Sample.Meta();

        public DataStoreTests()
        {
            Directory.CreateDirectory(dir);
            // cond_region lets condition-cell tables name the region field; zone serves as an
            // extra key field and as a column the stored table lacks.
            md.AddNewField("cond_region", FieldType.TextAttribute);
            md.AddNewField("zone", FieldType.TextAttribute);
            // The database file is named shop, which CheckIfDatabaseExists later finds by that
            // name.
            ds.OpenConnection("Data Source=" + Path.Combine(dir, "shop.sqlite"));
        }

        public void Dispose()
        {
            // Guarded because a test may already have closed the connection; it is closed before
            // the folder is deleted.
            if (ds.IfConnectionOpen) ds.CloseConnection();
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// The cells come four to a row: product, year, day, sales.
        /// </summary>
        private MatrixTable Tbl(params object[] cells) => Table(Fields("product", "year", "day", "sales"), cells);
        private static MatrixTable Table(TableFields tf, params object[] cells) => MatrixTable.CreateTableWithElements_A(tf, cells);

        private static int D(int y, int m, int d) => Sample.Day(y, m, d);
        /// <summary>
        /// North has two rows and South one, so the row counts show which instance was read.
        /// </summary>
        private MatrixTable North => Tbl("apples", 2024, D(2024, 1, 15), 120.0, "pears", 2024, D(2024, 2, 10), 80.0);
        private MatrixTable South => Tbl("apples", 2025, D(2025, 6, 30), 70.0);

        // A row from alternating field names and values.
        private TableRow Row(params object[] nameValue)
        {
            // Even positions are field names and odd positions are values: Row("region", "south",
            // "day", d) gives the fields region and day.
            string[] names = nameValue.Where((x, i) => i % 2 == 0).Cast<string>().ToArray();
            object[] values = nameValue.Where((x, i) => i % 2 == 1).ToArray();
            return TableRow.CreateTableRowWithElements(TableFields.CreateTableFields(md, names), values);
        }

        private TableRow Key(string region) => Row("region", region);
        private TableFields Fields(params string[] names) => TableFields.CreateTableFields(md, names);
        private TableFields Region => Fields("region");

        /// <summary>
        /// Values are turned into text with ToString, so days show as their integer numbers.
        /// </summary>
        private static string Col(MatrixTable t, string field) =>
            string.Join(",", Enumerable.Range(0, t.RowCount).Select(i => t.GetFieldValue(field, i).ToString()));

        private static string Col(DataTable t, string column) => string.Join(",", t.Rows.Cast<DataRow>().Select(r => r[column]));

        private void WriteNorthSouth()
        {
            // Only North gets the short and long descriptions, which are later read from its info
            // row.
            ds.WriteTableInstance(North, "sales", Key("north"), null, null, null, "north short", "north rows");
            ds.WriteTableInstance(South, "sales", Key("south"));
        }

        // ---- 1. Connect ----

        [Fact]
        public void Connection_ChecksDatabaseAndTables_DropsTable_Closes()
        {
            Assert.True(ds.IfConnectionOpen);
            Assert.Equal("Open", ds.ConnectionState);
            Assert.True(ds.CheckIfDatabaseExists("shop"));
            Assert.False(ds.CheckIfDatabaseExists("other"));

            ds.WriteTableInstance(North, "Sales", Key("north"));
            // The table was written as "Sales" and is found as "SALES".
            Assert.True(ds.CheckIfTableExists("SALES"));
            Assert.False(ds.CheckIfTableExists("stock"));
            TextVector fields = ds.GetDBTableFields("sales");
            // The stored instance table has nodename, structurename and tableinstanceidentifier
            // columns beside the data fields, and the key field region is not one of its columns.
            // Lowercasing and sorting make the check independent of column case and order.
            Assert.Equal(new[] { "day", "nodename", "product", "sales", "structurename", "tableinstanceidentifier", "year" },
                Enumerable.Range(0, fields.nLength).Select(i => fields[i].ToLower()).OrderBy(f => f));

            ds.DropDatabaseTable("Sales");
            Assert.False(ds.CheckIfTableExists("sales"));
            ds.CloseConnection();
            Assert.False(ds.IfConnectionOpen);
            Assert.Equal("Closed", ds.ConnectionState);
        }

        [Fact]
        public void Connection_MissingOrBadTable_Throws()
        {
            // An empty name throws instead of returning false.
            Assert.Throws<Exception>(() => ds.CheckIfTableExists(""));
            Assert.Contains("does not exist", Assert.Throws<Exception>(() => ds.GetDBTableFields("stock")).Message);
            Assert.Throws<Exception>(() => ds.DropDatabaseTable("stock"));
            // A name with a space is refused before the store is queried.
            Assert.Contains("not a valid name", Assert.Throws<Exception>(() => ds.DropDatabaseTable("stock x")).Message);
        }

        // ---- 2. Whole tables ----

        [Fact]
        public void WriteTable_ThenReadWholeTableAndDBTable_GiveTheCells()
        {
            DataTable dt = Sample.Sales(md).ToDataTable();
            dt.TableName = "Flat";
            ds.WriteTable(dt, md);

            // Read back by the lower-case name, the day cells return the same integers that were
            // written.
            MatrixTable t = ds.ReadWholeTable("flat", md);
            Assert.Equal("north,north,south,south,south", Col(t, "region"));
            Assert.Equal(string.Join(",", D(2024, 1, 15), D(2024, 2, 10), D(2024, 3, 5), D(2025, 6, 30), D(2025, 7, 1)), Col(t, "day"));
            Assert.Equal("100,60,45,50,35", Col(t, "cost"));

            // The second argument is a SQL condition passed as text.
            Assert.Equal("50,70,30", Col(ds.ReadWholeDBTable("flat", "region = 'south'"), "sales"));
            // Writing to an existing table appends rows: two writes of five give ten, and the
            // cloned DataTable has columns but no rows.
            ds.WriteTable(dt, md); // an existing table takes the rows as well
            ds.WriteTable(dt.Clone(), md); // no rows: nothing to insert
            Assert.Equal(10, ds.ReadWholeDBTable("FLAT").Rows.Count);
        }

        [Fact]
        public void ReadWholeDBTable_ByRow_MatchesDateAndTextCellsIgnoringCase()
        {
            DataTable dt = Sample.Sales(md).ToDataTable();
            dt.TableName = "flat";
            dt.Rows[0]["product"] = "bob's";
            // A text that looks like a date must come back unchanged as text.
            dt.Rows[1]["product"] = "05-Mar-2021";
            ds.WriteTable(dt, md);
            Assert.Equal("bob's,05-Mar-2021,apples,apples,pears", Col(ds.ReadWholeDBTable("flat"), "product"));
            Assert.Equal("80", Col(ds.ReadWholeDBTable("flat", "product like '05-%'"), "sales"));

            // A row filter must match each of its fields: south with D(2025, 6, 30) hits only row
            // 3.
            Assert.Equal("70", Col(ds.ReadWholeDBTable("flat", Row("region", "south", "day", D(2025, 6, 30))), "sales"));
            // "NORTH" still finds row 0, and the apostrophe in bob's is matched.
            Assert.Equal("120", Col(ds.ReadWholeDBTable("flat", Row("product", "bob's", "region", "NORTH")), "sales"));
            // The built filter lists product before region although the row gives region first,
            // and the apostrophe is doubled inside the quotes.
            Assert.Equal("product = 'bob''s' and region = 'north'",
                DataStore.CreateSQLFilterString(Row("region", "north", "product", "bob's")));
        }

        [Fact]
        public void WholeTables_MissingTableOrWrongTypes_Throw()
        {
            var e = Assert.Throws<TableOperationException>(() => ds.ReadWholeTable("stock", md));
            // Here the error text is carried in Data["Error"], not in Message.
            Assert.Contains("does not exist", (string) e.Data["Error"]);
            DataTable bad = new DataTable("bad");
            bad.Columns.Add("year", typeof(string));
            bad.Rows.Add("x");
            // The year column holds the string "x", which cannot be converted to the field's
            // integer type.
            Assert.Contains("Conversion Type Mismatch", Assert.Throws<Exception>(() => ds.WriteTable(bad, md)).Message);
            Assert.Throws<Exception>(() => ds.ReadWholeDBTable("stock"));
            // A key figure in the filter row makes CreateSQLFilterString throw.
            Assert.Throws<Exception>(() => DataStore.CreateSQLFilterString(Row("region", "north", "sales", 1.0)));

            DataTable dt = Sample.Sales(md).ToDataTable();
            dt.TableName = "flat";
            ds.WriteTable(dt, md);
            // The table already exists with the sample's columns; the extra zone column makes the
            // insert fail, reported as DataStoreException.
            dt.Columns.Add("zone", typeof(string)); // a column the table lacks: the insert fails
            Assert.Throws<DataStoreException>(() => ds.WriteTable(dt, md));
        }

        // ---- 3. Table instances ----

        [Fact]
        public void WriteTableInstance_ThenRead_GivesEachInstanceItsRows()
        {
            WriteNorthSouth();

            // Reading by key alone returns the stored table's fields.
            MatrixTable n = ds.ReadTableInstance("sales", Key("north"));
            Assert.Equal("apples,pears", Col(n, "product"));
            Assert.Equal(D(2024, 1, 15) + "," + D(2024, 2, 10), Col(n, "day"));
            Assert.Equal("120,80", Col(n, "sales"));
            MatrixTable s = ds.ReadTableInstance("sales", Fields("product", "year", "day", "sales"), Key("south"));
            Assert.Equal("apples/2025/70", Col(s, "product") + "/" + Col(s, "year") + "/" + Col(s, "sales"));
            Assert.True(ds.CheckIfTableInstanceExists("sales", Key("south")));
            Assert.False(ds.CheckIfTableInstanceExists("sales", Key("west")));
            Assert.False(ds.CheckIfTableIsEmpty("sales"));

            // Rewriting south with North replaces its rows instead of adding to them, so south now
            // reads apples, pears.
            ds.WriteTableInstance(North, "sales", Key("south")); // rewrite replaces the instance
            Assert.Equal("apples,pears", Col(ds.ReadTableInstance("sales", Key("south")), "product"));
            // The info table holds one identifier per instance, written as "field = value".
            Assert.Equal("region = north,region = south", Col(ds.GetTableInstanceInfo("sales"), "TableInstanceIdentifier"));
        }

        [Fact]
        public void Instances_InNetworkAndNode_AreKeptApart()
        {
            WriteNorthSouth();
            ds.WriteTableInstance(North, "sales", Key("north"), null, "Retail", "vienna");
            // The writes under Retail and vienna form their own instance, apart from the plain
            // north one; the second write replaces the first, so only South's apples remain there.
            ds.WriteTableInstance(South, "sales", Key("north"), null, "Retail", "vienna"); // rewrite finds "Retail" as "retail"

            Assert.Equal("apples", Col(ds.ReadTableInstance("sales", Key("north"), "Retail", "vienna"), "product"));
            Assert.Equal("apples,pears", Col(ds.ReadTableInstance("sales", Key("north")), "product"));
            // The network is matched ignoring case, but a different node finds nothing.
            Assert.True(ds.CheckIfTableInstanceExists("sales", Key("north"), "retail", "vienna"));
            Assert.False(ds.CheckIfTableInstanceExists("sales", Key("north"), "retail", "graz"));
        }

        [Fact]
        public void ReadTableInstances_AppendsTheInstancesInKeyOrder()
        {
            WriteNorthSouth();
            MatrixTable keys = Table(Region, "west", "south", "north");
            // West has no instance. With the last argument true it is passed over and the rest are
            // appended in key order: south's 70, then north's 120 and 80.
            Assert.Equal("70,120,80", Col(ds.ReadTableInstances("sales", keys, null, null, true), "sales"));

            TableRow[] arr = { Key("west"), Key("north"), Key("south") };
            Assert.Equal("120,80,70", Col(ds.ReadTableInstances("sales", arr, null, null, true), "sales"));
            // Without that argument the missing west key throws.
            Assert.Throws<TableOperationException>(() => ds.ReadTableInstances("sales", arr));
        }

        [Fact]
        public void DeleteTableInstance_RemovesOnlyThatInstance_AndTheLastTakesTheTable()
        {
            WriteNorthSouth();
            string log;
            // Deleting returns true and leaves north untouched; a second delete of south returns
            // false and explains why in the log.
            Assert.True(ds.DeleteTableInstance("sales", Key("south"), out log));
            Assert.False(ds.CheckIfTableInstanceExists("sales", Key("south")));
            Assert.Equal("apples,pears", Col(ds.ReadTableInstance("sales", Key("north")), "product"));
            Assert.False(ds.DeleteTableInstance("sales", Key("south"), out log));
            Assert.Contains("No matching", log);

            // Deleting the last instance removes the table itself, so the next delete reports a
            // missing table in the log instead of throwing.
            Assert.True(ds.DeleteTableInstance("sales", Key("north"), out log));
            Assert.False(ds.CheckIfTableExists("sales"));
            Assert.False(ds.DeleteTableInstance("sales", Key("north"), out log));
            Assert.Contains("does not exist", log);
        }

        [Fact]
        public void CopyTableInstance_WritesTheSourceRowsUnderTheTargetKey()
        {
            WriteNorthSouth();
            // The description "copied" goes into the new instance's info row.
            ds.CopyTableInstance("sales", Key("north"), Key("west"), null, null, null, "copied");
            Assert.Equal("120,80", Col(ds.ReadTableInstance("sales", Key("west")), "sales"));
            Assert.Equal("copied", ds.GetTableInstanceInfo("sales", Key("west"), null, null)["short_description"]);
            // Copying from a key with no instance throws.
            Assert.Throws<TableOperationException>(() => ds.CopyTableInstance("sales", Key("east"), Key("west")));
        }

        [Fact]
        public void Instances_BadKeysTableOrColumns_Throw()
        {
            WriteNorthSouth();
            Assert.Contains("not a valid value", Assert.Throws<Exception>(() => ds.WriteTableInstance(North, "sales", Key("2024"))).Message);
            // A key row holding a key figure is refused.
            Assert.Contains("key figures", Assert.Throws<Exception>(() => ds.WriteTableInstance(North, "sales", Row("region", "x", "sales", 1.0))).Message);
            // The name of the table that lists the instances cannot be used for data.
            Assert.Contains("not a valid name", Assert.Throws<Exception>(() => ds.WriteTableInstance(North, "masttbltableinstanceslist", Key("x"))).Message);
            // Sample.Sales has other fields than the stored sales table.
            Assert.Contains("do not match", Assert.Throws<Exception>(() => ds.WriteTableInstance(Sample.Sales(md), "sales", Key("west"))).Message);
            Assert.Contains("No instance row found", Assert.Throws<Exception>(() => ds.ReadTableInstance("sales", Key("west"))).Message);
            Assert.Throws<Exception>(() => ds.GetTableInstanceInfo("sales", Key("west"), null, null));
            // Reading with a field set that differs from the stored one throws, with the text in
            // Data["Error"].
            var e = Assert.Throws<TableOperationException>(() => ds.ReadTableInstance("sales", Fields("product", "sales"), Key("north")));
            Assert.Contains("do not match", (string) e.Data["Error"]);
        }

        [Fact]
        public void WriteTableInstance_FailingNewTable_RollsBackAndGivesTheStoreError()
        {
            md.AddNewField("order", FieldType.IntegerAttribute); // a word SQL reserves: Create Table fails
            MatrixTable bad = Table(Fields("product", "order"), "apples", 1);
            // After the failed Create Table, neither the table nor an info row is left, so the
            // whole write is undone.
            var e = Assert.Throws<DataStoreException>(() => ds.WriteTableInstance(bad, "orders", Key("north")));
            Assert.StartsWith("An exception has been thrown in", (string) e.Data["Error"]);
            Assert.False(ds.CheckIfTableExists("orders"));
            Assert.Equal(0, ds.GetTableInstanceInfo("orders").Rows.Count);
        }

        /// <summary>Instances keyed by (product, region), one by (product, region, zone), one by region alone, one in another table.</summary>
        private void WriteKeyedInstances()
        {
            // Seven instances: six in sales, keyed by (product, region), by (product, region,
            // zone) or by region alone, and one in stock.
            ds.WriteTableInstance(North, "sales", Row("product", "apples", "region", "north"));
            ds.WriteTableInstance(South, "sales", Row("product", "pears", "region", "north"));
            ds.WriteTableInstance(South, "sales", Row("product", "apples", "region", "south"));
            ds.WriteTableInstance(South, "sales", Row("product", "apples", "region", "northeast"));
            ds.WriteTableInstance(South, "sales", Row("product", "apples", "region", "north", "zone", "east"));
            ds.WriteTableInstance(South, "sales", Key("north"), null, null, null, "by region");
            ds.WriteTableInstance(South, "stock", Key("north"));
        }

        [Fact]
        public void GetTableInstanceList_GivesTheMatchingKeys()
        {
            WriteKeyedInstances();
            string log;
            // Only keys with exactly product and region are listed, so the zoned instance and the
            // region-only one are left out, giving four.
            MatrixTable list = ds.GetTableInstanceList("sales", Fields("product", "region"), out log);
            Assert.Equal(new[] { "apples/north", "apples/northeast", "apples/south", "pears/north" },
                Enumerable.Range(0, list.RowCount).Select(i => list.GetFieldValue("product", i) + "/" + list.GetFieldValue("region", i)).OrderBy(x => x));
            Assert.Equal("north", Col(ds.GetTableInstanceList("sales", Region, out log), "region"));

            // The key row "NORTH" is matched ignoring case and ignoring the other key fields: both
            // product/region north instances, the zoned one and the region-only one. Northeast
            // does not match. The region-only row has one column and is shown as "none".
            TableRow[] rows = ds.GetTableInstanceList("sales", Key("NORTH"), out log);
            Assert.Equal(new[] { "apples", "apples", "none", "pears" }, rows.Select(r => r.ColumnNames.nLength == 1 ? "none" : r.GetFieldValue("product").ToString()).OrderBy(x => x));
            Assert.Equal("70", Col(ds.ReadAggregateTableInstances("sales", Row("region", "south"), out log), "sales"));
            Assert.Equal("70", Col(ds.ReadAggregateTableInstances("sales", Row("product", "pears", "region", "north"), out log), "sales"));
            // Every instance whose key holds product apples is read and joined: North's 120 and 80
            // plus three copies of South's 70. Sorted as text, 120 comes first.
            Assert.Equal(new[] { "120", "70", "70", "70", "80" },
                Col(ds.ReadAggregateTableInstances("sales", Row("product", "apples"), out log), "sales").Split(',').OrderBy(x => x));

            // With no match the result is null and the reason goes to the log, both for an unknown
            // key and for an unknown table.
            Assert.Null(ds.GetTableInstanceList("sales", Key("east"), out log));
            Assert.Contains("No table instances", log);
            Assert.Null(ds.GetTableInstanceList("shelf", Region, out log));
            Assert.Contains("does not exist", log);

            // " and " inside a value does not split the key: the region list gains the whole
            // value, north still matches four instances, and the full value finds exactly one.
            ds.WriteTableInstance(South, "sales", Key("north and south")); // a value may hold " and "
            Assert.Equal("north,north and south", Col(ds.GetTableInstanceList("sales", Region, out log), "region"));
            Assert.Equal(4, ds.GetTableInstanceList("sales", Key("north"), out log).Length);
            Assert.Equal("north and south", ds.GetTableInstanceList("sales", Key("north and south"), out log).Single().GetFieldValue("region"));
            // Only the region-keyed instances count: north and "north and south".
            Assert.Equal(2, ds.FindTableInstanceInfo("sales", Region, DateTime.Today.AddDays(-1), DateTime.Today.AddDays(1)).Rows.Count);
        }

        [Fact]
        public void FindTableInstanceInfo_FiltersByTableFieldsTimeLockAndDescription()
        {
            WriteKeyedInstances();
            DateTime from = DateTime.Today.AddDays(-1), to = DateTime.Today.AddDays(1);
            // All seven instances were written before this line, so DateTime.Now as the upper
            // bound still includes them.
            Assert.Equal(7, ds.FindTableInstanceInfo(null, null, from, to).Rows.Count);
            Assert.Equal(7, ds.FindTableInstanceInfo(null, null, from, DateTime.Now).Rows.Count);
            // With no table name and only region as key, the region-only instances of sales and of
            // stock are found.
            Assert.Equal("sales,stock", Col(ds.FindTableInstanceInfo(null, Region, from, to), "tableName"));
            Assert.Equal(4, ds.FindTableInstanceInfo("sales", Fields("product", "region"), from, to).Rows.Count);
            // The search text "REGION" finds the description "by region", ignoring case.
            Assert.Equal("region = north", Col(ds.FindTableInstanceInfo("sales", null, from, to, null, null, null, null, false, "REGION"), "TableInstanceIdentifier"));
            // A window that ends before today finds nothing.
            Assert.Equal(0, ds.FindTableInstanceInfo("sales", null, from.AddDays(-5), from).Rows.Count);

            ds.LockTableInstance("sales", Key("north"));
            // After the lock, true returns the locked instance. Without it, 5 of the 6 sales
            // instances come back, so the locked one is left out by default.
            Assert.Equal("region = north", Col(ds.FindTableInstanceInfo("sales", null, from, to, null, null, null, null, true), "TableInstanceIdentifier"));
            Assert.Equal(5, ds.FindTableInstanceInfo("sales", null, from, to).Rows.Count);
        }

        [Fact]
        public void GetTableInstanceInfoAndTimestamp_GiveTheInstanceHeader()
        {
            // The one-second margins around the writes bound the stored timestamps.
            DateTime before = DateTime.Now.AddSeconds(-1);
            WriteNorthSouth();
            DateTime after = DateTime.Now.AddSeconds(1);

            DataRow info = ds.GetTableInstanceInfo("sales", Key("north"), null, null);
            Assert.Equal("north rows", info["long_description"]);
            // The lock flag is read as the text "False" or "True".
            Assert.Equal("False", info["lockFlag"]);
            Assert.InRange(ds.GetTimestampOfInstance("sales", Key("south"), null, null), before, after);
            Assert.Throws<Exception>(() => ds.GetTimestampOfInstance("sales", Key("west"), null, null));

            ds.LockTableInstance("sales", Key("north"));
            Assert.Equal("True", ds.GetTableInstanceInfo("sales", Key("north"), null, null)["lockFlag"]);
            // Locking leaves the timestamp inside the write window.
            Assert.InRange(ds.GetTimestampOfInstance("sales", Key("north"), null, null), before, after);
        }

        [Fact]
        public void ReadMatchingTableInstances_ReadTheInstancesTheConditionsPick()
        {
            WriteNorthSouth();
            MatrixTable cond = Table(Region, "south");
            Assert.Equal("70", Col(ds.ReadMatchingTableInstancesA("sales", cond, Region), "sales"));
            // With these trailing arguments the north instance's rows come back instead of
            // south's.
            Assert.Equal("120,80", Col(ds.ReadMatchingTableInstancesA("sales", cond, Region, null, null, true, "ALL", 0, true), "sales"));
            MatrixTable all = Table(Region, "ALL");
            // With the default arguments, the region "ALL" picks both instances: 2 rows plus 1.
            Assert.Equal(3, ds.ReadMatchingTableInstancesA("sales", all, Region).RowCount);

            MatrixTable cells = Table(Fields("cond_region"), "north");
            Assert.Equal("120,80", Col(ds.ReadMatchingTableInstancesB("sales", cells, Region), "sales"));
            // A condition that matches no instance gives null, not an empty table.
            Assert.Null(ds.ReadMatchingTableInstancesB("sales", Table(Fields("cond_region"), "west"), Region));
            // No stock table was written here, so the read throws.
            Assert.Throws<Exception>(() => ds.ReadMatchingTableInstancesA("stock", cond, Region));
        }

        // ---- 4. Locks ----

        [Fact]
        public void LockedInstance_RefusesWriteAndDelete_UntilUnlocked()
        {
            WriteNorthSouth();
            string log;
            // The return value is the number of instances locked.
            Assert.Equal(1, ds.LockTableInstance("sales", Key("north")));
            Assert.True(ds.CheckIfTableInstanceIsLocked("sales", Key("north")));
            Assert.False(ds.CheckIfTableInstanceIsLocked("sales", Key("south")));
            // A locked instance refuses writes and deletes but can still be read.
            Assert.Contains("locked", Assert.Throws<Exception>(() => ds.WriteTableInstance(South, "sales", Key("north"))).Message);
            Assert.False(ds.DeleteTableInstance("sales", Key("north"), out log));
            Assert.Contains("locked", log);
            Assert.Equal("120,80", Col(ds.ReadTableInstance("sales", Key("north")), "sales"));

            Assert.Equal(1, ds.UnlockTableInstance("sales", Key("north")));
            Assert.False(ds.CheckIfTableInstanceIsLocked("sales", Key("north")));
            // Locking all counts both instances and finds the table under "Sales".
            Assert.Equal(2, ds.LockAllInstancesOfTable("Sales"));
            Assert.True(ds.CheckIfTableInstanceIsLocked("sales", Key("south")));
            Assert.Equal(2, ds.UnlockAllInstancesOfTable("sales"));
            // Once unlocked, north can be rewritten, now with South's single row.
            ds.WriteTableInstance(South, "sales", Key("north"));
            Assert.Equal("70", Col(ds.ReadTableInstance("sales", Key("north")), "sales"));
        }

        [Fact]
        public void Locks_MissingInstanceOrTable_Throw()
        {
            WriteNorthSouth();
            // Locking a missing instance throws, but asking whether an instance of a missing table
            // is locked returns false.
            Assert.Contains("No matching", Assert.Throws<Exception>(() => ds.LockTableInstance("sales", Key("west"))).Message);
            Assert.False(ds.CheckIfTableInstanceIsLocked("stock", Key("north")));
        }

        // ---- 5. PersistentTableArray ----

        [Fact]
        public void PersistentTableArray_ReadsWritesAndMatchesThroughTheStore()
        {
            // The array's table name "Sales" matches the store's sales table, since names ignore
            // case.
            var pta = new PersistentTableArray("Sales", ds);
            // Setting through the indexer writes an instance and getting reads it back.
            pta[Key("north")] = North;
            pta.WriteTableInstance(South, Key("south"));
            Assert.Equal("120,80", Col(pta[Key("north")], "sales"));
            Assert.Equal("70", Col(pta.ReadTableInstance(Key("south")), "sales"));

            MatrixTable cond = Table(Region, "south");
            Assert.Equal("70", Col(pta.GetMatchingTableInstancesA(cond, Region), "sales"));
            MatrixTable cells = Table(Fields("cond_region"), "north");
            Assert.Equal("120,80", Col(pta.GetMatchingTableInstancesB(cells, Region), "sales"));

            // Network and Node apply to the reads and writes after them; the write under retail
            // and vienna is read back straight from the store with the same values.
            pta.Network = "retail";
            pta.Node = "vienna";
            pta[Key("north")] = South;
            Assert.Equal("70", Col(pta[Key("north")], "sales"));
            Assert.Equal("70", Col(ds.ReadTableInstance("sales", Key("north"), "retail", "vienna"), "sales"));
        }

        [Fact]
        public void PersistentTableArray_PassesOnTheStoreErrorDetails()
        {
            var pta = new PersistentTableArray("sales", ds);
            pta[Key("north")] = North;
            // Failures are thrown again with an operation prefix, and the store's own text is kept
            // in the message.
            var e = Assert.Throws<Exception>(() => pta[Key("west")]);
            Assert.StartsWith("COND.PT.READ: ", e.Message);
            Assert.Contains("No instance row found", e.Message);

            // Adding the order field makes the create of the orders table fail.
            md.AddNewField("order", FieldType.IntegerAttribute);
            var orders = new PersistentTableArray("orders", ds);
            e = Assert.Throws<Exception>(() => orders[Key("north")] = Table(Fields("product", "order"), "apples", 1));
            Assert.StartsWith("COND.PT.WRITE: ", e.Message);
            Assert.Contains("An exception has been thrown in", e.Message);
            // The orders table was never created, so the matching read fails under the B_READ
            // prefix.
            Assert.StartsWith("COND.PT.B_READ: ", Assert.Throws<Exception>(() => orders.GetMatchingTableInstancesA(
                Table(Region, "north"), Region)).Message);
        }
    }
}
