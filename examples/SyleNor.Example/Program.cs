/*
 * Builds a small sales table and prints it three times: as entered, filtered to one region, and
 * aggregated. Fields are declared once in md, and every later step takes its field names from
 * there.
 */
using System;
using System.Collections.Generic;
using SyleNor;

// A short tour of the library: describe the fields, build a table, filter it with a condition,
// aggregate it, and print each table.
class Program
{
    static void Main()
    {
        MetaData md = MetaData.CreateEmptyMetaData();
        md.AddNewField("region", FieldType.TextAttribute);
        md.AddNewField("product", FieldType.TextAttribute);
        md.AddNewField("year", FieldType.IntegerAttribute);
        md.AddNewField("day", FieldType.DateAttribute);
        md.AddNewField("sales", FieldType.KeyFigure);

        // The fields are listed in the same order as the values in each line of the call below.
        TableFields fields = TableFields.CreateTableFields(md, "region", "product", "year", "day", "sales");
        // The day field is declared as a date attribute but receives int day numbers, so each
        // DateTime is converted first.
        int day1 = DateFunctions.DateToNumber(new DateTime(2024, 1, 15));
        int day2 = DateFunctions.DateToNumber(new DateTime(2025, 6, 30));
        // Five fields take five values per line, so the 25 values below make five lines in the
        // field order.
        MatrixTable sales = MatrixTable.CreateTableWithElements_A(fields,
            "north", "apples", 2024, day1, 120.0,
            "north", "pears", 2024, day1, 80.0,
            "south", "apples", 2024, day1, 50.0,
            "south", "apples", 2025, day2, 70.0,
            "south", "pears", 2025, day2, 30.0);
        Console.WriteLine("Sales:");
        Console.WriteLine(sales.ToString());

        ConditionCell south = ConditionCell.CreateConditionCell_A(md, "region", "south");
        MatrixTable southSales = sales.FilterTableB(south);
        Console.WriteLine("Sales in the south:");
        Console.WriteLine(southSales.ToString());

        // The empty dictionary passes no aggregate options.
        MatrixTable perRegion = MatrixTable.AggregateTable(sales,
            TextVector.CreateVectorWithElements("product"), TextVector.CreateVectorWithElements("year", "day"),
            TextVector.CreateVectorWithElements("sales"), new Dictionary<string, AggregateOption>());
        Console.WriteLine("Sales per region:");
        Console.WriteLine(perRegion.ToString());
    }
}
