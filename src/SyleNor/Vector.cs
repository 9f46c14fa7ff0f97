using System;
using System.Collections.Generic;
using System.Linq;

namespace SyleNor
{
    /// <summary>
    /// Each constructor copies its input array. The static operations build new vectors and leave
    /// their inputs unchanged, except the swap and shuffle methods, which reorder in place.
    /// </summary>
    public class Vector<T>
    {
        internal T[] Items;
        internal Vector()
        {
            // Every constructor makes this call first, so each construction path goes through it.
            ProtosHelp.TrackUsage(true, false);
            // An empty vector holds a zero-length array, not null, so nLength is 0 and IsEmpty is
            // true.
            Items = new T[0];
        }
        internal Vector(int nLen)
        {
            ProtosHelp.TrackUsage(true, false);
            if (nLen < 0)
            {
                throw new Exception("Vector<T>(int nLen), nLen<0");
            }
            // Elements start as default(T), for example 0 for double.
            Items = new T[nLen];
        }
        internal Vector(T[] arr)
        {
            ProtosHelp.TrackUsage(true, false);
            if (arr == null || arr.Length == 0)
            {
                Items = new T[0];
                return;
            }
            // Clone makes a shallow copy, so later writes to the caller's array do not reach this
            // vector. For reference types the element objects are still shared.
            Items = (T[])arr.Clone();
        }
        internal Vector(Vector<T> V)
        {
            ProtosHelp.TrackUsage(true, false);
            if (V == null || V.IsEmpty)
            {
                Items = new T[0];
                return;
            }
            Items = (T[])V.Items.Clone();
        }
        /// <summary>
        /// With T = int, a single argument binds to the Vector(int nLen) constructor, not this one,
        /// because a normal-form match beats a params expansion. So new Vector&lt;int&gt;(5) is
        /// five zeros, not {5}.
        /// </summary>
        internal Vector(T FirstElement, params T[] Elements)
            //This constructor allows creating vector with elements e.g.:
            //Vector<double> V = new Vector<double>(1.1);
            //Vector<double> V = new Vector<double>(1.1, 2.2, 3.3);
        {
            ProtosHelp.TrackUsage(true, false);
            int nLenAdd;
            // Elements is null only when a caller passes an explicit null as the second argument;
            // the result then has length 1.
            if (Elements == null || Elements.Length == 0)
            {
                nLenAdd = 0;
            }
            else
            {
                nLenAdd = Elements.Length;
            }
            Items = new T[1 + nLenAdd];
            Items[0] = FirstElement;
            for (int i = 0; i < nLenAdd; i++)
            {
                Items[i + 1] = Elements[i];
            }
        }
        public T this[int Ind]
        {
            // No extra check is done. An out-of-range index throws IndexOutOfRangeException from
            // the array.
            get { return Items[Ind]; }
            set { Items[Ind] = value; }
        }

        public int nLength
        {
            get
            {
                if (Items != null)
                {
                    return this.Items.Length;
                }
                return 0;
            }
        }
        /// <summary>
        /// Returns the backing array itself, not a copy, so writes through it change this vector.
        /// </summary>
        public T[] toArray
        {
            get { return this.Items; }
        }
        public bool IsEmpty
        {
            get
            {
                if (this == null || Items == null || this.Items.Length == 0)
                {
                    return true;
                }
                return false;
            }
        }

 
        internal static Matrix<T> ToMatrix2(Vector<T> V, RowColDirection rcDirection, int nRows, int nCols)
        //Returns a matrix of a size (nRows X nCols) with elements copied from the input vector V
        //Elements of the input vector V will be repeated in the output matrix.
        //nRows and nCols MUST NOT be smaller than 1
        //if the input vector is HUGE and etc the output matrix will be HUGE and etc.
        {
            Matrix<T> M;
            int nLenIn;
            int nRow;
            int nCol;
            int i;


            if (V == null)
            {
                throw new Exception("Vector<T>.ExtendVector(...), V==null");
            }

            // An empty V returns here, before the size check, so it never throws for bad nRows or
            // nCols.
            if (V.IsEmpty)
            {
                return new Matrix<T>();
            }

            if (nRows<1 || nCols<1)
            {
                throw new Exception("Vector<T>.ExtendVector(..), nRows or/and nCols need to be larger than zero");
            }

            M = new Matrix<T>(nRows, nCols);
            nLenIn = V.nLength;

            switch (rcDirection)
            {
                case RowColDirection.RowByRow:
                    for (nRow = 0; nRow < nRows; nRow++)
                    {
                        for (nCol = 0; nCol < nCols; nCol++)
                        {
                            // i is the position in fill order. The modulo repeats V when the
                            // matrix has more cells than V has elements, and drops the tail when
                            // it has fewer. Example: V={a,b,c}, 2x2 RowByRow gives [[a,b],[c,a]];
                            // ColByCol gives [[a,c],[b,a]].
                            i = nRow * nCols + nCol;
                            M[nRow, nCol] = V[i % nLenIn];
                        }
                    }
                    break;
                case RowColDirection.ColByCol:
                    for (nCol = 0; nCol < nCols; nCol++)
                    {
                        for (nRow = 0; nRow < nRows; nRow++)
                        {
                            i = nCol * nRows + nRow;
                            M[nRow, nCol] = V[i % nLenIn];
                        }
                    }
                    break;
                default:
                    throw new Exception("Vector<T>.ExtendVector(..), invalid rcDirection == " + rcDirection);
            }

            return M;
        }
        /// <summary>
        /// RowByRow gives a 1 x n matrix and ColByCol gives an n x 1 matrix. An empty V gives an
        /// empty matrix.
        /// </summary>
        internal static Matrix<T> ToLineMatrix(Vector<T> V, RowColDirection rcDirection)
        //Returns a single-row (RowByRow) or a single-column (ColByCol) matrix 
        //with elements copied from the input vector V
        {
            Matrix<T> M;
            int nLenIn;
            int nRow, nCol;



            if (V == null)
            {
                throw new Exception("Vector<T>.ExtendVector(...), V==null");
            }

            if (V.IsEmpty)
            {
                return new Matrix<T>();
            }

            nLenIn = V.nLength;


            switch (rcDirection)
            {
                case RowColDirection.RowByRow:
                    M = new Matrix<T>(1, nLenIn);
                    for (nCol = 0; nCol < nLenIn; nCol++)
                    {
                        M[0, nCol] = V[nCol];
                    }
                    break;
                case RowColDirection.ColByCol:
                    M = new Matrix<T>(nLenIn, 1);
                    for (nRow = 0; nRow < nLenIn; nRow++)
                    {
                        M[nRow, 0] = V[nRow];
                    }
                    break;
                default:
                    throw new Exception("Vector<T>.ExtendVector(..), invalid rcDirection == " + rcDirection);
            }

            return M;
        }
        /// <summary>
        /// Indices may repeat, so an element can appear more than once. Example: V={a,b,c},
        /// IndVec={2,0,2} gives {c,a,c}. V is checked first, so an empty V throws even when IndVec
        /// is empty.
        /// </summary>
        internal static Vector<T> GatherByIndices(Vector<T> V, NumVector IndVec)
        //GatherByIndices returns a vector of length IndVec.Items.Length
        //IndVec should NOT contain ANY elements equal or larger then V.nLength
        //IndVec should NOT contain ANY negative elements
        //IF IndVec.IsEmpty==true then Vout.IsEmpty  - returns an empty Vector<T>
        {
            Vector<T> VOut;


            if (V == null || V.IsEmpty)
            {
                throw new Exception("Vector<T>.IndexingVector(..), vector V == null or (is empty)");
            }

            if (IndVec == null || IndVec.IsEmpty)
            {
                return new Vector<T>();
            }
            VOut = new Vector<T>(IndVec.nLength);

            // Any failure inside the loop is rethrown as a plain Exception. Only the original
            // message is kept, not its type or stack trace.
            try
            {
                for (int i = 0; i < IndVec.nLength; i++)
                {
                    VOut[i] = V[IndVec[i]];
                }
            }
            catch (Exception e)
            {
                throw new Exception("Vector<T>.IndexingVector(..), exception e = " + e.Message + 
                    ", probably, at least one indexing element of the Indices vector IndVec is out of range");
            }

            return VOut;
        }

        /// <summary>
        /// Every check runs before the copy, so on any exception no output is built. Uniqueness of
        /// Ind means the order of writes cannot affect the result. Example: V1={a,b,c,d},
        /// Ind={3,1}, V2={x,y} gives {a,y,c,x}.
        /// </summary>
        internal static Vector<T> ScatterByIndices(Vector<T> V1, NumVector Ind, Vector<T> V2)
        //ScatterByIndices(V1, ind, V2) returns a vector Vout = copy of V1 except:
        //Vout[ind[i]] = V2[i]. The input vectors V1, ind, V2 remain unmodified
        //ind should NOT contain ANY elements equal or larger then V1.Items.Length
        //ind should NOT contain ANY elements smaller then 0
        //ind should contain unique indices, hence any elements can not be repeated in ind
        //ind.Length MUST be equal V2.Length and MUST be smaller or equal V1.Length
        //Or all vectors should not be empty.
        //If the input is wrong does not do any modification.
        {
            Vector<T> vOut;

            if (V1.Items == null || V2.Items == null || Ind.Items == null)
            {
                throw new Exception("Vector<T>.SetVectorElements, at least one vector of the input vectors is empty");
            }
            if (Ind.nLength != V2.nLength || Ind.nLength > V1.nLength)
            {
                throw new Exception("Vector<T>.SetVectorElements, vector of indices (Ind) has invalid size: " + 
                    "(Ind.nLength != V2.nLength || Ind.nLength > V1.nLength): (" + Ind.nLength + ", " + V2.nLength + ", " + V1.nLength + ")");
            }
            if (Ind.Items.Min() < 0 || Ind.Items.Max() >= V1.nLength)
            {
                throw new Exception("Vector<T>.SetVectorElements, at least one indexing element of the Indices vector Ind is out of range");
            }
            if (NumVector.IsUnique(Ind) == false)
            {
                throw new Exception("Vector<T>.SetVectorElements, some elements of indices vector Ind are repeated!");
            }

            // Writes go to a copy, so V1 stays unchanged.
            vOut = new Vector<T>(V1);

            for (int i = 0; i < Ind.nLength; i++)
            {
                vOut[Ind[i]] = V2[i];
            }

            return vOut;
        }
        /// <summary>
        /// No length match is needed here, since one value x goes to every listed index. Example:
        /// V={a,b,c}, Ind={0,2} gives {x,b,x}.
        /// </summary>
        internal static Vector<T> SetAtIndices(Vector<T> V, NumVector Ind, T x)
        //SetAtIndices(V, ind, x) returns a vector Vout = copy of V1 except:
        //Vout[ind[i]] = x. The input vectors V1 and ind remain unmodified
        //ind should NOT contain ANY elements equal or larger then V.Items.Length
        //ind should NOT contain ANY elements smaller then 0
        //ind should contain unique indices, hence any elements can not be repeated in ind
        //ind.Length MUST be larger or equal 1 and MUST be smaller or equal V.Length
        //if the input is wrong does not do any modification.
        {
            Vector<T> vOut;

            if (V.Items == null || Ind.Items == null)
            {
                throw new Exception("Vector<T>.SetVectorElements, at least one vector of the input vectors is empty");
            }
            if (Ind.Items.Min() < 0 || Ind.Items.Max() >= V.nLength)
            {
                throw new Exception("Vector<T>.SetVectorElements, at least one indexing element of the Indices vector Ind is out of range");
            }
            if (NumVector.IsUnique(Ind) == false)
            {
                throw new Exception("Vector<T>.SetVectorElements, some elements of indices vector Ind are repeated!");
            }

            vOut = new Vector<T>(V);

            for (int i = 0; i < Ind.nLength; i++)
            {
                vOut[Ind[i]] = x;
            }

            return vOut;
        }

        /// <summary>
        /// Sorts an array in ascending order (quicksort), recording the permutations in a companion array
        /// </summary>
        /// <param name="values"> input array, on exit - sorted in the range [left, right] </param>
        /// <param name="positions"> Permutations are recorded in this input/output array </param>
        /// <param name="left"> Left index. Generally, this must equal to 0 at input, but is modified in internal recursive execution </param>
        /// <param name="right"> Right index. Generally, this must equal to the Length of the input array minus 1 </param>
        /// Algorythm: [1] http://www.algolist.net/Algorithms/Sorting/Quicksort
        internal static void QuickSortPaired(ref double[] values, ref int[] positions, int left, int right)
        {
            // Hoare-style partition around the value at the middle index. Every move in values is
            // mirrored in positions, so positions[k] always travels with values[k]. Filling
            // positions with 0..n-1 beforehand therefore yields the original positions. Example:
            // values={3,1,2}, positions={0,1,2} becomes values={1,2,3}, positions={1,2,0}. Equal
            // values may change relative order. With right = -1 the pivot read is values[0], so an
            // empty array throws.
            double pivot, t0;
            int t;
            int i = left, j = right;

            // The pivot is held by value, not by index, so the swaps below cannot change it
            // mid-pass.
            pivot = values[(left + right) / 2];


            // The inner scans are capped at right and left, so they never leave the range. After
            // this loop, [left, j] holds values not above the pivot and [i, right] values not below
            // it.
            while (i <= j)
            {
                while (values[i] < pivot && i < right) i++;
                while (pivot < values[j] && j > left) j--;

                // Elements equal to the pivot are swapped too. This keeps both halves shrinking
                // when many values repeat.
                if (i <= j)
                {
                    t0 = values[i]; t = positions[i];
                    values[i] = values[j]; positions[i] = positions[j];
                    values[j] = t0; positions[j] = t;
                    i++;
                    j--;
                }
            }


            if (left < j)
            {
                QuickSortPaired(ref values, ref positions, left, j);
            }

            if (i < right)
            {
                QuickSortPaired(ref values, ref positions, i, right);
            }
            return;
        }
        internal static void QuickSortPairedWithComparer<T0>(ref T0[] values, ref int[] positions, int left, int right, CompareValues<T0> cmp)
        //QuickSortPairedWithComparer(ref T0[] values, ref int[] positions, int left, int right, CompareValues<T0> cmp) sorts the array 
        //simultaneously writing down permutations to
        //the array positions. The compare rule is dictated by the delegate function
        //values is the input array - unsorted, plus at the end corresponding changes (related to sorting) in 
        //array positions
        //left is an index of the first element in the range that should be sorted, generally = 0
        //right is the index of the last element in the range that should be sorted, generally = values.Length-1
        {
            // Same scheme as QuickSortPaired, with the ordering supplied by cmp. A negative result
            // means the first argument sorts before the second, and cmp must be consistent for the
            // partition to end correctly.
            T0 pivot, t0;
            int t;
            int i, j;

            i = left;
            j = right;
            pivot = values[(left + right) / 2];
            while (i <= j)
            {
                while (cmp(values[i], pivot) < 0 && i < right) i++;
                while (cmp(pivot, values[j]) < 0 && j > left) j--;
                if (i <= j)
                {
                    t0 = values[i]; t = positions[i];
                    values[i] = values[j]; positions[i] = positions[j];
                    values[j] = t0; positions[j] = t;
                    i++;
                    j--;
                }
            }

            if (left < j)
            {
                QuickSortPairedWithComparer(ref values, ref positions, left, j, cmp);
            }

            if (i < right)
            {
                QuickSortPairedWithComparer(ref values, ref positions, i, right, cmp);
            }

            return;

        }

        internal static Vector<T> Reversed(Vector<T> V)
        //Reverts the order of the elements in a vector
        //Returns Vout, where Vout[i]=Vin[V.Items.Length-1-i]
        {
            Vector<T> W;

            if (V == null || V.IsEmpty)
            {
                // Throws on an empty input instead of returning an empty vector. Example: {a,b,c}
                // gives {c,b,a}.
                throw new Exception("Vector<T>.FlipVector(..), V==null or is empty");
            }

            W = new Vector<T>(V.nLength);
            for (int i = 0; i < V.nLength; i++)
            {
                W[i] = V[V.nLength - 1 - i];
            }

            return W;
        }

        internal static Vector<T> Concatenate(Vector<T> V1, Vector<T> V2)
        //Concatenate(V1, V2) appends a vector V2 to a vector V1 at the end forming a vector
        //containing V1.Items.Length + V2.Items.Length elements
        //or the combination of an empty with a non empty vector produces a vector that is not empty
        {
            int nLen1, nLen2;
            Vector<T> Vout;

            // A null vector or null Items is treated as empty on either side. The result never
            // shares an array with an input.
            if (V1 == null || V1.Items == null)
            {
                if (V2 == null || V2.Items == null)
                {
                    return new Vector<T>();
                }
            }

            if (V1 == null || V1.Items == null)
            {
                return new Vector<T>((T[]) V2.Items.Clone());
            }

            if (V2 == null || V2.Items == null)
            {
                return new Vector<T>((T[]) V1.Items.Clone());
            }

            nLen1 = V1.nLength;
            nLen2 = V2.nLength;

            Vout = new Vector<T>(nLen1 + nLen2);

            for (int i = 0; i < nLen1; i++)
            {
                Vout[i] = V1[i];
            }
            for (int i = 0; i < nLen2; i++)
            {
                Vout[i + nLen1] = V2[i];
            }

            return Vout;
        }

        internal static Vector<T> ConcatenateAll(params Vector<T>[] VecList)
        //ConcatenateAll() concatenates any number of vectors
        {
            Vector<T> Vout;


            if (VecList == null || VecList.Length == 0)
            {
                return new Vector<T>();
            }

            // The copy constructor turns a null first entry into an empty start. Later null
            // entries are skipped by Concatenate.
            Vout = new Vector<T>(VecList[0]);

            for (int i = 1; i < VecList.Length; i++)
            {
                Vout = Vector<T>.Concatenate(Vout, VecList[i]);
            }

            return Vout;
        }

        internal static void MapToIndices(Vector<T> V1, Vector<T> V2, out NumVector Ind, out bool bFound)
        //Suppose we have two vectors V1 and V2, MapToIndices finds its so called
        //inverse mapping, that is Ind[i] = k, such that V2[k] = V1[i]. If such mapping does not exist
        //then Ind[i] = -1, all vectors must NOT be empty and can have repeated values. 
        //at return bFound == false means that not every V1[i] can be found in V2
        {
            Dictionary<T, int> firstIndex;

            if (V1 == null || V2 == null || V1.IsEmpty || V2.IsEmpty)
            {
                throw new Exception("Vector<T>.FindInverseMapping(..), V1==null || V2==null || V1.IsEmpty || V2.IsEmpty");
            }

            bFound = true;


            firstIndex = new Dictionary<T, int>();
            Ind = new NumVector(V1.nLength);

            for (int i = 0; i < V2.nLength; i++)
            {
                // Only the first occurrence in V2 is stored, so repeated values map to their
                // lowest index. Example: V1={b,x,a}, V2={a,b,a} gives Ind={1,-1,0} and bFound ==
                // false. A null element makes the dictionary throw.
                if (firstIndex.ContainsKey(V2[i]) == false)
                {
                    firstIndex.Add(V2[i], i);
                }
                //We don't add second key value pair in case if there are repetitions
            }
            for (int i = 0; i < V1.nLength; i++)
            {
                if (firstIndex.ContainsKey(V1[i]) == true)
                {
                    Ind[i] = firstIndex[V1[i]];
                }
                else
                {
                    Ind[i] = -1;
                    bFound = false;
                }
            }
        }

        internal static Vector<T> FromArray(T[] a)
        //Simply returns a new Vector<T> created from the input array
        {
            try
            {
                if (a == null || a.Length == 0)
                {
                    return new Vector<T>();
                }
                return new Vector<T>(a);
            }
            catch (Exception e)
            {
                throw new Exception("Vector<T>.VectorToVector(T[] a), exception:" + e.Message);
            }
        }



        public static NumVector FindElementsInSet(Vector<T> V1, Vector<T> Vset, out bool SetContainsV1)
        //This function loops through V1 and every element of V1 into Vset (V1[i] == Vset[di]), 
        //returns indexInSet = FindElementsInSet(V1, Vset), so that: V1[i] == Vset[indexInSet[i]]
        //SetContainsV1 == false if not all values of V1 were found in Vset
        //All repeated elements in Vset should be removed via Vector.Distinct              
        {
            Dictionary<T, int> indexInSet;
            List<int> Indices;


            if (V1 == null || Vset == null || V1.IsEmpty || Vset.IsEmpty)
            {
                throw new Exception("Vector<T>.IndexListVector(..), V1==null || Vset==null  || V1.IsEmpty || Vset.IsEmpty ");
            }

            // This check must stay ahead of the loop below, because Dictionary.Add throws on a
            // duplicate key.
            if (Vector<T>.HasUniqueElements(Vset) == false)
            {
                throw new Exception("Vector<T>.IndexListVector(..), V2 has repeated elements, Remove repetition with Vector.SelectUniqueElements first");
            }

            SetContainsV1 = true;   //assume set Vset contains all elemetns of V1 until it is proven to be false
            indexInSet = new Dictionary<T, int>();
            Indices = new List<int>();
            // V1 is made distinct before the search, and values missing from Vset are dropped
            // rather than marked, so the result has one entry per distinct V1 value that was found
            // and no longer lines up position by position with the caller's V1. Example:
            // V1={c,a,c,z}, Vset={a,b,c} gives {2,0} and SetContainsV1 == false.
            V1 = Vector<T>.Distinct(V1);    //Eleminating all repetitions in V1


            for (int i = 0; i < Vset.nLength; i++)
            {
                indexInSet.Add(Vset[i], i);
            }

            for (int i = 0; i < V1.nLength; i++)
            {
                if (indexInSet.ContainsKey(V1[i]) == true)
                {
                    Indices.Add(indexInSet[V1[i]]);
                }
                else
                {
                    SetContainsV1 = false;
                }
            }

            return new NumVector(Indices.ToArray());
        }

        public static int FindElementInSet<T0>(T0 Value, Vector<T0> Set, out bool IfFound) where T0 : IComparable<T0>
        //Finds the firs occurence of Value in Set
        //IfFound == false means that the Value is not present in the Set
        //One can consideg using int.MinValue in the caller function in this case
        {

            if (Set.IsEmpty)
            {
                IfFound = false;
                return -1;
            }

            for (int i = 0; i < Set.nLength; i++)
            {
                // Linear scan that returns the lowest matching index, or -1 with IfFound false.
                if (Value.CompareTo(Set[i]) == 0)
                {
                    IfFound = true;
                    return i;
                }
            }
            IfFound = false;
            return -1;
        }

        public static bool IfV2containsV1(Vector<T> V1, Vector<T> V2)
        //This function returns true if every element of V1 is present in V2
        //by two empty vectors are considered to be - is found in the sense 
        {
            Dictionary<T, bool> inV2;

            //Rules for detecting found elements of empty vectors
            if (V1 == null || V1.IsEmpty)
            {
                if (V2 == null || V2.IsEmpty)
                {
                    return true;
                }
            }
            if (V1 == null || V1.IsEmpty)
            {
                if (V2 != null && !V2.IsEmpty)
                {
                    return true;
                }
            }
            if ((V2 == null || V2.IsEmpty) && (V1 != null && !V1.IsEmpty))
            {
                return false;
            }



            inV2 = new Dictionary<T, bool>();

            for (int i = 0; i < V2.nLength; i++)
            {
                if (inV2.ContainsKey(V2[i]) == false)
                {
                    inV2.Add(V2[i], true);
                }
            }

            for (int i = 0; i < V1.nLength; i++)
            {
                if (inV2.ContainsKey(V1[i]) == false)
                {
                    return false;
                }
            }

            return true;
        }
        public static bool IfVectorContainsValue<T0>(Vector<T0> V, T0 Value) where T0 : IComparable<T0>
        //checks if any element of V is Value. If yes returns true, false otherwise
        //for V, null or an empty vector always return false
        {
            if (V == null || V.IsEmpty)
            {
                return false;
            }

            for (int i = 0; i < V.nLength; i++)
            {
                if (V[i].CompareTo(Value) == 0)
                {
                    return true;
                }
            }
            return false;
        }

        internal static Vector<T> Distinct(Vector<T> V)
        {
            // Only null Items throws. A zero-length vector gives an empty result.
            if(V.Items == null)
            {
                throw new Exception("Vector<T>.IVector<T0> JSelectUniqueElements() vector V is empty");
            }
            return new Vector<T>(V.Items.ToList<T>().Distinct().ToArray<T>());
        }

        //This function takes its input vector Vin and returnes a vector that will contain
        //unique elements of Vin starting from its lower index elements, it also
        //returnes a vector of indices: IndOut, such that the i-th output element corresponds to 
        //Vin.Items[IndOut.Items[i]]
        internal static Vector<T> DistinctWithIndices(Vector<T> Vin, out NumVector IndOut)
        {
            // Example: Vin={b,a,b,c,a} gives IndOut={0,1,3} and the result {b,a,c}.
            Dictionary<T, bool> seen;
            List<int> Indices;

            if (Vin == null || Vin.IsEmpty)
            {
                throw new Exception("Vector<T0>.JSelectUniqueValues(), Vin == null || Vin.IsEmpty");
            }

            seen = new Dictionary<T, bool>();
            Indices = new List<int>();

            for (int i = 0; i < Vin.nLength; i++)
            {
                if (seen.ContainsKey(Vin[i]) == false)
                {
                    Indices.Add(i);
                    seen[Vin[i]] = true;
                }
            }

            IndOut = new NumVector(Indices.ToArray());
            // GatherByIndices rejects an empty vector. The check on Vin above guarantees it is not
            // empty here.
            return GatherByIndices(Vin, IndOut);

        }

        internal static bool HasUniqueElements(Vector<T> V)
        //returns true if vector V is comprised of unique elements (i.e. does not contain any 
        //repetitions of any elements, false otherwise
        //does not accept empty vectors instead throws an exception
        {
            Dictionary<T, bool> seen;


            if (V == null || V.IsEmpty)
            {
                throw new Exception("Vector<T>.DoesVectorContainRepetition(), V==null || V.IsEmpty");
            }

            seen = new Dictionary<T, bool>();

            for (int i = 0; i < V.nLength; i++)
            {
                if (seen.ContainsKey(V[i]) == false)
                {
                    // Equality follows the default Equals and GetHashCode of T. The scan stops at
                    // the first repeat.
                    seen[V[i]] = true;
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The joker is looked for only in V2. A joker value in V1 is compared like any other
        /// value, and every joker position in V2 is skipped, not just one. Example: V1={1,2,3},
        /// V2={1,0,3}, JokerValue 0, UseJoker true returns true.
        /// </summary>
        internal static bool IsMatchWithJoker<T0>(Vector<T0> V1, Vector<T0> V2, bool UseJoker, T0 JokerValue = default(T0))
        //if UseJoker == false returns true if ALL elements of V1 are equal to all elements 
        //of V2 comparing two elements V1[i], V2[i] (thus the length of two vectors must be the same) 
        //if UseJoker == true - returns true if ALL elements of V1 are equal to the elements of V2
        //except at the positions where the element of V2 is equal to JokerValue
        where T0: IComparable<T0>   
        {
            if (V1.Items == null || V2.Items == null)
            {
                throw new Exception("Vector<T>.IfTheSame(V1, V2, ExceptOneElement): at least one vector input is empty");
            }
            if (V1.nLength != V2.nLength)
            {
                throw new Exception("Vector<T>.IfTheSame(V1, V2, ExceptOneElement): Vectors V1 and V2 must be of the same length");
            }

            if (UseJoker == true)
            {
                for (int i = 0; i < V1.nLength; i++)
                {
                    if (V2[i].CompareTo(JokerValue) != 0)
                    {
                        if(V1[i].CompareTo(V2[i])!= 0)
                        {
                            return false;
                        }
                    }
                }
            }
            else
            {
                for (int i = 0; i < V1.nLength; i++)
                {
                    if (V1[i].CompareTo(V2[i]) != 0)
                    {
                        return false;
                    }
                }
            }

            return true;
        }        

        internal static Vector<T> Union2(Vector<T> V1, Vector<T> V2)
        ////This function returns a list of unique elements of V1 and V2 combined in a single vector 
        //Obviously if V1 and V2 are both empty does return an empty vector
        {
            // Null Items count as empty. Zero-length arrays go through Concatenate, which handles
            // them.
            if (V1.Items == null && V2.Items == null)
            {
                return new Vector<T>();
            }

            if (V1.Items == null)
            {
                return new Vector<T>(V2.Items.Distinct().ToArray<T>());
            }

            if (V2.Items == null)
            {
                return new Vector<T>(V1.Items.Distinct().ToArray<T>());
            }


            return new Vector<T>(Vector<T>.Concatenate(V1, V2).toArray.Distinct().ToArray<T>());

        }

        internal static Vector<T> Intersection2(Vector<T> V1, Vector<T> V2)
        //Intersection of two vectors: returns the distinct elements of V1 
        //that are also present in V2, an empty vector if there are none
        {
            if (V1 == null || V2 == null || V1.IsEmpty || V2.IsEmpty)
            {
                return new Vector<T>();
            }

            // Intersect yields distinct elements of V1, in V1 order. Example: V1={c,a,c,b},
            // V2={b,c} gives {c,b}.
            T[] common = V1.Items.Intersect(V2.Items).ToArray();

            if (common.Length == 0)
            {
                return new Vector<T>();
            }

            return new Vector<T>(common);

        }

        internal static Vector<T> Difference(Vector<T> V1, Vector<T> V2)
        //Obviously, V1 could not be empty, otherwise it would has already been
        //regarded as an error by the caller function
        {
            if (V1.Items == null)
            {
                return new Vector<T>();
            }

            if (V2.Items == null)
            {
                // A null V2 acts as the empty set, so the result is V1 without repeats, the same
                // as Except would give.
                return new Vector<T>(V1.Items.Distinct().ToArray());
            }

            // Except also removes repeats within V1. Example: V1={a,b,a,c}, V2={b} gives {a,c}.
            T[] W = V1.Items.Except(V2.Items).ToArray();

            if (W.Length == 0)
            {
                return new Vector<T>();
            }

            return new Vector<T>(W);

        }

        /// <summary>
        /// Example: V={5,1,7}, co Larger, SearchValue 4 gives Indices {0,2}, Vs {5,7}, Success
        /// true.
        /// </summary>
        internal static void FindByComparison<T0>(Vector<T0> V, ComparisonOption co,
                    T0 SearchValue, out NumVector Indices, out Vector<T0> Vs, out bool Success)
                    where T0 : IComparer<T0>
        //FindByComparison() looks through the vector and finds elements of V it
        //(returns their indices in Indices and the elements themselves in Vs 
        //which satisfy the condition of comparison with the Value
        //where the co - delegate, defines the compare rule: Larger, Smaller, LargerOrEqual, SmallerOrEqual, Equal or NotEqual
        {

            // Success is false both when nothing matches and before the throw below. When nothing
            // matches, Indices and Vs are set to empty vectors, never null.
            Success = false;
            if (V == null || V.IsEmpty)
            {
                throw new Exception("Vector<T0>.FindElementsLargerThanValue(), V.IsEmpty");
            }

            List<int> ListInd = new List<int>();
            List<T0> ListV = new List<T0>();

            switch (co)
            {
                case ComparisonOption.Equal:
                    for (int i = 0; i < V.nLength; i++)
                    {
                        // Each element serves as its own IComparer, called with itself and
                        // SearchValue.
                        if (V[i].Compare(V[i], SearchValue) == 0)
                        {
                            ListInd.Add(i);
                            ListV.Add(V[i]);
                        }

                    }
                    break;
                case ComparisonOption.NotEqual:
                    for (int i = 0; i < V.nLength; i++)
                    {
                        if (V[i].Compare(V[i], SearchValue) != 0)
                        {
                            ListInd.Add(i);
                            ListV.Add(V[i]);
                        }

                    }
                    break;
                case ComparisonOption.Larger:
                    for (int i = 0; i < V.nLength; i++)
                    {
                        if (V[i].Compare(V[i], SearchValue) > 0)
                        {
                            ListInd.Add(i);
                            ListV.Add(V[i]);
                        }

                    }
                    break;
                case ComparisonOption.Smaller:
                    for (int i = 0; i < V.nLength; i++)
                    {
                        if (V[i].Compare(V[i], SearchValue) < 0)
                        {
                            ListInd.Add(i);
                            ListV.Add(V[i]);
                        }

                    }
                    break;
                case ComparisonOption.LargerOrEqual:
                    for (int i = 0; i < V.nLength; i++)
                    {
                        if (V[i].Compare(V[i], SearchValue) > 0 || V[i].Compare(V[i], SearchValue) == 0)
                        {
                            ListInd.Add(i);
                            ListV.Add(V[i]);
                        }

                    }
                    break;
                case ComparisonOption.SmallerOrEqual:
                    for (int i = 0; i < V.nLength; i++)
                    {
                        if (V[i].Compare(V[i], SearchValue) < 0 || V[i].Compare(V[i], SearchValue) == 0)
                        {
                            ListInd.Add(i);
                            ListV.Add(V[i]);
                        }

                    }
                    break;
                default:
                    throw new Exception("Vector<T0>.FindElementsLargerThanValue(), invalid compare rule = " + co.ToString());
            }

            if (ListInd.Count() > 0)
            {
                Success = true;
                Indices = new NumVector(ListInd.ToArray());
                Vs = new Vector<T0>(ListV.ToArray());
            }
            else
            {
                Indices = new NumVector();
                Vs = new Vector<T0>();
            }
        }

        internal static bool ContainsWithReplacement<T0>(T0 Val, Vector<T0> Set, T0 NullReplacement)
            where T0 : IComparer<T0>
        //Checks if the first element of the Set is NullReplacement or if Val is in the Set.
        //returns true if either is the case

        //For elec it is typically assumed that NilVal = double.MinValue, i.e. NullReplacement
        {
            if (Set == null || Set.IsEmpty)
            {
                return false;
            }
            // When the first element equals NullReplacement the Set acts as a wildcard and matches
            // any Val. Only Set[0] is checked for this marker.
            if (Set[0].Compare(Set[0], NullReplacement) == 0)
            {
                return true;
            }
            for (int i = 0; i < Set.nLength; i++)
            {
                if (Set[i].Compare(Set[i], Val) == 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Sorts the input vector from min to max
        /// </summary>
        /// <param name="V"> input, might have any elements</param>
        /// <returns> a new sorted vector, or V itself if it is empty </returns>
        internal static Vector<T0> Sorted<T0>(Vector<T0> V)
        {
            if (V.IsEmpty)
            {
                // Returns the same instance, not a copy, so a caller that writes into the result
                // also writes into V.
                return V;
            }
            List<T0> L = new List<T0>(V.toArray);
            // Uses the default comparer and is not stable. A T0 without a default ordering makes
            // Sort throw InvalidOperationException.
            L.Sort();
            return new Vector<T0>(L.ToArray());
        }

        /// <summary>
        /// Compares two vectors element by element
        /// </summary>
        /// <param name="V1"> first vector </param>
        /// <param name="V2"> second vector </param>
        /// <param name="IgnoreOrderOfElements"> Two vectors are considered EQUAL if elements in both are comprised of the same elements </param>
        /// <returns> true if the vectors are equal </returns>
        public static bool IsEqual<T0>(Vector<T0> V1, Vector<T0> V2, bool IgnoreOrderOfElements)
            where T0 : IComparable<T0>
        {
            // Also covers both arguments being null.
            if (V1 == V2)
            {
                return true;
            }

            // A null vector and an empty vector are treated as equal.
            if ((V1 == null || V1.IsEmpty) && (V2 == null || V2.IsEmpty))
            {
                return true;
            }

            if (V1 == null || V2 == null || V1.IsEmpty || V2.IsEmpty)
            {
                return false;
            }
            if (V1.nLength != V2.nLength)
            {
                return false;
            }

            // Sorting compares multisets, so counts matter. {a,a,b} and {a,b,b} are not equal.
            // Sorted returns new vectors, so the caller's vectors keep their order.
            if (IgnoreOrderOfElements == true)
            {
                V1 = Vector<T>.Sorted<T0>(V1);
                V2 = Vector<T>.Sorted<T0>(V2);
            }

            for (int i = 0; i < V1.nLength; i++)
            {
                if (V1[i].CompareTo(V2[i]) != 0)
                {
                    return false;
                }
            }

            return true;
        }

        public void SwapElements<T0>(int ind1, int ind2)
        {
            // Equal indices are allowed and leave the vector unchanged.
            if (ind1 < 0 || ind1 >= nLength || ind2 < 0 || ind2 >= nLength)
            {
                throw new Exception("Vector<T>.SwapElements(..), one of the input index values: <" + ind1 + ", " + ind2 + "> is invalid");
            }

            T t0 = this[ind1];
            this[ind1] = this[ind2];
            this[ind2] = t0;
        }

        public static void SwapVectorElements<T0>(Vector<T0> Vin, int ind1, int ind2)
        {
            Vin.SwapElements<T0>(ind1, ind2);
        }

        internal void ShuffleElements<T0>(int nSwaps, int nRandomSeed = 100)
        {
            int nLen = nLength;
            Random r = new Random(nRandomSeed);

            for (int i = 0; i < nSwaps; i++)
            {
                // On an empty vector any positive nSwaps throws, because r.Next(0) returns 0 and
                // SwapElements rejects index 0. With the same seed, the order of calls gives the
                // same sequence every time, so shuffles are reproducible.
                SwapElements<T0>(r.Next(nLen), r.Next(nLen));
            }
        }

        public static void MixVectorElements<T0>(Vector<T0> V, int N, int nRandomSeed = 100)
        //Multiply swaps two elements N times. Each time randomly selects the postions of elements 
        //to be swaped
        {
            int VLen = V.nLength;
            Random r = new Random(nRandomSeed);

            for (int i = 0; i < N; i++)
            {
                // The arguments are evaluated left to right, so with equal N and seed this gives
                // the same reordering as V.ShuffleElements.
                V.SwapElements<T0>(r.Next(VLen), r.Next(VLen));
            }
        }

        public static int FindMaxElement<T0>(Vector<T0> V) 
            where T0:IComparable<T0>
        {

            if (V == null || V.IsEmpty)
            {
                throw new Exception("Vector<T0>.FindMaxElement(..), V==null or V.IsEmpty");
            }

            T0 m;
            int mInd = 0;

            m = V[0];
            for (int i = 1; i < V.nLength; i++)
            {
                // The strict comparison keeps the first index on ties. Example: {3,7,7} gives 1.
                if (V[i].CompareTo(m) > 0)
                {
                    m = V[i];
                    mInd = i;
                }
            }

            return mInd;
        }

        public static int FindMinElement<T0>(Vector<T0> V)
            where T0 : IComparable<T0>
        {

            if (V == null || V.IsEmpty)
            {
                throw new Exception("Vector<T0>.FindMinElement(..), V==null or V.IsEmpty");
            }

            T0 m;
            int mInd = 0;

            m = V[0];
            for (int i = 1; i < V.nLength; i++)
            {
                // The strict comparison keeps the first index on ties. Example: {2,1,1} gives 1.
                if (V[i].CompareTo(m) < 0)
                {
                    m = V[i];
                    mInd = i;
                }
            }

            return mInd;
        }
    }
}
