using System;
using System.Collections.Generic;
using System.Linq;


using RunTimeCheckDLL;

namespace SyleNor
{
    /// <summary>
    /// Key matrix is a class to do matrix calculation. it contains matrix operators.
    /// </summary>
    public partial class KeyMatrix : Matrix<double>
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public KeyMatrix() : base()
        { }

        /// <summary>
        /// Create an empty matrix.
        /// </summary>
        /// <returns></returns>
        public static KeyMatrix CreateEmptyMatrix()
        {
            return new KeyMatrix();
        }

        /// <summary>
        /// Create a squared identity matrix.
        /// </summary>
        /// <param name="nRows"></param>
        public KeyMatrix(int nRows) : base(nRows, nRows)
        {
            // Only the diagonal is set; the other elements keep the values the base constructor
            // gave them.
            for (int r = 0; r < nRows; r++)
            {
                this.data[r, r] = 1.0;
            }
        }

        /// <summary>
        /// Create a squared identity matrix.
        /// </summary>
        /// <param name="nRows"></param>
        /// <returns></returns>
        public static KeyMatrix CreateIdentityMatrix(int nRows)
        {
            return new KeyMatrix(nRows);
        }

        /// <summary>
        /// create a matrix with size (nRows, nCols)
        /// </summary>
        /// <param name="nRows"></param>
        /// <param name="nCols"></param>
        public KeyMatrix(int nRows, int nCols) : base(nRows, nCols)
        {}

        /// <summary>
        /// Create a matrix by repeating ConstValue.
        /// </summary>
        /// <param name="nRows"></param>
        /// <param name="nCols"></param>
        /// <param name="ConstValue"></param>
        /// <returns></returns>
        public static KeyMatrix CreateConstantMatrix(int nRows, int nCols, double ConstValue = 0.0)
        {
            // Zero rows or columns are allowed and give an empty matrix; only negative sizes
            // throw.
            if (nRows < 0 || nCols < 0)
            {
                throw new Exception(RTCERR.err_invalid_matrix);
            }

            KeyMatrix ret_M = new KeyMatrix(nRows, nCols);
            for (int r = 0; r < nRows; r++)
                for (int c = 0; c < nCols; c++)
                    ret_M[r, c] = ConstValue;
            return ret_M;
        }

        internal KeyMatrix(KeyMatrix M)
            : base(M)
        { }

        /// <summary>
        /// Create a matrix by copying M's elements.
        /// </summary>
        /// <param name="M"></param>
        /// <returns></returns>
        public static KeyMatrix CloneMatrix(KeyMatrix M)
        {
            return new KeyMatrix(M);
        }

        /// <summary>
        /// Convert a 2-dim array to this matrix.
        /// </summary>
        /// <param name="arr"></param>
        public KeyMatrix(double[,] arr) : base(arr)
        { }

        /// <summary>
        /// Fills the matrix row by row with StartValue + Interval * k, where k is the row-major
        /// position. Example: 2 x 3 with StartValue 10 and Interval 0.5 gives rows [10 10.5 11] and
        /// [11.5 12 12.5].
        /// </summary>
        internal KeyMatrix(int nRows, int nCols, double StartValue, double Interval) : base(nRows, nCols)
        {
            //build matrix
            for (int r = 0; r < nRows; r++)
                for (int c = 0; c < nCols; c++)
                    this.data[r, c] = StartValue + Interval * (r * nCols + c);
        }

        /// <summary>
        /// Creates a sequential value matrix.
        /// </summary>
        /// <param name="nRows"></param>
        /// <param name="nCols"></param>
        /// <param name="StartValue"></param>
        /// <param name="Interval"></param>
        /// <returns></returns>
        public static KeyMatrix CreateSequentielMatrix(int nRows, int nCols, double StartValue, double Interval)
        {
            return new KeyMatrix(nRows, nCols, StartValue, Interval);
        }

        internal KeyMatrix(int nRows, int nCols, int nRandomSeed) : base(nRows, nCols)
        {
            //build matrix
            Random gRand = new Random(nRandomSeed);
            // Values come from NextDouble, so each lies in [0, 1). They are drawn in row-major
            // order, so the same seed gives the same matrix on the same runtime.
            for (int r = 0; r < nRows; r++)
                for (int c = 0; c < nCols; c++)
                    this.data[r, c] = gRand.NextDouble();
        }

        /// <summary>
        /// Fill random value to matrix.
        /// </summary>
        /// <param name="nRows"></param>
        /// <param name="nCols"></param>
        /// <param name="nRandSeed"></param>
        /// <returns></returns>
        public static KeyMatrix CreateRandomMatrix(int nRows, int nCols, int nRandSeed)
        {
            return new KeyMatrix(nRows, nCols, nRandSeed);
        }

        /// <summary>
        /// Create a matrix from Elements, filled row by row. Elements must hold nRows * nCols values.
        /// </summary>
        /// <param name="nRows"></param>
        /// <param name="nCols"></param>
        /// <param name="Elements"></param>
        internal KeyMatrix(int nRows, int nCols, params double[] Elements)
            : this(Matrix<double>.FromFlatArray(Elements, nRows, nCols, true).toArray)
        { }

        /// <summary>
        /// Set elements to matrix.
        /// </summary>
        /// <param name="nRows"></param>
        /// <param name="nCols"></param>
        /// <param name="Elements"></param>
        /// <returns></returns>
        public static KeyMatrix CreateMatrixWithElements(int nRows, int nCols, params double[] Elements)
        {
            return new KeyMatrix(nRows, nCols, Elements);
        }

        /// <summary>
        /// Create a matrix by concatenating the vectors by each row or col direction.
        /// </summary>
        /// <param name="VectorList">row or column vector list</param>
        /// <param name="option"></param>
        public KeyMatrix(List<KeyVector> VectorList, RowColDirection option)
        {
            // A null or empty list gives a 0 x 0 matrix rather than an exception. VectorsToMatrix
            // has no such check.
            if (VectorList == null || VectorList.Count == 0)
            {
                this.data = new double[0, 0];
                return;
            }
            // Only the data array of the temporary matrix is kept.
            this.data = new KeyMatrix(option, VectorList.ToArray()).data;
        }

        internal KeyMatrix(RowColDirection option, params KeyVector[] VectorArr)
        {
            this.data = new Matrix<double>(option, VectorArr).toArray;
        }

        /// <summary>
        /// Create a matrix by concatenating the vectors by each row or col direction.
        /// </summary>
        /// <param name="RowColOpt"></param>
        /// <param name="VectorArr"></param>
        /// <returns></returns>
        public static KeyMatrix VectorsToMatrix(RowColDirection RowColOpt, params KeyVector[] VectorArr)
        {
            return new KeyMatrix(RowColOpt, VectorArr);
        }

        /// <summary>
        /// 1) rowByrow : Sum of all rows;
        /// 2) colByCol : Sum of all columns
        /// 3) AllElem     : All Elements' sum
        /// </summary>
        /// <param name="rcd"></param>
        /// <returns></returns>
        public KeyMatrix SumOfElements(RowColDirection rcd)
        {
            int nRow, nCol;

            KeyMatrix M;
            double ret_sum;
            // Mthis is this same object, not a copy.
            KeyMatrix Mthis = this;
            Mthis.GetDimensions(out nRow, out nCol);

            // RowByRow sums down each column into a 1 x nCol row. ColByCol sums along each row
            // into an nRow x 1 column. For rows [1 2] and [3 4] the results are [4 6], [3; 7] and,
            // for AllElements, 10.
            switch (rcd)
            {
                case RowColDirection.RowByRow:
                    M = new KeyMatrix(1, nCol);
                    for (int i = 0; i < nCol; i++)
                    {
                        ret_sum = 0;
                        for (int r = 0; r < nRow; r++)
                            ret_sum += Mthis[r, i];
                        M[0, i] = ret_sum;
                    }
                    break;
                case RowColDirection.ColByCol:
                    M = new KeyMatrix(nRow, 1);
                    for (int r = 0; r < nRow; r++)
                    {
                        ret_sum = 0;
                        for (int c = 0; c < nCol; c++)
                            ret_sum += Mthis[r, c];
                        M[r, 0] = ret_sum;
                    }
                    break;
                case RowColDirection.AllElements:
                    M = new KeyMatrix(1, 1);
                    ret_sum = 0.0;
                    for (int r = 0; r < nRow; r++)
                        for (int c = 0; c < nCol; c++)
                            ret_sum += Mthis[r, c];
                    M[0, 0] = ret_sum;
                    break;

                default:
                    throw new Exception(RTCERR.err_invalid_parameter);

            }
            return M;
        }

        /// <summary>
        /// Return sum of all elements.
        /// </summary>
        /// <returns></returns>
        public double Sum()
        {
            return this.SumOfElements(RowColDirection.AllElements)[0, 0];
        }

        internal static string CmdShow(double[,] a)
        {
            int nSpace = 15;
            string CmdStr = RTCMSG.BreakStr;
            if (a == null)
                return RTCMSG.EmptyStr;

            // GetUpperBound(d) + 1 is the length of dimension d, so a dimension of length 0 gives
            // no rows or columns.
            int rs = a.GetUpperBound(0) + 1;
            int cs = a.GetUpperBound(1) + 1;

            string ret_str = "";
            for (int r = 0; r < rs; r++)
            {
                for (int c = 0; c < cs; c++)
                {
                    // Each value is right-aligned in 15 characters. PadLeft never truncates, so a
                    // longer value pushes the rest of its row to the right.
                    string cmd_str = a[r, c].ToString(RTCNUMBER.AsteriskWith9AfterDot).PadLeft(nSpace, ' ');
                    ret_str += cmd_str;
                }
                // The break string follows every row, including the last.
                ret_str += CmdStr;
            }
            return ret_str;
        }

        internal static string Str_Matrix(KeyMatrix a)
        {
            return CmdShow(a.data);
        }

        /// <summary>
        /// Show matrix to string.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return CmdShow(this.data);
        }

        /// <summary>
        /// Clone this matrix
        /// </summary>
        /// <returns></returns>
        public KeyMatrix Clone()
        {
            return new KeyMatrix(this.data);
        }

        /// <summary>
        /// Convert 2-dim array to matrix.
        /// </summary>
        /// <param name="arr"></param>
        /// <returns></returns>
        public static KeyMatrix ArrayToMatrix(double[,] arr)
        {
            var Mm = Matrix<double>.FromArray(arr);
            return new KeyMatrix(Mm.toArray);
        }

        /// <summary>
        /// Convert 1-dim array to matrix object.
        /// </summary>
        /// <param name="arr">1-dim array.</param>
        /// <param name="RowCount">Matrix row size</param>
        /// <param name="ColumnCount">Matrix col size</param>
        /// <param name="ReadElementsRowByRow">If true, the matrix is read rob-by-row, otherwise, col-by-col</param>
        /// <returns></returns>
        public static KeyMatrix OneDimArrayToMatrix(double[] arr, int RowCount, int ColumnCount, bool ReadElementsRowByRow = true)
        {
            var Mm = Matrix<double>.FromFlatArray(arr, RowCount, ColumnCount, ReadElementsRowByRow);
            return new KeyMatrix(Mm.toArray);
        }

        /// <summary>
        /// Transpose matrix.
        /// </summary>
        /// <param name="M"></param>
        /// <returns></returns>
        public static KeyMatrix Transpose(KeyMatrix M)
        {
            var Mm = Matrix<double>.Transpose(M);
            return new KeyMatrix(Mm.toArray);
        }

        /// <summary>
        /// Transpose this matrix.
        /// </summary>
        /// <returns></returns>
        public KeyMatrix Transpose()
        {
            return KeyMatrix.Transpose(this);
        }

        /// <summary>
        /// Convert matrix to vector type object.
        /// </summary>
        /// <param name="M">matrix</param>
        /// <param name="RCopt">If row by row, it means that the elements are read by each row. the infinity elements are reshaped to vector.</param>
        /// <returns></returns>
        public static KeyVector MatrixToVector(KeyMatrix M, RowColDirection RCopt)
        {
            Vector<double> Mm = Matrix<double>.AsLineVector(M, RCopt);
            return new KeyVector(Mm.toArray);
        }

        /// <summary>
        /// Convert this matrix to vector.
        /// </summary>
        /// <param name="RCopt">If row by row, it means that the elements are read by each row. the infinity elements are reshaped to vector.</param>
        /// <returns></returns>
        public KeyVector ToVector(RowColDirection RCopt)
        {
            return KeyMatrix.MatrixToVector(this, RCopt);
        }

        /// <summary>
        /// (Row or Col) ByRow is same.
        /// </summary>
        /// <param name="M"></param>
        /// <returns></returns>
        public static KeyVector OneDimMatrixToVector(KeyMatrix M)
        {
            var Mm = Matrix<double>.AsVector(M);
            return new KeyVector(Mm.toArray);
        }

        /// <summary>
        /// Convert matrix or one of its row or column elements to vector object.
        /// </summary>
        /// <param name="M"></param>
        /// <param name="rc">Select row or column</param>
        /// <param name="ind">row or col index</param>
        /// <returns></returns>
        public static KeyVector ToVector(KeyMatrix M, MatrixAlignment rc, int ind)
        {
            var Mm = Matrix<double>.GetVector(M, rc, ind);
            return new KeyVector(Mm.toArray);
        }

        /// <summary>
        /// Reshape one of matrix's rows to vector. the index is row index.
        /// </summary>
        /// <param name="M"></param>
        /// <param name="ind">row index</param>
        /// <returns></returns>
        public static KeyVector RowToVector(KeyMatrix M, int ind)
        {
            // Valid indices run from 0 to nRows - 1.
            if (M == null || M.IsEmpty) throw new Exception(RTCERR.err_empty);
            if (ind < 0) throw new Exception(RTCERR.err_negative_shouldnt);
            if (ind >= M.nRows) throw new Exception(RTCERR.err_index_out_of_range);

            return KeyMatrix.ToVector(M, MatrixAlignment.nHorizontal, ind);
        }

        /// <summary>
        /// Reshape one of mtraix's rows to vector.
        /// </summary>
        /// <param name="ind"></param>
        /// <returns></returns>
        public KeyVector RowToVector(int ind)
        {
            return KeyMatrix.RowToVector(this, ind);
        }

        /// <summary>
        /// Reshape one of matrix's columns to vector.
        /// </summary>
        /// <param name="M"></param>
        /// <param name="ind">Column index</param>
        /// <returns></returns>
        public static KeyVector ColumnToVector(KeyMatrix M, int ind)
        {
            // Valid indices run from 0 to nCols - 1.
            if (M == null || M.IsEmpty) throw new Exception(RTCERR.err_empty);
            if (ind < 0) throw new Exception(RTCERR.err_negative_shouldnt);
            if (ind >= M.nCols) throw new Exception(RTCERR.err_index_out_of_range);
            return KeyMatrix.ToVector(M, MatrixAlignment.nVertical, ind);
        }

        /// <summary>
        /// Reshape one of this matrix's columns to vector.
        /// </summary>
        /// <param name="ind"></param>
        /// <returns></returns>
        public KeyVector ColumnToVector(int ind)
        {
            return KeyMatrix.ColumnToVector(this, ind);
        }

        /// <summary>
        /// If a matrix's elements are selected by applying partition, it's called as partition in this computational algebra.
        /// </summary>
        /// <param name="M"></param>
        /// <param name="iVrows">If it is empty, it takes all rows.</param>
        /// <param name="iVcols">If it is empty, it takes all columns.</param>
        /// <returns></returns>
        public static KeyMatrix MatrixPartition(KeyMatrix M, NumVector iVrows, NumVector iVcols)
        {
            var Mm = Matrix<double>.Submatrix(M, iVrows, iVcols);
            return new KeyMatrix(Mm.toArray);
        }

        /// <summary>
        /// Select some rows by partition.
        /// </summary>
        /// <param name="M"></param>
        /// <param name="iVrows">If it is empty, all rows are selected.</param>
        /// <returns></returns>
        public static KeyMatrix SelectRows(KeyMatrix M, NumVector iVrows)
        {
            var Mm = Matrix<double>.SelectRows(M, iVrows);
            return new KeyMatrix(Mm.toArray);
        }

        /// <summary>
        /// Select some rows of this matrix by partition.
        /// </summary>
        /// <param name="iVrows">If it is empty, all rows are selected.</param>
        /// <returns></returns>
        public KeyMatrix SelectRows(NumVector iVrows)
        {
            return KeyMatrix.SelectRows(this, iVrows);
        }

        /// <summary>
        /// This method is obsoleted. Use it as instead of SelectRows method.
        /// </summary>
        /// <param name="M"></param>
        /// <param name="iVrows"></param>
        /// <returns></returns>
        [Obsolete]
        public static KeyMatrix RowPartition(KeyMatrix M, NumVector iVrows)
        {
            // Same body as SelectRows(M, iVrows).
            var Mm = Matrix<double>.SelectRows(M, iVrows);
            return new KeyMatrix(Mm.toArray);
        }

        /// <summary>
        /// Selcect some columns by partition.
        /// </summary>
        /// <param name="M"></param>
        /// <param name="iVcols">If it is empty, it takes all columns.</param>
        /// <returns></returns>
        public static KeyMatrix SelectColumns(KeyMatrix M, NumVector iVcols)
        {
            var Mm = Matrix<double>.SelectColumns(M, iVcols);
            return new KeyMatrix(Mm.toArray);
        }

        /// <summary>
        /// Selcect some columns of this matrix by partition.
        /// </summary>
        /// <param name="iVcols">If it is empty, it takes all columns.</param>
        /// <returns></returns>
        public KeyMatrix SelectColumns(NumVector iVcols)
        {
            return KeyMatrix.SelectColumns(this, iVcols);
        }

        /// <summary>
        /// This method is obsoleted. Use it as instead of SelectColumns method.
        /// </summary>
        /// <param name="M"></param>
        /// <param name="iVcols"></param>
        /// <returns></returns>
        [Obsolete]
        public static KeyMatrix ColPartition(KeyMatrix M, NumVector iVcols)
        {
            // Same body as SelectColumns(M, iVcols).
            var Mm = Matrix<double>.SelectColumns(M, iVcols);
            return new KeyMatrix(Mm.toArray);
        }

        /// <summary>
        /// Assign M2's elements to M1 by the row and col index vectors. Both the M2's row and col size should be same as the RowInd and ColInd's length.
        /// </summary>
        /// <param name="M1"></param>
        /// <param name="RowInd">M1's row index to set</param>
        /// <param name="ColInd">M1's col index to set</param>
        /// <param name="M2">The matrix to set M1</param>
        /// <returns></returns>
        public static KeyMatrix AssignMatrixToPartition(KeyMatrix M1, NumVector RowInd, NumVector ColInd, KeyMatrix M2)
        {
            var Mm = Matrix<double>.SetSubmatrix(M1, RowInd, ColInd, M2);
            return new KeyMatrix(Mm.toArray);
        }

        /// <summary>
        /// Assign x to the partial matrix.
        /// </summary>
        /// <param name="M1"></param>
        /// <param name="RowInd"></param>
        /// <param name="ColInd"></param>
        /// <param name="x"></param>
        /// <returns></returns>
        public static KeyMatrix AssignScalarToPartition(KeyMatrix M1, NumVector RowInd, NumVector ColInd, double x)
        {
            var Mm = Matrix<double>.FillSubmatrix(M1, RowInd, ColInd, x);
            return new KeyMatrix(Mm.toArray);
        }

        /// <summary>
        /// Multiplies two matrix. All elements are elementwise multiplied. The size of two array should be same. If the row or column sizes are not same, it returns error.
        /// </summary>
        /// <param name="M1"></param>
        /// <param name="M2"></param>
        /// <returns></returns>
        public static KeyMatrix MultiplyElementWise(KeyMatrix M1, KeyMatrix M2)
        {
            int nRow, nCol;
            KeyMatrix OutM;
            {
                // Both operands must be non-empty and have exactly the same shape. A row or column
                // is never broadcast across the other matrix.
                if (M1 == null || M1.IsEmpty || M2 == null || M2.IsEmpty)
                    throw new Exception(RTCERR.err_empty);

                if (M1.nRows != M2.nRows || M1.nCols != M2.nCols)
                    throw new Exception(RTCERR.err_unmatched_length);

                nRow = M1.nRows;
                nCol = M1.nCols;

                OutM = new KeyMatrix(nRow, nCol);
            }

            for (int r = 0; r < nRow; r++)
                for (int c = 0; c < nCol; c++)
                    OutM[r, c] = M1[r, c] * M2[r, c];
            return OutM;
        }

        /// <summary>
        /// Divides two matrix. All elements are elementwise divided.
        /// </summary>
        /// <param name="M1"></param>
        /// <param name="M2"></param>
        /// <returns></returns>
        public static KeyMatrix DivideElementWise(KeyMatrix M1, KeyMatrix M2)
        {
            int nRow, nCol;
            KeyMatrix OutM;
            {
                if (M1 == null || M1.IsEmpty || M2 == null || M2.IsEmpty)
                    throw new Exception(RTCERR.err_empty);

                if (M1.nRows != M2.nRows || M1.nCols != M2.nCols)
                    throw new Exception(RTCERR.err_unmatched_length);

                nRow = M1.nRows;
                nCol = M1.nCols;

                OutM = new KeyMatrix(nRow, nCol);
            }

            for (int r = 0; r < nRow; r++)
                for (int c = 0; c < nCol; c++)
                    OutM[r, c] = M1[r, c] / M2[r, c];
            return OutM;
        }

        /// <summary>
        /// Add two matrix. The two matrix row and col size should be same exactly.
        /// </summary>
        /// <param name="M1"></param>
        /// <param name="M2"></param>
        /// <returns></returns>
        public static KeyMatrix AddMatrices(KeyMatrix M1, KeyMatrix M2)
        {
            int nRow, nCol;
            KeyMatrix OutM;
            {
                if (M1 == null || M1.IsEmpty || M2 == null || M2.IsEmpty)
                    throw new Exception(RTCERR.err_empty);

                if (M1.nRows != M2.nRows || M1.nCols != M2.nCols)
                    throw new Exception(RTCERR.err_unmatched_length);

                nRow = M1.nRows;
                nCol = M1.nCols;

                OutM = new KeyMatrix(nRow, nCol);
            }

            for (int r = 0; r < nRow; r++)
                for (int c = 0; c < nCol; c++)
                    OutM[r, c] = M1[r, c] + M2[r, c];
            return OutM;
        }

        /// <summary>
        /// Add matrices. Any two matrices row and col sizes should be same.
        /// </summary>
        /// <param name="M1"></param>
        /// <param name="M2"></param>
        /// <returns></returns>
        public static KeyMatrix operator +(KeyMatrix M1, KeyMatrix M2)
        {
            return KeyMatrix.AddMatrices(M1, M2);
        }

        /// <summary>
        /// Add x to each elements of this matrix.
        /// </summary>
        /// <param name="M"></param>
        /// <param name="x"></param>
        /// <returns></returns>
        public static KeyMatrix AddScalarToMatrix(KeyMatrix M, double x)
        {
            int nRow, nCol;
            KeyMatrix OutM;

            {
                if (M == null || M.IsEmpty)
                    throw new Exception(RTCERR.err_empty);

                nRow = M.nRows;
                nCol = M.nCols;
                OutM = new KeyMatrix(nRow, nCol);
            }

            for (int r = 0; r < nRow; r++)
                for (int c = 0; c < nCol; c++)
                    OutM[r, c] = M[r, c] + x;
            return OutM;

        }

        /// <summary>
        /// Add x to a matrix.
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        public KeyMatrix AddScalar(double x)
        {
            return AddScalarToMatrix(this, x);
        }

        /// <summary>
        /// Add all elements of a matrix with x.
        /// </summary>
        /// <param name="M"></param>
        /// <param name="x"></param>
        /// <returns></returns>
        public static KeyMatrix operator +(KeyMatrix M, double x)
        {
            return AddScalarToMatrix(M, x);
        }

        /// <summary>
        /// Multiply all elemnts of a matrix with x.
        /// </summary>
        /// <param name="M"></param>
        /// <param name="x"></param>
        /// <returns></returns>
        public static KeyMatrix MultiplyMatrixWithScalar(KeyMatrix M, double x)
        {
            int nRow, nCol;
            KeyMatrix OutM;

            {
                if (M == null || M.IsEmpty)
                    throw new Exception(RTCERR.err_empty);

                nRow = M.nRows;
                nCol = M.nCols;
                OutM = new KeyMatrix(nRow, nCol);
            }

            for (int r = 0; r < nRow; r++)
                for (int c = 0; c < nCol; c++)
                    OutM[r, c] = M[r, c] * x;
            return OutM;

        }

        /// <summary>
        /// Multply all elements of a matrix with x.
        /// </summary>
        /// <param name="M"></param>
        /// <param name="x"></param>
        /// <returns></returns>
        public static KeyMatrix operator *(KeyMatrix M, double x)
        {
            return KeyMatrix.MultiplyMatrixWithScalar(M, x);
        }

        /// <summary>
        /// Multiply 2 matrices. If the column size of first matrix and the row size of second matrix are not same, it returns error.
        /// </summary>
        /// <param name="M1"></param>
        /// <param name="M2"></param>
        /// <returns></returns>
        public static KeyMatrix MultiplyMatrices(KeyMatrix M1, KeyMatrix M2)
        {
            KeyMatrix OutM;
            double sum;

            {
                if (M1 == null || M1.IsEmpty || M2 == null || M2.IsEmpty)
                    throw new Exception(RTCERR.err_empty);

                // The inner sizes must agree. A 2 x 3 times a 3 x 4 gives a 2 x 4, with each
                // element a sum of 3 products.
                if (M1.nCols != M2.nRows)
                    throw new Exception(RTCERR.err_unmatched_length);

                OutM = new KeyMatrix(M1.nRows, M2.nCols);
            }

            for (int r = 0; r < M1.nRows; r++)
                for (int c = 0; c < M2.nCols; c++)
                {
                    sum = 0;
                    for (int i = 0; i < M1.nCols; i++)
                        sum += M1[r, i] * M2[i, c];
                    OutM[r, c] = sum;
                }
            return OutM;
        }

        /// <summary>
        /// Multiply matrices. If the column size of first matrix and the row size of second matrix are not same, it returns error.
        /// </summary>
        /// <param name="M1"></param>
        /// <param name="M2"></param>
        /// <returns></returns>
        public static KeyMatrix operator *(KeyMatrix M1, KeyMatrix M2)
        {
            return KeyMatrix.MultiplyMatrices(M1, M2);
        }

        /// <summary>
        /// Multiply a matrix and a vector.
        /// </summary>
        /// <param name="M"></param>
        /// <param name="V"></param>
        /// <param name="MultiplyOption"></param>
        /// <returns></returns>
        public static KeyMatrix MultiplyWithVector(KeyMatrix M, KeyVector V, RowColDirection MultiplyOption)
        {
            KeyMatrix OutM;
            {
                if (M == null || M.IsEmpty)
                    throw new Exception(RTCERR.err_empty);
                if (V == null || V.IsEmpty)
                    throw new Exception(RTCERR.err_empty);

                OutM = new KeyMatrix(M.nRows, M.nCols);
            }

            switch (MultiplyOption)
            {
                // Row r is scaled by V[r], the same as multiplying by a diagonal matrix from the
                // left. Example: rows [1 2] and [3 4] with V = [10 100] give [10 20] and [300
                // 400].
                case RowColDirection.RowByRow:
                    {
                        if (M.nRows != V.nLength)
                            throw new Exception(RTCERR.err_length_not_matched);

                        for (int r = 0; r < M.nRows; r++)
                            for (int c = 0; c < M.nCols; c++)
                                OutM[r, c] = M[r, c] * V[r];
                    }
                    break;
                // Column c is scaled by V[c], the same as multiplying by a diagonal matrix from
                // the right. The same example gives [10 200] and [30 400].
                case RowColDirection.ColByCol:
                    {
                        if (M.nCols != V.nLength)
                            throw new Exception(RTCERR.err_length_not_matched);

                        for (int r = 0; r < M.nRows; r++)
                            for (int c = 0; c < M.nCols; c++)
                                OutM[r, c] = M[r, c] * V[c];
                    }
                    break;
                default:
                    throw new Exception(RTCERR.err_invalid_option);
            }

            return OutM;

        }

        /// <summary>
        /// Returns determinant of a squared matrix.
        /// </summary>
        /// <param name="M"></param>
        /// <returns></returns>
        public static double Determinant(KeyMatrix M)
        {
            {
                if (M == null || M.IsEmpty)
                    throw new Exception(RTCERR.err_empty);
            }

            int nr = M.nRows, nc = M.nCols;
            if (nr != nc)
                throw new Exception(RTCERR.err_row_col_size_has_to_be_equal);

            // Array.Clone copies the double values, so the elimination never changes M.
            double[,] MArr = (double[,])M.data.Clone();
            int nDim = nr - 1;
            double ret_det = 1.0;

            // Gaussian elimination on a copy. Each pivot is multiplied into the result, and every
            // column swap flips its sign. Example: rows [0 2] and [3 4] need columns 0 and 1
            // swapped (sign -1), which gives rows [2 0] and [4 3]. The pivots 2 and then 3 give -1
            // * 2 * 3 = -6, the same as 0*4 - 2*3.
            for (int i = 0; i <= nDim; i++)
            {
                // Only an exact zero pivot starts a search. A non-zero pivot is used as it is,
                // however small.
                if (MArr[i, i] == 0.0)
                {
                    int c = i;
                    // Finds the first non-zero entry in row i from column i on. The bound nDim
                    // stops c on the last column when none is found, so the check below always
                    // reads a valid element.
                    for (c = i; c < nDim && MArr[i, c] == 0.0; ++c) ;

                    // Row i is zero from column i to the end, so the matrix is singular and the
                    // determinant is 0.
                    if (MArr[i, c] == 0.0)
                    {
                        return 0.0;
                    }
                    else
                    {
                        // Rows above i are never read again, so swapping the two columns from row
                        // i down is enough.
                        for (int j = i; j <= nDim; ++j)
                        {
                            double tmp = MArr[j, c];
                            MArr[j, c] = MArr[j, i];
                            MArr[j, i] = tmp;
                        }
                        ret_det *= -1;
                    }
                }
                double div = MArr[i, i];

                ret_det *= div;

                // The last pivot has nothing below it to eliminate.
                if (i < nDim)
                {
                    int i1 = i + 1;
                    for (int j = i1; j <= nDim; ++j)
                    {
                        for (int j1 = i1; j1 <= nDim; ++j1)
                        {
                            // Column i below the diagonal is left as it is, because later steps
                            // only read columns to the right of i.
                            MArr[j, j1] -= MArr[j, i] * (MArr[i, j1] / div);
                        }
                    }
                }
            }
            return ret_det;
        }

        /// <summary>
        /// Computes a determinant of this matrix.
        /// </summary>
        /// <returns></returns>
        public double Determinant()
        {
            return KeyMatrix.Determinant(this);
        }

        /// <summary>
        /// Returns inverse matrix. M should be squared form and determinant should not be 0. To check the determinant, call Determinant method first.
        /// </summary>
        /// <param name="M"></param>
        /// <returns></returns>
        public static KeyMatrix Inverse(KeyMatrix M)
        {
            double[,] arr_ret;
            {
                if (M == null || M.IsEmpty)
                    throw new Exception(RTCERR.err_empty);

                if (M.nRows != M.nCols)
                    throw new Exception(RTCERR.err_row_col_size_has_to_be_equal);

                // Only an exactly zero determinant is rejected, so a nearly singular matrix still
                // goes through. This check also costs a full elimination pass of its own.
                if (KeyMatrix.Determinant(M) == 0.0)
                    throw new Exception(RTCERR.err_cannot_calc_det_0);
            }

            // Works on a copy, so M itself is not changed.
            double[,] a = (double[,])M.data.Clone();
            int n = M.nRows - 1;

            arr_ret = new double[n + 1, n + 1];
            for (int i = 0; i <= n; ++i)
            {
                for (int j = 0; j <= n; ++j)
                    arr_ret[j, i] = 0.0;
                arr_ret[i, i] = 1.0;
            }

            // Gauss-Jordan elimination by column operations. Every operation on a is applied to
            // arr_ret as well, so M times arr_ret always equals a. Once a has become the identity,
            // arr_ret is the inverse of M. Example: for rows [0 1] and [1 0], column 1 is first
            // added to column 0, and the steps end with arr_ret equal to rows [0 1] and [1 0].
            for (int i = 0; i <= n; ++i)
            {
                // A pivot below 1E-10 in magnitude counts as zero. The first later column with a
                // larger entry in row i is added to column i, so a[i, i] picks up that entry.
                if ((Math.Abs(a[i, i]) < 1E-10))
                {
                    for (int j = i + 1; j <= n; ++j)
                    {
                        if (j != i && (Math.Abs(a[i, j]) > 1E-10))
                        {
                            for (int k = 0; k <= n; ++k)
                            {
                                a[k, i] += a[k, j];
                                arr_ret[k, i] += arr_ret[k, j];
                            }
                            break;
                        }
                    }
                }
                // After this scaling a[i, i] is 1. Subtracting a[i, j] times column i then clears
                // row i in every other column.
                double denom = 1.0 / a[i, i];
                for (int j = 0; j <= n; ++j)
                {
                    a[j, i] = denom * a[j, i];
                    arr_ret[j, i] = denom * arr_ret[j, i];
                }

                for (int j = 0; j <= n; ++j)
                {
                    if (j != i)
                    {
                        // a[i, j] is read before the loop because the loop itself overwrites it;
                        // at k = i it becomes 0.
                        double endvalue = a[i, j];
                        for (int k = 0; k <= n; ++k)
                        {
                            a[k, j] -= endvalue * a[k, i];
                            arr_ret[k, j] -= endvalue * arr_ret[k, i];
                        }
                    }
                }
            }
            return new KeyMatrix(arr_ret);
        }

        /// <summary>
        /// Returns inverse of this matrix.
        /// </summary>
        /// <returns></returns>
        public KeyMatrix Inverse()
        {
            return KeyMatrix.Inverse(this);
        }

        /// <summary>
        /// Append two matrices by assigning M2 to M1.
        /// </summary>
        /// <param name="M1"></param>
        /// <param name="M2"></param>
        /// <param name="malign">M2's alignment</param>
        /// <returns></returns>
        public static KeyMatrix AppendMatrix(KeyMatrix M1, KeyMatrix M2, MatrixAlignment malign)
        {
            var Mm = Matrix<double>.Concatenate(M1, M2, malign);
            return new KeyMatrix(Mm.toArray);
        }

        /// <summary>
        /// Append this matrix and a M2 matrix.
        /// </summary>
        /// <param name="M2"></param>
        /// <param name="malign"></param>
        /// <returns></returns>
        public KeyMatrix AppendMatrix(KeyMatrix M2, MatrixAlignment malign)
        {
            return KeyMatrix.AppendMatrix(this, M2, malign);
        }

        /// <summary>
        /// Aggregate matrix's elements.
        /// </summary>
        /// <param name="M"></param>
        /// <param name="RowColDir">Each row or column</param>
        /// <param name="AggrOpt">option</param>
        /// <returns></returns>
        public static KeyMatrix AggregateMatrix(KeyMatrix M, RowColDirection RowColDir, AggregateOption AggrOpt)
        {
            if (M == null || M.IsEmpty)
                throw new Exception(RTCERR.err_empty);

            KeyMatrix ret_M;
            double[] arr;

            // RowByRow gives one value per row as an nRows x 1 column. ColByCol gives one value
            // per column as a 1 x nCols row. AllElements gives a 1 x 1 matrix. This is the reverse
            // of the orientation SumOfElements uses for the same option names.
            switch (RowColDir)
            {
                case RowColDirection.RowByRow:
                    ret_M = new KeyMatrix(M.nRows, 1);

                    for (int r = 0; r < M.nRows; r++)
                    {
                        // nHorizontal selects row r here; nVertical below selects column c.
                        arr = KeyMatrix.ToVector(M, MatrixAlignment.nHorizontal, r).toArray;
                        switch (AggrOpt)
                        {
                            case AggregateOption.nSum:
                                ret_M[r, 0] = arr.Sum();
                                break;
                            case AggregateOption.nMin:
                                ret_M[r, 0] = arr.Min();
                                break;
                            case AggregateOption.nMax:
                                ret_M[r, 0] = arr.Max();
                                break;
                            case AggregateOption.nAvg:
                                ret_M[r, 0] = arr.Average();
                                break;
                            default:
                                throw new Exception(RTCERR.err_invalid_option);
                        }
                    }
                    break;
                case RowColDirection.ColByCol:
                    ret_M = new KeyMatrix(1, M.nCols);

                    for (int c = 0; c < M.nCols; c++)
                    {
                        arr = KeyMatrix.ToVector(M, MatrixAlignment.nVertical, c).toArray;
                        switch (AggrOpt)
                        {
                            case AggregateOption.nSum:
                                ret_M[0, c] = arr.Sum();
                                break;
                            case AggregateOption.nMin:
                                ret_M[0, c] = arr.Min();
                                break;
                            case AggregateOption.nMax:
                                ret_M[0, c] = arr.Max();
                                break;
                            case AggregateOption.nAvg:
                                ret_M[0, c] = arr.Average();
                                break;
                            default:
                                throw new Exception(RTCERR.err_invalid_option);
                        }
                    }
                    break;
                case RowColDirection.AllElements:
                    {
                        ret_M = new KeyMatrix(1, 1);

                        // Reading order does not matter for these aggregates, apart from rounding
                        // in the sum.
                        double[] tmp_arr = KeyMatrix.MatrixToVector(M, RowColDirection.RowByRow).toArray;
                        switch (AggrOpt)
                        {
                            case AggregateOption.nSum:
                                ret_M[0, 0] = tmp_arr.Sum();
                                break;
                            case AggregateOption.nMin:
                                ret_M[0, 0] = tmp_arr.Min();
                                break;
                            case AggregateOption.nMax:
                                ret_M[0, 0] = tmp_arr.Max();
                                break;
                            case AggregateOption.nAvg:
                                ret_M[0, 0] = tmp_arr.Average();
                                break;
                            default:
                                throw new Exception(RTCERR.err_invalid_option);
                        }
                    }
                    break;
                default:
                    throw new Exception(RTCERR.err_invalid_option);
            }

            return ret_M;
        }

        /// <summary>
        /// Aggregates the matrix by columns' elements by each column. Default Value is summation operation.
        /// </summary>
        /// <param name="M"></param>
        /// <param name="AggrOptPerColumn">if this is null, it becomes Sum operation</param>
        /// <returns></returns>
        public static KeyMatrix AggregateMatrix(KeyMatrix M, AggregateOption[] AggrOptPerColumn)
        {
            // Unlike the direction overload, a null or empty M gives an empty matrix here instead
            // of an exception.
            if (M == null || M.IsEmpty)
                return new KeyMatrix();

            // A null or empty option array skips this length check and falls back to column sums
            // below. Otherwise there must be exactly one option per column.
            if (AggrOptPerColumn != null && AggrOptPerColumn.Length > 0 && M.nCols != AggrOptPerColumn.Length)
                throw new Exception(RTCERR.err_i_j_should_be_same);

            if (AggrOptPerColumn == null || AggrOptPerColumn.Length <= 0)
                return KeyMatrix.AggregateMatrix(M, RowColDirection.ColByCol, AggregateOption.nSum);

            KeyMatrix RetM = new KeyMatrix(1, M.nCols);

            for (int c = 0; c < M.nCols; c++)
            {
                KeyVector V = M.ColumnToVector(c);
                RetM[0, c] = KeyVector.Aggregate(V, AggrOptPerColumn[c]);
            }

            return RetM;
        }

        /// <summary>
        /// Aggregate a matrix by using specific method for each column.
        /// </summary>
        /// <param name="M"></param>
        /// <param name="AggrMthdPerColumn"></param>
        /// <returns></returns>
        static internal KeyMatrix AggregateMatrix_Multiple(KeyMatrix M, AggregateVector[] AggrMthdPerColumn)
        {
            if (M == null || M.IsEmpty)
                return new KeyMatrix();

            // Here a null array is an error; there is no default aggregate.
            if (AggrMthdPerColumn == null || M.nCols != AggrMthdPerColumn.Length)
                throw new Exception(RTCERR.err_invalid_matrix);

            KeyMatrix RetM = new KeyMatrix(1, M.nCols);

            for (int c = 0; c < M.nCols; c++)
            {
                KeyVector V = M.ColumnToVector(c);
                RetM[0, c] = AggrMthdPerColumn[c](V);
            }

            return RetM;
        }

        /// <summary>
        /// Aggregates the matrix by columns' elements by each column after partitioning rows.
        /// </summary>
        /// <param name="M"></param>
        /// <param name="GroupVector">partition vector.</param>
        /// <param name="AggrOptPerColumn"></param>
        /// <returns>
        /// 		|	3	-1	2	|
        ///         |	2	6	6	|
        /// Ex)     M	= 	|  -10	-5	4	| GroupVector = [ 1 1 2 1 2]
        ///         |	4	9	3	|
        ///         |	1	2	7	|
        ///         
        /// This procedure is as follows.
        /// 
        /// G1 = 1 1 0 1 0 =>  M[G1==1,] = MGroup_1 = 	|	3	-1	2	|
        ///                                             |	2	6	6	|
        ///                                             |	4	9	3	|
        ///                                             
        /// ret_1 = Aggregate(MGroup_1 , AggrOptPerColumn) = 	|	9	14	11	|
        /// 
        /// G2 = 0 0 1 0 1 => M[g2==1,] = MGroup_2 = 	|  -10	-5	4	|
        ///                                           |	1	2	7	|
        ///                                           
        /// ret_2 = Aggregate(MGroup_2 , AggrOptPerColumn) = 	| -9	-3	11	|
        /// 
        /// ret = 	|	9	14	11	|
        ///         | -9	-3	11	|
        ///       
        /// </returns> 
        static internal KeyMatrix AggregateMatrix_Multiple(KeyMatrix M, NumVector GroupVector, AggregateOption[] AggrOptPerColumn)
        {
            if (M == null || M.IsEmpty)
                return new KeyMatrix();

            // GroupVector must hold one group value per row of M.
            if (M.nRows != GroupVector.nLength)
                throw new Exception(RTCERR.err_i_j_should_be_same);

            if (AggrOptPerColumn != null && AggrOptPerColumn.Length > 0 && M.nCols != AggrOptPerColumn.Length)
                throw new Exception(RTCERR.err_i_j_should_be_same);

            Dictionary<int, NumVector> RowPartions = NumVector.FindGroups(GroupVector);

            KeyMatrix RetM = new KeyMatrix();

            // There is one output row per distinct group value, in the order the dictionary
            // enumerates its keys. The group values themselves are not in the result, so callers
            // can only tell the rows apart by that order. In the example above, groups 1 and 2
            // give the rows [9 14 11] and [-9 -3 11].
            foreach (var rIndK in RowPartions.Keys)
            {
                var rIndV = RowPartions[rIndK];
                KeyMatrix Mpartition = KeyMatrix.SelectRows(M, rIndV);

                // Each group's rows collapse to one 1 x nCols row, which is stacked under the rows
                // already built.
                RetM = KeyMatrix.AppendMatrix(RetM, AggregateMatrix(Mpartition, AggrOptPerColumn), MatrixAlignment.nVertical);
            }

            return RetM;
        }

        /// <summary>
        /// Aggregates the matrix by columns' elements by each columns after partitioning rows with M's each row values.
        /// </summary>
        /// <param name="M"></param>
        /// <param name="GroupVector"></param>
        /// <param name="AggrVector"></param>
        /// <returns></returns>
        static internal KeyMatrix AggregateMatrix_Multiple(KeyMatrix M, NumVector GroupVector, AggregateVector[] AggrVector)
        {
            if (M == null || M.IsEmpty)
                return new KeyMatrix();

            if (M.nRows != GroupVector.nLength)
                throw new Exception(RTCERR.err_i_j_should_be_same);

            if (AggrVector == null || M.nCols != AggrVector.Length)
                throw new Exception(RTCERR.err_i_j_should_be_same);

            Dictionary<int, NumVector> RowPartions = NumVector.FindGroups(GroupVector);

            KeyMatrix RetM = new KeyMatrix();

            // Same grouping as the AggregateOption overload, except that one delegate per column
            // does the aggregation.
            foreach (var rIndK in RowPartions.Keys)
            {
                var rIndV = RowPartions[rIndK];
                KeyMatrix Mpartition = KeyMatrix.SelectRows(M, rIndV);

                RetM = KeyMatrix.AppendMatrix(RetM, AggregateMatrix_Multiple(Mpartition, AggrVector), MatrixAlignment.nVertical);
            }

            return RetM;
        }

        /// <summary>
        /// Find the rows of matrix M matching the vector V.
        /// </summary>
        /// <param name="M"></param>
        /// <param name="V"></param>
        /// <param name="UseJoker"></param>
        /// <param name="JokerValue"></param>
        /// <returns></returns>
        static internal NumVector FindMatchingRows(KeyMatrix M, KeyVector V, bool UseJoker, double JokerValue = 0.0)
        {
            return Matrix<double>.FindMatchingRows<double>(M, V, UseJoker, JokerValue);
        }

        /// <summary>
        /// Find the rows of matrix M matching the rows of matrix N.
        /// </summary>
        /// <param name="M"></param>
        /// <param name="N"></param>
        /// <param name="UseJoker"></param>
        /// <param name="JokerValue"></param>
        /// <returns></returns>
        static internal NumMatrix FindMatchingRowsOf(KeyMatrix M, KeyMatrix N, bool UseJoker, double JokerValue = 0.0)
        {
            return Matrix<double>.FindMatchingRowPairs<double>(M, N, UseJoker, JokerValue);
        }

        /// <summary>
        /// Operate a mathematical operator on each elements of a matrix.
        /// </summary>
        /// <param name="M"></param>
        /// <param name="opr"></param>
        /// <returns></returns>
        static internal Matrix<Tout> OperateElementwise<Tout>(KeyMatrix M, SingleArgMathOperation<Tout, double> opr)
        {
            // The element type of the result is Tout, so the operation may change the type. The
            // wrappers below convert the result back to KeyMatrix.
            if (M == null || M.IsEmpty)
                throw new Exception(RTCERR.err_empty);

            Matrix<Tout> ret_M = new Matrix<Tout>(M.nRows, M.nCols);

            for (int r = 0; r < M.nRows; r++)
                for (int c = 0; c < M.nCols; c++)
                    ret_M[r, c] = opr.Invoke(M[r, c]);

            return ret_M;
        }

        /// <summary>
        /// Do sine opreation.
        /// </summary>
        /// <param name="M"></param>
        /// <returns></returns>
        static internal KeyMatrix Math_SinOpr(KeyMatrix M)
        {
            return new KeyMatrix(KeyMatrix.OperateElementwise(M, Math.Sin).toArray);
        }

        /// <summary>
        /// Do absolute opreation.
        /// </summary>
        /// <param name="M"></param>
        /// <returns></returns>
        static internal KeyMatrix Math_AbsOpr(KeyMatrix M)
        {
            return new KeyMatrix(KeyMatrix.OperateElementwise(M, Math.Abs).toArray);
        }

        /// <summary>
        /// Do ceiling opreation.
        /// </summary>
        /// <param name="M"></param>
        /// <returns></returns>
        static internal KeyMatrix Math_CeilOpr(KeyMatrix M)
        {
            return new KeyMatrix(KeyMatrix.OperateElementwise(M, Math.Ceiling).toArray);
        }

        /// <summary>
        /// Do floor opreation.
        /// </summary>
        /// <param name="M"></param>
        /// <returns></returns>
        static internal KeyMatrix Math_FloorOpr(KeyMatrix M)
        {
            return new KeyMatrix(KeyMatrix.OperateElementwise(M, Math.Floor).toArray);
        }

        /// <summary>
        /// Do round opreation.
        /// </summary>
        /// <param name="M"></param>
        /// <returns></returns>
        static internal KeyMatrix Math_RoundOpr(KeyMatrix M)
        {
            // Math.Round without a MidpointRounding argument rounds halves to the even neighbour:
            // 2.5 gives 2 and 3.5 gives 4.
            return new KeyMatrix(KeyMatrix.OperateElementwise(M, Math.Round).toArray);
        }

        /// <summary>
        /// Do mathematical opreations on each elements.
        /// </summary>
        /// <param name="M"></param>
        /// <param name="MathOpr"></param>
        /// <returns></returns>
        public static KeyMatrix OperationOnElements(KeyMatrix M, OperationOnScalar<double> MathOpr)
        {
            KeyMatrix N;
            {
                if (M == null || M.IsEmpty)
                    throw new Exception(RTCERR.err_empty);

                N = new KeyMatrix(M.nRows, M.nCols);
            }

            for (int r = 0; r < M.nRows; r++)
                for (int c = 0; c < M.nCols; c++)
                    N[r, c] = MathOpr(M[r, c]);

            return N;
        }

        /// <summary>
        /// Do mathematical opreations on each elements with some more conditions.
        /// </summary>
        /// <param name="M"></param>
        /// <param name="MathOpr"></param>
        /// <param name="OtherParameters"></param>
        /// <returns></returns>
        public static KeyMatrix OperationOnElements_OP(KeyMatrix M, OperationOnScalar_OP<double> MathOpr, params object[] OtherParameters)
        {
            KeyMatrix N;
            {
                if (M == null || M.IsEmpty)
                    throw new Exception(RTCERR.err_empty);

                N = new KeyMatrix(M.nRows, M.nCols);
            }

            for (int r = 0; r < M.nRows; r++)
                for (int c = 0; c < M.nCols; c++)
                    N[r, c] = MathOpr(M[r, c], OtherParameters);
            return N;
        }

        /// <summary>
        /// Find elements satisfied with the searching condition.
        /// </summary>
        /// <param name="M"></param>
        /// <param name="comp"></param>
        /// <param name="SearchValue"></param>
        /// <param name="RowInd"></param>
        /// <param name="ColInd"></param>
        /// <param name="IfFound"></param>
        public static void FindElements(KeyMatrix M, ComparisonOption comp, double SearchValue, out NumVector RowInd, out NumVector ColInd, out bool IfFound)
        {
            if (M == null || M.IsEmpty)
                throw new Exception(RTCERR.err_empty);

            IfFound = false;

            List<int> iL_row = new List<int>();
            List<int> iL_col = new List<int>();

            // Comparisons use exact double equality and ordering, so a NaN element matches only
            // NotEqual.
            switch (comp)
            {
                case ComparisonOption.Equal:
                    for (int r = 0; r < M.nRows; r++)
                        for (int c = 0; c < M.nCols; c++)
                            if (M[r, c] == SearchValue)
                            {
                                iL_row.Add(r);
                                iL_col.Add(c);
                            }
                    break;
                case ComparisonOption.NotEqual:
                    for (int r = 0; r < M.nRows; r++)
                        for (int c = 0; c < M.nCols; c++)
                            if (M[r, c] != SearchValue)
                            {
                                iL_row.Add(r);
                                iL_col.Add(c);
                            }
                    break;
                case ComparisonOption.Larger:
                    for (int r = 0; r < M.nRows; r++)
                        for (int c = 0; c < M.nCols; c++)
                            if (M[r, c] > SearchValue)
                            {
                                iL_row.Add(r);
                                iL_col.Add(c);
                            }
                    break;
                case ComparisonOption.Smaller:
                    for (int r = 0; r < M.nRows; r++)
                        for (int c = 0; c < M.nCols; c++)
                            if (M[r, c] < SearchValue)
                            {
                                iL_row.Add(r);
                                iL_col.Add(c);
                            }
                    break;
                case ComparisonOption.LargerOrEqual:
                    for (int r = 0; r < M.nRows; r++)
                        for (int c = 0; c < M.nCols; c++)
                            if (M[r, c] >= SearchValue)
                            {
                                iL_row.Add(r);
                                iL_col.Add(c);
                            }
                    break;
                case ComparisonOption.SmallerOrEqual:
                    for (int r = 0; r < M.nRows; r++)
                        for (int c = 0; c < M.nCols; c++)
                            if (M[r, c] <= SearchValue)
                            {
                                iL_row.Add(r);
                                iL_col.Add(c);
                            }
                    break;
                default:
                    throw new Exception(RTCERR.err_invalid_option);
            }

            // RowInd[k] and ColInd[k] together locate the k-th match, in row-major order. When
            // nothing matches, both come back empty and IfFound stays false.
            if (iL_row.Count() > 0)
            {
                IfFound = true;
                RowInd = new NumVector(iL_row.ToArray());
                ColInd = new NumVector(iL_col.ToArray());
            }
            else
            {
                RowInd = new NumVector();
                ColInd = new NumVector();
            }
        }

        /// <summary>
        /// Find elements satisfied with the searching condition.
        /// </summary>
        /// <param name="comp"></param>
        /// <param name="SearchValue"></param>
        /// <param name="RowInd"></param>
        /// <param name="ColInd"></param>
        /// <param name="IfFound"></param>
        public void FindElements(ComparisonOption comp, double SearchValue, out NumVector RowInd, out NumVector ColInd, out bool IfFound)
        {
            KeyMatrix.FindElements(this, comp, SearchValue, out RowInd, out ColInd, out IfFound);
        }

        /// <summary>
        /// Append V to M as a new last column (ColMode true) or a new last row (ColMode false).
        /// </summary>
        /// <param name="M"></param>
        /// <param name="V"></param>
        /// <param name="ColMode"></param>
        /// <returns></returns>
        static internal KeyMatrix AppendVector(KeyMatrix M, KeyVector V, bool ColMode = true)
        {
            Matrix<double> Mret = Matrix<double>.AppendVector(M, V, ColMode);
            if (Mret.IsEmpty)
                return new KeyMatrix();
            return new KeyMatrix(Mret.toArray);
        }

        /// <summary>
        /// Generate the matrix by combination of each vectors.
        /// </summary>
        /// <param name="ValueSets"></param>
        /// <returns></returns>
        static public KeyMatrix GenerateMatrixByCombinations(params KeyVector[] ValueSets)
        {
            Matrix<double> m = Matrix<double>.CartesianProduct<double>(ValueSets);
            return new KeyMatrix(m.toArray);
        }
    }
}
