/*
 * Pairs a grid of integer cells with one integer header per column. Both are sized or checked
 * together at construction, and reads and writes are then forwarded to them.
 */
namespace LabeledNumeric
{
    internal class NumericLabeledMatrix
    {
        private SyleNor.NumMatrix cells;
        private SyleNor.NumVector headers;

        /// <summary>
        /// Leaves cells and headers null, and no member of this class assigns them later.
        /// </summary>
        public NumericLabeledMatrix()
        {
        }

        public NumericLabeledMatrix(int rows, int cols)
        {
            if ((rows <= 0) || (cols <= 0))
            {
                throw new RangeErrors.NonPositiveSizeException();
            }
            // Headers get one slot per column, so a 2-by-3 size yields three headers.
            headers = new SyleNor.NumVector(cols);
            cells = new SyleNor.NumMatrix(rows, cols);
        }

        public NumericLabeledMatrix(int[,] matrix, int[] columnHeaders)
        {
            if ((matrix == null) || (columnHeaders == null))
            {
                throw new NullErrors.NullArgumentException();
            }
            // GetUpperBound(1) is the last column index, so a 3-by-4 array gives 3 and needs
            // exactly four headers.
            if (matrix.GetUpperBound(1) != (columnHeaders.Length - 1))
            {
                throw new DimensionErrors.ColumnCountException();
            }
            cells = new SyleNor.NumMatrix(matrix);
            headers = new SyleNor.NumVector(columnHeaders);
        }

        /// <summary>
        /// Row and column indices go straight to the cells indexer with no checks here.
        /// </summary>
        public int GetCell(int row, int col) =>
            cells[row, col];

        public void SetCell(int row, int col, int value)
        {
            cells[row, col] = value;
        }

        public int GetHeader(int col) =>
            headers[col];

        public void SetHeader(int col, int value)
        {
            headers[col] = value;
        }

        public int GetRowCount() =>
            cells.nRows;

        public int GetColumnCount() =>
            cells.nCols;

        public SyleNor.NumMatrix GetCells() =>
            cells;

        public SyleNor.NumVector GetHeaders() =>
            headers;
    }
}
