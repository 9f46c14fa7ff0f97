using System;
using System.Collections.Generic;
using System.Linq;

namespace SyleNor
{
    /// <summary>
    /// A vector of integers, used for integer attributes, dates held as day numbers and for row,
    /// column and group indices. Each method builds a new NumVector for its result and leaves
    /// its inputs unchanged; only IncrementMDCounter steps its counter in place.
    /// </summary>
    public class NumVector : Vector<int>
    {
        #region Constructors

        public NumVector()
            :base()
        {
            ;
        }

        public NumVector(int nLen)
            :base(nLen)
        {
            ;
        }

        internal NumVector(NumVector V)
            :base(V)
        {
            ;
        }

        public NumVector(int[] arr)
            : base(arr)
        {
            ;
        }

        internal NumVector(int StartValue, int Interval, int nLen)
            : base(nLen)
        {
            // Start 0, interval 1 and length 4 give 0, 1, 2, 3: the row indices of a 4-row table.
            for (int i = 0; i < nLen; i++)
            {
                Items[i] = StartValue + Interval * i;
            }
        }

        public static NumVector CreateSequenceVector(int StartValue, int Interval, int nLength)
        {
            return new NumVector(StartValue, Interval, nLength);
        }

        internal NumVector(int nLen, int nRandomSeed, NumValueRange vrange)
            : base(nLen)
        {
            // Only a reversed range is rejected, as in KeyVector.
            if (vrange.LowerLimit > vrange.UpperLimit)
            {
                throw new Exception("LowerLimit must be smaller than upper one!");
            }
            Random rndObj = new Random(nRandomSeed);
            for (int i = 0; i < nLen; i++)
            {
                // Like NumMatrix.CreateRandomMatrix, Random.Next never returns UpperLimit, so
                // elements lie in [LowerLimit, UpperLimit). Equal limits give LowerLimit.
                Items[i] = rndObj.Next(vrange.LowerLimit, vrange.UpperLimit);
            }
        }

        /// <summary>
        /// A fixed seed reproduces the same values, each in [LowerLimit, UpperLimit).
        /// </summary>
        public static NumVector CreateRandomVector(int nLen, int nRandomSeed, NumValueRange ValueRange)
        {
            return new NumVector(nLen, nRandomSeed, ValueRange);
        }

        /// <summary>
        /// The separate first parameter guarantees at least one element. A call with a single int
        /// goes to the length constructor instead: new NumVector(3) is three zeros.
        /// </summary>
        internal NumVector(int FirstElement, params int[] Elements)
            : base(FirstElement, Elements)
        {
            ;
        }
        #endregion

        #region Math operations

        public static NumVector operator +(NumVector Vin, int x)
        {
            if (Vin == null || Vin.IsEmpty)
            {
                throw new Exception("The input vector is empty!");
            }
            // Adding -1 turns 1-based numbers into 0-based indices: {1, 3} gives {0, 2}.
            NumVector Vout = new NumVector(Vin);
            for (int i = 0; i < Vin.nLength; i++)
            {
                Vout[i] = Vout[i] + x;
            }
            return Vout;
        }

        #endregion

        #region Conversion to a one-dimensional matrix

        public static NumMatrix VectorToOneDimMatrix(NumVector Vin, RowColDirection FillOpt)
        {
            Matrix<int> Vout = Vector<int>.ToLineMatrix(Vin, FillOpt);
            return new NumMatrix(Vout.toArray);
        }

        #endregion

        #region Sorting, selection, set operations and search

        /// <summary>
        /// Returns the sorted values and, in Vind, the original position of each; equal values are
        /// ordered by their original position.
        /// </summary>
        public static NumVector Sort1(NumVector Vin, out NumVector Vind)
        {
            if (Vin == null || Vin.IsEmpty)
            {
                throw new Exception("Empty input vector!");
            }
            // Positions are sorted by their value, and equal values by the position itself, so no
            // two positions compare equal and ties keep their order. NumMatrix.SortRows relies on
            // this when it sorts by several columns one after the other.
            int[] pos = new NumVector(0, 1, Vin.nLength).Items;
            Vind = new NumVector(0, 1, Vin.nLength);
            Vector<int>.QuickSortPairedWithComparer<int>(ref pos, ref Vind.Items, 0, Vin.nLength - 1,
                (a, b) => Vin[a] != Vin[b] ? Vin[a].CompareTo(Vin[b]) : a.CompareTo(b));
            return SelectElements(Vin, Vind);
        }

        public static NumVector SelectElements(NumVector Vin, NumVector Vind)
        {
            Vector<int> Vout = Vector<int>.GatherByIndices(Vin, Vind);
            return new NumVector(Vout.toArray);
        }

        public static NumVector Append(NumVector V1, NumVector V2)
        {
            Vector<int> Vout = Vector<int>.Concatenate(V1, V2);
            return new NumVector(Vout.toArray);
        }

        public static void FindIndices(NumVector V1, NumVector V2, out NumVector Vind, out bool V2containsV1)
        {
            Vector<int>.MapToIndices(V1, V2, out Vind, out V2containsV1);
        }

        public static NumVector Union(NumVector V1, NumVector V2)
        {
            Vector<int> Vout = Vector<int>.Union2(V1, V2);
            if (Vout.toArray == null)
            {
                return new NumVector();
            }
            return new NumVector(Vout.toArray);
        }

        public static NumVector Intersection(NumVector V1, NumVector V2)
        {
            Vector<int> Vout = Vector<int>.Intersection2(V1, V2);
            if (Vout.toArray == null)
            {
                return new NumVector();
            }
            return new NumVector(Vout.toArray);
        }

        public static NumVector SetDifference(NumVector V1, NumVector V2)
        {
            Vector<int> Vout = Vector<int>.Difference(V1, V2);
            if (Vout.toArray == null)
            {
                return new NumVector();
            }
            return new NumVector(Vout.toArray);
        }

        /// <summary>
        /// The distinct elements in order of first appearance: {3, 1, 3} gives {3, 1}.
        /// </summary>
        public static NumVector Unique(NumVector V)
        {
            Vector<int> Vout = Vector<int>.Distinct(V);
            return new NumVector(Vout.toArray);
        }

        /// <summary>
        /// The distinct elements in ascending order; Vind gives the position of the first
        /// occurrence of each in V. {7, 3, 7} gives {3, 7} and Vind {1, 0}.
        /// </summary>
        internal static NumVector UniqueValues(NumVector V, out NumVector Vind)
        {
            NumVector VindFirst, VindSorted;
            NumVector Vu = new NumVector(Vector<int>.DistinctWithIndices(V, out VindFirst).toArray);
            Vu = Sort1(Vu, out VindSorted);
            Vind = SelectElements(VindFirst, VindSorted);
            return Vu;
        }

        public static bool IsUnique(NumVector V)
        {
            return Vector<int>.HasUniqueElements(V);
        }

        /// <summary>
        /// True when every element lies in [LowerLimit, UpperLimit]; an empty vector gives true.
        /// </summary>
        internal static bool IsInRange(NumVector V, int UpperLimit, int LowerLimit)
        {
            return V.Items.All(x => x >= LowerLimit && x <= UpperLimit);
        }

        /// <summary>
        /// Maps each distinct value to the positions holding it, keys in ascending order. {5, 2, 5}
        /// gives 2: {1} and 5: {0, 2}. For group numbers 0 to n - 1 the k-th key is therefore k,
        /// whatever order the groups first appear in.
        /// </summary>
        internal static Dictionary<int, NumVector> FindGroups(NumVector V)
        {
            Dictionary<int, NumVector> ret = new Dictionary<int, NumVector>();
            foreach (IGrouping<int, int> grp in Enumerable.Range(0, V.nLength).GroupBy(i => V[i]).OrderBy(g => g.Key))
            {
                ret.Add(grp.Key, new NumVector(grp.ToArray()));
            }
            return ret;
        }

        /// <summary>
        /// Steps a multi-digit counter whose digit i runs from 0 to MaxIndices[i], the last digit
        /// fastest. An empty Counter starts at all zeros. Finished is true once Counter has reached
        /// MaxIndices, i.e. after the call that gives the last combination.
        /// </summary>
        internal static void IncrementMDCounter(ref NumVector Counter, NumVector MaxIndices, out bool Finished)
        {
            if (Counter == null || Counter.IsEmpty)
            {
                Counter = new NumVector(MaxIndices.nLength);
            }
            else
            {
                // Digits at their maximum roll over to 0 and carry into the digit on their left.
                // With maxima {1, 2}: {0, 2} becomes {1, 0}.
                int i = Counter.nLength - 1;
                while (i >= 0 && Counter[i] >= MaxIndices[i])
                {
                    Counter[i] = 0;
                    i--;
                }
                if (i >= 0)
                {
                    Counter[i]++;
                }
            }
            Finished = Vector<int>.IsEqual<int>(Counter, MaxIndices, false);
        }

        public static void FindElements(NumVector Vin, ComparisonOption comp, int SearchValue, out NumVector Vind, out NumVector Vval, out bool IfFound)
        {
            if (Vin == null || Vin.IsEmpty)
            {
                throw new Exception("Empty input vector!");
            }
            Func<int, bool> IsMatch;
            switch (comp)
            {
                case ComparisonOption.Equal:
                    IsMatch = x => x == SearchValue;
                    break;
                case ComparisonOption.NotEqual:
                    IsMatch = x => x != SearchValue;
                    break;
                case ComparisonOption.Larger:
                    IsMatch = x => x > SearchValue;
                    break;
                case ComparisonOption.Smaller:
                    IsMatch = x => x < SearchValue;
                    break;
                case ComparisonOption.LargerOrEqual:
                    IsMatch = x => x >= SearchValue;
                    break;
                case ComparisonOption.SmallerOrEqual:
                    IsMatch = x => x <= SearchValue;
                    break;
                default:
                    throw new Exception("Invalid comparison option!");
            }
            List<int> indList = new List<int>();
            for (int i = 0; i < Vin.nLength; i++)
            {
                if (IsMatch(Vin[i]))
                {
                    indList.Add(i);
                }
            }
            // Vind and Vval are parallel and in ascending index order. When nothing matches, both
            // are empty vectors, not null.
            IfFound = indList.Count > 0;
            Vind = new NumVector(indList.ToArray());
            Vval = SelectElements(Vin, Vind);
        }

        public static bool IfValueFoundInSet(int Val, NumVector Set, int NullReplacement = 0)
        {
            if (Set == null || Set.IsEmpty)
            {
                return false;
            }
            // A set whose first element equals NullReplacement matches any value, so with the
            // default of 0 a set starting with 0 stands for "all".
            if (Set[0] == NullReplacement)
            {
                return true;
            }
            for (int i = 0; i < Set.nLength; i++)
            {
                if (Set[i] == Val)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when each V1[i] is found in the set VArr[i], or VArr[i] starts with NullReplacement.
        /// </summary>
        internal static bool AllValuesFound(NumVector V1, NumVector[] VArr, int NullReplacement = 0)
        {
            if (V1 == null || V1.IsEmpty)
            {
                throw new Exception("Empty input vector!");
            }
            if (VArr == null || VArr.Length < 1)
            {
                throw new Exception("Empty array of value sets!");
            }
            if (VArr.Length != V1.nLength)
            {
                throw new Exception("There must be one value set for each element of the vector!");
            }
            for (int i = 0; i < V1.nLength; i++)
            {
                if (IfValueFoundInSet(V1[i], VArr[i], NullReplacement) == false)
                {
                    return false;
                }
            }
            return true;
        }

        #endregion

        #region Conversion to text

        internal static TextVector ToTextVector(NumVector V)
        {
            if (V.IsEmpty)
            {
                return new TextVector();
            }
            TextVector Vout = new TextVector(V.nLength);
            for (int i = 0; i < V.nLength; i++)
            {
                Vout[i] = V[i].ToString();
            }
            return Vout;
        }

        #endregion
    }
}
