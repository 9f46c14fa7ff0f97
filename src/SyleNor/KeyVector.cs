/*
 * Double-valued vector type built on the generic Vector<double> base, with factory methods,
 * arithmetic, sorting, set operations, grouping, search and text conversion. Many operations check
 * their inputs, build the result element by element or through a generic Vector<double> helper,
 * and then wrap the helper's toArray output in a new KeyVector, so callers get KeyVector back
 * rather than the base type. The arithmetic methods share one pattern: they reject null or empty
 * input, reject mismatched lengths when two vectors are involved, and write into a fresh result
 * vector. The operators forward to the static methods, as do instance wrappers such as AddScalar
 * and Reverse. The random factories seed System.Random, so the same seed reproduces the same
 * values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SyleNor
{
    /// <summary>
    /// Adds no fields of its own. Members work on the inherited Items array, nLength, IsEmpty and
    /// indexer, and results of generic Vector&lt;double&gt; helpers are turned back into KeyVector
    /// through the double[] constructor.
    /// </summary>
    public class KeyVector : Vector<double>
    {
        #region Constructors

        /// <summary>
        /// Parameterless form that the methods below return for empty results.
        /// </summary>
        public KeyVector()
            :base()
        {
            ;
        }

        public KeyVector(int nLen)
            :base(nLen)
        {
            ;
        }

        /// <summary>
        /// Internal copy constructor that the scalar arithmetic methods use to start their result
        /// from the input's values.
        /// </summary>
        internal KeyVector(KeyVector V)
            :base(V)
        {
            ;
        }

        /// <summary>
        /// Wraps a double array; the set, selection and conversion methods use this to turn
        /// base-class helper results back into KeyVector.
        /// </summary>
        public KeyVector(double[] arr)
            : base(arr)
        {
            ;
        }

        /// <summary>
        /// Arithmetic sequence where element i is StartValue + Interval * i. Each element is
        /// computed from i rather than by repeated addition, which keeps rounding error from
        /// building up along the vector; for example StartValue 1, Interval 0.5 and nLen 4 give 1,
        /// 1.5, 2, 2.5.
        /// </summary>
        internal KeyVector(double StartValue, double Interval, int nLen)
            : base(nLen)
        {
            for (int i = 0; i < nLen; i++)
            {
                Items[i] = StartValue + Interval * i;
            }
        }

        public static KeyVector CreateEmptyVector()
        {
            return new KeyVector();
        }

        /// <summary>
        /// Fills each of the nLength slots with ConstantValue, which defaults to 0.
        /// </summary>
        public static KeyVector CreateConstantVector(int nLength, double ConstantValue = 0)
        {
            KeyVector ret = new KeyVector(nLength);
            for (int i = 0; i < nLength; i++)
            {
                ret[i] = ConstantValue;
            }
            return ret;
        }

        public static KeyVector CreateSequenceVector(double StartValue, double Interval, int nLength)
        {
            return new KeyVector(StartValue, Interval, nLength);
        }

        /// <summary>
        /// Fills the vector with System.Random.NextDouble draws, each in [0, 1); the same seed
        /// reproduces the same sequence on the same runtime.
        /// </summary>
        internal KeyVector(int nLen, int nRandomSeed)
            :base(nLen)
        {
            Random rndObj = new Random(nRandomSeed);
            for (int i = 0; i < nLen; i++)
            {
                Items[i] = rndObj.NextDouble();
            }
        }

        public static KeyVector CreateRandomVector_A(int nLen, int nRandomSeed)
        {
            return new KeyVector(nLen, nRandomSeed);
        }

        /// <summary>
        /// Scales each NextDouble draw r in [0, 1) to LowerLimit + r * (UpperLimit - LowerLimit),
        /// so values lie in [LowerLimit, UpperLimit); limits 2 and 5 with r = 0.5 give 3.5. Equal
        /// limits give a constant vector, because the check only rejects a reversed range.
        /// </summary>
        internal KeyVector(int nLen, int nRandomSeed, double LowerLimit, double UpperLimit)
            : base(nLen)
        {
            if (LowerLimit > UpperLimit)
            {
                throw new Exception("LowerLimit must be smaller than upper one!");
            }
            Random rndObj = new Random(nRandomSeed);
            for (int i = 0; i < nLen; i++)
            {
                Items[i] = LowerLimit + rndObj.NextDouble() * (UpperLimit - LowerLimit);
            }
        }

        public static KeyVector CreateRandomVector_B(int nLen, int nRandomSeed, double LowerLimit, double UpperLimit)
        {
            return new KeyVector(nLen, nRandomSeed, LowerLimit, UpperLimit);
        }

        /// <summary>
        /// Builds a temporary vector with the limit-taking constructor and takes its Items, so the
        /// reversed-range check and the seeding behave exactly as there; the array allocated by
        /// base(nLen) is replaced.
        /// </summary>
        internal KeyVector(int nLen, int nRandomSeed, KeyValueRange vrange)
            : base(nLen)
        {
            this.Items = (new KeyVector(nLen, nRandomSeed, vrange.LowerLimit, vrange.UpperLimit)).Items;
        }
        
        public static KeyVector CreateRandomVector_C(int nLen, int nRandomSeed, KeyValueRange ValueRange)
        {
            return new KeyVector(nLen, nRandomSeed, ValueRange);
        }

        /// <summary>
        /// Builds 1 + Elements.Length values with FirstElement first, and a null or empty Elements
        /// gives a one-element vector. AggregateGroups relies on this when it passes a single
        /// double, since no other constructor takes one lone double.
        /// </summary>
        internal KeyVector(double FirstElement, params double[] Elements)
        {
            int nLenAdd;
            if (Elements == null || Elements.Length == 0)
            {
                nLenAdd = 0;
            }
            else
            {
                nLenAdd = Elements.Length;
            }
            Items = new double[1 + nLenAdd];
            Items[0] = FirstElement;
            for (int i = 0; i < nLenAdd; i++)
            {
                Items[i + 1] = Elements[i];
            }
        }

        /// <summary>
        /// Null or no arguments return the parameterless empty vector; otherwise the arguments are
        /// copied in order, without the separate first element the internal constructor needs.
        /// </summary>
        public static KeyVector CreateVectorWithElements(params double[] Elements)
        {
            if (Elements == null || Elements.Length == 0)
            {
                return new KeyVector();
            }
            KeyVector ret = new KeyVector(Elements.Length);
            for (int i = 0; i < Elements.Length; i++)
            {
                ret[i] = Elements[i];
            }
            return ret;
        }
        #endregion

        #region Properties and aggregated functions

        /// <summary>
        /// Renders each element in the general G format of the current culture, right-aligned in a
        /// 15-character field and joined with no separator. PadLeft never truncates, so a value
        /// longer than 15 characters widens its column. A null array gives {EmptyVector} and an
        /// empty array gives an empty string.
        /// </summary>
        internal static string FormatElements(double[] arr)
        {
            int nColumnWidth = 15;
            if (arr == null)
            {
                return "{EmptyVector}";
            }
            int nLen = arr.Length;
            string ret = "";
            string str;
            for (int i = 0; i < nLen; i++)
            {
                str = arr[i].ToString("G").PadLeft(nColumnWidth, ' ');
                ret += str;
            }
            return ret;
        }

        internal static string FormatVector(KeyVector V)
        {
            return FormatElements(V.Items);
        }

        public override string ToString()
        {
            return FormatElements(Items);
        }

        public KeyVector Clone()
        {
            return new KeyVector(Items);
        }


        /// <summary>
        /// Routes the array through Vector&lt;double&gt;.FromArray and takes its toArray output
        /// back into a KeyVector.
        /// </summary>
        public static KeyVector ArrayToVector(double[] arr)
        {
            Vector<double> V = Vector<double>.FromArray(arr);
            return new KeyVector(V.toArray);
        }

        #endregion


        #region Math operations
        /// <summary>
        /// Add a positive or a negative scalar to all the elements of a vector
        /// </summary>
        /// <param name="Vin"></param>
        /// <param name="x"></param>
        /// <returns></returns>
        public static KeyVector AddScalarToVector(KeyVector Vin, double x)
        {
            // Null and empty input both throw. The loop then adds x to each element of Vout, which
            // starts from Vin's values through the copy constructor; [1, 2] with x = -0.5 gives
            // [0.5, 1.5].
            if (Vin == null || Vin.IsEmpty)
            {
                throw new Exception("The input vector is empty!");
            }
            KeyVector Vout = new KeyVector(Vin);
            for (int i = 0; i < Vin.nLength; i++)
            {
                Vout[i] = Vout[i] + x;
            }
            return Vout;
        }

        public KeyVector AddScalar(double x)
        {
            return AddScalarToVector(this, x);
        }

        public static KeyVector operator +(KeyVector Vin, double x)
        {
            return AddScalarToVector(Vin, x);
        }
        /// <summary>
        /// Add two vectors elementwise
        /// </summary>
        /// <param name="V1"></param>
        /// <param name="V2"></param>
        /// <returns></returns>
        public static KeyVector AddTwoVectors(KeyVector V1, KeyVector V2)
        {
            // Both inputs must be non-null, non-empty and of equal length, and the sum goes into a
            // new vector of that length; [1, 2] + [10, 20] gives [11, 22].
            if (V1 == null || V2 == null || V1.IsEmpty || V2.IsEmpty)
            {
                throw new Exception("Empty input vector(s)!");
            }
            if (V1.nLength != V2.nLength)
            {
                throw new Exception("Can't add two vectors of different lengths!");
            }
            KeyVector ret = new KeyVector(V1.nLength);
            for (int i = 0; i < V1.nLength; i++)
            {
                ret[i] = V1[i] + V2[i];
            }
            return ret;
        }

        public KeyVector AddVector(KeyVector V2)
        {
            return AddTwoVectors(this, V2);
        }

        public static KeyVector operator +(KeyVector V1, KeyVector V2)
        {
            return AddTwoVectors(V1, V2);
        }

        /// <summary>
        /// Uses the same checks as AddTwoVectors. The result is V1 minus V2, so argument order
        /// matters: [5, 1] - [2, 3] gives [3, -2].
        /// </summary>
        public static KeyVector SubtractVector(KeyVector V1, KeyVector V2)
        {
            if (V1 == null || V2 == null || V1.IsEmpty || V2.IsEmpty)
            {
                throw new Exception("Empty input vector(s)!");
            }
            if (V1.nLength != V2.nLength)
            {
                throw new Exception("Can't subtract two vectors of different lengths!");
            }
            KeyVector ret = new KeyVector(V1.nLength);
            for (int i = 0; i < V1.nLength; i++)
            {
                ret[i] = V1[i] - V2[i];
            }
            return ret;
        }

        public static KeyVector operator -(KeyVector V1, KeyVector V2)
        {
            return SubtractVector(V1, V2);
        }

        /// <summary>
        /// Scales every element by x in a vector that starts from Vin's values through the copy
        /// constructor.
        /// </summary>
        public static KeyVector MultiplyVectorWithScalar (KeyVector Vin, double x)
        {
            if (Vin == null || Vin.IsEmpty)
            {
                throw new Exception("The input vector is empty!");
            }
            KeyVector Vout = new KeyVector(Vin);
            for (int i = 0; i < Vin.nLength; i++)
            {
                Vout[i] = Vout[i] * x;
            }
            return Vout;
        }

        public static KeyVector operator *(KeyVector Vin, double x)
        {
            return MultiplyVectorWithScalar(Vin, x);
        }

        /// <summary>
        /// Division follows IEEE double arithmetic, so x = 0 raises no exception: nonzero elements
        /// become positive or negative infinity and zero elements become NaN.
        /// </summary>
        public static KeyVector DivideVectorByScalar(KeyVector Vin, double x)
        {
            if (Vin == null || Vin.IsEmpty)
            {
                throw new Exception("The input vector is empty!");
            }
            KeyVector Vout = new KeyVector(Vin);
            for (int i = 0; i < Vin.nLength; i++)
            {
                Vout[i] = Vout[i] / x;
            }
            return Vout;
        }

        public static KeyVector operator /(KeyVector Vin, double x)
        {
            return DivideVectorByScalar(Vin, x);
        }


        /// <summary>
        /// Multiply two vectors elementwise
        /// </summary>
        /// <param name="V1"></param>
        /// <param name="V2"></param>
        /// <returns></returns>
        public static KeyVector MultiplyElementwise(KeyVector V1, KeyVector V2)
        {
            // Uses the same null, empty and length checks as the addition; [2, 3] and [4, 5] give
            // [8, 15].
            if (V1 == null || V2 == null || V1.IsEmpty || V2.IsEmpty)
            {
                throw new Exception("Empty input vector(s)!");
            }
            if (V1.nLength != V2.nLength)
            {
                throw new Exception("Can't multiply two vectors of different lengths!");
            }
            KeyVector ret = new KeyVector(V1.nLength);
            for (int i = 0; i < V1.nLength; i++)
            {
                ret[i] = V1[i] * V2[i];
            }
            return ret;
        }

        /// <summary>
        /// Accumulates V1[i] * V2[i] in index order after the same checks as elementwise
        /// multiplication; [1, 2, 3] and [4, 5, 6] give 4 + 10 + 18 = 32.
        /// </summary>
        public static double DotProduct(KeyVector V1, KeyVector V2)
        {
            double dotSum = 0;
            if (V1 == null || V2 == null || V1.IsEmpty || V2.IsEmpty)
            {
                throw new Exception("Empty input vector(s)!");
            }
            if (V1.nLength != V2.nLength)
            {
                throw new Exception("Can't multiply two vectors of different lengths!");
            }
            for (int i = 0; i < V1.nLength; i++)
            {
                dotSum += V1[i] * V2[i];
            }
            return dotSum;
        }

       


        /// <summary>
        /// Sums Items with LINQ after the null and empty check, so an empty vector throws rather
        /// than returning 0.
        /// </summary>
        public static double SumOfAllElements(KeyVector Vin)
        {
            if (Vin == null || Vin.IsEmpty)
            {
                throw new Exception("Empty input vector!");
            }
            return Vin.Items.Sum();
        }

        public double Sum()
        {
            return SumOfAllElements(this);
        }

        #endregion

        #region for image processing stuff

        /// <summary>
        /// Delegates the reshaping to Vector&lt;double&gt;.ToMatrix2 with the given fill direction
        /// and size, then wraps its toArray result as a KeyMatrix.
        /// </summary>
        public static KeyMatrix VectorToMatrix(KeyVector Vin, RowColDirection FillOpt, int nRows, int nCols)
        {
            Matrix<double> Vout = Vector<double>.ToMatrix2(Vin, FillOpt, nRows, nCols);
            return new KeyMatrix(Vout.toArray);
        }

        public KeyMatrix ToMatrix(RowColDirection FillOpt, int nRows, int nCols)
        {
            return VectorToMatrix(this, FillOpt, nRows, nCols);
        }

        #endregion

        #region Conversion to a one-dimensional matrix

        /// <summary>
        /// Wraps the result the same way as VectorToMatrix, but ToLineMatrix receives only FillOpt
        /// and no size.
        /// </summary>
        public static KeyMatrix VectorToOneDimMatrix (KeyVector Vin, RowColDirection FillOpt)
        {
            Matrix<double> Vout = Vector<double>.ToLineMatrix(Vin, FillOpt);
            return new KeyMatrix(Vout.toArray);
        }

        #endregion

        #region Sorting, selection, set operations, aggregation and search


        /// <summary>
        /// For example, Vin = [3, 1, 3, 2] gives Vind = [1, 3, 0, 2] and returns [1, 2, 3, 3], with
        /// the tie between positions 0 and 2 kept in that order.
        /// </summary>
        public static KeyVector Sort1(KeyVector Vin, out NumVector Vind)
        {
            if (Vin == null || Vin.IsEmpty)
            {
                throw new Exception("Empty input vector!");
            }
            // Positions are sorted by their value, and equal values by the position itself, so
            // equal values keep their order.
            int[] pos = new NumVector(0, 1, Vin.nLength).Items;
            Vind = new NumVector(0, 1, Vin.nLength);
            // Afterwards Vind gives, for each sorted slot, the position that element had in Vin.
            Vector<int>.QuickSortPairedWithComparer<int>(ref pos, ref Vind.Items, 0, Vin.nLength - 1,
                (a, b) => Vin[a].CompareTo(Vin[b]) != 0 ? Vin[a].CompareTo(Vin[b]) : a.CompareTo(b));
            // The sort moved only pos and Vind.Items and never Vin, so the ordered values are
            // gathered from Vin through Vind.
            return Vin.SelectElements(Vind);
        }

        public KeyVector Sort1(out NumVector Vind)
        {
            return Sort1(this, out Vind);
        }



        /// <summary>
        /// Gathers the Vin elements at the positions in Vind through
        /// Vector&lt;double&gt;.GatherByIndices and rewraps them as a KeyVector.
        /// </summary>
        public static KeyVector SelectElements(KeyVector Vin, NumVector Vind)
        {
            Vector<double> Vout = Vector<double>.GatherByIndices(Vin, Vind);
            return new KeyVector(Vout.toArray);
        }

        /// <summary>
        /// Performs the same gather as SelectElements; the Obsolete attribute makes the compiler
        /// warn callers.
        /// </summary>
        [Obsolete]
        public static KeyVector Partition(KeyVector Vin, NumVector Vind)
        {
            Vector<double> Vout = Vector<double>.GatherByIndices(Vin, Vind);
            return new KeyVector(Vout.toArray);
        }

        public KeyVector SelectElements(NumVector Vind)
        {
            return SelectElements(this, Vind);
        }


        [Obsolete]
        public KeyVector Partition (NumVector Vind)
        {
            return SelectElements(this, Vind);
        }

        /// <summary>
        /// Scatters V2 into V1 at the positions in Vind through
        /// Vector&lt;double&gt;.ScatterByIndices and returns the outcome as a new KeyVector.
        /// </summary>
        public static KeyVector AssignToPartition(KeyVector V1, NumVector Vind, KeyVector V2)
        {
            Vector<double> Vout = Vector<double>.ScatterByIndices(V1, Vind, V2);
            return new KeyVector(Vout.toArray);
        }

        /// <summary>
        /// Scalar overload in which Vector&lt;double&gt;.SetAtIndices puts x at each position in
        /// Vind.
        /// </summary>
        public static KeyVector AssignToPartition(KeyVector V1, NumVector Vind, double x)
        {
            Vector<double> Vout = Vector<double>.SetAtIndices(V1, Vind, x);
            return new KeyVector(Vout.toArray);
        }

        public static KeyVector Reverse(KeyVector Vin)
        {
            Vector<double> Vout = Vector<double>.Reversed(Vin);
            return new KeyVector(Vout.toArray);
        }

        public KeyVector Reverse()
        {
            return Reverse(this);
        }

        /// <summary>
        /// Concatenates V1 and V2 through Vector&lt;double&gt;.Concatenate and rewraps the result.
        /// </summary>
        public static KeyVector Append(KeyVector V1, KeyVector V2)
        {
            Vector<double> Vout = Vector<double>.Concatenate(V1, V2);
            return new KeyVector(Vout.toArray);
        }

        public KeyVector AppendVector(KeyVector V2)
        {
            return Append(this, V2);
        }

        /// <summary>
        /// Folds the list left to right: the result starts from the first vector and each later one
        /// is appended in turn, so ([1], [2, 3], [4]) gives [1, 2, 3, 4]. Null or no arguments give
        /// an empty vector.
        /// </summary>
        public static KeyVector AppendVectors(params KeyVector[] VecList)
        {
            if (VecList == null || VecList.Length == 0)
            {
                return new KeyVector();
            }
            KeyVector ret = new KeyVector( VecList[0]);
            for (int i = 1; i < VecList.Length; i++)
            {
                ret = KeyVector.Append(ret, VecList[i]);
            }
            return ret;
        }

        /// <summary>
        /// Passes straight to Vector&lt;double&gt;.MapToIndices, which fills both out parameters.
        /// </summary>
        public static void FindIndices (KeyVector V1, KeyVector V2, out NumVector Vind, out bool V2containsV1)
        {
            Vector<double>.MapToIndices(V1, V2, out Vind, out V2containsV1);
        }

        /// <summary>
        /// Union2 may produce a vector whose toArray is null. That case becomes an empty KeyVector
        /// instead of being handed to the double[] constructor.
        /// </summary>
        public static KeyVector Union(KeyVector V1, KeyVector V2)
        {
            Vector<double> Vout = Vector<double>.Union2(V1, V2);
            if (Vout.toArray == null)
            {
                return new KeyVector();
            }
            return new KeyVector(Vout.toArray);
        }

        /// <summary>
        /// Handles a null toArray from Intersection2 the same way as Union.
        /// </summary>
        public static KeyVector Intersection(KeyVector V1, KeyVector V2)
        {
            Vector<double> Vout = Vector<double>.Intersection2(V1, V2);
            if (Vout.toArray == null)
            {
                return new KeyVector();
            }
            return new KeyVector(Vout.toArray);
        }

        /// <summary>
        /// Handles a null toArray from Difference the same way as Union.
        /// </summary>
        public static KeyVector SetDifference(KeyVector V1, KeyVector V2)
        {
            Vector<double> Vout = Vector<double>.Difference(V1, V2);
            if (Vout.toArray == null)
            {
                return new KeyVector();
            }
            return new KeyVector(Vout.toArray);
        }

        /// <summary>
        /// Computes one statistic over Items with LINQ: sum, minimum, maximum or mean. An empty
        /// vector throws before LINQ is reached, and an option not listed in the switch throws as
        /// well.
        /// </summary>
        public static double Aggregate(KeyVector Vin, AggregateOption AggrOpt)
        {
            if (Vin == null || Vin.IsEmpty)
            {
                throw new Exception("Call Vector.Aggregate w/ empty vector!");
            }
            double ret;
            switch (AggrOpt)
            {
                case AggregateOption.nSum:
                    ret = Vin.Items.Sum();
                    break;
                case AggregateOption.nMin:
                    ret = Vin.Items.Min();
                    break;
                case AggregateOption.nMax:
                    ret = Vin.Items.Max();
                    break;
                case AggregateOption.nAvg:
                    ret = Vin.Items.Average();
                    break;
                default:
                    throw new Exception("Invalid Aggregation method!");
            }
            return ret;
        }

        /// <summary>
        /// Runs the caller's AggregateVector delegate on this vector after the emptiness check and
        /// returns its result unchanged.
        /// </summary>
        internal double ApplyAggregate(AggregateVector MyFunc)
        {
            double ret;
            KeyVector Vin = this;
            if (Vin == null || Vin.IsEmpty)
            {
                throw new Exception("Call Vector.Aggregate w/ empty vector!");
            }
            ret = MyFunc(Vin);
            return ret;
        }

        /// <summary>
        /// Forwards to the instance method, so a null Vin throws NullReferenceException rather than
        /// the method's own message.
        /// </summary>
        public static double Aggregate_MyFunc(KeyVector Vin, AggregateVector MyFunc)
        {
            return Vin.ApplyAggregate(MyFunc);
        }

        /// <summary>
        /// Splits Vin into the groups that NumVector.FindGroups builds from Vgroup and reduces each
        /// group to one value. For each dictionary entry, the elements at its indices are gathered
        /// and aggregated; if an entry holds indices [0, 2] of Vin = [1, 2, 3, 4], nSum gives 1 + 3
        /// = 4. Results are appended in Keys enumeration order, which Dictionary does not guarantee
        /// to be sorted. A null Vin throws NullReferenceException.
        /// </summary>
        internal static KeyVector AggregateGroups (KeyVector Vin, NumVector Vgroup, AggregateOption AggrOpt)
        {
            // An empty input returns before the lengths are compared, so Vgroup is not
            // checked in that case.
            if (Vin.IsEmpty)  // nLength may be 0
            {
                return new KeyVector();
            }
            if (Vin.nLength != Vgroup.nLength)
            {
                throw new Exception("Length of this vector must be the same as the argument vector!");
            }
            Dictionary<int, NumVector> Vs = NumVector.FindGroups(Vgroup);
            KeyVector ret = new KeyVector();
            foreach (int i in Vs.Keys)
            {
                KeyVector thisVector = Vin.SelectElements(Vs[i]);
                // new KeyVector(double) resolves to the first-element constructor with no extra
                // elements, which yields a one-element vector to append.
                ret = KeyVector.Append(ret, new KeyVector(Aggregate(thisVector, AggrOpt)));
            }
            return ret;
        }

        /// <summary>
        /// Groups the same way as AggregateGroups, but MyFunc reduces each group and is called
        /// directly, without the emptiness check in ApplyAggregate.
        /// </summary>
        internal static KeyVector AggregateGroupsByFunc(KeyVector Vin, NumVector Vgroup, AggregateVector MyFunc)
        {
            if (Vin.IsEmpty)  // nLength may be 0
            {
                return new KeyVector();
            }
            if (Vin.nLength != Vgroup.nLength)
            {
                throw new Exception("Length of this vector must be the same as the argument vector!");
            }
            Dictionary<int, NumVector> Vs = NumVector.FindGroups(Vgroup);
            KeyVector ret = new KeyVector();
            foreach (int i in Vs.Keys)
            {
                KeyVector thisVector = Vin.SelectElements(Vs[i]);
                ret = KeyVector.Append(ret, new KeyVector(MyFunc(thisVector)));
            }
            return ret;
        }

        /// <summary>
        /// Maps each element through MathOpr into a Vector&lt;Tout&gt; of the same length, so the
        /// result type may differ from double, as SignValues needs.
        /// </summary>
        internal static Vector<Tout> ApplyElementwise<Tout>(KeyVector Vin, SingleArgMathOperation<Tout, double> MathOpr)
        {
            if (Vin == null || Vin.IsEmpty)
            {
                throw new Exception("Empty input vector!");
            }
            Vector<Tout> Vout = new Vector<Tout>(Vin.nLength);
            for (int i = 0; i < Vin.nLength; i++)
            {
                Vout[i] = MathOpr(Vin[i]);
            }
            return Vout;
        }

        internal static KeyVector SineValues (KeyVector Vin)
        {
            return new KeyVector(ApplyElementwise<double>(Vin, Math.Sin).toArray);
        }

        internal static KeyVector AbsoluteValues(KeyVector Vin)
        {
            return new KeyVector(ApplyElementwise<double>(Vin, Math.Abs).toArray);
        }

        internal static KeyVector CeilingValues(KeyVector Vin)
        {
            return new KeyVector(ApplyElementwise<double>(Vin, Math.Ceiling).toArray);
        }

        internal static KeyVector FloorValues(KeyVector Vin)
        {
            return new KeyVector(ApplyElementwise<double>(Vin, Math.Floor).toArray);
        }

        /// <summary>
        /// Math.Round here is the double overload, which rounds midpoints to even: 2.5 becomes 2
        /// and 3.5 becomes 4.
        /// </summary>
        internal static KeyVector RoundValues (KeyVector Vin)
        {
            return new KeyVector(ApplyElementwise<double>(Vin, Math.Round).toArray);
        }

        /// <summary>
        /// Math.Sign gives -1, 0 or 1 as an int and throws ArithmeticException on NaN, so a single
        /// NaN element stops the whole conversion.
        /// </summary>
        internal static NumVector SignValues(KeyVector Vin)
        {
            return new NumVector(ApplyElementwise<int>(Vin, Math.Sign).toArray);
        }

        /// <summary>
        /// Works like ApplyElementwise but is fixed to double results, invoking MathOpr once per
        /// element in index order.
        /// </summary>
        public static KeyVector OperationOnElements(KeyVector Vin, OperationOnScalar<double> MathOpr)
        {
            if (Vin == null || Vin.IsEmpty)
            {
                throw new Exception("Empty input vector!");
            }
            KeyVector Vout = new KeyVector(Vin.nLength);
            for (int i = 0; i < Vin.nLength; i++)
            {
                Vout[i] = MathOpr.Invoke(Vin[i]);
            }
            return Vout;
        }

        /// <summary>
        /// Works like OperationOnElements for operations that take extra arguments; the output has
        /// the length of Vin.
        /// </summary>
        public static KeyVector OperationOnElements_OP(KeyVector Vin, OperationOnScalar_OP<double> MathOpr, params object[] OtherParameters)
        {
            if (Vin == null || Vin.IsEmpty)
            {
                throw new Exception("Empty input vector!");
            }
            KeyVector Vout = new KeyVector(Vin.nLength);
            for (int i = 0; i < Vin.nLength; i++)
            {
                // OtherParameters is passed unchanged to every call.
                Vout[i] = MathOpr(Vin[i], OtherParameters);
            }
            return Vout;
        }

        /// <summary>
        /// Collects matching positions and values in two parallel lists, so Vind[k] is the position
        /// of Vval[k]. For Vin = [5, 2, 7] with Larger and 4, Vind = [0, 2], Vval = [5, 7] and
        /// IfFound is true. With no match both outputs are empty and IfFound stays false. NaN
        /// elements fail every comparison except NotEqual.
        /// </summary>
        public static void FindElements(KeyVector Vin, ComparisonOption comp, double SearchValue, out NumVector Vind, out KeyVector Vval, out bool IfFound)
        {
            if (Vin == null || Vin.IsEmpty)
            {
                throw new Exception("Empty input vector!");
            }
            // IfFound gets its value before the switch, so it is set on every path that returns.
            IfFound = false;
            List<int> indList = new List<int>();
            List<double> valList = new List<double>();
            switch (comp)
            {
                case ComparisonOption.Equal:
                    for (int i = 0; i < Vin.nLength; i++)
                    {
                        if (Vin[i] == SearchValue)
                        {
                            indList.Add(i);
                            valList.Add(Vin[i]);
                        }
                    }
                    break;
                case ComparisonOption.NotEqual:
                    for (int i = 0; i < Vin.nLength; i++)
                    {
                        if (Vin[i] != SearchValue)
                        {
                            indList.Add(i);
                            valList.Add(Vin[i]);
                        }
                    }
                    break;
                case ComparisonOption.Larger:
                    for (int i = 0; i < Vin.nLength; i++)
                    {
                        if (Vin[i] > SearchValue)
                        {
                            indList.Add(i);
                            valList.Add(Vin[i]);
                        }
                    }
                    break;
                case ComparisonOption.Smaller:
                    for (int i = 0; i < Vin.nLength; i++)
                    {
                        if (Vin[i] < SearchValue)
                        {
                            indList.Add(i);
                            valList.Add(Vin[i]);
                        }
                    }
                    break;
                case ComparisonOption.LargerOrEqual:
                    for (int i = 0; i < Vin.nLength; i++)
                    {
                        if (Vin[i] >= SearchValue)
                        {
                            indList.Add(i);
                            valList.Add(Vin[i]);
                        }
                    }
                    break;
                case ComparisonOption.SmallerOrEqual:
                    for (int i = 0; i < Vin.nLength; i++)
                    {
                        if (Vin[i] <= SearchValue)
                        {
                            indList.Add(i);
                            valList.Add(Vin[i]);
                        }
                    }
                    break;
                default:
                    throw new Exception("Invalid comparison option!");
            }
            if (indList.Count() > 0)
            {
                IfFound = true;
                Vind = new NumVector(indList.ToArray());
                Vval = new KeyVector(valList.ToArray());
            }
            else
            {
                Vind = new NumVector();
                Vval = new KeyVector();
            }
        }

        /// <summary>
        /// Writes a 0/1 mask into Vres and the positions holding 1 into MatchedInd. V1 = [1, 5, 3]
        /// and V2 = [2, 5, 1] with LargerOrEqual give Vres = [0, 1, 1] and MatchedInd = [1, 2].
        /// </summary>
        public static void CompareElements(KeyVector V1, KeyVector V2, ComparisonOption comp, out NumVector Vres, out NumVector MatchedInd)
        {
            // Only null vectors or null Items are rejected; unlike the arithmetic methods, IsEmpty
            // is not tested.
            if (V1 == null || V2 == null || V1.Items == null || V2.Items == null)
            {
                throw new Exception("Empty input vector!");
            }
            if (V1.nLength != V2.nLength)
            {
                throw new Exception("Can't compare elements of two vectors of different lengths");
            }

            Vres = new NumVector(V1.nLength);
            List<int> indList = new List<int>();
            switch (comp)
            {
                case ComparisonOption.Equal:
                    for (int i = 0; i < V1.nLength; i++)
                    {
                        if (V1[i] == V2[i])
                        {
                            Vres[i] = 1;
                            indList.Add(i);
                        }
                        else
                        {
                            Vres[i] = 0;
                        }
                    }
                    break;
                case ComparisonOption.NotEqual:
                    for (int i = 0; i < V1.nLength; i++)
                    {
                        if (V1[i] != V2[i])
                        {
                            Vres[i] = 1;
                            indList.Add(i);
                        }
                        else
                        {
                            Vres[i] = 0;
                        }
                    }
                    break;
                case ComparisonOption.Larger:
                    for (int i = 0; i < V1.nLength; i++)
                    {
                        if (V1[i] > V2[i])
                        {
                            Vres[i] = 1;
                            indList.Add(i);
                        }
                        else
                        {
                            Vres[i] = 0;
                        }
                    }
                    break;
                case ComparisonOption.Smaller:
                    for (int i = 0; i < V1.nLength; i++)
                    {
                        if (V1[i] < V2[i])
                        {
                            Vres[i] = 1;
                            indList.Add(i);
                        }
                        else
                        {
                            Vres[i] = 0;
                        }
                    }
                    break;
                case ComparisonOption.LargerOrEqual:
                    for (int i = 0; i < V1.nLength; i++)
                    {
                        if (V1[i] >= V2[i])
                        {
                            Vres[i] = 1;
                            indList.Add(i);
                        }
                        else
                        {
                            Vres[i] = 0;
                        }
                    }
                    break;
                case ComparisonOption.SmallerOrEqual:
                    for (int i = 0; i < V1.nLength; i++)
                    {
                        if (V1[i] <= V2[i])
                        {
                            Vres[i] = 1;
                            indList.Add(i);
                        }
                        else
                        {
                            Vres[i] = 0;
                        }
                    }
                    break;
                default:
                    throw new Exception("Invalid comparison option!");
            }
            if (indList.Count() > 0)
            {
                MatchedInd = new NumVector(indList.ToArray());
            }
            else
            {
                MatchedInd = new NumVector();
            }
        }


        /// <summary>
        /// Removes the elements at the positions in Vind in one pass over Vin, with a cursor into
        /// the deduplicated, sorted positions. For Vin = [10, 20, 30, 40] and Vind = [2, 0, 2], the
        /// positions become [0, 2], i = 0 and i = 2 are skipped, and the result is [20, 40].
        /// Positions at or past the end of Vin are never reached and have no effect.
        /// </summary>
        public static KeyVector ExcludeElements (KeyVector Vin, NumVector Vind)
        {
            if (Vin.Items == null)
            {
                throw new Exception("Empty input vector!");
            }
            if (Vind.IsEmpty)
            {
                // An empty Vind returns the same Vin instance rather than a new vector, so later
                // changes to the result also reach Vin.
                return Vin;
            }

            List<double> lst = new List<double>();
            // The pass below consumes positions one at a time in ascending order. A repeated
            // position would move the cursor onto its copy and cause the next element to be
            // dropped as well, which is why repeats are removed first.
            NumVector VindUni = NumVector.Unique(Vind);
            NumVector seq;
            VindUni = NumVector.Sort1(VindUni, out seq); 
            int curInd = 0; // index to look for the next exclusion
            try
            {
                for (int i = 0; i < Vin.nLength; i++)
                {
                    // The element is kept when every exclusion is used up or the next exclusion
                    // lies further ahead; otherwise i has reached that position and the cursor
                    // advances.
                    if (curInd >= VindUni.nLength || i < VindUni[curInd])
                    {
                        lst.Add(Vin[i]);
                    }
                    else
                    {
                        // exclude this element
                        curInd++;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in the pass is rethrown as a plain Exception whose message begins
                // with Corrupted, and the original exception type is not kept.
                throw new Exception("Corrupted: " + ex.Message + "Check your original data!");
            }

            // An input whose elements are all excluded yields the parameterless empty vector.
            if (lst.Count() > 0)
            {
                return new KeyVector(lst.ToArray());
            }
            else
            {
                return new KeyVector();
            }
        }

        /// <summary>
        /// A null or empty Set returns false. If the first element of Set equals NullReplacement (0
        /// by default), the result is true whatever Val is. Otherwise the elements are compared
        /// with Val in order, and the first exact equality returns true.
        /// </summary>
        public static bool IfValueFoundInSet(double Val, KeyVector Set, double NullReplacement = 0)
        {
            if (Set == null || Set.IsEmpty)
            {
                return false;
            }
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

        #endregion

        #region Conversion to text

        /// <summary>
        /// A null V throws NullReferenceException at the IsEmpty check, and an empty V gives an
        /// empty TextVector.
        /// </summary>
        internal static TextVector ToTextVector(KeyVector V)
        {
            if (V.IsEmpty)
            {
                return new TextVector();
            }
            TextVector Vout = new TextVector(V.nLength);
            // Each element uses the round-trip "R" format of the current culture, which parses back
            // to the same double.
            for (int i=0; i< V.nLength; i++)
            {
                Vout[i] = V[i].ToString("R");
            }
            return Vout;
        }

        #endregion
    }
}
