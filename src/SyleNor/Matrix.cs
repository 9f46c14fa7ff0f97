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

        #endregion

    }
}
