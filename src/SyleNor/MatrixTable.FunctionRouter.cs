/*
 * Static MatrixTable routines that split a base table into sub table units and run caller-supplied
 * functions over them. TransformSubMatrices and TransformSubTables call the function on every
 * unit. After each call they attach the matching row of the split-off base table and append the
 * outcome to a running result. The condition routers (FunctionRouterA, FunctionRouterB,
 * FunctionRouterC, MatrixFunctionRouterA) first validate their inputs. They then build one list of
 * base row indices per condition and pass those lists to ApplyTableFunctionsToGroups or
 * ApplySubMatrixFunctions. Each public method forwards its arguments unchanged to an internal
 * method. The two Transform cores hold a named instance lock for the whole call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SyleNor
{
    public sealed partial class MatrixTable
    {
        // CONDITIONAL composition and substitution of submatrices

        /// <summary>
        /// applies a matrix function to the numeric attributes and key figures
        /// of every sub table unit of a base table.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static MatrixTable TransformSubMatricesCore(
                                MatrixTable BaseTbl,

                                TextVector NumAttributesIn,
                                TextVector KeyFiguresIn,
                                TextVector NumAttributesOut,
                                TextVector KeyFiguresOut,

                                TransformSubMatrixFunc_OP MyMatrixFunc,

                                params object[] OtherParameters
                                )
        {
            // The running method's name, read by reflection, keys the instance lock. The same
            // string goes to the release in finally, so acquire and release use one key.
            // NoInlining keeps GetCurrentMethod from reporting a caller's name.
            string MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            // The lock is taken before the try block, so the finally release runs only once the
            // lock is held.
            ProtosHelp.AcquireInstanceLock(MethodName);

            // Any exception raised inside, including the validation throws below, is rethrown as a
            // new plain Exception. Its message is the inner message placed between two fixed
            // markers; only the message text is carried over.
            try
            {

                // A null or empty base table is rejected before any splitting is done.
                if (BaseTbl == null || BaseTbl.IsEmpty) { throw new Exception("B24pf62hpI"); };



                // A null input list is treated as empty, so a caller may pass only numeric
                // attributes or only key figures.
                if (NumAttributesIn == null) { NumAttributesIn = new TextVector(); }
                if (KeyFiguresIn == null) { KeyFiguresIn = new TextVector(); }

                // Names are lowercased before every check below. The lowered output names later
                // become the column names of each unit's result table.
                NumAttributesIn = TextVector.ToLowerLetters(NumAttributesIn);
                KeyFiguresIn = TextVector.ToLowerLetters(KeyFiguresIn);

                // The combined input list is used for the non-empty check and for working out the
                // forwarded columns.
                TextVector CombVecIn = TextVector.Append(NumAttributesIn, KeyFiguresIn);


                // At least one input column of either kind is required. If both lists are null,
                // both become empty and this throws.
                if (CombVecIn.IsEmpty) { throw new Exception("s56kMdkl9s"); };

                // Duplicates are rejected within each list. The containment checks that follow tie
                // numeric attributes to NumAttributeFields and key figures to KeyFigureFields.
                if (!NumAttributesIn.IsEmpty && !TextVector.IsUnique(NumAttributesIn))
                { throw new Exception("MpLfxYF2Y4"); }

                if (!KeyFiguresIn.IsEmpty && !TextVector.IsUnique(KeyFiguresIn))
                { throw new Exception("7llyF3oLvT"); }

                // Every requested numeric input must be one of the base table's numeric attribute
                // fields. IfV2containsV1 tests whether its second argument holds the first.
                if (!Vector<string>.IfV2containsV1(NumAttributesIn, BaseTbl.NumAttributeFields))
                { throw new Exception("ZxXHu0YraO"); }

                if (!Vector<string>.IfV2containsV1(KeyFiguresIn, BaseTbl.KeyFigureFields))
                { throw new Exception("fZccglhjXC"); }


                // Output lists get the same null-to-empty and lowercasing treatment as the inputs.
                if (NumAttributesOut == null) { NumAttributesOut = new TextVector(); }
                if (KeyFiguresOut == null) { KeyFiguresOut = new TextVector(); }

                NumAttributesOut = TextVector.ToLowerLetters(NumAttributesOut);
                KeyFiguresOut = TextVector.ToLowerLetters(KeyFiguresOut);

                TextVector CombVecOut = TextVector.Append(NumAttributesOut, KeyFiguresOut);


                // The function must write to at least one output column.
                if (CombVecOut.IsEmpty) { throw new Exception("gRnHs7x9fv"); };

                if (!NumAttributesOut.IsEmpty && !TextVector.IsUnique(NumAttributesOut))
                { throw new Exception("mmifD5LCy0"); }

                if (!KeyFiguresOut.IsEmpty && !TextVector.IsUnique(KeyFiguresOut))
                { throw new Exception("7lKgtGoOjI"); }


                // Output numeric attributes are checked against the metadata's integer and date
                // attributes, not against the base table's columns. An output may therefore name a
                // field that the base table does not hold.
                if (!Vector<string>.IfV2containsV1(NumAttributesOut, TextVector.Append(BaseTbl.metaData.IntegerAttributes, BaseTbl.metaData.DateAttributes)))
                { throw new Exception("BR4Aq0CUXj"); }

                // Output key figures must be key figures declared in the shared metadata.
                if (!Vector<string>.IfV2containsV1(KeyFiguresOut, BaseTbl.metaData.KeyFigures))
                { throw new Exception("neqICAUZIp"); }



                // here we verify that all columns not in input are forwarded to output:

                TextVector ForwardedColumns = TextVector.SetDifference(BaseTbl.ColumnNames, CombVecIn);
                // An output may not reuse a base column that is outside the input set. Example:
                // base columns {region, year, price, qty}, inputs {price}, outputs {qty}. The
                // forwarded set is {region, year, qty}, which overlaps {qty}, so this throws.
                if (!TextVector.Intersection(ForwardedColumns, CombVecOut).IsEmpty) { throw new Exception("bpPWDXvOjD"); }


                // The split uses no text attributes and only the input numeric attributes and key
                // figures as the unit's fields.
                TableFields SubTableFieldUnits = TableFields.CreateTableFields(BaseTbl.metaData,
                                                                                 new TextVector(),
                                                                                 NumAttributesIn,
                                                                                 KeyFiguresIn);



                // create base sub matrix units:

                MatrixTable SubBaseTbl;
                // SubTableUnits[i] is paired by index with row i of SubBaseTbl. The loop below
                // depends on that pairing when it calls GetTableRow(i).
                MatrixTable[] SubTableUnits;




                // SplitByFieldSet fills both out arguments from BaseTbl and the field set built
                // above.
                SplitByFieldSet(BaseTbl,
                                             SubTableFieldUnits,
                                             out SubBaseTbl,
                                             out SubTableUnits);



                // execute base on every sub table


                NumMatrix SubNumMatrixOut;
                // The output matrices are reassigned by the delegate on every pass of the loop.
                KeyMatrix SubKeyMatrixOut;

                MatrixTable ReturnTable;
                // The result starts as an empty table and grows by one appended block per unit.
                MatrixTable ResultTbl = new MatrixTable();

                // The function runs once per unit, in unit order. The block order in ResultTbl
                // follows that order.
                for (int i = 0; i < SubTableUnits.Length; i++)
                {

                    // Only the unit's numeric attribute matrix and key figure matrix reach the
                    // function.
                    NumMatrix NumValues = SubTableUnits[i].NumAttribValues;
                    KeyMatrix KeyValues = SubTableUnits[i].KeyFigValues;


                    // The same OtherParameters array is passed to every call.
                    MyMatrixFunc(NumValues, KeyValues, out SubNumMatrixOut, out SubKeyMatrixOut, OtherParameters);



                    // initialize empty matrices:

                    if (SubNumMatrixOut == null) { SubNumMatrixOut = new NumMatrix(); }
                    // A null output becomes an empty matrix, so a function may return only numeric
                    // attributes or only key figures.
                    if (SubKeyMatrixOut == null) { SubKeyMatrixOut = new KeyMatrix(); }



                    // security paranoia: check all outputs for dimensions:

                    if (SubNumMatrixOut.nCols != NumAttributesOut.nLength) { throw new Exception("Mi3vXy7rr9"); }
                    // Each output matrix needs exactly one column per output name. Example:
                    // NumAttributesOut with two names requires SubNumMatrixOut.nCols == 2.
                    if (SubKeyMatrixOut.nCols != KeyFiguresOut.nLength) { throw new Exception("94pwScqiyc"); }

                    // Row counts must agree unless one side has zero rows. For example, 3 and 0
                    // passes, but 3 and 4 throws.
                    if ((SubNumMatrixOut.nRows != 0) && (SubKeyMatrixOut.nRows != 0) && (SubNumMatrixOut.nRows != SubKeyMatrixOut.nRows))
                    { throw new Exception("Ek4WfR8pZm"); };



                    // form new table:


                    ReturnTable = new MatrixTable(BaseTbl.metaData, TextVector.Append(NumAttributesOut, KeyFiguresOut), new TextMatrix(), SubNumMatrixOut, SubKeyMatrixOut);


                    // Row i of SubBaseTbl, the row paired with unit i, is attached to the unit's
                    // result table before it is appended to the running result.
                    ResultTbl = AppendRowsToTable(ResultTbl, ReturnTable.AppendTableRow(SubBaseTbl.GetTableRow(i)));
                }


                // If the split yields no units, the loop never runs and an empty MatrixTable is
                // returned.
                return ResultTbl;


            }
            catch (Exception ErrorMes)
            { throw new Exception("Yt1HcN6sBq" + ErrorMes.Message + "o9UdKx3VaJ"); }
            finally
            {
                // Release runs on normal return and on every exception, with the same name used to
                // acquire the lock.
                ProtosHelp.ReleaseInstanceLock(MethodName);
            }


        }


        /// <summary>
        /// The public entry point passes its arguments straight to TransformSubMatricesCore.
        /// Validation, locking and error wrapping all happen there.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static MatrixTable TransformSubMatrices(
                                    MatrixTable Tbl,

                                    TextVector NumAttributesIn,
                                    TextVector KeyFiguresIn,
                                    TextVector NumAttributesOut,
                                    TextVector KeyFiguresOut,

                                    TransformSubMatrixFunc_OP MyMatrixFunc,

                                    params object[] OtherParameters
                                    )
        {
            return TransformSubMatricesCore(Tbl,
                                 NumAttributesIn,
                                 KeyFiguresIn,
                                 NumAttributesOut,
                                 KeyFiguresOut,
                                 MyMatrixFunc,
                                 OtherParameters);
        }


        /// <summary>
        /// applies a table function to every sub table unit of a base table
        /// and concatenates the results.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static MatrixTable TransformSubTablesCore(
                                MatrixTable BaseTbl,
                                TableFields SubTableFields,
                                TransformTableFunc_OP MyTableFunc,
                                params object[] OtherParameters)
        {
            // This method follows the same lock scheme as TransformSubMatricesCore: a
            // reflection-derived name, acquisition before try, release in finally.
            string MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            ProtosHelp.AcquireInstanceLock(MethodName);

            try
            {

                // An empty base table fails before the field set is looked at.
                if (BaseTbl == null || BaseTbl.IsEmpty) { throw new Exception("Wq2NcK7uHe"); }

                // The caller's field set decides how the table is split, so it must hold at least
                // one field.
                if (SubTableFields == null || SubTableFields.IsEmpty)
                { throw new Exception("rD5TyP3mXa"); }

                // Every column of the field set must exist in the base table, as the check below
                // requires.
                TextVector SubTableColumns = SubTableFields.ColumnNames;

                // verify that BaseTbl contains all fields in SubTableFields:
                if (!Vector<string>.IfV2containsV1(SubTableColumns, BaseTbl.ColumnNames)) { throw new Exception("Gj8LsV1oQf"); }



                MatrixTable SubBaseTbl;
                MatrixTable[] SubTableUnits;

                // SplitByFieldSet pairs each unit with one row of SubBaseTbl by index, as in
                // TransformSubMatricesCore.
                SplitByFieldSet(BaseTbl,
                                             SubTableFields,
                                             out SubBaseTbl,
                                             out SubTableUnits);


                MatrixTable ResultTbl = new MatrixTable();
                MatrixTable ReturnTable;
                TextVector ForwardedColumns;
                // The overlap check runs only for the first non-empty result. Columns of later
                // results are not compared.
                bool OutputColumnsChecked = false;

                for (int i = 0; i < SubTableUnits.Length; i++)
                {
                    // The function gets the whole unit table plus the shared OtherParameters
                    // array.
                    ReturnTable = MyTableFunc(SubTableUnits[i], OtherParameters);

                    // A null result is treated as an empty table, so it is skipped by the checks
                    // and the append below.
                    if (ReturnTable == null) { ReturnTable = new MatrixTable(); }

                    // output columns must not overlap with the forwarded columns:

                    if (!ReturnTable.IsEmpty && !OutputColumnsChecked)
                    {
                        // Forwarded columns are the base columns outside the split fields.
                        // Example: base {region, month, sales} split by {sales} gives forwarded
                        // {region, month}. A result containing a month column would then throw.
                        ForwardedColumns = TextVector.SetDifference(BaseTbl.ColumnNames, SubTableFields.ColumnNames);

                        if (!TextVector.Intersection(ForwardedColumns, ReturnTable.ColumnNames).IsEmpty)
                        { throw new Exception("c6ZbMh4RwE"); }

                        OutputColumnsChecked = true;
                    }

                    // A unit whose function returns null or an empty table adds no rows, so that
                    // unit drops out of the result.
                    if (!ReturnTable.IsEmpty)
                    {
                        ResultTbl = AppendRowsToTable(ResultTbl, ReturnTable.AppendTableRow(SubBaseTbl.GetTableRow(i)));
                    }
                }

                // If every function call returns an empty result, the returned table is empty.
                return ResultTbl;

            }
            catch (Exception ErrorMes)
            { throw new Exception("Pn3XeU9tKd" + ErrorMes.Message + "v7AqJy2LgS"); }
            finally
            {
                ProtosHelp.ReleaseInstanceLock(MethodName);
            }
        }


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static MatrixTable TransformSubTables(
                            MatrixTable Tbl,
                            TableFields SubTableFields,
                            TransformTableFunc_OP MyTableFunc,
                            params object[] OtherParameters)
        {
            // This forwards unchanged to TransformSubTablesCore.
            return TransformSubTablesCore(Tbl,
                                 SubTableFields,
                                 MyTableFunc,
                                 OtherParameters);
        }


        /// <summary>
        /// matrix operation routing,
        /// maximum routing capabilities:
        /// apply a specified operation to a submatrix of a base table
        /// dependent on certain conditions.
        /// the submatrix may be changed by that operation.
        /// a lookup table controls which conditions corresponds to which operation.
        /// conditions may be composite of any number of single conditions.
        /// a 'joker' is provided to substitute missing lookup condition values.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static MatrixTable ApplyTableFunctionsByCondition(
                            MatrixTable BaseTbl,
                            TableFields SubTableFields,
                            MatrixTable CondTbl,
                            TransformTableFunc_OP[] MyTableFuncList,
                            MatrixTable AssocTbl,

                            bool JokerMatchesAllvalues = false,
                            string TextJoker = "ALL",
                            int NumJoker = 0,
                            bool FirstMatchOnly = false,


                            params object[][] OtherParametersList)
        {
            // *----------------------------------------------------------------*//
            // *----------------------------------------------------------------*//
            //*============= Integrity checks ==================================*//

            try
            {

                // Unlike the Transform cores, this method takes no instance lock. Its validation
                // throws are still wrapped by the catch below.
                if (BaseTbl == null || BaseTbl.IsEmpty) { throw new Exception("KsMMS7rNjp"); }

                if (SubTableFields == null || SubTableFields.IsEmpty)
                { throw new Exception("LdtLIS8cCf"); }

                // The condition table needs at least one row and at least one text or numeric
                // attribute field to match on.
                if (CondTbl == null || CondTbl.IsEmpty || (CondTbl.RowCount == 0) || (TextVector.Append(CondTbl.TextAttributeFields, CondTbl.NumAttributeFields).nLength == 0))
                { throw new Exception("mDAWuuaBZT"); }
                TextVector SubTableColumns = SubTableFields.ColumnNames;
                // verify that BaseTbl contains all fields in SubTableFields:
                if (!Vector<string>.IfV2containsV1(SubTableColumns, BaseTbl.ColumnNames)) { throw new Exception("Ab6jaapZAL"); }

                // BaseTbl, CondTbl and SubTableFields must share the same metaData, compared with
                // the != operator of its type.
                if (BaseTbl.metaData != CondTbl.metaData) { throw new Exception("EcZZcPAO7C"); }
                if (BaseTbl.metaData != SubTableFields.metaData) { throw new Exception("dRRQSGEhKI"); }

                // AssocTbl is optional. When it is null or empty, its metadata is not checked.
                if ((AssocTbl != null) && (!AssocTbl.IsEmpty) && (BaseTbl.metaData != AssocTbl.metaData))
                { throw new Exception("hfZT10x3IY"); }

                // here both tables must have the same metadata





                // check contained column names:

                TextVector ConditionAttributes = TextVector.Append(BaseTbl.TextAttributeFields, BaseTbl.NumAttributeFields);
                // OutputAttributesAll collects the condition table's attribute fields, which are
                // the columns conditions are written in.
                TextVector OutputAttributesAll = TextVector.Append(CondTbl.TextAttributeFields, CondTbl.NumAttributeFields);
                TextVector BaseAttributesAll = TextVector.Append(SubTableFields.TextAttributes, SubTableFields.NumAttributes);
                // AssocAttributesAll is never null after this line; a missing AssocTbl yields an
                // empty vector.
                TextVector AssocAttributesAll = (AssocTbl == null) ? new TextVector() : TextVector.Append(AssocTbl.TextAttributeFields, AssocTbl.NumAttributeFields);



                // determine paired Argument attributes, which are not conditions:
                // note that the filed attributes of a MatrixTable have no duplicates

                TextVector ArgumentAttributeFields = TextVector.SetDifference(ConditionAttributes, BaseAttributesAll);

                // Argument attributes are the base attributes outside the split fields. Example:
                // base attributes {region, product, month} split by {month} gives arguments
                // {region, product}. If every base attribute is a split field, nothing is left to
                // match and this throws.
                if (ArgumentAttributeFields.IsEmpty) { throw new Exception("pLX69sTYgQ"); }

                // check, if CondOutputs contains Attribs:

                if (!Vector<string>.IfV2containsV1(OutputAttributesAll, ArgumentAttributeFields)) { throw new Exception("7JCttJaYCj"); }




                // length of function list == 1 means function is always applied:

                if ((MyTableFuncList == null) || ((MyTableFuncList.Length != 1) && (MyTableFuncList.Length != CondTbl.RowCount)))
                { throw new Exception("OoQbOi2y7F"); }


                // As with the function list just above, OtherParametersList holds one entry shared
                // by all condition rows or one entry per row. It may also be null or empty.
                if ((OtherParametersList != null) && (OtherParametersList.Length != 0) && ((OtherParametersList.Length != 1) && (OtherParametersList.Length != CondTbl.RowCount)))
                { throw new Exception("Trewj1bWbw"); }



                // AssocTbl, when given, has either one row or one row per function. Example: with
                // three functions it needs one or three rows.
                if ((AssocTbl != null) && (!AssocTbl.IsEmpty) && (AssocTbl.RowCount != 1) && (AssocTbl.RowCount != MyTableFuncList.Length))
                { throw new Exception("1UpPDKua36"); }


                if ((AssocAttributesAll != null) && (!AssocAttributesAll.IsEmpty))
                {
                    // An association attribute may not also be an argument attribute.
                    if (!TextVector.Intersection(ArgumentAttributeFields, AssocAttributesAll).IsEmpty)

                    {
                        throw new Exception("oga2o2Lcdo");
                    }
                }

                // now integrity checks ok.
                // *========= End of integrity checks =======================* //




                // match condition units and base matrix

                List<int>[] IdxList_between_CondAndBase;
                List<int>[] IdxList_remaining_CondUnits;



                // Rows of BaseTbl are matched against each condition row. JokerMatchesAllvalues,
                // TextJoker and NumJoker govern placeholder condition values and default to off,
                // "ALL" and 0. Only the first out list is passed on.
                BaseTbl.ComputeRowMatches(CondTbl, out IdxList_between_CondAndBase, out IdxList_remaining_CondUnits, JokerMatchesAllvalues, TextJoker, NumJoker);


                // The matched index lists, functions, associations and parameter lists go to
                // ApplyTableFunctionsToGroups. FirstMatchOnly is passed through unchanged.
                return ApplyTableFunctionsToGroups(BaseTbl,

                                    SubTableFields,

                                    IdxList_between_CondAndBase,

                                    MyTableFuncList,


                                    AssocTbl,

                                    FirstMatchOnly,

                                    OtherParametersList);






            }
            catch (Exception ErrorMes)
            { throw new Exception("J7Jtpt3yXA" + ErrorMes.Message); }


        }




        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static MatrixTable FunctionRouterA(
                            // base:
                            MatrixTable BaseTbl,
                            TableFields SubTableFields,

                            // conditions:
                            MatrixTable CondTbl,

                            // operations:
                            TransformTableFunc_OP[] MyTableFuncList,

                            // associations between cond and operations:
                            MatrixTable AssocTbl,

                            bool JokerMatchesAllvalues = false,
                            string TextJoker = "ALL",
                            int NumJoker = 0,
                            bool FirstMatchOnly = false,

                            params object[][] OtherParametersList
                            )
        {
            // This forwards every argument, including the joker settings and FirstMatchOnly, to
            // ApplyTableFunctionsByCondition.
            return ApplyTableFunctionsByCondition(BaseTbl,
                                 SubTableFields,
                                 CondTbl,
                                 MyTableFuncList,
                                 AssocTbl,
                                 JokerMatchesAllvalues,
                                 TextJoker,
                                 NumJoker,
                                 FirstMatchOnly,
                                 OtherParametersList);
        }




        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static MatrixTable ApplyTableFunctionsByConditionLists(
                            // base tbl

                            MatrixTable BaseTbl,
                            TableFields SubTableFields,

                            // conditions, operations and associations:


                            ConditionList[] ConditionListArray,
                            TransformTableFunc_OP[] MyTableFuncList,
                            MatrixTable AssocTbl,


                            // matching settings:

                            bool FirstMatchOnly = false,
                            bool IgnoreHierarchy = true,
                            bool ErrorIfConditionNotRelevant = false,

                            // need to be before param array, to set default values rightly:
                            params object[][] OtherParametersList)
        {
            // *----------------------------------------------------------------*//
            // *----------------------------------------------------------------*//
            //*============= Integrity checks ==================================*//

            try
            {

                // The checks here mirror ApplyTableFunctionsByCondition. Conditions come as
                // ConditionList objects, not as a condition table, so no condition-table metadata
                // is compared.
                if (BaseTbl == null || BaseTbl.IsEmpty) { throw new Exception("BuFxEZMqdi"); }




                // A split field set is required, because the function receives whole sub table
                // units grouped by it.
                if (SubTableFields == null || SubTableFields.IsEmpty)
                { throw new Exception("4g2bELWUuu"); }

                // The split field names are checked against the base table's column names in the
                // next statement.
                TextVector SubTableColumns = SubTableFields.ColumnNames;

                // verify that BaseTbl contains all fields in SubTableFields:
                if (!Vector<string>.IfV2containsV1(SubTableColumns, BaseTbl.ColumnNames)) { throw new Exception("VosZdGxqvP"); }



                // An optional association table must share BaseTbl's metadata. Null or empty skips
                // this check.
                if ((AssocTbl != null) && (!AssocTbl.IsEmpty) && (BaseTbl.metaData != AssocTbl.metaData))
                { throw new Exception("V4jqgwUevp"); }



                // The split field set must share the base table's metadata.
                if (BaseTbl.metaData != SubTableFields.metaData) { throw new Exception("egQ9AXpu5P"); }

                // all tables must have the same metadata





                if (ConditionListArray == null || ConditionListArray.Length == 0)
                { throw new Exception("wf2nZ3Yh7t"); }


                // check contained column names:

                TextVector ConditionAttributes = TextVector.Append(BaseTbl.TextAttributeFields, BaseTbl.NumAttributeFields);
                // Subtable attributes are the text and numeric attributes of the split field set.
                // They are removed from the base attributes below.
                TextVector SubtableAttributes = TextVector.Append(SubTableFields.TextAttributes, SubTableFields.NumAttributes);
                // A missing association table yields an empty vector, so the overlap test below is
                // skipped.
                TextVector FunctionAttributes = (AssocTbl == null) ? new TextVector() : TextVector.Append(AssocTbl.TextAttributeFields, AssocTbl.NumAttributeFields);


                // determine paired Argument attributes, which are not conditions:

               TextVector ArgumentAttributeFields = TextVector.SetDifference(ConditionAttributes, SubtableAttributes);




                // There must be at least one base attribute outside the split fields for
                // conditions to be evaluated on.
                if (ArgumentAttributeFields.IsEmpty) { throw new Exception("KSz0vYf8JF"); }



                // length of function list == 1 means function is always applied:

                if ((MyTableFuncList == null) || ((MyTableFuncList.Length != 1) && (MyTableFuncList.Length != ConditionListArray.Length)))
                { throw new Exception("P3YzoqHcQc"); }



                // An association table has one row or one row per function.
                if ((AssocTbl != null) && (!AssocTbl.IsEmpty) && (AssocTbl.RowCount != 1) && (AssocTbl.RowCount != MyTableFuncList.Length))
                { throw new Exception("KekQBE7lTU"); }




                // FunctionAttributes is never null here; only the empty case skips the test.
                if ((FunctionAttributes != null) && (!FunctionAttributes.IsEmpty))
                {
                    // Attributes used for associations may not be argument attributes.
                    if (!TextVector.Intersection(ArgumentAttributeFields, FunctionAttributes).IsEmpty)
                    {
                        // This throw is reached when an association attribute is also an argument
                        // attribute.
                        throw new Exception("BsXoHOyei8");
                    }

                }


                // The parameter list count is compared with the function count, not the condition
                // count. Example: 4 condition lists with 1 function means the parameter list must
                // have 0 or 1 entries, not 4.
                if ((OtherParametersList != null) && (OtherParametersList.Length != 0) && ((OtherParametersList.Length != 1) && (OtherParametersList.Length != MyTableFuncList.Length)))
                { throw new Exception("TKxDZkzqzc"); }

                // now integrity checks ok.
                // *========= End of integrity checks =======================* //




                // *--------------------------------------------------------*//
                // *--------------------------------------------------------*//


                NumVector MatchingRows;

                // Conditions are evaluated against a table that holds only the argument columns of
                // BaseTbl.
                MatrixTable ArgumentTbl = BaseTbl.SelectColumns(ArgumentAttributeFields);



                // There is one index list per condition list, and slot i belongs to
                // ConditionListArray[i].
                List< int >[] IdxList_between_CondAndBase = new List<int>[ConditionListArray.Length];

                // Each condition list is evaluated on its own, so a base row may appear in several
                // lists.
                for (int i = 0; i < ConditionListArray.Length; i++)
                {
                    // IgnoreHierarchy and ErrorIfConditionNotRelevant are passed to the condition
                    // evaluation unchanged. Their defaults are true and false.
                    MatchingRows = ConditionList.ComputeMatchingRows(ConditionListArray[i], ArgumentTbl, IgnoreHierarchy, ErrorIfConditionNotRelevant);
                    // The matching rows are copied into a List<int> and handed on as base row
                    // indices.
                    IdxList_between_CondAndBase[i] = new List<int>(MatchingRows.toArray);
                }




                // This reaches the same grouping step as ApplyTableFunctionsByCondition, so the
                // two entry points differ only in how the index lists are built.
                return ApplyTableFunctionsToGroups(BaseTbl,

                                    SubTableFields,

                                    IdxList_between_CondAndBase,

                                    MyTableFuncList,


                                    AssocTbl,

                                    FirstMatchOnly,

                                    OtherParametersList);

            }
            catch (Exception ErrorMes)
            { throw new Exception("LdR3longgl" + ErrorMes.Message); }


        }







        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static MatrixTable FunctionRouterB(
                            // base:
                            MatrixTable BaseTbl,
                            TableFields SubTableFields,

                            // conditions:
                            ConditionList[] ConditionListArray,

                            // operations:
                            TransformTableFunc_OP[] MyTableFuncList,

                            // associations between cond and operations:
                            MatrixTable AssocTbl,

                            // some settings:

                            bool FirstMatchOnly = false,
                            bool IgnoreHierarchy = true,
                            bool ErrorIfConditionNotRelevant = false,

                            params object[][] OtherParametersList


                            )
        {
            // This forwards every argument, including the matching settings, to
            // ApplyTableFunctionsByConditionLists.
            return ApplyTableFunctionsByConditionLists(BaseTbl,
                                SubTableFields,
                                ConditionListArray,
                                MyTableFuncList,
                                AssocTbl,
                                FirstMatchOnly,
                                IgnoreHierarchy,
                                ErrorIfConditionNotRelevant,
                                OtherParametersList);
        }





        /// <summary>
        /// converts every row of a condition matrix into a condition list
        /// (intersection of its single conditions) and routes the table functions accordingly.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static MatrixTable ApplyTableFunctionsByConditionMatrix(
                    // base tbl

                                MatrixTable BaseTbl,
                                TableFields SubTableFields,

                                // condition units:

                                MatrixTable ConditionMatrixTbl,


                                TransformTableFunc_OP[] MyTableFuncList,
                                MatrixTable AssocTbl,


                                // matching settings:

                                bool FirstMatchOnly = false,
                                bool IgnoreHierarchy = true,
                                bool ErrorIfConditionNotRelevant = false,

                                // need to be before param array, to set default values rightly:
                                params object[][] OtherParametersList)
        {
            // *----------------------------------------------------------------*//
            // *----------------------------------------------------------------*//
            //*============= Integrity checks ==================================*//


            if (BaseTbl == null || BaseTbl.IsEmpty) { throw new Exception("EL2XmBGAI0"); }




            // This method has no try block. Its own validation throws reach the caller with their
            // plain message, while failures inside the call at the end are wrapped by
            // ApplyTableFunctionsByConditionLists.
            if (SubTableFields == null || SubTableFields.IsEmpty)
            { throw new Exception("g5tHgd4dTO"); }

            // The split field names must all be columns of the base table.
            TextVector SubTableColumns = SubTableFields.ColumnNames;

            // verify that BaseTbl contains all fields in SubTableFields:
            if (!Vector<string>.IfV2containsV1(SubTableColumns, BaseTbl.ColumnNames))
            { throw new Exception("FHTk8iHuWP"); }


            // An optional association table must share BaseTbl's metadata.
            if ((AssocTbl != null) && (!AssocTbl.IsEmpty) && (BaseTbl.metaData != AssocTbl.metaData))
            { throw new Exception("0JsT8gwBmU"); }


            // The split field set must share the base table's metadata.
            if (BaseTbl.metaData != SubTableFields.metaData) { throw new Exception("iZG86p1Cd3"); }

            // all tables must have the same metadata



            if ((ConditionMatrixTbl == null || ConditionMatrixTbl.IsEmpty))
            { throw new Exception("e7GY6oyN8Q"); }


            // check contained column names:

            TextVector ConditionAttributes = TextVector.Append(BaseTbl.TextAttributeFields, BaseTbl.NumAttributeFields);
            // These attribute sets are built the same way as in
            // ApplyTableFunctionsByConditionLists, so both methods apply the same rules.
            TextVector SubtableAttributes = TextVector.Append(SubTableFields.TextAttributes, SubTableFields.NumAttributes);
            // A missing association table gives an empty vector.
            TextVector FunctionAttributes = (AssocTbl == null) ? new TextVector() : TextVector.Append(AssocTbl.TextAttributeFields, AssocTbl.NumAttributeFields);


            // determine paired Argument attributes, which are not conditions:

            TextVector ArgumentAttributeFields = TextVector.SetDifference(ConditionAttributes, SubtableAttributes);



            // At least one base attribute must lie outside the split fields.
            if (ArgumentAttributeFields.IsEmpty) { throw new Exception("cxtvRC2w0Q"); }



            // length of function list == 1 means function is always applied:

            if ((MyTableFuncList == null) || ((MyTableFuncList.Length != 1) && (MyTableFuncList.Length != ConditionMatrixTbl.RowCount)))
            { throw new Exception("9eoYsH3Yu9"); }



            // An association table has one row or one row per function.
            if ((AssocTbl != null) && (!AssocTbl.IsEmpty) && (AssocTbl.RowCount != 1) && (AssocTbl.RowCount != MyTableFuncList.Length))
            { throw new Exception("LA29HFuXA4"); }



            // FunctionAttributes cannot be null at this point; only emptiness skips the overlap
            // test.
            if ((FunctionAttributes != null) && (!FunctionAttributes.IsEmpty))
            {
                // Association attributes and argument attributes must be disjoint.
                if (!TextVector.Intersection(ArgumentAttributeFields, FunctionAttributes).IsEmpty)
                {
                    // This throw is reached on any overlap between association and argument
                    // attributes.
                    throw new Exception("9CARboTAdr");
                }

            }


            // Parameter lists are counted against the function list, which was checked against the
            // condition matrix's row count above.
            if ((OtherParametersList != null) && (OtherParametersList.Length != 0) && ((OtherParametersList.Length != 1) && (OtherParametersList.Length != MyTableFuncList.Length)))
            { throw new Exception("fehvzNtFuV"); }

            // now integrity checks ok.
            // *========= End of integrity checks =======================* //



            ConditionList[] ConditionListArray = ConditionList.CreateConditionListArray(ConditionMatrixTbl, ConditionLogic.Intersect);


            // Each row of the condition matrix becomes one ConditionList whose single conditions
            // are combined with ConditionLogic.Intersect. The array is then processed by the
            // list-based router, which repeats the same checks against ConditionListArray.Length.
            return ApplyTableFunctionsByConditionLists(BaseTbl,
                                SubTableFields,
                                ConditionListArray,
                                MyTableFuncList,
                                AssocTbl,
                                FirstMatchOnly,
                                IgnoreHierarchy,
                                ErrorIfConditionNotRelevant,
                                OtherParametersList);


        }






        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static MatrixTable FunctionRouterC(
                                            // base:
                                            MatrixTable BaseTbl,
                                            TableFields SubTableFields,

                                            // conditions:
                                            MatrixTable ConditionMatrixTbl,

                                            // operations:
                                            TransformTableFunc_OP[] MyTableFuncList,

                                            // associations between cond and operations:
                                            MatrixTable AssocTbl,

                                            // some settings:

                                            bool FirstMatchOnly = false,
                                            bool IgnoreHierarchy = true,
                                            bool ErrorIfConditionNotRelevant = false,

                                            params object[][] OtherParametersList


                                            )
        {
            // This forwards every argument to ApplyTableFunctionsByConditionMatrix.
            return ApplyTableFunctionsByConditionMatrix(BaseTbl,
                                SubTableFields,
                                ConditionMatrixTbl,
                                MyTableFuncList,
                                AssocTbl,
                                FirstMatchOnly,
                                IgnoreHierarchy,
                                ErrorIfConditionNotRelevant,
                                OtherParametersList);


        }




        // *------------------- matrix-wise processing with condition routing rule -------------------------* //


        /// <summary>
        /// matrix function routing:
        /// selects submatrices of the input table by conditions at attributes
        /// and applies the associated matrix function to every submatrix.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static MatrixTable ApplySubMatrixFunctionsByCondition(
                                MatrixTable BaseTbl,

                                TextVector NumAttributesIn,
                                TextVector KeyFiguresIn,
                                TextVector NumAttributesOut,
                                TextVector KeyFiguresOut,

                                MatrixTable CondTbl,

                                TransformSubMatrixFunc_OP[] MyMatrixFuncList,


                                MatrixTable AssocTbl,

                                bool JokerMatchesAllvalues = false,
                                string TextJoker = "ALL",
                                int NumJoker = 0,
                                bool FirstMatchOnly = false,

                                params object[][] OtherParametersList
                                )
        {
            // Any exception inside is rethrown as a plain Exception whose message is a fixed
            // marker followed by the inner message.
            try
            {

                // The base table must be non-empty before any name lists are normalised.
                if (BaseTbl == null || BaseTbl.IsEmpty) { throw new Exception("Qh7RtW2mZx"); }


                // Null input lists are treated as empty.
                if (NumAttributesIn == null) { NumAttributesIn = new TextVector(); }
                if (KeyFiguresIn == null) { KeyFiguresIn = new TextVector(); }

                // Input names are lowercased before the uniqueness and containment checks.
                NumAttributesIn = TextVector.ToLowerLetters(NumAttributesIn);
                KeyFiguresIn = TextVector.ToLowerLetters(KeyFiguresIn);

                // The combined inputs are used for the non-empty check and for the
                // forwarded-column check.
                TextVector CombVecIn = TextVector.Append(NumAttributesIn, KeyFiguresIn);


                // At least one numeric attribute or key figure must feed the matrix function.
                if (CombVecIn.IsEmpty) { throw new Exception("p4NvJk8LsE"); }

                // The condition table needs rows and at least one text or numeric attribute field.
                if (CondTbl == null || CondTbl.IsEmpty || (CondTbl.RowCount == 0) || (TextVector.Append(CondTbl.TextAttributeFields, CondTbl.NumAttributeFields).nLength == 0))
                { throw new Exception("Yc3uHb6GqT"); }

                // Each input list must be free of duplicates.
                if (!NumAttributesIn.IsEmpty && !TextVector.IsUnique(NumAttributesIn))
                { throw new Exception("w9XeLm1RdF"); }

                if (!KeyFiguresIn.IsEmpty && !TextVector.IsUnique(KeyFiguresIn))
                { throw new Exception("Kz5sPo7VnA"); }

                // Input numeric attributes must be numeric attribute fields of the base table.
                if (!Vector<string>.IfV2containsV1(NumAttributesIn, BaseTbl.NumAttributeFields))
                { throw new Exception("t2GjUy4CqB"); }

                // Input key figures must be key figure fields of the base table.
                if (!Vector<string>.IfV2containsV1(KeyFiguresIn, BaseTbl.KeyFigureFields))
                { throw new Exception("Rm8dXa3WhL"); }


                // Null output lists are treated as empty.
                if (NumAttributesOut == null) { NumAttributesOut = new TextVector(); }
                if (KeyFiguresOut == null) { KeyFiguresOut = new TextVector(); }

                // Output names are lowercased in the same way as the inputs.
                NumAttributesOut = TextVector.ToLowerLetters(NumAttributesOut);
                KeyFiguresOut = TextVector.ToLowerLetters(KeyFiguresOut);

                TextVector CombVecOut = TextVector.Append(NumAttributesOut, KeyFiguresOut);


                // The matrix functions must write at least one output column.
                if (CombVecOut.IsEmpty) { throw new Exception("e6VfNz9KpS"); }

                if (!NumAttributesOut.IsEmpty && !TextVector.IsUnique(NumAttributesOut))
                { throw new Exception("Jb1QwT5oYc"); }

                if (!KeyFiguresOut.IsEmpty && !TextVector.IsUnique(KeyFiguresOut))
                { throw new Exception("u7HxMg2EiR"); }


                // Output numeric attributes must be integer or date attributes of the metadata.
                if (!Vector<string>.IfV2containsV1(NumAttributesOut, TextVector.Append(BaseTbl.metaData.IntegerAttributes, BaseTbl.metaData.DateAttributes)))
                { throw new Exception("Np4ZsK8vDa"); }

                // Output key figures must be metadata key figures.
                if (!Vector<string>.IfV2containsV1(KeyFiguresOut, BaseTbl.metaData.KeyFigures))
                { throw new Exception("g3WcLy6TqM"); }



                // here we verify that all columns not in input are forwarded to output:

                TextVector ForwardedColumns = TextVector.SetDifference(BaseTbl.ColumnNames, CombVecIn);
                // An output may not reuse a base column outside the input set. Example: inputs
                // {price} and outputs {qty} on a base that holds qty throws.
                if (!TextVector.Intersection(ForwardedColumns, CombVecOut).IsEmpty) { throw new Exception("Xo9BhR1fUe"); }


                // all tables must have the same metadata

                if (BaseTbl.metaData != CondTbl.metaData) { throw new Exception("s5TmVj7PzG"); }

                // An optional association table must share the base table's metadata.
                if ((AssocTbl != null) && (!AssocTbl.IsEmpty) && (BaseTbl.metaData != AssocTbl.metaData))
                { throw new Exception("Dk2NqE4wYh"); }


                // check contained column names:

                TextVector ConditionAttributes = TextVector.Append(BaseTbl.TextAttributeFields, BaseTbl.NumAttributeFields);
                // Condition values are looked up in the condition table's text and numeric
                // attribute fields.
                TextVector OutputAttributesAll = TextVector.Append(CondTbl.TextAttributeFields, CondTbl.NumAttributeFields);
                // A missing association table gives an empty vector.
                TextVector AssocAttributesAll = (AssocTbl == null) ? new TextVector() : TextVector.Append(AssocTbl.TextAttributeFields, AssocTbl.NumAttributeFields);

                // determine argument attributes, which are not matrix inputs:

                TextVector ArgumentAttributeFields = TextVector.SetDifference(ConditionAttributes, NumAttributesIn);

                // Argument attributes are the base text and numeric attributes minus the input
                // numeric attributes. Key figures are not attributes, so they never enter this
                // set. Example: attributes {region, year, weight} with input {weight} gives
                // {region, year}.
                if (ArgumentAttributeFields.IsEmpty) { throw new Exception("a8LuFc3XoJ"); }

                // Every argument attribute must be a column of the condition table. In the example
                // above, CondTbl needs both region and year.
                if (!Vector<string>.IfV2containsV1(OutputAttributesAll, ArgumentAttributeFields)) { throw new Exception("Hv6PrS9bKt"); }


                // length of function list == 1 means function is always applied:

                if ((MyMatrixFuncList == null) || ((MyMatrixFuncList.Length != 1) && (MyMatrixFuncList.Length != CondTbl.RowCount)))
                { throw new Exception("z1CgWn5MeQ"); }


                // The parameter list holds no entry, one shared entry or one entry per condition
                // row.
                if ((OtherParametersList != null) && (OtherParametersList.Length != 0) && ((OtherParametersList.Length != 1) && (OtherParametersList.Length != CondTbl.RowCount)))
                { throw new Exception("Ft7YkD2hLx"); }


                // An association table has one row or one row per matrix function.
                if ((AssocTbl != null) && (!AssocTbl.IsEmpty) && (AssocTbl.RowCount != 1) && (AssocTbl.RowCount != MyMatrixFuncList.Length))
                { throw new Exception("m4RsBq8UvN"); }


                // AssocAttributesAll is never null here; only the empty case skips the test.
                if ((AssocAttributesAll != null) && (!AssocAttributesAll.IsEmpty))
                {
                    // Association attributes must be disjoint from the argument attributes.
                    if (!TextVector.Intersection(ArgumentAttributeFields, AssocAttributesAll).IsEmpty)
                    {
                        throw new Exception("Ty3JeZ6cWp");
                    }
                }

                // now integrity checks ok.
                // *========= End of integrity checks =======================* //



                // match condition units and base matrix

                List<int>[] IdxList_between_CondAndBase;
                // This second out list from ComputeRowMatches is not passed to
                // ApplySubMatrixFunctions.
                List<int>[] IdxList_remaining_CondUnits;

                // The same joker matching as in ApplyTableFunctionsByCondition is used:
                // placeholders are off by default, with "ALL" for text and 0 for numbers.
                BaseTbl.ComputeRowMatches(CondTbl, out IdxList_between_CondAndBase, out IdxList_remaining_CondUnits, JokerMatchesAllvalues, TextJoker, NumJoker);


                // The lowered input and output lists are passed on, so ApplySubMatrixFunctions
                // receives the already normalised names.
                return ApplySubMatrixFunctions(BaseTbl,
                                    NumAttributesIn,
                                    KeyFiguresIn,
                                    NumAttributesOut,
                                    KeyFiguresOut,
                                    IdxList_between_CondAndBase,
                                    MyMatrixFuncList,
                                    AssocTbl,
                                    FirstMatchOnly,
                                    OtherParametersList);

            }
            catch (Exception ErrorMes)
            { throw new Exception("Lb9GoA1nVs" + ErrorMes.Message); }
        }


        /// <summary>
        /// Router PROC where we select submatrices of input table by conditions at attributes.
        /// the results are written in the fields defined by NumAttributesOut and KeyFiguresOut.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static MatrixTable MatrixFunctionRouterA(
                                    MatrixTable BaseTbl,

                                    TextVector NumAttributesIn,
                                    TextVector KeyFiguresIn,
                                    TextVector NumAttributesOut,
                                    TextVector KeyFiguresOut,

                                    MatrixTable CondTbl,

                                    TransformSubMatrixFunc_OP[] MyMatrixFuncList,


                                    MatrixTable AssocTbl,

                                    bool JokerMatchesAllvalues = false,
                                    string TextJoker = "ALL",
                                    int NumJoker = 0,
                                    bool FirstMatchOnly = false,

                                    params object[][] OtherParametersList
                                    )
        {
            // This forwards every argument unchanged to ApplySubMatrixFunctionsByCondition, which
            // validates and wraps errors.
            return ApplySubMatrixFunctionsByCondition(BaseTbl,
                                 NumAttributesIn,
                                 KeyFiguresIn,
                                 NumAttributesOut,
                                 KeyFiguresOut,
                                 CondTbl,
                                 MyMatrixFuncList,
                                 AssocTbl,
                                 JokerMatchesAllvalues,
                                 TextJoker,
                                 NumJoker,
                                 FirstMatchOnly,
                                 OtherParametersList);
        }

    }
}
