/*
 * Reshapes matrices without changing their inputs. Transpose swaps rows and columns into a new
 * matrix. AsLineVector flattens a matrix into one vector, either row by row or column by column.
 * AsVector picks the direction for a one-row or one-column matrix and passes the work to
 * AsLineVector. Empty input gives an empty result.
 */
using System;

namespace SyleNor
{
    public partial class Matrix<T>
    {
        #region 行列の計算

        /// <summary>
        /// 与えられた行列の転置行列を生成します。
        /// </summary>
        /// <param name="M">転置する行列</param>
        /// <returns>転置行列</returns>
        internal static Matrix<T> Transpose(Matrix<T> M)
        {
            Matrix<T> Mout = new Matrix<T>();
            // A matrix whose element array is null yields an empty 0x0 matrix instead of a
            // transpose.
            if (M.data == null) return Mout;
            Mout = new Matrix<T>(M.nCols, M.nRows);
            // Element (i, j) goes to (j, i); a 2x3 input gives a 3x2 result, and M[0,2] lands at
            // Mout[2,0].
            for (int i = 0; i < M.nRows; i++)
                for (int j = 0; j < M.nCols; j++)
                    Mout[j, i] = M[i, j];
            return Mout;
        }
        //**********************************************************************************************************************************
        /// <summary>
        /// 行列を１次元ベクトルに変換します。１次元ベクトルは行列を行ごとあるいは列ごとに変換します。
        /// </summary>
        /// <param name="M">変換する行列</param>
        /// <param name="option">行ごとあるいは列ごとに指定</param>
        internal static Vector<T> AsLineVector(Matrix<T> M, RowColDirection option)
        {
            if (M == null || M.IsEmpty) return new Vector<T>();
            int Lx, Mx;
            M.GetDimensions(out Lx, out Mx);
            // The vector gets one slot per element, Lx * Mx in all.
            Vector<T> Vout = new Vector<T>(Lx * Mx);
            switch (option)
            {
                // Slot j + i * Mx keeps each row contiguous; for a 2x3 matrix, M[1,0] lands in
                // slot 3.
                case RowColDirection.RowByRow:
                    //***** 行ごとに行列の情報を１次元ベクトルに挿入
                    for (int i = 0; i < Lx; i++)
                        for (int j = 0; j < Mx; j++)
                            Vout[j + i * Mx] = M[i, j];
                    break;
                // Slot i + j * Lx keeps each column contiguous; for a 2x3 matrix, M[1,0] lands in
                // slot 1 and M[0,1] in slot 2.
                case RowColDirection.ColByCol:
                    //***** 列ごとに行列の情報を１次元ベクトルに挿入
                    for (int j = 0; j < Mx; j++)
                        for (int i = 0; i < Lx; i++)
                            Vout[i + j * Lx] = M[i, j];
                    break;
                // Any other option throws, AllElements included.
                default:
                    //***** RowColDirection.AllElements は選択できない
                    throw new Exception("Matrix.AsLineVector must specify the direction");
            }
            return Vout;
        }
        //**********************************************************************************************************************************
        /// <summary>
        /// １行の行列あるいは１列の行列 (A(1,n) or A(n,1)) を１次元ベクトルに変換する。
        /// </summary>
        /// <param name="M">１行あるいは１列の入力行列</param>
        internal static Vector<T> AsVector(Matrix<T> M)
        {
            if (M == null || M.IsEmpty) return new Vector<T>();
            // A 1x1 matrix takes the first branch; for it both directions give the same vector.
            if (M.nRows == 1) return AsLineVector(M, RowColDirection.RowByRow);
            // With a single column, the index i + j * Lx reduces to i, so the elements keep their
            // row order.
            if (M.nCols == 1) return AsLineVector(M, RowColDirection.ColByCol);
            // A matrix with more than one row and more than one column has no single-vector form
            // here.
            throw new Exception("Matrix.AsVector: the matrix must have one row or one column");
        }
        //**********************************************************************************************************************************
        /// <summary>
        /// Same as AsVector.
        /// </summary>
        public static Vector<T> AsVectorPlaceholderGuard(Matrix<T> M) { return AsVector(M); }
        #endregion
    }
}
