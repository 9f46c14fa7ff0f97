/*
 * Integer matrices built on Matrix<int>: creation, arithmetic, aggregation, element search, row
 * grouping, multi-key row sorting and conversion to text. Shape-changing work such as transposing,
 * selecting, concatenating and flattening goes through the generic Matrix<int> statics, and the
 * array each returns (toArray) is wrapped in a new NumMatrix. Most instance methods forward to a
 * static overload with this as the first argument, so the logic lives in the statics. Most
 * operations throw a plain Exception on a null or empty input, while the list-of-vectors
 * constructor, UniqueRows, SortRows and ToTextMatrix return empty results instead. Several
 * routines report row positions as NumVector values and use -1 to mean "no row".
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SyleNor
{
    public partial class NumMatrix : Matrix<int>
    {
        #region constructor

        public NumMatrix()
            : base()
        { }

        public NumMatrix(int nRows)
            : base(nRows, nRows)
        {
            // Only the diagonal is written, so every other entry keeps the value the base
            // constructor gave it.
            for (int i = 0; i < nRows; i++)
                data[i, i] = 1;
        }

        public NumMatrix(int nRows, int nCols)
            : base(nRows, nCols)
        { }

        internal NumMatrix(NumMatrix M)
            : base(M)
        { }

        internal NumMatrix(int[,] arr)
            : base(arr)
        { }

        /// <summary>
        /// Fills the matrix row by row from Elements, which must hold nRows * nCols values.
        /// </summary>
        internal NumMatrix(int nRows, int nCols, params int[] Elements)
            : this(Matrix<int>.FromFlatArray(Elements, nRows, nCols, true).toArray)
        { }

        #endregion

        #region creation

        /// <summary>
        /// Values run across each row in order, so entry (i, j) gets offset i * nCols + j. Example:
        /// 2 by 3, StartValue 5, Interval 2 gives 5 7 9 / 11 13 15.
        /// </summary>
        internal NumMatrix(int nRows, int nCols, int StartValue, int Interval)
            : base(nRows, nCols)
        {
            for (int i = 0; i < nRows; i++)
                for (int j = 0; j < nCols; j++)
                    data[i, j] = StartValue + Interval * (i * nCols + j);
        }

        internal NumMatrix(int nRows, int nCols, int nRandomSeed, int minValue, int maxValue)
            : base(nRows, nCols)
        {
            // A fixed seed makes the same sequence on every run. Random.Next excludes maxValue and
            // throws if minValue is greater than maxValue.
            Random rnd = new Random(nRandomSeed);
            for (int i = 0; i < nRows; i++)
                for (int j = 0; j < nCols; j++)
                    data[i, j] = rnd.Next(minValue, maxValue);
        }

        internal NumMatrix(List<NumVector> VectorList, RowColDirection option)
        {
            // A null or empty list gives a 0 by 0 matrix rather than an exception. Any other list
            // is handed to the params constructor below.
            if (VectorList == null || VectorList.Count == 0)
            {
                data = new int[0, 0];
                return;
            }

            data = new NumMatrix(option, VectorList.ToArray()).data;
        }

        internal NumMatrix(RowColDirection option, params NumVector[] VectorArr)
        {
            // The generic Matrix<int> constructor uses option to lay the vectors out, and only its
            // backing array is kept.
            data = (new Matrix<int>(option, VectorArr)).toArray;
        }

        public static NumMatrix CreateEmptyMatrix()
        {
            return new NumMatrix();
        }

        public static NumMatrix CreateIdentityMatrix(int nRows)
        {
            return new NumMatrix(nRows);
        }

        public static NumMatrix CreateConstantMatrix(int nRows, int nCols, int ConstValue = 0)
        {
            // Only negative sizes are rejected. A zero row or column count passes and leaves
            // nothing to fill.
            if (nRows < 0 || nCols < 0)
                throw new Exception("Dimensions can not be negative!");

            NumMatrix Mat = new NumMatrix(nRows, nCols);
            for (int i = 0; i < nRows; i++)
                for (int j = 0; j < nCols; j++)
                    Mat[i, j] = ConstValue;

            return Mat;
        }

        public static NumMatrix CloneMatrix(NumMatrix M)
        {
            return new NumMatrix(M);
        }

        public static NumMatrix CreateSequentielMatrix(int nRows, int nCols, int StartValue, int Interval)
        {
            return new NumMatrix(nRows, nCols, StartValue, Interval);
        }

        public static NumMatrix CreateRandomMatrix(int nRows, int nCols, int nRandSeed, int minVal, int maxVal)
        {
            return new NumMatrix(nRows, nCols, nRandSeed, minVal, maxVal);
        }

        public static NumMatrix CreateMatrixWithElements(int nRows, int nCols, params int[] Elements)
        {
            return new NumMatrix(nRows, nCols, Elements);
        }

        public static NumMatrix VectorsToMatrix(RowColDirection RowColOpt, params NumVector[] VectorArr)
        {
            return new NumMatrix(RowColOpt, VectorArr);
        }
        #endregion

        #region aggregation

        /// <summary>
        /// The direction names the way the sum walks, not the shape of the result. Example: for
        /// [[1,2],[3,4]], RowByRow gives the 1 by 2 row [4,6], ColByCol gives the 2 by 1 column
        /// [3;7] and AllElements gives [10].
        /// </summary>
        public NumMatrix SumOfElements(RowColDirection rcd)
        {
            int nRows, nCols;
            GetDimensions(out nRows, out nCols);

            int val;
            NumMatrix M1;
            switch (rcd)
            {
                case RowColDirection.RowByRow:
                    // Walks down each column, adding one entry from each row, and stores that
                    // column's sum in a single result row.
                    M1 = new NumMatrix(1, nCols);
                    for (int i = 0; i < nCols; i++)
                    {
                        val = 0;
                        for (int j = 0; j < nRows; j++)
                            val += this[j, i];
                        M1[0, i] = val;
                    }
                    return M1;

                case RowColDirection.ColByCol:
                    // Walks across each row and stores that row's sum in a single result column.
                    M1 = new NumMatrix(nRows, 1);
                    for (int i = 0; i < nRows; i++)
                    {
                        val = 0;
                        for (int j = 0; j < nCols; j++)
                            val += this[i, j];
                        M1[i, 0] = val;
                    }
                    return M1;

                case RowColDirection.AllElements:
                    M1 = new NumMatrix(1, 1);
                    val = 0;
                    for (int i = 0; i < nRows; i++)
                        for (int j = 0; j < nCols; j++)
                            val += this[i, j];
                    M1[0, 0] = val;
                    return M1;

                default:
                    throw new Exception("invalid RowColClass!");
            }
        }
        /// <summary>
        /// The total is computed in int by SumOfElements and widened to double only on return.
        /// </summary>
        public double Sum()
        {
            return SumOfElements(RowColDirection.AllElements)[0, 0];
        }
        #endregion

        #region outputToString

        internal static string FormatArray(int[,] a)
        {
            // Every number is right-aligned in 12 characters. An int is at most 11 characters long
            // (-2147483648), so neighbouring numbers always have at least one space between them.
            int MinCharsPerNum = 12;
            string term_separator = "\r\n";
            // A 0 by n array gives an empty string, because the row loop never runs.
            if (a == null)
                return "empty vector!";

            // GetUpperBound is the last index of an array that starts at 0, so adding 1 gives the
            // length of that dimension.
            int nRows = a.GetUpperBound(0) + 1;
            int nCols = a.GetUpperBound(1) + 1;
            string res = "";
            for (int i = 0; i < nRows; i++)
            {
                for (int j = 0; j < nCols; j++)
                {
                    string num_str = a[i, j].ToString("G").PadLeft(MinCharsPerNum, ' ');
                    res = res + num_str;
                }
                res = res + term_separator;
            }
            return res;
        }
        internal static string FormatMatrix(NumMatrix a)
        {
            return FormatArray(a.data);
        }
        public override string ToString()
        {
            return FormatArray(data);
        }
        #endregion

        #region conversion

        public NumMatrix Clone()
        {
            return new NumMatrix(data);
        }

        public static NumMatrix ArrayToMatrix(int[,] arr)
        {
            // The generic routine builds the matrix, and its array is rewrapped so the result has
            // the NumMatrix type and its members.
            var Mat = Matrix<int>.FromArray(arr);
            return new NumMatrix(Mat.toArray);
        }

        public static NumMatrix OneDimArrayToMatrix(int[] arr, int RowCount, int ColumnCount,
            bool ReadElementsRowByRow = true)
        {
            // ReadElementsRowByRow tells the generic routine whether the flat array fills rows
            // first or columns first.
            var Mat = Matrix<int>.FromFlatArray(arr, RowCount, ColumnCount, ReadElementsRowByRow);
            return new NumMatrix(Mat.toArray);
        }

        public static NumMatrix Transpose(NumMatrix M)
        {
            var MatT = Matrix<int>.Transpose(M);
            return new NumMatrix(MatT.toArray);
        }
        public NumMatrix Transpose()
        {
            return Transpose(this);
        }

        public static NumVector MatrixToVector(NumMatrix M, RowColDirection RCopt)
        {
            var V = Matrix<int>.AsLineVector(M, RCopt);
            return new NumVector(V.toArray);
        }
        public NumVector ToVector(RowColDirection RCopt)
        {
            return MatrixToVector(this, RCopt);
        }

        public static NumVector OneDimMatrixToVector(NumMatrix M)
        {
            var V = Matrix<int>.AsVector(M);
            return new NumVector(V.toArray);
        }

        public static NumVector ToVector(NumMatrix M, MatrixAlignment rc, int ind)
        {
            var V = Matrix<int>.GetVector(M, rc, ind);
            return new NumVector(V.toArray);
        }

        public static NumVector RowToVector(NumMatrix M, int ind)
        {
            // Checks here give clearer messages than the generic GetVector: a valid index is from
            // 0 to nRows - 1.
            if (M == null || M.IsEmpty)
                throw new Exception("invalid input matrix!");
            if (ind < 0)
                throw new Exception("invalid index!");
            if (ind >= M.nRows)
                throw new Exception("index larger than number of rows!");
            return ToVector(M, MatrixAlignment.nHorizontal, ind);
        }
        public NumVector RowToVector(int ind)
        {
            return RowToVector(this, ind);
        }

        public static NumVector ColumnToVector(NumMatrix M, int ind)
        {
            // Same checks as RowToVector, but a valid index is from 0 to nCols - 1.
            if (M == null || M.IsEmpty)
                throw new Exception("invalid input matrix!");
            if (ind < 0)
                throw new Exception("invalid index!");
            if (ind >= M.nCols)
                throw new Exception("index larger than number of columns!");

            return ToVector(M, MatrixAlignment.nVertical, ind);
        }
        public NumVector ColumnToVector(int ind)
        {
            return ColumnToVector(this, ind);
        }

        #endregion

        #region partition
        
        //selects specific rows & columns
        public static NumMatrix MatrixPartition(NumMatrix M, NumVector iVrows, NumVector iVcols)
        {
            var subM = Matrix<int>.Submatrix(M, iVrows, iVcols);
            return new NumMatrix(subM.toArray);
        }
        
        //selects specific rows
        public static NumMatrix SelectRows(NumMatrix M, NumVector iVrows)
        {
            var subM = Matrix<int>.SelectRows(M, iVrows);
            return new NumMatrix(subM.toArray);
        }
        /// <summary>
        /// The body matches SelectRows. The Obsolete attribute makes every call produce a compiler
        /// warning.
        /// </summary>
        [Obsolete]
        public static NumMatrix RowPartition(NumMatrix M, NumVector iVrows)
        {
            var subM = Matrix<int>.SelectRows(M, iVrows);
            return new NumMatrix(subM.toArray);
        }
        public NumMatrix SelectRows(NumVector iVrows)
        {
            return SelectRows(this, iVrows);
        }

        //selects specific columns
        public static NumMatrix SelectColumns(NumMatrix M, NumVector iVcols)
        {
            var subM = Matrix<int>.SelectColumns(M, iVcols);
            return new NumMatrix(subM.toArray);
        }
        /// <summary>
        /// The body matches SelectColumns. The Obsolete attribute makes every call produce a
        /// compiler warning.
        /// </summary>
        [Obsolete]
        public static NumMatrix ColumnPartition(NumMatrix M, NumVector iVcols)
        {
            var subM = Matrix<int>.SelectColumns(M, iVcols);
            return new NumMatrix(subM.toArray);
        }
        public NumMatrix SelectColumns(NumVector iVcols)
        {
            return SelectColumns(this, iVcols);
        }

        //assign to partition
        public static NumMatrix AssignMatrixToPartition(NumMatrix M1, NumVector RowInd, NumVector ColInd, NumMatrix M2)
        {
            // Writes M2 into the cells that RowInd and ColInd select in M1; the NumMatrix returned
            // is built from the generic result.
            var M = Matrix<int>.SetSubmatrix(M1, RowInd, ColInd, M2);
            return new NumMatrix(M.toArray);
        }
        public static NumMatrix AssignScalarToPartition(NumMatrix M1, NumVector RowInd, NumVector ColInd, int x)
        {
            var M = Matrix<int>.FillSubmatrix(M1, RowInd, ColInd, x);
            return new NumMatrix(M.toArray);
        }
        #endregion

        #region math.routines

        #region matrix.math

        public static NumMatrix MultiplyElementWise(NumMatrix M1, NumMatrix M2)
        {
            int nRows;
            int nCols;
            NumMatrix M;
            // Both operands must be non-empty and have exactly the same shape. No broadcasting
            // takes place.
            if (M1 == null || M1.IsEmpty || M2 == null || M2.IsEmpty)
                throw new Exception("empty matrix!");
            if (M1.nRows != M2.nRows || M1.nCols != M2.nCols)
                throw new Exception("matrices have to be of same dimensions!");

            nRows = M1.nRows;
            nCols = M1.nCols;
            M = new NumMatrix(nRows, nCols);

            // A product cell by cell, not a matrix product: [[1,2]] and [[3,4]] give [[3,8]].
            for (int i = 0; i < nRows; i++)
                for (int j = 0; j < nCols; j++)
                    M[i, j] = M1[i, j] * M2[i, j];
            return M;
        }

        public static NumMatrix AddMatrices(NumMatrix M1, NumMatrix M2)
        {
            int nRows;
            int nCols;
            NumMatrix M;
            if (M1 == null || M1.IsEmpty || M2 == null || M2.IsEmpty)
                throw new Exception("empty matrix!");
            if (M1.nRows != M2.nRows || M1.nCols != M2.nCols)
                throw new Exception("matrices have to be of same dimensions!");

            nRows = M1.nRows;
            nCols = M1.nCols;
            M = new NumMatrix(nRows, nCols);

            // The result is a new matrix, and neither operand is written to.
            for (int i = 0; i < nRows; i++)
                for (int j = 0; j < nCols; j++)
                    M[i, j] = M1[i, j] + M2[i, j];
            return M;
        }

        public static NumMatrix operator +(NumMatrix M1, NumMatrix M2)
        {
            return AddMatrices(M1, M2);
        }

        public static NumMatrix AddScalarToMatrix(NumMatrix M, int x)
        {
            int nRows;
            int nCols;
            NumMatrix M1;

            if (M == null || M.IsEmpty)
                throw new Exception("empty matrix!");

            nRows = M.nRows;
            nCols = M.nCols;
            // Adds x to every entry. A zero-size result is impossible here, because empty input
            // throws above.
            M1 = new NumMatrix(nRows, nCols);

            for (int i = 0; i < nRows; i++)
                for (int j = 0; j < nCols; j++)
                    M1[i, j] = M[i, j] + x;

            return M1;
        }
        public NumMatrix AddScalar(int x)
        {
            return AddScalarToMatrix(this, x);
        }

        public static NumMatrix operator +(NumMatrix M, int x)
        {
            return AddScalarToMatrix(M, x);
        }

        public static NumMatrix MultiplyMatrixWithScalar(NumMatrix M, int x)
        {
            int nRows;
            int nCols;
            NumMatrix M1;

            if (M == null || M.IsEmpty)
                throw new Exception("empty matrix!");

            nRows = M.nRows;
            nCols = M.nCols;
            M1 = new NumMatrix(nRows, nCols);

            // Scales every entry by x into a new matrix, leaving M unchanged.
            for (int i = 0; i < nRows; i++)
                for (int j = 0; j < nCols; j++)
                    M1[i, j] = M[i, j] * x;

            return M1;
        }

        public static NumMatrix operator *(NumMatrix M, int x)
        {
            return MultiplyMatrixWithScalar(M, x);
        }

        public static NumMatrix MultiplyMatrices(NumMatrix M1, NumMatrix M2)
        {
            NumMatrix M;
            int val;

            if (M1 == null || M1.IsEmpty || M2 == null || M2.IsEmpty)
                throw new Exception("empty matrix!");
            // Inner dimensions must agree. Example: a 2 by 3 times a 3 by 4 gives a 2 by 4 result.
            if (M1.nCols != M2.nRows)
                throw new Exception("number of columns of first matrix have to be equal to the number of rows of the second!");

            M = new NumMatrix(M1.nRows, M2.nCols);

            for (int i = 0; i < M1.nRows; i++)
                for (int j = 0; j < M2.nCols; j++)
                {
                    val = 0;
                    // Entry (i, j) is the dot product of row i of M1 with column j of M2, summed
                    // in int.
                    for (int k = 0; k < M1.nCols; k++)
                        val += M1[i, k] * M2[k, j];
                    M[i, j] = val;
                }

            return M;
        }

        public static NumMatrix operator *(NumMatrix M1, NumMatrix M2)
        {
            return MultiplyMatrices(M1, M2);
        }

        public static NumMatrix MultiplyWithVector(NumMatrix M, NumVector V, RowColDirection MultiplyOption)
        {
            NumMatrix M1;

            if (M == null || M.IsEmpty)
                throw new Exception("empty matrix!");
            if (V == null || V.IsEmpty)
                throw new Exception("empty vector!");

            M1 = new NumMatrix(M.nRows, M.nCols);

            int i;
            int j;
            // RowByRow scales row i by V[i] and needs V's length to equal nRows; ColByCol scales
            // column j by V[j] and needs it to equal nCols. Example: [[1,2],[3,4]] with V {10,100}
            // gives [[10,20],[300,400]] RowByRow and [[10,200],[30,400]] ColByCol.
            switch (MultiplyOption)
            {
                case RowColDirection.RowByRow:
                    if (M.nRows != V.nLength)
                        throw new Exception("number of rows of the matrix is not equal to the number of elements of the vector!");
                    for (i = 0; i < M.nRows; i++)
                        for (j = 0; j < M.nCols; j++)
                            M1[i, j] = M[i, j] * V[i];
                    break;
                case RowColDirection.ColByCol:
                    if (M.nCols != V.nLength)
                        throw new Exception("number of columns of the matrix is not equal to the number of elements of the vector!");
                    for (i = 0; i < M.nRows; i++)
                        for (j = 0; j < M.nCols; j++)
                            M1[i, j] = M[i, j] * V[j];
                    break;
                default:
                    throw new Exception("invalid RowColClass!");
            }

            return M1;
        }

        public static double Determinant(NumMatrix M)
        {
            int n;
            int k, i, j;
            double[,] MatDet;
            double a, result = 1;

            if (M == null || M.IsEmpty)
                throw new Exception("empty matrix!");
            n = M.nRows;
            if (n != M.nCols)
                throw new Exception("no square matrix!");

            // The values are copied to double so that the divisions during elimination keep their
            // fractions, and M is never changed.
            MatDet = new double[n, n];
            for (i = 0; i < n; i++)
                for (j = 0; j < n; j++)
                    MatDet[i, j] = M[i, j];
            // From here on, n is the last index, not the size, which is why the loops below use <=
            // n.
            n--;

            for (k = 0; k <= n; k++)
            {
                // A zero pivot makes the code look along row k for a column with a nonzero entry
                // to bring into position k.
                if (MatDet[k, k] == 0)
                {
                    for (i = k; i < n; i++)
                    {
                        if (MatDet[k, i] != 0)
                            break;
                    }
                    // When a nonzero column is found, it is swapped with column k for rows k
                    // through n. If none is found, the determinant is returned as 0.
                    if (MatDet[k, i] != 0)
                        for (j = k; j <= n; j++)
                        {
                            a = MatDet[j, i];
                            MatDet[j, i] = MatDet[j, k];
                            MatDet[j, k] = a;
                        }
                    else
                        return 0;
                    // Each column swap reverses the sign of the determinant, so the running result
                    // is negated.
                    result = -result;
                }
                a = MatDet[k, k];
                // The determinant is the product of the pivots, including any sign changes from
                // swaps.
                result = result * a;

                // Row k is used to clear column k from every later row, leaving an
                // upper-triangular matrix. Example: [[2,1],[4,3]] has pivot 2, and entry (1,1)
                // becomes 3 - 4 * (1 / 2) = 1. The second pivot is therefore 1, and the result is
                // 2.
                if (k < n)
                {
                    int l = k + 1;
                    for (i = l; i <= n; i++)
                        for (j = l; j <= n; j++)
                            MatDet[i, j] = MatDet[i, j] - MatDet[i, k] * (MatDet[k, j] / a);
                }
            }
            return result;
        }
        public double Determinant()
        {
            return Determinant(this);
        }

        public static NumMatrix AppendMatrix(NumMatrix M1, NumMatrix M2, MatrixAlignment malign)
        {
            // malign decides whether M2 goes to the side of M1 or below it, as the generic
            // Concatenate handles it.
            return new NumMatrix(Matrix<int>.Concatenate(M1, M2, malign).toArray);
        }
        public NumMatrix AppendMatrix(NumMatrix M2, MatrixAlignment malign)
        {
            return AppendMatrix(this, M2, malign);
        }
        #endregion

        #region matrix.aggregation

        public static NumMatrix AggregateMatrix(NumMatrix M, RowColDirection RowColDir, AggregateOption AggrOpt)
        {
            int i;
            NumMatrix M1;
            int[] val;

            if (M == null || M.IsEmpty)
                throw new Exception("empty matrix!");

            // The orientation is the opposite of SumOfElements: here RowByRow gives one value per
            // row in an nRows by 1 column, and ColByCol gives a 1 by nCols row. Example:
            // [[1,2],[3,4]] with nSum gives [3;7] RowByRow and [4,6] ColByCol.
            switch (RowColDir)
            {
                case RowColDirection.RowByRow:
                    M1 = new NumMatrix(M.nRows, 1);
                    for (i = 0; i < M.nRows; i++)
                    {
                        val = ToVector(M, MatrixAlignment.nHorizontal, i).toArray;
                        switch (AggrOpt)
                        {
                            case AggregateOption.nSum:
                                // LINQ Sum on int values runs in checked arithmetic and throws
                                // OverflowException if the total leaves the int range.
                                M1[i, 0] = val.Sum();
                                break;
                            case AggregateOption.nMin:
                                M1[i, 0] = val.Min();
                                break;
                            case AggregateOption.nMax:
                                M1[i, 0] = val.Max();
                                break;
                            case AggregateOption.nAvg:
                                // The cast truncates toward zero, so an average of 2.5 is stored
                                // as 2 and one of -2.5 as -2.
                                M1[i, 0] = (int)val.Average();
                                break;
                            default:
                                throw new Exception("invalid aggregation option!");
                        }
                    }
                    return M1;

                case RowColDirection.ColByCol:
                    M1 = new NumMatrix(1, M.nCols);
                    for (i = 0; i < M.nCols; i++)
                    {
                        val = ToVector(M, MatrixAlignment.nVertical, i).toArray;
                        switch (AggrOpt)
                        {
                            case AggregateOption.nSum:
                                M1[0, i] = val.Sum();
                                break;
                            case AggregateOption.nMin:
                                M1[0, i] = val.Min();
                                break;
                            case AggregateOption.nMax:
                                M1[0, i] = val.Max();
                                break;
                            case AggregateOption.nAvg:
                                M1[0, i] = (int)val.Average();
                                break;
                            default:
                                throw new Exception("invalid aggregation option!");
                        }
                    }
                    return M1;

                case RowColDirection.AllElements:
                    M1 = new NumMatrix(1, 1);
                    // All elements are flattened into one vector, so nMin and nMax see every
                    // entry.
                    val = MatrixToVector(M, RowColDirection.RowByRow).toArray;
                    switch (AggrOpt)
                    {
                        case AggregateOption.nSum:
                            M1[0, 0] = val.Sum();
                            return M1;
                        case AggregateOption.nMin:
                            M1[0, 0] = val.Min();
                            return M1;
                        case AggregateOption.nMax:
                            M1[0, 0] = val.Max();
                            return M1;
                        case AggregateOption.nAvg:
                            M1[0, 0] = (int)val.Average();
                            return M1;
                        default:
                            throw new Exception("invalid aggregation option!");
                    }

                default:
                    throw new Exception("invalid RowColClass!");
            }
        }
        #endregion

        #region conditional.math
        
        /// <summary>
        /// Maps every int entry through opr into a generic Matrix of another element type, for
        /// example a bool mask or a double matrix. Empty input throws an Exception with no message.
        /// </summary>
        internal static Matrix<Telement> ApplyToElements<Telement>(NumMatrix M1, SingleArgMathOperation<Telement, int> opr)
        {
            if (M1 == null || M1.IsEmpty)
                throw new Exception();

            Matrix<Telement> M = new Matrix<Telement>(M1.nRows, M1.nCols);
            for (int i = 0; i < M1.nRows; i++)
                for (int j = 0; j < M1.nCols; j++)
                    M[i, j] = opr(M1[i, j]);
            return M;
        }

        internal static NumMatrix AbsoluteOfElements(NumMatrix M1)
        {
            // Math.Abs on int throws OverflowException for int.MinValue, which has no positive
            // counterpart in int.
            return new NumMatrix((ApplyToElements<int>(M1, Math.Abs)).toArray);
        }
        internal static NumMatrix SignOfElements(NumMatrix M1)
        {
            // Each entry becomes -1, 0 or 1.
            return new NumMatrix((ApplyToElements<int>(M1, Math.Sign)).toArray);
        }

        public static NumMatrix OperationOnElements(NumMatrix M, OperationOnScalar<int> MathOpr)
        {
            NumMatrix M1;

            if (M == null || M.IsEmpty)
                throw new Exception("empty matrix!");

            // Works like ApplyToElements, but it keeps the int type, returns a NumMatrix and gives
            // a message for empty input.
            M1 = new NumMatrix(M.nRows, M.nCols);
            for (int i = 0; i < M.nRows; i++)
                for (int j = 0; j < M.nCols; j++)
                    M1[i, j] = MathOpr(M[i, j]);

            return M1;
        }
        #endregion

        #region conditional
        public static void FindElements(NumMatrix M, ComparisonOption comp, int SearchValue,
            out NumVector RowInd, out NumVector ColInd, out bool IfFound)
        {
            if (M == null || M.IsEmpty)
                throw new Exception("error in input argument!");

            IfFound = false;

            // r and c are filled in step, so the k-th match sits at (r[k], c[k]). Matches are
            // listed in row-major order.
            var r = new List<int>();
            var c = new List<int>();

            switch (comp)
            {
                case ComparisonOption.Equal:
                    for (int i = 0; i < M.nRows; i++)
                        for (int j = 0; j < M.nCols; j++)
                            if (M[i, j] == SearchValue)
                            {
                                r.Add(i);
                                c.Add(j);
                            }
                    break;

                case ComparisonOption.NotEqual:
                    for (int i = 0; i < M.nRows; i++)
                        for (int j = 0; j < M.nCols; j++)
                            if (M[i, j] != SearchValue)
                            {
                                r.Add(i);
                                c.Add(j);
                            }
                    break;

                case ComparisonOption.Larger:
                    for (int i = 0; i < M.nRows; i++)
                        for (int j = 0; j < M.nCols; j++)
                            if (M[i, j] > SearchValue)
                            {
                                r.Add(i);
                                c.Add(j);
                            }
                    break;

                case ComparisonOption.Smaller:
                    for (int i = 0; i < M.nRows; i++)
                        for (int j = 0; j < M.nCols; j++)
                            if (M[i, j] < SearchValue)
                            {
                                r.Add(i);
                                c.Add(j);
                            }
                    break;

                case ComparisonOption.LargerOrEqual:
                    for (int i = 0; i < M.nRows; i++)
                        for (int j = 0; j < M.nCols; j++)
                            if (M[i, j] >= SearchValue)
                            {
                                r.Add(i);
                                c.Add(j);
                            }
                    break;

                case ComparisonOption.SmallerOrEqual:
                    for (int i = 0; i < M.nRows; i++)
                        for (int j = 0; j < M.nCols; j++)
                            if (M[i, j] <= SearchValue)
                            {
                                r.Add(i);
                                c.Add(j);
                            }
                    break;

                default:
                    throw new Exception("invalid comparison option!");
            }

            // When nothing matches, IfFound stays false and both outputs are empty vectors, so
            // callers should test IfFound before reading them.
            if (r.Count() > 0)
            {
                IfFound = true;
                RowInd = new NumVector(r.ToArray());
                ColInd = new NumVector(c.ToArray());
            }
            else
            {
                RowInd = new NumVector();
                ColInd = new NumVector();
            }
        }
        public void FindElements(ComparisonOption comp, int SearchValue,
            out NumVector RowInd, out NumVector ColInd, out bool IfFound)
        {
            FindElements(this, comp, SearchValue, out RowInd, out ColInd, out IfFound);
        }

        /// <summary>
        /// Returns, in ascending order, the row indices of M1 for which NumVector.IsMatchWithJoker is
        /// true against V1 with IfColWise and prec. Returns an empty vector when no row matches.
        /// </summary>
        internal static NumVector FindMatchingRows(NumMatrix M1, NumVector V1, bool IfColWise, int prec = 0)
        {
            var L = new List<int>();

            if (M1 == null || M1.IsEmpty)
                throw new Exception("empty matrix!");
            if (V1 == null || V1.IsEmpty)
                throw new Exception("empty vector!");
            if (M1.nCols != V1.nLength)
                throw new Exception("matrix and vector must have the same number of elements!");

            // Rows are tested in index order, so the indices come out ascending.
            for (int i = 0; i < M1.nRows; i++)
            {
                var v = ToVector(M1, MatrixAlignment.nHorizontal, i);
                if (NumVector.IsMatchWithJoker(v, V1, IfColWise, prec))
                    L.Add(i);
            }

            if (L.Count() > 0)
                return new NumVector(L.ToArray());
            else
                return new NumVector();
        }

        internal static NumMatrix FindMatchingRowsOf(NumMatrix M1, NumMatrix M2, bool IfColWise, int prec = 0)
        {
            NumMatrix M;

            if (M1 == null || M1.IsEmpty || M2 == null || M2.IsEmpty)
                throw new Exception("empty matrix!");
            if (M1.nCols != M2.nCols)
                throw new Exception("matrices must have the same number of columns!");

            // The start value -1 with interval 0 fills every cell with -1. Row i of the result
            // lists, from the left, the rows of M1 that match row i of M2, and the rest stays -1.
            // Example: if row 0 of M2 matches rows 1 and 3 of a 4-row M1, row 0 reads 1 3 -1 -1.
            M = new NumMatrix(M2.nRows, M1.nRows, -1, 0);

            for (int i = 0; i < M2.nRows; i++)
            {
                var v = ToVector(M2, MatrixAlignment.nHorizontal, i);
                var IndVec = FindMatchingRows(M1, v, IfColWise, prec);
                // IndVec cannot be longer than M1.nRows, the width of the result, so j stays in
                // range.
                for (int j = 0; j < IndVec.nLength; j++)
                    M[i, j] = IndVec[j];
            }

            return M;
        }

        /// <summary>
        /// Treats every entry other than -1 as a non-negative value. rowSets[i] collects the values
        /// in row i, and colSets[v] collects the rows that contain v.
        /// </summary>
        internal static void BuildValueIndexLists(NumMatrix M, out List<int>[] rowSets, out List<int>[] colSets)
        {
            // This is the only early exit, and it gives two empty arrays.
            if (M.IsEmpty)
            {
                rowSets = new List<int>[] { };
                colSets = new List<int>[] { };
                return;
            }

            rowSets = new List<int>[M.nRows];
            // colSets has one slot for each value from 0 up to the largest entry. Example: for
            // [[0,2],[2,-1]], rowSets is {0,2},{2}, and colSets is {0}, null, {0,1}.
            colSets = new List<int>[AggregateMatrix(M, RowColDirection.AllElements,
                AggregateOption.nMax)[0, 0] + 1];
            for (int i = 0; i < M.nRows; i++)
                for (int j = 0; j < M.nCols; j++)
                    if (M[i, j] != -1)
                    {
                        // Lists are created only when first needed, so a row with only -1 and a
                        // value that never occurs both leave a null slot.
                        if (rowSets[i] == null)
                            rowSets[i] = new List<int>();
                        if (colSets[M[i, j]] == null)
                            colSets[M[i, j]] = new List<int>();
                        rowSets[i].Add(M[i, j]);
                        colSets[M[i, j]].Add(i);
                    }
        }

        /// <summary>
        /// Groups equal rows, compared with NumVector.IsMatchWithJoker. RowInd1 gives each row of M1 its
        /// group number, counted from 0 in order of first appearance. RowIndU holds the first row
        /// index of each group, and Mu holds those rows. Example: rows a, b, a give RowInd1 {0,1,0}
        /// and RowIndU {0,1}.
        /// </summary>
        public static void UniqueRows(NumMatrix M1, out NumMatrix Mu, out NumVector RowInd1, out NumVector RowIndU)
        {
            if (M1 == null || M1.IsEmpty)
            {
                Mu = new NumMatrix();
                RowInd1 = new NumVector();
                RowIndU = new NumVector();
                return;
            }
            if (M1.nRows == 1)
            {
                // One row is group 0 and the first row of it, as the loop below would give.
                Mu = new NumMatrix(M1);
                RowInd1 = new NumVector(new int[] { 0 });
                RowIndU = new NumVector(new int[] { 0 });
                return;
            }

            int uRowCount = 0;
            var FirstRows = new List<int>();
            // Every entry starts at -1, which the loop reads as "not yet in a group".
            RowInd1 = new NumVector(-1, 0, M1.nRows);
            NumVector V;
            // Each row still at -1 opens a new group and then claims every later unassigned row
            // that matches it. Rows already claimed are skipped on both loops, so each row is
            // compared at most once with each group leader.
            for (int i = 0; i < M1.nRows; i++)
                if (RowInd1[i] == -1)
                {
                    RowInd1[i] = uRowCount;
                    FirstRows.Add(i);
                    uRowCount++;

                    V = ToVector(M1, MatrixAlignment.nHorizontal, i);
                    for (int j = i + 1; j < M1.nRows; j++)
                        if (RowInd1[j] == -1)
                        {
                            var V1 = ToVector(M1, MatrixAlignment.nHorizontal, j);
                            // IfColWise is false here, and the default precision is used.
                            if (NumVector.IsMatchWithJoker(V, V1, false))
                                RowInd1[j] = RowInd1[i];
                        }
                }
            // Group leaders are added in ascending order, so Mu keeps the rows in the order of
            // their first appearance.
            RowIndU = new NumVector(FirstRows.ToArray());
            Mu = SelectRows(M1, RowIndU);
        }

        public static bool IfUniqueRows(NumMatrix M)
        {
            NumVector V, V1;

            if (M == null || M.IsEmpty)
                throw new Exception("empty matrix!");
            // A single row cannot repeat, so the pairwise check is skipped.
            if (M.nRows == 1)
                return true;

            // Every pair (i, k) with k > i is compared, and the method stops at the first match.
            for (int i = 0; i < M.nRows; i++)
            {
                V = ToVector(M, MatrixAlignment.nHorizontal, i);
                for (int k = i + 1; k < M.nRows; k++)
                {
                    V1 = ToVector(M, MatrixAlignment.nHorizontal, k);
                    if (NumVector.IsMatchWithJoker(V, V1, false))
                        return false;
                }
            }
            return true;
        }
        #endregion

        #region sorting
        public static void SortRows(NumMatrix M1, NumVector ColInd, out NumMatrix Ms, out NumVector RowInd)
        {
            if (M1 == null || M1.IsEmpty)
            { Ms = new NumMatrix(); RowInd = new NumVector(); return; }
            // Unlike the matrix check above, a null ColInd throws.
            if (ColInd == null || ColInd.toArray == null)
                throw new Exception("empty input vector!");

            int i;
            Dictionary<int, bool> set = new Dictionary<int, bool>();
            NumVector AbsColInd = new NumVector(ColInd.nLength);
            // ColInd holds 1-based column numbers, and a negative sign asks for descending order.
            // Example: {2, -1} sorts by column 2 ascending, then breaks ties by column 1
            // descending.
            for (i = 0; i < ColInd.nLength; i++)
                AbsColInd[i] = Math.Abs(ColInd[i]);

            for (i = 0; i < ColInd.nLength; i++)
            {
                // Column number 0 and numbers above nCols are rejected, which makes the numbering
                // 1-based.
                if (AbsColInd[i] > M1.nCols || AbsColInd[i] == 0)
                    throw new Exception("invalid column index!");
                if (set.ContainsKey(AbsColInd[i]))
                    throw new Exception("duplicate column index!");
                set.Add(Math.Abs(ColInd[i]), true);
            }

            RowInd = new NumVector(0, 1, M1.nRows);
            // Subtracting 1 gives 0-based indices. M holds only the key columns, in the order
            // ColInd lists them.
            var M = SelectColumns(M1, AbsColInd + (-1));
            int k = ColInd.nLength;
            // Keys are applied from last to first, each as a new sort of the previous order, so
            // the first key in ColInd ends up deciding the final order.
            for (i = 0; i < k; i++)
            {
                var V = ToVector(M, MatrixAlignment.nVertical, k - i - 1);
                NumVector tempRowInd;
                // A descending key sorts ~x (order reversed, no overflow) so that ties keep their
                // order; reversing the ascending result would reverse the earlier keys' order too.
                if (ColInd[(k - i - 1)] < 0)
                    V = new NumVector(V.toArray.Select(x => ~x).ToArray());
                NumVector.Sort1(V, out tempRowInd);
                // tempRowInd reorders the current sequence, so it is composed with RowInd to track
                // original row numbers. M is then reordered the same way so that the next key
                // column lines up.
                RowInd = NumVector.SelectElements(RowInd, tempRowInd);
                M = SelectRows(M, tempRowInd);
            }
            // Ms is taken from the untouched M1, so it keeps every column and not only the key
            // columns.
            Ms = SelectRows(M1, RowInd);
        }
        #endregion

        #region misc

        internal static TextMatrix MapElementsToText(NumMatrix M1, Dictionary<int, string>[] lst, int EmptyElement = 0)
        {
            if (M1 == null || M1.IsEmpty)
                throw new Exception("empty matrix!");
            if (lst == null || lst.Length != M1.nCols)
                throw new Exception("wrong dictionaries!");

            // Each column has its own dictionary, lst[j], so the same number can mean different
            // text in different columns.
            TextMatrix M = new TextMatrix(M1.nRows, M1.nCols);
            for (int j = 0; j < M1.nCols; j++)
                for (int i = 0; i < M1.nRows; i++)
                {
                    // EmptyElement becomes a null entry and skips the lookup. With the default 0,
                    // zeros never need a dictionary entry.
                    if (M1[i, j] == EmptyElement)
                    {
                        M[i, j] = null;
                        continue;
                    }
                    // Any other value missing from its column's dictionary throws instead of being
                    // left blank.
                    if (lst[j].ContainsKey(M1[i, j]))
                        M[i, j] = lst[j][M1[i, j]];
                    else
                        throw new Exception("error in dictionaries!");
                }
            return M;
        }

        internal static TextMatrix ToTextMatrix(NumMatrix M1, int EmptyElement = 0)
        {
            // Unlike MapElementsToText, empty or null input gives an empty TextMatrix instead of
            // throwing.
            if (M1 == null || M1.IsEmpty)
                return new TextMatrix();

            TextMatrix M = new TextMatrix(M1.nRows, M1.nCols);
            for (int i = 0; i < M1.nRows; i++)
                for (int j = 0; j < M1.nCols; j++)
                {
                    if (M1[i, j] == EmptyElement)
                    {
                        M[i, j] = null;
                        continue;
                    }

                    // Example: [[0,5]] with the default EmptyElement gives { null, "5" }.
                    M[i, j] = Convert.ToString(M1[i, j]);
                }
            return M;
        }

        internal static NumMatrix AppendVector(NumMatrix M1, NumVector V, bool ColMode = true)
        {
            // ColMode is passed through to the generic AppendVector. An empty generic result
            // becomes an empty NumMatrix instead of being wrapped.
            var M = Matrix<int>.AppendVector(M1, V, ColMode);
            if (M.IsEmpty)
                return new NumMatrix();
            else
                return new NumMatrix(M.toArray);
        }
        #endregion

        #region combinations

        public static NumMatrix GenerateMatrixByCombinations(params NumVector[] ValueSets)
        {
            // The generic CartesianProduct builds one row for each combination of one value from
            // each vector in ValueSets.
            var M = Matrix<int>.CartesianProduct<int>(ValueSets);
            return new NumMatrix(M.toArray);
        }

        #endregion

        #endregion
    }
}
