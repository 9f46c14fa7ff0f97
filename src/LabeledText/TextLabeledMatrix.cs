/*
 * Holds a grid of string cells together with one string header per column. Their sizes are tied at
 * construction and each read or write is forwarded to them. The fields are protected, so derived
 * classes can reach them directly.
 */
namespace LabeledText
{
    internal class TextLabeledMatrix
    {
        protected SyleNor.TextVector headers;
        protected SyleNor.TextMatrix cells;

        /// <summary>
        /// Leaves cells and headers null, and nothing in this class assigns them afterwards.
        /// </summary>
        public TextLabeledMatrix()
        {
        }

        public TextLabeledMatrix(int rows, int cols)
        {
            if ((rows <= 0) || (cols <= 0))
            {
                throw new RangeErrors.NonPositiveSizeException();
            }
            headers = new SyleNor.TextVector(cols);
            cells = new SyleNor.TextMatrix(rows, cols);
        }

        public TextLabeledMatrix(SyleNor.TextMatrix matrix, SyleNor.TextVector columnHeaders)
        {
            if ((matrix == null) || (columnHeaders == null))
            {
                throw new NullErrors.NullArgumentException();
            }
            // The column count must equal the header length, so a 5-by-2 matrix needs a
            // two-element header vector.
            if (matrix.nCols != columnHeaders.nLength)
            {
                throw new DimensionErrors.ColumnCountException();
            }
            cells = new SyleNor.TextMatrix(matrix);
            headers = new SyleNor.TextVector(columnHeaders);
        }

        public string GetCell(int row, int col) =>
            cells[row, col];

        public void SetCell(int row, int col, string value)
        {
            cells[row, col] = value;
        }

        public string GetHeader(int col) =>
            headers[col];

        public void SetHeader(int col, string value)
        {
            headers[col] = value;
        }

        /// <summary>
        /// Both counts come from cells alone, and headers is never consulted for them.
        /// </summary>
        public int GetRowCount() =>
            cells.nRows;

        public int GetColumnCount() =>
            cells.nCols;

        public SyleNor.TextMatrix GetCells() =>
            cells;

        public SyleNor.TextVector GetHeaders() =>
            headers;
    }
}
