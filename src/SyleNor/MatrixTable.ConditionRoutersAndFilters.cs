/*
 * Routes row groups of a MatrixTable to transform functions and filters rows by condition tables,
 * condition cells or condition lists. The router entry points check the input and output field
 * lists. They turn each condition into a list of matching row indices over the attribute columns
 * that are not numeric inputs, and pass those hit lists to ApplySubMatrixFunctions. That method
 * runs one transform per group and stacks the results, optionally joined with a row from an
 * association table. The condition-table router first converts its table into a condition-list
 * array and then calls the condition-list router, so most argument checks run twice on that path.
 * The filters compute matching row indices, optionally take the complement against all rows, and
 * select those rows; the instance forms of FilterTableA, FilterTableB and FilterTableC take an
 * instance lock keyed by their method name and release it in finally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Data;

namespace SyleNor
{
    /// <summary>
    /// A MatrixTable class represents a two-dimensional table enriched by its own meta-information that mainly comprises attribute and key-figure fields.
    /// </summary>
    public sealed partial class MatrixTable
    {
        #region ///////// MatrixFunctionRouter (by column filter)

        #region MatrixFunctionRouterA

        /// <summary>
        /// Runs each ConditionListArray[i] against BaseTbl to get its hit rows, then applies
        /// MyMatrixFuncList to those row groups through ApplySubMatrixFunctions. The list holds
        /// either one shared function or one function per condition. Any failure, including those
        /// thrown by the checks below, is rethrown as a new Exception whose message is a catalog
        /// text followed by the inner message. The inner exception object itself is not attached.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static MatrixTable ApplyConditionListFunctions(MatrixTable BaseTbl, TextVector NumAttributesIn, TextVector KeyFiguresIn, TextVector NumAttributesOut, TextVector KeyFiguresOut, ConditionList[] ConditionListArray,
        TransformSubMatrixFunc_OP[] MyMatrixFuncList, MatrixTable AssocTbl, bool FirstMatchOnly = false, bool IgnoreHierarchy = true, bool ErrorIfConditionNotRelevant = false, params object[][] OtherParametersList)
        {
            // The function performs a sequential loop over the condition
            // list with association of a matrix function for each condition.

            try
            {
                #region Perform some cheap tests

                #region Check the consistency of the local argument list
                // An empty base table is rejected up front, because every later step selects rows
                // or columns from it.
                if (BaseTbl == null || BaseTbl.IsEmpty)
                {
                    throw new Exception(MessageCatalog.MessageLookup.GetString(139298));
                }

                // Null field lists become empty vectors, so the lowercase, append and uniqueness
                // steps below never see null. Only both input lists being empty is an error.
                if (NumAttributesIn == null) NumAttributesIn = new TextVector();
                if (KeyFiguresIn == null) KeyFiguresIn = new TextVector();

                // The lowercased vectors replace the arguments, and these are what flow on to
                // ApplySubMatrixFunctions and TransformSubMatricesCore.
                NumAttributesIn = TextVector.ToLowerLetters(NumAttributesIn);
                KeyFiguresIn = TextVector.ToLowerLetters(KeyFiguresIn);

                // At least one input field is required, numeric attribute or key figure; for
                // example NumAttributesIn = [] with KeyFiguresIn = ["sales"] passes.
                TextVector CombinedInArgs = TextVector.Append(NumAttributesIn, KeyFiguresIn);
                if (CombinedInArgs.IsEmpty)
                {
                    throw new Exception(MessageCatalog.MessageLookup.GetString(139442));
                }

                // Uniqueness is tested within each list separately. The IsEmpty guard skips the
                // test for an empty list.
                if (!NumAttributesIn.IsEmpty && !TextVector.IsUnique(NumAttributesIn))
                {
                    throw new Exception(MessageCatalog.MessageLookup.GetString(139658));
                }

                if (!KeyFiguresIn.IsEmpty && !TextVector.IsUnique(KeyFiguresIn))
                {
                    throw new Exception(MessageCatalog.MessageLookup.GetString(139874));
                }

                // Inputs must be existing fields of BaseTbl: numeric attributes among its
                // NumAttributeFields, key figures among its KeyFigureFields.
                if (!Vector<string>.IfV2containsV1(NumAttributesIn, BaseTbl.NumAttributeFields))
                {
                    throw new Exception(MessageCatalog.MessageLookup.GetString(140084));
                }

                if (!Vector<string>.IfV2containsV1(KeyFiguresIn, BaseTbl.KeyFigureFields))
                {
                    throw new Exception(MessageCatalog.MessageLookup.GetString(140284));
                }

                // Output lists get the same null handling and lowercasing as the inputs.
                if (NumAttributesOut == null) NumAttributesOut = new TextVector();
                if (KeyFiguresOut == null) KeyFiguresOut = new TextVector();

                NumAttributesOut = TextVector.ToLowerLetters(NumAttributesOut);
                KeyFiguresOut = TextVector.ToLowerLetters(KeyFiguresOut);

                TextVector CombinedOutArgs = TextVector.Append(NumAttributesOut, KeyFiguresOut);

                // A transform must name at least one output field, either kind.
                if (CombinedOutArgs.IsEmpty)
                {
                    throw new Exception(MessageCatalog.MessageLookup.GetString(140478));
                }

                if (!NumAttributesOut.IsEmpty && !TextVector.IsUnique(NumAttributesOut))
                {
                    throw new Exception(MessageCatalog.MessageLookup.GetString(140698));
                }

                if (!KeyFiguresOut.IsEmpty && !TextVector.IsUnique(KeyFiguresOut))
                {
                    throw new Exception(MessageCatalog.MessageLookup.GetString(140916));
                }

                // Output numeric attributes are checked against the metadata's integer and date
                // attributes, and output key figures against the metadata's key figures. The check
                // is made against the metadata, not against BaseTbl's own field lists.
                if (!Vector<string>.IfV2containsV1(NumAttributesOut, TextVector.Append(BaseTbl.metaData.IntegerAttributes, BaseTbl.metaData.DateAttributes)))
                {
                    throw new Exception(MessageCatalog.MessageLookup.GetString(141128));
                }

                if (!Vector<string>.IfV2containsV1(KeyFiguresOut, BaseTbl.metaData.KeyFigures))
                {
                    throw new Exception(MessageCatalog.MessageLookup.GetString(141348));
                }

                // There must be at least one condition, because each condition defines one row
                // group.
                if (ConditionListArray == null || ConditionListArray.Length == 0)
                {
                    throw new Exception(MessageCatalog.MessageLookup.GetString(141548));
                }

                // Columns that are not inputs pass through untouched, so an output may reuse an
                // input name but must not collide with any other column. Example: columns [region,
                // qty, price] with inputs [qty]; output [qty] passes, while output [price] is
                // rejected.
                TextVector OtherColumns = TextVector.SetDifference(BaseTbl.ColumnNames, CombinedInArgs);
                if (!TextVector.Intersection(OtherColumns, CombinedOutArgs).IsEmpty)
                {
                    throw new Exception(MessageCatalog.MessageLookup.GetString(141694));
                }

                // Either one function serves every condition, or there is exactly one function per
                // condition; ApplySubMatrixFunctions then picks index 0 or index i. Example: 3
                // conditions accept 1 or 3 functions, while 2 functions throw.
                if (MyMatrixFuncList == null || (MyMatrixFuncList.Length != 1 && MyMatrixFuncList.Length != ConditionListArray.Length))
                {
                    throw new Exception(MessageCatalog.MessageLookup.GetString(142004));
                }

                // This is a reference comparison: both tables must carry the very same metadata
                // instance, not just equal contents. An empty AssocTbl skips this check and is
                // ignored later.
                if (AssocTbl != null && !AssocTbl.IsEmpty && BaseTbl.metaData != AssocTbl.metaData)
                {
                    throw new Exception(MessageCatalog.MessageLookup.GetString(142400));
                }

                // WorkTblColumns are the text and numeric attribute columns minus the numeric
                // inputs, and conditions are matched only on these. So a condition cannot select
                // on a numeric attribute that is being transformed, and key figures never take
                // part in matching.
                TextVector BaseTblColumns = TextVector.Append(BaseTbl.TextAttributeFields, BaseTbl.NumAttributeFields);
                // AssocTblColumns stays null when there is no association table, and the overlap
                // check further down then has nothing to compare.
                TextVector AssocTblColumns = AssocTbl == null ? null : TextVector.Append(AssocTbl.TextAttributeFields, AssocTbl.NumAttributeFields);
                TextVector WorkTblColumns = TextVector.SetDifference(BaseTblColumns, NumAttributesIn);
                // If every attribute of BaseTbl is a numeric input, no column is left to match
                // conditions on.
                if (WorkTblColumns.IsEmpty)
                {
                    throw new Exception(MessageCatalog.MessageLookup.GetString(142616));
                }

                // No argument array (params left out), a single shared one or one array per
                // function is accepted.
                if (OtherParametersList != null && OtherParametersList.Length != 0 && OtherParametersList.Length != 1 && OtherParametersList.Length != MyMatrixFuncList.Length)
                {
                    throw new Exception(MessageCatalog.MessageLookup.GetString(142880));
                }

                // A non-empty association table supplies either one row for all groups or one row
                // per function. With a single shared function and several conditions, only a
                // one-row table passes.
                if (AssocTbl != null && !AssocTbl.IsEmpty)
                {
                    if (AssocTbl.RowCount != 1)
                    {
                        if (AssocTbl.RowCount != MyMatrixFuncList.Length)
                        {
                            throw new Exception(MessageCatalog.MessageLookup.GetString(143052));
                        }
                    }
                }

                // Association columns may not overlap the matching columns, because an association
                // row is appended to each group result.
                if (AssocTblColumns != null && !AssocTblColumns.IsEmpty)
                {
                    if (!TextVector.Intersection(WorkTblColumns, AssocTblColumns).IsEmpty)
                    {
                        throw new Exception(MessageCatalog.MessageLookup.GetString(143226));
                    }
                }
                #endregion
                #endregion

                // HitRows[i] holds the row indices matched by condition i. Each condition is
                // evaluated on its own, so a row can appear in several lists unless FirstMatchOnly
                // later removes it. The column selection is built again on every pass.
                List<int>[] HitRows = new List<int>[ConditionListArray.Length];
                for (int i = 0; i < ConditionListArray.Length; i++)
                {
                    NumVector RowIndices = ConditionList.ComputeMatchingRows(ConditionListArray[i], BaseTbl.SelectColumns(WorkTblColumns), IgnoreHierarchy, ErrorIfConditionNotRelevant);
                    // The indices are copied into a List<int> because ApplySubMatrixFunctions
                    // takes an array of lists and uses them as BaseTbl row numbers.
                    HitRows[i] = new List<int>(RowIndices.toArray);
                }

                // The checked, lowercased arguments are forwarded. ApplySubMatrixFunctions checks
                // again only the table, the hit lists and the association row count.
                return ApplySubMatrixFunctions(BaseTbl, NumAttributesIn, KeyFiguresIn, NumAttributesOut, KeyFiguresOut, HitRows, MyMatrixFuncList, AssocTbl, FirstMatchOnly, OtherParametersList);
            }
            catch (Exception MyEx)
            {
                // A failure raised inside ApplySubMatrixFunctions arrives here already prefixed by
                // that method's catalog text, and gets a second prefix in front.
                throw new Exception(MessageCatalog.MessageLookup.GetString(143408) + MyEx.Message);
            }
        }

        /// <summary>
        /// Public entry point for routing by condition lists. It forwards every argument unchanged,
        /// so all checking and message wrapping happen in ApplyConditionListFunctions.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MatrixTable MatrixFunctionRouterB(MatrixTable BaseTbl, TextVector NumAttributesIn, TextVector KeyFiguresIn, TextVector NumAttributesOut, TextVector KeyFiguresOut,
        ConditionList[] ConditionListArray, TransformSubMatrixFunc_OP[] MyMatrixFuncList, MatrixTable AssocTbl, bool FirstMatchOnly = false,
        bool IgnoreHierarchy = true, bool ErrorIfConditionNotRelevant = false, params object[][] OtherParametersList)
        {
            // Defaults of this wrapper match those of ApplyConditionListFunctions: first match
            // off, hierarchy ignored, irrelevant conditions not reported as errors.
            return ApplyConditionListFunctions(BaseTbl, NumAttributesIn, KeyFiguresIn, NumAttributesOut, KeyFiguresOut, ConditionListArray, MyMatrixFuncList, AssocTbl,
            FirstMatchOnly, IgnoreHierarchy, ErrorIfConditionNotRelevant, OtherParametersList);
        }
        #endregion

        #region MatrixFunctionRouterC

        /// <summary>
        /// Same routing as ApplyConditionListFunctions, but the conditions come as a table. The
        /// function count is matched against the row count of ConditionMatrixTbl, the table is
        /// converted into a ConditionList array with ConditionLogic.Intersect, and that array goes
        /// through ApplyConditionListFunctions. The checks below mirror that method's checks, which
        /// run again there on the converted array.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static MatrixTable ApplyConditionTableFunctions(MatrixTable BaseTbl, TextVector NumAttributesIn, TextVector KeyFiguresIn, TextVector NumAttributesOut, TextVector KeyFiguresOut,
        MatrixTable ConditionMatrixTbl, TransformSubMatrixFunc_OP[] MyMatrixFuncList, MatrixTable AssocTbl, bool FirstMatchOnly = false, bool IgnoreHierarchy = true, bool ErrorIfConditionNotRelevant = false,
        params object[][] OtherParametersList)
        {
            // The function performs a sequential loop over the condition
            // list with association of a matrix function for each condition.

            try
            {
                #region Perform some cheap tests

                #region Check the consistency of the local argument list
                // Same empty-table rule as the list router, but with this method's own catalog
                // message.
                if (BaseTbl == null || BaseTbl.IsEmpty)
                {
                    throw new Exception(MessageCatalog.MessageLookup.GetString(143484));
                }

                // Null field lists become empty vectors before lowercasing, exactly as in the list
                // router.
                if (NumAttributesIn == null) NumAttributesIn = new TextVector();
                if (KeyFiguresIn == null) KeyFiguresIn = new TextVector();

                NumAttributesIn = TextVector.ToLowerLetters(NumAttributesIn);
                KeyFiguresIn = TextVector.ToLowerLetters(KeyFiguresIn);

                TextVector CombinedInArgs = TextVector.Append(NumAttributesIn, KeyFiguresIn);
                if (CombinedInArgs.IsEmpty)
                {
                    throw new Exception(MessageCatalog.MessageLookup.GetString(143628));
                }

                if (!NumAttributesIn.IsEmpty && !TextVector.IsUnique(NumAttributesIn))
                {
                    throw new Exception(MessageCatalog.MessageLookup.GetString(143844));
                }

                if (!KeyFiguresIn.IsEmpty && !TextVector.IsUnique(KeyFiguresIn))
                {
                    throw new Exception(MessageCatalog.MessageLookup.GetString(144060));
                }

                // Inputs must already exist in BaseTbl, numeric attributes and key figures each in
                // their own field list.
                if (!Vector<string>.IfV2containsV1(NumAttributesIn, BaseTbl.NumAttributeFields))
                {
                    throw new Exception(MessageCatalog.MessageLookup.GetString(144270));
                }

                if (!Vector<string>.IfV2containsV1(KeyFiguresIn, BaseTbl.KeyFigureFields))
                {
                    throw new Exception(MessageCatalog.MessageLookup.GetString(144470));
                }

                if (NumAttributesOut == null) NumAttributesOut = new TextVector();
                if (KeyFiguresOut == null) KeyFiguresOut = new TextVector();

                NumAttributesOut = TextVector.ToLowerLetters(NumAttributesOut);
                KeyFiguresOut = TextVector.ToLowerLetters(KeyFiguresOut);

                TextVector CombinedOutArgs = TextVector.Append(NumAttributesOut, KeyFiguresOut);

                if (CombinedOutArgs.IsEmpty)
                {
                    throw new Exception(MessageCatalog.MessageLookup.GetString(144664));
                }

                if (!NumAttributesOut.IsEmpty && !TextVector.IsUnique(NumAttributesOut))
                {
                    throw new Exception(MessageCatalog.MessageLookup.GetString(144884));
                }

                if (!KeyFiguresOut.IsEmpty && !TextVector.IsUnique(KeyFiguresOut))
                {
                    throw new Exception(MessageCatalog.MessageLookup.GetString(145102));
                }

                // Output fields are checked against the metadata lists, as in the list router.
                if (!Vector<string>.IfV2containsV1(NumAttributesOut, TextVector.Append(BaseTbl.metaData.IntegerAttributes, BaseTbl.metaData.DateAttributes)))
                {
                    throw new Exception(MessageCatalog.MessageLookup.GetString(145314));
                }

                if (!Vector<string>.IfV2containsV1(KeyFiguresOut, BaseTbl.metaData.KeyFigures))
                {
                    throw new Exception(MessageCatalog.MessageLookup.GetString(145534));
                }

                // The condition table takes the place of the condition array of the list router
                // and must hold at least one row.
                if (ConditionMatrixTbl == null || ConditionMatrixTbl.IsEmpty)
                {
                    throw new Exception(MessageCatalog.MessageLookup.GetString(145734));
                }

                // Outputs may reuse input names but must not hit any other column of BaseTbl.
                TextVector OtherColumns = TextVector.SetDifference(BaseTbl.ColumnNames, CombinedInArgs);
                if (!TextVector.Intersection(OtherColumns, CombinedOutArgs).IsEmpty)
                {
                    throw new Exception(MessageCatalog.MessageLookup.GetString(145884));
                }

                // Functions are counted against ConditionMatrixTbl.RowCount.
                // ApplyConditionListFunctions later compares the same count with the length of the
                // converted array, so both checks pass only if the conversion yields one list per
                // row.
                if (MyMatrixFuncList == null || (MyMatrixFuncList.Length != 1 && MyMatrixFuncList.Length != ConditionMatrixTbl.RowCount))
                {
                    throw new Exception(MessageCatalog.MessageLookup.GetString(146194));
                }

                // Reference comparison, as in the list router: the association table must carry
                // the very same metaData object as BaseTbl.
                if (AssocTbl != null && !AssocTbl.IsEmpty && BaseTbl.metaData != AssocTbl.metaData)
                {
                    throw new Exception(MessageCatalog.MessageLookup.GetString(146594));
                }

                TextVector BaseTblColumns = TextVector.Append(BaseTbl.TextAttributeFields, BaseTbl.NumAttributeFields);
                TextVector AssocTblColumns = AssocTbl == null ? null : TextVector.Append(AssocTbl.TextAttributeFields, AssocTbl.NumAttributeFields);
                // Conditions are later matched on attribute columns other than the numeric inputs,
                // so at least one such column must remain.
                TextVector WorkTblColumns = TextVector.SetDifference(BaseTblColumns, NumAttributesIn);
                if (WorkTblColumns.IsEmpty)
                {
                    throw new Exception(MessageCatalog.MessageLookup.GetString(146810));
                }

                // Extra arguments are accepted when left out, given as one shared array, or given
                // as one array per function.
                if (OtherParametersList != null && OtherParametersList.Length != 0 && OtherParametersList.Length != 1 && OtherParametersList.Length != MyMatrixFuncList.Length)
                {
                    throw new Exception(MessageCatalog.MessageLookup.GetString(147074));
                }

                // A non-empty association table needs one row, or one row per function.
                if (AssocTbl != null && !AssocTbl.IsEmpty)
                {
                    if (AssocTbl.RowCount != 1)
                    {
                        if (AssocTbl.RowCount != MyMatrixFuncList.Length)
                        {
                            throw new Exception(MessageCatalog.MessageLookup.GetString(147246));
                        }
                    }
                }

                if (AssocTblColumns != null && !AssocTblColumns.IsEmpty)
                {
                    if (!TextVector.Intersection(WorkTblColumns, AssocTblColumns).IsEmpty)
                    {
                        throw new Exception(MessageCatalog.MessageLookup.GetString(147420));
                    }
                }

                #endregion
                #endregion

                // ConditionLogic.Intersect is passed unconditionally; this router offers no way to
                // choose another value.
                ConditionList[] ConditionListArray = ConditionList.CreateConditionListArray(ConditionMatrixTbl, ConditionLogic.Intersect);

                // The field vectors are already lowercase, so the second lowercasing in
                // ApplyConditionListFunctions leaves them as they are.
                return ApplyConditionListFunctions(BaseTbl, NumAttributesIn, KeyFiguresIn, NumAttributesOut, KeyFiguresOut, ConditionListArray,
                MyMatrixFuncList, AssocTbl, FirstMatchOnly, IgnoreHierarchy, ErrorIfConditionNotRelevant, OtherParametersList);
            }
            catch (Exception MyEx)
            {
                // A failure from the list router already carries two prefixes by the time it gets
                // here, and this adds a third.
                throw new Exception(MessageCatalog.MessageLookup.GetString(147602) + MyEx.Message);
            }
        }

        /// <summary>
        /// Public entry point for routing by a condition table. It forwards every argument
        /// unchanged to ApplyConditionTableFunctions.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MatrixTable MatrixFunctionRouterC(MatrixTable BaseTbl, TextVector NumAttributesIn, TextVector KeyFiguresIn, TextVector NumAttributesOut, TextVector KeyFiguresOut,
        MatrixTable ConditionMatrixTbl, TransformSubMatrixFunc_OP[] MyMatrixFuncList, MatrixTable AssocTbl, bool FirstMatchOnly = false,
        bool IgnoreHierarchy = true, bool ErrorIfConditionNotRelevant = false, params object[][] OtherParametersList)
        {
            return ApplyConditionTableFunctions(BaseTbl, NumAttributesIn, KeyFiguresIn, NumAttributesOut, KeyFiguresOut, ConditionMatrixTbl, MyMatrixFuncList, AssocTbl,
            FirstMatchOnly, IgnoreHierarchy, ErrorIfConditionNotRelevant, OtherParametersList);
        }


        #endregion

        //--------------------------------------------------

        #region ApplySubMatrixFunctions

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static MatrixTable ApplySubMatrixFunctions(MatrixTable BaseTbl, TextVector NumAttributesIn, TextVector KeyFiguresIn, TextVector NumAttributesOut, TextVector KeyFiguresOut, System.Collections.Generic.List<int>[] HitRows,
        TransformSubMatrixFunc_OP[] MyMatrixFuncList, MatrixTable AssocTbl, bool FirstMatchOnly = false, params object[][] OtherParametersList)
        {
            // The function performs a sequential loop over the condition lists with
            // association of a matrix function for each condition.


            try
            {
                #region Perform some cheap tests

                #region Check the consistency of the local argument list
                // Only the table, the hit lists and the association row count are checked here.
                // The field lists and the function list are used as the caller passed them, and
                // the association count is compared with HitRows.Length rather than with the
                // function count.
                if (BaseTbl == null || BaseTbl.IsEmpty)
                {
                    throw new Exception(MessageCatalog.MessageLookup.GetString(149144));
                }

                // An empty HitRows array is an error, whereas a null or empty list inside it is
                // simply skipped by the loop.
                if (HitRows == null || HitRows.Length == 0)
                {
                    throw new Exception(MessageCatalog.MessageLookup.GetString(149300));
                }

                // Row i of a multi-row association table belongs to group i, so its row count must
                // equal the number of hit lists unless it has exactly one row.
                if (AssocTbl != null && !AssocTbl.IsEmpty)
                {
                    if (AssocTbl.RowCount != 1)
                    {
                        if (AssocTbl.RowCount != HitRows.Length)
                        {
                            throw new Exception(MessageCatalog.MessageLookup.GetString(149460));
                        }
                    }
                }

                #endregion
                #endregion

                // FirstMatchedIndices starts as every row index of BaseTbl. When FirstMatchOnly is
                // set, it shrinks as each processed group claims its rows.
                NumVector FirstMatchedIndices = NumVector.CreateSequenceVector(0, 1, BaseTbl.RowCount);
                MatrixTable ResultTable, LocalResult;
                // Group results are appended to this initially empty table. If no group yields
                // rows, the empty table is what gets returned.
                ResultTable = new MatrixTable();

                TransformSubMatrixFunc_OP MyMatrixFunc;
                // MyOtherArgs stays null when OtherParametersList is null or empty; otherwise it
                // is reassigned for each group.
                object[] MyOtherArgs = null;// if no optional args are encapsulated by the OtherParametersList

                // Groups run in condition order, which matters with FirstMatchOnly: earlier
                // conditions win rows they share with later ones.
                for (int i = 0; i < HitRows.Length; i++)
                {
                    // A condition with no matches produces no group and adds nothing to the
                    // result.
                    if (HitRows[i] != null && HitRows[i].Count != 0)
                    {
                        NumVector GroupRows = new NumVector(HitRows[i].ToArray());
                        // Worked example: 5 rows and HitRows = [{1,3},{3,4}]. Group 0 keeps {1,3},
                        // and the pool becomes {0,2,4}. Group 1 intersects {3,4} with the pool and
                        // gets {4}, so row 3 is transformed only by the function of group 0. A
                        // group emptied this way is skipped.
                        if (FirstMatchOnly)
                        {
                            GroupRows = NumVector.Intersection(GroupRows, FirstMatchedIndices);
                            FirstMatchedIndices = NumVector.SetDifference(FirstMatchedIndices, GroupRows);
                        }
                        if (!GroupRows.IsEmpty)
                        {
                            // GroupTbl holds only this group's rows, so the transform never sees
                            // rows of other groups.
                            MatrixTable GroupTbl = BaseTbl.SelectRows(GroupRows);

                            // One function for all groups, or function i for group i. The caller
                            // has matched the list length to the condition count.
                            if (MyMatrixFuncList.Length == 1)
                            {
                                MyMatrixFunc = MyMatrixFuncList[0];
                            }
                            else
                            {
                                MyMatrixFunc = MyMatrixFuncList[i];
                            }

                            // Argument choice mirrors function choice: a single array is shared by
                            // all groups, and otherwise array i belongs to group i.
                            if (OtherParametersList != null && OtherParametersList.Length == 1)
                            {
                                MyOtherArgs = OtherParametersList[0];
                            }
                            else if (OtherParametersList != null && OtherParametersList.Length > 1)
                            {
                                MyOtherArgs = OtherParametersList[i];
                            }

                            // TransformSubMatricesCore receives the group table, the four field
                            // lists, the chosen function and its extra arguments. Its result is
                            // this group's contribution.
                            LocalResult = TransformSubMatricesCore(GroupTbl, NumAttributesIn, KeyFiguresIn, NumAttributesOut, KeyFiguresOut, MyMatrixFunc, MyOtherArgs);

                            // This check runs per group after the transform, because the result
                            // columns are only known then. Association columns must not already
                            // occur in the group result.
                            if (!LocalResult.IsEmpty && AssocTbl != null && !TextVector.Intersection(AssocTbl.ColumnNames, LocalResult.ColumnNames).IsEmpty)
                            {
                                throw new Exception(MessageCatalog.MessageLookup.GetString(149778));
                            }

                            if (!LocalResult.IsEmpty)
                            {
                                try
                                {
                                    // Three cases: with no association table the group result is
                                    // appended as is; a one-row table attaches row 0 to every
                                    // group; otherwise row i is attached, which keeps it tied to
                                    // the condition index even when earlier groups produced
                                    // nothing.
                                    if (AssocTbl == null || AssocTbl.IsEmpty)
                                    {
                                        ResultTable = AppendRowsToTable(ResultTable, LocalResult);
                                    }
                                    else if (AssocTbl.RowCount == 1)
                                    {
                                        ResultTable = AppendRowsToTable(ResultTable, LocalResult.AppendTableRow(AssocTbl.GetTableRow(0)));
                                    }
                                    else if (AssocTbl.RowCount > 1)
                                    {
                                        ResultTable = AppendRowsToTable(ResultTable, LocalResult.AppendTableRow(AssocTbl.GetTableRow(i)));
                                    }
                                }
                                catch (Exception MyEx)
                                {
                                    // Errors from attaching or appending get their own prefix here
                                    // and another one from the outer catch.
                                    throw new Exception(MessageCatalog.MessageLookup.GetString(150102) + MyEx.Message);
                                }
                            }
                        }
                    }
                }

                // Rows of the result follow condition order, and within a group they follow the
                // order TransformSubMatricesCore returns.
                return ResultTable;
            }
            catch (Exception MyEx)
            {
                throw new Exception(MessageCatalog.MessageLookup.GetString(150474) + MyEx.Message);
            }
        }

        #endregion

        //--------------------------------------------------

        #endregion


        #region ///////// MatrixFunctionRouter (by row transform)


        #region MatrixFunctionRouterD

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static MatrixTable ApplyTableFunctionsToGroups(MatrixTable BaseTbl, TableFields MyTableFields, System.Collections.Generic.List<int>[] HitRows,
        TransformTableFunc_OP[] MyMatrixFuncList, MatrixTable AssocTbl, bool FirstMatchOnly = false, params object[][] OtherParametersList)
        {
            // The function performs a sequential loop over the condition lists with
            // association of a matrix function for each condition.


            try
            {
                #region Perform some cheap tests

                #region Check the consistency of the local argument list
                // Same grouping loop as ApplySubMatrixFunctions, but each group is transformed by
                // a TransformTableFunc_OP through TransformSubTablesCore, with a TableFields
                // description instead of input and output field lists. The only checks are on the
                // table, the field description, the hit lists and the association row count.
                if (BaseTbl == null || BaseTbl.IsEmpty)
                {
                    throw new Exception(MessageCatalog.MessageLookup.GetString(147678));
                }

                // MyTableFields must be non-empty; it is the only field description passed to
                // TransformSubTablesCore.
                if (MyTableFields == null || MyTableFields.IsEmpty)
                {
                    throw new Exception(MessageCatalog.MessageLookup.GetString(147822));
                }

                // An empty hit-list array is an error, while null or empty entries are skipped in
                // the loop.
                if (HitRows == null || HitRows.Length == 0)
                {
                    throw new Exception(MessageCatalog.MessageLookup.GetString(147956));
                }

                // A multi-row association table must have one row per hit list, because row i is
                // attached to group i.
                if (AssocTbl != null && !AssocTbl.IsEmpty)
                {
                    if (AssocTbl.RowCount != 1)
                    {
                        if (AssocTbl.RowCount != HitRows.Length)
                        {
                            throw new Exception(MessageCatalog.MessageLookup.GetString(148104));
                        }
                    }
                }

                #endregion
                #endregion

                // Pool of unclaimed row indices for FirstMatchOnly, starting with every row of
                // BaseTbl.
                NumVector FirstMatchedIndices = NumVector.CreateSequenceVector(0, 1, BaseTbl.RowCount);
                MatrixTable ResultTable, LocalResult;
                ResultTable = new MatrixTable();

                TransformTableFunc_OP MyMatrixFunc;
                // MyOtherArgs stays null when no extra argument arrays are given.
                object[] MyOtherArgs = null;// if no optional args are encapsulated by the OtherParametersList

                for (int i = 0; i < HitRows.Length; i++)
                {
                    if (HitRows[i] != null && HitRows[i].Count != 0)
                    {
                        NumVector GroupRows = new NumVector(HitRows[i].ToArray());
                        if (FirstMatchOnly)
                        {
                            // A row already taken by an earlier group is removed from this one.
                            // For example, HitRows [{0,2},{2}] gives the groups {0,2} and an empty
                            // second group, which is skipped.
                            GroupRows = NumVector.Intersection(GroupRows, FirstMatchedIndices);
                            FirstMatchedIndices = NumVector.SetDifference(FirstMatchedIndices, GroupRows);
                        }
                        if (!GroupRows.IsEmpty)
                        {
                            MatrixTable GroupTbl = BaseTbl.SelectRows(GroupRows);

                            // With more than one function, MyMatrixFuncList must have an entry for
                            // every group index i that is reached. Otherwise the indexing throws,
                            // and the error is wrapped by the outer catch.
                            if (MyMatrixFuncList.Length == 1)
                            {
                                MyMatrixFunc = MyMatrixFuncList[0];
                            }
                            else
                            {
                                MyMatrixFunc = MyMatrixFuncList[i];
                            }

                            // With several argument arrays, index i must exist in
                            // OtherParametersList as well.
                            if (OtherParametersList != null && OtherParametersList.Length == 1)
                            {
                                MyOtherArgs = OtherParametersList[0];
                            }
                            else if (OtherParametersList != null && OtherParametersList.Length > 1)
                            {
                                MyOtherArgs = OtherParametersList[i];
                            }

                            // The group table and MyTableFields go to TransformSubTablesCore
                            // together with the chosen function and arguments.
                            LocalResult = TransformSubTablesCore(GroupTbl, MyTableFields, MyMatrixFunc, MyOtherArgs);

                            // Association columns must not already be present in the group result,
                            // since the association row is attached to it next.
                            if (!LocalResult.IsEmpty && AssocTbl != null && !TextVector.Intersection(AssocTbl.ColumnNames, LocalResult.ColumnNames).IsEmpty)
                            {
                                throw new Exception(MessageCatalog.MessageLookup.GetString(148410));
                            }

                            if (!LocalResult.IsEmpty)
                            {
                                try
                                {
                                    // Same three association cases as in ApplySubMatrixFunctions:
                                    // none, one shared row, or row i for group i.
                                    if (AssocTbl == null || AssocTbl.IsEmpty)
                                    {
                                        ResultTable = AppendRowsToTable(ResultTable, LocalResult);
                                    }
                                    else if (AssocTbl.RowCount == 1)
                                    {
                                        ResultTable = AppendRowsToTable(ResultTable, LocalResult.AppendTableRow(AssocTbl.GetTableRow(0)));
                                    }
                                    else if (AssocTbl.RowCount > 1)
                                    {
                                        ResultTable = AppendRowsToTable(ResultTable, LocalResult.AppendTableRow(AssocTbl.GetTableRow(i)));
                                    }
                                }
                                catch (Exception MyEx)
                                {
                                    throw new Exception(MessageCatalog.MessageLookup.GetString(148708) + MyEx.Message);
                                }
                            }
                        }
                    }
                }

                // Returns the stacked group results, or the initial empty table when no group
                // produced rows.
                return ResultTable;
            }
            catch (Exception MyEx)
            {
                throw new Exception(MessageCatalog.MessageLookup.GetString(149068) + MyEx.Message);
            }
        }

        #endregion

        #endregion


        #region ///////// FilterTable


        #region FilterTableA

        /// <summary>
        /// Returns the rows of this table that match at least one row of CondTbl on the attribute
        /// fields both tables share. With ExcludeMatchedRows, it returns the rows that match none
        /// of them instead.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MatrixTable FilterTableA(MatrixTable CondTbl, bool ExcludeMatchedRows = false,
        bool JokerMatchesAllvalues = false, string TextJoker = "ALL", int NumJoker = 0)
        {
            // The method name is the key for the instance lock, and ReleaseInstanceLock in finally
            // uses the same key, so the release runs on both return and throw. The acquire call
            // sits before try, so a failure inside it skips the release.
            string FctName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            ProtosHelp.AcquireInstanceLock(FctName);

            try
            {
                MatrixTable BaseTbl = this;

                // CondTbl must have rows and at least one text or numeric attribute field; key
                // figure columns alone do not count.
                if (CondTbl == null || CondTbl.IsEmpty || CondTbl.RowCount == 0 || TextVector.Append(CondTbl.TextAttributeFields, CondTbl.NumAttributeFields).nLength == 0)
                {
                    throw new Exception(MessageCatalog.MessageLookup.GetString(150562));
                }

                // Reference comparison of metadata objects: the condition table must be built on
                // the very same metadata instance as this table.
                if (BaseTbl.metaData != CondTbl.metaData)
                {
                    throw new Exception(MessageCatalog.MessageLookup.GetString(150754));
                }

                // SelectedFields decides which CondTbl columns are compared. An empty result stops
                // the filter, because there would be nothing to match on.
                TextVector SelectedFields = GetCommonAttributeFields(BaseTbl, CondTbl);
                if (SelectedFields.IsEmpty)
                {
                    throw new Exception(MessageCatalog.MessageLookup.GetString(150920));
                }

                // CondTable keeps only those columns before matching.
                MatrixTable CondTable = CondTbl.SelectColumns(SelectedFields);
                System.Collections.Generic.List<int>[] numHitRows, textHitRows;

                // ComputeRowMatches fills numHitRows with lists of this table's row indices. The
                // joker settings are forwarded unchanged.
                BaseTbl.ComputeRowMatches(CondTable, out numHitRows, out textHitRows, JokerMatchesAllvalues, TextJoker, NumJoker);

                NumVector RowIndices = new NumVector();
                // The union of all hit lists gives the rows matched by any condition row, each
                // index once. Example: hits [{0,2},{2,5}] give {0,2,5}.
                for (int i = 0; i < numHitRows.Length; i++)
                {
                    if (numHitRows[i] != null && numHitRows[i].Count != 0)
                    {
                        RowIndices = NumVector.Union(RowIndices, new NumVector(numHitRows[i].ToArray()));
                    }
                }

                // Complement against all row indices; for example, 6 rows with matches {0,2,5}
                // give {1,3,4}.
                if (ExcludeMatchedRows)
                {
                    RowIndices = NumVector.SetDifference(NumVector.CreateSequenceVector(0, 1, BaseTbl.RowCount), RowIndices);
                }

                // Selecting by an empty index vector is what happens when nothing matches and
                // ExcludeMatchedRows is false.
                return BaseTbl.SelectRows(RowIndices);
            }
            catch (Exception MyEx)
            {
                // Errors from any step above reach the caller with this method's catalog prefix,
                // while the lock is still released in finally.
                throw new Exception(MessageCatalog.MessageLookup.GetString(151168) + MyEx.Message);
            }
            finally
            {
                ProtosHelp.ReleaseInstanceLock(FctName);
            }
        }

        /// <summary>
        /// Static form: a null or empty base table is rejected here with a catalog message before
        /// the instance method is called on it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MatrixTable FilterTableA(MatrixTable BaseTbl, MatrixTable CondTbl, bool ExcludeMatchedRows = false,
        bool JokerMatchesAllvalues = false, string TextJoker = "ALL", int NumJoker = 0)
        {
            if (BaseTbl == null || BaseTbl.IsEmpty)
            {
                throw new Exception(MessageCatalog.MessageLookup.GetString(151226));
            }

            return BaseTbl.FilterTableA(CondTbl, ExcludeMatchedRows, JokerMatchesAllvalues, TextJoker, NumJoker);
        }

        #endregion

        //--------------------------------------------------

        #region FindRows

        [MethodImpl(MethodImplOptions.NoInlining)]
        public NumVector FindRows(MatrixTable CondTbl, bool ExcludeMatchedRows = false, bool JokerMatchesAllvalues = false,
        string TextJoker = "ALL", int NumJoker = 0)
        {
            // Same matching as FilterTableA, but it returns the row indices themselves instead of
            // selecting rows, and it takes no instance lock.
            try
            {
                MatrixTable BaseTbl = this;

                // Same requirements on CondTbl as in FilterTableA: it must have rows and at least
                // one attribute field.
                if (CondTbl == null || CondTbl.IsEmpty || CondTbl.RowCount == 0 || TextVector.Append(CondTbl.TextAttributeFields, CondTbl.NumAttributeFields).nLength == 0)
                {
                    throw new Exception(MessageCatalog.MessageLookup.GetString(151352));
                }

                // The condition table must share this table's metaData object.
                if (BaseTbl.metaData != CondTbl.metaData)
                {
                    throw new Exception(MessageCatalog.MessageLookup.GetString(151536));
                }

                // Only the shared attribute fields take part in matching, and at least one is
                // required.
                TextVector SelectedFields = GetCommonAttributeFields(BaseTbl, CondTbl);
                if (SelectedFields.IsEmpty)
                {
                    throw new Exception(MessageCatalog.MessageLookup.GetString(151694));
                }

                MatrixTable CondTable = CondTbl.SelectColumns(SelectedFields);
                System.Collections.Generic.List<int>[] numHitRows, textHitRows;
                // Only numHitRows is read from the match result below.
                BaseTbl.ComputeRowMatches(CondTable, out numHitRows, out textHitRows, JokerMatchesAllvalues, TextJoker, NumJoker);
                NumVector RowIndices = new NumVector();
                // Union of the hit lists, so an index matched by several condition rows appears
                // once.
                for (int i = 0; i < numHitRows.Length; i++)
                {
                    if (numHitRows[i] != null && numHitRows[i].Count != 0)
                    {
                        RowIndices = NumVector.Union(RowIndices, new NumVector(numHitRows[i].ToArray()));
                    }
                }

                // Complement against every row index of this table.
                if (ExcludeMatchedRows)
                {
                    RowIndices = NumVector.SetDifference(NumVector.CreateSequenceVector(0, 1, BaseTbl.RowCount), RowIndices);
                }

                // The indices refer to rows of this table as it is now, so they are only
                // meaningful for selections on this same table.
                return RowIndices;
            }
            catch (Exception MyEx)
            {
                throw new Exception(MessageCatalog.MessageLookup.GetString(151934) + MyEx.Message);
            }
        }

        /// <summary>
        /// Static form that rejects a null or empty base table before delegating to the instance
        /// method.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static NumVector FindRows(MatrixTable BaseTbl, MatrixTable CondTbl, bool ExcludeMatchedRows = false, bool JokerMatchesAllvalues = false,
        string TextJoker = "ALL", int NumJoker = 0)
        {
            if (BaseTbl == null || BaseTbl.IsEmpty)
            {
                throw new Exception(MessageCatalog.MessageLookup.GetString(151984));
            }

            return BaseTbl.FindRows(CondTbl, ExcludeMatchedRows, JokerMatchesAllvalues, TextJoker, NumJoker);
        }
        #endregion

        //--------------------------------------------------

        #region FilterTableB

        [MethodImpl(MethodImplOptions.NoInlining)]
        public MatrixTable FilterTableB(ConditionCell CondCell, bool ExcludeMatchedRows = false,
        bool IgnoreHierarchy = true, bool ErrorIfConditionNotRelevant = false)
        {
            // Filters by a single ConditionCell: ConditionCell.SelectRowIndices computes the
            // matching row indices, and ExcludeMatchedRows optionally turns them into their
            // complement. The lock key is this method's name, taken before try and released in
            // finally.
            string FctName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            ProtosHelp.AcquireInstanceLock(FctName);

            try
            {
                MatrixTable BaseTbl = this;
                // The empty-table test comes before the empty-condition shortcut, so an empty
                // table throws even when no condition is given.
                if (BaseTbl == null || BaseTbl.IsEmpty)
                {
                    throw new Exception(MessageCatalog.MessageLookup.GetString(152102));
                }

                // A null or empty condition selects everything: a new MatrixTable built from this
                // instance is returned, and ExcludeMatchedRows is not applied in this case.
                if (CondCell == null || CondCell.IsEmpty)
                {
                    return new MatrixTable(this);
                }

                // IgnoreHierarchy and ErrorIfConditionNotRelevant are passed straight to the
                // cell's row selection.
                NumVector MyIndices = ConditionCell.SelectRowIndices(CondCell, BaseTbl, IgnoreHierarchy, ErrorIfConditionNotRelevant);

                if (ExcludeMatchedRows)
                {
                    // Complement against all row indices; for example, 4 rows with matches {1}
                    // give {0,2,3}.
                    MyIndices = NumVector.SetDifference(NumVector.CreateSequenceVector(0, 1, BaseTbl.RowCount), MyIndices);
                }

                return BaseTbl.SelectRows(MyIndices);
            }
            catch (Exception MyEx)
            {
                throw new Exception(MessageCatalog.MessageLookup.GetString(152212) + MyEx.Message);
            }
            finally
            {
                ProtosHelp.ReleaseInstanceLock(FctName);
            }
        }

        /// <summary>
        /// Static form: rejects a null or empty base table, then calls the instance method with the
        /// same options.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MatrixTable FilterTableB(MatrixTable BaseTbl, ConditionCell CondCell, bool ExcludeMatchedRows = false,
        bool IgnoreHierarchy = true, bool ErrorIfConditionNotRelevant = false)
        {
            if (BaseTbl == null || BaseTbl.IsEmpty)
            {
                throw new Exception(MessageCatalog.MessageLookup.GetString(152270));
            }

            return BaseTbl.FilterTableB(CondCell, ExcludeMatchedRows, IgnoreHierarchy, ErrorIfConditionNotRelevant);
        }

        #endregion

        //--------------------------------------------------

        #region FilterTableC

        [MethodImpl(MethodImplOptions.NoInlining)]
        public MatrixTable FilterTableC(ConditionList CondList, bool IgnoreHierarchy = true,
        bool ErrorIfConditionNotRelevant = false)
        {
            // Keeps the rows matched by a ConditionList. Unlike FilterTableB, it has no
            // ExcludeMatchedRows option and no empty-table test of its own, so an empty base table
            // is caught only by the static overload.
            string FctName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            ProtosHelp.AcquireInstanceLock(FctName);

            try
            {
                MatrixTable BaseTbl = this;

                // A null or empty list selects everything and returns a new MatrixTable built from
                // this instance.
                if (CondList == null || CondList.IsEmpty)
                {
                    return new MatrixTable(this);
                }

                // Matching runs against the whole table, whereas the routers pass only the
                // attribute columns that are not numeric inputs.
                NumVector MyIndices = ConditionList.ComputeMatchingRows(CondList, BaseTbl, IgnoreHierarchy, ErrorIfConditionNotRelevant);

                return BaseTbl.SelectRows(MyIndices);
            }
            catch (Exception MyEx)
            {
                throw new Exception(MessageCatalog.MessageLookup.GetString(152396) + MyEx.Message);
            }
            finally
            {
                ProtosHelp.ReleaseInstanceLock(FctName);
            }
        }

        /// <summary>
        /// Static form: a null or empty base table is rejected here before the instance method is
        /// called.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MatrixTable FilterTableC(MatrixTable BaseTbl, ConditionList CondList, bool IgnoreHierarchy = true, bool ErrorIfConditionNotRelevant = false)
        {
            if (BaseTbl == null || BaseTbl.IsEmpty)
            {
                throw new Exception(MessageCatalog.MessageLookup.GetString(152454));
            }

            return BaseTbl.FilterTableC(CondList, IgnoreHierarchy, ErrorIfConditionNotRelevant);
        }

        #endregion


        #endregion

        //--------------------------------------------------
    }
}
