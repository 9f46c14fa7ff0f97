/*
 * Converts between DateTime values and integer day numbers counted from 1899-12-30. On those
 * numbers it finds calendar positions (weekday, day of month, quarter, half-year, year) and period
 * ends. The search routines look up a target day in a vector of day numbers by exact, previous,
 * next or nearest match, optionally limited to the same month, quarter, half-year or year and to a
 * maximum distance; the multi-day search sorts once and reuses the single search. The generators
 * walk a day range or a run of whole periods and emit days chosen by position in the period
 * (counted from the start when positive, from the end when negative) and by weekday, while the
 * filters return positions in an existing vector that pass the same tests. ComputeDateRange turns
 * period numbers, a search logic and a distance into a target span and a wider span where
 * candidates may lie.
 */
using System;
using System.Collections.Generic;
namespace SyleNor
{
	public sealed class DateFunctions
	{
		
		/// <summary>
		/// Whole days of d1 minus d2. TimeSpan.Days truncates toward zero, so a gap of 1 day 23
		/// hours gives 1, and a time of day on either argument can shift the result by one.
		/// </summary>
		public static int DateDifferenceInDays(DateTime d1, DateTime d2)
		{
			return (d1 - d2).Days;
		}
		
		/// <summary>
		/// The text follows the current thread culture's short date pattern, so it can differ
		/// between machines.
		/// </summary>
		public static string DateToString(DateTime d)
		{
			return d.ToShortDateString();
		}
		
		/// <summary>
		/// Used to name a failed day in the messages of FindDatesInVector.
		/// </summary>
		public static string NumberToDateString(int DateNum)
		{
			return DateFunctions.DateToString(DateFunctions.NumberToDate(DateNum));
		}
		
		/// <summary>
		/// Any time of day on d is kept; a negative count moves backwards.
		/// </summary>
		public static DateTime DateAddDays(DateTime d, int days)
		{
			return d + TimeSpan.FromDays(days);
		}
		
		/// <summary>
		/// Day 0 is 1899-12-30, so 1899-12-31 is 1 and 1900-01-01 is 2, and earlier dates give
		/// negative numbers. Every int day number in this class uses this scale, and NumberToDate
		/// maps it back to the date at midnight.
		/// </summary>
		public static int DateToNumber(DateTime d)
		{
			DateTime dayZero = new DateTime(1899, 12, 30);
			return DateFunctions.DateDifferenceInDays(d, dayZero);
		}
		
		/// <summary>
		/// Arguments run day, month, year; an invalid combination such as 31, 2, 2024 makes the
		/// DateTime constructor throw ArgumentOutOfRangeException.
		/// </summary>
		public static int DayToNumber(int nDay, int nMonth, int nYear)
		{
			DateTime d = new DateTime(nYear, nMonth, nDay);
			return DateFunctions.DateToNumber(d);
		}
		
		/// <summary>
		/// Inverse of DateToNumber: 2 gives 1900-01-01 at midnight. A number whose date falls
		/// outside DateTime's range throws from the addition.
		/// </summary>
		public static DateTime NumberToDate(int DateNum)
		{
			DateTime dayZero = new DateTime(1899, 12, 30);
			return dayZero + TimeSpan.FromDays(DateNum);
		}
		
		public static int Month(int DateNum)
		{
			return DateFunctions.NumberToDate(DateNum).Month;
		}
		
		/// <summary>
		/// Quarter 1 to 4 from the month: May is 5 / 3.0 = 1.67, rounded up to 2.
		/// </summary>
		public static int Quarter(int DateNum)
		{
			return (int)Math.Ceiling(DateFunctions.NumberToDate(DateNum).Month / 3.0);
		}
		
		/// <summary>
		/// Half 1 for January to June, 2 for July to December: July is 7 / 6.0 = 1.17, rounded up
		/// to 2.
		/// </summary>
		public static int HalfYear(int DateNum)
		{
			return (int)Math.Ceiling(DateFunctions.NumberToDate(DateNum).Month / 6.0);
		}
		
		public static int Year(int DateNum)
		{
			return DateFunctions.NumberToDate(DateNum).Year;
		}
		
		/// <summary>
		/// DateTime.AddMonths clamps to the last valid day, so 2024-01-31 plus one month lands on
		/// 2024-02-29, and one month back from there gives 2024-01-29, not the 31st.
		/// </summary>
		public static int AddMonthsToDay(int DateNum, int Months)
		{
			return DateFunctions.DateToNumber(DateFunctions.NumberToDate(DateNum).AddMonths(Months));
		}
		
		public static int AddQuartersToDay(int DateNum, int Quarters)
		{
			return DateFunctions.DateToNumber(DateFunctions.NumberToDate(DateNum).AddMonths(Quarters * 3));
		}
		
		public static int AddHalfYearsToDay(int DateNum, int HalfYears)
		{
			return DateFunctions.DateToNumber(DateFunctions.NumberToDate(DateNum).AddMonths(HalfYears * 6));
		}
		
		/// <summary>
		/// Done as 12 months, so 2024-02-29 plus one year clamps to 2025-02-28.
		/// </summary>
		public static int AddYearsToDay(int DateNum, int Years)
		{
			return DateFunctions.DateToNumber(DateFunctions.NumberToDate(DateNum).AddMonths(Years * 12));
		}
		
		/// <summary>
		/// Day adds the count straight to the number; Month, Quarter, HalfYear and Year go through
		/// AddMonths with its end-of-month clamping. Any other period value, such as OnlyOnce,
		/// matches no branch and returns 0.
		/// </summary>
		public static int AddPeriodsToDay(int DateNum, int NumPeriods, DatePeriod Period)
		{
			int result = 0;
			if (Period != DatePeriod.Day)
			{
				switch (Period)
				{
				case DatePeriod.Month:
					result = DateFunctions.AddMonthsToDay(DateNum, NumPeriods);
					break;
				case DatePeriod.Quarter:
					result = DateFunctions.AddQuartersToDay(DateNum, NumPeriods);
					break;
				case DatePeriod.HalfYear:
					result = DateFunctions.AddHalfYearsToDay(DateNum, NumPeriods);
					break;
				case DatePeriod.Year:
					result = DateFunctions.AddYearsToDay(DateNum, NumPeriods);
					break;
				}
			}
			else
			{
				result = DateNum + NumPeriods;
			}
			return result;
		}
		
		/// <summary>
		/// Takes the first of the month, moves one month on and steps back one day: Month 2, Year
		/// 2024 gives 2024-03-01 minus 1, the number of 2024-02-29, and December rolls into January
		/// of the next year. A month outside 1 to 12 fails in the DateTime constructor and is
		/// rethrown with the routine name in the message.
		/// </summary>
		public static int LastDayOfMonth(int Month, int Year)
		{
			int result;
			try
			{
				result = DateFunctions.DateToNumber(new DateTime(Year, Month, 1).AddMonths(1)) - 1;
			}
			catch (Exception ex)
			{
				throw new Exception("LastDayOfMonth: " + ex.Message);
			}
			return result;
		}
		
		/// <summary>
		/// Quarter * 3 is the quarter's last month, so quarter 2 uses June: 1 June plus one month
		/// is 1 July, minus one day gives 30 June. A quarter outside 1 to 4 gives an invalid month
		/// and throws.
		/// </summary>
		public static int LastDayOfQuarter(int Quarter, int Year)
		{
			int result;
			try
			{
				result = DateFunctions.DateToNumber(new DateTime(Year, Quarter * 3, 1).AddMonths(1)) - 1;
			}
			catch (Exception ex)
			{
				throw new Exception("LastDayOfQuarter: " + ex.Message);
			}
			return result;
		}
		
		/// <summary>
		/// Half-year 1 ends on 30 June and half-year 2 on 31 December, through month HalfYear * 6.
		/// </summary>
		public static int LastDayOfHalfYear(int HalfYear, int Year)
		{
			int result;
			try
			{
				result = DateFunctions.DateToNumber(new DateTime(Year, HalfYear * 6, 1).AddMonths(1)) - 1;
			}
			catch (Exception ex)
			{
				throw new Exception("LastDayOfHalfyear: " + ex.Message);
			}
			return result;
		}
		
		/// <summary>
		/// Always 31 December of Year, reached as 1 December plus one month minus one day.
		/// </summary>
		public static int LastDayOfYear(int Year)
		{
			int result;
			try
			{
				result = DateFunctions.DateToNumber(new DateTime(Year, 12, 1).AddMonths(1)) - 1;
			}
			catch (Exception ex)
			{
				throw new Exception("LastDayOfYear: " + ex.Message);
			}
			return result;
		}
		
		/// <summary>
		/// Maps DayOfWeek, where Sunday is 0, to Monday = 1 through Sunday = 7. The weekday lists
		/// in the generators and filters are compared against these numbers.
		/// </summary>
		public static int WeekDay(int DateNum)
		{
			DayOfWeek dayOfWeek = DateFunctions.NumberToDate(DateNum).DayOfWeek;
			int result = 0;
			switch (dayOfWeek)
			{
			case DayOfWeek.Sunday:
				result = 7;
				break;
			case DayOfWeek.Monday:
				result = 1;
				break;
			case DayOfWeek.Tuesday:
				result = 2;
				break;
			case DayOfWeek.Wednesday:
				result = 3;
				break;
			case DayOfWeek.Thursday:
				result = 4;
				break;
			case DayOfWeek.Friday:
				result = 5;
				break;
			case DayOfWeek.Saturday:
				result = 6;
				break;
			}
			return result;
		}
		
		public static int DayOfMonth(int DateNum)
		{
			return DateFunctions.NumberToDate(DateNum).Day;
		}
		
		/// <summary>
		/// In the first quarter this is the day of the year. Later quarters count from the last day
		/// of the quarter before: for 5 May the month gives quarter 2, the previous quarter ends 31
		/// March, and 5 May minus 31 March is 35 (30 April days plus 5).
		/// </summary>
		public static int DayOfQuarter(int DateNum)
		{
			if (DateFunctions.Month(DateNum) <= 3)
			{
				return DateNum - DateFunctions.DayToNumber(1, 1, DateFunctions.Year(DateNum)) + 1;
			}
			return DateNum - DateFunctions.LastDayOfQuarter((int)Math.Ceiling(DateFunctions.Month(DateNum) / 3.0) - 1, DateFunctions.Year(DateNum));
		}
		
		/// <summary>
		/// First-half days equal the day of the year; second-half days count from 30 June, so 1
		/// July is 1 and 31 December is 184.
		/// </summary>
		public static int DayOfHalfYear(int DateNum)
		{
			if (DateFunctions.Month(DateNum) <= 6)
			{
				return DateNum - DateFunctions.DayToNumber(1, 1, DateFunctions.Year(DateNum)) + 1;
			}
			return DateNum - DateFunctions.DayToNumber(30, 6, DateFunctions.Year(DateNum));
		}
		
		public static int DayOfYear(int DateNum)
		{
			return DateFunctions.NumberToDate(DateNum).DayOfYear;
		}
		
		/// <summary>
		/// Quarter and half-year are compared together with the year, so Q1 2023 and Q1 2024
		/// differ. None accepts any pair, and any other enum value returns false.
		/// </summary>
		private static bool SameLevelOfPeriod(int iDate1, int iDate2, PeriodCondition sSameLevel)
		{
			switch (sSameLevel)
			{
			case PeriodCondition.SameMonth:
				return DateFunctions.Year(iDate1) == DateFunctions.Year(iDate2) && DateFunctions.Month(iDate1) == DateFunctions.Month(iDate2);
			case PeriodCondition.SameQuarter:
				return DateFunctions.Year(iDate1) == DateFunctions.Year(iDate2) && DateFunctions.Quarter(iDate1) == DateFunctions.Quarter(iDate2);
			case PeriodCondition.SameHalfYear:
				return DateFunctions.Year(iDate1) == DateFunctions.Year(iDate2) && DateFunctions.HalfYear(iDate1) == DateFunctions.HalfYear(iDate2);
			case PeriodCondition.SameYear:
				return DateFunctions.Year(iDate1) == DateFunctions.Year(iDate2);
			case PeriodCondition.None:
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// An exact hit succeeds at once and ignores sSameLevel and tolerance. Otherwise Logic
		/// picks a candidate from an ascending copy, and that candidate must then lie in the same
		/// period as SearchDay and at most tolerance days away. FoundDayIndex refers to Set itself;
		/// SetWasSorted = true means Set must already be ascending, since it is then scanned as
		/// given. Apart from bad input, which throws, a miss is reported through Successful and
		/// strMsg.
		/// </summary>
		internal static void FindDateInVector(NumVector Set, int SearchDay, SearchLogic Logic, PeriodCondition sSameLevel, int tolerance, out int FoundDay, out int FoundDayIndex, out bool Successful, out string strMsg, bool SetWasSorted = false)
		{
			try
			{
				// Both scans below read sortedSet[0] and sortedSet[count - 1], so at least one
				// element is required.
				if (Set == null || Set.IsEmpty)
				{
					throw new Exception("FindSearchDay: Set is empty");
				}
				if (!NumVector.IsUnique(Set))
				{
					throw new Exception("FindSearchDay: Set not unique");
				}
				// Defaults for an early miss: day 0, index 0, Successful false and an empty
				// message.
				FoundDay = 0;
				FoundDayIndex = 0;
				Successful = false;
				strMsg = "";
				bool found;
				// The exact lookup runs first for every Logic, so a day present in Set is returned
				// even with Previous or Next.
				int exactIndex = Vector<int>.FindElementInSet<int>(SearchDay, Set, out found);
				if (found)
				{
					Successful = true;
					FoundDay = SearchDay;
					FoundDayIndex = exactIndex;
				}
				else
				{
					NumVector sortedSet;
					NumVector originalIndex;
					if (SetWasSorted)
					{
						sortedSet = Set;
						originalIndex = NumVector.CreateSequenceVector(0, 1, Set.nLength);
					}
					else
					{
						// Sort1 returns an ascending copy. In originalIndex it also returns the
						// original index of each sorted position, so originalIndex[pos] turns a sorted
						// position back into an index into Set.
						sortedSet = NumVector.Sort1(Set, out originalIndex);
					}
					int pos = 0;
					int count = sortedSet.nLength;
					int nearer;
					int farther;
					switch (Logic)
					{
					// Reaching this point means the exact lookup above already missed.
					case SearchLogic.Exact:
						strMsg = "Datum nicht gefunden";
						Successful = false;
						return;
					// With nothing at or before SearchDay there is no candidate, and strMsg stays
					// empty. Otherwise the scan runs down from the end to the largest day below
					// SearchDay: for {5, 10, 20} and 12 it stops on 10.
					case SearchLogic.Previous:
						if (sortedSet[0] > SearchDay)
						{
							Successful = false;
							return;
						}
						pos = count - 1;
						while (sortedSet[pos] > SearchDay && pos > 0)
						{
							pos--;
						}
						break;
					// Mirrors Previous: the scan climbs to the first day above SearchDay, so {5,
					// 10, 20} and 12 give 20. A SearchDay past the last element fails with an
					// empty strMsg.
					case SearchLogic.Next:
						if (SearchDay > sortedSet[count - 1])
						{
							Successful = false;
							return;
						}
						pos = 0;
						while (sortedSet[pos] < SearchDay && pos < count - 1)
						{
							pos++;
						}
						break;
					// Outside the vector's span the nearest day is the end on that side; only the
					// period and tolerance checks below can still reject it.
					case SearchLogic.Nearest:
						if (sortedSet[0] > SearchDay)
						{
							pos = 0;
							break;
						}
						if (SearchDay > sortedSet[count - 1])
						{
							pos = count - 1;
							break;
						}
						pos = count - 1;
						// The day was not found exactly and lies above sortedSet[0], so this stops on
						// the largest element below it.
						while (sortedSet[pos] > SearchDay && pos > 0)
						{
							pos--;
						}
						// Ties go to the earlier date. With candidates 10 and 14 and a search day
						// of 12, both are 2 away and 10 wins. pos + 1 is always valid here because
						// the search day lies strictly between the first and last element.
						if (SearchDay - sortedSet[pos] <= sortedSet[pos + 1] - SearchDay)
						{
							nearer = pos;
							farther = pos + 1;
						}
						else
						{
							nearer = pos + 1;
							farther = pos;
						}
						// The farther candidate wins only when it passes the period check and the
						// nearer one fails it. With SameMonth and SearchDay 1 February, 31 January
						// (1 day away) loses to 3 February (2 days away).
						if (!DateFunctions.SameLevelOfPeriod(sortedSet[nearer], SearchDay, sSameLevel) && DateFunctions.SameLevelOfPeriod(sortedSet[farther], SearchDay, sSameLevel))
						{
							pos = farther;
						}
						else
						{
							pos = nearer;
						}
						break;
					}
					// These are set before the checks below, so a rejected candidate is still
					// reported alongside Successful = false.
					FoundDay = sortedSet[pos];
					FoundDayIndex = originalIndex[pos];
					if (Logic != SearchLogic.Exact && !DateFunctions.SameLevelOfPeriod(FoundDay, SearchDay, sSameLevel))
					{
						Successful = false;
						strMsg = "Gefundener Tag liegt nicht auf gleicher Perioden-Ebene.";
						return;
					}
					// tolerance is the largest allowed gap in days. With 0 only exact hits, which
					// returned earlier, can succeed.
					if (Logic != SearchLogic.Exact && Math.Abs(FoundDay - SearchDay) > tolerance)
					{
						Successful = false;
						strMsg = "Gefundener Tag hat zu großen Abstand vom gesuchten Tag!";
						return;
					}
					Successful = true;
				}
			}
			catch (Exception ex)
			{
				// Validation and library errors surface as a plain Exception with this prefix
				// added to the message text.
				throw new Exception("FindSearchDay: " + ex.Message);
			}
		}
		
		/// <summary>
		/// Runs FindDateInVector for each entry of Days against one ascending copy of Set.
		/// FoundDays and FoundDayIndex hold one slot per entry of Days, in the same order. A failed
		/// entry gets index -1, while its FoundDays slot keeps whatever the single search reported.
		/// Successful stays true only if every day was found, and strMsg gathers one line per
		/// failure.
		/// </summary>
		internal static void FindDatesInVector(NumVector Set, NumVector Days, SearchLogic Logic, PeriodCondition sSameLevel, int tolerance, out NumVector FoundDays, out NumVector FoundDayIndex, out bool Successful, out string strMsg)
		{
			try
			{
				if (Set == null || Set.IsEmpty)
				{
					throw new Exception("FindSearchDayMulti: Set is empty");
				}
				if (!NumVector.IsUnique(Set))
				{
					throw new Exception("FindSearchDayMulti: Set not unique");
				}
				if (Days == null || Days.IsEmpty)
				{
					throw new Exception("FindSearchDayMulti: Days is empty");
				}
				// A negative tolerance is refused here before any search runs.
				if (tolerance < 0)
				{
					throw new Exception("FindSearchDayMulti: Negative tolerance");
				}
				// Both result vectors are sized to Days up front and filled slot by slot in the
				// loop.
				FoundDays = new NumVector(Days.nLength);
				FoundDayIndex = new NumVector(Days.nLength);
				strMsg = "";
				Successful = true;
				NumVector sortedSet;
				NumVector originalIndex;
				// Sorting once and passing SetWasSorted avoids one sort per searched day.
				// originalIndex maps the sorted position returned in sortedIndex back to an index into Set.
				sortedSet = NumVector.Sort1(Set, out originalIndex);
				for (int i = 0; i < Days.nLength; i++)
				{
					int day = Days[i];
					int foundDay;
					int sortedIndex;
					bool found;
					string message;
					// FindDateInVector repeats its empty and uniqueness checks on every call. With
					// true it returns positions in sortedSet.
					DateFunctions.FindDateInVector(sortedSet, day, Logic, sSameLevel, tolerance, out foundDay, out sortedIndex, out found, out message, true);
					if (found)
					{
						FoundDays[i] = foundDay;
						FoundDayIndex[i] = originalIndex[sortedIndex];
					}
					else
					{
						FoundDays[i] = foundDay;
						FoundDayIndex[i] = -1;
						Successful = false;
						// Each line holds the formatted date, a comma and the single search's
						// reason, ended by CR LF. A Previous or Next miss outside the vector adds
						// an empty reason.
						strMsg = strMsg + "Wert " + DateFunctions.NumberToDateString(day) + ", " + message + "\r\n";
					}
				}
			}
			catch (Exception ex)
			{
				throw new Exception("lib_GetDates.FindSelectDayMulti: " + ex.Message);
			}
		}
		
		/// <summary>
		/// Builds sample days for a run of whole periods, from period StartPeriodNo of StartYear to
		/// period EndPeriodNo of EndYear. Each period yields one day per Interval value, counted
		/// from the period's first day when positive and back from its last day when negative.
		/// Periods receives these days in period order, keeps only the weekdays in Weekdays (1 =
		/// Monday to 7 = Sunday) when that list is not empty, and FirstDays and LastDays receive
		/// the bounds of every period walked.
		/// </summary>
		internal static void BuildPeriodSampleDates(int StartPeriodNo, int StartYear, int EndPeriodNo, int EndYear, DatePeriod RecurringPeriod, NumVector Interval, NumVector Weekdays, out NumVector Periods, out NumVector FirstDays, out NumVector LastDays)
		{
			try
			{
				int firstDay = 0;
				int lastDay = 0;
				// Only OnlyOnce may come without an Interval. Null lists are then replaced by
				// empty vectors, so later code tests IsEmpty without null checks.
				if (RecurringPeriod != DatePeriod.OnlyOnce && (Interval == null || Interval.IsEmpty))
				{
					throw new Exception("Bei Perioden-Typ <> OnlyOnce muß ein nicht-leerer Intervall-Vektor angegeben werden!");
				}
				if (Interval == null || Interval.IsEmpty)
				{
					Interval = new NumVector();
				}
				else
				{
					Interval = NumVector.Unique(Interval);
				}
				if (Weekdays == null || Weekdays.IsEmpty)
				{
					Weekdays = new NumVector();
				}
				else
				{
					Weekdays = NumVector.Unique(Weekdays);
				}
				switch (RecurringPeriod)
				{
				// For Day the period numbers are days of the year: StartPeriodNo 32 in 2024 gives
				// 1 February. The other branches start on the first day of the start period and
				// end on the last day of the end period, so quarter 3 starts in month (3 - 1) * 3
				// + 1 = 7.
				case DatePeriod.Day:
					firstDay = DateFunctions.DayToNumber(1, 1, StartYear) + StartPeriodNo - 1;
					lastDay = DateFunctions.DayToNumber(1, 1, EndYear) + EndPeriodNo - 1;
					break;
				case DatePeriod.Month:
					firstDay = DateFunctions.DayToNumber(1, StartPeriodNo, StartYear);
					lastDay = DateFunctions.LastDayOfMonth(EndPeriodNo, EndYear);
					break;
				case DatePeriod.Quarter:
					firstDay = DateFunctions.DayToNumber(1, (StartPeriodNo - 1) * 3 + 1, StartYear);
					lastDay = DateFunctions.LastDayOfQuarter(EndPeriodNo, EndYear);
					break;
				case DatePeriod.HalfYear:
					firstDay = DateFunctions.DayToNumber(1, (StartPeriodNo - 1) * 6 + 1, StartYear);
					lastDay = DateFunctions.LastDayOfHalfYear(EndPeriodNo, EndYear);
					break;
				case DatePeriod.Year:
					firstDay = DateFunctions.DayToNumber(1, 1, StartYear);
					lastDay = DateFunctions.LastDayOfYear(EndYear);
					break;
				}
				if (firstDay > lastDay)
				{
					throw new Exception("Anfangstermin liegt hinter Endtermin!");
				}
				List<int> sampleDays = new List<int>();
				List<int> periodFirstDays = new List<int>();
				List<int> periodLastDays = new List<int>();
				// The sample is a sequence that starts at firstDay with step 1 and has lastDay -
				// firstDay + 1 entries. The period loop below does not run for OnlyOnce, so
				// FirstDays and LastDays stay empty.
				if (RecurringPeriod == DatePeriod.OnlyOnce)
				{
					sampleDays = new List<int>(NumVector.CreateSequenceVector(firstDay, 1, lastDay - firstDay + 1).toArray);
				}
				int periodStart = firstDay;
				// periodEnd is the last day of the current period. The loop emits only periods that end
				// on or before lastDay.
				int periodEnd = DateFunctions.AddPeriodsToDay(firstDay, 1, RecurringPeriod) - 1;
				// Largest allowed absolute Interval value for each period type. OnlyOnce has no
				// entry, and the loop below never runs for it.
				Dictionary<DatePeriod, int> maxInterval = new Dictionary<DatePeriod, int>();
				maxInterval.Add(DatePeriod.Day, 1);
				maxInterval.Add(DatePeriod.Month, 28);
				maxInterval.Add(DatePeriod.Quarter, 90);
				maxInterval.Add(DatePeriod.HalfYear, 180);
				maxInterval.Add(DatePeriod.Year, 365);
				// Periods advance in whole calendar units from firstDay, which is always a period
				// start, so with Month each start is the 1st and AddMonths never clamps. lastDay
				// is itself a period end, so the walk covers every period up to it.
				while (RecurringPeriod != DatePeriod.OnlyOnce && periodEnd <= lastDay)
				{
					periodFirstDays.Add(periodStart);
					periodLastDays.Add(periodEnd);
					for (int i = 0; i < Interval.nLength; i++)
					{
						if (Interval[i] == 0)
						{
							// The Interval values are checked inside the loop, so an invalid value
							// throws only when at least one period is walked.
							throw new Exception("DateFunctions.GenerateSampleDates: Interval enthält die Zahl 0!");
						}
						// The caps per period are 1, 28, 90, 180 and 365 days, so every value exists
						// in every period.
						if (Math.Abs(Interval[i]) > maxInterval[RecurringPeriod])
						{
							throw new Exception(string.Concat(new object[]
							{
								"lib_GetDates.GenerateSampleDates: Ungültiger Intervall-Wert! Bei Perioden-Typ ",
								RecurringPeriod.ToString(),
								" darf der Betrag des Intervall-Wertes nicht ",
								maxInterval[RecurringPeriod],
								" überschreiten!"
							}));
						}
						// In February 2024 (days 1 to 29), 1 gives 1 February, -1 gives 29
						// February and -3 gives 27 February.
						if (Interval[i] > 0)
						{
							sampleDays.Add(periodStart + Interval[i] - 1);
						}
						else
						{
							sampleDays.Add(periodEnd + Interval[i] + 1);
						}
					}
					// The next period starts the day after this one ends.
					periodStart = periodEnd + 1;
					periodEnd = DateFunctions.AddPeriodsToDay(periodStart, 1, RecurringPeriod) - 1;
				}
				// These bounds cover every walked period and do not depend on the weekday filter.
				FirstDays = new NumVector(periodFirstDays.ToArray());
				LastDays = new NumVector(periodLastDays.ToArray());
				List<int> selectedDays = new List<int>();
				// An empty Weekdays list keeps every sample day; otherwise a day stays only if its
				// WeekDay number is in the list.
				if (Weekdays.IsEmpty)
				{
					selectedDays = sampleDays;
				}
				else
				{
					for (int i = 0; i < sampleDays.Count; i++)
					{
						if (NumVector.IfValueFoundInSet(DateFunctions.WeekDay(sampleDays[i]), Weekdays, 0))
						{
							selectedDays.Add(sampleDays[i]);
						}
					}
				}
				if (selectedDays.Count > 0)
				{
					Periods = new NumVector(selectedDays.ToArray());
				}
				else
				{
					Periods = new NumVector();
				}
			}
			catch (Exception ex)
			{
				throw new Exception("DateFunctions.GenerateSampleDates: " + ex.Message);
			}
		}
		
		/// <summary>
		/// Walks every day from FirstDayOfRange to LastDayOfRange inclusive. It keeps, in ascending
		/// order, the days whose day of month matches AllowMonthDays and whose weekday matches
		/// AllowWeekDays, and an empty or null list sets no limit. A positive k matches the k-th of
		/// the month and a negative -k the k-th day from the month's end: -1 is the last day, and
		/// -2 in February 2023 is 27 February.
		/// </summary>
		internal static void SelectMonthlyDays(int FirstDayOfRange, int LastDayOfRange, NumVector AllowMonthDays, NumVector AllowWeekDays, out NumVector SampleDates)
		{
			try
			{
				if (FirstDayOfRange > LastDayOfRange)
				{
					throw new Exception("DateFunctions.GenerateMonthlySampleDates: Erster Tag liegt hinter letztem Tag!");
				}
				if (AllowMonthDays == null || AllowMonthDays.IsEmpty)
				{
					AllowMonthDays = new NumVector();
				}
				else
				{
					AllowMonthDays = NumVector.Unique(AllowMonthDays);
				}
				if (AllowWeekDays == null || AllowWeekDays.IsEmpty)
				{
					AllowWeekDays = new NumVector();
				}
				else
				{
					AllowWeekDays = NumVector.Unique(AllowWeekDays);
				}
				List<int> days = new List<int>();
				int day = FirstDayOfRange;
				while (day <= LastDayOfRange)
				{
					bool dayMatches = false;
					bool weekdayMatches = false;
					if (AllowMonthDays.IsEmpty)
					{
						dayMatches = true;
					}
					else
					{
						for (int i = 0; i < AllowMonthDays.nLength; i++)
						{
							// Values are checked as the loop reaches them, for each day. The cap
							// of 28 keeps every value present in every month, February included.
							if (AllowMonthDays[i] == 0)
							{
								throw new Exception("lib_GetDates.GenerateMonthlySampleDates: AllowMonthDays enthält die Zahl 0!");
							}
							if (Math.Abs(AllowMonthDays[i]) > 28)
							{
								throw new Exception("DateFunctions.GenerateMonthlySampleDates: Ungültige AllowMonthDays-Liste! Der Betrag des Einzelwertes darf 28 nicht überschreiten!");
							}
							if (AllowMonthDays[i] > 0 && DateFunctions.DayOfMonth(day) == AllowMonthDays[i])
							{
								dayMatches = true;
								break;
							}
							// last + k + 1 turns -1 into the last day itself. LastDayOfMonth is
							// computed again for each day and each negative value.
							if (AllowMonthDays[i] < 0 && day == DateFunctions.LastDayOfMonth(DateFunctions.Month(day), DateFunctions.Year(day)) + AllowMonthDays[i] + 1)
							{
								dayMatches = true;
								break;
							}
						}
					}
					// The weekday test runs only after the day-of-month test has passed.
					if (dayMatches)
					{
						if (AllowWeekDays.IsEmpty)
						{
							weekdayMatches = true;
						}
						else if (NumVector.IfValueFoundInSet(DateFunctions.WeekDay(day), AllowWeekDays, 0))
						{
							weekdayMatches = true;
						}
						if (dayMatches)
						{
							if (weekdayMatches)
							{
								days.Add(day);
							}
						}
					}
					day++;
				}
				if (days.Count > 0)
				{
					SampleDates = new NumVector(days.ToArray());
				}
				else
				{
					SampleDates = new NumVector();
				}
			}
			catch (Exception ex)
			{
				throw new Exception("DateFunctions.GenerateMonthlySampleDates: " + ex.Message);
			}
		}
		
		/// <summary>
		/// Public name for SelectMonthlyDays; exceptions carry the GenerateMonthlySampleDates
		/// prefix set there.
		/// </summary>
		public static void GenerateMonthlySampleDates(int FirstDayOfRange, int LastDayOfRange, NumVector AllowMonthDays, NumVector AllowWeekDays, out NumVector SampleDates)
		{
			DateFunctions.SelectMonthlyDays(FirstDayOfRange, LastDayOfRange, AllowMonthDays, AllowWeekDays, out SampleDates);
		}
		
		/// <summary>
		/// Same day-by-day walk as SelectMonthlyDays, with positions counted in the calendar
		/// quarter. A positive k matches DayOfQuarter, and -k matches the k-th day back from the
		/// quarter's end, so -1 matches 31 March, 30 June, 30 September and 31 December. The cap of
		/// 90 is the length of the first quarter in a common year, the shortest quarter.
		/// </summary>
		internal static void SelectQuarterlyDays(int FirstDayOfRange, int LastDayOfRange, NumVector AllowQuarterDays, NumVector AllowWeekDays, out NumVector SampleDates)
		{
			try
			{
				if (FirstDayOfRange > LastDayOfRange)
				{
					throw new Exception("DateFunctions.GenerateQuarterlySampleDates: Erster Tag liegt hinter letztem Tag!");
				}
				if (AllowQuarterDays == null || AllowQuarterDays.IsEmpty)
				{
					AllowQuarterDays = new NumVector();
				}
				else
				{
					AllowQuarterDays = NumVector.Unique(AllowQuarterDays);
				}
				if (AllowWeekDays == null || AllowWeekDays.IsEmpty)
				{
					AllowWeekDays = new NumVector();
				}
				else
				{
					AllowWeekDays = NumVector.Unique(AllowWeekDays);
				}
				List<int> days = new List<int>();
				int day = FirstDayOfRange;
				while (day <= LastDayOfRange)
				{
					bool dayMatches = false;
					bool weekdayMatches = false;
					if (AllowQuarterDays.IsEmpty)
					{
						dayMatches = true;
					}
					else
					{
						for (int i = 0; i < AllowQuarterDays.nLength; i++)
						{
							if (AllowQuarterDays[i] == 0)
							{
								throw new Exception("lib_GetDates.GenerateQuarterlySampleDates: AllowQuarterDays enthält die Zahl 0!");
							}
							if (Math.Abs(AllowQuarterDays[i]) > 90)
							{
								throw new Exception("DateFunctions.GenerateQuarterlySampleDates: Ungültige AllowQuarterDays-Liste! Der Betrag des Einzelwertes darf 90 nicht überschreiten!");
							}
							if (AllowQuarterDays[i] > 0 && DateFunctions.DayOfQuarter(day) == AllowQuarterDays[i])
							{
								dayMatches = true;
								break;
							}
							// Quarter(day) gives 1 to 4, which LastDayOfQuarter turns into that
							// quarter's last day number.
							if (AllowQuarterDays[i] < 0 && day == DateFunctions.LastDayOfQuarter(DateFunctions.Quarter(day), DateFunctions.Year(day)) + AllowQuarterDays[i] + 1)
							{
								dayMatches = true;
								break;
							}
						}
					}
					if (dayMatches)
					{
						if (AllowWeekDays.IsEmpty)
						{
							weekdayMatches = true;
						}
						else if (NumVector.IfValueFoundInSet(DateFunctions.WeekDay(day), AllowWeekDays, 0))
						{
							weekdayMatches = true;
						}
						if (dayMatches)
						{
							if (weekdayMatches)
							{
								days.Add(day);
							}
						}
					}
					day++;
				}
				if (days.Count > 0)
				{
					SampleDates = new NumVector(days.ToArray());
				}
				else
				{
					SampleDates = new NumVector();
				}
			}
			catch (Exception ex)
			{
				throw new Exception("DateFunctions.GenerateQuarterlySampleDates: " + ex.Message);
			}
		}
		
		/// <summary>
		/// Public name for SelectQuarterlyDays, with the same arguments and results.
		/// </summary>
		public static void GenerateQuarterlySampleDates(int FirstDayOfRange, int LastDayOfRange, NumVector AllowQuarterDays, NumVector AllowWeekDays, out NumVector SampleDates)
		{
			DateFunctions.SelectQuarterlyDays(FirstDayOfRange, LastDayOfRange, AllowQuarterDays, AllowWeekDays, out SampleDates);
		}
		
		/// <summary>
		/// Same walk, with positions in the calendar year. A positive k is the k-th day of the year
		/// and -k counts back from 31 December, so -1 matches 31 December. Because of the cap of
		/// 365, day 365 is 31 December in a common year but 30 December in a leap year.
		/// </summary>
		internal static void SelectYearlyDays(int FirstDayOfRange, int LastDayOfRange, NumVector AllowYearDays, NumVector AllowWeekDays, out NumVector SampleDates)
		{
			try
			{
				if (FirstDayOfRange > LastDayOfRange)
				{
					throw new Exception("DateFunctions.GenerateYearlySampleDates: Erster Tag liegt hinter letztem Tag!");
				}
				if (AllowYearDays == null || AllowYearDays.IsEmpty)
				{
					AllowYearDays = new NumVector();
				}
				else
				{
					AllowYearDays = NumVector.Unique(AllowYearDays);
				}
				if (AllowWeekDays == null || AllowWeekDays.IsEmpty)
				{
					AllowWeekDays = new NumVector();
				}
				else
				{
					AllowWeekDays = NumVector.Unique(AllowWeekDays);
				}
				List<int> days = new List<int>();
				int day = FirstDayOfRange;
				while (day <= LastDayOfRange)
				{
					bool dayMatches = false;
					bool weekdayMatches = false;
					if (AllowYearDays.IsEmpty)
					{
						dayMatches = true;
					}
					else
					{
						for (int i = 0; i < AllowYearDays.nLength; i++)
						{
							if (AllowYearDays[i] == 0)
							{
								throw new Exception("lib_GetDates.GenerateYearlySampleDates: AllowYearDays enthält die Zahl 0!");
							}
							if (Math.Abs(AllowYearDays[i]) > 365)
							{
								throw new Exception("DateFunctions.GenerateYearlySampleDates: Ungültige AllowYearDays-Liste! Der Betrag des Einzelwertes darf 365 nicht überschreiten!");
							}
							if (AllowYearDays[i] > 0 && DateFunctions.DayOfYear(day) == AllowYearDays[i])
							{
								dayMatches = true;
								break;
							}
							if (AllowYearDays[i] < 0 && day == DateFunctions.LastDayOfYear(DateFunctions.Year(day)) + AllowYearDays[i] + 1)
							{
								dayMatches = true;
								break;
							}
						}
					}
					if (dayMatches)
					{
						if (AllowWeekDays.IsEmpty)
						{
							weekdayMatches = true;
						}
						else if (NumVector.IfValueFoundInSet(DateFunctions.WeekDay(day), AllowWeekDays, 0))
						{
							weekdayMatches = true;
						}
						if (dayMatches)
						{
							if (weekdayMatches)
							{
								days.Add(day);
							}
						}
					}
					day++;
				}
				if (days.Count > 0)
				{
					SampleDates = new NumVector(days.ToArray());
				}
				else
				{
					SampleDates = new NumVector();
				}
			}
			catch (Exception ex)
			{
				throw new Exception("DateFunctions.GenerateYearlySampleDates: " + ex.Message);
			}
		}
		
		/// <summary>
		/// Public name for SelectYearlyDays, with the same arguments and results.
		/// </summary>
		public static void GenerateYearlySampleDates(int FirstDayOfRange, int LastDayOfRange, NumVector AllowYearDays, NumVector AllowWeekDays, out NumVector SampleDates)
		{
			DateFunctions.SelectYearlyDays(FirstDayOfRange, LastDayOfRange, AllowYearDays, AllowWeekDays, out SampleDates);
		}
		
		/// <summary>
		/// Tests an existing vector and returns positions, not day numbers. It gives the zero-based
		/// index of each entry of Dates that lies in the inclusive range and passes the same
		/// month-day and weekday tests as SelectMonthlyDays, in the order of Dates. A null or empty
		/// Dates returns an empty vector before the range is checked.
		/// </summary>
		internal static NumVector FilterDatesByMonthDays(NumVector Dates, int FirstDayOfRange, int LastDayOfRange, NumVector AllowMonthDays, NumVector AllowWeekDays)
		{
			try
			{
				if (Dates == null || Dates.IsEmpty)
				{
					return new NumVector();
				}
				if (FirstDayOfRange > LastDayOfRange)
				{
					throw new Exception("DateFunctions.FilterMonthlySampleDates: Erster Tag liegt hinter letztem Tag!");
				}
				if (AllowMonthDays == null || AllowMonthDays.IsEmpty)
				{
					AllowMonthDays = new NumVector();
				}
				else
				{
					AllowMonthDays = NumVector.Unique(AllowMonthDays);
				}
				if (AllowWeekDays == null || AllowWeekDays.IsEmpty)
				{
					AllowWeekDays = new NumVector();
				}
				else
				{
					AllowWeekDays = NumVector.Unique(AllowWeekDays);
				}
				List<int> indices = new List<int>();
				for (int i = 0; i < Dates.nLength; i++)
				{
					bool dayMatches = false;
					bool weekdayMatches = false;
					bool inRange = false;
					// An entry outside the range skips all other tests.
					if (Dates[i] >= FirstDayOfRange && Dates[i] <= LastDayOfRange)
					{
						inRange = true;
						if (AllowMonthDays.IsEmpty)
						{
							dayMatches = true;
						}
						else
						{
							for (int j = 0; j < AllowMonthDays.nLength; j++)
							{
								if (AllowMonthDays[j] == 0)
								{
									throw new Exception("lib_GetDates.FilterMonthlySampleDates: AllowMonthDays enthält die Zahl 0!");
								}
								if (Math.Abs(AllowMonthDays[j]) > 28)
								{
									throw new Exception("DateFunctions.FilterMonthlySampleDates: Ungültige AllowMonthDays-Liste! Der Betrag des Einzelwertes darf 28 nicht überschreiten!");
								}
								if (AllowMonthDays[j] > 0 && DateFunctions.DayOfMonth(Dates[i]) == AllowMonthDays[j])
								{
									dayMatches = true;
									break;
								}
								if (AllowMonthDays[j] < 0 && Dates[i] == DateFunctions.LastDayOfMonth(DateFunctions.Month(Dates[i]), DateFunctions.Year(Dates[i])) + AllowMonthDays[j] + 1)
								{
									dayMatches = true;
									break;
								}
							}
						}
						if (dayMatches)
						{
							if (AllowWeekDays.IsEmpty)
							{
								weekdayMatches = true;
							}
							else if (NumVector.IfValueFoundInSet(DateFunctions.WeekDay(Dates[i]), AllowWeekDays, 0))
							{
								weekdayMatches = true;
							}
							if (dayMatches)
							{
								if (weekdayMatches)
								{
									if (inRange)
									{
										indices.Add(i);
									}
								}
							}
						}
					}
				}
				if (indices.Count > 0)
				{
					return new NumVector(indices.ToArray());
				}
				return new NumVector();
			}
			catch (Exception ex)
			{
				throw new Exception("lib_GetDates.FilterMonthlySampleDates: " + ex.Message);
			}
		}
		
		/// <summary>
		/// Index filter like FilterDatesByMonthDays, with quarter positions as in
		/// SelectQuarterlyDays and a cap of 90.
		/// </summary>
		internal static NumVector FilterDatesByQuarterDays(NumVector Dates, int FirstDayOfRange, int LastDayOfRange, NumVector AllowQuarterDays, NumVector AllowWeekDays)
		{
			try
			{
				if (Dates == null || Dates.IsEmpty)
				{
					return new NumVector();
				}
				if (FirstDayOfRange > LastDayOfRange)
				{
					throw new Exception("DateFunctions.FilterQuarterlySampleDates: Erster Tag liegt hinter letztem Tag!");
				}
				if (AllowQuarterDays == null || AllowQuarterDays.IsEmpty)
				{
					AllowQuarterDays = new NumVector();
				}
				else
				{
					AllowQuarterDays = NumVector.Unique(AllowQuarterDays);
				}
				if (AllowWeekDays == null || AllowWeekDays.IsEmpty)
				{
					AllowWeekDays = new NumVector();
				}
				else
				{
					AllowWeekDays = NumVector.Unique(AllowWeekDays);
				}
				List<int> indices = new List<int>();
				for (int i = 0; i < Dates.nLength; i++)
				{
					bool dayMatches = false;
					bool weekdayMatches = false;
					bool inRange = false;
					if (Dates[i] >= FirstDayOfRange && Dates[i] <= LastDayOfRange)
					{
						inRange = true;
						if (AllowQuarterDays.IsEmpty)
						{
							dayMatches = true;
						}
						else
						{
							for (int j = 0; j < AllowQuarterDays.nLength; j++)
							{
								if (AllowQuarterDays[j] == 0)
								{
									throw new Exception("lib_GetDates.FilterQuarterlySampleDates: AllowQuarterDays enthält die Zahl 0!");
								}
								if (Math.Abs(AllowQuarterDays[j]) > 90)
								{
									throw new Exception("DateFunctions.FilterQuarterlySampleDates: Ungültige AllowMonthDays-Liste! Der Betrag des Einzelwertes darf 90 nicht überschreiten!");
								}
								if (AllowQuarterDays[j] > 0 && DateFunctions.DayOfQuarter(Dates[i]) == AllowQuarterDays[j])
								{
									dayMatches = true;
									break;
								}
								if (AllowQuarterDays[j] < 0 && Dates[i] == DateFunctions.LastDayOfQuarter(DateFunctions.Quarter(Dates[i]), DateFunctions.Year(Dates[i])) + AllowQuarterDays[j] + 1)
								{
									dayMatches = true;
									break;
								}
							}
						}
						if (dayMatches)
						{
							if (AllowWeekDays.IsEmpty)
							{
								weekdayMatches = true;
							}
							else if (NumVector.IfValueFoundInSet(DateFunctions.WeekDay(Dates[i]), AllowWeekDays, 0))
							{
								weekdayMatches = true;
							}
							if (dayMatches)
							{
								if (weekdayMatches)
								{
									if (inRange)
									{
										indices.Add(i);
									}
								}
							}
						}
					}
				}
				if (indices.Count > 0)
				{
					return new NumVector(indices.ToArray());
				}
				return new NumVector();
			}
			catch (Exception ex)
			{
				throw new Exception("lib_GetDates.FilterQuarterlySampleDates: " + ex.Message);
			}
		}
		
		/// <summary>
		/// Index filter like FilterDatesByMonthDays, with year positions as in SelectYearlyDays and
		/// a cap of 365.
		/// </summary>
		internal static NumVector FilterDatesByYearDays(NumVector Dates, int FirstDayOfRange, int LastDayOfRange, NumVector AllowYearDays, NumVector AllowWeekDays)
		{
			try
			{
				if (Dates == null || Dates.IsEmpty)
				{
					return new NumVector();
				}
				if (FirstDayOfRange > LastDayOfRange)
				{
					throw new Exception("DateFunctions.FilterYearlySampleDates: Erster Tag liegt hinter letztem Tag!");
				}
				if (AllowYearDays == null || AllowYearDays.IsEmpty)
				{
					AllowYearDays = new NumVector();
				}
				else
				{
					AllowYearDays = NumVector.Unique(AllowYearDays);
				}
				if (AllowWeekDays == null || AllowWeekDays.IsEmpty)
				{
					AllowWeekDays = new NumVector();
				}
				else
				{
					AllowWeekDays = NumVector.Unique(AllowWeekDays);
				}
				List<int> indices = new List<int>();
				for (int i = 0; i < Dates.nLength; i++)
				{
					bool dayMatches = false;
					bool weekdayMatches = false;
					bool inRange = false;
					if (Dates[i] >= FirstDayOfRange && Dates[i] <= LastDayOfRange)
					{
						inRange = true;
						if (AllowYearDays.IsEmpty)
						{
							dayMatches = true;
						}
						else
						{
							for (int j = 0; j < AllowYearDays.nLength; j++)
							{
								if (AllowYearDays[j] == 0)
								{
									throw new Exception("lib_GetDates.FilterYearlySampleDates: AllowYearDays enthält die Zahl 0!");
								}
								if (Math.Abs(AllowYearDays[j]) > 365)
								{
									throw new Exception("DateFunctions.FilterYearlySampleDates: Ungültige AlloYearwDays-Liste! Der Betrag des Einzelwertes darf 365 nicht überschreiten!");
								}
								if (AllowYearDays[j] > 0 && DateFunctions.DayOfYear(Dates[i]) == AllowYearDays[j])
								{
									dayMatches = true;
									break;
								}
								if (AllowYearDays[j] < 0 && Dates[i] == DateFunctions.LastDayOfYear(DateFunctions.Year(Dates[i])) + AllowYearDays[j] + 1)
								{
									dayMatches = true;
									break;
								}
							}
						}
						if (dayMatches)
						{
							if (AllowWeekDays.IsEmpty)
							{
								weekdayMatches = true;
							}
							else if (NumVector.IfValueFoundInSet(DateFunctions.WeekDay(Dates[i]), AllowWeekDays, 0))
							{
								weekdayMatches = true;
							}
							if (dayMatches)
							{
								if (weekdayMatches)
								{
									if (inRange)
									{
										indices.Add(i);
									}
								}
							}
						}
					}
				}
				if (indices.Count > 0)
				{
					return new NumVector(indices.ToArray());
				}
				return new NumVector();
			}
			catch (Exception ex)
			{
				throw new Exception("lib_GetDates.FilterMonthlySampleDates: " + ex.Message);
			}
		}
		
		/// <summary>
		/// Zero-based positions of the entries of Dates inside the inclusive range, in Dates order:
		/// for Dates [10, 30, 20] and range 15 to 25 the result is [2].
		/// </summary>
		internal static NumVector GetIndexesInRange(NumVector Dates, int FirstDayOfRange, int LastDayOfRange)
		{
			try
			{
				if (Dates == null || Dates.IsEmpty)
				{
					return new NumVector();
				}
				if (FirstDayOfRange > LastDayOfRange)
				{
					throw new Exception("DateFunctions.FilterNoSampleDates: Erster Tag liegt hinter letztem Tag!");
				}
				List<int> indices = new List<int>();
				for (int i = 0; i < Dates.nLength; i++)
				{
					if (Dates[i] >= FirstDayOfRange && Dates[i] <= LastDayOfRange)
					{
						indices.Add(i);
					}
				}
				if (indices.Count > 0)
				{
					return new NumVector(indices.ToArray());
				}
				return new NumVector();
			}
			catch (Exception ex)
			{
				throw new Exception("DateFunctions.FilterNoSampleDates: " + ex.Message);
			}
		}
		
		/// <summary>
		/// Turns period numbers into two spans of day numbers. The target span runs from the first
		/// day of period StartPeriodNo in StartYear to the last day of period EndPeriodNo in
		/// EndYear. The filter span widens it by MaxDistance on each side where a search with
		/// SearchLog may find its candidate.
		/// </summary>
		internal static void ComputeDateRange(DatePeriod Period, int StartPeriodNo, int StartYear, int EndPeriodNo, int EndYear, SearchLogic SearchLog, int MaxDistance, out int FirstFilterDay, out int LastFilterDay, out int FirstTargetDay, out int LastTargetDay)
		{
			try
			{
				// Order is checked on the years first and on the period numbers only within the
				// same year. Period numbers only have to be non-negative here.
				if (StartYear > EndYear)
				{
					throw new Exception("lib_GetDates.FindDateRange: Anfangsjahr liegt hinter Endjahr! ");
				}
				if (StartYear == EndYear && StartPeriodNo > EndPeriodNo)
				{
					throw new Exception("lib_GetDates.FindDateRange: Anfangsperiode liegt hinter Endperiode! ");
				}
				if (MaxDistance < 0)
				{
					throw new Exception("lib_GetDates.FindDateRange: Max. Abstand der Stichtage darf nicht negativ sein. ");
				}
				if (StartPeriodNo < 0 || EndPeriodNo < 0)
				{
					throw new Exception("lib_GetDates.FindDateRange: Unzulässige Perioden-Nr.!");
				}
				FirstTargetDay = 0;
				LastTargetDay = 0;
				FirstFilterDay = 0;
				LastFilterDay = 0;
				if (Period != DatePeriod.Day)
				{
					switch (Period)
					{
					// Months are added to 1 January: StartPeriodNo 3 gives 1 March, and
					// EndPeriodNo 2 in 2024 gives 1 March minus one day, 29 February.
					case DatePeriod.Month:
						FirstTargetDay = DateFunctions.AddMonthsToDay(DateFunctions.DayToNumber(1, 1, StartYear), StartPeriodNo - 1);
						LastTargetDay = DateFunctions.AddMonthsToDay(DateFunctions.DayToNumber(1, 1, EndYear), EndPeriodNo) - 1;
						break;
					// Quarters and half-years follow the same scheme; EndPeriodNo 4 reaches 1
					// January of the next year, so the last target day is 31 December.
					case DatePeriod.Quarter:
						FirstTargetDay = DateFunctions.AddQuartersToDay(DateFunctions.DayToNumber(1, 1, StartYear), StartPeriodNo - 1);
						LastTargetDay = DateFunctions.AddQuartersToDay(DateFunctions.DayToNumber(1, 1, EndYear), EndPeriodNo) - 1;
						break;
					case DatePeriod.HalfYear:
						FirstTargetDay = DateFunctions.AddHalfYearsToDay(DateFunctions.DayToNumber(1, 1, StartYear), StartPeriodNo - 1);
						LastTargetDay = DateFunctions.AddHalfYearsToDay(DateFunctions.DayToNumber(1, 1, EndYear), EndPeriodNo) - 1;
						break;
					// Year ignores both period numbers and spans whole calendar years.
					case DatePeriod.Year:
						FirstTargetDay = DateFunctions.DayToNumber(1, 1, StartYear);
						LastTargetDay = DateFunctions.DayToNumber(31, 12, EndYear);
						break;
					}
				}
				else
				{
					// Day treats the period numbers as days of the year, as BuildPeriodSampleDates
					// does.
					FirstTargetDay = DateFunctions.DayToNumber(1, 1, StartYear) + StartPeriodNo - 1;
					LastTargetDay = DateFunctions.DayToNumber(1, 1, EndYear) + EndPeriodNo - 1;
				}
				// Previous may take days up to MaxDistance before the span, Next up to MaxDistance
				// after it, Nearest both and Exact neither. With target 1 to 31 March 2024 and
				// MaxDistance 5, Previous filters from 25 February to 31 March.
				if (SearchLog != SearchLogic.Next)
				{
					switch (SearchLog)
					{
					case SearchLogic.Previous:
						FirstFilterDay = FirstTargetDay - MaxDistance;
						LastFilterDay = LastTargetDay;
						break;
					case SearchLogic.Nearest:
						FirstFilterDay = FirstTargetDay - MaxDistance;
						LastFilterDay = LastTargetDay + MaxDistance;
						break;
					case SearchLogic.Exact:
						FirstFilterDay = FirstTargetDay;
						LastFilterDay = LastTargetDay;
						break;
					}
				}
				else
				{
					FirstFilterDay = FirstTargetDay;
					LastFilterDay = LastTargetDay + MaxDistance;
				}
			}
			catch (Exception ex)
			{
				throw new Exception("lib_GetDates.FindDateRange: " + ex.Message);
			}
		}
		
		/// <summary>
		/// Public name for ComputeDateRange; every argument is passed through unchanged.
		/// </summary>
		public static void FindDateRange(DatePeriod Period, int StartPeriodNo, int StartYear, int EndPeriodNo, int EndYear, SearchLogic SearchLog, int MaxDistance, out int FirstFilterDay, out int LastFilterDay, out int FirstTargetDay, out int LastTargetDay)
		{
			DateFunctions.ComputeDateRange(Period, StartPeriodNo, StartYear, EndPeriodNo, EndYear, SearchLog, MaxDistance, out FirstFilterDay, out LastFilterDay, out FirstTargetDay, out LastTargetDay);
		}
	}
}
