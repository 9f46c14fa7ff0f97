/*
 * Exercises the date helpers and the table operations built on them: day numbers, period
 * arithmetic, sample-date generation, date-range finding, row filtering by day of period, and
 * sampling rows by nearest date per group. The small helpers turn readable dates into day numbers
 * so each expected value is written as an ISO date. Table and Series build a three-column table
 * that the sampling tests share. Monthly wraps the monthly sampler with fixed range, day list and
 * field names. Each test builds its own data, so no state carries between them.
 */
using System;
using SyleNor;
using Xunit;
using static SyleNor.DateFunctions;

namespace SyleNor.Tests
{
    /// <summary>Date arithmetic, sample dates, date filters and date sampling on a table.</summary>
    public class DateTests
    {
        static int D(int y, int m, int d) { return Sample.Day(y, m, d); }
        /// <summary>
        /// N() gives an empty vector, which several calls pass where others pass null, so both
        /// forms of "no restriction" are covered.
        /// </summary>
        static NumVector N(params int[] a) { return new NumVector(a); }
        /// <summary>
        /// Converts each ISO string through DateToNumber, so expected day numbers come from the
        /// same conversion the code under test is checked against.
        /// </summary>
        static int[] Days(params string[] isoDates) { return Array.ConvertAll(isoDates, s => DateToNumber(DateTime.Parse(s))); }

        /// <summary>
        /// Reads a date column as numbers, giving int day numbers directly comparable with the
        /// output of Days.
        /// </summary>
        static int[] Column(MatrixTable t, string field) { return t.GetColumnNumericAttribute(field).toArray; }

        // region (text), day (date), sales (key figure)
        static MatrixTable Table(params object[] rows)
        {
            // Rows are given as one flat list read three values at a time in field order, so
            // Series passes 21 values for 7 rows.
            MetaData md = MetaData.CreateEmptyMetaData();
            md.AddNewField("region", FieldType.TextAttribute);
            md.AddNewField("day", FieldType.DateAttribute);
            md.AddNewField("sales", FieldType.KeyFigure);
            return MatrixTable.CreateTableWithElements_A(TableFields.CreateTableFields(md, "region", "day", "sales"), rows);
        }

        /// <summary>
        /// North has 10 Jan, 5 Feb, 25 Feb and 20 Mar (sales 1 to 4); south has 31 Jan, 1 Mar and
        /// 30 Mar (sales 5 to 7). South has no February day and north nothing after 20 Mar, which
        /// several sampling cases rely on.
        /// </summary>
        static MatrixTable Series()
        {
            return Table("north", D(2024, 1, 10), 1.0, "north", D(2024, 2, 5), 2.0, "north", D(2024, 2, 25), 3.0, "north", D(2024, 3, 20), 4.0,
                "south", D(2024, 1, 31), 5.0, "south", D(2024, 3, 1), 6.0, "south", D(2024, 3, 30), 7.0);
        }

        static MatrixTable Monthly(SearchLogic logic, int maxDistance, PeriodCondition cond = PeriodCondition.None, int lastMonth = 3)
        {
            // N(-1) picks the last day of each month, so the default lastMonth 3 yields sample
            // dates 31 Jan, 29 Feb and 31 Mar; null leaves every weekday allowed.
            return MatrixTable.SampleDatesMonthly_A(Series(), "day", "sample", D(2024, 1, 1), LastDayOfMonth(lastMonth, 2024),
                logic, maxDistance, N(-1), null, cond);
        }

        // 1. Date arithmetic

        [Fact]
        public void DayNumbers_FollowTheSpreadsheetCountAndRoundTrip()
        {
            // 1 Jan 1900 maps to 2, and the 18:30 time is dropped, giving 45351 for 29 Feb 2024.
            Assert.Equal(new[] { 2, 45351 }, new[] { DateToNumber(new DateTime(1900, 1, 1)),
                DateToNumber(new DateTime(2024, 2, 29, 18, 30, 0)) });
            Assert.Equal(45351, DayToNumber(29, 2, 2024));
            Assert.Equal(new DateTime(2024, 2, 29), NumberToDate(45351));
            Assert.Equal(new DateTime(2024, 2, 29).ToShortDateString(), NumberToDateString(45351));
            Assert.Equal(new DateTime(1900, 1, 1).ToShortDateString(), DateToString(new DateTime(1900, 1, 1, 7, 0, 0)));
        }

        [Fact]
        public void DateAddDaysAndDifference_KeepTimeAndTruncateTowardZero()
        {
            // The 18:00 time survives DateAddDays, and the leap day is counted: 27 Feb plus 3 days
            // is 1 Mar.
            DateTime t = new DateTime(2024, 2, 27, 18, 0, 0);
            Assert.Equal(new DateTime(2024, 3, 1, 18, 0, 0), DateAddDays(t, 3));
            // Truncation is toward zero, not a floor: -1.75 gives -1, where a floor would give -2.
            Assert.Equal(1, DateDifferenceInDays(t, new DateTime(2024, 2, 26)));           // 1.75 days
            Assert.Equal(-1, DateDifferenceInDays(new DateTime(2024, 2, 26), t));
        }

        /// <summary>
        /// Weekdays run Monday 1 to Sunday 7, as 31 Mar 2024 (Sunday) gives 7 and the Mondays 1 Apr
        /// and 1 Jul give 1. Day counts restart per period: 31 Mar is day 91 of Q1 (31+29+31), and
        /// 1 Apr is day 92 of the half year because H1 continues.
        /// </summary>
        [Theory]
        [InlineData("2024-03-31", 3, 1, 1, 2024, 7, 31, 91, 91, 91)]  // Sunday, leap year
        [InlineData("2024-04-01", 4, 2, 1, 2024, 1, 1, 1, 92, 92)]
        [InlineData("2024-07-01", 7, 3, 2, 2024, 1, 1, 1, 1, 183)]
        public void PeriodNumbers_OfADay(string date, int month, int quarter, int half, int year, int weekDay,
            int dayOfMonth, int dayOfQuarter, int dayOfHalfYear, int dayOfYear)
        {
            int n = Days(date)[0];
            Assert.Equal(new[] { month, quarter, half, year, weekDay, dayOfMonth, dayOfQuarter, dayOfHalfYear, dayOfYear },
                new[] { Month(n), Quarter(n), HalfYear(n), Year(n),
                    WeekDay(n), DayOfMonth(n), DayOfQuarter(n),
                    DayOfHalfYear(n), DayOfYear(n) });
        }

        [Fact]
        public void AddPeriods_ClampToTheMonthEnd()
        {
            int jan31 = D(2024, 1, 31);
            // Adding to 31 Jan clamps to the target month's end: one month gives 29 Feb in the
            // leap year and one quarter gives 30 Apr, while half year and year land on real 31sts.
            Assert.Equal(Days("2024-02-29", "2024-04-30", "2024-07-31", "2025-01-31"), new[] {
                AddMonthsToDay(jan31, 1), AddQuartersToDay(jan31, 1), AddHalfYearsToDay(jan31, 1), AddYearsToDay(jan31, 1) });
            // Day adds plain days (31 Jan + 5 = 5 Feb); two quarters equal six months and two
            // half-years equal one year.
            Assert.Equal(Days("2024-02-05", "2024-03-31", "2024-07-31", "2025-01-31", "2026-01-31"), new[] {
                AddPeriodsToDay(jan31, 5, DatePeriod.Day), AddPeriodsToDay(jan31, 2, DatePeriod.Month),
                AddPeriodsToDay(jan31, 2, DatePeriod.Quarter), AddPeriodsToDay(jan31, 2, DatePeriod.HalfYear),
                AddPeriodsToDay(jan31, 2, DatePeriod.Year) });
        }

        [Fact]
        public void LastDayOfPeriods_AndBadPeriodNumbersThrow()
        {
            Assert.Equal(Days("2024-02-29", "2024-06-30", "2024-12-31", "2023-12-31"), new[] {
                LastDayOfMonth(2, 2024), LastDayOfQuarter(2, 2024), LastDayOfHalfYear(2, 2024), LastDayOfYear(2023) });
            // Assert.Throws needs the exact type, so bad period numbers must raise a plain
            // Exception, while the invalid calendar date below may raise any ArgumentException
            // subtype.
            Assert.Throws<Exception>(() => LastDayOfMonth(13, 2024));
            Assert.Throws<Exception>(() => LastDayOfQuarter(5, 2024));
            Assert.Throws<Exception>(() => LastDayOfHalfYear(0, 2024));
            Assert.ThrowsAny<ArgumentException>(() => DayToNumber(30, 2, 2024));
        }

        // 2. Sample dates

        [Fact]
        public void GenerateSampleDates_PicksDaysFromStartAndEndOfEachPeriod()
        {
            NumVector s;
            // Positive entries count from the period start and negative ones from its end. The
            // range is inclusive: 1 Jan falls before the 10 Jan start, so January yields only 31
            // Jan, and 30 Apr counts as the range end. The repeated 1 yields each first day only
            // once.
            GenerateMonthlySampleDates(D(2024, 1, 10), D(2024, 4, 30), N(1, -1, 1), null, out s);
            Assert.Equal(Days("2024-01-31", "2024-02-01", "2024-02-29", "2024-03-01", "2024-03-31", "2024-04-01", "2024-04-30"), s.toArray);
            // In February 2024, -3 is 27 Feb (29 - 2) and 2 is 2 Feb. The output is ascending even
            // though the list gives -3 first.
            GenerateMonthlySampleDates(D(2024, 2, 1), D(2024, 2, 29), N(-3, 2), N(), out s);
            Assert.Equal(Days("2024-02-02", "2024-02-27"), s.toArray);

            // Day 32 of each quarter is its first day plus 31: 1 Feb, 2 May, 1 Aug and 1 Nov.
            GenerateQuarterlySampleDates(D(2024, 1, 1), D(2024, 12, 31), N(-1, 32), N(), out s);
            Assert.Equal(Days("2024-02-01", "2024-03-31", "2024-05-02", "2024-06-30", "2024-08-01", "2024-09-30", "2024-11-01", "2024-12-31"), s.toArray);

            // Day 60 shifts with leap years: 1 Mar in 2023 (31+28+1) but 29 Feb in 2024 (31+29).
            GenerateYearlySampleDates(D(2023, 1, 1), D(2024, 12, 31), N(60, -1), null, out s);
            Assert.Equal(Days("2023-03-01", "2023-12-31", "2024-02-29", "2024-12-31"), s.toArray);
        }

        [Fact]
        public void GenerateSampleDates_KeepOnlyAllowedWeekDays()
        {
            NumVector s;
            // Month ends of 2024 H1: Wed, Thu, Sun, Tue, Fri, Sun
            GenerateMonthlySampleDates(D(2024, 1, 1), D(2024, 6, 30), N(-1), N(7, 2), out s);
            Assert.Equal(Days("2024-03-31", "2024-04-30", "2024-06-30"), s.toArray);
            GenerateQuarterlySampleDates(D(2024, 1, 1), D(2024, 12, 31), N(1), N(1, 2), out s);   // Mon, Mon, Mon, Tue
            Assert.Equal(Days("2024-01-01", "2024-04-01", "2024-07-01", "2024-10-01"), s.toArray);
            // 1 Jan and 31 Dec 2023 are both Sundays and drop out under weekdays 1 to 5. 1 Jan
            // 2024 (Monday) and 31 Dec 2024 (Tuesday) stay.
            GenerateYearlySampleDates(D(2023, 1, 1), D(2024, 12, 31), N(1, -1), N(1, 2, 3, 4, 5), out s);
            Assert.Equal(Days("2024-01-01", "2024-12-31"), s.toArray);
        }

        [Fact]
        public void GenerateSampleDates_RejectBadRangesAndDayLists()
        {
            NumVector s;
            var gens = new Action<int, int, NumVector>[] { (a, b, d) => GenerateMonthlySampleDates(a, b, d, null, out s),
                (a, b, d) => GenerateQuarterlySampleDates(a, b, d, null, out s), (a, b, d) => GenerateYearlySampleDates(a, b, d, null, out s) };
            // Largest absolute day number each generator accepts for month, quarter and year.
            int[] caps = { 28, 90, 365 };
            for (int i = 0; i < 3; i++)
            {
                // A day list at exactly plus and minus the cap is accepted, even on a one-day
                // range.
                gens[i](D(2024, 1, 1), D(2024, 1, 1), N(caps[i], -caps[i]));
                Assert.Throws<Exception>(() => gens[i](D(2024, 2, 1), D(2024, 1, 1), N(1)));
                // A zero day number is rejected because day lists count from 1 or from -1.
                Assert.Throws<Exception>(() => gens[i](D(2024, 1, 1), D(2024, 2, 1), N(1, 0)));
                Assert.Throws<Exception>(() => gens[i](D(2024, 1, 1), D(2024, 2, 1), N(caps[i] + 1)));
                Assert.Throws<Exception>(() => gens[i](D(2024, 1, 1), D(2024, 2, 1), N(-caps[i] - 1)));
            }
        }

        [Theory]
        [InlineData(DatePeriod.Day, 32, 60, SearchLogic.Exact, "2024-02-01", "2024-02-29", "2024-02-01", "2024-02-29")]
        [InlineData(DatePeriod.Month, 3, 5, SearchLogic.Nearest, "2024-02-25", "2024-06-05", "2024-03-01", "2024-05-31")]
        [InlineData(DatePeriod.Quarter, 2, 3, SearchLogic.Previous, "2024-03-27", "2024-09-30", "2024-04-01", "2024-09-30")]
        [InlineData(DatePeriod.HalfYear, 2, 2, SearchLogic.Next, "2024-07-01", "2025-01-05", "2024-07-01", "2024-12-31")]
        [InlineData(DatePeriod.Year, 1, 7, SearchLogic.Nearest, "2023-12-27", "2025-01-05", "2024-01-01", "2024-12-31")]
        public void FindDateRange_SpansWholePeriodsAndWidensBySearchSide(DatePeriod period, int start, int end, SearchLogic logic,
            string firstFilter, string lastFilter, string firstTarget, string lastTarget)
        {
            int ff, lf, ft, lt;
            // Target dates span whole periods from the start of period start to the end of period
            // end. The filter range widens by the distance of 5 only on the side the search looks:
            // both sides for Nearest, earlier only for Previous, later only for Next, none for
            // Exact. For Month 3 to 5 with Nearest, the target is 1 Mar to 31 May and the filter
            // is 25 Feb to 5 Jun.
            FindDateRange(period, start, 2024, end, 2024, logic, 5, out ff, out lf, out ft, out lt);
            Assert.Equal(Days(firstFilter, lastFilter, firstTarget, lastTarget), new[] { ff, lf, ft, lt });
        }

        [Fact]
        public void FindDateRange_RejectsReversedRangesAndNegatives()
        {
            int a, b, c, d;
            // A range may cross a year boundary; distance 0 with Exact leaves the target at 1 Nov
            // 2023 to 29 Feb 2024.
            FindDateRange(DatePeriod.Month, 11, 2023, 2, 2024, SearchLogic.Exact, 0, out a, out b, out c, out d);
            Assert.Equal(new[] { D(2023, 11, 1), D(2024, 2, 29) }, new[] { c, d });
            Assert.Throws<Exception>(() => FindDateRange(DatePeriod.Month, 1, 2025, 2, 2024, SearchLogic.Exact, 0, out a, out b, out c, out d));
            Assert.Throws<Exception>(() => FindDateRange(DatePeriod.Month, 3, 2024, 2, 2024, SearchLogic.Exact, 0, out a, out b, out c, out d));
            // A negative distance and a negative period number are both rejected, even when the
            // range itself is valid.
            Assert.Throws<Exception>(() => FindDateRange(DatePeriod.Month, 1, 2024, 2, 2024, SearchLogic.Next, -1, out a, out b, out c, out d));
            Assert.Throws<Exception>(() => FindDateRange(DatePeriod.Month, -1, 2024, 2, 2024, SearchLogic.Next, 1, out a, out b, out c, out d));
        }

        // 3. Date filters on a table

        [Fact]
        public void FilterDates_KeepRowsOnAllowedDaysOfThePeriod()
        {
            MatrixTable t = Sample.Sales();   // 15 Jan 24, 10 Feb 24, 5 Mar 24, 30 Jun 25, 1 Jul 25
            // The days -1, 10 and 1 keep 10 Feb, 30 Jun 2025 (month end) and 1 Jul 2025 (month
            // start); 15 Jan and 5 Mar match none. Filtering keeps every column in its original
            // order and carries each kept row's key figures.
            MatrixTable m = MatrixTable.FilterDatesMonthly(t, "day", D(2024, 1, 1), D(2025, 12, 31), N(-1, 10, 1), null);
            Assert.Equal(Days("2024-02-10", "2025-06-30", "2025-07-01"), Column(m, "day"));
            Assert.Equal(new[] { "region", "product", "year", "day", "sales", "cost" }, m.ColumnNames.toArray);
            Assert.Equal(80.0, m.GetKeyFigValue("sales", 0));

            // 15 Jan is day 15 of Q1 and 30 Jun 2025 is Q2's last day; 1 Jul 2025 is a first day
            // but lies past the 30 Jun range end.
            MatrixTable q = MatrixTable.FilterDatesQuarterly(t, "day", D(2024, 1, 1), D(2025, 6, 30), N(-1, 15, 1), null);
            Assert.Equal(Days("2024-01-15", "2025-06-30"), Column(q, "day"));

            // 5 Mar 2024 is day 65 (31+29+5). In 2025, -185 counts back to day 181 (365 - 184),
            // which is 30 Jun.
            MatrixTable y = MatrixTable.FilterDatesYearly(t, "day", D(2024, 1, 1), D(2025, 6, 30), N(15, -185, 65, 182), null);
            Assert.Equal(Days("2024-01-15", "2024-03-05", "2025-06-30"), Column(y, "day"));   // 1 Jul 25 (day 182) lies after the range
        }

        [Fact]
        public void FilterDates_WeekDaysAndEmptyDayListsAndNoMatch()
        {
            MatrixTable t = Sample.Sales();   // Mon, Sat, Tue, Mon, Tue
            // A null day list with Monday allowed keeps only the two Monday rows.
            Assert.Equal(Days("2024-01-15", "2025-06-30"), Column(MatrixTable.FilterDatesMonthly(t, "day", D(2024, 1, 1), D(2025, 12, 31), null, N(1)), "day"));
            // An empty day list restricts no days, so the Saturday and Tuesday weekday filter
            // alone decides, and the 31 Dec 2024 range end drops 1 Jul 2025.
            Assert.Equal(Days("2024-02-10", "2024-03-05"), Column(MatrixTable.FilterDatesQuarterly(t, "day", D(2024, 1, 1), D(2024, 12, 31), N(), N(6, 2)), "day"));
            Assert.Equal(Days("2025-07-01"), Column(MatrixTable.FilterDatesYearly(t, "day", D(2024, 3, 6), D(2025, 12, 31), N(182, 15), N(2)), "day"));
            // No row falls on the 2nd of a month; filtering returns an empty table rather than
            // throwing.
            Assert.Equal(0, MatrixTable.FilterDatesMonthly(t, "day", D(2024, 1, 1), D(2025, 12, 31), N(2), null).RowCount);
        }

        [Fact]
        public void FilterDates_RejectEmptyTablesAndWrongFields()
        {
            MatrixTable t = Sample.Sales();
            var filters = new Func<MatrixTable, string, int, int, NumVector, MatrixTable>[] { (x, f, a, b, d) => MatrixTable.FilterDatesMonthly(x, f, a, b, d, null),
                (x, f, a, b, d) => MatrixTable.FilterDatesQuarterly(x, f, a, b, d, null), (x, f, a, b, d) => MatrixTable.FilterDatesYearly(x, f, a, b, d, null) };
            int[] caps = { 28, 90, 365 };
            for (int i = 0; i < 3; i++)
            {
                Assert.Throws<Exception>(() => filters[i](new MatrixTable(), "day", 0, 99999, null));   // no fields
                Assert.Throws<Exception>(() => filters[i](null, "day", 0, 99999, null));
                Assert.Throws<Exception>(() => filters[i](t, "nope", 0, 99999, null));
                // "year" exists in the sample table but is rejected as the date field.
                Assert.Throws<Exception>(() => filters[i](t, "year", 0, 99999, null));
                Assert.Throws<Exception>(() => filters[i](t, "", 0, 99999, null));
                Assert.Throws<Exception>(() => filters[i](t, "day", 99999, 0, null));
                Assert.Throws<Exception>(() => filters[i](t, "day", 0, 99999, N(0)));
                Assert.Throws<Exception>(() => filters[i](t, "day", 0, 99999, N(caps[i] + 1)));
            }
        }

        // 4. Date sampling on a table

        [Fact]
        public void SampleDatesMonthly_PairsEachSampleDateWithTheNearestDateOfEachGroup()
        {
            // Output columns are the group attributes, then the sample column, then the matched
            // date, then the key figures. Rows are ordered by group and then by sample date. For
            // north, 31 Jan takes 5 Feb (5 days) over 10 Jan (21 days). For south, 29 Feb takes 1
            // Mar (1 day) over 31 Jan (29 days).
            MatrixTable r = Monthly(SearchLogic.Nearest, 40);
            Assert.Equal(new[] { "region", "sample", "day", "sales" }, r.ColumnNames.toArray);
            Assert.Equal(new[] { "north", "north", "north", "south", "south", "south" }, r.GetColumnTextAttribute("region").toArray);
            Assert.Equal(Days("2024-01-31", "2024-02-29", "2024-03-31", "2024-01-31", "2024-02-29", "2024-03-31"), Column(r, "sample"));
            Assert.Equal(Days("2024-02-05", "2024-02-25", "2024-03-20", "2024-01-31", "2024-03-01", "2024-03-30"), Column(r, "day"));
            Assert.Equal(new[] { 2.0, 3.0, 4.0, 5.0, 6.0, 7.0 }, r.GetColumnKeyFigure("sales").toArray);
        }

        [Fact]
        public void SampleDatesQuarterlyAndYearly_UseDaysOfQuarterAndYear()
        {
            // N(-1, 31) gives 31 Jan (day 31 of Q1) and 31 Mar. Previous takes the latest date on
            // or before each sample: north gets 10 Jan and 20 Mar, south gets exact 31 Jan and 30
            // Mar.
            MatrixTable q = MatrixTable.SampleDatesQuarterly_A(Series(), "day", "sample", D(2024, 1, 1), D(2024, 3, 31), SearchLogic.Previous, 40, N(-1, 31), null);
            Assert.Equal(Days("2024-01-31", "2024-03-31", "2024-01-31", "2024-03-31"), Column(q, "sample"));
            Assert.Equal(Days("2024-01-10", "2024-03-20", "2024-01-31", "2024-03-30"), Column(q, "day"));
            Assert.Equal(new[] { 1.0, 4.0, 5.0, 7.0 }, q.GetColumnKeyFigure("sales").toArray);

            // Day 60 of 2024 is 29 Feb, a Thursday (4), so one sample date survives. Next within
            // 25 days reaches north's 20 Mar (20 days) and south's 1 Mar.
            MatrixTable y = MatrixTable.SampleDatesYearly_A(Series(), "day", "sample", D(2024, 1, 1), D(2024, 12, 31), SearchLogic.Next, 25, N(60), N(4));
            Assert.Equal(Days("2024-02-29", "2024-02-29"), Column(y, "sample"));
            Assert.Equal(Days("2024-03-20", "2024-03-01"), Column(y, "day"));
            Assert.Equal(new[] { "north", "south" }, y.GetColumnTextAttribute("region").toArray);
        }

        [Fact]
        public void SampleDates_SearchLogicPeriodConditionAndDistance()
        {
            // Previous: south has nothing in February, so 29 Feb takes 31 Jan.
            Assert.Equal(Days("2024-01-10", "2024-02-25", "2024-03-20", "2024-01-31", "2024-01-31", "2024-03-30"), Column(Monthly(SearchLogic.Previous, 40), "day"));
            // SameMonth: for 31 Jan the nearer 5 Feb gives way to 10 Jan in the same month; for 29 Feb south has no February day.
            Assert.Equal(Days("2024-01-10", "2024-01-31"), Column(Monthly(SearchLogic.Nearest, 40, PeriodCondition.SameMonth, 1), "day"));
            // 5 Feb lies in the same quarter as 31 Jan, so SameQuarter keeps the nearest match
            // that SameMonth refused.
            Assert.Equal(Days("2024-02-05", "2024-01-31"), Column(Monthly(SearchLogic.Nearest, 40, PeriodCondition.SameQuarter, 1), "day"));
            Assert.Throws<Exception>(() => Monthly(SearchLogic.Nearest, 40, PeriodCondition.SameMonth));
            // With Previous, south's 29 Feb falls back to 31 Jan, which breaks SameMonth. A sample
            // date without an allowed match throws rather than dropping the row.
            Assert.Throws<Exception>(() => Monthly(SearchLogic.Previous, 40, PeriodCondition.SameMonth));
            // January of the year before is not the same month.
            Func<PeriodCondition, MatrixTable> jan25 = c => MatrixTable.SampleDatesMonthly_A(Table("north", D(2024, 1, 20), 1.0, "south", D(2025, 1, 2), 2.0),
                "day", "sample", D(2025, 1, 1), D(2025, 1, 31), SearchLogic.Previous, 400, N(-1), null, c);
            Assert.Throws<Exception>(() => jan25(PeriodCondition.SameMonth));
            Assert.Equal(Days("2024-01-20", "2025-01-02"), Column(jan25(PeriodCondition.None), "day"));
            // Distance: 31 Jan -> 5 Feb (5) and 29 Feb -> 1 Mar (1) fit 5, 31 Mar -> 20 Mar (11) does not.
            Assert.Throws<Exception>(() => Monthly(SearchLogic.Nearest, 10));
            Assert.Equal(6, Monthly(SearchLogic.Nearest, 11).RowCount);
            Assert.Throws<Exception>(() => Monthly(SearchLogic.Next, 40));     // north has nothing after 20 Mar
            Assert.Throws<Exception>(() => Monthly(SearchLogic.Exact, 40));    // no north date is a month end
            // A negative distance is rejected outright.
            Assert.Throws<Exception>(() => Monthly(SearchLogic.Nearest, -1));
        }

        [Fact]
        public void SampleDates_TiesGoEarlierAndRowsMapBackInUnsortedInterleavedGroups()
        {
            // Sample day 12 lies 2 days from both 10 and 14 Jan; sample day 14 is an exact hit at north's first row.
            MatrixTable t = Table("north", D(2024, 1, 14), 1.0, "south", D(2024, 1, 13), 3.0, "north", D(2024, 1, 10), 2.0);
            // Sample dates come out ascending (12 then 14) even though the list gives 14 first.
            // Matched rows are found by group, not by row position, across the interleaved and
            // unsorted rows.
            MatrixTable r = MatrixTable.SampleDatesMonthly_A(t, "day", "sample", D(2024, 1, 1), D(2024, 1, 31), SearchLogic.Nearest, 5, N(14, 12), null);
            Assert.Equal(new[] { "north", "north", "south", "south" }, r.GetColumnTextAttribute("region").toArray);
            Assert.Equal(Days("2024-01-12", "2024-01-14", "2024-01-12", "2024-01-14"), Column(r, "sample"));
            // North's tie at 12 Jan takes the earlier 10 Jan (sales 2). South's single row matches
            // both sample dates, so one source row can appear several times.
            Assert.Equal(Days("2024-01-10", "2024-01-14", "2024-01-13", "2024-01-13"), Column(r, "day"));
            Assert.Equal(new[] { 2.0, 1.0, 3.0, 3.0 }, r.GetColumnKeyFigure("sales").toArray);
        }

        [Fact]
        public void SampleDates_RejectEmptyTablesAndWrongFields()
        {
            MatrixTable t = Series();
            var samplers = new Func<MatrixTable, string, string, NumVector, MatrixTable>[] {
                (x, f, g, w) => MatrixTable.SampleDatesMonthly_A(x, f, g, D(2024, 1, 1), D(2024, 3, 31), SearchLogic.Nearest, 40, N(-1), w),
                (x, f, g, w) => MatrixTable.SampleDatesQuarterly_A(x, f, g, D(2024, 1, 1), D(2024, 3, 31), SearchLogic.Nearest, 40, N(-1), w),
                (x, f, g, w) => MatrixTable.SampleDatesYearly_A(x, f, g, D(2024, 1, 1), D(2024, 12, 31), SearchLogic.Nearest, 40, N(91), w) };
            // The resulting table has no attribute besides the date, leaving no group field; every
            // sampler rejects it.
            MatrixTable oneAttribute = t.SelectColumns(TextVector.CreateVectorWithElements("day", "sales"));
            foreach (var f in samplers)
            {
                Assert.Throws<Exception>(() => f(new MatrixTable(), "day", "s", null));
                Assert.Throws<Exception>(() => f(null, "day", "s", null));
                Assert.Throws<Exception>(() => f(t, "nope", "s", null));
                Assert.Throws<Exception>(() => f(t, "region", "s", null));   // not a date
                Assert.Throws<Exception>(() => f(t, "day", "sales", null));  // target exists
                Assert.Throws<Exception>(() => f(t, "day", "", null));
                // The month ends (Wed, Thu, Sun), the Q1 end (31 Mar, Sunday) and day 91 of 2024
                // (31 Mar) include no Saturday. An empty sample set throws here, whereas filtering
                // returns an empty table.
                Assert.Throws<Exception>(() => f(t, "day", "s", N(6)));      // no sample day is a Saturday
                Assert.Throws<Exception>(() => f(oneAttribute, "day", "s", null));
            }
        }
    }
}
