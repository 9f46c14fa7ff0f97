/*
 * Tests the matrix and vector types: KeyMatrix over doubles, NumMatrix over ints, TextMatrix over
 * strings, their vector counterparts, and the shared statics of Vector<T>. Each test builds small
 * inputs with the short helpers, calls the library, and compares the result as text through Is. An
 * expected value therefore reads as rows split by | and cells split by spaces. Matrix helpers fill
 * cells row by row. A test that lists calls in Fails passes only when every one of them throws
 * Exception.
 */
using System;
using System.Globalization;
using System.Linq;
using Xunit;
using SyleNor;
using static SyleNor.RowColDirection;
using static SyleNor.MatrixAlignment;
using static SyleNor.AggregateOption;
using static SyleNor.ComparisonOption;

namespace SyleNor.Tests
{
    public class MatrixVectorTests
    {
        // Cells as text: columns split by " ", rows by "|"; doubles rounded to 9 places.
        static string F(object x)
        {
            // Rounding to 9 places hides floating-point noise such as 0.30000000000000004, and the
            // invariant culture keeps 0.5 from printing as 0,5.
            return Convert.ToString(x is double ? Math.Round((double)x, 9) : x, CultureInfo.InvariantCulture);
        }
        static void Is<T>(string cells, Matrix<T> M)
        {
            // A 2 by 3 matrix holding 1 to 6 row by row gives "1 2 3|4 5 6".
            Assert.Equal(cells, string.Join("|", Enumerable.Range(0, M.nRows).Select(i =>
                string.Join(" ", Enumerable.Range(0, M.nCols).Select(j => F(M[i, j]))))));
        }
        static void Is<T>(string cells, Vector<T> V)
        {
            // Elements are joined by single spaces, for example "1 2 3".
            Assert.Equal(cells, string.Join(" ", V.toArray.Select(x => F(x))));
        }
        static void Fails(params Action[] calls)
        {
            // Assert.Throws requires exactly Exception, so a subclass such as ArgumentException
            // would fail the test.
            foreach (Action call in calls) Assert.Throws<Exception>(call);
        }
        /// <summary>
        /// Elements fill the matrix row by row: KM(2, 3, 1, 2, 3, 4, 5, 6) is 1 2 3|4 5 6.
        /// </summary>
        static KeyMatrix KM(int r, int c, params double[] a) { return KeyMatrix.CreateMatrixWithElements(r, c, a); }
        static NumMatrix NM(int r, int c, params int[] a) { return NumMatrix.CreateMatrixWithElements(r, c, a); }
        static TextMatrix TM(int r, int c, params string[] a) { return TextMatrix.CreateMatrixWithElements(r, c, a); }
        static NumVector N(params int[] a) { return new NumVector(a); }
        static KeyVector K(params double[] a) { return KeyVector.CreateVectorWithElements(a); }
        static TextVector T(params string[] a) { return TextVector.CreateVectorWithElements(a); }

        // ---- 1. KeyMatrix

        [Fact]
        public void KeyMatrix_CreatesConvertsPartitionsAndComputes()
        {
            KeyMatrix M = KM(2, 3, 1, 2, 3, 4, 5, 6);
            Is("1 2 3|4 5 6", M);
            Is("1 0|0 1", KeyMatrix.CreateIdentityMatrix(2));
            Is("7 7", KeyMatrix.CreateConstantMatrix(1, 2, 7));
            // Starts at 10 with step 0.5, filled row by row.
            Is("10 10.5 11|11.5 12 12.5", KeyMatrix.CreateSequentielMatrix(2, 3, 10, 0.5));
            KeyMatrix R = KeyMatrix.CreateRandomMatrix(3, 2, 5);
            // The same arguments give the same values, and every value lies in [0, 1).
            Assert.Equal(R.toArray, KeyMatrix.CreateRandomMatrix(3, 2, 5).toArray);
            Assert.All(R.toArray.Cast<double>(), x => Assert.InRange(x, 0.0, 0.999999999));
            // ColByCol turns each vector into a column.
            Is("1 3|2 4", KeyMatrix.VectorsToMatrix(ColByCol, K(1, 2), K(3, 4)));
            // false fills column by column, so 1 and 2 go down the first column.
            Is("1 3 5|2 4 6", KeyMatrix.OneDimArrayToMatrix(new double[] { 1, 2, 3, 4, 5, 6 }, 2, 3, false));

            KeyMatrix C = M.Clone();
            C[0, 0] = 99;
            // C was changed after cloning, yet M still prints 1 2 3 and 4 5 6. Each row ends with
            // a line break, which leaves a trailing empty line. The spaces between cells are
            // collapsed before comparing.
            Assert.Equal(new[] { "1 2 3", "4 5 6", "" }, M.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.None)
                .Select(l => string.Join(" ", l.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))));
            Assert.Equal(21.0, M.Sum());
            // RowByRow here adds down the rows and gives one sum per column: 1+4, 2+5, 3+6.
            Is("5 7 9", M.SumOfElements(RowByRow));

            Is("1 4|2 5|3 6", M.Transpose());
            // ColByCol reads down each column in turn.
            Is("1 4 2 5 3 6", KeyMatrix.MatrixToVector(M, ColByCol));
            Is("4 5 6", M.RowToVector(1));
            Is("3 6", KeyMatrix.ColumnToVector(M, 2));
            // SelectColumns(N(1)) leaves a 2 by 1 matrix, which becomes the vector 2 5.
            Is("2 5", KeyMatrix.OneDimMatrixToVector(M.SelectColumns(N(1))));

            // Row 1, columns 2 then 0, in the order given: 6, then 4.
            Is("6 4", KeyMatrix.MatrixPartition(M, N(1), N(2, 0)));
            Is("2|5", KeyMatrix.MatrixPartition(M, new NumVector(), N(1))); // empty: all rows
            Is("4 5 6|1 2 3", KeyMatrix.SelectRows(M, N(1, 0)));
            // Row 1 column 2 gets 9 and row 0 column 2 gets 8, pairing values with the index
            // vectors in order.
            Is("1 2 8|4 5 9", KeyMatrix.AssignMatrixToPartition(M, N(1, 0), N(2), KM(2, 1, 9, 8)));
            Is("0 2 0|4 5 6", KeyMatrix.AssignScalarToPartition(M, N(0), N(0, 2), 0));
            // Both assignments returned new matrices and left M as it was.
            Is("1 2 3|4 5 6", M);

            KeyMatrix P = KM(2, 3, 2, 2, 2, 4, 5, 3);
            Is("2 4 6|16 25 18", KeyMatrix.MultiplyElementWise(M, P));
            // Cell by cell: 1/2, 2/2, 3/2, 4/4, 5/5, 6/3.
            Is("0.5 1 1.5|1 1 2", KeyMatrix.DivideElementWise(M, P));
            Is("3 4 5|8 10 9", KeyMatrix.AddMatrices(M, P));
            Is("2 3 4|5 6 7", KeyMatrix.AddScalarToMatrix(M, 1));
            Is("2 4 6|8 10 12", KeyMatrix.MultiplyMatrixWithScalar(M, 2));
            // 2 by 3 times 3 by 2: 1*1+2*2+3*3 = 14, and 4*4+5*5+6*6 = 77.
            Is("14 32|32 77", KeyMatrix.MultiplyMatrices(M, M.Transpose()));
            // RowByRow scales row i by element i. ColByCol scales column j by element j, which
            // zeroes column 1 and negates column 2.
            Is("10 20 30|400 500 600", KeyMatrix.MultiplyWithVector(M, K(10, 100), RowByRow));
            Is("1 0 -3|4 0 -6", KeyMatrix.MultiplyWithVector(M, K(1, 0, -1), ColByCol));

            KeyMatrix A = KM(3, 3, 1, 2, 3, 0, 1, 4, 5, 6, 0);
            // Expanding along the first row: 1*(0-24) - 2*(0-20) + 3*(0-5) = -24 + 40 - 15 = 1.
            Assert.Equal(1.0, A.Determinant(), 9);
            Is("-24 18 5|20 -15 -4|-5 4 1", KeyMatrix.Inverse(A));

            // nVertical stacks the rows of P under M. nHorizontal adds a column, and
            // CreateConstantMatrix without a value fills it with 0.
            Is("1 2 3|4 5 6|2 2 2|4 5 3", KeyMatrix.AppendMatrix(M, P, nVertical));
            Is("1 2 3 0|4 5 6 0", M.AppendMatrix(KeyMatrix.CreateConstantMatrix(2, 1), nHorizontal));

            // Unlike SumOfElements, AggregateMatrix with RowByRow gives one value per row: 1+2+3
            // and 4+5+6.
            Is("6|15", KeyMatrix.AggregateMatrix(M, RowByRow, nSum));
            Is("1 2 3", KeyMatrix.AggregateMatrix(M, ColByCol, nMin));
            Is("3.5", KeyMatrix.AggregateMatrix(M, AllElements, nAvg));
            // With an array, option k applies to column k: max of 1 and 4, mean of 2 and 5, sum of
            // 3 and 6.
            Is("4 3.5 9", KeyMatrix.AggregateMatrix(M, new[] { nMax, nAvg, nSum }));
            Is("5 7 9", KeyMatrix.AggregateMatrix(M, (AggregateOption[])null)); // no options: column sums

            Is("1 4 9|16 25 36", KeyMatrix.OperationOnElements(M, x => x * x));
            // The trailing 1.0 arrives as p[0].
            Is("0 1 2|3 4 5", KeyMatrix.OperationOnElements_OP(M, (x, p) => x - (double)p[0], 1.0));

            NumVector ri, ci; bool found;
            // Matches are listed row by row: (0,2), (1,0), (1,1), (1,2).
            KeyMatrix.FindElements(M, LargerOrEqual, 3, out ri, out ci, out found);
            Assert.True(found);
            Is("0 1 1 1", ri);
            Is("2 0 1 2", ci);
            M.FindElements(Equal, 7, out ri, out ci, out found);
            // With no match, found is false and both index vectors are empty.
            Assert.False(found || !ri.IsEmpty || !ci.IsEmpty);

            // One row per combination, the last vector changing fastest.
            Is("1 10|1 20|1 30|2 10|2 20|2 30", KeyMatrix.GenerateMatrixByCombinations(K(1, 2), K(10, 20, 30)));
        }

        [Fact]
        public void KeyMatrix_RejectsMismatchedOrSingularInput()
        {
            KeyMatrix M = KM(2, 3, 1, 2, 3, 4, 5, 6);
            // In order: 2 by 3 times 2 by 3; a RowByRow vector of 3 for 2 rows; AllElements as a
            // direction; row 2 of 2 rows; the determinant of a non-square matrix; one option for
            // three columns; 3 elements for 4 cells; a matrix whose second row is twice the first.
            Fails(
                () => KeyMatrix.MultiplyMatrices(M, M),
                () => KeyMatrix.MultiplyWithVector(M, K(1, 2, 3), RowByRow),
                () => KeyMatrix.MultiplyWithVector(M, K(1, 2), AllElements),
                () => M.RowToVector(2),
                () => M.Determinant(),
                () => KeyMatrix.AggregateMatrix(M, new[] { nSum }),
                () => KM(2, 2, 1, 2, 3),
                () => KeyMatrix.Inverse(KM(2, 2, 1, 2, 2, 4)));
        }

        [Fact]
        public void Determinant_And_Inverse_HandleZeroPivots()
        {
            // A zero on the diagonal makes the elimination swap columns (sign flip) or stop at 0.
            Assert.Equal(1.0, KeyMatrix.Determinant(KM(3, 3, 1, 2, 3, 2, 4, 5, 1, 3, 4)), 9);
            // Row 1 is twice row 0.
            Assert.Equal(0.0, KeyMatrix.Determinant(KM(3, 3, 1, 2, 3, 2, 4, 6, 1, 0, 1)));
            // 0*4 - 2*3 = -6, with a zero at the first pivot.
            Assert.Equal(-6.0, NumMatrix.Determinant(NM(2, 2, 0, 2, 3, 4)), 9);
            // Row 1 is twice row 0.
            Assert.Equal(0.0, NumMatrix.Determinant(NM(2, 2, 1, 2, 2, 4)));
            // Swapping the first two coordinates is its own inverse, and 2 inverts to 0.5.
            Is("0 1 0|1 0 0|0 0 0.5", KeyMatrix.Inverse(KM(3, 3, 0, 1, 0, 1, 0, 0, 0, 0, 2)));
        }

        // ---- 2. NumMatrix

        [Fact]
        public void NumMatrix_CreatesComputesGroupsAndSorts()
        {
            // The rows are 3 1, 1 2 and 3 1.
            NumMatrix M = NM(3, 2, 3, 1, 1, 2, 3, 1);
            Is("1 0|0 1", NumMatrix.CreateIdentityMatrix(2));
            Is("4|4", NumMatrix.CreateConstantMatrix(2, 1, 4));
            Is("1 3 5|7 9 11", NumMatrix.CreateSequentielMatrix(2, 3, 1, 2));
            // Values stay within 10 to 12, so 13 is never drawn, and the same arguments repeat the
            // values.
            NumMatrix R = NumMatrix.CreateRandomMatrix(4, 5, 3, 10, 13);
            Assert.All(R.toArray.Cast<int>(), x => Assert.InRange(x, 10, 12));
            Assert.Equal(R.toArray, NumMatrix.CreateRandomMatrix(4, 5, 3, 10, 13).toArray);
            Assert.Equal(11.0, M.Sum());
            // ColByCol here gives one sum per row: 3+1, 1+2, 3+1.
            Is("4|3|4", M.SumOfElements(ColByCol));

            Is("1 2 1", NumMatrix.ColumnToVector(M, 1));
            // Rows 2 then 1 of column 1.
            Is("1|2", NumMatrix.MatrixPartition(M, N(2, 1), N(1)));

            // Row 0 times the columns: 3*1+1*0, 3*0+1*1, 3*2+1*1.
            Is("3 1 7|1 2 4|3 1 7", NumMatrix.MultiplyMatrices(M, NM(2, 3, 1, 0, 2, 0, 1, 1)));
            Is("9 1|1 4|9 1", NumMatrix.MultiplyElementWise(M, M));
            // The + and * operators with an int apply to every cell.
            Is("7 3|3 5|7 3", NumMatrix.AddMatrices(M, M) + 1);
            Is("9 3|3 6|9 3", M * 3);
            // Column 1 is multiplied by -1.
            Is("3 -1|1 -2|3 -1", NumMatrix.MultiplyWithVector(M, N(1, -1), ColByCol));

            Is("3|2|3", NumMatrix.AggregateMatrix(M, RowByRow, nMax));
            // Column 1 likewise gives 4/3, cut to 1.
            Is("2 1", NumMatrix.AggregateMatrix(M, ColByCol, nAvg)); // 7/3 cut to 2
            Is("11", NumMatrix.AggregateMatrix(M, AllElements, nSum));
            Is("-3 -1|-1 -2|-3 -1", NumMatrix.OperationOnElements(M, x => -x));
            NumVector ri, ci; bool found;
            // The cells below 2 all hold 1 and are listed row by row.
            M.FindElements(Smaller, 2, out ri, out ci, out found);
            Assert.True(found);
            Is("0 1 2", ri);
            Is("1 0 1", ci);

            // Rows 0 and 2 are equal.
            NumMatrix Mu; NumVector r1, ru;
            // Mu keeps each distinct row once, in first-seen order, and r1 gives each row of M its
            // group in Mu.
            NumMatrix.UniqueRows(M, out Mu, out r1, out ru);
            Is("3 1|1 2", Mu);
            Is("0 1 0", r1);
            // Rows 0 and 1 of M are where the two groups first appear, which here also matches
            // their positions in Mu.
            Is("0 1", ru);
            Assert.False(NumMatrix.IfUniqueRows(M));
            Assert.True(NumMatrix.IfUniqueRows(Mu));

            // Column 2 ascending, ties by column 1 ascending (1-based column numbers).
            NumMatrix Ms; NumVector rs;
            NumMatrix.SortRows(M, N(2, 1), out Ms, out rs);
            // Column 2 holds 1, 2, 1, so rows 0 and 2 come first. They also tie on column 1 (3 and
            // 3) and keep their original order.
            Is("0 2 1", rs);
            Is("3 1|3 1|1 2", Ms);
        }

        [Fact]
        public void NumMatrix_RejectsBadSortColumnsAndShapes()
        {
            NumMatrix M = NM(2, 2, 1, 2, 3, 4);
            NumMatrix Ms; NumVector rs;
            // In order: column 3 of a 2-column matrix; column 0, which 1-based numbering excludes;
            // column 1 named twice, ascending and descending; 2 by 2 times 3 by 1; AllElements as
            // a direction; the determinant of a 2 by 3 matrix.
            Fails(
                () => NumMatrix.SortRows(M, N(3), out Ms, out rs),
                () => NumMatrix.SortRows(M, N(0), out Ms, out rs),
                () => NumMatrix.SortRows(M, N(1, -1), out Ms, out rs),
                () => NumMatrix.MultiplyMatrices(M, NumMatrix.CreateConstantMatrix(3, 1)),
                () => NumMatrix.MultiplyWithVector(M, N(1, 2), AllElements),
                () => NumMatrix.Determinant(NumMatrix.CreateConstantMatrix(2, 3)));
        }

        [Fact]
        public void SortRows_DescendingKeyKeepsTiesInOrder()
        {
            // The rows are (1,1), (2,2), (1,3) and (2,0).
            NumMatrix M = NM(4, 2, 1, 1, 2, 2, 1, 3, 2, 0);
            NumMatrix Ms; NumVector rs;
            NumMatrix.SortRows(M, N(-1, 2), out Ms, out rs); // column 1 descending, then column 2 ascending
            // Rows with 2 in column 1 come first, row 3 (0) before row 1 (2). Then come rows 0 (1)
            // and 2 (3).
            Is("3 1 0 2", rs);
            Is("2 0|2 2|1 1|1 3", Ms);
            NumMatrix.SortRows(M, N(-1), out Ms, out rs);
            // Without the second key, the tied rows keep their original order: 1 before 3, 0
            // before 2.
            Is("1 3 0 2", rs);
        }

        [Fact]
        public void UniqueRows_OneRowIsGroupZero()
        {
            NumMatrix Mu; NumVector r1, ru;
            // A single row is its own group, so each output holds just that row or the index 0.
            NumMatrix.UniqueRows(NM(1, 2, 4, 5), out Mu, out r1, out ru);
            Is("4 5", Mu);
            Is("0", r1);
            Is("0", ru);
        }

        // ---- 3. TextMatrix

        [Fact]
        public void TextMatrix_CreatesPartitionsGroupsAndCombines()
        {
            TextMatrix M = TM(3, 2, "a", "x", "b", "y", "a", "x");
            // Each cell is right-aligned in 15 characters, and each row ends with a carriage
            // return and line feed.
            Assert.Equal("a".PadLeft(15) + "x".PadLeft(15) + "\r\n" + "b".PadLeft(15) + "y".PadLeft(15) + "\r\n"
                + "a".PadLeft(15) + "x".PadLeft(15) + "\r\n", M.ToString());
            Is("k k", TextMatrix.CreateConstantMatrix(1, 2, "k"));
            // RowByRow makes each vector a row.
            Is("a b|c d", TextMatrix.VectorsToMatrix(RowByRow, T("a", "b"), T("c", "d")));
            Is("a c e|b d f", TextMatrix.OneDimArrayToMatrix(new[] { "a", "b", "c", "d", "e", "f" }, 2, 3, false));
            Is("x y x", TextMatrix.ColumnToVector(M, 1));
            // Rows 1 and 2 of column 1.
            Is("y|x", TextMatrix.MatrixPartition(M, N(1, 2), N(1)));
            // Row 2 is overwritten with c z.
            Is("a x|b y|c z", TextMatrix.AssignMatrixToPartition(M, N(2), N(0, 1), TM(1, 2, "c", "z")));

            TextMatrix Mu; NumVector r1, ru;
            TextMatrix.UniqueRows(M, out Mu, out r1, out ru);
            // Rows 0 and 2 are both a x, so they share group 0.
            Is("a x|b y", Mu);
            Is("0 1 0", r1);
            Is("0 1", ru);

            Is("a x k|b y k", Mu.AppendMatrix(TextMatrix.CreateConstantMatrix(2, 1, "k"), nHorizontal));
            // The last vector changes fastest here too.
            Is("a x|a y|b x|b y", TextMatrix.GenerateMatrixByCombinations(T("a", "b"), T("x", "y")));
        }

        [Fact]
        public void TextMatrix_RejectsBadIndexAndShape()
        {
            TextMatrix M = TM(2, 2, "a", "b", "c", "d");
            // In order: column 2 of 2 columns; a 3-wide block under a 2-wide matrix; vectors of
            // lengths 1 and 2; a 2 by 2 matrix that is not one-dimensional.
            Fails(
                () => M.ColumnToVector(2),
                () => TextMatrix.AppendMatrix(M, TextMatrix.CreateConstantMatrix(1, 3), nVertical),
                () => TextMatrix.VectorsToMatrix(RowByRow, T("a"), T("b", "c")),
                () => TextMatrix.OneDimMatrixToVector(M));
        }

        // ---- 4. KeyVector

        [Fact]
        public void KeyVector_CreatesComputesSelectsAndSearches()
        {
            Is("2 2 2", KeyVector.CreateConstantVector(3, 2));
            // Starts at 1 with step 0.5, three elements.
            Is("1 1.5 2", KeyVector.CreateSequenceVector(1, 0.5, 3));
            KeyVector ra = KeyVector.CreateRandomVector_A(5, 7);
            // The same arguments give the same values.
            Assert.Equal(ra.toArray, KeyVector.CreateRandomVector_A(5, 7).toArray);
            KeyVector rb = KeyVector.CreateRandomVector_B(5, 7, 2, 5);
            // Values lie in [2, 5), and _C given the same bounds as a KeyValueRange yields the
            // very same values as _B.
            Assert.All(rb.toArray, x => Assert.InRange(x, 2.0, 4.999999999));
            Assert.Equal(rb.toArray, KeyVector.CreateRandomVector_C(5, 7, new KeyValueRange { LowerLimit = 2, UpperLimit = 5 }).toArray);

            KeyVector V = K(3, 1, 3, 2), W = K(1, 2, 4, 4);
            Is("4 2 4 3", V.AddScalar(1));
            Is("4 3 7 6", KeyVector.AddTwoVectors(V, W));
            Is("2 -1 -1 -2", KeyVector.SubtractVector(V, W));
            Is("6 2 6 4", KeyVector.MultiplyVectorWithScalar(V, 2));
            Is("1.5 0.5 1.5 1", KeyVector.DivideVectorByScalar(V, 2));
            Is("3 2 12 8", KeyVector.MultiplyElementwise(V, W));
            // 3*1 + 1*2 + 3*4 + 2*4 = 25.
            Assert.Equal(25.0, KeyVector.DotProduct(V, W));
            Assert.Equal(9.0, V.Sum());

            NumVector ind;
            // The sort is stable: the two 3s keep their order, so ind lists 1 and 3, then 0 before
            // 2.
            Is("1 2 3 3", KeyVector.Sort1(V, out ind));
            Is("1 3 0 2", ind);
            Is("2 3", V.SelectElements(N(3, 0)));
            // Index 3 gets 8 and index 1 gets 9, pairing indices and values by position.
            Is("3 9 3 8", KeyVector.AssignToPartition(V, N(3, 1), K(8, 9)));
            Is("0 1 0 2", KeyVector.AssignToPartition(V, N(0, 2), 0));
            Is("2 3 1 3", V.Reverse());
            Is("3 1 3 2 5", V.AppendVector(K(5)));

            bool all;
            // Each value's first position in V: 2 at 3, 7 missing so -1, 3 at 0. all is false
            // because of the miss.
            KeyVector.FindIndices(K(2, 7, 3), V, out ind, out all);
            Is("3 -1 0", ind);
            Assert.False(all);
            // Union keeps V's order, drops V's repeated 3 and appends only 5.
            Is("3 1 2 5", KeyVector.Union(V, K(5, 1)));
            // Elements of V that are also in the second vector, in V's order, once each.
            Is("3 2", KeyVector.Intersection(V, K(2, 3, 9)));
            Is("1 2", KeyVector.SetDifference(V, K(3)));

            Assert.Equal(1.0, KeyVector.Aggregate(V, nMin));
            // 9/4.
            Assert.Equal(2.25, KeyVector.Aggregate(V, nAvg));
            // The delegate receives the whole vector: 3 - 1 + 1.
            Assert.Equal(3.0, KeyVector.Aggregate_MyFunc(V, v => v.toArray.Max() - v.toArray.Min() + 1));
            Is("9 1 9 4", KeyVector.OperationOnElements(V, x => x * x));
            // p[0] is the boxed 10, cast back to int.
            Is("13 11 13 12", KeyVector.OperationOnElements_OP(V, (x, p) => x + (int)p[0], 10));

            KeyVector vals; bool found;
            KeyVector.FindElements(V, Larger, 1.5, out ind, out vals, out found);
            Assert.True(found);
            Is("0 2 3", ind);
            Is("3 3 2", vals);
            NumVector mask, matched;
            // Pairwise: 3<=3, 1<=2, 3<=1 fails, 2<=2. The mask marks each pair, and matched lists
            // the positions that passed.
            KeyVector.CompareElements(V, K(3, 2, 1, 2), SmallerOrEqual, out mask, out matched);
            Is("1 1 0 1", mask);
            Is("0 1 3", matched);
            Assert.True(KeyVector.IfValueFoundInSet(2, V));
            Assert.False(KeyVector.IfValueFoundInSet(7, V));
            Assert.True(KeyVector.IfValueFoundInSet(7, K(-1, 5), -1)); // a set led by the joker holds every value

            // ColByCol fills a 2 by 2 matrix column by column. The three elements run out, so the
            // fourth cell starts again at 1.
            Is("1 3|2 1", KeyVector.VectorToMatrix(K(1, 2, 3), ColByCol, 2, 2));
            Is("1|2", KeyVector.VectorToOneDimMatrix(K(1, 2), ColByCol));
        }

        [Fact]
        public void KeyVector_RejectsEmptyOrUnequalVectors()
        {
            // Lengths 2 and 1; an empty vector; index 0 given twice; a lower limit 5 above the
            // upper limit 2.
            Fails(
                () => KeyVector.AddTwoVectors(K(1, 2), K(1)),
                () => KeyVector.Aggregate(KeyVector.CreateEmptyVector(), nSum),
                () => KeyVector.AssignToPartition(K(1, 2), N(0, 0), K(5, 6)),
                () => KeyVector.CreateRandomVector_B(2, 1, 5, 2));
        }

        [Fact]
        public void ExcludeElements_TakesIndicesInAnyOrderOrNone()
        {
            KeyVector V = K(10, 11, 12, 13, 14);
            // Repeated and unsorted indices are accepted: 1 and 3 are removed.
            Is("10 12 14", KeyVector.ExcludeElements(V, N(3, 1, 3)));
            Is("10 11 12 13 14", KeyVector.ExcludeElements(V, new NumVector()));
            // Excluding every index leaves an empty vector.
            Assert.True(KeyVector.ExcludeElements(V, N(4, 3, 2, 1, 0)).IsEmpty);
        }

        [Fact]
        public void Sort1_SortsAndKeepsTiesInOriginalOrder()
        {
            NumVector ind;
            // 1.0000001 is not treated as equal to 1 and sorts after it.
            Is("1 1.0000001 5", KeyVector.Sort1(K(1.0000001, 5, 1), out ind));
            KeyVector.Sort1(K(3e12, 1e12, 3e12, 1e12, 3e12, 1e12, 3e12), out ind);
            // Large equal values keep their original order: the three 1e12 at 1, 3 and 5, then the
            // four 3e12.
            Is("1 3 5 0 2 4 6", ind);
            Is("2 2 5 5 7", NumVector.Sort1(N(5, 2, 5, 2, 7), out ind));
            // NumVector's sort keeps ties in order the same way.
            Is("1 3 0 2 4", ind);
        }

        // ---- 5. TextVector, NumVector, Vector<T> statics

        [Fact]
        public void TextVector_NumVector_AndVectorStatics()
        {
            TextVector V = T("pear", "apple", "fig", "pear");
            Is("apple fig pear pear", TextVector.Sort(V, SortOrder.Ascending));
            Is("pear pear fig apple", V.Sort(SortOrder.Descending));
            // First-seen order, with the second pear dropped.
            Is("pear apple fig", V.Unique());
            Assert.False(TextVector.IsUnique(V));
            // kiwi is appended, and fig is already there.
            Is("pear apple fig kiwi", TextVector.Union(V, T("kiwi", "fig")));
            Is("f:pear f:apple f:fig f:pear", TextVector.OperationOnElements(V, x => "f:" + x));
            NumVector ind; TextVector vals; bool found;
            TextVector.FindElements(V, Equal, "pear", out ind, out vals, out found);
            Assert.True(found);
            Is("0 3", ind);
            // Only apple and fig compare below g.
            TextVector.FindElements(V, Smaller, "g", out ind, out vals, out found);
            Is("apple fig", vals);
            Assert.True(TextVector.IfValueFoundInSet("fig", V));
            Assert.False(TextVector.IfValueFoundInSet("kiwi", V));
            // A set holding only ALL holds every value.
            Assert.True(TextVector.IfValueFoundInSet("kiwi", T("ALL")));
            Is("pear apple", TextVector.ToLowerLetters(T("PEAR", "Apple")));
            // Filled row by row; the fourth cell starts again at a.
            Is("a b|c a", TextVector.VectorToMatrix(T("a", "b", "c"), RowByRow, 2, 2));

            NumVector W = N(4, 1, 4, 2);
            Is("5 7 9", NumVector.CreateSequenceVector(5, 2, 3));
            // With range -2 to 2 the values stay within -2 to 1, and the same arguments repeat
            // them.
            NumVector rnd = NumVector.CreateRandomVector(20, 3, NumValueRange.CreateRange(-2, 2));
            Assert.All(rnd.toArray, x => Assert.InRange(x, -2, 1));
            Assert.Equal(rnd.toArray, NumVector.CreateRandomVector(20, 3, NumValueRange.CreateRange(-2, 2)).toArray);
            // Adds -1 to each element.
            Is("3 0 3 1", W + (-1));
            Is("4 1 2", NumVector.Unique(W));
            Assert.False(NumVector.IsUnique(W));
            Is("4 1 2 7", NumVector.Union(W, N(7, 2)));
            Is("1 2", NumVector.SetDifference(W, N(4)));
            bool all;
            // Positions in W: 2 at 3, and 4 first at 0. Both are found.
            NumVector.FindIndices(N(2, 4), W, out ind, out all);
            Is("3 0", ind);
            Assert.True(all);
            NumVector nvals;
            NumVector.FindElements(W, LargerOrEqual, 2, out ind, out nvals, out found);
            Is("0 2 3", ind);
            Is("4 4 2", nvals);
            Assert.True(NumVector.IfValueFoundInSet(2, W));
            Assert.False(NumVector.IfValueFoundInSet(3, W));
            // The test expects true for a set of 0 and 5, which holds no 3.
            Assert.True(NumVector.IfValueFoundInSet(3, N(0, 5)));
            // RowByRow gives a matrix of a single row.
            Is("4 1 4 2", NumVector.VectorToOneDimMatrix(W, RowByRow));

            // Vector<T> statics. FindElementsInSet drops repeats and misses of V1.
            Is("1", Vector<string>.FindElementsInSet(T("fig", "kiwi", "fig"), T("pear", "fig"), out all));
            Assert.False(all);
            // fig sits at index 2 of V.
            Assert.Equal(2, Vector<string>.FindElementInSet("fig", V, out found));
            Assert.True(found);
            Assert.Equal(-1, Vector<int>.FindElementInSet(8, W, out found));
            Assert.False(found);
            Assert.True(Vector<string>.IfV2containsV1(T("fig", "pear"), V));
            Assert.False(Vector<string>.IfV2containsV1(T("fig", "kiwi"), V));
            // true compares counts regardless of order: W is 4 1 4 2, the same elements as 1 2 4
            // 4. false requires the same order.
            Assert.True(Vector<int>.IsEqual(W, N(1, 2, 4, 4), true));
            Assert.False(Vector<int>.IsEqual(W, N(1, 2, 4, 4), false));
            // Counts matter: two 1s against one.
            Assert.False(Vector<int>.IsEqual(N(1, 1, 2), N(1, 2, 2), true));
            NumVector S = N(1, 2, 3);
            // Swaps in place.
            Vector<int>.SwapVectorElements(S, 0, 2);
            Is("3 2 1", S);
            NumVector X1 = NumVector.CreateSequenceVector(0, 1, 10), X2 = NumVector.CreateSequenceVector(0, 1, 10);
            Vector<int>.MixVectorElements(X1, 20, 4); // the same seed gives the same shuffle
            Vector<int>.MixVectorElements(X2, 20, 4);
            Assert.Equal(X1.toArray, X2.toArray);
            // The shuffle moves at least one element here and keeps every value.
            Assert.NotEqual(Enumerable.Range(0, 10), X1.toArray);
            Assert.Equal(Enumerable.Range(0, 10), X1.toArray.OrderBy(x => x));
            Assert.Equal(0, Vector<int>.FindMaxElement(W)); // first of the tied maxima
            // The first of the two a's.
            Assert.Equal(1, Vector<string>.FindMinElement(T("b", "a", "a")));
        }

        [Fact]
        public void TextVector_NumVector_RejectEmptyOrRepeatedInput()
        {
            // Sorting and uniqueness checks reject empty vectors.
            Fails(
                () => TextVector.Sort(new TextVector(), SortOrder.Ascending),
                () => NumVector.IsUnique(new NumVector()));
            NumVector ind, vals; bool found;
            // An empty vector; a set with a repeated a; a maximum of nothing; index 2 in a vector
            // of length 2.
            Fails(
                () => NumVector.FindElements(new NumVector(), Equal, 1, out ind, out vals, out found),
                () => Vector<string>.FindElementsInSet(T("a"), T("a", "a"), out found),
                () => Vector<int>.FindMaxElement(new NumVector()),
                () => Vector<int>.SwapVectorElements(N(1, 2), 0, 2));
        }
    }
}
