/*
 * Implements the filtering and aggregation operations on MatrixTable that collapse or extend
 * tables of text attributes, numeric attributes and key figures. Each public static wrapper
 * rejects a null or empty table and then delegates to an internal instance method. The internal
 * methods take a per-row group index from GetUniqueRows and pass it to the KeyMatrix or KeyVector
 * aggregators. Whole-table aggregation returns one row per group. Single-key-figure aggregation
 * writes each group's result back onto every member row as a new key figure column. Most internal
 * methods hold a ProtosHelp instance lock named after the method, and wrap any failure in a new
 * Exception whose message carries a German or English prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SyleNor
{
    /// <summary>
    /// Spaltenweise sind nur Felder vom selben Typ zulässig. Z.B. nur TextAttributes, bzw deren Inhalt ist eine TextVector, etc
    /// </summary>
    public sealed partial class MatrixTable
    {
        /// <summary>
        /// Alle Zeilen auswählen, die mindestens eine der Bedingungen aus CondCellTbl erfüllen.
        /// Wenn ErrorIfConditionNotRelevant == true, dann ist Fehler zu werfen, wenn eine Bedingung für die Tabelle nicht relevant ist.
        /// Ist BaseTbl oder CondCellTbl Null oder EMPTY, wird ein Fehler geworfen. Erfüllt keine Zeile eine Bedingung, wird eine EMPTY-Table zurückgeliefert.
        /// </summary>
        /// <param name="BaseTbl"></param>
        /// <param name="CondCellTbl"></param>
        /// <param name="IgnoreHierarchy"></param>
        /// <param name="ErrorIfConditionNotRelevant"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static MatrixTable FilterTableD(MatrixTable BaseTbl, MatrixTable CondCellTbl, bool IgnoreHierarchy = true, bool ErrorIfConditionNotRelevant = false)
        {
            // Both inputs are checked before the try block, so these two messages reach the caller
            // without the 'FilterTableD' prefix added in the catch below.
            if (BaseTbl == null || BaseTbl.IsEmpty)
            {
                throw new Exception("Parameter 'BaseTbl' is null or empty!");
            }

            if (CondCellTbl == null || CondCellTbl.IsEmpty)
            {
                throw new Exception("Parameter 'CondCellTbl' is null or empty!");
            }

            try
            {
                // Each entry of CondV is one ConditionList built from CondCellTbl with Intersect
                // logic. The loop below then ORs the lists together, so a row qualifies when it
                // satisfies any single list as a whole.
                ConditionList[] CondV = ConditionList.CreateConditionListArray(CondCellTbl, ConditionLogic.Intersect);
                // Alle Zeilenindizes auswählen, die Bedingung dagegen halten:
                NumVector RowIndicesToTake = new NumVector();

                for (int i = 0; i < CondV.Length; i++)
                {
                    // ComputeMatchingRows returns the base-table row indices that match one list,
                    // and Union merges them into the running set. For example, lists matching rows
                    // {1, 3} and {3, 5} give {1, 3, 5}, with row 3 counted once.
                    RowIndicesToTake = NumVector.Union(RowIndicesToTake, ConditionList.ComputeMatchingRows(CondV[i], BaseTbl, IgnoreHierarchy, ErrorIfConditionNotRelevant));
                }

                // Es konnte keine Zeile gewonnen werden:
                if (RowIndicesToTake.nLength == 0)
                {
                    // An empty result keeps BaseTbl's field definitions, so callers still see the
                    // same columns, just with zero rows.
                    return CreateEmptyTable(BaseTbl.tableFields);
                }
                // Only the collected indices are copied from BaseTbl; the base table itself is not
                // filtered in place.
                return BaseTbl.SelectRows(RowIndicesToTake);
            }
            catch (Exception e)
            {
                // Callers get a new plain Exception carrying only the prefixed message; the
                // original exception is not attached as an inner exception.
                throw new Exception("Fehler in Methode 'FilterTableD': " + e.Message);
            }
        }

        /// <summary>
        /// Hängt neue Spalten an die Tabelle an. Jede Zeile erhält für die neuen Felder dieselben übergebenen Werte.
        /// Ist die Tabelle ohne Spalten, wird eine Kopie der Tabelle zurückgeliefert.
        /// </summary>
        /// <param name="tableFields"></param>
        /// <param name="TextAttribValues"></param>
        /// <param name="NumAttribValues"></param>
        /// <param name="KeyFigValues"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal MatrixTable AppendColumnValues(TableFields tableFields, TextVector TextAttribValues, NumVector NumAttribValues, KeyVector KeyFigValues)
        {
            try
            {
                // A table without column names skips all matrix building and falls through to the
                // copy at the end, whatever value vectors were passed.
                if (!this.ColumnNames.IsEmpty)
                {
                    // Every new column gets exactly RowCount entries so that the appended block
                    // lines up row for row with the existing table.
                    int nRows = this.RowCount;

                    // These empty defaults stand in for any group whose value vector is empty, so
                    // a call may add, for example, only key figures and no attributes.
                    TextMatrix TextMtx = new TextMatrix();
                    NumMatrix NumMtx = new NumMatrix();
                    KeyMatrix KeyMtx = new KeyMatrix();

                    if (!TextAttribValues.IsEmpty)
                    {
                        // The matrix is nRows by the number of values, and every row receives the
                        // same vector. For example, 3 rows and values ["A", "B"] give a 3x2 matrix
                        // whose rows are all A, B.
                        TextMtx = new TextMatrix(nRows, TextAttribValues.nLength);
                        for (int i = 0; i < nRows; i++)
                        {
                            for (int j = 0; j < TextAttribValues.nLength; j++)
                            {
                                TextMtx[i, j] = TextAttribValues[j];
                            }
                        }
                    }
                    // Same broadcasting as the text block, applied to the numeric attribute
                    // values.
                    if (!NumAttribValues.IsEmpty)
                    {
                        NumMtx = new NumMatrix(nRows, NumAttribValues.nLength);
                        for (int i = 0; i < nRows; i++)
                        {
                            for (int j = 0; j < NumAttribValues.nLength; j++)
                            {
                                NumMtx[i, j] = NumAttribValues[j];
                            }
                        }

                    }
                    // Same broadcasting again for the key figure values; each row carries
                    // identical key figure entries.
                    if (!KeyFigValues.IsEmpty)
                    {
                        KeyMtx = new KeyMatrix(nRows, KeyFigValues.nLength);
                        for (int i = 0; i < nRows; i++)
                        {
                            for (int j = 0; j < KeyFigValues.nLength; j++)
                            {
                                KeyMtx[i, j] = KeyFigValues[j];
                            }
                        }
                    }
                    // tableFields goes to the constructor unchanged next to the three matrices, so
                    // its text, numeric and key figure names have to line up in count and order
                    // with TextAttribValues, NumAttribValues and KeyFigValues.
                    MatrixTable newvalsTbl = new MatrixTable(tableFields, TextMtx, NumMtx, KeyMtx);

                    // AppendColumns returns the joined table; this instance is the left part and
                    // newvalsTbl supplies the added fields.
                    return AppendColumns(newvalsTbl);
                }
                // Returns a copy built by the copy constructor instead of this instance itself.
                return new MatrixTable(this);
            }
            catch (Exception e)
            {
                // The message is prefixed and a trailing ", " is added; the original exception is
                // not attached.
                throw new Exception("Fehler in Methode 'AppendFields': " + e.Message + ", ");
            }
        }



        /// <summary>
        /// Hängt die Felder und Werte einer Tabellenzeile über AppendColumnValues() an.
        /// Ist die Zeile Null oder EMPTY, wird eine Kopie der Tabelle zurückgeliefert.
        /// </summary>
        /// <param name="TableRow"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal MatrixTable AppendTableRow(TableRow TableRow)
        {
            // A null or empty row leaves the table unchanged apart from being copied through
            // CloneTable.
            if (TableRow == null || TableRow.IsEmpty)
            {
                return MatrixTable.CloneTable(this);
            }
            // The row's field definitions and its three value vectors are passed as they are, so
            // the row's values are repeated on every row of this table.
            return AppendColumnValues(TableRow.GetTableFields, TableRow.TextAttribValues, TableRow.NumAttribValues, TableRow.KeyFigValues);
        }


        #region AggregateAllKeyFigures

        /// <summary>
        /// Groups the rows through GetUniqueRows and aggregates every key figure per group,
        /// choosing each key figure's AggregateOption by name with DefaultAggregateOpt as the
        /// fallback. Returns the unique-row table with the aggregated key figure columns appended.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal MatrixTable AggregateKeyFigures(System.Collections.Generic.Dictionary<string, AggregateOption> AggrOptPerKeyFig, AggregateOption DefaultAggregateOpt = AggregateOption.nSum)
        {
            string MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            // The lock is taken under this method's name. The finally block releases it on every
            // exit, including the early returns and any exception.
            ProtosHelp.AcquireInstanceLock(MethodName);

            try
            {
                // Unlike the public wrapper, an empty table here yields an empty result instead of
                // an error. This matters when AggregateAttributesByOption passes in a table that
                // has become empty after columns were excluded.
                if (this.IsEmpty)
                {
                    return new MatrixTable();
                }

                NumVector RefKeys, RefValues;
                // RefKeys assigns each input row to a group, and UniqueRowsTbl holds one row per
                // group. RefValues is not used in this method.
                MatrixTable UniqueRowsTbl = GetUniqueRows(out RefKeys, out RefValues);

                TextVector TextAttribNames, NumAttribNames, KeyFigNames;
                GetFieldNames(out TextAttribNames, out NumAttribNames, out KeyFigNames);
                // With no key figures there is nothing to aggregate, so the method only
                // deduplicates: the unique rows are returned as they are.
                if (KeyFigNames.IsEmpty)
                {
                    return UniqueRowsTbl;
                }
                // Options are matched by position: entry j applies to key figure j in the
                // KeyFigNames order. That is the order in which the array is handed to
                // AggregateMatrix_Multiple together with keyData.
                AggregateOption[] AggrOptPerKeyFigArray = new AggregateOption[KeyFigNames.nLength];
                // A null or empty dictionary sends every key figure down the default branch.
                // Dictionary entries whose names are not key figures of this table are never
                // looked up and have no effect.
                if (AggrOptPerKeyFig != null && AggrOptPerKeyFig.Count > 0)
                {
                    for (int j = 0; j < KeyFigNames.nLength; j++)
                    {
                        if (AggrOptPerKeyFig.ContainsKey(KeyFigNames[j]))
                        {
                            AggrOptPerKeyFigArray[j] = AggrOptPerKeyFig[KeyFigNames[j]];
                        }
                        else
                        {
                            // Key figures missing from the dictionary fall back to
                            // DefaultAggregateOpt, which is nSum unless the caller passes
                            // something else.
                            AggrOptPerKeyFigArray[j] = DefaultAggregateOpt;
                        }
                    }
                }
                else
                {
                    // Without any per-field options, every key figure uses the same default
                    // option.
                    for (int j = 0; j < KeyFigNames.nLength; j++)
                    {
                        AggrOptPerKeyFigArray[j] = DefaultAggregateOpt;
                    }
                }
                // AggregateMatrix_Multiple returns one row per group in RefKeys, which matches the rows of
                // UniqueRowsTbl. The result has one row per group, not one per input row. Example:
                // RefKeys [0, 1, 0] and Sales [5, 7, 3] with nSum give two rows, 8 and 7.
                KeyMatrix newvalsKeyMtx = KeyMatrix.AggregateMatrix_Multiple(this.keyData, RefKeys, AggrOptPerKeyFigArray);

                // The new block declares only key figure fields under the same names, so
                // AppendColumns can attach them to the attribute columns of UniqueRowsTbl. It
                // reuses this table's metaData.
                TableFields newTblFields = new TableFields(new TextVector(), new TextVector(), KeyFigNames, metaData);
                MatrixTable newvalsTbl = new MatrixTable(newTblFields, new TextMatrix(), new NumMatrix(), newvalsKeyMtx);
                // UniqueRowsTbl and newvalsKeyMtx both have one row per group, so the appended
                // columns line up with the unique attribute combinations.
                return UniqueRowsTbl.AppendColumns(newvalsTbl);
            }
            catch (Exception e)
            {
                // Any failure, including one from GetUniqueRows or AggregateMatrix_Multiple, is
                // re-thrown with this prefix after the lock is released.
                throw new Exception("Fehler in Methode_1 'AggregateAllKeyFigures': " + e.Message + ", ");
            }
            finally
            {
                // Released in finally so that a throw inside the try does not leave the named lock
                // held.
                ProtosHelp.ReleaseInstanceLock(MethodName);
            }
        }

        /// <summary>
        /// Jeder Kennzahl ist eine eigene Aggregationsoption zugeordnet. Wenn für eine Kennzahl keine Option angegeben ist, wird die Default benutzt (Sum).
        /// Aggregiert wird über alle eindeutigen Kombinationen der Attributwerte.
        /// </summary>
        /// <param name="Tbl"></param>
        /// <param name="AggrOptPerKeyFig"></param>
        /// <param name="DefaultAggregateOpt"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static MatrixTable AggregateAllKeyFigures(MatrixTable Tbl, System.Collections.Generic.Dictionary<string, AggregateOption> AggrOptPerKeyFig, AggregateOption DefaultAggregateOpt = AggregateOption.nSum)
        {
            // The static entry point rejects a null or empty table outright, so the empty-table
            // return inside AggregateKeyFigures is not reached from here.
            if (Tbl == null || Tbl.IsEmpty)
            {
                throw new Exception("Parameter 'Tbl' is null or empty!");
            }
            return Tbl.AggregateKeyFigures(AggrOptPerKeyFig, DefaultAggregateOpt);
        }


        /// <summary>
        /// Follows the same grouping as AggregateKeyFigures, but each key figure is reduced by an
        /// AggregateVector delegate instead of an AggregateOption value. The lookup by name and the
        /// fallback to a default work the same way.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal MatrixTable AggregateKeyFiguresByFunc(System.Collections.Generic.Dictionary<string, AggregateVector> AggrFuncPerKeyFig, AggregateVector AggrFunc = null)
        {
            string MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            ProtosHelp.AcquireInstanceLock(MethodName);

            try
            {
                if (this.IsEmpty)
                {
                    return new MatrixTable();
                }

                // A null default is replaced by Utility.Aggregate_Sum, so key figures without
                // their own function are summed.
                if (AggrFunc == null)
                {
                    AggrFunc = new AggregateVector(Utility.Aggregate_Sum);
                }

                NumVector RefKeys, RefValues;
                // This produces the same group assignment as in AggregateKeyFigures; RefKeys maps
                // each input row to the index of its unique row.
                MatrixTable UniqueRowsTbl = GetUniqueRows(out RefKeys, out RefValues);

                TextVector TextAttribNames, NumAttribNames, KeyFigNames;
                GetFieldNames(out TextAttribNames, out NumAttribNames, out KeyFigNames);
                // A table without key figures again reduces to its unique rows alone.
                if (KeyFigNames.IsEmpty)
                {
                    return UniqueRowsTbl;
                }

                AggregateVector[] AggrFuncPerKeyFigArray = new AggregateVector[KeyFigNames.nLength];
                // Functions are matched by position to KeyFigNames, in the order
                // AggregateMatrix_Multiple receives them together with keyData. Dictionary names
                // that are not key figures are ignored.
                if (AggrFuncPerKeyFig != null && AggrFuncPerKeyFig.Count > 0)
                {
                    for (int j = 0; j < KeyFigNames.nLength; j++)
                    {
                        if (AggrFuncPerKeyFig.ContainsKey(KeyFigNames[j]))
                        {
                            AggrFuncPerKeyFigArray[j] = AggrFuncPerKeyFig[KeyFigNames[j]];
                        }
                        else
                        {
                            AggrFuncPerKeyFigArray[j] = AggrFunc;
                        }
                    }
                }
                else
                {
                    for (int j = 0; j < KeyFigNames.nLength; j++)
                    {
                        AggrFuncPerKeyFigArray[j] = AggrFunc;
                    }
                }

                // This is the delegate-based overload of AggregateMatrix_Multiple and returns one
                // row per group, like the option-based call.
                KeyMatrix newvalsKeyMtx = KeyMatrix.AggregateMatrix_Multiple(this.keyData, RefKeys, AggrFuncPerKeyFigArray);

                TableFields newTblFields = new TableFields(new TextVector(), new TextVector(), KeyFigNames, metaData);
                MatrixTable newvalsTbl = new MatrixTable(newTblFields, new TextMatrix(), new NumMatrix(), newvalsKeyMtx);
                // The attribute rows and the aggregated key figures are joined side by side; the
                // row count equals the number of groups.
                return UniqueRowsTbl.AppendColumns(newvalsTbl);
            }
            catch (Exception e)
            {
                throw new Exception("Fehler in Methode_1 'FunktionAggregateAllKeyFigures_UserFunc': " + e.Message + ", ");
            }
            finally
            {
                // The named lock is released on every path, as in the option-based variant.
                ProtosHelp.ReleaseInstanceLock(MethodName);
            }

        }


        /// <summary>
        /// Jeder Kennzahl ist eine eigene Aggregationsfunktion zugeordnet. Wenn für eine Kennzahl keine Funktion angegeben ist, wird die Default benutzt (Sum).
        /// Aggregiert wird über alle eindeutigen Kombinationen der Attributwerte.
        /// </summary>
        /// <param name="Tbl"></param>
        /// <param name="AggrFuncPerKeyFig"></param>
        /// <param name="DefaultAggrFunc"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static MatrixTable AggregateAllKeyFigures_UserFunc(MatrixTable Tbl, System.Collections.Generic.Dictionary<string, AggregateVector> AggrFuncPerKeyFig, AggregateVector DefaultAggrFunc = null)
        {
            // Null or empty tables are rejected here before any lock is taken inside
            // AggregateKeyFiguresByFunc.
            if (Tbl == null || Tbl.IsEmpty)
            {
                throw new Exception("Parameter 'Tbl' is null or empty!");
            }
            // A null DefaultAggrFunc is passed through and becomes summation inside the called
            // method.
            return Tbl.AggregateKeyFiguresByFunc(AggrFuncPerKeyFig, DefaultAggrFunc);
        }
        #endregion AggregateAllKeyFigures

        /// <summary>
        /// Removes the excluded text and numeric attributes and every key figure that is not
        /// explicitly included. It then aggregates what remains by its unique attribute
        /// combinations using AggregateKeyFigures.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal MatrixTable AggregateAttributesByOption(TextVector AggrTextAttributesExcl, TextVector AggrNumAttributesExcl, TextVector AggrKeyFiguresIncl, System.Collections.Generic.Dictionary<string, AggregateOption> AggrOptPerKeyFig, AggregateOption AggregateOpt = AggregateOption.nSum)
        {
            try
            {
                // Tbl is an alias for this, so every check and column operation below works on the
                // current instance.
                MatrixTable Tbl =this;
                // check ob this leer, wenn dann an aufrufende senden
                if (Tbl == null || Tbl.IsEmpty)
                {
                    throw new Exception("'Tbl' == null || Tbl.IsEmpty. Kann nicht aggregiert werden!");
                }

                // Null lists are treated as empty. An empty exclusion list keeps every attribute
                // of that kind, while an empty inclusion list drops every key figure.
                if (AggrTextAttributesExcl == null)
                {
                    AggrTextAttributesExcl = new TextVector();
                }
                if (AggrNumAttributesExcl == null)
                {
                    AggrNumAttributesExcl = new TextVector();
                }
                if (AggrKeyFiguresIncl == null)
                {
                    AggrKeyFiguresIncl = new TextVector();
                }

                // IfV2containsV1 is called with the caller's list first and the table's fields
                // second; judging by the message, it fails when any listed name is not a text
                // attribute of this table.
                if (!TextVector.IfV2containsV1(AggrTextAttributesExcl, Tbl.TextAttributeFields))
                {
                    throw new Exception("'AggrTextAttributesExcl contains fields that are not TextAttributeFields");
                }
                if (!TextVector.IfV2containsV1(AggrNumAttributesExcl, Tbl.NumAttributeFields))
                {
                    throw new Exception("'AggrNumAttributesExcl contains fields that are not NumAttributeFields");
                }
                // Each list is checked only against its own field group, so naming a numeric
                // attribute in the text list fails even though the table has that field.
                if (!TextVector.IfV2containsV1(AggrKeyFiguresIncl, Tbl.KeyFigureFields))
                {
                    throw new Exception("'AggrKeyFiguresIncl contains fields that are not KeyFigureFields");
                }

                // Key figures not named in AggrKeyFiguresIncl are collected here so they can be
                // removed together with the excluded attributes.
                TextVector KeyFiguresExcl = TextVector.SetDifference(Tbl.KeyFigureFields, AggrKeyFiguresIncl);

                // This is the full set of columns to drop. For example, with text Region and
                // Product, numeric Year, key figures Sales and Cost, Product excluded and only
                // Sales included, the set is Product and Cost.
                TextVector FieldNamesBaseTbl = TextVector.AppendVectors(AggrTextAttributesExcl, AggrNumAttributesExcl, KeyFiguresExcl);
                // In that example the remaining table has Region, Year and Sales, and rows are
                // later grouped by (Region, Year).
                MatrixTable RemainingTbl = Tbl.ExcludeColumns(FieldNamesBaseTbl);

                // If nothing is included, RemainingTbl has no key figures and the result is just
                // its unique attribute rows. If ExcludeColumns yields an empty table, the
                // empty-table branch of AggregateKeyFigures applies.
                return RemainingTbl.AggregateKeyFigures(AggrOptPerKeyFig, AggregateOpt);
            }
            catch (Exception e)
            {
                throw new Exception("Fehler in Methode 'AggregateTable': " + e.Message + ", ");
            }
        }

        /// <summary>
        /// Wichtig: wir betrachten alle Einträge in allen text und num-Spalten, kein Filtern, jeden Tupel-Eintrag got in die Aggregation ein!
        /// Die ausgeschlossenen Text- und Num-Attribute werden wegaggregiert, nur die eingeschlossenen Kennzahlen bleiben erhalten.
        /// Die Kennzahlen werden über alle eindeutigen Kombinationen der verbleibenden Attribute aggregiert.
        /// </summary>
        /// <param name="Tbl"></param>
        /// <param name="AggrTextAttributesExcl"></param>
        /// <param name="AggrNumAttributesExcl"></param>
        /// <param name="AggrKeyFiguresIncl"></param>
        /// <param name="AggrOptPerKeyFig"></param>
        /// <param name="DefaultAggregateOpt"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static MatrixTable AggregateTable(MatrixTable Tbl, TextVector AggrTextAttributesExcl, TextVector AggrNumAttributesExcl, TextVector AggrKeyFiguresIncl, System.Collections.Generic.Dictionary<string, AggregateOption> AggrOptPerKeyFig, AggregateOption DefaultAggregateOpt = AggregateOption.nSum)
        {
            // Only the table is validated here; the field lists are checked inside
            // AggregateAttributesByOption.
            if (Tbl == null || Tbl.IsEmpty)
            {
                throw new Exception("Parameter 'Tbl' is null or empty!");
            }
            // DefaultAggregateOpt becomes the AggregateOpt parameter and applies to every included
            // key figure that has no entry in AggrOptPerKeyFig.
            return Tbl.AggregateAttributesByOption(AggrTextAttributesExcl, AggrNumAttributesExcl, AggrKeyFiguresIncl, AggrOptPerKeyFig, DefaultAggregateOpt);
        }

        /// <summary>
        /// Takes the three name lists from a TableFields. Its text and numeric attributes are
        /// treated as exclusions, but its key figures are treated as the ones to keep.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static MatrixTable AggregateTable(MatrixTable Tbl, TableFields AggrSubTableFields, System.Collections.Generic.Dictionary<string, AggregateOption> AggrOptPerKeyFig, AggregateOption DefaultAggregateOpt = AggregateOption.nSum)
        {
            // AggrSubTableFields is read after this check and outside any try block, so a null
            // value raises a NullReferenceException instead of a prefixed message.
            if (Tbl == null || Tbl.IsEmpty)
            {
                throw new Exception("Parameter 'Tbl' is null or empty!");
            }
            // Only the three name vectors are taken from AggrSubTableFields.
            return Tbl.AggregateAttributesByOption(AggrSubTableFields.TextAttributes, AggrSubTableFields.NumAttributes, AggrSubTableFields.KeyFigures, AggrOptPerKeyFig, DefaultAggregateOpt);
        }

        /// <summary>
        /// Mirrors AggregateAttributesByOption step by step, but hands the remaining table to
        /// AggregateKeyFiguresByFunc so that the included key figures are reduced by delegates.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal MatrixTable AggregateAttributesByFunc(TextVector AggrTextAttributesExcl, TextVector AggrNumAttributesExcl, TextVector AggrKeyFiguresIncl, System.Collections.Generic.Dictionary<string, AggregateVector> AggrFuncPerKeyFig, AggregateVector AggrFunc = null)
        {
            try
            {
                // Tbl is simply this; the null part of the check cannot apply to the current
                // instance, and the empty part rejects tables without content.
                MatrixTable Tbl = this;
                // check ob this leer, wenn dann an aufrufende senden
                if (Tbl == null || Tbl.IsEmpty)
                {
                    throw new Exception("'Tbl' == null || Tbl.IsEmpty. Kann nicht aggregiert werden!");
                }

                // Null name lists become empty vectors with the same meaning as in the
                // option-based variant: no attributes excluded and no key figures kept.
                if (AggrTextAttributesExcl == null)
                {
                    AggrTextAttributesExcl = new TextVector();
                }
                if (AggrNumAttributesExcl == null)
                {
                    AggrNumAttributesExcl = new TextVector();
                }
                if (AggrKeyFiguresIncl == null)
                {
                    AggrKeyFiguresIncl = new TextVector();
                }

                // Every listed name has to belong to the matching field group of this table, or
                // the call fails before any column is removed.
                if (!TextVector.IfV2containsV1(AggrTextAttributesExcl, Tbl.TextAttributeFields))
                {
                    throw new Exception("'AggrTextAttributesExcl contains fields that are not TextAttributeFields");
                }
                if (!TextVector.IfV2containsV1(AggrNumAttributesExcl, Tbl.NumAttributeFields))
                {
                    throw new Exception("'AggrNumAttributesExcl contains fields that are not NumAttributeFields");
                }
                if (!TextVector.IfV2containsV1(AggrKeyFiguresIncl, Tbl.KeyFigureFields))
                {
                    throw new Exception("'AggrKeyFiguresIncl contains fields that are not KeyFigureFields");
                }

                // These are the key figures to drop, that is all key figures of the table minus
                // the included ones.
                TextVector KeyFiguresExcl = TextVector.SetDifference(Tbl.KeyFigureFields, AggrKeyFiguresIncl);

                TextVector FieldNamesBaseTbl = TextVector.AppendVectors(AggrTextAttributesExcl, AggrNumAttributesExcl, KeyFiguresExcl);
                // The drop list joins the excluded text attributes, the excluded numeric
                // attributes and the unwanted key figures; grouping then runs on the columns left
                // over.
                MatrixTable RemainingTbl = Tbl.ExcludeColumns(FieldNamesBaseTbl);

                // A null AggrFunc becomes summation inside AggregateKeyFiguresByFunc.
                return RemainingTbl.AggregateKeyFiguresByFunc(AggrFuncPerKeyFig, AggrFunc);
            }
            catch (Exception e)
            {
                throw new Exception("Fehler in Methode 'AggregateTable_UserFunc': " + e.Message + ", ");
            }
        }

        /// <summary>
        /// Die ausgeschlossenen Text- und Num-Attribute werden wegaggregiert, nur die eingeschlossenen Kennzahlen bleiben erhalten.
        /// Die Kennzahlen werden mit den übergebenen Aggregationsfunktionen über alle eindeutigen Kombinationen der verbleibenden Attribute aggregiert.
        /// </summary>
        /// <param name="Tbl"></param>
        /// <param name="AggrTextAttributesExcl"></param>
        /// <param name="AggrNumAttributesExcl"></param>
        /// <param name="AggrKeyFiguresIncl"></param>
        /// <param name="AggrFuncPerKeyFig"></param>
        /// <param name="DefaultAggrFunc"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static MatrixTable AggregateTable_UserFunc(MatrixTable Tbl, TextVector AggrTextAttributesExcl, TextVector AggrNumAttributesExcl, TextVector AggrKeyFiguresIncl, System.Collections.Generic.Dictionary<string, AggregateVector> AggrFuncPerKeyFig, AggregateVector DefaultAggrFunc = null)
        {
            // Only the table is checked; the name lists are validated in
            // AggregateAttributesByFunc.
            if (Tbl == null || Tbl.IsEmpty)
            {
                throw new Exception("Parameter 'Tbl' is null or empty!");
            }
            // DefaultAggrFunc ends up as the fallback function for included key figures that have
            // no entry in AggrFuncPerKeyFig.
            return Tbl.AggregateAttributesByFunc(AggrTextAttributesExcl, AggrNumAttributesExcl, AggrKeyFiguresIncl, AggrFuncPerKeyFig, DefaultAggrFunc);
        }

        /// <summary>
        /// Reads the exclusion and inclusion lists from a TableFields in the same way as the
        /// TableFields overload of AggregateTable.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static MatrixTable AggregateTable_UserFunc(MatrixTable Tbl, TableFields AggrSubTableFields, System.Collections.Generic.Dictionary<string, AggregateVector> AggrFuncPerKeyFig, AggregateVector DefaultAggrFunc = null)
        {
            if (Tbl == null || Tbl.IsEmpty)
            {
                throw new Exception("Parameter 'Tbl' is null or empty!");
            }
            // AggrSubTableFields is read outside any try block, so passing null fails with a
            // NullReferenceException.
            return Tbl.AggregateAttributesByFunc(AggrSubTableFields.TextAttributes, AggrSubTableFields.NumAttributes, AggrSubTableFields.KeyFigures, AggrFuncPerKeyFig, DefaultAggrFunc);
        }

        /// <summary>
        /// Aggregates one key figure per group of GetUniqueRows and appends the result as a new key
        /// figure column that repeats each group's value on every member row. The row count and row
        /// order stay as in this table.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal MatrixTable AggregateKeyFigureToField(string InputKeyFigName, string OutputKeyFigName, AggregateOption AggrOpt)
        {
            string MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            ProtosHelp.AcquireInstanceLock(MethodName);

            try
            {
                // Check input data

                FieldType fieldtype = GetFieldType(InputKeyFigName);
                // The input name has to resolve to a key figure; attribute names or names the
                // table does not know are rejected here.
                if (fieldtype != FieldType.KeyFigure)
                {
                    throw new Exception("Something went wrong with the input key figure name!");
                }

                // The output name must be new to the table, so an existing column is never
                // overwritten.
                if (HasField(OutputKeyFigName))
                {
                    throw new Exception("OutputKeyFigName '" + OutputKeyFigName + "' already exists. Please use another output key figure!");
                }
                else
                {
                    // The new name is registered as a key figure in metaStore, and the type is
                    // then read back through metaData to confirm the registration before any data
                    // is computed.
                    metaStore.AddFieldIfNew(OutputKeyFigName, FieldType.KeyFigure);
                    fieldtype = metaData.GetFieldType(OutputKeyFigName);
                    if (fieldtype != FieldType.KeyFigure)
                    {
                        throw new Exception("Could not add specified output key figure!");
                    }
                }



                // Perform aggregation

                KeyVector KeyVctr = ReadKeyFigColumn(InputKeyFigName);

                NumVector RefKeys, RefValues;
                // Only RefKeys is needed here. The unique-row table returned by the call is
                // discarded because the result keeps every input row.
                GetUniqueRows(out RefKeys, out RefValues);

                // AggregateGroups gives one value per group, and SelectElements with RefKeys
                // copies each group's value back to its rows. For example, RefKeys [0, 1, 0] and
                // values [5, 7, 3] with nSum give groups [8, 7] and per row [8, 7, 8].
                KeyVector AggrKeyFigPerRow = KeyVector.SelectElements(KeyVector.AggregateGroups(KeyVctr, RefKeys, AggrOpt), RefKeys);

                // The per-row vector becomes the single column of the key matrix for
                // OutputKeyFigName.
                KeyMatrix ValsMtx = KeyVector.VectorToOneDimMatrix(AggrKeyFigPerRow, RowColDirection.ColByCol);


                // create output Table respecting the original order:
                TableFields ResultTableFields = new TableFields(new TextVector(), new TextVector(), new TextVector(OutputKeyFigName), metaData);


                // The new column has exactly one entry per existing row, in the original row
                // order, so it can be appended beside the table's columns.
                return AppendColumns(new MatrixTable(ResultTableFields, new TextMatrix(), new NumMatrix(), ValsMtx));
            }
            catch (Exception e)
            {
                // All checks and aggregation failures, including a duplicate output name, surface
                // with this prefix.
                throw new Exception("Fehler in Methode_1 'AggregateSelectedKeyFigure_ResultByRowIndices_A_D': " + e.Message + ", ");

            }
            finally
            {
                // The lock acquired at the start is released on every path.
                ProtosHelp.ReleaseInstanceLock(MethodName);
            }
        }

        /// <summary>
        /// Checks the table and then delegates; the field name checks and the aggregation happen in
        /// AggregateKeyFigureToField.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static MatrixTable AggregateSelectedKeyFigure_A(MatrixTable Tbl, string InputKeyFigName, string OutputKeyFigName, AggregateOption AggrOpt)
        {
            if (Tbl == null || Tbl.IsEmpty)
            {
                throw new Exception("Parameter 'Tbl' is null or empty!");
            }
            // AggrOpt applies to the single input key figure only.
            return Tbl.AggregateKeyFigureToField(InputKeyFigName, OutputKeyFigName, AggrOpt);
        }

        /// <summary>
        /// Same flow as AggregateKeyFigureToField, but the single key figure is reduced per group
        /// by the AggregateVector delegate.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal MatrixTable AggregateKeyFigureToFieldByFunc(string InputKeyFigName, string OutputKeyFigName, AggregateVector AggrFunc)
        {
            string MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            ProtosHelp.AcquireInstanceLock(MethodName);

            try
            {
                // Check input data

                FieldType fieldtype = GetFieldType(InputKeyFigName);
                if (fieldtype != FieldType.KeyFigure)
                {
                    throw new Exception("Something went wrong with the input key figure name!");
                }

                if (HasField(OutputKeyFigName))
                {
                    throw new Exception("OutputKeyFigName '" + OutputKeyFigName + "' already exists. Please use another output key figure!");
                }
                else
                {
                    metaStore.AddFieldIfNew(OutputKeyFigName, FieldType.KeyFigure);
                    fieldtype = metaData.GetFieldType(OutputKeyFigName);
                    if (fieldtype != FieldType.KeyFigure)
                    {
                        throw new Exception("Could not add specified output key figure!");
                    }
                }



                // Perform aggregation

                KeyVector KeyVctr = ReadKeyFigColumn(InputKeyFigName);

                NumVector RefKeys, RefValues;
                GetUniqueRows(out RefKeys, out RefValues);

                // AggregateGroupsByFunc produces one value per group with AggrFunc, and
                // SelectElements spreads it back over the rows through RefKeys. AggrFunc is used
                // as passed; here a null is not replaced by summation.
                KeyVector AggrKeyFigPerRow = KeyVector.SelectElements(KeyVector.AggregateGroupsByFunc(KeyVctr, RefKeys, AggrFunc), RefKeys);

                KeyMatrix ValsMtx = KeyVector.VectorToOneDimMatrix(AggrKeyFigPerRow, RowColDirection.ColByCol);


                // create output Table respecting the original order:
                TableFields ResultTableFields = new TableFields(new TextVector(), new TextVector(), new TextVector(OutputKeyFigName), metaData);


                // The appended block contains only the new key figure, with one value per original
                // row.
                return AppendColumns(new MatrixTable(ResultTableFields, new TextMatrix(), new NumMatrix(), ValsMtx));
            }
            catch (Exception e)
            {
                throw new Exception("Fehler in Methode_1 'AggregateSelectedKeyFigure_ResultByRowIndices_A_UserFunc': " + e.Message + ", ");

            }
            finally
            {
                ProtosHelp.ReleaseInstanceLock(MethodName);
            }
        }

        /// <summary>
        /// Validates the table and delegates to AggregateKeyFigureToFieldByFunc.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static MatrixTable AggregateSelectedKeyFigure_A_UserFunc(MatrixTable Tbl, string InputKeyFigName, string OutputKeyFigName, AggregateVector AggrFunc)
        {
            if (Tbl == null || Tbl.IsEmpty)
            {
                throw new Exception("Parameter 'Tbl' is null or empty!");
            }
            // The delegate is forwarded unchanged.
            return Tbl.AggregateKeyFigureToFieldByFunc(InputKeyFigName, OutputKeyFigName, AggrFunc);
        }


        /// <summary>
        /// Like AggregateKeyFigureToField, but the groups come only from the named attributes in
        /// RefAttributes, not from GetUniqueRows on the whole table. The result is again one new
        /// key figure value per input row.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal MatrixTable AggregateKeyFigureGrouped(TextVector RefAttributes, string InputKeyFigName, string OutputKeyFigName, AggregateOption AggrOpt)
        {
            string MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            ProtosHelp.AcquireInstanceLock(MethodName);

            try
            {
                // Check input data

                FieldType fieldtype = GetFieldType(InputKeyFigName);
                if (fieldtype != FieldType.KeyFigure)
                {
                    throw new Exception("Something went wrong with the OLD key figure name!");
                }

                // The output field is created in metaStore at this point, before RefAttributes is
                // validated below.
                if (HasField(OutputKeyFigName))
                {
                    throw new Exception("New key figure name '" + OutputKeyFigName + "' already exists. Please use another new key figure!");
                }
                else
                {
                    metaStore.AddFieldIfNew(OutputKeyFigName, FieldType.KeyFigure);
                    fieldtype = metaData.GetFieldType(OutputKeyFigName);
                    if (fieldtype != FieldType.KeyFigure)
                    {
                        throw new Exception("Could not add specified output key figure!");
                    }
                }

                //check if RefAttributes are unique and if fieldnames exist


                if (RefAttributes == null || RefAttributes.IsEmpty)
                {
                    // At least one grouping attribute is required; an empty list would give
                    // nothing to group on.
                    throw new Exception("'RefAttributes' is null or empty!");
                }
                // A name listed twice is rejected before any column is selected.
                if (!TextVector.IsUnique(RefAttributes))
                {
                    throw new Exception("Not all Attribute names are unique!");
                }


                FieldType ft;
                for (int i = 0; i < RefAttributes.nLength; i++)
                {
                    ft = GetFieldType(RefAttributes[i]);
                    // Only text, date and integer attributes may define groups; key figures and
                    // unknown names fail on the first offending entry.
                    if (ft != FieldType.TextAttribute && ft != FieldType.DateAttribute && ft != FieldType.IntegerAttribute)
                    {
                        throw new Exception("At least one Attribute '" + RefAttributes[i] + "' is not a Text-, Date-, or IntegerAttribute!");
                    }
                }


                // Perform aggregation

                KeyVector KeyVctr = ReadKeyFigColumn(InputKeyFigName);


                // SelectColumns narrows the table to the grouping attributes so that GetUniqueRows
                // on TblSel builds groups from those columns alone.
                MatrixTable TblSel = this.SelectColumns(RefAttributes);
                NumVector RefKeys, RefValues;

                // RefKeys still has one entry per row of this table and refers to the unique
                // combinations of RefAttributes.
                TblSel.GetUniqueRows(out RefKeys, out RefValues);

                // Example with RefAttributes [Region]: rows (North, 5), (South, 7), (North, 3)
                // with nSum give groups [8, 7] and the per-row column [8, 7, 8].
                KeyVector AggrKeyFigPerRow = KeyVector.SelectElements(KeyVector.AggregateGroups(KeyVctr, RefKeys, AggrOpt), RefKeys);
                KeyMatrix ValsMtx = KeyVector.VectorToOneDimMatrix(AggrKeyFigPerRow, RowColDirection.ColByCol);


                // create output Table respecting the original order:
                TableFields ResultTableFields = new TableFields(new TextVector(), new TextVector(), new TextVector(OutputKeyFigName), metaData);


                // The result keeps every row and column of this table and adds OutputKeyFigName as
                // the last key figure block.
                return AppendColumns(new MatrixTable(ResultTableFields, new TextMatrix(), new NumMatrix(), ValsMtx));
            }
            catch (Exception e)
            {
                throw new Exception("Fehler in Methode_1 'AggregateSelectedKeyFigure_ResultByRowIndices_B_D': " + e.Message + ", ");

            }
            finally
            {
                ProtosHelp.ReleaseInstanceLock(MethodName);
            }
        }

        /// <summary>
        /// Rejects a null or empty table; RefAttributes and both field names are validated inside
        /// AggregateKeyFigureGrouped.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static MatrixTable AggregateSelectedKeyFigure_B(MatrixTable Tbl, TextVector RefAttributes, string InputKeyFigName, string OutputKeyFigName, AggregateOption AggrOpt)
        {
            if (Tbl == null || Tbl.IsEmpty)
            {
                throw new Exception("Parameter 'Tbl' is null or empty!");
            }
            // Grouping uses only RefAttributes, so other attributes that differ between rows do
            // not split a group.
            return Tbl.AggregateKeyFigureGrouped(RefAttributes, InputKeyFigName, OutputKeyFigName, AggrOpt);
        }




        /// <summary>
        /// Delegate-based counterpart of AggregateKeyFigureGrouped: it groups rows by RefAttributes
        /// and reduces the input key figure per group with AggrFunc.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal MatrixTable AggregateKeyFigureGroupedByFunc(TextVector RefAttributes, string InputKeyFigName, string OutputKeyFigName, AggregateVector AggrFunc)
        {
            string MethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            ProtosHelp.AcquireInstanceLock(MethodName);

            try
            {
                // Check input data

                FieldType fieldtype = GetFieldType(InputKeyFigName);
                if (fieldtype != FieldType.KeyFigure)
                {
                    throw new Exception("Something went wrong with the OLD key figure name!");
                }

                if (HasField(OutputKeyFigName))
                {
                    throw new Exception("New key figure name '" + OutputKeyFigName + "' already exists. Please use another new key figure!");
                }
                else
                {
                    metaStore.AddFieldIfNew(OutputKeyFigName, FieldType.KeyFigure);
                    fieldtype = metaData.GetFieldType(OutputKeyFigName);
                    if (fieldtype != FieldType.KeyFigure)
                    {
                        throw new Exception("Could not add specified output key figure!");
                    }
                }

                //check if RefAttributes are unique and if fieldnames exist


                if (RefAttributes == null || RefAttributes.IsEmpty)
                {
                    throw new Exception("'RefAttributes' is null or empty!");
                }
                // Duplicate names in RefAttributes fail here, after the output key figure has
                // already been registered.
                if (!TextVector.IsUnique(RefAttributes))
                {
                    throw new Exception("Not all Attribute names are unique!");
                }


                FieldType ft;
                for (int i = 0; i < RefAttributes.nLength; i++)
                {
                    ft = GetFieldType(RefAttributes[i]);
                    // Each grouping field must be a text, date or integer attribute; any other
                    // type stops the call with that field's name in the message.
                    if (ft != FieldType.TextAttribute && ft != FieldType.DateAttribute && ft != FieldType.IntegerAttribute)
                    {
                        throw new Exception("At least one Attribute '" + RefAttributes[i] + "' is not a Text-, Date-, or IntegerAttribute!");
                    }
                }


                // Perform aggregation

                KeyVector KeyVctr = ReadKeyFigColumn(InputKeyFigName);


                // The narrowed table is used only to compute group indices; the appended column
                // goes onto this full table.
                MatrixTable TblSel = this.SelectColumns(RefAttributes);
                NumVector RefKeys, RefValues;

                TblSel.GetUniqueRows(out RefKeys, out RefValues);

                // Each row receives AggrFunc's result for its RefAttributes group; the order of
                // the input rows is preserved.
                KeyVector AggrKeyFigPerRow = KeyVector.SelectElements(KeyVector.AggregateGroupsByFunc(KeyVctr, RefKeys, AggrFunc), RefKeys);
                KeyMatrix ValsMtx = KeyVector.VectorToOneDimMatrix(AggrKeyFigPerRow, RowColDirection.ColByCol);


                // create output Table respecting the original order:
                TableFields ResultTableFields = new TableFields(new TextVector(), new TextVector(), new TextVector(OutputKeyFigName), metaData);


                // The single new key figure column is appended beside all existing columns.
                return AppendColumns(new MatrixTable(ResultTableFields, new TextMatrix(), new NumMatrix(), ValsMtx));
            }
            catch (Exception e)
            {
                throw new Exception("Fehler in Methode_1 'AggregateSelectedKeyFigure_ResultByRowIndices_B_UserFunc': " + e.Message + ", ");

            }
            finally
            {
                ProtosHelp.ReleaseInstanceLock(MethodName);
            }
        }
        /// <summary>
        /// Validates the table and passes all other arguments unchanged to
        /// AggregateKeyFigureGroupedByFunc.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static MatrixTable AggregateSelectedKeyFigure_B_UserFunc(MatrixTable Tbl, TextVector RefAttributes, string InputKeyFigName, string OutputKeyFigName, AggregateVector AggrFunc)
        {
            if (Tbl == null || Tbl.IsEmpty)
            {
                throw new Exception("Parameter 'Tbl' is null or empty!");
            }
            // RefAttributes, the names and AggrFunc are checked or used inside the instance
            // method.
            return Tbl.AggregateKeyFigureGroupedByFunc(RefAttributes, InputKeyFigName, OutputKeyFigName, AggrFunc);
        }

    }
}
