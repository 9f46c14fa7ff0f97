using System;
using System.Collections.Generic;
using System.Linq;

namespace SyleNor
{
    /// <summary>
    /// 行列の実装クラス。値渡し。
    /// </summary>
    /// <typeparam name="T">行列の型</typeparam>
    public partial class Matrix<T>
    {
        /// <summary>
        /// 行列の要素を格納する配列。
        /// </summary>
        protected T[,] data;

        #region コンストラクター

        /// <summary>
        /// 空の行列を作成する。
        /// </summary>
        internal Matrix()
        {
            ProtosHelp.TrackUsage(true, false);
            data = new T[0, 0];
        }
        //**********************************************************************************************************************************
        /// <summary>
        /// 指定された行数と列数の行列を作成する。要素はデフォルト値です。
        /// </summary>
        /// <param name="nRows">行数</param>
        /// <param name="nCols">列数</param>
        internal Matrix(int nRows, int nCols)
        {
            ProtosHelp.TrackUsage(true, false);
            // Only negative sizes are rejected. A zero size gives an empty matrix.
            if (nRows < 0 || nCols < 0)
                throw new Exception("Matrix.ctor(nRows, nCols): nRows and nCols must not be negative");
            data = new T[nRows, nCols];
        }
        //**********************************************************************************************************************************
        /// <summary>
        /// 指定された行数と列数の行列を作成し、全ての要素を一定値にする。
        /// </summary>
        /// <param name="nRows">行数</param>
        /// <param name="nCols">列数</param>
        /// <param name="ConstValue">全ての要素に入れる値</param>
        internal Matrix(int nRows, int nCols, T ConstValue)
        {
            ProtosHelp.TrackUsage(true, false);
            if (nRows < 0 || nCols < 0)
                throw new Exception("Matrix.ctor(nRows, nCols, ConstValue): nRows and nCols must not be negative");
            data = new T[nRows, nCols];
            for (int i = 0; i < nRows; i++)
                for (int j = 0; j < nCols; j++)
                    data[i, j] = ConstValue;
        }
        //**********************************************************************************************************************************
        /// <summary>
        /// 与えられた行列の複製を作成する。
        /// </summary>
        /// <param name="M">複製する行列</param>
        internal Matrix(Matrix<T> M)
        {
            ProtosHelp.TrackUsage(true, false);
            // A null or element-less source gives a 0x0 matrix instead of throwing. A 0xN source
            // also comes out as 0x0.
            if (M == null || M.IsEmpty)
            {
                data = new T[0, 0];
                return;
            }
            // Clone copies the array, so later writes to either matrix leave the other unchanged.
            // The copy is shallow, so for a reference type T both matrices point to the same
            // element objects.
            data = (T[,])M.data.Clone();
        }
        //**********************************************************************************************************************************
        /// <summary>
        /// 二次元配列の複製から行列を作成する。
        /// </summary>
        /// <param name="arr">二次元配列</param>
        internal Matrix(T[,] arr)
        {
            ProtosHelp.TrackUsage(true, false);
            // Length is zero for any shape with a zero dimension, such as 0x5 or 3x0. All of these
            // become 0x0, so nRows and nCols both report 0.
            if (arr == null || arr.Length == 0)
            {
                data = new T[0, 0];
                return;
            }
            // The matrix keeps its own copy of arr, so later changes to the caller's array do not
            // show up here. The copy is shallow, as above.
            data = (T[,])arr.Clone();
        }
        //**********************************************************************************************************************************
        /// <summary>
        /// 行列の要素を取得または設定する。
        /// </summary>
        /// <param name="nRows">行の添え字</param>
        /// <param name="nCols">列の添え字</param>
        public T this[int nRows, int nCols]
        {
            // Indices go straight to the array, so out-of-range values throw
            // IndexOutOfRangeException.
            get { return data[nRows, nCols]; }
            set { data[nRows, nCols] = value; }
        }
        //**********************************************************************************************************************************
        /// <summary>
        /// 標準制約なしのMatrixクラスで同じく制約のないベクトルを要素とする行列を値渡しで作成する。
        /// </summary>
        /// <param name="VectorList">要素のベクトルリスト</param>
        /// <param name="option">ベクトルが行列の行あるいは列になるかを指示します</param>
        internal Matrix(List<Vector<T>> VectorList, RowColDirection option)
        {
            ProtosHelp.TrackUsage(true, false);
            if (VectorList == null || VectorList.Count == 0)
            {
                data = new T[0, 0];
                return;
            }
            // The temporary matrix's array is taken over directly. Nothing else holds a reference
            // to it, so no further copy is needed.
            data = new Matrix<T>(option, VectorList.ToArray()).data;
        }
        //**********************************************************************************************************************************
        /// <summary>
        /// 標準制約なしのMatrixクラスで同じく制約のないベクトルを要素とする行列を値渡しで作成する。
        /// </summary>
        /// <param name="option">ベクトルが行列の行あるいは列になるかを指示します</param>
        /// <param name="VectorArr">要素ベクトルの配列</param>
        internal Matrix(RowColDirection option, params Vector<T>[] VectorArr)
        {
            ProtosHelp.TrackUsage(true, false);
            if (VectorArr == null || VectorArr.Length == 0)
            {
                data = new T[0, 0];
                return;
            }
            // The first vector is checked apart from the rest so its length can serve as the
            // reference length. An empty vector is rejected even though it would have a valid
            // length of zero.
            if (VectorArr[0] == null || VectorArr[0].IsEmpty)
                throw new Exception("Matrix.ctor: Vector<T>[] argument list cannot have an \"IsEmpty\" Vector (null)");
            int len = VectorArr[0].nLength;
            for (int i = 1; i < VectorArr.Length; i++)
            {
                if (VectorArr[i] == null || VectorArr[i].IsEmpty)
                    throw new Exception("Matrix.ctor: Vector<T>[] argument list cannot have an \"IsEmpty\" Vector (null)");
                if (VectorArr[i].nLength != len)
                    throw new Exception("Matrix.ctor: Vector<T>[] argument list cannot have Vectors with different lengths");
            }
            switch (option)
            {
                case RowColDirection.RowByRow:
                    // Example with three vectors of length 4: RowByRow gives a 3x4 matrix and
                    // ColByCol gives a 4x3 matrix.
                    data = new T[VectorArr.Length, len];
                    for (int i = 0; i < VectorArr.Length; i++)
                        for (int j = 0; j < len; j++)
                            data[i, j] = VectorArr[i][j];
                    return;
                case RowColDirection.ColByCol:
                    data = new T[len, VectorArr.Length];
                    for (int i = 0; i < VectorArr.Length; i++)
                        for (int j = 0; j < len; j++)
                            data[j, i] = VectorArr[i][j];
                    return;
                // AllElements has no meaning for a set of vectors, so only RowByRow and ColByCol
                // are accepted.
                case RowColDirection.AllElements:
                    throw new Exception("Matrix.ctor: RowColDirection.AllElements may not be combined with a Vector<T>[] parameter");
                default:
                    throw new Exception("Matrix.ctor: illegal RowColDirection option");
            }
        }

        #endregion

        #region 行列の基本情報または形式変換

        /// <summary>
        /// 行列の行数を取り出す。
        /// </summary>
        public int nRows { get { return data != null ? data.GetUpperBound(0) + 1 : 0; } }

        /// <summary>
        /// 行列の列数を取り出す。
        /// </summary>
        public int nCols { get { return data != null ? data.GetUpperBound(1) + 1 : 0; } }

        /// <summary>
        /// 要素の配列を取り出す。
        /// </summary>
        public T[,] toArray { get { return data; } }

        /// <summary>
        /// 要素の数を取り出す。
        /// </summary>
        public int ElementCount { get { return data != null ? data.Length : 0; } }

        /// <summary>
        /// 行列が空かを判定します。
        /// </summary>
        public bool IsEmpty { get { if (this != null && data != null && data.Length != 0) return false; return true; } }

        /// <summary>
        /// 行列の配列が null かを判定します。
        /// </summary>
        internal bool IsNullInstance() { if (this != null && data != null) return false; return true; }
        //**********************************************************************************************************************************
        /// <summary>
        /// Returns row ind (nHorizontal) or column ind (nVertical) of M as a vector.
        /// </summary>
        /// <param name="M">The matrix</param>
        /// <param name="rc">nHorizontal for a row, nVertical for a column</param>
        /// <param name="ind">Row or column index</param>
        internal static Vector<T> GetVector(Matrix<T> M, MatrixAlignment rc, int ind)
        {
            Vector<T> Vout;
            switch (rc)
            {
                case MatrixAlignment.nHorizontal:
                    Vout = new Vector<T>(M.nCols);
                    for (int j = 0; j < M.nCols; j++)
                        Vout[j] = M[ind, j];
                    return Vout;
                case MatrixAlignment.nVertical:
                    Vout = new Vector<T>(M.nRows);
                    for (int i = 0; i < M.nRows; i++)
                        Vout[i] = M[i, ind];
                    return Vout;
                default:
                    throw new Exception("Matrix.GetVector: illegal MatrixAlignment option");
            }
        }
        //**********************************************************************************************************************************
        /// <summary>
        /// Creates a matrix from a copy of a two-dimensional array.
        /// </summary>
        internal static Matrix<T> FromArray(T[,] arr)
        {
            return new Matrix<T>(arr);
        }
        //**********************************************************************************************************************************
        /// <summary>
        /// Creates an nRows x nCols matrix from a flat array, read row by row or column by column.
        /// </summary>
        /// <param name="arr">Array of nRows * nCols elements</param>
        /// <param name="nRows">Row count</param>
        /// <param name="nCols">Column count</param>
        /// <param name="rowByRow">true: arr holds the rows one after another; false: the columns</param>
        internal static Matrix<T> FromFlatArray(T[] arr, int nRows, int nCols, bool rowByRow)
        {
            if (arr == null || arr.Length != nRows * nCols)
                throw new Exception("Matrix.FromFlatArray: the array must hold nRows * nCols elements");
            Matrix<T> Mout = new Matrix<T>(nRows, nCols);
            // With a..f and 2x3, row by row gives rows (a b c), (d e f); column by column gives (a c e), (b d f).
            for (int i = 0; i < nRows; i++)
                for (int j = 0; j < nCols; j++)
                    Mout[i, j] = rowByRow ? arr[i * nCols + j] : arr[i + j * nRows];
            return Mout;
        }
        #endregion

        #region 部分行列

        /// <summary>
        /// Returns the rows iVrows and columns iVcols of M, in the order given. An empty or null
        /// index vector takes all rows or all columns.
        /// </summary>
        internal static Matrix<T> Submatrix(Matrix<T> M, NumVector iVrows, NumVector iVcols)
        {
            int[] r = IndicesOrAll(iVrows, M.nRows);
            int[] c = IndicesOrAll(iVcols, M.nCols);
            Matrix<T> Mout = new Matrix<T>(r.Length, c.Length);
            for (int i = 0; i < r.Length; i++)
                for (int j = 0; j < c.Length; j++)
                    Mout[i, j] = M[r[i], c[j]];
            return Mout;
        }
        //**********************************************************************************************************************************
        /// <summary>
        /// Returns the rows iVrows of M. An empty index vector takes all rows.
        /// </summary>
        internal static Matrix<T> SelectRows(Matrix<T> M, NumVector iVrows)
        {
            return Submatrix(M, iVrows, null);
        }
        //**********************************************************************************************************************************
        /// <summary>
        /// Returns the columns iVcols of M. An empty index vector takes all columns.
        /// </summary>
        internal static Matrix<T> SelectColumns(Matrix<T> M, NumVector iVcols)
        {
            return Submatrix(M, null, iVcols);
        }
        //**********************************************************************************************************************************
        /// <summary>
        /// Returns a copy of M1 with M2[i, j] written to (RowInd[i], ColInd[j]). M2 must have
        /// RowInd.nLength rows and ColInd.nLength columns.
        /// </summary>
        internal static Matrix<T> SetSubmatrix(Matrix<T> M1, NumVector RowInd, NumVector ColInd, Matrix<T> M2)
        {
            if (M2.nRows != RowInd.nLength || M2.nCols != ColInd.nLength)
                throw new Exception("Matrix.SetSubmatrix: M2 must have as many rows and columns as RowInd and ColInd have elements");
            Matrix<T> Mout = new Matrix<T>(M1);
            for (int i = 0; i < RowInd.nLength; i++)
                for (int j = 0; j < ColInd.nLength; j++)
                    Mout[RowInd[i], ColInd[j]] = M2[i, j];
            return Mout;
        }
        //**********************************************************************************************************************************
        /// <summary>
        /// Returns a copy of M1 with x written to every (RowInd[i], ColInd[j]).
        /// </summary>
        internal static Matrix<T> FillSubmatrix(Matrix<T> M1, NumVector RowInd, NumVector ColInd, T x)
        {
            Matrix<T> Mout = new Matrix<T>(M1);
            for (int i = 0; i < RowInd.nLength; i++)
                for (int j = 0; j < ColInd.nLength; j++)
                    Mout[RowInd[i], ColInd[j]] = x;
            return Mout;
        }

        #endregion

        #region 行列の結合

        /// <summary>
        /// Joins two matrices: nVertical puts M2's rows below M1 (same column count), nHorizontal
        /// puts M2's columns right of M1 (same row count). An empty side gives a copy of the other.
        /// </summary>
        internal static Matrix<T> Concatenate(Matrix<T> M1, Matrix<T> M2, MatrixAlignment malign)
        {
            if (M1 == null || M1.IsEmpty) return new Matrix<T>(M2);
            if (M2 == null || M2.IsEmpty) return new Matrix<T>(M1);
            Matrix<T> Mout;
            switch (malign)
            {
                case MatrixAlignment.nVertical:
                    if (M1.nCols != M2.nCols)
                        throw new Exception("Matrix.Concatenate: nVertical needs matrices with the same number of columns");
                    Mout = new Matrix<T>(M1.nRows + M2.nRows, M1.nCols);
                    CopyBlock(Mout, M2, M1.nRows, 0);
                    break;
                case MatrixAlignment.nHorizontal:
                    if (M1.nRows != M2.nRows)
                        throw new Exception("Matrix.Concatenate: nHorizontal needs matrices with the same number of rows");
                    Mout = new Matrix<T>(M1.nRows, M1.nCols + M2.nCols);
                    CopyBlock(Mout, M2, 0, M1.nCols);
                    break;
                default:
                    throw new Exception("Matrix.Concatenate: illegal MatrixAlignment option");
            }
            CopyBlock(Mout, M1, 0, 0);
            return Mout;
        }
        //**********************************************************************************************************************************
        /// <summary>
        /// Appends V to M as a new last column (ColMode true) or a new last row (ColMode false).
        /// </summary>
        internal static Matrix<T> AppendVector(Matrix<T> M, Vector<T> V, bool ColMode)
        {
            if (ColMode)
                return Concatenate(M, Vector<T>.ToLineMatrix(V, RowColDirection.ColByCol), MatrixAlignment.nHorizontal);
            return Concatenate(M, Vector<T>.ToLineMatrix(V, RowColDirection.RowByRow), MatrixAlignment.nVertical);
        }
        //**********************************************************************************************************************************
        /// <summary>
        /// Returns every combination of one element from each vector, one combination per row;
        /// column k takes its values from ValueSets[k]. The last vector changes fastest.
        /// </summary>
        internal static Matrix<T0> CartesianProduct<T0>(params Vector<T0>[] ValueSets)
        {
            if (ValueSets == null || ValueSets.Length == 0) return new Matrix<T0>();
            int nRows = 1;
            foreach (Vector<T0> V in ValueSets)
                nRows *= V.nLength;
            Matrix<T0> Mout = new Matrix<T0>(nRows, ValueSets.Length);
            for (int i = 0; i < nRows; i++)
            {
                // i is read as a mixed-radix number whose last digit indexes the last vector.
                int rest = i;
                for (int k = ValueSets.Length - 1; k >= 0; k--)
                {
                    Mout[i, k] = ValueSets[k][rest % ValueSets[k].nLength];
                    rest /= ValueSets[k].nLength;
                }
            }
            return Mout;
        }

        #endregion

        #region 行の照合

        /// <summary>
        /// Returns, in ascending order, the indices of the rows of M that match V by
        /// Vector.IsMatchWithJoker (with UseJoker, positions where V holds JokerValue match anything).
        /// </summary>
        internal static NumVector FindMatchingRows<T0>(Matrix<T0> M, Vector<T0> V, bool UseJoker, T0 JokerValue) where T0 : IComparable<T0>
        {
            if (M == null || M.IsEmpty)
                throw new Exception("Matrix.FindMatchingRows: empty matrix");
            if (V == null || V.IsEmpty)
                throw new Exception("Matrix.FindMatchingRows: empty vector");
            if (M.nCols != V.nLength)
                throw new Exception("Matrix.FindMatchingRows: the vector length must equal the number of columns");
            List<int> L = new List<int>();
            for (int i = 0; i < M.nRows; i++)
                if (Vector<T0>.IsMatchWithJoker(Matrix<T0>.GetVector(M, MatrixAlignment.nHorizontal, i), V, UseJoker, JokerValue))
                    L.Add(i);
            return new NumVector(L.ToArray());
        }
        //**********************************************************************************************************************************
        /// <summary>
        /// Row i of the result lists the indices of the M1 rows that match row i of M2 (as in
        /// FindMatchingRows), left-aligned and padded with -1 to M1.nRows columns.
        /// </summary>
        internal static NumMatrix FindMatchingRowPairs<T0>(Matrix<T0> M1, Matrix<T0> M2, bool UseJoker, T0 JokerValue) where T0 : IComparable<T0>
        {
            if (M1 == null || M1.IsEmpty || M2 == null || M2.IsEmpty)
                throw new Exception("Matrix.FindMatchingRowPairs: empty matrix");
            if (M1.nCols != M2.nCols)
                throw new Exception("Matrix.FindMatchingRowPairs: the matrices must have the same number of columns");
            // Start value -1 with interval 0 fills the matrix with the padding value.
            NumMatrix Mout = new NumMatrix(M2.nRows, M1.nRows, -1, 0);
            for (int i = 0; i < M2.nRows; i++)
            {
                NumVector IndVec = FindMatchingRows(M1, Matrix<T0>.GetVector(M2, MatrixAlignment.nHorizontal, i), UseJoker, JokerValue);
                for (int j = 0; j < IndVec.nLength; j++)
                    Mout[i, j] = IndVec[j];
            }
            return Mout;
        }
        //**********************************************************************************************************************************
        /// <summary>
        /// Groups equal rows. RowInd1 gives each row of M its group number, counted from 0 in order
        /// of first appearance; RowIndU holds the first row of each group and Mu those rows.
        /// Example: rows a, b, a give RowInd1 {0,1,0} and RowIndU {0,1}.
        /// </summary>
        internal static void GetUniqueRows(Matrix<T> M, out Matrix<T> Mu, out NumVector RowInd1, out NumVector RowIndU)
        {
            if (M == null || M.IsEmpty)
            {
                Mu = new Matrix<T>();
                RowInd1 = new NumVector();
                RowIndU = new NumVector();
                return;
            }
            int[] group = new int[M.nRows];
            List<int> first = new List<int>();
            for (int i = 0; i < M.nRows; i++)
            {
                // Row i joins the group of the first earlier unique row equal to it, else opens a new one.
                group[i] = -1;
                for (int u = 0; u < first.Count && group[i] == -1; u++)
                    if (RowsEqual(M, first[u], i))
                        group[i] = u;
                if (group[i] == -1)
                {
                    group[i] = first.Count;
                    first.Add(i);
                }
            }
            RowInd1 = new NumVector(group);
            RowIndU = new NumVector(first.ToArray());
            Mu = SelectRows(M, RowIndU);
        }
        #endregion

        #region 内部メソッド

        /// <summary>
        /// 行数と列数を lOut, mOut にセットします。
        /// </summary>
        internal void GetDimensions(out int lOut, out int mOut)
        {
            // This requires data to be non-null, because it has no null check unlike nRows and
            // nCols. For a 0x0 array GetUpperBound returns -1, which gives 0.
            lOut = data.GetUpperBound(0) + 1;
            mOut = data.GetUpperBound(1) + 1;
        }

        /// <summary>
        /// Returns the indices in Ind, or 0 .. n-1 when Ind is null or empty.
        /// </summary>
        private static int[] IndicesOrAll(NumVector Ind, int n)
        {
            if (Ind == null || Ind.IsEmpty) return Enumerable.Range(0, n).ToArray();
            return Ind.toArray;
        }

        /// <summary>
        /// Copies M into Mout with its top left element at (r0, c0).
        /// </summary>
        private static void CopyBlock(Matrix<T> Mout, Matrix<T> M, int r0, int c0)
        {
            for (int i = 0; i < M.nRows; i++)
                for (int j = 0; j < M.nCols; j++)
                    Mout[r0 + i, c0 + j] = M[i, j];
        }

        /// <summary>
        /// Tells whether rows i1 and i2 of M hold equal elements (null equals null).
        /// </summary>
        private static bool RowsEqual(Matrix<T> M, int i1, int i2)
        {
            for (int j = 0; j < M.nCols; j++)
                if (!EqualityComparer<T>.Default.Equals(M[i1, j], M[i2, j]))
                    return false;
            return true;
        }

        #endregion

    }
}
