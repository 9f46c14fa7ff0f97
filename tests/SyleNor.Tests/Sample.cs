using System;
using SyleNor;

// The library's operations share process-wide locks (ProtosHelp): the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SyleNor.Tests
{
    /// <summary>
    /// The fields and the small sales table that the tests share.
    /// </summary>
    internal static class Sample
    {
        internal static int Day(int year, int month, int day)
        {
            return DateFunctions.DateToNumber(new DateTime(year, month, day));
        }

        /// <summary>region, product (text), year (integer), day (date), sales, cost (key figures).</summary>
        internal static MetaData Meta()
        {
            MetaData md = MetaData.CreateEmptyMetaData();
            md.AddNewField("region", FieldType.TextAttribute);
            md.AddNewField("product", FieldType.TextAttribute);
            md.AddNewField("year", FieldType.IntegerAttribute);
            md.AddNewField("day", FieldType.DateAttribute);
            md.AddNewField("sales", FieldType.KeyFigure);
            md.AddNewField("cost", FieldType.KeyFigure);
            return md;
        }

        internal static MatrixTable Sales(MetaData md = null)
        {
            TableFields tf = TableFields.CreateTableFields(md ?? Meta(), "region", "product", "year", "day", "sales", "cost");
            return MatrixTable.CreateTableWithElements_A(tf,
                "north", "apples", 2024, Day(2024, 1, 15), 120.0, 100.0,
                "north", "pears", 2024, Day(2024, 2, 10), 80.0, 60.0,
                "south", "apples", 2024, Day(2024, 3, 5), 50.0, 45.0,
                "south", "apples", 2025, Day(2025, 6, 30), 70.0, 50.0,
                "south", "pears", 2025, Day(2025, 7, 1), 30.0, 35.0);
        }
    }
}
