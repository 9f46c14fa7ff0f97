using System;
using System.Collections.Generic;

namespace SyleNor
{
    /// <summary>
    /// Represents matrices which their entities are strings.
    /// </summary>
    public partial class TextMatrix : Matrix<string>
    {
        //Constructors

        /// <summary>
        /// Creates an empty TextMatrix object.
        /// </summary>
        public TextMatrix()
        {

        }

        /// <summary>
        /// Creates a TextMatrix object with the specified number of rows and columns.
        /// All elements of the created matrix are set to null.
        /// </summary>
        /// <param name="nRows">
        /// Number of rows of the matrix.
        /// </param>
        /// <param name="nCols">
        /// Number of columns of the matrix.
        /// </param>
        public TextMatrix(int nRows, int nCols) : base(nRows, nCols)
        {

        }

        /// <summary>
        /// For internal use only. Creates a deep cloned copy of the TextMatrix object.
        /// </summary>
        /// <param name="M">
        /// The TextMatrix object to be cloned.
        /// </param>
        internal TextMatrix(TextMatrix M) : base(M)
        {

        }

        /// <summary>
        /// For internal use only. Instantiates a TextMatrix object based on a two 
        /// dimensional string array.
        /// </summary>
        /// <param name="arr">
        /// A two dimensional string array.
        /// </param>
        internal TextMatrix(string[,] arr) : base(arr)
        {

        }

        /// <summary>
        /// For internal use only. Creates a TextMatrix object filled row by row with the 
        /// given elements.
        /// </summary>
        /// <param name="nRows">
        /// Number of rows of the matrix.
        /// </param>
        /// <param name="nCols">
        /// Number of columns of the matrix.
        /// </param>
        /// <param name="Elements">
        /// The elements, nRows * nCols of them, the first row first.
        /// </param>
        internal TextMatrix(int nRows, int nCols, params string[] Elements) : this(Matrix<string>.FromFlatArray(Elements, nRows, nCols, true).toArray)
        {

        }

        /// <summary>
        /// For internal use only. Instantiates a TextMatrix object based on 
        /// a list of TextVector objects and the specified option.
        /// </summary>
        /// <param name="VectorList">
        /// List of TextVector objects representing rows or columns of the matrix.
        /// </param>
        /// <param name="option">
        /// RowColDirection enumerator. If it is set to RowColDirection.Rows, each given
        /// TextVector will be assumed to be a row of the matrix, else, if it is set 
        /// to RowColDirection.Columns, each TextVector will be assumed to be a 
        /// column of the matrix.
        /// </param>
        internal TextMatrix(List<TextVector> VectorList, RowColDirection option)
        {
            // A null or empty list gives a 0 by 0 matrix instead of throwing, so callers can pass
            // an empty collection of vectors.
            if (VectorList == null || VectorList.Count == 0)
            {
                this.data = new string[0, 0];
                return;
            }

            // The array overload does the actual combining and only its data array is kept. The
            // shape rules for the vectors are therefore those of that overload.
            this.data = new TextMatrix(option, VectorList.ToArray()).data;
        }

        /// <summary>
        /// For internal use only. Creates a new matrix by combining the given 
        /// TextVector objects.
        /// </summary>
        /// <param name="option">
        /// RowColDirection enumerator. If it is set to RowColDirection.Rows, each given
        /// TextVector will be assumed to be a row of the matrix, else, if it is set 
        /// to RowColDirection.Columns, each TextVector will be assumed to be a 
        /// column of the matrix.
        /// </param>
        /// <param name="VectorArr">
        /// A (param) array (or list of arguments) of TextVector objects.
        /// </param>
        internal TextMatrix(RowColDirection option, params TextVector[] VectorArr)
        {
            // Combining and any size checks happen in the Matrix<string> constructor. This object
            // only keeps the resulting array.
            this.data = new Matrix<string>(option, VectorArr).toArray;
        }

        //Methods and Functions

        /// <summary>
        /// Returns a new empty TextMatrix object.
        /// </summary>
        /// <returns></returns>
        public static TextMatrix CreateEmptyMatrix()
        {
            return new TextMatrix();
        }

        /// <summary>
        /// Creates a new TextMatrix object with all elements equal to the 
        /// ConstValue argument.
        /// </summary>
        /// <param name="nRows">
        /// Number of rows of the new matrix.
        /// </param>
        /// <param name="nCols">
        /// Number of columns of the new matrix.
        /// </param>
        /// <param name="ConstValue">
        /// The constant value assigned to all the elements of the constructed matrix.
        /// </param>
        /// <returns>
        /// Returns a constant new TextMatrix object with all elements equal 
        /// to the the ConstValue argument.
        /// </returns>
        public static TextMatrix CreateConstantMatrix(int nRows, int nCols, string ConstValue = "")
        {
            // Zero rows or columns are accepted and give a matrix with no elements. Only negative
            // sizes throw.
            if (nRows < 0 || nCols < 0)
            {
                throw new Exception("Dimentions must be non negative integer numbers.");
            }

            // The constructor leaves every element null. The loop below replaces each of them, so
            // no null survives unless ConstValue itself is null.
            TextMatrix M = new TextMatrix(nRows, nCols);

            for (int i = 0; i < nRows; i++)
            {
                for (int j = 0; j < nCols; j++)
                {
                    // All cells refer to the one ConstValue instance. Strings are immutable, so
                    // assigning a new value to one cell later never changes the others.
                    M[i, j] = ConstValue;
                }
            }
            return M;
        }

        /// <summary>
        /// Returns a clone copy of the given TextMatrix.
        /// </summary>
        /// <param name="M">
        /// The TextMatrix object to be cloned.
        /// </param>
        /// <returns></returns>
        public static TextMatrix CloneMatrix(TextMatrix M)
        {
            return new TextMatrix(M);
        }

        /// <summary>
        /// Creates a new TextMatrix object with the specified number of rows 
        /// and columns and intializes it with the given elements.
        /// </summary>
        /// <param name="nRows">
        /// The number of rows of the new matrix.
        /// </param>
        /// <param name="nCols">
        /// The number of columns of the new matrix.
        /// </param>
        /// <param name="Elements">
        /// The elements of the new matrix. This argument can be given as a param 
        /// array (or list of arguments).
        /// </param>
        /// <returns></returns>
        public static TextMatrix CreateMatrixWithElements(int nRows, int nCols, params string[] Elements)
        {
            return new TextMatrix(nRows, nCols, Elements);
        }

        /// <summary>
        /// Takes a param array (or list of arguments) of TextVector objects and 
        /// record them into a new TextMatrix in the way specified by the RowColOpt 
        /// argument. If RowColOpt is set to RowColDirection.Rows, each given 
        /// TextVector will be taken as a row of the new matrix, otherwise (if it is 
        /// set to RowColDirection.Columns) each TextVector will be taken as a column of
        /// the new matrix.
        /// </summary>
        /// <param name="RowColOpt">
        /// RowColDirection enumerator. If it is set to RowColDirection.Rows, each given
        /// TextVector will be assumed to be a row of the matrix, else, if it is set 
        /// to RowColDirection.Columns, each TextVector will be assumed to be a column of 
        /// the matrix.
        /// </param>
        /// <param name="VectorArr">
        /// A (param) array (or list of arguments) of TextVector objects.
        /// </param>
        /// <returns></returns>
        public static TextMatrix VectorsToMatrix(RowColDirection RowColOpt, params TextVector[] VectorArr)
        {
            return new TextMatrix(RowColOpt, VectorArr);
        }

        /// <summary>
        /// For internal use only. Returns a string representation of the 
        /// given two dimensional string array.
        /// </summary>
        /// <param name="arr">
        /// The array to be represented in a string.
        /// </param>
        /// <returns></returns>
        internal static string GetMatrixInfo(string[,] arr)
        {
            // Each cell is right-aligned in a 15-character field. PadLeft never shortens, so
            // longer texts widen their cell and push later columns out of line.
            int sW = 15;
            string rd = "\r\n";

            //Checking if the array is not null  
            if (arr == null)
            {
                return "The given matrix is null";
            }

            // GetUpperBound(d) + 1 is the length of dimension d. A 0 by 0 array gives zero for
            // both, so the loops do not run and no rows are written.
            int nR = arr.GetUpperBound(0) + 1, nC = arr.GetUpperBound(1) + 1;
            string res = "";

            for (int i = 0; i < nR; i++)
            {
                for (int j = 0; j < nC; j++)
                {
                    // A null cell is printed as the word null. This makes it look the same as a
                    // cell whose text is the word null.
                    string tmp = arr[i, j] == null ? ("null").PadLeft(sW, ' ') : arr[i, j].PadLeft(sW, ' ');
                    res += tmp;
                }
                res += rd;
            }
            return res;
        }

        /// <summary>
        /// For internal use only. Returns a string representation of the 
        /// given TextMatrix object.
        /// </summary>
        /// <param name="M">
        /// The TextMatrix object to be represented in a string.
        /// </param>
        /// <returns></returns>
        internal static string FormatMatrix(TextMatrix M)
        {
            // M must not be null: reading M.data throws NullReferenceException before
            // GetMatrixInfo can report a null matrix.
            return GetMatrixInfo(M.data);
        }

        /// <summary>
        /// Returns a string representation of the current TextMatrix.
        /// </summary>
        public override string ToString()
        {
            return GetMatrixInfo(this.data);
        }

        /// <summary>
        /// Returns a clone copy of the current TextMatrix.
        /// </summary>
        /// <returns></returns>
        public TextMatrix Clone()
        {
            // This is built from the current data array through the array constructor, whereas the
            // static CloneMatrix goes through the copy constructor.
            return new TextMatrix(this.data);
        }

        /// <summary>
        /// Converts a two dimensional array of the type string into a new TextMatrix, 
        /// if possible.
        /// </summary>
        /// <param name="arr">
        /// A two dimensional array of the type string.
        /// </param>
        /// <returns></returns>
        public static TextMatrix ArrayToMatrix(string[,] arr)
        {
            Matrix<string> m = Matrix<string>.FromArray(arr);
            return new TextMatrix(m.toArray);
        }

        /// <summary>
        /// Converts the given one dimensional array of the type string and the given 
        /// number of rows and columns into a new TextMatrix object.
        /// </summary>
        /// <param name="arr">
        /// A one dimensional array of the type string.
        /// </param>
        /// <param name="RowCount">
        /// Number of rows of the converted matrix.
        /// </param>
        /// <param name="ColumnCount">
        /// Number of columns of the converted matrix.
        /// </param>
        /// <param name="ReadElementsRowByRow">
        /// If this argument is equal to true, then it is assumed that the elements 
        /// of the one dimensional array are read row by row, otherwise, the system assumes 
        /// the elements are read by column.
        /// </param>
        /// <returns></returns>
        public static TextMatrix OneDimArrayToMatrix(string[] arr, int RowCount, int ColumnCount, bool ReadElementsRowByRow = true)
        {
            // With arr holding a, b, c, d, e, f and a 2 by 3 shape, reading row by row gives rows
            // a b c and d e f. Reading by column gives rows a c e and b d f.
            Matrix<string> m = Matrix<string>.FromFlatArray(arr, RowCount, ColumnCount, ReadElementsRowByRow);
            return new TextMatrix(m.toArray);
        }

        /// <summary>
        /// Returns the transpose of the given TextMatrix.
        /// </summary>
        /// <param name="M">
        /// A TextMatrix object.
        /// </param>
        /// <returns></returns>
        public static TextMatrix Transpose(TextMatrix M)
        {
            // The result has M.nCols rows and M.nRows columns.
            Matrix<string> m = Matrix<string>.Transpose(M);
            return new TextMatrix(m.toArray);
        }

        /// <summary>
        /// Returns the transpose of the current TextMatrix.
        /// </summary>
        /// <returns></returns>
        public TextMatrix Transpose()
        {
            return Transpose(this);
        }

        /// <summary>
        /// Converts the given matrix into a TextVector.
        /// </summary>
        /// <param name="M">
        /// The matrix to be converted into a TextVector.
        /// </param>
        /// <param name="RCopt">
        /// If this argument is set to RowColDirection.Rows, each row of the given 
        /// matrix will be considered as a TextVector, otherwise (if it is set 
        /// to RowColDirection.Columns), each column of the given matrix 
        /// will be considered as a TextVector. Finally, all the constructed TextVectors will be concatinated into a 
        /// new bigger TextVector.
        /// </param>
        /// <returns></returns>
        public static TextVector MatrixToVector(TextMatrix M, RowColDirection RCopt)
        {
            // For a 2 by 2 matrix with rows a b and c d, Rows gives a, b, c, d and Columns gives
            // a, c, b, d.
            Vector<string> v = Matrix<string>.AsLineVector(M, RCopt);
            return new TextVector(v.toArray);
        }

        /// <summary>
        /// Converts the given one dimensional matrix into a TextVector.
        /// </summary>
        /// <param name="M">
        /// The one dimensional matrix to be converted into a TextVector.
        /// </param>
        /// <returns></returns>
        public static TextVector OneDimMatrixToVector(TextMatrix M)
        {
            Vector<string> v = Matrix<string>.AsVector(M);
            return new TextVector(v.toArray);
        }

        /// <summary>
        /// Converts the specified row or column of the given TextMatrix into a 
        /// TextVector.
        /// </summary>
        /// <param name="M">
        /// The matrix to be converted into a TextVector.
        /// </param>
        /// <param name="rc">
        /// MatrixAlignment enumerator. If it is set to MatrixAlignment.nHorizontal then the 
        /// argument ind is assumed to represent a row of the given matrix. Otherwise, the 
        /// argument ind will represent a column of the given matrix.
        /// </param>
        /// <param name="ind">
        /// If rc is set to MatrixAlignment.nHorizontal, ind represents a row 
        /// of the given matrix. Otherwise, the argument ind will represent a column 
        /// of the given matrix.
        /// </param>
        /// <returns></returns>
        public static TextVector ToVector(TextMatrix M, MatrixAlignment rc, int ind)
        {
            Vector<string> v = Matrix<string>.GetVector(M, rc, ind);
            return new TextVector(v.toArray);
        }

        /// <summary>
        /// Converts ths current matrix into a TextVector.
        /// </summary>
        /// <param name="RCopt">
        /// If this argument is set to RowColDirection.Rows, each row of the 
        /// given matrix will be considered as a TextVector, otherwise (if it is set to 
        /// RowColDirection.Columns), each column of the given matrix will 
        /// be considered as a TextVector. Finally, all the constructed 
        /// TextVectors will be concatinated into a new bigger TextVector.
        /// </param>
        /// <returns></returns>
        public TextVector ToVector(RowColDirection RCopt)
        {
            return MatrixToVector(this, RCopt);
        }

        /// <summary>
        /// Converts the specified row of the given matrix into a TextVector.
        /// </summary>
        /// <param name="M">
        /// The matrix to be converted into a TextVector.
        /// </param>
        /// <param name="ind">
        /// The row number.
        /// </param>
        /// <returns></returns>
        public static TextVector RowToVector(TextMatrix M, int ind)
        {
            // The empty check comes first, so nRows is read only from a matrix that has elements.
            // Indices are zero-based, so a 3-row matrix accepts 0, 1 and 2.
            if (M == null || M.IsEmpty)
            {
                throw new Exception("The given matrix is not valid.");
            }

            if (ind < 0)
            {
                throw new Exception("Row index is out of range.");
            }

            if (ind >= M.nRows)
            {
                throw new Exception("Row index is out of range.");
            }

            // nHorizontal selects a row here, matching the check against nRows above.
            return ToVector(M, MatrixAlignment.nHorizontal, ind);
        }

        /// <summary>
        /// Converts the specified row of the current matrix into a TextVector.
        /// </summary>
        /// <param name="ind">
        /// The row number.
        /// </param>
        /// <returns></returns>
        public TextVector RowToVector(int ind)
        {
            return RowToVector(this, ind);
        }

        /// <summary>
        /// Converts the specified column of the given matrix into a TextVector.
        /// </summary>
        /// <param name="M">
        /// The matrix to be converted into a TextVector.
        /// </param>
        /// <param name="ind">
        /// The column number.
        /// </param>
        /// <returns></returns>
        public static TextVector ColumnToVector(TextMatrix M, int ind)
        {
            // Same rules as RowToVector, checked against nCols instead: a 4-column matrix accepts
            // 0 through 3.
            if (M == null || M.IsEmpty)
            {
                throw new Exception("The given matrix is not valid.");
            }

            if (ind < 0)
            {
                throw new Exception("Column index is out of range.");
            }

            if (ind >= M.nCols)
            {
                throw new Exception("Column index is out of range.");
            }

            // nVertical selects a column, matching the check against nCols above.
            return ToVector(M, MatrixAlignment.nVertical, ind);
        }

        /// <summary>
        /// Converts the specified column of the current matrix into a TextVector.
        /// </summary>
        /// <param name="ind">
        /// The column number.
        /// </param>
        /// <returns></returns>
        public TextVector ColumnToVector(int ind)
        {
            return ColumnToVector(this, ind);
        }

        /// <summary>
        /// Partitimes the given matrix based on two inputed NumVector objects. Rows and columns of the given matrix 
        /// with indices specified by iVrows and iVcols will constitute the new matrix.
        /// </summary>
        /// <param name="M">
        /// The matrix to be partitioned.
        /// </param>
        /// <param name="iVrows">
        /// The rows of the given matrix which will constitute the new matrix.
        /// </param>
        /// <param name="iVcols">
        /// The columns of the given matrix which will constitute the new matrix.
        /// </param>
        /// <returns>
        /// A new partitioned TextMatrix object.
        /// </returns>
        public static TextMatrix MatrixPartition(TextMatrix M, NumVector iVrows, NumVector iVcols)
        {
            Matrix<string> m = Matrix<string>.Submatrix(M, iVrows, iVcols);
            return new TextMatrix(m.toArray);
        }

        /// <summary>
        /// Partitimes the given matrix based on the inputed NumVector object. Rows specified with iVrows will 
        /// constitute the new matrix.
        /// </summary>
        /// <param name="M">
        /// The matrix from which the rows will be selected.
        /// </param>
        /// <param name="iVrows">
        /// The rows of the given matrix which will constitute the new matrix.
        /// </param>
        /// <returns></returns>
        public static TextMatrix SelectRows(TextMatrix M, NumVector iVrows)
        {
            Matrix<string> m = Matrix<string>.SelectRows(M, iVrows);
            return new TextMatrix(m.toArray);
        }

        /// <summary>
        /// Partitimes the given matrix based on the inputed NumVector object. Rows specified with 
        /// iVrows will constitute the new matrix.
        /// </summary>
        /// <param name="M">
        /// The matrix from which the rows will be selected.
        /// </param>
        /// <param name="iVrows">
        /// The rows of the given matrix which will constitute the new matrix.
        /// </param>
        /// <returns></returns>
        [Obsolete]
        public static TextMatrix RowPartition(TextMatrix M, NumVector iVrows)
        {
            // This has the same body as SelectRows, and both end in Matrix<string>.SelectRows.
            Matrix<string> m = Matrix<string>.SelectRows(M, iVrows);
            return new TextMatrix(m.toArray);
        }

        /// <summary>
        /// Partitimes the current matrix based on the inputed NumVector object. Rows specified 
        /// with iVrows will constitute the new matrix.
        /// </summary>
        /// <param name="iVrows">
        /// The rows of the given matrix which will constitute the new matrix.
        /// </param>
        /// <returns></returns>
        public TextMatrix SelectRows(NumVector iVrows)
        {
            return SelectRows(this, iVrows);
        }

        /// <summary>
        /// Partitimes the given matrix based on the inputed NumVector object. Columns specified 
        /// with iVcols will constitute the new matrix.
        /// </summary>
        /// <param name="M">
        /// The matrix from which the columns will be selected.
        /// </param>
        /// <param name="iVcols">
        /// The columns of the given matrix which will constitute the new matrix.
        /// </param>
        /// <returns></returns>
        public static TextMatrix SelectColumns(TextMatrix M, NumVector iVcols)
        {
            Matrix<string> m = Matrix<string>.SelectColumns(M, iVcols);
            return new TextMatrix(m.toArray);
        }

        /// <summary>
        /// Partitimes the current matrix based on the inputed NumVector object. Columns specified 
        /// with iVcols will constitute the new matrix.
        /// </summary>
        /// <param name="iVcols">
        /// The columns of the given matrix which will constitute the new matrix.
        /// </param>
        /// <returns></returns>
        public TextMatrix SelectColumns(NumVector iVcols)
        {
            return SelectColumns(this, iVcols);
        }

        /// <summary>
        /// Assignes a matrix to a submatrix (partition) of the given matrix M1. The elements of M2 are assigned 
        /// respectively to the elements of M1 (to the submatrix) specified by RowInd and ColInd.
        /// </summary>
        /// <param name="M1">
        /// The big matrix in which another matrix should be inserted.
        /// </param>
        /// <param name="RowInd">
        /// The rows of the matrix M1 which should be reassigned.
        /// </param>
        /// <param name="ColInd">
        /// The columns of the matrix M1 which should be reassigned.
        /// </param>
        /// <param name="M2">
        /// The matrix whose elements will be assigned to the given submatrix in M1.
        /// </param>
        /// <returns></returns>
        public static TextMatrix AssignMatrixToPartition(TextMatrix M1, NumVector RowInd, NumVector ColInd, TextMatrix M2)
        {
            Matrix<string> m = Matrix<string>.SetSubmatrix(M1, RowInd, ColInd, M2);
            return new TextMatrix(m.toArray);
        }

        /// <summary>
        /// Assigns the scalar number x to the given sub-matrix in the given big matrix M1.
        /// </summary>
        /// <param name="M1">
        /// The big matrix in which the scalar number x should be assigned to a sub-matrix 
        /// specified by RowInd and ColInd.
        /// </param>
        /// <param name="RowInd">
        /// The rows of the matrix M1 which should be reassigned.
        /// </param>
        /// <param name="ColInd">
        /// The columns of the matrix M1 which should be reassigned.
        /// </param>
        /// <param name="x">
        /// The scalar number which should be assigned to the given sub-matrix.
        /// </param>
        /// <returns></returns>
        public static TextMatrix AssignScalarToPartition(TextMatrix M1, NumVector RowInd, NumVector ColInd, string x)
        {
            Matrix<string> m = Matrix<string>.FillSubmatrix(M1, RowInd, ColInd, x);
            return new TextMatrix(m.toArray);
        }

        /// <summary>
        /// Finds the set of unique elements of the given matrix.
        /// </summary>
        /// <param name="M1">
        /// The matrix whose unique elements are to be found.
        /// </param>
        /// <param name="Mu">
        /// The matrix of unique elements of the given matrix M1.
        /// </param>
        /// <param name="RowInd1">
        /// Relation between M1 and Mu by indices. For example, if ind1=RowInd1[p], 
        /// then M1.RowToMatrix(ind1).isEqualtTo(Mu.RowToMatrix(p)).
        /// </param>
        /// <param name="RowIndU">
        /// Relation between Mu and M1 by indices. For example, if indU=RowIndU[p], 
        /// then M1.RowToMatrix(ind[p]).isEqualtTo(Mu.RowToMatrix(indU)).
        /// </param>
        public static void UniqueRows
        (TextMatrix M1,
        out TextMatrix Mu, out NumVector RowInd1, out NumVector RowIndU)
        {
            // GetUniqueRows assigns m through its out parameter. Mu is then rebuilt as a
            // TextMatrix from that result.
            Matrix<string> m = new Matrix<string>();
            Matrix<string>.GetUniqueRows(M1, out m, out RowInd1, out RowIndU);
            Mu = new TextMatrix(m.toArray);
        }

        /// <summary>
        /// For internal use only.
        /// </summary>
        /// <param name="M">The text matrix to be converted.</param>
        /// <param name="dicts">One dictionary per column, mapping texts to numbers.</param>
        /// <param name="allowNulls">If true, null elements are replaced by nullValue.</param>
        /// <param name="nullValue">The number assigned to null elements.</param>
        /// <returns></returns>
        internal static NumMatrix ConvertWithDictionaries(TextMatrix M, Dictionary<string, int>[] dicts, bool allowNulls, int nullValue = 0)
        {
            NumMatrix tmp;
            //Checking that the given matrices are valid or not

            if (M == null || M.IsEmpty)
            {
                throw new Exception("The given matrix is not valid.");
            }
            // At least one dictionary per column is required, and extra dictionaries beyond nCols
            // are ignored. A null entry inside the array is not checked here and throws
            // NullReferenceException at its first lookup.
            if (dicts == null || dicts.Length < M.nCols)
            {
                throw new Exception("Invalid dictionary.");
            }

            // The result has the same shape as M, with one number per text cell.
            tmp = new NumMatrix(M.nRows, M.nCols);

            for (int i = 0; i < M.nRows; i++)
            {
                for (int j = 0; j < M.nCols; j++)
                {
                    // The null test has to come before the dictionary lookup, because ContainsKey
                    // throws ArgumentNullException on a null key. With allowNulls set, a null cell
                    // becomes nullValue without consulting the column's dictionary.
                    if (M[i, j] == null && allowNulls == true)
                    {
                        tmp[i, j] = nullValue;
                        continue;
                    }
                    else if (M[i, j] == null && allowNulls == false)
                    {
                        throw new Exception("The matrix has not been cleaned and contains null values. " + "Please clean all rows and columns which contain at least one null value.");
                    }
                    // Each column j is looked up only in its own dictionary dicts[j]. A text
                    // missing from it stops the whole conversion with an exception, and no partial
                    // matrix is returned. For example, with dicts[0] mapping "red" to 1 and "blue"
                    // to 2, a cell "blue" in column 0 becomes 2 and "green" throws.
                    if (dicts[j].ContainsKey(M[i, j]))
                    {
                        tmp[i, j] = dicts[j][M[i, j]];
                    }
                    else
                    {
                        throw new Exception("Couldn't find a category.");
                    }
                }
            }
            return tmp;
        }

        /// <summary>
        /// For internal use only.
        /// </summary>
        /// <param name="M">The text matrix.</param>
        /// <param name="V">The text vector to be matched.</param>
        /// <param name="option">Matching option.</param>
        /// <param name="allValue">The value standing for all values.</param>
        /// <returns></returns>
        internal static NumVector FindMatchingRows(TextMatrix M, TextVector V, bool option, string allValue = "ALL")
        {
            // allValue is passed on unchanged. Per its parameter description, it stands for any
            // value when rows of M are matched against V.
            return Matrix<string>.FindMatchingRows(M, V, option, allValue);
        }

        /// <summary>
        /// For internal use only.
        /// </summary>
        /// <param name="M1">The text matrix.</param>
        /// <param name="M2">The text matrix to be matched.</param>
        /// <param name="option">Matching option.</param>
        /// <param name="allValue">The value standing for all values.</param>
        /// <returns></returns>
        internal static NumMatrix FindMatchingRowsOf(TextMatrix M1, TextMatrix M2, bool option, string allValue = "ALL")
        {
            return Matrix<string>.FindMatchingRowPairs(M1, M2, option, allValue);
        }

        /// <summary>
        /// For internal use only.
        /// </summary>
        /// <param name="M">The text matrix to be converted.</param>
        /// <param name="textToNum">Per column, the dictionaries mapping texts to numbers.</param>
        /// <param name="numToText">Per column, the dictionaries mapping numbers to texts.</param>
        /// <param name="option">Conversion option.</param>
        /// <param name="startValue">The number the conversion starts with.</param>
        /// <returns></returns>
        internal static NumMatrix EncodeColumnsWithMaps(TextMatrix M, out Dictionary<string, int>[] textToNum, out Dictionary<int, string>[] numToText, bool option, int startValue = 0)
        {
            if (M == null || M.IsEmpty)
            {
                throw new Exception("The given matrix is not valid.");
            }
            // Each column is factorized on its own, so the same text in two columns can receive
            // different numbers. textToNum[j] and numToText[j] belong to column j only and must be
            // read per column.
            textToNum = new Dictionary<string, int>[M.nCols];
            numToText = new Dictionary<int, string>[M.nCols];

            NumVector v;
            NumMatrix m = new NumMatrix(M.nRows, M.nCols);

            for (int j = 0; j < M.nCols; j++)
            {
                TextVector tv = ToVector(M, MatrixAlignment.nVertical, j);
                // The same startValue is handed to every column rather than continuing from the
                // previous column's codes.
                v = TextVector.FactorizeToNumbers(tv, option, out Dictionary<string, int> colTextToNum, out Dictionary<int, string> colNumToText, startValue);

                textToNum[j] = colTextToNum;
                numToText[j] = colNumToText;
                for (int k = 0; k < M.nRows; k++)
                {
                    // v is expected to hold one entry per row of M, in row order, so it fills
                    // column j directly.
                    m[k, j] = v[k];
                }
            }
            return m;
        }

        /// <summary>
        /// For internal use only.
        /// </summary>
        /// <param name="M">The text matrix to be converted.</param>
        /// <param name="dicts">One dictionary per column, mapping texts to numbers.</param>
        /// <param name="startValue">The number the conversion starts with.</param>
        /// <returns></returns>
        internal static NumMatrix ApplyColumnDictionaries(TextMatrix M, Dictionary<string, int>[] dicts, int startValue = 0)
        {
            if (M == null || M.IsEmpty)
            {
                throw new Exception("The given matrix is not valid.");
            }
            // Same rule as ConvertWithDictionaries: at least one dictionary per column, with
            // extras ignored. How nulls and unknown texts are treated is left to
            // EncodeWithDictionary.
            if (dicts == null || dicts.Length < M.nCols)
            {
                throw new Exception("Invalid dictionary.");
            }
            NumMatrix tmp = new NumMatrix(M.nRows, M.nCols);
            TextVector v;
            Dictionary<string, int> dict = null;

            for (int j = 0; j < M.nCols; j++)
            {
                v = ToVector(M, MatrixAlignment.nVertical, j);
                dict = dicts[j];

                NumVector tmpN = TextVector.EncodeWithDictionary(v, dict, startValue);
                // tmpN is read by row index, so it must hold one value per row of M.
                for (int i = 0; i < M.nRows; i++)
                {
                    tmp[i, j] = tmpN[i];
                }
            }
            return tmp;
        }

        /// <summary>
        /// For internal use only.
        /// </summary>
        /// <param name="M">The text matrix to be converted.</param>
        /// <param name="dicts">One dictionary per column, mapping texts to numbers.</param>
        /// <param name="reverseDicts">Per column, the dictionaries mapping numbers to texts.</param>
        /// <param name="startValue">The number the conversion starts with.</param>
        /// <returns></returns>
        internal static NumMatrix EncodeColumnsReturningReverseMaps(TextMatrix M, Dictionary<string, int>[] dicts, out Dictionary<int, string>[] reverseDicts, int startValue = 0)
        {
            if (M == null || M.IsEmpty)
            {
                throw new Exception("The given matrix is not valid.");
            }
            if (dicts == null || dicts.Length < M.nCols)
            {
                throw new Exception("Invalid dictionary.");
            }
            // One reverse map is created per column of M, even when dicts holds more entries than
            // that.
            reverseDicts = new Dictionary<int, string>[M.nCols];
            NumMatrix tmp = new NumMatrix(M.nRows, M.nCols);
            TextVector v;
            Dictionary<string, int> dict = null;

            for (int j = 0; j < M.nCols; j++)
            {
                v = ToVector(M, MatrixAlignment.nVertical, j);
                dict = dicts[j];

                Dictionary<int, string> reverseDict;
                NumVector tmpN = TextVector.EncodeWithReverseMap(v, dict, out reverseDict, startValue);

                // reverseDicts[j] belongs to column j and is filled in the same pass as that
                // column's codes.
                reverseDicts[j] = reverseDict;
                for (int i = 0; i < M.nRows; i++)
                {
                    tmp[i, j] = tmpN[i];
                }
            }
            return tmp;
        }

        /// <summary>
        /// For internal use only. Converts the elements of the given text matrix 
        /// into integer numbers.
        /// </summary>
        /// <param name="M">The text matrix to be converted.</param>
        /// <param name="nullValue">The number assigned to null elements.</param>
        /// <returns></returns>
        internal static NumMatrix ToIntMatrix(TextMatrix M, int nullValue = 0)
        {
            // Any failure inside, including a FormatException or OverflowException from
            // Convert.ToInt32, is rethrown as a plain Exception carrying only the original
            // message. Callers cannot catch the specific type, and no inner exception is kept.
            try
            {
                if (M == null || M.IsEmpty)
                {
                    // The other conversions here throw on a null or empty matrix, but this one
                    // returns an empty NumMatrix.
                    return new NumMatrix();
                }

                NumMatrix tmp = new NumMatrix(M.nRows, M.nCols);

                for (int i = 0; i < M.nRows; i++)
                {
                    for (int j = 0; j < M.nCols; j++)
                    {
                        // Convert.ToInt32 turns a null string into 0, so nulls are caught here
                        // first. This is what lets a nonzero nullValue mark missing cells apart
                        // from genuine zeros.
                        if (M[i, j] == null)
                        {
                            tmp[i, j] = nullValue;
                        }
                        else
                        {
                            // Parsing follows the current culture and accepts surrounding white
                            // space and a leading sign, so " -7 " gives -7. A value such as "3.5",
                            // "abc" or one beyond the Int32 range aborts the whole conversion.
                            tmp[i, j] = Convert.ToInt32(M[i, j]);
                        }
                    }
                }
                return tmp;
            }
            catch (Exception ex)
            {
                throw new Exception("The matrix could not be converted into integer numbers. " + ex.Message);
            }
        }

        /// <summary>
        /// For internal use only.
        /// </summary>
        /// <param name="M">The text matrix to be partitioned.</param>
        /// <param name="colInd">The columns whose values are collected per group.</param>
        /// <param name="Mu">The unique rows of the remaining columns.</param>
        /// <param name="RowsMat">For each unique row, the matching rows of the columns colInd.</param>
        /// <param name="rowGroups">For each unique row, the indices of the matching rows.</param>
        internal static void PartitionByColumnValues(TextMatrix M, NumVector colInd,
        out TextMatrix Mu, out TextMatrix[] RowsMat, out Dictionary<int, NumVector> rowGroups)
        {
            //Checking that the given matrices form a meaningful value
            if (M == null || M.IsEmpty)
            {
                throw new Exception("The given matrix is not valid.");
            }

            // Duplicate indices are rejected before any selection, so each requested column
            // appears once in the per-group matrices.
            if (NumVector.IsUnique(colInd) == false)
            {
                throw new Exception("The col_indexes contain duplicate values. Col_indexes" + " must be unique.");
            }

            NumVector iVall = new NumVector(0, 1, M.nCols);  
            // Every index in colInd must belong to iVall, the full column set from which the key
            // columns are derived.
            if (NumVector.IfV2containsV1(colInd, iVall) == false)
            {
                throw new Exception("col_indexes should only contain index values from col 1 to the number of " + "columns of the matrix.");
            }

            // The key columns are whatever colInd leaves out. colInd picks the values collected
            // per group, and everything else defines the groups.
            NumVector uInd = NumVector.SetDifference(iVall, colInd);
            TextMatrix keyColumns = SelectColumns(M, uInd);

            TextMatrix uniqueKeyRows;

            NumVector groupOfRow, firstRowOfGroup;
            // Rows of M that agree on every column outside colInd fall into one group. Mu holds
            // one row per distinct combination of those key columns.
            UniqueRows(keyColumns, out uniqueKeyRows, out groupOfRow, out firstRowOfGroup);
            // rowGroups is keyed by unique-row index and lists the rows of M in that group. For
            // example, if the key columns of rows 0, 1 and 2 read x, y, x, there are two groups:
            // one holds rows 0 and 2, the other holds row 1.
            rowGroups = NumVector.FindGroups(groupOfRow);

            // valueColumns is taken from M, not from keyColumns, so it carries exactly the colInd columns that
            // were left out of the grouping key.
            TextMatrix valueColumns = SelectColumns(M, colInd);

            RowsMat = new TextMatrix[uniqueKeyRows.nRows];

            for (int i = 0; i < uniqueKeyRows.nRows; i++)
            {
                // The loop needs a key in rowGroups for every index from 0 to Mu.nRows - 1, since
                // a missing key makes the dictionary indexer throw KeyNotFoundException.
                // RowsMat[i] holds only the colInd columns of the rows in group i.
                RowsMat[i] = SelectRows(valueColumns, rowGroups[i]);
            }
            Mu = uniqueKeyRows;
        }

        /// <summary>
        /// For internal use only.
        /// </summary>
        /// <param name="M">The text matrix.</param>
        /// <param name="V">The text vector to be combined with the matrix.</param>
        /// <param name="option">Combination option.</param>
        /// <returns></returns>
        internal static TextMatrix CombineWithVector(TextMatrix M, TextVector V, bool option = true)
        {
            Matrix<string> tmp = Matrix<string>.AppendVector(M, V, option);
            // An empty result is returned as a new empty TextMatrix without reading its array.
            if(tmp.IsEmpty)
            {
                return new TextMatrix();
            }

            return new TextMatrix(tmp.toArray);
        }

        /// <summary>
        /// Generalized Cartesian product for the given TextVectors ValueSets. 
        /// In other words, all the possible combinations of the elements 
        /// of TextVector objects will be found. Finally, the result 
        /// will be summarized into a new matrix.
        /// </summary>
        /// <param name="ValueSets">
        /// An array (or list) of TextVector objects whose all possible combinations 
        /// are to be computed.
        /// </param>
        /// <returns></returns>
        public static TextMatrix GenerateMatrixByCombinations(
            params TextVector[] ValueSets)
        {
            // The result holds one row per combination, so its row count is the product of the
            // vector lengths. Vectors of length 2, 3 and 4 give 24 rows, and the count multiplies
            // with each added vector.
            Matrix<string> m = Matrix<string>.CartesianProduct(ValueSets);
            return new TextMatrix(m.toArray);
        }

        /// <summary>
        /// Creates a new TextMatrix object by combining the rows or columns (according to the alignment 
        /// option given) of the two given TextMatrices.
        /// </summary>
        /// <param name="M1">
        /// One of the two TextMatrices to be merged to form a new matrix in a specific alignment.
        /// </param>
        /// <param name="M2">
        /// One of the two TextMatrices to be merged to form a new matrix in a specific alignment.
        /// </param>
        /// <param name="malign">
        /// MatrixAlignment enumerator. This argument specifies the way the matrices are to be combined 
        /// (whether are to be combined to form a taller matrix or they are to form a wider matrix).
        /// </param>
        /// <returns></returns>
        public static TextMatrix AppendMatrix
        (TextMatrix M1, TextMatrix M2, MatrixAlignment malign)
        {
            return new TextMatrix(Matrix<string>.Concatenate(M1, M2, malign).toArray);
        }

        /// <summary>
        /// Creates a new TextMatrix object by appending the rows or columns of the inputed TextMatrix to the 
        /// current TextMatrix, according to the alignment option given.
        /// </summary>
        /// <param name="M2">
        /// One of the two TextMatrix objects to be merged to form a new matrix in a specific alignment. 
        /// The other matrix is the current TextMatrix.
        /// </param>
        /// <param name="malign">
        /// MatrixAlignment enumerator. This argument specifies the way the matrices are to be combined 
        /// (whether are to be combined to form a taller matrix or a wider matrix).
        /// </param>
        /// <returns></returns>
        public TextMatrix AppendMatrix(TextMatrix M2, MatrixAlignment malign)
        {
            return AppendMatrix(this, M2, malign);
        }
    }
}
