using System;
using System.Collections.Generic;

namespace SyleNor
{
    /// <summary>
    /// Members have no explicit numbers, so the first one is 0 and the default value; reordering
    /// changes any stored or cast value.
    /// </summary>
    public enum AggregateOption
    {
        nSum,
        nMin,
        nMax,
        nAvg
    }

    public enum DateRelation
    {
        DayOfWeek,
        DayOfMonth,
        DayOfQuarter,
        DayOfYear,
        Month,
        Quarter,
        Year
    }

    public enum DatePeriod
    {
        Day,
        Month,
        Quarter,
        HalfYear,
        Year,
        OnlyOnce
    }

    /// <summary>
    /// Undefined is last, so an unassigned FieldType reads as TextAttribute, not Undefined.
    /// </summary>
    public enum FieldType
    {
        TextAttribute,
        IntegerAttribute,
        DateAttribute,
        KeyFigure,
        Undefined
    }

    public enum ConditionFieldType
    {
        String,
        Number
    }

    public enum ConditionLogic
    {
        Include,
        Intersect,
        Exclude
    }

    /// <summary>
    /// Undefined is last, so an unassigned field reads as ValueList; new members belong before
    /// Undefined only if no integer values are kept.
    /// </summary>
    public enum ConditionCellType
    {
        ValueList,
        Range_OpenOpen,
        Range_OpenClosed,
        Range_ClosedOpen,
        Range_ClosedClosed,
        LargerThanOrEqual,
        LargerThan,
        SmallerThanOrEqual,
        SmallerThan,
        Undefined
    }

    public enum ComparisonOption
    {
        Equal,
        NotEqual,
        Larger,
        Smaller,
        LargerOrEqual,
        SmallerOrEqual
    }

    public enum MatrixAlignment
    {
        nHorizontal,
        nVertical
    }

    /// <summary>
    /// None is last, so an unset PeriodCondition reads as SameMonth, not None.
    /// </summary>
    public enum PeriodCondition
    {
        SameMonth,
        SameQuarter,
        SameHalfYear,
        SameYear,
        None
    }

    public enum RowColDirection
    {
        RowByRow,
        ColByCol,
        AllElements
    }

    public enum SearchLogic
    {
        Previous,
        Next,
        Nearest,
        Exact
    }

    public enum SortOrder
    {
        Ascending, Descending
    }

    /// <summary>
    /// How selected values are matched against the fields of a hierarchy. Category needs every
    /// key field among the input fields.
    /// </summary>
    public enum MatchMode
    {
        Category
    }

    /// <summary>
    /// The limits of a random key figure value.
    /// </summary>
    public class KeyValueRange
    {
        public double LowerLimit;
        public double UpperLimit;
    }

    /// <summary>
    /// The limits of a random integer value.
    /// </summary>
    public class NumValueRange
    {
        public int LowerLimit;
        public int UpperLimit;

        public static NumValueRange CreateRange(int LowerLimit, int UpperLimit)
        {
            NumValueRange range = new NumValueRange();
            range.LowerLimit = LowerLimit;
            range.UpperLimit = UpperLimit;
            return range;
        }
    }

    public delegate double AggregateVector(KeyVector V);

    /// <summary>
    /// With no extra arguments OtherParameters is an empty array; an explicit null passes through
    /// as null.
    /// </summary>
    public delegate double AggregateVector_OP(KeyVector V, params object[] OtherParameters);

    // Table transform functions
    public delegate MatrixTable TransformTableFunc_OP(MatrixTable InputTbl, params object[] OtherParameters);

    public delegate MatrixTable TransformTableFunc2_OP(MatrixTable InputTbl, TableFields OutputTblFields, params object[] OtherParameters);

    /// <summary>
    /// Nothing in the signature ties the lengths of OutputFieldNames and OutputFieldTypes together.
    /// </summary>
    public delegate MatrixTable GenericTableFunc_1(MatrixTable InputTbl, TextVector OutputFieldNames, FieldType[] OutputFieldTypes, MatrixTable[] Parameters);

    /// <summary>
    /// OutputParameters must be assigned before every normal return, even when nothing is produced.
    /// </summary>
    public delegate void GenericTableFunc_2(MatrixTable[] InputParameters, out MatrixTable[] OutputParameters);

    // Row transform functions

    public delegate bool FilterRowFuncDic(ref Dictionary<string, string> TextAttribDic,
                                          ref Dictionary<string, int> NumAttribDic,
                                          ref Dictionary<string, double> KeyFigDic);

    /// <summary>
    /// The dictionaries are passed by ref, so a callee that replaces one changes the caller's
    /// variable as well.
    /// </summary>
    public delegate bool FilterRowFuncDic_OP(ref Dictionary<string, string> TextAttribDic,
                                             ref Dictionary<string, int> NumAttribDic,
                                             ref Dictionary<string, double> KeyFigDic,
                                             params object[] OtherParameters);

    public delegate TableRow TransformRowFunc(TableRow InputRow);

    /// <summary>
    /// The callee may swap any of the three dictionaries for new instances; callers see the
    /// replacements.
    /// </summary>
    public delegate void TransformRowFuncDic(ref Dictionary<string, string> TextAttribDic,
                                             ref Dictionary<string, int> NumAttribDic,
                                             ref Dictionary<string, double> KeyFigDic);

    public delegate void TransformRowFuncDic_OP(ref Dictionary<string, string> TextAttribDic,
                                                ref Dictionary<string, int> NumAttribDic,
                                                ref Dictionary<string, double> KeyFigDic,
                                                params object[] OtherParameters);

    public delegate TableRow TransformRowFunc_OP(TableRow InputRow,
                                                 params object[] OtherParameters);


    // Matrix functions

    public delegate void TransformSubMatrixFunc_OP(NumMatrix MnumIn,               // numeric part of input matrix
                                                   KeyMatrix MkeyIn,               // key part of input matrix
                                                   out NumMatrix MnumOut,          // numeric part of output matrix
                                                   out KeyMatrix MkeyOut,          // key part of output matrix
                                                   params object[] OtherParameters); // other parameters

    /// <summary>
    /// parameters is empty, not null, when the caller passes only M.
    /// </summary>
    public delegate KeyMatrix GenericMatrixFunc(KeyMatrix M,
                                                params KeyMatrix[] parameters);

    // Key figure functions

    public delegate double SimpleKeyFigureFunc_1(KeyVector KeyFigValues,
                                                 MatrixTable[] Parameters);

    public delegate double SimpleKeyFigureFunc_2(Dictionary<string, double> KeyFigValue);

    // Comparison/mapping delegates

    public delegate int CompareValues<T>(T x, T y);

    // Scalar-valued functions

    // The required function for an array (of scalars) mapping function
    public delegate T SingleScalarArgumentFunc<T>(T x);

    // The function used for general purpose calculation involving scalars with additional parameter(s)
    public delegate T SingleScalarArgumentFunc_OP<T>(T x, params object[] OtherParameters);

    // The required function for an array (of scalars) mapping function with 2 arguments
    public delegate T TwoScalarArgumentFunc<T>(T x1, T x2);

    // The function used for general purpose calculation involving scalars with additional parameter(s)
    public delegate T TwoScalarArgumentFunc_OP<T>(T x1, T x2, params object[] OtherParameters);

    // The required function for an array (of scalars) aggregation function
    public delegate T OperationOnScalar<T>(T x);

    // The function used for general purpose calculation involving scalars with additional parameter(s)
    public delegate T OperationOnScalar_OP<T>(T x, params object[] OtherParameters);

    // Generic delegates

    public delegate TResult SingleArgMathOperation<TResult, TInput>(TInput arg);

    // Key figure-related type definition
    public delegate double TransformKeyFigure(double FieldValue);

    // A few type definitions for delegates transforming a field value to a new (valid) value

    public delegate int TransformNumericAttribute(int FieldValue);

    public delegate string TransformTextAttribute(string FieldValue);
}
