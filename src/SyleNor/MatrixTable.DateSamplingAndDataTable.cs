namespace SyleNor
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Data;
    using System.Reflection;
    using System.Runtime.CompilerServices;

    /// <remarks>
    ///     Generic Table of real data<br/>
    /// 
    /// Contains generic table for SyleNor. The table is store in two
    /// separated parts, the TextMatrix part and the NumMatrix part. Each row in the table has an additional key
    /// which should make it unique in the table. The key is stored in the KeyMatrix.
    /// </remarks>
    public sealed partial class MatrixTable
    {
        /// <summary>
        /// Static entry for monthly filtering. A null or empty table throws here, before
        /// FilterRowsByDateSelection is reached.
        /// </summary>
        public static MatrixTable FilterDatesMonthly(MatrixTable Tbl, string DateField, int FirstDayOfRange,
                                                int LastDayOfRange, NumVector AllowMonthDays, NumVector AllowWeekDays)
        {
            // Empty input is rejected rather than passed through, so an empty table never comes
            // back for empty input. The instance method has no such check of its own.
            if (Tbl == null || Tbl.IsEmpty)
            {
                throw new Exception("FilterDatesMonthly(): Missing or empty input table.");
            }

            return Tbl.FilterRowsByDateSelection(DateField, FirstDayOfRange, LastDayOfRange, AllowMonthDays, AllowWeekDays);
        }

        /// <summary>
        ///      Filter rows of a date field by comparing to a range of year dates <br/>
        ///      
        /// This table is filtered, so that on the output table are only those rows, for which the condition
        /// is true that the date of this row lies in the range between the dates FirstDayOfRange and
        /// LastDayOfRange. And the day number in the year must be in the NumVector AllowYearDays.
        /// 
        /// The AllowWeekDays may be null or blank, so that this limitation is not in effect. 
        /// 
        /// Each day is counted only once.
        /// </summary>
        /// <param name="DateField">
        ///    Column name of the date field in this table. It must identify a unique column in this table. The
        ///    column is of the type DateAttribute
        ///
        ///    The importher fields stored supplementarily in the table are ignored.
        /// </param>
        /// <param name="FirstDayOfRange">
        ///     Lowest numbered day an output row may be.
        /// </param>
        /// <param name="LastDayOfRange">
        ///     Highest numbered day an output row may be.
        /// </param>
        /// <param name="AllowYearDays">
        ///     The set of day numbers in a year that are allowed.     
        /// </param>
        /// <param name="AllowWeekDays">
        ///     Set of week days that are allowed. The AllowYearDays may be null or blank, so that this limitation
        ///     is not in effect. 
        /// </param>
        /// <returns>
        ///      A table where all resting rows are such that the date of this row lies in the range
        ///      between the dates FirstDayOfRange and LastDayOfRange. And the day number in the year
        ///      must be in the NumVector AllowYearDays.
        /// </returns>
        /// <precondition>
        ///    None
        /// </precondition>
        /// <postcondition>
        ///    A new table has been returned which is defined as follows:
        ///    Let Tbl = this table, also possibly defined by other conditions.
        ///    <br/>
        ///    There exits a set Monday={k| 1 <= k <= Tbl.RowCount and
        ///       (Tbl[DateField][k] lies between FirstDayOfRange and LastDayOfRange
        ///            and  Tbl[DateField][k] lies in the set AllowYearDays 
        ///             and (AllowWeekDays is not a blank text
        ///                  or Tbl[DateField][k] have a week day in the set AllowWeekDays)}
        ///   <br/>
        ///   If Monday is empty, then returned table is empty.
        ///   <br/>
        ///   If Monday is not empty, then
        ///        Tbl2 = Tbl.SelectRows(Desc(Monday)), monday gets increasing ordered
        /// and therefor Tbl2 too.
        /// </postcondition>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal MatrixTable FilterYearlyDays(string DateField, int FirstDayOfRange,
                                    int LastDayOfRange, NumVector AllowYearDays, NumVector AllowWeekDays)
        {

                // GetCurrentMethod runs in this method's own frame. NoInlining keeps the JIT from
                // folding the method into its caller, so the lock name stays this method's name.
                string PROCEDURE_NAME = MethodInfo.GetCurrentMethod().Name;

             // The lock is keyed by that name and released in the finally block, so it is let go
             // on a normal return and on every thrown error alike.
             ProtosHelp.AcquireInstanceLock(PROCEDURE_NAME);
                    
            try
            {
                if (DateField == null || DateField == "")
                {
                    throw new Exception("FilterDates(): Missing name of DateField.");
                }

                if (!HasField(DateField))
                {
                    throw new Exception("FilterDates(): The table does not contain a column with name DateField=" +
                                          DateField + ". Filtering aborted.");
                }

                MetaData tblMetaData = metaData;

                if (tblMetaData.GetFieldType(DateField) != FieldType.DateAttribute)
                {
                    throw new Exception("FilterDates(): The DateField=" + DateField + 
                                        " in the table is not of type TextAttribute. Filtering aborted.");
                }

                // The date column is read as its numeric values, and FirstDayOfRange and
                // LastDayOfRange are passed to the filter in that same numeric form.
                NumVector numAttrVecDateField = GetColumnNumericAttribute(DateField);

                NumVector selectedRows = DateFunctions.FilterDatesByYearDays(numAttrVecDateField, FirstDayOfRange, LastDayOfRange,
                    AllowYearDays,  AllowWeekDays);
 
                return SelectRows(selectedRows);
             }
            catch (Exception exc)
            {
                // Every failure inside the try, including the field checks above, leaves as a
                // plain Exception that carries only the combined message. The type and stack trace
                // of the inner exception are not kept.
                throw new Exception("FilterDates(): Error occurred.\n" + exc.Message);
            }

            finally
            {
                ProtosHelp.ReleaseInstanceLock(PROCEDURE_NAME);
            }

        }
        
        /// <summary>
      ///      Filter rows of a date field by comparing to a range of year dates <br/>
      ///      
      /// This table is filtered, so that on the output table are only those rows, for which the condition
      /// is true that the date of this row lies in the range between the dates FirstDayOfRange and
      /// LastDayOfRange. And the day number in the year must be in the NumVector AllowYearDays.
      /// 
      /// The AllowWeekDays may be null or blank, so that this limitation is not in effect. 
      /// 
      /// Each day is counted only once.
      /// </summary>
      /// <param name="DateField">
      ///    Column name of the date field in this table. It must identify a unique column in this table. The
      ///    column is of the type DateAttribute
      ///
      ///    The importher fields stored supplementarily in the table are ignored.
      /// </param>
      /// <param name="FirstDayOfRange">
      ///     Lowest numbered day an output row may be.
      /// </param>
      /// <param name="LastDayOfRange">
      ///     Highest numbered day an output row may be.
      /// </param>
      /// <param name="AllowYearDays">
      ///     The set of day numbers in a year that are allowed.     
      /// </param>
      /// <param name="AllowWeekDays">
      ///     Set of week days that are allowed. The AllowYearDays may be null or blank, so that this limitation
      ///     is not in effect. 
      /// </param>
      /// <returns>
      ///      A table where all resting rows are such that the date of this row lies in the range
      ///      between the dates FirstDayOfRange and LastDayOfRange. And the day number in the year
      ///      must be in the NumVector AllowYearDays.
      /// </returns>
      /// <precondition>
      ///    None
      /// </precondition>
      /// <postcondition>
      ///    A new table has been returned which is defined as follows:
      ///    Let Tbl = this table, also possibly defined by other conditions.
      ///    <br/>
      ///    There exits a set Monday={k| 1 <= k <= Tbl.RowCount and
      ///       (Tbl[DateField][k] lies between FirstDayOfRange and LastDayOfRange
      ///            and  Tbl[DateField][k] lies in the set AllowYearDays 
      ///             and (AllowWeekDays is not a blank text
      ///                  or Tbl[DateField][k] have a week day in the set AllowWeekDays)}
      ///   <br/>
      ///   If Monday is empty, then returned table is empty.
      ///   <br/>
      ///   If Monday is not empty, then
      ///        Tbl2 = Tbl.SelectRows(Desc(Monday)), monday gets increasing ordered
      /// and therefor Tbl2 too.
      /// </postcondition>
       public static MatrixTable FilterDatesYearly(MatrixTable Tbl, string DateField, int FirstDayOfRange, 
           int LastDayOfRange, NumVector AllowYearDays, NumVector AllowWeekDays)
        {
            // Same guard as in the monthly entry. An empty table throws instead of yielding an
            // empty result.
            if (Tbl == null || Tbl.IsEmpty)
            {
                throw new Exception("FilterDatesMonthly(): Missing or empty input table.");
            }

            return Tbl.FilterYearlyDays(DateField, FirstDayOfRange, LastDayOfRange, AllowYearDays, AllowWeekDays);
            
        }
        
        /// <summary>
       ///      Filter rows of a date field by comparing to a range of quarter dates <br/>
       ///      
       /// This table is filtered, so that on the output table are only those rows, for which the condition
       /// is true that the date of this row lies in the range between the dates FirstDayOfRange and
       /// LastDayOfRange. And the day number in the quarter must be in the NumVector AllowQuarterDays.
       /// 
       /// The AllowWeekDays may be null or blank, so that this limitation is not in effect. 
       /// 
       /// Each day is counted only once.
       /// </summary>
       /// <param name="DateField">
       ///    Column name of the date field in this table. It must identify a unique column in this table. The
       ///    column is of the type DateAttribute
       ///
       ///    The importher fields stored supplementarily in the table are ignored.
       /// </param>
       /// <param name="FirstDayOfRange">
       ///     Lowest numbered day an output row may be.
       /// </param>
       /// <param name="LastDayOfRange">
       ///     Highest numbered day an output row may be.
       /// </param>
       /// <param name="AllowQuarterDays">
       ///     The set of day numbers in a quarter that are allowed.     
       /// </param>
       /// <param name="AllowWeekDays">
       ///     Set of week days that are allowed. The AllowWeekDays may be null or blank, so that this limitation
       ///     is not in effect. 
       /// </param>
       /// <returns>
       ///      A table where all resting rows are such that the date of this row lies in the range
       ///      between the dates FirstDayOfRange and LastDayOfRange. And the day number in the quarter
       ///      must be in the NumVector AllowQuarterDays.
       /// </returns>
       /// <precondition>
       ///    None
       /// </precondition>
       /// <postcondition>
       ///    A new table has been returned which is defined as follows:
       ///    Let Tbl = this table, also possibly defined by other conditions.
       ///    <br/>
       ///    There exits a set Monday={k| 1 <= k <= Tbl.RowCount and
       ///       (Tbl[DateField][k] lies between FirstDayOfRange and LastDayOfRange
       ///            and  Tbl[DateField][k] lies in the set AllowQuarterDays 
       ///             and (AllowWeekDays is not a blank text
       ///                  or Tbl[DateField][k] have a week day in the set AllowWeekDays)}
       ///   <br/>
       ///   If Monday is empty, then returned table is empty.
       ///   <br/>
       ///   If Monday is not empty, then
       ///        Tbl2 = Tbl.SelectRows(Desc(Monday)), monday gets increasing ordered
       /// and therefor Tbl2 too.
       /// </postcondition>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal MatrixTable FilterQuarterlyDays(string DateField, int FirstDayOfRange, 
            int LastDayOfRange, NumVector AllowQuarterDays, NumVector AllowWeekDays)
        {

                string PROCEDURE_NAME = MethodInfo.GetCurrentMethod().Name;

             // Same locking scheme as in FilterYearlyDays: the lock is keyed by this method's name
             // and released in the finally block.
             ProtosHelp.AcquireInstanceLock(PROCEDURE_NAME);
                    
            try
            {
                if (DateField == null || DateField == "")
                {
                    throw new Exception("FilterDates(): Missing name of DateField.");

                }

                if (!HasField(DateField))
                {
                    throw new Exception("FilterDates(): The table does not contain a column with name DateField=" +
                                          DateField + ". Filtering aborted.");
                }

                MetaData tblMetaData = metaData;

                if (tblMetaData.GetFieldType(DateField) != FieldType.DateAttribute)
                {
                    throw new Exception("FilterDates(): The DateField=" + DateField + " in the table is not of type TextAttribute. Filtering aborted.");
                }

                NumVector numAttrVecDateField = GetColumnNumericAttribute(DateField);

                // Only the date column takes part in the filter; SelectRows then applies the
                // vector it returns to this table.
                NumVector selectedRows = 
                    DateFunctions.FilterDatesByQuarterDays(numAttrVecDateField, FirstDayOfRange, LastDayOfRange, AllowQuarterDays, AllowWeekDays);
                return this.SelectRows(selectedRows);
             }
            catch (Exception exc)
            {
                // As in the yearly filter, every inner failure is rewrapped into a plain Exception
                // that keeps only the message.
                throw new Exception("FilterDates(): Error occurred.\n" + exc.Message);
            }

            finally
            {
                ProtosHelp.ReleaseInstanceLock(PROCEDURE_NAME);
            }

         }
         
       /// <summary>
       ///      Filter rows of a date field by comparing to a range of quarter dates <br/>
       ///      
       /// This table is filtered, so that on the output table are only those rows, for which the condition
       /// is true that the date of this row lies in the range between the dates FirstDayOfRange and
       /// LastDayOfRange. And the day number in the quarter must be in the NumVector AllowQuarterDays.
       /// 
       /// The AllowWeekDays may be null or blank, so that this limitation is not in effect. 
       /// 
       /// Each day is counted only once.
       /// </summary>
       /// <param name="DateField">
       ///    Column name of the date field in this table. It must identify a unique column in this table. The
       ///    column is of the type DateAttribute
       ///
       ///    The importher fields stored supplementarily in the table are ignored.
       /// </param>
       /// <param name="FirstDayOfRange">
       ///     Lowest numbered day an output row may be.
       /// </param>
       /// <param name="LastDayOfRange">
       ///     Highest numbered day an output row may be.
       /// </param>
       /// <param name="AllowQuarterDays">
       ///     The set of day numbers in a quarter that are allowed.     
       /// </param>
       /// <param name="AllowWeekDays">
       ///     Set of week days that are allowed. The AllowWeekDays may be null or blank, so that this limitation
       ///     is not in effect. 
       /// </param>
       /// <returns>
       ///      A table where all resting rows are such that the date of this row lies in the range
       ///      between the dates FirstDayOfRange and LastDayOfRange. And the day number in the quarter
       ///      must be in the NumVector AllowQuarterDays.
       /// </returns>
       /// <precondition>
       ///    None
       /// </precondition>
       /// <postcondition>
       ///    A new table has been returned which is defined as follows:
       ///    Let Tbl = this table, also possibly defined by other conditions.
       ///    <br/>
       ///    There exits a set Monday={k| 1 <= k <= Tbl.RowCount and
       ///       (Tbl[DateField][k] lies between FirstDayOfRange and LastDayOfRange
       ///            and  Tbl[DateField][k] lies in the set AllowQuarterDays 
       ///             and (AllowWeekDays is not a blank text
       ///                  or Tbl[DateField][k] have a week day in the set AllowWeekDays)}
       ///   <br/>
       ///   If Monday is empty, then returned table is empty.
       ///   <br/>
       ///   If Monday is not empty, then
       ///        Tbl2 = Tbl.SelectRows(Desc(Monday)), monday gets increasing ordered
       /// and therefor Tbl2 too.
       /// </postcondition>
       public static MatrixTable FilterDatesQuarterly(MatrixTable Tbl, string DateField, int FirstDayOfRange,
           int LastDayOfRange, NumVector AllowQuarterDays, NumVector AllowWeekDays)
        {
            // Same guard as in the monthly entry. An empty table throws instead of yielding an
            // empty result.
            if (Tbl == null || Tbl.IsEmpty)
            {
                throw new Exception("FilterDatesMonthly(): Missing or empty input table.");
            }

            return Tbl.FilterQuarterlyDays(DateField, FirstDayOfRange, LastDayOfRange, AllowQuarterDays, AllowWeekDays);
           
        }
        
        /// <summary>
        /// 
        /// For each row in this table and for each <em>monthly</em> date in range between FirstDayOfRange and LastDayOfRange
        /// create a new row <code>t[i]</code> (lets denote today till end of <code>i</code> the date of a new row) and put it on the new table if the
        /// monthly date <code>i</code>  such, that <code>date = distance(<code>date</code>, <code>t[i]</code>)</code> is so
        /// in sense of <code>search_logic</code>
        /// as small is in sense of <code>search_logic</code> and if <code>abs(distance(<code>date</code>, <code>t[i]</code>)) &lt;= MaxDistance</code>.
        /// </summary>
        /// <returns>
        /// 
/// Let the Tbl be the table Table calling this method.
/// <br/>
///  <b>Precondition: </b >
/// : SourceDateFeidl and TargetDateField are column names in new and Tbl and the columns
/// have the attribute date. The AllowMonthDays is a vector of positive integers  each lesz than 32
/// and minimal 1. The AllowWeekDays is a vector of digits each  from 0 to 6. The sets indicate monthly day or 
/// week day numbers wich are to selecte.
/// <br/>
/// <b>Postcondition: </b ><br/>
/// Return a differently ordered table, so that 'SourceDateField' goes with 'TargetDateField' in that manner
/// that  'SourceDateField' lies in the allowed range, it is at least the same as  'TargetDateField' which 
/// lies  in the range too. There exists an index set Days monday which is such. that days are allowd, it is for each day 
/// <code>i</code> in Days among all day in Tbl which of this days distance to <code>Date(i)</code> between
/// 'SelectDatesField' and TargetDateField is minimal, but smallest as <code>Date(i)</code>,   
/// with SourceDateField <code>Date(i)</code> following wrt
/// to the UserDefinedDateTimes. The Table returned has the ordering of the index set. All the resting days
/// in Tbl were deleted.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MatrixTable SampleDatesMonthly_A(MatrixTable Tbl, string SourceDateField, string TargetDateField,
            int FirstDayOfRange, int LastDayOfRange, SearchLogic search_logic, int MaxDistance,
                NumVector AllowMonthDays, NumVector AllowWeekDays, PeriodCondition PeriodCond = PeriodCondition.None)
        {
                    // Same guard as in the other entries. Field checks and locking happen in
                    // SampleMonthlyDatesCore.
                    if (Tbl == null || Tbl.IsEmpty)
                    {
                        throw new Exception("SampleDatesMonthly_A(): Missing or empty input table.");
                    }

                    return Tbl.SampleMonthlyDatesCore(SourceDateField, TargetDateField, FirstDayOfRange, LastDayOfRange, 
                        search_logic, MaxDistance, AllowMonthDays, AllowWeekDays, PeriodCond);
        }
        
        /// <summary>
      /// 
      /// For each row in this table and for each <em>quarter</em> date in range between FirstDayOfRange and LastDayOfRange
      /// create a new row <code>t[i]</code> (lets denote today till end of <code>i</code> the date of a new row) and put it on the new table if the
      /// quarter date <code>i</code> such, that <code>date = distance(<code>date</code>, <code>t[i]</code>)</code> is so
      /// in sense of <code>search_logic</code>
      /// as small is in sense of <code>search_logic</code> and if <code>abs(distance(<code>date</code>, <code>t[i]</code>)) &lt;= MaxDistance</code>.
      /// </summary>
      /// <returns>
      /// 
/// Let the Tbl be the table Table calling this method.
/// <br/>
///  <b>Precondition: </b >
/// : SourceDateFeidl and TargetDateField are column names in new and Tbl and the columns
/// have the attribute date. The AllowMonthDays is a vector of positive integers  each lesz than 32
/// and minimal 1. The AllowWeekDays is a vector of digits each  from 0 to 6. The sets indicate monthly day or 
/// week day numbers wich are to selecte.
/// <br/>
/// <b>Postcondition: </b ><br/>
/// Return a differently ordered table, so that 'SourceDateField' goes with 'TargetDateField' in that manner
/// that  'SourceDateField' lies in the allowed range, it is at least the same as  'TargetDateField' which 
/// lies  in the range too. There exists an index set Days monday which is such. that days are allowed, it is for each day 
/// <code>i</code> in Days among all day in Tbl which of this days distance to <code>Date(i)</code> between
/// 'SelectDatesField' and TargetDateField is minimal, but smallest as <code>Date(i)</code>,   
/// with SourceDateField <code>Date(i)</code> following wrt
/// to the UserDefinedDateTimes. The Table returned has the ordering of the index set. All the resting days
/// in Tbl were deleted.
      /// </returns>
      [MethodImpl(MethodImplOptions.NoInlining)]
      internal MatrixTable SampleQuarterlyDatesCore(string SourceDateField, 
          string TargetDateField, int FirstDayOfRange, int LastDayOfRange, 
          SearchLogic search_logic, int MaxDistance, NumVector AllowQuarterDays, NumVector AllowWeekDays,
          PeriodCondition PeriodCond = PeriodCondition.None)
        {
            // All field checks and the metadata change below run before the lock is taken.
            if (SourceDateField == null || SourceDateField == "")
            {
                throw new Exception("SampleDatesMonthly_A(): Missing date column in input table.");
            }

            if (TargetDateField == null || TargetDateField == "")
            {
                throw new Exception("SampleDatesMonthly_A(): Missing new date column in input table.");
            }

            if (!HasField(SourceDateField))
            {
                throw new Exception("SampleDatesMultiple(): table have not column with name SourceDateField=" + SourceDateField + ".");
            }

            // TargetDateField becomes a new column of the result, so a table that already has a
            // column of that name is rejected rather than overwritten.
            if (HasField(TargetDateField))
            {
                throw new Exception("SampleDatesMultiple(): table have a column with name TargetDateField=" + TargetDateField + ".");
            }

            MetaData tblMetaData = metaData;

            if (tblMetaData.GetFieldType(SourceDateField) != FieldType.DateAttribute)
            {
                throw new Exception("SampleDatesMultiple(): The SourceDateField=" + SourceDateField + " in the table is not of type DateAttribute.");
            }

            // The metadata is changed before the lock is taken and is not undone if a later step
            // throws, so TargetDateField stays registered in tblMetaData. The type check that
            // follows re-reads the stored type, so it catches a name the metadata already held
            // under another type.
            tblMetaData.AddFieldIfNew(TargetDateField, FieldType.DateAttribute);

            if (tblMetaData.GetFieldType(TargetDateField) != FieldType.DateAttribute)
            {
                throw new Exception("SampleDatesMultiple(): The TargetDateField=" + TargetDateField + " is not of type DateAttribute.");
            }

            // Text and numeric attribute fields are counted together; key figure fields do not
            // count toward the two.
            if (TextAttributeFields.nLength + NumAttributeFields.nLength < 2)
            {
                throw new Exception("SampleDatesMultiple(): The table must have at least two attribute fields.");
            }

            // The lock covers only the sample generation and the group loop.
            string PROCEDURE_NAME = MethodInfo.GetCurrentMethod().Name;

            ProtosHelp.AcquireInstanceLock(PROCEDURE_NAME);
                    
            try
            {
                NumVector SampleDates;

                DateFunctions.GenerateQuarterlySampleDates(FirstDayOfRange, LastDayOfRange,
                    AllowQuarterDays, AllowWeekDays, out SampleDates);

                // The sample dates are generated from the range and the allowed day sets alone,
                // without looking at the table. An empty vector therefore stops the sampling with
                // an error instead of producing an empty table.
                if (SampleDates == null || SampleDates.IsEmpty)
                {
                    throw new Exception("Probably the DateField column is missing, or there are not enough quarter samples. " +
                        "This sampling rule doesn't make sense.");
                }

                TableFields subTableFields = TableFields.CreateEmptyTableFields(tblMetaData);

                subTableFields.AddNewField(SourceDateField);

                // Every key figure field joins the source date in subTableFields, and the same
                // columns are later taken from the matched rows of each group.
                TextVector keyFigColumns = keyFigureFields;

                for (int i = 0; i < keyFigColumns.nLength; i++)
                {
                    subTableFields.AddNewField(keyFigColumns[i]);
                }

                MatrixTable SourceTable = this;

                MatrixTable keyTable;
                MatrixTable[] subTables;

                // The loop below pairs subTables[k] with row k of keyTable, so both outputs must
                // come back in the same group order. subTableFields holds the source date plus
                // every key figure field, which are the columns the matching works on.
                SplitByFieldSet(SourceTable, subTableFields, out keyTable, out subTables);

                // result starts empty and grows by one part per group, in the order of subTables.
                MatrixTable result = new MatrixTable();

                TextVector columnRemove = TextVector.SetDifference(SourceTable.ColumnNames,
                                                                subTableFields.ColumnNames);

                bool ok = true;
                string error_message = "";
                TableFields newfields =  TableFields.CreateEmptyTableFields(tblMetaData);

                // The field order here must match the column order of TargetMatrix built below.
                // The generated sample dates come first and the matched source dates second, so
                // TargetDateField receives the samples and SourceDateField the dates found in the
                // table.
                newfields.AddNewField(TargetDateField);
                newfields.AddNewField(SourceDateField);

                for (int k = 0; k < subTables.Length; k++)
                {
                    NumVector SourceDates = subTables[k].GetColumnNumericAttribute(SourceDateField);

                    NumVector result_SourceDate;
                    NumVector result_RowIndices;

                    // Each group is matched on its own against the same SampleDates vector.
                    // result_RowIndices refers to rows of subTables[k], not of this table, and is
                    // used below to fetch the key figures that belong to each matched date.
                    DateFunctions.FindDatesInVector(SourceDates, SampleDates, search_logic, PeriodCond, MaxDistance, 
                       out result_SourceDate, out result_RowIndices, out ok, out error_message);

                    // A failed search in any single group aborts the whole sampling, and the rows
                    // already built for earlier groups are discarded with result.
                    if (!ok)
                    {
                        throw new Exception("SampleDatesMultiple(): Search of the dates failed.\n" + error_message + "\n");
                    }

                    // Both vectors become single columns joined side by side, so result_SourceDate
                    // needs one entry per generated sample date. With 12 sample dates each group
                    // contributes 12 rows, and 5 groups give 60 rows in the result.
                    NumMatrix TargetMatrix = NumMatrix.AppendMatrix(
                        NumVector.VectorToOneDimMatrix(SampleDates, RowColDirection.ColByCol),
                        NumVector.VectorToOneDimMatrix(result_SourceDate, RowColDirection.ColByCol), 
                        MatrixAlignment.nHorizontal);

                    MatrixTable sideTable;

                    // Without key figure fields an empty side table is appended, so each part then
                    // holds only the two date columns and the values from keyTable row k.
                    if (!keyFigColumns.IsEmpty && keyFigColumns.nLength > 0)
                        sideTable = subTables[k].SelectRows(result_RowIndices).SelectColumns(keyFigColumns);
                    else
                        sideTable = new MatrixTable();
                                 
                    // Only the numeric part is filled here. The text and key matrices stay empty,
                    // and the remaining fields come in through the appended keyTable row.
                    MatrixTable newpart = CreateTableWithMatrices_A(newfields, new TextMatrix(), TargetMatrix, new KeyMatrix());

                    // Empty parts are skipped. If every part is empty, the method returns the
                    // empty table created before the loop.
                    if (!newpart.IsEmpty)
                        result = AppendRowsToTable(result, 
                                                newpart.AppendColumns(sideTable).AppendTableRow(keyTable.GetTableRow(k)));
                }

                return result;
             }
            catch (Exception exc)
            {
                 throw new Exception("SampleDatesMultiple(): Error occurred.\n" + exc.Message);
            }

            finally
            {
                ProtosHelp.ReleaseInstanceLock(PROCEDURE_NAME);
            }

         }

        /// <summary>
       /// 
       /// For each row in this table and for each <em>yearly</em> date in range between FirstDayOfRange and LastDayOfRange
       /// create a new row <code>t[i]</code> (lets denote today till end of <code>i</code> the date of a new row) and put it on the new table if the
       /// yearly date <code>i</code> such, that <code>date = distance(<code>date</code>, <code>t[i]</code>)</code> is so
       /// in sense of <code>search_logic</code>
       /// as small is in sense of <code>search_logic</code> and if <code>abs(distance(<code>date</code>, <code>t[i]</code>)) &lt;= MaxDistance</code>.
       /// </summary>
       /// <returns>
       /// 
/// Let the Tbl be the table Table calling this method.
/// <br/>
///  <b>Precondition: </b >
/// : SourceDateFeidl and TargetDateField are column names in new and Tbl and the columns
/// have the attribute date. The AllowMonthDays is a vector of positive integers  each lesz than 32
/// and minimal 1. The AllowWeekDays is a vector of digits each  from 0 to 6. The sets indicate monthly day or 
/// week day numbers wich are to selecte.
/// <br/>
/// <b>Postcondition: </b ><br/>
/// Return a differently ordered table, so that 'SourceDateField' goes with 'TargetDateField' in that manner
/// that  'SourceDateField' lies in the allowed range, it is at least the same as  'TargetDateField' which 
/// lies  in the range too. There exists an index set Days monday which is such. that days are allowed, it is for each day 
/// <code>i</code> in Days among all day in Tbl which of this days distance to <code>Date(i)</code> between
/// 'SelectDatesField' and TargetDateField is minimal, but smallest as <code>Date(i)</code>,   
/// with SourceDateField <code>Date(i)</code> following wrt
/// to the UserDefinedDateTimes. The Table returned has the ordering of the index set. All the resting days
/// in Tbl were deleted.
       /// </returns>
       [MethodImpl(MethodImplOptions.NoInlining)]
       internal MatrixTable SampleYearlyDatesCore(string SourceDateField, string TargetDateField,
           int FirstDayOfRange, int LastDayOfRange, SearchLogic search_logic, int MaxDistance,
           NumVector AllowYearDays, NumVector AllowWeekDays, PeriodCondition PeriodCond = PeriodCondition.None)
        {
            if (SourceDateField == null || SourceDateField == "")
            {
                throw new Exception("SampleDatesYearly_A(): Missing date column in input table.");
            }

            if (TargetDateField == null || TargetDateField == "" )
            {
                throw new Exception("SampleDatesYearly_A(): Missing new date column in input table.");
            }

            if (!HasField(SourceDateField))
            {
                throw new Exception("SampleDatesMultiple(): column with name SourceDateField=" + SourceDateField + " is missing.");
            }

            if (HasField(TargetDateField))
            {
                throw new Exception("SampleDatesMultiple(): there is already a column with name TargetDateField=" + TargetDateField + ".");
            }

            MetaData tblMetaData = metaData;

            if (tblMetaData.GetFieldType(SourceDateField) != FieldType.DateAttribute)
            {
                throw new Exception("SampleDatesMultiple(): The SourceDateField=" + SourceDateField + " in the table is not of type DateAttribute.");
            }

            // Same as in the quarterly core: the metadata keeps TargetDateField even if a later
            // step throws, and the check below catches a clashing older type.
            tblMetaData.AddFieldIfNew(TargetDateField, FieldType.DateAttribute);

            if (tblMetaData.GetFieldType(TargetDateField) != FieldType.DateAttribute)
            {
                throw new Exception("SampleDatesMultiple(): The TargetDateField=" + TargetDateField + " is not of type DateAttribute.");
            }

            if (TextAttributeFields.nLength + NumAttributeFields.nLength < 2)
            {
                throw new Exception("SampleDatesMultiple(): The table must have at least two attribute fields.");
            }

            string PROCEDURE_NAME = MethodInfo.GetCurrentMethod().Name;

            // The lock is released in the finally block whether the method returns or throws.
            ProtosHelp.AcquireInstanceLock(PROCEDURE_NAME);

            try
            {
                NumVector SampleDates;

                // The yearly samples depend only on the range and the allowed day sets, so an
                // empty vector stops the method with an error.
                DateFunctions.GenerateYearlySampleDates(FirstDayOfRange, LastDayOfRange, AllowYearDays, AllowWeekDays, out SampleDates);


                if (SampleDates == null || SampleDates.IsEmpty)
                {
                    throw new Exception("Probably the DateField column is missing, or there are not enough yearly samples. " +
                        "This sampling rule doesn't make sense.");

                }

                TableFields subTableFields = TableFields.CreateEmptyTableFields(tblMetaData);

                subTableFields.AddNewField(SourceDateField);

                TextVector keyFigColumns = keyFigureFields;

                for (int i = 0; i < keyFigColumns.nLength; i++)
                {
                    subTableFields.AddNewField(keyFigColumns[i]);
                }

                MatrixTable SourceTable = this;

                MatrixTable keyTable;
                MatrixTable[] subTables;

                // subTables[k] and keyTable row k must describe the same group, because the loop
                // below pairs them by index.
                SplitByFieldSet(SourceTable, subTableFields, out keyTable, out subTables);

                MatrixTable result = new MatrixTable();

                TextVector columnRemove = TextVector.SetDifference(SourceTable.ColumnNames,
                                                                subTableFields.ColumnNames);

                bool ok = true;
                string error_message = "";
                TableFields newfields = TableFields.CreateEmptyTableFields(tblMetaData);

                // The order must match TargetMatrix below: sample dates first, matched source
                // dates second.
                newfields.AddNewField(TargetDateField);
                newfields.AddNewField(SourceDateField);

                for (int k = 0; k < subTables.Length; k++)
                {
                    NumVector SourceDates = subTables[k].GetColumnNumericAttribute(SourceDateField);

                    NumVector result_SourceDate;
                    NumVector result_RowIndices;

                    // Matching runs per group, and result_RowIndices points into subTables[k].
                    DateFunctions.FindDatesInVector(SourceDates, SampleDates, search_logic, PeriodCond, MaxDistance,
                       out result_SourceDate, out result_RowIndices, out ok, out error_message);

                    // A failure in one group discards the whole result.
                    if (!ok)
                    {
                        throw new Exception("SampleDatesMultiple(): Search of the dates failed.\n" + error_message + "\n");
                    }

                    // Each group contributes one row per yearly sample date.
                    NumMatrix TargetMatrix = NumMatrix.AppendMatrix(
                        NumVector.VectorToOneDimMatrix(SampleDates, RowColDirection.ColByCol),
                        NumVector.VectorToOneDimMatrix(result_SourceDate, RowColDirection.ColByCol),
                        MatrixAlignment.nHorizontal);

                    MatrixTable sideTable;

                    if (!keyFigColumns.IsEmpty && keyFigColumns.nLength > 0)
                        sideTable = subTables[k].SelectRows(result_RowIndices).SelectColumns(keyFigColumns);
                    else
                        sideTable = new MatrixTable();

                    MatrixTable newpart = CreateTableWithMatrices_A(newfields, new TextMatrix(), TargetMatrix, new KeyMatrix());

                    if (!newpart.IsEmpty)
                        result = AppendRowsToTable(result,
                                                newpart.AppendColumns(sideTable).AppendTableRow(keyTable.GetTableRow(k)));
                }

                return result;

            }
            catch (Exception exc)
            {
                // Every inner failure leaves as a plain Exception that carries only the message.
                throw new Exception("SampleDatesMultiple(): Error occurred.\n" + exc.Message);
            }

            finally
            {
                ProtosHelp.ReleaseInstanceLock(PROCEDURE_NAME);
            }

        }
 
       /// <summary>
       /// 
       /// For each row in this table and for each <em>monthly</em> date in range between FirstDayOfRange and LastDayOfRange
       /// create a new row <code>t[i]</code> (lets denote today till end of <code>i</code> the date of a new row) and put it on the new table if the
       /// monthly date <code>i</code>  such, that <code>date = distance(<code>date</code>, <code>t[i]</code>)</code> is so
       /// in sense of <code>search_logic</code>
       /// as small is in sense of <code>search_logic</code> and if <code>abs(distance(<code>date</code>, <code>t[i]</code>)) &lt;= MaxDistance</code>.
       /// </summary>
       /// <returns>
       /// 
/// Let the Tbl be the table Table calling this method.
/// <br/>
///  <b>Precondition: </b >
/// : SourceDateFeidl and TargetDateField are column names in new and Tbl and the columns
/// have the attribute date. The AllowMonthDays is a vector of positive integers  each lesz than 32
/// and minimal 1. The AllowWeekDays is a vector of digits each  from 0 to 6. The sets indicate monthly day or 
/// week day numbers wich are to selecte.
/// <br/>
/// <b>Postcondition: </b ><br/>
/// Return a differently ordered table, so that 'SourceDateField' goes with 'TargetDateField' in that manner
/// that  'SourceDateField' lies in the allowed range, it is at least the same as  'TargetDateField' which 
/// lies  in the range too. There exists an index set Days monday which is such. that days are allowed, it is for each day 
/// <code>i</code> in Days among all day in Tbl which of this days distance to <code>Date(i)</code> between
/// 'SelectDatesField' and TargetDateField is minimal, but smallest as <code>Date(i)</code>,   
/// with SourceDateField <code>Date(i)</code> following wrt
/// to the UserDefinedDateTimes. The Table returned has the ordering of the index set. All the resting days
/// in Tbl were deleted.
       /// </returns>
       [MethodImpl(MethodImplOptions.NoInlining)]
       internal MatrixTable SampleMonthlyDatesCore(string SourceDateField, string TargetDateField, 
           int FirstDayOfRange, int LastDayOfRange, SearchLogic search_logic, int MaxDistance, 
               NumVector AllowMonthDays, NumVector AllowWeekDays, PeriodCondition PeriodCond = PeriodCondition.None)
        {
            if (SourceDateField == null || SourceDateField == "")
            {
                throw new Exception("SampleDatesMonthly_A(): Missing date column in input table.");
            }

            if (TargetDateField == null || TargetDateField == "")
            {
                throw new Exception("SampleDatesMonthly_A(): Missing new date column in input table.");
            }

            if (!HasField(SourceDateField))
            {
                throw new Exception("SampleDatesMultiple(): column with name SourceDateField=" + SourceDateField + " is missing.");
            }

            if (HasField(TargetDateField))
            {
                throw new Exception("SampleDatesMultiple(): there is already a column with name TargetDateField=" + TargetDateField + ".");
            }

            MetaData tblMetaData = metaData;

            if (tblMetaData.GetFieldType(SourceDateField) != FieldType.DateAttribute)
            {
                throw new Exception("SampleDatesMultiple(): The SourceDateField=" + SourceDateField + " in the table is not of type DateAttribute.");
            }

            // Same as in the quarterly core: the metadata keeps TargetDateField even if a later
            // step throws, and the check below catches a clashing older type.
            tblMetaData.AddFieldIfNew(TargetDateField, FieldType.DateAttribute);

            if (tblMetaData.GetFieldType(TargetDateField) != FieldType.DateAttribute)
            {
                throw new Exception("SampleDatesMultiple(): The TargetDateField=" + TargetDateField + " is not of type DateAttribute.");
            }

            if (TextAttributeFields.nLength + NumAttributeFields.nLength < 2)
            {
                throw new Exception("SampleDatesMultiple(): The table must have at least two attribute fields.");
            }

            string PROCEDURE_NAME = MethodInfo.GetCurrentMethod().Name;

             // The lock is released in the finally block whether the method returns or throws.
             ProtosHelp.AcquireInstanceLock(PROCEDURE_NAME);
                    
            try
            {
                NumVector SampleDates;

                // The monthly samples depend only on the range and the allowed day sets, so an
                // empty vector stops the method with an error.
                DateFunctions.GenerateMonthlySampleDates(FirstDayOfRange, LastDayOfRange, 
                                AllowMonthDays, AllowWeekDays, out SampleDates);

                if (SampleDates == null || SampleDates.IsEmpty)
                {
                    throw new Exception("Probably the DateField column is missing, or there are not enough monthly samples. " +
                        "This sampling rule doesn't make sense.");

                }

                TableFields subTableFields = TableFields.CreateEmptyTableFields(tblMetaData);

                subTableFields.AddNewField(SourceDateField);

                TextVector keyFigColumns = keyFigureFields;

                for (int i = 0; i < keyFigColumns.nLength; i++)
                {
                    subTableFields.AddNewField(keyFigColumns[i]);
                }

                MatrixTable SourceTable = this;

                MatrixTable keyTable;
                MatrixTable[] subTables;

                // subTables[k] and keyTable row k must describe the same group, because the loop
                // below pairs them by index.
                SplitByFieldSet(SourceTable, subTableFields, out keyTable, out subTables);

                MatrixTable result = new MatrixTable();

                TextVector columnRemove = TextVector.SetDifference(SourceTable.ColumnNames,
                                                                subTableFields.ColumnNames);

                bool ok = true;
                string error_message = "";
                TableFields newfields =  TableFields.CreateEmptyTableFields(tblMetaData);

                // The order must match TargetMatrix below: sample dates first, matched source
                // dates second.
                newfields.AddNewField(TargetDateField);
                newfields.AddNewField(SourceDateField);

                for (int k = 0; k < subTables.Length; k++)
                {
                    NumVector SourceDates = subTables[k].GetColumnNumericAttribute(SourceDateField);

                    NumVector result_SourceDate;
                    NumVector result_RowIndices;

                    // Matching runs per group, and result_RowIndices points into subTables[k].
                    DateFunctions.FindDatesInVector(SourceDates, SampleDates, search_logic, PeriodCond, MaxDistance, 
                       out result_SourceDate, out result_RowIndices, out ok, out error_message);

                    // A failure in one group discards the whole result.
                    if (!ok)
                    {
                        throw new Exception("SampleDatesMultiple(): Search of the dates failed.\n" + error_message + "\n");
                    }

                    // Each group contributes one row per monthly sample date.
                    NumMatrix TargetMatrix = NumMatrix.AppendMatrix(
                        NumVector.VectorToOneDimMatrix(SampleDates, RowColDirection.ColByCol),
                        NumVector.VectorToOneDimMatrix(result_SourceDate, RowColDirection.ColByCol), 
                        MatrixAlignment.nHorizontal);

                    MatrixTable sideTable;

                    if (!keyFigColumns.IsEmpty && keyFigColumns.nLength > 0)
                        sideTable = subTables[k].SelectRows(result_RowIndices).SelectColumns(keyFigColumns);
                    else
                        sideTable = new MatrixTable();
                                 
                    MatrixTable newpart = CreateTableWithMatrices_A(newfields, new TextMatrix(), TargetMatrix, new KeyMatrix());

                    if (!newpart.IsEmpty)
                        result = AppendRowsToTable(result, 
                                                newpart.AppendColumns(sideTable).AppendTableRow(keyTable.GetTableRow(k)));
                }

                return result;

             }
            catch (Exception exc)
            {
                 // Every inner failure leaves as a plain Exception that carries only the message.
                 throw new Exception("SampleDatesMultiple(): Error occurred.\n" + exc.Message);
            }

            finally
            {
                ProtosHelp.ReleaseInstanceLock(PROCEDURE_NAME);
            }

         }        
        
        /// <summary>
       /// 
       /// For each row in this table and for each <em>quarterly</em> date in range between FirstDayOfRange and LastDayOfRange
       /// create a new row <code>t[i]</code> (lets denote today till end of <code>i</code> the date of a new row) and put it on the new table if the
       /// quarterly date <code>i</code> such, that <code>date = distance(<code>date</code>, <code>t[i]</code>)</code> is so
       /// in sense of <code>search_logic</code>
       /// as small is in sense of <code>search_logic</code> and if <code>abs(distance(<code>date</code>, <code>t[i]</code>)) &lt;= MaxDistance</code>.
       /// </summary>
       /// <returns>
       /// 
/// Let the Tbl be the table Table calling this method.
/// <br/>
///  <b>Precondition: </b >
/// : SourceDateFeidl and TargetDateField are column names in new and Tbl and the columns
/// have the attribute date. The AllowMonthDays is a vector of positive integers  each lesz than 32
/// and minimal 1. The AllowWeekDays is a vector of digits each  from 0 to 6. The sets indicate monthly day or 
/// week day numbers wich are to selecte.
/// <br/>
/// <b>Postcondition: </b ><br/>
/// Return a differently ordered table, so that 'SourceDateField' goes with 'TargetDateField' in that manner
/// that  'SourceDateField' lies in the allowed range, it is at least the same as  'TargetDateField' which 
/// lies  in the range too. There exists an index set Days monday which is such. that days are allowed, it is for each day 
/// <code>i</code> in Days among all day in Tbl which of this days distance to <code>Date(i)</code> between
/// 'SelectDatesField' and TargetDateField is minimal, but smallest as <code>Date(i)</code>,   
/// with SourceDateField <code>Date(i)</code> following wrt
/// to the UserDefinedDateTimes. The Table returned has the ordering of the index set. All the resting days
/// in Tbl were deleted.
       /// </returns>
       [MethodImpl(MethodImplOptions.NoInlining)]
       public static MatrixTable SampleDatesQuarterly_A(MatrixTable Tbl, string SourceDateField, string TargetDateField, 
           int FirstDayOfRange, int LastDayOfRange, SearchLogic search_logic, int MaxDistance, 
               NumVector AllowQuarterDays, NumVector AllowWeekDays, 
           PeriodCondition PeriodCond = PeriodCondition.None)
        {

            // Same guard as in the other entries. Field checks and locking happen in
            // SampleQuarterlyDatesCore.
            if (Tbl == null || Tbl.IsEmpty)
            {
                throw new Exception("SampleDatesQuarterly_A(): Missing or empty input table.");
            }

            return Tbl.SampleQuarterlyDatesCore(SourceDateField, TargetDateField, 
                FirstDayOfRange, LastDayOfRange, search_logic, MaxDistance, 
                    AllowQuarterDays, AllowWeekDays, PeriodCond);

        }

       /// <summary>
       /// Static entry for yearly sampling. It rejects a null or empty table and hands everything
       /// else to SampleYearlyDatesCore, which does the field checks and the locking.
       /// </summary>
       [MethodImpl(MethodImplOptions.NoInlining)]
       public static MatrixTable SampleDatesYearly_A(MatrixTable Tbl, string SourceDateField, string TargetDateField, 
           int FirstDayOfRange, int LastDayOfRange, SearchLogic search_logic, int MaxDistance, 
               NumVector AllowYearDays, NumVector AllowWeekDays, 
           PeriodCondition PeriodCond = PeriodCondition.None)
        {

            if (Tbl == null || Tbl.IsEmpty)
            {
                throw new Exception("SampleDatesYearly_A(): Missing or empty input table.");
            }

            return Tbl.SampleYearlyDatesCore(SourceDateField, TargetDateField, 
                FirstDayOfRange, LastDayOfRange, search_logic, MaxDistance, 
                    AllowYearDays, AllowWeekDays, PeriodCond);

        }

         #region Export and import

        [Obsolete]
        internal void WalkDataFrame() {
        
         new TableFrames.DataFrame(ColumnNames, textData, numData, keyData).WalkOwnTable();
        
        }

        /// <summary>
        /// Builds a new System.Data.DataTable with one column per table column and one row per
        /// table row, both kept in this table's order.
        /// </summary>
        public System.Data.DataTable ToDataTable() {
        
            
            try {
                System.Data.DataTable table = new System.Data.DataTable();

                // An empty MatrixTable gives a DataTable with no columns at all, not one that has
                // the column layout and zero rows.
                if (this.IsEmpty)
                {
                    return table;
                }

                FieldType ft;
                TextVector vec = ColumnNames;

                for (int i=0; i < vec.nLength; i++)
                {
                    ft=metaData.GetFieldType(vec[i]);
                    // Field types map to column types as follows: text to string, integer to int,
                    // date to DateTime, and key figure to double. Any other type aborts the
                    // export.
                    switch (ft)
                    {
                        case FieldType.TextAttribute:
                            table.Columns.Add(vec[i], typeof(string));
                            break;
                        case FieldType.IntegerAttribute:
                            table.Columns.Add(vec[i], typeof(int));
                            break;
                        case FieldType.DateAttribute:
                            table.Columns.Add(vec[i], typeof(System.DateTime));
                            break;
                        case FieldType.KeyFigure:
                            table.Columns.Add(vec[i], typeof(Double));
                            break;
                        default:
                             throw new FieldErrors.InvalidLayoutException();
                    }

                }

                for (int i=0; i<RowCount; i++)
                {
                    TableRow row = GetTableRow(i);

                    // Rows.Add() with no values appends a row filled with column defaults. Because
                    // the DataTable starts empty, Rows[i] is always the row just added, and the
                    // writes below rely on that.
                    table.Rows.Add();

                    for (int j = 0; j < vec.nLength; j++)
                    {
                        ft = metaData.GetFieldType(vec[j]);
                        switch (ft)
                        {
                            case FieldType.TextAttribute:
                                table.Rows[i][vec[j]] = row.ReadTextValue(vec[j]);
                                break;
                            case FieldType.IntegerAttribute:
                                table.Rows[i][vec[j]] = row.ReadNumValue(vec[j]);
                                break;
                            case FieldType.DateAttribute:
                                // Dates are held as day numbers and converted here, so the
                                // exported column is of type DateTime. On import such a column
                                // takes the DateToNumber path.
                                table.Rows[i][vec[j]] = DateFunctions.NumberToDate(row.ReadNumValue(vec[j]));
                                break;
                            case FieldType.KeyFigure:
                                table.Rows[i][vec[j]] = row.ReadKeyFigure(vec[j]);
                                break;
                            default:
                                throw new FieldErrors.InvalidLayoutException();
                        }

                    }
                }

                return table;
            }
            catch (Exception exc)
            {

                // Layout errors and conversion failures both leave as a plain Exception with this
                // prefix, and the InvalidLayoutException type is not kept.
                throw new Exception("ExportTo_DataTable(): Exception occured. \n" + exc.Message);
            }
        }

        /// <summary>
        /// tbl must not be null. The call is made on it directly, so a null raises
        /// NullReferenceException outside the catch in ToDataTable.
        /// </summary>
        public static System.Data.DataTable Export_To_DataTable(MatrixTable tbl) {
        
            
            return tbl.ToDataTable();
        }
 
        /// <summary>
        /// Initialize the MatrixTable with the values of a System.Data.DataTable
        /// </summary>
        /// <param name="dtable"></param>
        /// <param name="md"></param>
        /// <param name="TextReplaceNull"></param>
        /// <param name="NumReplaceNull"></param>
        /// <param name="KeyFigReplaceNull"></param>
        /// <returns></returns>
        public static MatrixTable Import_from_DataTable(System.Data.DataTable dtable, MetaData md,  
                                                            string TextReplaceNull = "NULL", int NumReplaceNull=0,
                                                                double KeyFigReplaceNull=0.0)
          {
              // A null table, or one without columns, yields an empty MatrixTable without
              // consulting md, and its rows are not looked at.
              if (dtable == null || dtable.Columns.Count == 0 )
              {
                  return new MatrixTable();
              }

            TableFields tblFields = new TableFields(md);
            
            FieldType ft;
            for (int i=0; i< dtable.Columns.Count; i++)
            {
                // The field type comes from md by column name. The DataColumn's own DataType is
                // looked at only for date columns.
                ft = md.GetFieldType(dtable.Columns[i].ColumnName);
                switch (ft)
                {
                    case FieldType.TextAttribute:
                    case FieldType.IntegerAttribute:
                    case FieldType.DateAttribute:
                    case FieldType.KeyFigure:
                        tblFields.AddNewField(dtable.Columns[i].ColumnName);
                        break;
                    // A name unknown to md aborts the import before any row is read. Other field
                    // types fall through without being added, and the default branch of the row
                    // loop skips them as well, so such columns are dropped.
                    case FieldType.Undefined:
                        throw new Exception("ImportFrom_DataTable() Column name=" + dtable.Columns[i].ColumnName +
                                            ", the column name is not contained in TableFields.");
                }
            }

            MatrixTable result = new MatrixTable(tblFields);

            String scell="";
            int icell=0;
            double xcell = 0.0;

                        try
                        {
                            for (int j = 0; j < dtable.Rows.Count; j++)
                            {
                                TableRow newline = new TableRow(tblFields);
                                for (int i = 0; i < dtable.Columns.Count; i++)
                                {
                                    ft = md.GetFieldType(dtable.Columns[i].ColumnName);
                                    switch (ft)
                                    {
                                        case FieldType.TextAttribute:
                                            // Both null and DBNull count as missing. Missing text
                                            // becomes TextReplaceNull, which defaults to the
                                            // literal NULL.
                                            if (dtable.Rows[j][i] == null || dtable.Rows[j][i] == DBNull.Value)
                                            {
                                                scell = TextReplaceNull;
                                            }
                                            else
                                                scell = dtable.Rows[j][i].ToString();
                                            newline.WriteTextValue(dtable.Columns[i].ColumnName.ToLower(), scell);
                                            break;
                                        case FieldType.IntegerAttribute:
                                            if (dtable.Rows[j][i] == null || dtable.Rows[j][i] == DBNull.Value)
                                            {
                                                // Missing integers become NumReplaceNull, which is 0
                                                // by default.
                                                icell = NumReplaceNull;
                                            }
                                            else
                                                icell = Convert.ToInt32(dtable.Rows[j][i].ToString());
                                            newline.WriteNumValue(dtable.Columns[i].ColumnName.ToLower(), icell);
                                            break;
                                        case FieldType.DateAttribute:
                                            if (dtable.Rows[j][i] == null || dtable.Rows[j][i] == DBNull.Value)
                                            {
                                                // Missing dates reuse NumReplaceNull as their day
                                                // number, since there is no separate default for
                                                // dates.
                                                icell = NumReplaceNull;
                                            }
                                            else if (dtable.Columns[i].DataType == typeof(System.DateTime))
                                                icell = DateFunctions.DateToNumber((DateTime)dtable.Rows[j][i]);
                                            else
                                                icell = Convert.ToInt32(dtable.Rows[j][i]);
                                            newline.WriteNumValue(dtable.Columns[i].ColumnName.ToLower(), icell);
                                            break;
                                        case FieldType.KeyFigure:
                                            if (dtable.Rows[j][i] == null || dtable.Rows[j][i] == DBNull.Value)
                                            {
                                                // Missing key figures become KeyFigReplaceNull,
                                                // which is 0.0 by default.
                                                xcell = KeyFigReplaceNull;
                                            }
                                            else
                                                xcell = Convert.ToDouble(dtable.Rows[j][i]);
                                            newline.WriteKeyFigure(dtable.Columns[i].ColumnName.ToLower(), xcell);
                                            break;
                                        default:
                                            break;
                                    }

                                }

                                // AppendRow returns the extended table, so result has to be
                                // reassigned for every row.
                                result = result.AppendRow(newline);
                            }
                        }
                        catch (Exception exc)
                        {
                            throw new Exception("ImportFrom_DataTable(): Exception occured. \n" + exc.Message);
                        }

                    // This check runs outside the try, so an exception from it reaches the caller
                    // without the ImportFrom_DataTable prefix.
                    ProtosHelp.ValidateRowCount(result);

                    return result;
        }
        #endregion

     }
}
