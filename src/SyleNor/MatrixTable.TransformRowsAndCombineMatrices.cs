using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;


namespace SyleNor
{
    /// <summary>
    /// Class to combine matrices of corresponding attributes/keyfigures and metaData into a single Matrix Table
    /// </summary>
    public sealed partial class MatrixTable
    {
        #region KeyValue based methods (user friendly)

        
        #region Subtract/Multiply/Divide by scalar

        /// <summary>
        /// Subtract a scalar value from all values in a selected keyFigure, and store the results to the same field/a new field
        /// </summary>
        /// <param name="tbl">input MatrixTable</param>
        /// <param name="x">Scalar to subtract (to all elements of selected KF) </param>
        /// <param name="InputKeyFig">Keyfigure from which to subtract the scalar</param>
        /// <param name="OutputKeyFig">Outputkeyfigure; can be NULL to be equal to inputkeyfigure</param>
        /// <returns>Returns Matrix Table with the changes</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MatrixTable SubtractScalarFromSelectedKeyFigure(MatrixTable tbl, double x, string InputKeyFig, string OutputKeyFig)
        {
            // Only the delegate is chosen here. Input checks, the null OutputKeyFig case and the
            // arithmetic all belong to ApplyScalarToKeyFigures and Utility.Subtract.
            TwoScalarArgumentFunc<double> scalarOp = new TwoScalarArgumentFunc<double>(Utility.Subtract);

            return tbl.ApplyScalarToKeyFigures(x, scalarOp, InputKeyFig, OutputKeyFig);
        }

        /// <summary>
        /// Multiply all values in a selected keyFigure by a scalar value, and store the results to the same field/a new field
        /// </summary>
        /// <param name="tbl">input MatrixTable</param>
        /// <param name="x">Scalar to multiply by (all elements of selected KF) </param>
        /// <param name="InputKeyFig">Keyfigure to multiply by the scalar</param>
        /// <param name="OutputKeyFig">Outputkeyfigure; can be NULL to be equal to inputkeyfigure</param>
        /// <returns>Returns Matrix Table with the changes</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MatrixTable MultiplySelectedKeyFigureByScalar(MatrixTable tbl, double x, string InputKeyFig, string OutputKeyFig)
        {
            // Same pattern as the subtraction: only the Utility function handed to
            // ApplyScalarToKeyFigures differs.
            TwoScalarArgumentFunc<double> scalarOp =  new TwoScalarArgumentFunc<double>(Utility.Multiply);

            return tbl.ApplyScalarToKeyFigures(x, scalarOp, InputKeyFig, OutputKeyFig);
        }
        /// <summary>
        /// Divide all values in a selected keyFigure by a scalar value, and store the results to the same field/a new field
        /// </summary>
        /// <param name="tbl">input MatrixTable</param>
        /// <param name="x">Scalar to divide by (all elements of selected KF) </param>
        /// <param name="InputKeyFig">Keyfigure to divide by the scalar</param>
        /// <param name="OutputKeyFig">Outputkeyfigure; can be NULL to be equal to inputkeyfigure</param>
        /// <returns>Returns Matrix Table with the changes</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MatrixTable DivideSelectedKeyFigureByScalar(MatrixTable tbl, double x, string InputKeyFig, string OutputKeyFig)
        {
            // Same pattern again. What a zero x gives depends on Utility.Divide.
            TwoScalarArgumentFunc<double> scalarOp = new TwoScalarArgumentFunc<double>(Utility.Divide);

            return tbl.ApplyScalarToKeyFigures(x, scalarOp, InputKeyFig, OutputKeyFig);
        }
        
        #endregion

        #region Key_Val_Based practical Transform methods: one can use then the function WITH or WITHOUT optional parameters; No FUNCTOR needed to be delared

        /// <summary>
        /// Transform key figures of a matrix table; you can use it WITH or WITHOUT optional parameters; The function to be used in the transformation can be specified as any 
        /// handy version of available key based function in class with associated delegates;
        /// </summary>
        /// <param name="MyFunc">The function of interest. Function takes one input of type double (KeyFigure value) AND optional parameter objects
        /// and returns the result of type double.</param>
        /// <param name="InputKeyFig"> is optional input keyFig which we want to input to our function </param>
        /// <param name="OutputKeyFig">is optional output keyFig field where we want to store the results </param>
        /// <param name="OtherParameters">are optional additional params of type object[] (array of objects) we actually need to input in our functions </param>
        /// <returns> Returns Matrix Table with the changes </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal MatrixTable TransformKeyFiguresWithParams(SingleScalarArgumentFunc_OP<double> MyFunc, string InputKeyFig, string OutputKeyFig, params Object[] OtherParameters)
        {
            string Func_Body_Name = System.Reflection.MethodBase.GetCurrentMethod().Name;
            // The lock is keyed by this method's name and is released in finally, so an exception
            // thrown by MyFunc does not leave it held.
            ProtosHelp.AcquireInstanceLock(Func_Body_Name);

            try
            {
                /// input check
                if (this.IsEmpty)
                {
                    throw new System.Exception("The input Matrix Table IS EMPTY." + '\n' + "I cannot execute the functions if the input Matrix Table IS EMPTY");
                }
                // Input and output key figure belong together. Both null transforms every key
                // figure in place, and both set writes only OutputKeyFig. Giving one without the
                // other throws.
                if (InputKeyFig != null || OutputKeyFig != null)
                {
                    if (InputKeyFig == null || OutputKeyFig == null)
                    {
                        throw new System.Exception("If either input or output keyfigure field is set, both input and output keyfigure field(s) must be set!");
                    }
                }
                if (InputKeyFig != null)
                {
                    if (!TextVector.IfValueFoundInSet(InputKeyFig, this.KeyFigureFields, ""))
                    {
                        throw new System.Exception(" The specified input KeyFigureField NOT FOUND in the table!");
                    }
                    // This registers the output field in this table's own metaData before any
                    // result exists, so the field stays registered even if a later step throws.
                    // The type check that follows catches a name that already exists with a type
                    // other than key figure.
                    metaData.AddFieldIfNew(OutputKeyFig, FieldType.KeyFigure);
                    if (metaData.GetFieldType(OutputKeyFig) != FieldType.KeyFigure)
                    {
                        throw new System.Exception("The specified output KeyFigureField '" + OutputKeyFig + "' is NOT of KF type.");
                    }
                }
                
                /// work
                MatrixTable tblRes = new MatrixTable(this);
                MatrixTable tbl = this;
                TextVector kfs = tbl.KeyFigureFields;

                double dTmp;
                // Without InputKeyFig, every key figure of every row goes through MyFunc, and the
                // result overwrites that same field in the copy.
                if (InputKeyFig == null)
                {
                    for (int row = 0; row < tbl.RowCount; row++)
                    {
                        for (int kf = 0; kf < kfs.nLength; kf++)
                        {
                            // The same OtherParameters array goes to every call, so a change the
                            // callback makes to its elements carries over to later rows and
                            // fields.
                            dTmp = MyFunc(tbl.GetKeyFigValue(kfs[kf], row), OtherParameters);
                            tblRes.WriteKeyFig(kfs[kf], row, dTmp);
                        }
                    }
                }
                if (InputKeyFig != null)
                {
                    if (!tblRes.HasField(OutputKeyFig))
                    {
                        // When the output field is not in the copy yet, the copy is thrown away
                        // and replaced by tbl plus a zero-filled output column. Values are always
                        // read from tbl, so MyFunc never sees a value written earlier in this
                        // loop.
                        tblRes = tbl.AddKeyColumn(OutputKeyFig, 0d);
                    }

                    for (int row = 0; row < tbl.RowCount; row++)
                    {
                        dTmp = MyFunc(tbl.GetKeyFigValue(InputKeyFig, row), OtherParameters);
                        tblRes.WriteKeyFig(OutputKeyFig, row, dTmp);
                    }
                }

                return tblRes;
            }
            catch (System.Exception eX)
            {
                // Every failure, including one thrown by MyFunc, comes back as a plain
                // System.Exception whose message is this text, a newline and the original message.
                // The original exception object is not attached.
                throw new System.Exception("it was not possible to apply KeyFiguresTransformation to table...." + '\n' + eX.Message);
            }
            finally
            {
                ProtosHelp.ReleaseInstanceLock(Func_Body_Name);
            }
        }

        /// <summary>
        /// Transform key figures of a matrix table; you can use it WITH or WITHOUT optional parameters; The function to be used in the transformation can be specified as any 
        /// handy version of available key based function in class with associated delegates;
        /// </summary>
        /// <param name="tbl"> Matrix Table to transform</param>
        /// <param name="MyFunc">The function of interest. Function takes one input of type double (KeyFigure value) AND optional parameter objects
        /// and returns the result of type double.</param>
        /// <param name="InputKeyFig"> is optional input keyFig which we want to input to our function </param>
        /// <param name="OutputKeyFig">is optional output keyFig field where we want to store the results </param>
        /// <param name="OtherParameters">are optional additional params of type object[] (array of objects) we actually need to input in our functions </param>
        /// <returns> Returns Matrix Table with the changes </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MatrixTable TransformKeyFigures(MatrixTable tbl, SingleScalarArgumentFunc_OP<double> MyFunc, string InputKeyFig, string OutputKeyFig, params  Object[] OtherParameters)
        {
            return tbl.TransformKeyFiguresWithParams(MyFunc, InputKeyFig, OutputKeyFig, OtherParameters);
        }

        /// <summary>
        /// Transform key figures of a matrix table without optional parameters; The function to be used in the transformation can be specified as any 
        /// handy version of available key based function in class with associated delegates;
        /// </summary>
        /// <param name="MyFunc">The function of interest. Function takes one input of type double (KeyFigure value)
        /// and returns the result of type double.</param>
        /// <param name="InputKeyFig"> is optional input keyFig which we want to input to our function </param>
        /// <param name="OutputKeyFig">is optional output keyFig field where we want to store the results </param>
        /// <returns> Returns Matrix Table with the changes </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal MatrixTable TransformKeyFiguresInternal(SingleScalarArgumentFunc<double> MyFunc, string InputKeyFig = null, string OutputKeyFig = null)
        {
            string Func_Body_Name = System.Reflection.MethodBase.GetCurrentMethod().Name;
            ProtosHelp.AcquireInstanceLock(Func_Body_Name);

            try
            {
                /// input check
                if (this.IsEmpty)
                {
                    throw new System.Exception("The input Matrix Table IS EMPTY." + '\n' + "I cannot execute the functions if the input Matrix Table IS EMPTY");
                }
                // Both key figure names must be null, or both must be set. A single name throws
                // before any lookup.
                if (InputKeyFig != null || OutputKeyFig != null)
                {
                    if (InputKeyFig == null || OutputKeyFig == null)
                    {
                        throw new System.Exception("If either input or output keyfigure field is set, both input and output keyfigure field(s) must be set!");
                    }
                }
                if (InputKeyFig != null)
                {
                    if (!TextVector.IfValueFoundInSet(InputKeyFig, this.KeyFigureFields, ""))
                    {
                        throw new System.Exception(" The specified input KeyFigureField NOT FOUND in the table!");
                    }
                    // The output field is added to this table's metaData, not only to the result.
                    // A name already present as a text or num attribute fails the check below.
                    metaData.AddFieldIfNew(OutputKeyFig, FieldType.KeyFigure);
                    if (metaData.GetFieldType(OutputKeyFig) != FieldType.KeyFigure)
                    {
                        throw new System.Exception("The specified output KeyFigureField '" + OutputKeyFig + "' is NOT of KF type.");
                    }
                }

                /// work
                MatrixTable tblRes = new MatrixTable(this);
                MatrixTable tbl = this;
                TextVector kfs = tbl.KeyFigureFields;

                double dTmp;
                if (InputKeyFig == null)
                {
                    for (int row = 0; row < tbl.RowCount; row++)
                    {
                        for (int kf = 0; kf < kfs.nLength; kf++)
                        {
                            dTmp = MyFunc(tbl.GetKeyFigValue(kfs[kf], row));
                            tblRes.WriteKeyFig(kfs[kf], row, dTmp);
                        }
                    }
                }
                if (InputKeyFig != null)
                {
                    if (!tblRes.HasField(OutputKeyFig))
                    {
                        // When the output field is new, the result becomes tbl plus a zero-filled
                        // column, replacing the copy. Reads keep coming from tbl.
                        tblRes = tbl.AddKeyColumn(OutputKeyFig, 0d);
                    }

                    for (int row = 0; row < tbl.RowCount; row++)
                    {
                        dTmp = MyFunc(tbl.GetKeyFigValue(InputKeyFig, row));
                        tblRes.WriteKeyFig(OutputKeyFig, row, dTmp);
                    }
                }

                return tblRes;
            }
            catch (System.Exception eX)
            {
                throw new System.Exception(" it was not possible to apply KeyFiguresTransformation to table...." + '\n' + eX.Message);
            }
            finally
            {
                ProtosHelp.ReleaseInstanceLock(Func_Body_Name);
            }
        }

        /// <summary>
        /// Transform key figures of a matrix table without optional parameters; The function to be used in the transformation can be specified as any 
        /// handy version of available key based function in class with associated delegates;
        /// </summary>
        /// <param name="tbl">Input MatrixTable</param>
        /// <param name="MyFunc">The function of interest. Function takes one input of type double (KeyFigure value)
        /// and returns the result of type double.</param>
        /// <param name="InputKeyFig"> is optional input keyFig which we want to input to our function </param>
        /// <param name="OutputKeyFig">is optional output keyFig field where we want to store the results </param>
        /// <returns> Returns Matrix Table with the changes </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MatrixTable TransformKeyFigures(MatrixTable tbl, SingleScalarArgumentFunc<double> MyFunc, string InputKeyFig = null, string OutputKeyFig = null)
        {
            return tbl.TransformKeyFiguresInternal(MyFunc, InputKeyFig, OutputKeyFig);
        }
        #endregion

        #region table row transformations 

        /// <summary>
        /// Transform table rows- the transformation function does NOT have additional optional parameters; the function is launched for EACH record/row; record/row is passed BY VAL; Transformation function MUST HAVE TableRow as Input AND TableRow as an output 
        /// </summary>
        /// <param name="MyFunc">User-defined transform function with the Prototype TransformRowFunc It's function with one ACCESS row/record input [TableRow]; the function  takes the TableRow record AS INPUT, applies the transformation and returns THE
        /// modified reconstructed TableRow record as an output</param>
        /// <returns>Returns MatrixTable with the transformed records/rows</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal MatrixTable TransformRowsInternal(TransformRowFunc MyFunc)
        {
            // The lock is keyed by the method name and released in finally, so a throwing callback
            // does not keep it held.
            string Func_Body_Name = System.Reflection.MethodBase.GetCurrentMethod().Name;
            ProtosHelp.AcquireInstanceLock(Func_Body_Name);

            try
            {
                MatrixTable tbl = this;
                if (tbl == null || tbl.IsEmpty)
                {
                    return new MatrixTable(); //instantiates empty matrixTable object
                }
                if (tbl.RowCount == 0)
                {
                    return new MatrixTable(tbl.tableFields); //returns matrixTable object with the same columns as input but without content (no rows)
                }

                // The result starts from the field list only and grows one row per input row, so
                // its row order follows the input.
                MatrixTable tblRes = new MatrixTable(tbl.tableFields);
                                
                TableRow trow; TableRow trowres;
                for (int r = 0; r < tbl.RowCount; r++)
                {
                    trow = tbl.GetTableRow(r);
                    trowres = MyFunc(trow);   //launche main function body here; ITS JUST function of table row
                    
                    // AssignValues copies the returned row into trow and returns false when that
                    // fails. Here it serves only to reject a returned row that does not fit the
                    // row layout before anything is appended. The row that is appended is trowres,
                    // not trow.
                    if (!trow.AssignValues(trowres, false)) { throw new System.Exception("Failed to write temp results to record/row."); }

                    // AppendRow returns the table to go on with, so the result has to be
                    // reassigned on every pass.
                    tblRes = tblRes.AppendRow(trowres);
                }

                return tblRes;
            }
            catch (System.Exception eX)
            {
                throw new System.Exception("It was not possible to Transform Table." + '\n' + eX.Message);
            }
            finally
            {
                ProtosHelp.ReleaseInstanceLock(Func_Body_Name);
            }
        }

        /// <summary>
        /// Transform table rows- the transformation function does NOT have additional optional parameters; the function is launched for EACH record/row; record/row is passed BY VAL; Transformation function MUST HAVE TableRow as Input AND TableRow as an output 
        /// </summary>
        /// <param name="tbl"> Input MatrixTable object</param>
        /// <param name="MyFunc">User-defined transform function with the Prototype TransformRowFunc It's function with one ACCESS row/record input [TableRow]; the function  takes the TableRow record AS INPUT, applies the transformation and returns THE
        /// modified reconstructed TableRow record as an output</param>        
        /// <returns>Returns MatrixTable with the transformed records/rows</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MatrixTable TransformRows(MatrixTable tbl, TransformRowFunc MyFunc)
        {
            return tbl.TransformRowsInternal(MyFunc);
        }

        /// <summary>
        /// Transform table rows- the transformation function HAS additional optional parameters; the function is launched for EACH record/row; record/row is passed BY VAL; Transformation function MUST HAVE TableRow as Input AND TableRow as an output 
        /// </summary>
        /// <param name="MyFunc">User-defined transform function with the Prototype TransformRowFunc_OP It's function with one ACCESS row/record input [TableRow]; the function  takes the TableRow record AS INPUT, applies the transformation AND the OPTIONAL PARAMETERS and returns THE
        /// modified reconstructed TableRow record as an output</param>
        /// <param name="OtherParameters">Optional Params used in the function.</param>
        /// <returns>Returns MatrixTable with the transformed records/rows</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal MatrixTable TransformRowsWithParams(TransformRowFunc_OP MyFunc, params Object[] OtherParameters)
        {

            string Func_Body_Name = System.Reflection.MethodBase.GetCurrentMethod().Name;
            ProtosHelp.AcquireInstanceLock(Func_Body_Name);

            try
            {
                MatrixTable tbl = this;
                if (tbl == null || tbl.IsEmpty)
                {
                    return new MatrixTable(); //instantiates empty matrixTable object
                }
                if (tbl.RowCount == 0)
                {
                    return new MatrixTable(tbl.tableFields); //returns matrixTable object with the same columns as input but without content (no rows)
                }

                MatrixTable tblRes = new MatrixTable(tbl.tableFields);

                TableRow trow; TableRow trowres;
                for (int r = 0; r < tbl.RowCount; r++)
                {
                    trow = tbl.GetTableRow(r);
                    // OtherParameters is one array shared by all rows, so any change the callback
                    // makes to its elements carries over to later rows.
                    trowres = MyFunc(trow, OtherParameters); //carring out the function INCL optional parameters  

                    if(!trow.AssignValues(trowres, false)) { throw new System.Exception("Failed to write temp results to record/row."); } //assures assigning back values works (will give exception if not successful)
                    tblRes = tblRes.AppendRow(trowres);
                }

                return tblRes;
            }
            catch (System.Exception eX)
            {
                throw new System.Exception("It was not possible to Transform Table." + '\n' + eX.Message);
            }
            finally
            {
                ProtosHelp.ReleaseInstanceLock(Func_Body_Name);
            }
        }

        /// <summary>
        /// Transform table rows- the transformation function HAS additional optional parameters; the function is launched for EACH record/row; record/row is passed BY VAL; Transformation function MUST HAVE TableRow as Input AND TableRow as an output 
        /// </summary>
        /// <param name="tbl">Input MatrixTable object</param>
        /// <param name="MyFunc">User-defined transform function with the Prototype TransformRowFunc_OP It's function with one ACCESS row/record input [TableRow]; the function  takes the TableRow record AS INPUT, applies the transformation and OPTIONAL PARAMETERS and returns THE
        /// modified reconstructed TableRow record as an output</param>
        /// <param name="OtherParameters">Optional Params used in the function.</param>
        /// <returns>Returns MatrixTable with the transformed records/rows</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MatrixTable TransformRows(MatrixTable tbl, TransformRowFunc_OP MyFunc, params Object[] OtherParameters)
        {
            return tbl.TransformRowsWithParams(MyFunc, OtherParameters);
        }

        /// <summary>
        /// Transform table rows by using dictionaries- the transformation function does NOT have additional optional parameters; the function is launched for EACH record/row; record/row is passed BY REF; Transformation function MUST HAVE 3 Input Dictionaries
        /// The function body directly modifies the dictionaries; NOTHING is returned as a return value of a function;  Better IntelliSense when Dictionaries are used 
        /// </summary>
        /// <param name="MyFunc"> User-defined transform function with the Prototype TransformRowFuncDic It's function with difference that It takes 3 dictionaries as arguments and does NOT return ANYTHING (only modifies data in them)
        /// the function internally loops over the key/value pairs in the dictionaries and directly modifies them. All is passed by reference</param>
        /// <returns>Returns MatrixTable with the transformed records/rows</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal MatrixTable TransformRowsDicInternal(TransformRowFuncDic MyFunc)
        {
            string Func_Body_Name = System.Reflection.MethodBase.GetCurrentMethod().Name;
            ProtosHelp.AcquireInstanceLock(Func_Body_Name);

            try
            {
                MatrixTable tbl = this;
                if (tbl == null || tbl.IsEmpty)
                {
                    return new MatrixTable(); //instantiates empty matrixTable object
                }
                if (tbl.RowCount == 0)
                {
                    return new MatrixTable(tbl.tableFields); //returns matrixTable object with the same columns as input but without content (no rows)
                }

                // The result starts from the input's fields with no rows. Every input row is
                // appended after the write-back, so no row is dropped.
                MatrixTable tblRes = new MatrixTable(tbl.tableFields);

                TableRow trow;
                TextVector TextAttribKeys = tbl.tableFields.TextAttributes;
                TextVector NumAttribKeys = tbl.tableFields.NumAttributes;
                TextVector KeyFigKeys = tbl.tableFields.KeyFigures;

                Dictionary<string, string> TextAttribVals = new Dictionary<string, string>();
                Dictionary<string, int> NumAttribVals = new Dictionary<string, int>();
                Dictionary<string, double> KeyFigVals = new Dictionary<string, double>();

                for (int r = 0; r < tbl.RowCount; r++)
                {
                    trow = tbl.GetTableRow(r);

                    // The dictionaries are shared by all rows. Every field key is refreshed from
                    // the current row before the call, so a field value left over from the
                    // previous row cannot leak in. Extra keys added by the callback persist from
                    // row to row but are never written back to the table.
                    for (int ta = 0; ta < TextAttribKeys.nLength; ta++) { TextAttribVals[TextAttribKeys[ta]] = trow.ReadTextValue(TextAttribKeys[ta]); }
                    for (int ta = 0; ta < NumAttribKeys.nLength; ta++) { NumAttribVals[NumAttribKeys[ta]] = trow.ReadNumValue(NumAttribKeys[ta]); }
                    for (int ta = 0; ta < KeyFigKeys.nLength; ta++) { KeyFigVals[KeyFigKeys[ta]] = trow.ReadKeyFigure(KeyFigKeys[ta]); }

                    try
                    {
                        // The dictionaries are passed by ref, so the callback may replace one
                        // outright. The write-back below reads from the variable, so it uses the
                        // replacement, and all later rows reuse that same replacement.
                        MyFunc(ref TextAttribVals, ref NumAttribVals, ref KeyFigVals);
                    }
                    catch (System.Exception eX)
                    {
                        throw new System.Exception("Failed to apply the dictionary-based Q-transformation function..." + '\n' + eX.Message);
                    }

                    // Write-back looks up every field name of the table. If the callback removed
                    // one of those keys, the indexer throws KeyNotFoundException, and the catch
                    // blocks wrap it. Values go into trow, which is then appended, so the result
                    // keeps the input's field layout.
                    for (int ta = 0; ta < TextAttribKeys.nLength; ta++) { trow.WriteTextValue(TextAttribKeys[ta], TextAttribVals[TextAttribKeys[ta]]); }
                    for (int ta = 0; ta < NumAttribKeys.nLength; ta++) { trow.WriteNumValue(NumAttribKeys[ta], NumAttribVals[NumAttribKeys[ta]]); }
                    for (int ta = 0; ta < KeyFigKeys.nLength; ta++) { trow.WriteKeyFigure(KeyFigKeys[ta], KeyFigVals[KeyFigKeys[ta]]); }
                    
                    tblRes = tblRes.AppendRow(trow);
                }

                return tblRes;
            }
            catch (System.Exception eX)
            {
                throw new System.Exception("Failed to transform table, because the dictionary-based input Q-transformation functions is broken..." + '\n' + eX.Message);
            }
            finally
            {
                ProtosHelp.ReleaseInstanceLock(Func_Body_Name);
            }
        }

        /// <summary>
        /// Transform table rows by using dictionaries- the transformation function HAVE additional optional parameters; the function is launched for EACH record/row; record/row is passed BY REF; Transformation function MUST HAVE 3 Input Dictionaries
        /// The function body directly modifies the dictionaries; NOTHING is returned as a return value of a function;  Better IntelliSense when Dictionaries are used 
        /// </summary>
        /// <param name="MyFunc"> User-defined transform function with the Prototype TransformRowFuncDic_OP It's function that takes 3 dictionaries AND (different) optional parameters as arguments and does not return anythng
        /// the function internally loops over the key/value pairs in the dictionaries and directly modifies them. All is passed by reference</param>
        /// <param name="OtherParameters">Optional Params used in the function.</param>
        /// <returns>Returns MatrixTable with the transformed records/rows</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal MatrixTable TransformRowsDicWithParams(TransformRowFuncDic_OP MyFunc, params Object[] OtherParameters)
        {
            string Func_Body_Name = System.Reflection.MethodBase.GetCurrentMethod().Name;
            ProtosHelp.AcquireInstanceLock(Func_Body_Name);

            try
            {
                MatrixTable tbl = this;
                if (tbl == null || tbl.IsEmpty)
                {
                    return new MatrixTable(); //instantiates empty matrixTable object
                }
                if (tbl.RowCount == 0)
                {
                    return new MatrixTable(tbl.tableFields); //returns matrixTable object with the same columns as input but without content (no rows)
                }

                MatrixTable tblRes = new MatrixTable(tbl.tableFields);

                TableRow trow;
                TextVector TextAttribKeys = tbl.tableFields.TextAttributes;
                TextVector NumAttribKeys = tbl.tableFields.NumAttributes;
                TextVector KeyFigKeys = tbl.tableFields.KeyFigures;

                Dictionary<string, string> TextAttribVals = new Dictionary<string, string>();
                Dictionary<string, int> NumAttribVals = new Dictionary<string, int>();
                Dictionary<string, double> KeyFigVals = new Dictionary<string, double>();

                for (int r = 0; r < tbl.RowCount; r++)
                {
                    trow = tbl.GetTableRow(r);

                    for (int ta = 0; ta < TextAttribKeys.nLength; ta++) { TextAttribVals[TextAttribKeys[ta]] = trow.ReadTextValue(TextAttribKeys[ta]); }
                    for (int ta = 0; ta < NumAttribKeys.nLength; ta++) { NumAttribVals[NumAttribKeys[ta]] = trow.ReadNumValue(NumAttribKeys[ta]); }
                    for (int ta = 0; ta < KeyFigKeys.nLength; ta++) { KeyFigVals[KeyFigKeys[ta]] = trow.ReadKeyFigure(KeyFigKeys[ta]); }

                    try
                    {
                        // OtherParameters is the same array on every row, so a change the callback
                        // makes to its elements is seen by every later row.
                        MyFunc(ref TextAttribVals, ref NumAttribVals, ref KeyFigVals, OtherParameters);
                    }
                    catch (System.Exception eX)
                    {
                        throw new System.Exception("Failed to Transform the row...NEW Try Here..." + '\n' + eX.Message);
                    }

                    // The write-back runs only over the table's field names. A key the callback
                    // removed makes the indexer throw, and a key it added is ignored.
                    for (int ta = 0; ta < TextAttribKeys.nLength; ta++) { trow.WriteTextValue(TextAttribKeys[ta], TextAttribVals[TextAttribKeys[ta]]); }
                    for (int ta = 0; ta < NumAttribKeys.nLength; ta++) { trow.WriteNumValue(NumAttribKeys[ta], NumAttribVals[NumAttribKeys[ta]]); }
                    for (int ta = 0; ta < KeyFigKeys.nLength; ta++) { trow.WriteKeyFigure(KeyFigKeys[ta], KeyFigVals[KeyFigKeys[ta]]); }

                    tblRes = tblRes.AppendRow(trow);
                }

                return tblRes;
            }
            catch (System.Exception eX)
            {
                throw new System.Exception("Failed to transform table, because the dictionary-based input Q-transformation functions is broken..." + '\n' + eX.Message);
            }
            finally
            {
                ProtosHelp.ReleaseInstanceLock(Func_Body_Name);
            }
        }

        
        /// <summary>
        /// Transform table rows by using dictionaries- the transformation function does NOT have additional optional parameters; the function is launched for EACH record/row; record/row is passed BY REF; Transformation function MUST HAVE 3 Input Dictionaries
        /// The function body directly modifies the dictionaries; NOTHING is returned as a return value of a function;  Better IntelliSense when Dictionaries are used 
        /// </summary>
        /// <param name="tbl">Input MatrixTable object</param>
        /// <param name="MyFunc">User-defined transform function with the Prototype TransformRowFuncDic It's function with difference that It takes 3 dictionaries as arguments and does NOT return ANYTHING (only modifies data in them)
        /// the function internally loops over the key/value pairs in the dictionaries and directly modifies them. All is passed by reference</param>
        /// <returns>Returns MatrixTable with the transformed records/rows</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MatrixTable TransformRowsDic(MatrixTable tbl, TransformRowFuncDic MyFunc)
        {
            return tbl.TransformRowsDicInternal(MyFunc);
        }

        /// <summary>
        /// Transform table rows by using dictionaries- the transformation function HAVE additional optional parameters; the function is launched for EACH record/row; record/row is passed BY REF; Transformation function MUST HAVE 3 Input Dictionaries
        /// The function body directly modifies the dictionaries; NOTHING is returned as a return value of a function;  Better IntelliSense when Dictionaries are used 
        /// </summary>
        /// <param name="tbl"> Input MatrixTable object</param>
        /// <param name="MyFunc"> User-defined transform function with the Prototype TransformRowFuncDic_OP It's function that takes 3 dictionaries AND (different) optional parameters as arguments and does not return anythng
        /// the function internally loops over the key/value pairs in the dictionaries and directly modifies them. All is passed by reference</param>
        /// <param name="OtherParameters">Optional Params used in the function.</param>
        /// <returns>Returns MatrixTable with the transformed records/rows</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MatrixTable TransformRowsDic(MatrixTable tbl, TransformRowFuncDic_OP MyFunc, params Object[] OtherParameters)
        {
            // Extra arguments after MyFunc are collected into OtherParameters and handed unchanged
            // to the callback on every row.
            return tbl.TransformRowsDicWithParams(MyFunc, OtherParameters);
        }

        /// <summary>
        /// Filter table rows by using dictionaries- the filter function does NOT have additional optional parameters; the function is launched for EACH record/row; record/row is passed BY REF; filter function MUST HAVE 3 Input Dictionaries
        /// AND returns Boolean (True to include or False to exclude the row in the output MatrixTable)
        /// </summary>
        /// <param name="MyFunc">User-defined function with the Prototype FilterRowFuncDic It's function with difference that 
        /// it takes EXACTLY 3 dictionaries as arguments which it MIGHT modify and it DOES RETURN BOOLEAN [T = to include / F = to exclude the row in output]
        /// </param>
        /// <param name="IfExclude">false: function declares which rows to include in the outcome; true-> it declares which rows to exlucde in the outcome</param>
        /// <returns>Returns filtered MatrixTable</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal MatrixTable FilterRowsDicInternal(FilterRowFuncDic MyFunc, bool IfExclude = false)
        {
            try
            {
                MatrixTable tbl = this;
                if (tbl == null || tbl.IsEmpty)
                {
                    return new MatrixTable(); //instantiates empty matrixTable object
                }
                if (tbl.RowCount == 0)
                {
                    return new MatrixTable(tbl.tableFields); //returns matrixTable object with the same columns as input but without content (no rows)
                }

                // The result starts with the input's fields and no rows. Only rows that pass the
                // rule below are appended, in input order.
                MatrixTable tblRes = new MatrixTable(tbl.tableFields);

                TableRow trow;
                TextVector TextAttribKeys = tbl.tableFields.TextAttributes;
                TextVector NumAttribKeys = tbl.tableFields.NumAttributes;
                TextVector KeyFigKeys = tbl.tableFields.KeyFigures;
                bool if_pass = false; //if True  - add the row!

                Dictionary<string, string> TextAttribVals = new Dictionary<string, string>();
                Dictionary<string, int> NumAttribVals = new Dictionary<string, int>();
                Dictionary<string, double> KeyFigVals = new Dictionary<string, double>();

                for (int r = 0; r < tbl.RowCount; r++)
                {
                    trow = tbl.GetTableRow(r);

                    // The three dictionaries are reused for every row. Each field key is
                    // overwritten from the current row before the callback runs, so for the
                    // table's own fields no value from the previous row reaches it. Keys the
                    // callback adds stay in the dictionaries for later rows but are never read
                    // back.
                    for (int ta = 0; ta < TextAttribKeys.nLength; ta++) { TextAttribVals[TextAttribKeys[ta]] = trow.ReadTextValue(TextAttribKeys[ta]); }
                    for (int ta = 0; ta < NumAttribKeys.nLength; ta++) { NumAttribVals[NumAttribKeys[ta]] = trow.ReadNumValue(NumAttribKeys[ta]); }
                    for (int ta = 0; ta < KeyFigKeys.nLength; ta++) { KeyFigVals[KeyFigKeys[ta]] = trow.ReadKeyFigure(KeyFigKeys[ta]); }

                    try
                    {
                        if_pass = MyFunc(ref TextAttribVals, ref NumAttribVals, ref KeyFigVals);
                    }
                    catch (System.Exception eX)
                    {
                        throw new System.Exception("Failed to filter the table row...NEW Try Here..." + '\n' + eX.Message);
                    }

                    // A row is kept when the callback result differs from IfExclude. With
                    // IfExclude false, true keeps the row; with IfExclude true, true drops it and
                    // false keeps it. Whatever the callback did to the dictionaries is not written
                    // back, so the appended row is trow exactly as read from the table.
                    if ((!IfExclude && if_pass == true) || (IfExclude && !(if_pass)))
                    {
                        tblRes = tblRes.AppendRow(trow);
                    }
                }

                return tblRes;
            }
            catch (System.Exception eX)
            {
                throw new System.Exception("Failed to fitler table by the function" + '\n' + eX.Message + "...check the error" );
            }
        }

        /// <summary>
        /// Filter table rows by using dictionaries- the filter function HAS additional optional parameters; the function is launched for EACH record/row; record/row is passed BY REF; filter function MUST HAVE 3 Input Dictionaries
        /// AND returns Boolean (True to include or False to exclude the row in the output MatrixTable)
        /// </summary>
        /// <param name="MyFunc">User-defined function with the Prototype FilterRowFuncDic_OP It's function with difference that 
        /// it takes EXACTLY 3 dictionaries as well as (different) optional parameters as arguments which it MIGHT modify and it DOES RETURN BOOLEAN [T = to include / F = to exclude the row in output]
        /// </param>
        /// <param name="IfExclude">false: function declares which rows to include in the outcome; true-> it declares which rows to exlucde in the outcome</param>
        /// <param name="OtherParameters">Optional Params used in the function.</param>
        /// <returns>Returns filtered MatrixTable</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal MatrixTable FilterRowsDicWithParams(FilterRowFuncDic_OP MyFunc, bool IfExclude = false, params Object[] OtherParameters)
        {
            try
            {
                MatrixTable tbl = this;
                if (tbl == null || tbl.IsEmpty)
                {
                    return new MatrixTable(); //instantiates empty matrixTable object
                }
                if (tbl.RowCount == 0)
                {
                    return new MatrixTable(tbl.tableFields); //returns matrixTable object with the same columns as input but without content (no rows)
                }

                MatrixTable tblRes = new MatrixTable(tbl.tableFields);

                TableRow trow;
                TextVector TextAttribKeys = tbl.tableFields.TextAttributes;
                TextVector NumAttribKeys = tbl.tableFields.NumAttributes;
                TextVector KeyFigKeys = tbl.tableFields.KeyFigures;
                bool if_pass = false; //if True - add the row!

                Dictionary<string, string> TextAttribVals = new Dictionary<string, string>();
                Dictionary<string, int> NumAttribVals = new Dictionary<string, int>();
                Dictionary<string, double> KeyFigVals = new Dictionary<string, double>();

                for (int r = 0; r < tbl.RowCount; r++)
                {
                    trow = tbl.GetTableRow(r);

                    for (int ta = 0; ta < TextAttribKeys.nLength; ta++) { TextAttribVals[TextAttribKeys[ta]] = trow.ReadTextValue(TextAttribKeys[ta]); }
                    for (int ta = 0; ta < NumAttribKeys.nLength; ta++) { NumAttribVals[NumAttribKeys[ta]] = trow.ReadNumValue(NumAttribKeys[ta]); }
                    for (int ta = 0; ta < KeyFigKeys.nLength; ta++) { KeyFigVals[KeyFigKeys[ta]] = trow.ReadKeyFigure(KeyFigKeys[ta]); }

                    try
                    {
                        if_pass = MyFunc(ref TextAttribVals, ref NumAttribVals, ref KeyFigVals, OtherParameters);
                    }
                    catch (System.Exception eX)
                    {
                        throw new System.Exception("Failed to filter the table row...NEW Try Here..." + '\n' + eX.Message);
                    }

                    // Same rule as the overload without parameters: the row is kept when if_pass
                    // differs from IfExclude. Dictionary edits made by the callback are discarded,
                    // and trow is appended unchanged.
                    if ((!IfExclude && if_pass == true) || (IfExclude && !(if_pass)))
                    {
                        tblRes = tblRes.AppendRow(trow);
                    }
                }

                return tblRes;
            }
            catch (System.Exception eX)
            {
                throw new System.Exception("Failed to fitler table by the function" + '\n' + eX.Message + "...check the error" );
            }
        }

        /// <summary>
        /// Filter table rows by using dictionaries- the filter function does NOT have additional optional parameters; the function is launched for EACH record/row; record/row is passed BY REF; filter function MUST HAVE 3 Input Dictionaries
        /// AND returns Boolean (True to include or False to exclude the row in the output MatrixTable)
        /// </summary>
        /// <param name="tbl">Input MatrixTable</param>
        /// <param name="MyFunc">User-defined function with the Prototype FilterRowFuncDic It's function with difference that 
        /// it takes EXACTLY 3 dictionaries as arguments which it MIGHT modify and it DOES RETURN BOOLEAN [T = to include / F = to exclude the row in output]
        /// </param>
        /// <param name="IfExclude">false: function declares which rows to include in the outcome; true-> it declares which rows to exlucde in the outcome</param>
        /// <returns>Returns filtered MatrixTable</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MatrixTable FilterRowsDic(MatrixTable tbl, FilterRowFuncDic MyFunc, bool IfExclude = false)
        {
            return tbl.FilterRowsDicInternal(MyFunc, IfExclude);
        }

        /// <summary>
        /// Filter table rows by using dictionaries- the filter function HAS additional optional parameters; the function is launched for EACH record/row; record/row is passed BY REF; filter function MUST HAVE 3 Input Dictionaries
        /// AND returns Boolean (True to include or False to exclude the row in the output MatrixTable)
        /// </summary>
        /// <param name="tbl"> Input MatrixTable</param>
        /// <param name="MyFunc">User-defined function with the Prototype FilterRowFuncDic_OP It's function with difference that 
        /// it takes EXACTLY 3 dictionaries as well as (different) optional parameters as arguments which it MIGHT modify and it DOES RETURN BOOLEAN [T = to include / F = to exclude the row in output]
        /// </param>
        /// <param name="IfExclude">false: function declares which rows to include in the outcome; true-> it declares which rows to exlucde in the outcome</param>
        /// <param name="OtherParameters">Optional Params used in the function.</param>
        /// <returns>Returns filtered MatrixTable</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MatrixTable FilterRowsDic(MatrixTable tbl, FilterRowFuncDic_OP MyFunc, bool IfExclude = false, params Object[] OtherParameters)
        {
            // OtherParameters comes after IfExclude. A caller who passes extra parameters by
            // position must give IfExclude first, or a leading bool among them is taken as
            // IfExclude.
            return tbl.FilterRowsDicWithParams(MyFunc, IfExclude, OtherParameters);
        }
        #endregion

        #endregion

        #region Val Based methods
        
        /// <summary>
        /// Combines as ROW-by-ROW the information from TextAttribMatrix etc. to a single Table
        /// </summary>
        /// <param name="TFields">Metadata of type TableFields; the function will check its compatibility with the input matrices! </param>
        /// <param name="TextAttributeVal"> Matrix of Text values to fill the Text Attribute fields of the output matrix (MUST BE FIELDSXROW ORDERED!)</param>
        /// <param name="NumAttributeVal">Matrix of naturals to fill the Num Attribute fields of the output matrix (MUST BE FIELDSXROW ORDERED!)</param>
        /// <param name="KeyFigureVal"> Matrix of doubles to fill the Key figure fields of the output matrix; MUST BE FIELDXROW ORDERED </param>
        /// <returns>Returns the combined MatrixTable</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static MatrixTable CombineMatrixRowsCore(TableFields TFields, TextMatrix TextAttributeVal, NumMatrix NumAttributeVal, KeyMatrix KeyFigureVal)
        {
            string Func_Body_Name = System.Reflection.MethodBase.GetCurrentMethod().Name;
            ProtosHelp.AcquireInstanceLock(Func_Body_Name);

            try
            {
                /// input check
                if (TFields.IsEmpty)
                {
                    throw new System.Exception("Cannot execute the function because Metadata is missing in the function input." + '\n' + "Provide metaData information to execute the function");
                }

                // In each group, the number of columns must equal the number of field names. All
                // three groups are checked before any row is built.
                if (TFields.TextAttributes.nLength != TextAttributeVal.nCols || TFields.NumAttributes.nLength != NumAttributeVal.nCols || TFields.KeyFigures.nLength != KeyFigureVal.nCols)
                {
                    throw new System.Exception("Matrix sizes do not correspond to definitions in TableFields" + '\n' + "Dimensions of the metadata MUST correspond to #_Fields in each input Matrix.");
                }

                //obtain number of rows in the output Matrix Table;
                List<int> RowCounter = new List<int>();
                if (!TextAttributeVal.IsEmpty)
                {
                    // nRows - 1 is the highest row index: a matrix with 4 rows contributes 3. Only
                    // non-empty matrices get a slot, and always in the order text, num, key.
                    RowCounter.Add(TextAttributeVal.nRows - 1);
                }
                if (!NumAttributeVal.IsEmpty)
                {
                    RowCounter.Add(NumAttributeVal.nRows - 1);
                }
                if (!KeyFigureVal.IsEmpty)
                {
                    RowCounter.Add(KeyFigureVal.nRows - 1);
                }

                //work
                TextMatrix TextAttribVal = new TextMatrix();
                NumMatrix IntAttribVal = new NumMatrix();
                KeyMatrix KeyFigVal = new KeyMatrix();

                bool finished = false;
                NumVector pos = new NumVector();
                // max bounds each slot of the counter pos by the highest row index of its matrix.
                // The loop runs until IncrementMDCounter sets finished.
                NumVector max = new NumVector(RowCounter.ToArray());
                while (!(finished))
                {
                    NumVector.IncrementMDCounter(ref pos, max, out finished);
                    // currentIndex moves on only past matrices that take part, so
                    // pos[currentIndex] always matches the slot RowCounter gave that matrix. The
                    // three blocks below must stay in the same order as the RowCounter additions
                    // above.
                    int currentIndex = 0;

                    // Each pass appends exactly one row to every non-empty accumulator, so the
                    // result matrices always keep equal row counts.
                    if (!TextAttributeVal.IsEmpty)
                    {
                        // A one-element NumVector selects just the single row pos[currentIndex].
                        TextMatrix TextTemp = TextMatrix.SelectRows(TextAttributeVal, new NumVector(new int[] { pos[currentIndex] }));
                        TextMatrix TextAConcMatr = TextMatrix.AppendMatrix(TextAttribVal, TextTemp, MatrixAlignment.nVertical);
                        TextAttribVal = new TextMatrix(TextAConcMatr.toArray);
                        currentIndex = currentIndex + 1;
                    }

                    if (!NumAttributeVal.IsEmpty)
                    {
                        NumMatrix IntAConcMatr = NumMatrix.AppendMatrix(IntAttribVal, NumMatrix.SelectRows(NumAttributeVal, new NumVector(new int[] { pos[currentIndex] })), MatrixAlignment.nVertical);
                        IntAttribVal = new NumMatrix(IntAConcMatr.toArray);
                        currentIndex = currentIndex + 1;
                    }

                    if (!KeyFigureVal.IsEmpty)
                    {
                        KeyMatrix KFConcMatr = KeyMatrix.AppendMatrix(KeyFigVal, KeyMatrix.SelectRows(KeyFigureVal, new NumVector(new int[] { pos[currentIndex] })), MatrixAlignment.nVertical);
                        KeyFigVal = new KeyMatrix(KFConcMatr.toArray);
                        currentIndex = currentIndex + 1;
                    }
                }

                // TFields describes the fields. The accumulated matrices supply the rows, all
                // three with the same row count.
                return new MatrixTable(TFields, TextAttribVal, IntAttribVal, KeyFigVal);
            }
            catch (System.Exception eX)
            {
                throw new System.Exception("Was not possible to combine matrix values, Matrix TextAttribVal has" + '\n' + eX.Message);
            }
            finally
            {
                ProtosHelp.ReleaseInstanceLock(Func_Body_Name);
            }
        }


        /// <summary>
        /// Combines as ROW-by-ROW the information from TextAttribMatrix etc. to a single MatrixTable
        /// </summary>
        /// <param name="TFields">Metadata of type TableFields; the function will check its compatibility with the input matrices! </param>
        /// <param name="TextAttributeVal"> Matrix of Text values to fill the Text Attribute fields of the output matrix (MUST BE FIELDSXROW ORDERED!)</param>
        /// <param name="NumAttributeVal">Matrix of naturals to fill the Num Attribute fields of the output matrix (MUST BE FIELDSXROW ORDERED!)</param>
        /// <param name="KeyFigVal"> Matrix of doubles to fill the Key figure fields of the output matrix; MUST BE FIELDXROW ORDERED </param>
        /// <returns>Returns the combined MatrixTable</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MatrixTable CombinateMatrixRows_A(TableFields TFields, TextMatrix TextAttributeVal, NumMatrix NumAttributeVal, KeyMatrix KeyFigVal)
        {
            // All work and the lock are in CombineMatrixRowsCore; this wrapper adds nothing.
            return MatrixTable.CombineMatrixRowsCore(TFields, TextAttributeVal, NumAttributeVal, KeyFigVal);
        }

        /// <summary>
        /// Combines as ROW-by-ROW the information from TextAttribMatrix etc. to a single Table
        /// This function is different from A in several sense: KeyFigures can be specified with indidividual ranges using Dictionary
        /// </summary>
        /// <param name="TFields">Metadata of type TableFields; the function will check its compatibility with the input matrices!  </param>
        /// <param name="TextAttributeVal"> Matrix of Text values to fill the Text Attribute fields of the output matrix</param>
        /// <param name="NumAttributeVal">Matrix of naturals to fill the Num Attribute fields of the output matrix</param>
        /// <param name="DefaultRangeForAllKeyFigures"> Default range for ALL keyfigures specified</param>
        /// <param name="RangeForSelectedKeywords">Dictionary with keys=KeyFigureNames; Ranges are applied to corresponding keys and DefaultRange otherwise</param>
        /// <param name="RandomSeed">Seed value; increased by the index of each key figure</param>
        /// <returns>Returns the combined MatrixTable</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static MatrixTable CombineKeyFigureRanges(TableFields TFields, TextMatrix TextAttributeVal, NumMatrix NumAttributeVal, KeyValueRange DefaultRangeForAllKeyFigures, Dictionary<string, KeyValueRange> RangeForSelectedKeywords, int RandomSeed)
        {
            /// work
            try
            {
                // Key figures are left out of this field list so the combination step checks
                // against the empty KeyMatrix passed with it. The full TFields is used again when
                // the final table is built.
                TableFields tFields = new TableFields(TFields.TextAttributes, TFields.NumAttributes, new TextVector(), TFields.metaData);
                MatrixTable tbl = MatrixTable.CombinateMatrixRows_A(tFields, TextAttributeVal, NumAttributeVal, new KeyMatrix());

                TextVector kfs = TFields.KeyFigures;
                // With no key figures, the attribute-only table is returned, built on tFields.
                if (kfs.IsEmpty) { return tbl; }

                // Every key figure column gets exactly as many values as the attribute combination
                // has rows.
                int tblRows = tbl.RowCount;
                KeyMatrix kmTmp = new KeyMatrix();
                KeyVector kTmp = new KeyVector();
                for (int kfi = 0; kfi < kfs.nLength; kfi++)
                {
                    // A null dictionary is allowed and means every key figure uses the default
                    // range. Entries whose key is not a key figure of TFields are never looked up.
                    if (RangeForSelectedKeywords != null && RangeForSelectedKeywords.ContainsKey(kfs[kfi]))
                    {
                        // Each key figure column gets its own seed, RandomSeed plus its index.
                        // With the default 100 and three key figures, the seeds are 100, 101 and
                        // 102.
                        kTmp = new KeyVector(tblRows, RandomSeed + kfi, RangeForSelectedKeywords[kfs[kfi]]);
                    }
                    else
                    {
                        kTmp = new KeyVector(tblRows, RandomSeed + kfi, DefaultRangeForAllKeyFigures);
                    }
                    // Columns are appended left to right in the order of TFields.KeyFigures, so
                    // column kfi belongs to kfs[kfi].
                    kmTmp = KeyMatrix.AppendMatrix(kmTmp, KeyVector.VectorToOneDimMatrix(kTmp, RowColDirection.ColByCol), MatrixAlignment.nHorizontal);
                }

                // Attribute data comes from the combined table, and the key figure columns from
                // kmTmp. TFields must list the key figures in the same order as kfs.
                return new MatrixTable(TFields, tbl.textData, tbl.numData, kmTmp);
            }
            catch (System.Exception eX)
            {
                throw new System.Exception("Was not possible to combine matrix values... " + '\n' + eX.Message);
            }
        }

        /// <summary>
        /// Combines as ROW-by-ROW the information from TextAttribMatrix etc. to a single Table
        /// This function is different from A in several sense: KeyFigures can be specified with indidividual ranges using Dictionary
        /// </summary>
        /// <param name="TFields">Metadata of type TableFields</param>
        /// <param name="TextAttributeVal"> Matrix of Text values to fill the Text Attribute fields of the output matrix (MUST BE FIELDSXROW ORDERED!)</param>
        /// <param name="NumAttributeVal">Matrix of naturals to fill the Num Attribute fields of the output matrix (MUST BE FIELDSXROW ORDERED!)</param>
        /// <param name="DefaultRangeForAllKeyFigures">Default range for ALL keyfigures specified</param>
        /// <param name="RangeForSelectedKeyfigures">Dictionary with keys=KeyFigureNames; Ranges are applied to corresponding keys and DefaultRange otherwise</param>
        /// <param name="RandomSeed">Seed value; increased by the index of each key figure</param>
        /// <returns>Returns the combined MatrixTable</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MatrixTable CombinateMatrixRows_B(TableFields TFields, TextMatrix TextAttributeVal, NumMatrix NumAttributeVal, KeyValueRange DefaultRangeForAllKeyFigures, Dictionary<string, KeyValueRange> RangeForSelectedKeyfigures = null, int RandomSeed = 100)
        {
            // The seed default of 100 and the null range dictionary are resolved here. The core
            // treats null as "default range for every key figure".
            return MatrixTable.CombineKeyFigureRanges(TFields, TextAttributeVal, NumAttributeVal, DefaultRangeForAllKeyFigures, RangeForSelectedKeyfigures, RandomSeed);
        }

        /// <summary>
        /// Combinates values for specific/default fields from dictionaries of text, num, keyFigures
        /// Unlike metadata specified in TableFields, these dictionaries may store groups of field names (e.g. "NumericDistr1w", "NumericDistr2w" and provide corresponding fieldValue vectors...)
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static MatrixTable CombinateFieldValuesCore(TableFields TFields, Dictionary<string, TextVector> TextAttribValues, Dictionary<string, NumVector> NumAttribValues, Dictionary<string, KeyVector> KeyFigValues, string DefaultTextVal, int DefaultNumVal, double DefaultKeyFigVal)
        {
            // This check sits outside the try, so its message reaches the caller without the
            // "Cannot combinate fields" prefix.
            if (TFields.IsEmpty)
            {
                throw new System.Exception("TableFields structure IS EMPTY.");
            }

            try
            {
                List<TextVector> TextAttribValList = new List<TextVector>();
                TextMatrix TextAttribs = new TextMatrix();
                int f;
                for (f = 0; f < TFields.TextAttributes.nLength; f++)
                {
                    // Values are taken in the order of TFields, not of the dictionary. Entries
                    // whose key is not a text attribute of TFields are ignored, and a field with
                    // no entry gets a vector built from DefaultTextVal. A null dictionary throws
                    // NullReferenceException here as soon as TFields has a text attribute, and the
                    // catch below wraps it.
                    if (TextAttribValues.ContainsKey(TFields.TextAttributes[f]))
                    {
                        TextAttribValList.Add(TextAttribValues[TFields.TextAttributes[f]]);
                    }
                    else
                    {
                        TextAttribValList.Add(new TextVector(DefaultTextVal));
                    }
                }
                // A group with no fields leaves its matrix empty, and the row combination step
                // then skips that matrix.
                if (TextAttribValList.Count > 0)
                {
                    TextAttribs = TextMatrix.GenerateMatrixByCombinations(TextAttribValList.ToArray());
                }

                List<NumVector> IntAttribValList = new List<NumVector>();
                NumMatrix IntAttribs = new NumMatrix();
                for (f = 0; f < TFields.NumAttributes.nLength; f++)
                {
                    // Same rule for num attributes: TFields order is used, a missing name gets a
                    // vector built from DefaultNumVal, and extra dictionary keys are ignored.
                    if (NumAttribValues.ContainsKey(TFields.NumAttributes[f]))
                    {
                        IntAttribValList.Add(NumAttribValues[TFields.NumAttributes[f]]);
                    }
                    else
                    {
                        IntAttribValList.Add(new NumVector(new int[] { DefaultNumVal }));
                    }
                }
                if (IntAttribValList.Count > 0)
                {
                    IntAttribs = NumMatrix.GenerateMatrixByCombinations(IntAttribValList.ToArray());
                }

                List<KeyVector> KeyFigValList = new List<KeyVector>();
                KeyMatrix KeyFigs = new KeyMatrix();

                for (f = 0; f < TFields.KeyFigures.nLength; f++)
                {
                    // Same rule for key figures: TFields order is used, a missing name gets a
                    // vector built from DefaultKeyFigVal, and extra dictionary keys are ignored.
                    if (KeyFigValues.ContainsKey(TFields.KeyFigures[f]))
                    {
                        KeyFigValList.Add(KeyFigValues[TFields.KeyFigures[f]]);
                    }
                    else
                    {
                        KeyFigValList.Add(new KeyVector(DefaultKeyFigVal));
                    }
                }
                if (KeyFigValList.Count > 0)
                {
                    KeyFigs = KeyMatrix.GenerateMatrixByCombinations(KeyFigValList.ToArray());
                }

                // The three matrices are built independently. CombinateMatrixRows_A then combines
                // them row-wise and checks each column count against TFields.
                return CombinateMatrixRows_A(TFields, TextAttribs, IntAttribs, KeyFigs);
            }
            catch (System.Exception eX)
            {
                throw new System.Exception("Cannot combinate fields together..." + '\n' + eX.Message + "Possibly, inconsistency in number of rows in input matrices" + '\n' + "Not implemented: automatics padding of vectors by specified default values");
            }
        }
        

        /// <summary>
        /// Combinates values for specific/default fields from dictionaries of text, num, keyfigures
        /// Unlike metadata specified in TableFields, these dictionaries may store groups of field names (e.g. "NumericDistr1w", "NumericDistr2w" and provide corresponding fieldValue vectors ...)
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MatrixTable CombinateFieldValues_A(TableFields TFields, Dictionary<string, TextVector> TextAttribValues, Dictionary<string, NumVector> NumAttribValues, Dictionary<string, KeyVector> KeyFigValues, string DefaultTextVal = "EMPTY", int DefaultNumVal = 0, double DefaultKeyFigVal = 0)
        {
            return CombinateFieldValuesCore(TFields, TextAttribValues, NumAttribValues, KeyFigValues, DefaultTextVal, DefaultNumVal, DefaultKeyFigVal);
        }
        #endregion
    }
}
