/*
 * Stores a sequence of strings on top of the generic Vector<string> base and adds text-specific
 * operations. Most methods hand the work to a generic helper on Vector<string> or Matrix<string>
 * and then wrap the helper's toArray in a new TextVector or TextMatrix. The file itself implements
 * fixed-width formatting, sorting, text search by comparison, wildcard set lookup, lower-casing,
 * and encoding of strings as numeric level codes with forward and reverse dictionaries. The three
 * encoders share one rule: a null element gets nLevelIndexStart, and real text gets codes from the
 * dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SyleNor
{
    //
    //===============================================================
    //
    public class TextVector : Vector<string>
    {
        //
        //-----------------------------------------------------------
        //
        public TextVector() : base() { }
        //
        public TextVector(int nLen) : base(nLen) { }
        //
        // copy constructor
        //
        internal TextVector(TextVector V) : base(V) { }
        //
        public TextVector(string[] arr) : base(arr) { }
        //
        // params string[] always must be the last argument
        //
        internal TextVector(string FirstElement, params string[] Elements)
        {
            // nElAdded counts only the params elements, so a call with just a first element builds
            // a one-element vector; for ("a", "b", "c") it is 2 and Items gets length 3.
            int nElAdded;

            if (Elements == null || Elements.Length == 0)
            {
                nElAdded = 0;
            }
            else
            {
                nElAdded = Elements.Length;
            }

            // we have allocated an array of the right size 

            Items = new string[1 + nElAdded];
            // FirstElement takes slot 0 and every params element is shifted up by one position.
            Items[0] = FirstElement;

            for (int i = 0; i < nElAdded; i++)
            {
                Items[i + 1] = Elements[i];
            }
        }
        //
        // ctor with array of strings as the argument name cannot be used,
        // because the compiler would have cnfused TextVector(string [] arr)
        // with the constructor to create a vector with many elements.
        //
        //-----------------------------------------------------------
        //
        // Creates a TextVector with zero elements
        //
        public static TextVector CreateEmptyVector()
        {
            return new TextVector();
        }
        //
        // Recommended way of creating Vector with constant values
        // By default all elements are initialized to empty strings
        //
        public static TextVector CreateConstantVector(int nLength, string ConstantValue = "")
        {
            // Each slot is written through the indexer; with nLength 0 the loop does not run and
            // the vector keeps its zero length.
            TextVector V = new TextVector(nLength);

            for (int i = 0; i < nLength; i++)
            {
                V[i] = ConstantValue;
            }

            return V;
        }
        //
        // params string[] always must be the last argument
        //
        public static TextVector CreateVectorWithElements(params string[] Elements)
        {
            // Calling this with no arguments is valid and gives a zero-length vector instead of
            // failing.
            if (Elements == null || Elements.Length == 0)
            {
                return new TextVector(); // return an empty vector
            }

            TextVector V = new TextVector(Elements.Length);

            for (int i = 0; i < Elements.Length; i++)
            {
                V[i] = Elements[i];
            }

            return V;
        }
        //
        //-----------------------------------------------------------
        //
        internal static string FormatElements(string[] arr)
        {
            // Each element is right-aligned in a 13-character field with no separator. For example
            // "abc" becomes ten spaces followed by "abc". PadLeft leaves longer strings whole, so
            // long elements run straight into their neighbours.
            int nWidth = 13;

            if (arr == null)
            {
                // A null array prints as "NULL", and a null element also prints as a padded
                // "NULL", so the output cannot tell a null element from the text "NULL".
                return "NULL";
            }

            int nLen = arr.Length;
            string LINE = "";

            string padded;

            for (int i = 0; i < nLen; i++)
            {
                if (arr[i] == null)
                {
                    padded = "NULL".PadLeft(nWidth, ' ');
                }
                else
                {
                    padded = arr[i].PadLeft(nWidth, ' ');
                }

                // The line grows by string concatenation, one padded field per element.
                LINE = LINE + padded;
            }
            return LINE;
        }
        //
        internal static string FormatVector(TextVector V)
        {
            // Produces the same text as ToString.
            return FormatElements(V.Items);
        }
        //
        public override string ToString()
        {
            return FormatElements(this.Items);
        }
        //
        //
        //-----------------------------------------------------------
        //
        // clone vector
        //
        public TextVector Clone()
        {
            // The copy goes through the string[] constructor, so whether the clone shares its
            // storage with this vector depends on what the base does with the array.
            return new TextVector(this.Items);
        }
        //
        //-----------------------------------------------------------
        //
        // extract partion with the argument in form of a TextVector
        //
        public static TextVector SelectElements(TextVector V, NumVector Vind)
        {
            // GatherByIndices picks the elements of V at the positions listed in Vind, and its
            // array is rewrapped as a TextVector; Partition below does exactly the same.
            Vector<string> E = Vector<string>.GatherByIndices(V, Vind);

            return new TextVector(E.toArray);
        }
        // A synonim for previous
        public static TextVector Partition(TextVector V, NumVector Vind)
        {
            Vector<string> E = Vector<string>.GatherByIndices(V, Vind);

            return new TextVector(E.toArray);
        }
        // old version
        [Obsolete]
        public TextVector Partition(NumVector Vind)
        {
            // Kept only as a forwarder to SelectElements, so both instance forms return the same
            // result.
            return SelectElements(this, Vind);
        }
        // new version
        public TextVector SelectElements(NumVector Vind)
        {
            return SelectElements(this, Vind);
        }
        //
        // convert an array of strings to vector
        //
        public static TextVector ArrayToVector(string[] arr)
        {
            // The array passes through the generic FromArray and is rewrapped as a TextVector.
            Vector<string> V = Vector<string>.FromArray(arr);

            return new TextVector(V.toArray);
        }
        //
        //-----------------------------------------------------------
        //
        // return a new vector which element are copied from two 
        // different vectors depending on true/false values supplied in
        // vector Vind
        //
        // V1[i] if Vind[i] is false, V2[i] if Vind[i] is true, 
        // where V1 and V2 are TextVectors
        //
        public static TextVector AssignToPartition(TextVector V1, NumVector Vind, TextVector V2)
        {
            Vector<string> E = Vector<string>.ScatterByIndices(V1, Vind, V2);

            return new TextVector(E.toArray);
        }
        //
        // return a new vector which comes from assigning the values of
        // a scalar.
        //
        // V1[i] if Vind[i] is false, x if Vind[i] is true
        //
        public static TextVector AssignToPartition(TextVector V1, NumVector Vind, string x)
        {
            // SetAtIndices writes the single scalar x into every selected position, while the
            // overload above takes each value from the matching position of V2.
            Vector<string> E = Vector<string>.SetAtIndices(V1, Vind, x);

            return new TextVector(E.toArray);
        }
        //
        //-----------------------------------------------------------
        //
        // reverse direction of the text elements in a vector
        //
        public static TextVector Reverse(TextVector V)
        {
            // The order is reversed by the generic base, and the instance Reverse below forwards
            // here.
            Vector<string> V1 = Vector<string>.Reversed(V);

            return new TextVector(V1.toArray);
        }
        //
        // same but instance version
        //
        public TextVector Reverse()
        {
            return Reverse(this);
        }
        //
        //-----------------------------------------------------------
        //
        // sorting does not change V
        //
        public static TextVector Sort(TextVector V, SortOrder order)
        {
            if (V == null || V.IsEmpty)
            {
                // A null or empty vector throws instead of sorting to an empty result.
                throw new Exception("Error 014006");
            }

            // Array.Sort reorders in place, so it works on a cloned array and leaves the input
            // vector's order as it was.
            string[] arr = (string[])V.toArray.Clone();

            // Strings use the default comparer, which is culture-sensitive, and null elements sort
            // before all text.
            Array.Sort(arr); // default sorting is in ascending order

            TextVector Vres = new TextVector(arr);

            if (order == SortOrder.Descending)
            {
                // Descending order is the ascending result reversed, so in that case any null
                // elements end up last.
                Vres = Reverse(Vres);
            }

            return Vres;
        }
        //
        // same with instance method
        //
        public TextVector Sort(SortOrder order)
        {
            return Sort(this, order);
        }
        //
        //-----------------------------------------------------------
        //
        internal static NumVector FactorizeToNumbers(TextVector Vval, bool SortFirst, out Dictionary<string, int> DicStrToNum, out Dictionary<int, string> DicNumToStr, int nLevelIndexStart = 0)
        {
            // Only Items and emptiness are checked here; a null Vval itself fails with a
            // NullReferenceException on this line.
            if (Vval.Items == null || Vval.IsEmpty)
            {
                throw new Exception("Error 014018");
            }

            if (SortFirst == true)
            {
                // When SortFirst is set, the returned codes line up with the sorted vector and not
                // with the caller's original order. For example {"b", "a", "b"} is sorted to {"a",
                // "b", "b"} and gives 1, 2, 2.
                Vval = TextVector.Sort(Vval, SortOrder.Ascending);
            }

            DicStrToNum = new Dictionary<string, int>();
            DicNumToStr = new Dictionary<int, string>();
            // Text levels start one above nLevelIndexStart. Nulls share the start value itself,
            // which is never put in either dictionary, so DicNumToStr cannot turn it back into
            // text.
            int nCounter = nLevelIndexStart;

            // There is one code per input element, in the same positions as the (possibly sorted)
            // input.
            NumVector Vind = new NumVector(Vval.nLength);

            for (int i = 0; i < Vval.nLength; i++)
            {
                if (Vval[i] == null) // null gets the start index
                {
                    Vind[i] = nLevelIndexStart;
                }
                else
                {
                    if (DicStrToNum.ContainsKey(Vval[i]) == true)
                    {
                        Vind[i] = DicStrToNum[Vval[i]];
                    }
                    else // create and store
                    {
                        // The counter is increased before use, so text levels are numbered from
                        // nLevelIndexStart + 1 in order of first appearance, apart from the nulls.
                        // Example, unsorted: {"b", "a", "b", null} gives 1, 2, 1, 0.
                        nCounter++;
                        DicStrToNum[Vval[i]] = nCounter;
                        Vind[i] = nCounter;
                        DicNumToStr[nCounter] = Vval[i];
                    }
                }
            }

            return Vind;
        }
        //
        internal static NumVector EncodeWithReverseMap(TextVector V, Dictionary<string, int> DicStrToNum, out Dictionary<int, string> DicNumToStr, int nLevelIndexStart = 0)
        {
            // Encodes with a mapping built elsewhere instead of inventing new codes, and builds a
            // reverse map limited to the codes actually met. For example, with DicStrToNum {"a":1,
            // "b":2} and V {"b", null}, Vind is {2, 0} and DicNumToStr is {2:"b"}.
            if (V == null || V.IsEmpty)
            {
                throw new Exception("Error 014022");
            }

            if (DicStrToNum == null)
            {
                throw new Exception("Error 014026");
            }

            DicNumToStr = new Dictionary<int, string>();

            NumVector Vind = new NumVector(V.nLength);

            for (int i = 0; i < V.nLength; i++)
            {
                if (V[i] == null) // null gets the start index
                {
                    Vind[i] = nLevelIndexStart;
                }
                else
                {
                    if (DicStrToNum.ContainsKey(V[i]) == true)
                    {
                        Vind[i] = DicStrToNum[V[i]];
                        // A value that repeats rewrites the same key with the same text, so the
                        // reverse map holds one entry per distinct value found.
                        DicNumToStr[DicStrToNum[V[i]]] = V[i];
                    }
                    else
                    {
                        // The first string missing from DicStrToNum stops the whole encoding with
                        // an exception; nothing partial is returned.
                        throw new Exception("Error 014030");
                    }
                }
            }

            return Vind;
        }
        //
        internal static NumVector EncodeWithDictionary(TextVector V, Dictionary<string, int> DicStrToNum, int nLevelIndexStart = 0)
        {
            // Follows the same rules as EncodeWithReverseMap but returns only the codes, without
            // building a reverse map.
            if (V == null || V.IsEmpty)
            {
                throw new Exception("Error 014034");
            }

            if (DicStrToNum == null)
            {
                throw new Exception("Error 014038");
            }

            NumVector Vind = new NumVector(V.nLength);

            for (int i = 0; i < V.nLength; i++)
            {
                if (V[i] == null) // null gets the start index
                {
                    Vind[i] = nLevelIndexStart;
                }
                else
                {
                    if (DicStrToNum.ContainsKey(V[i]) == true)
                    {
                        Vind[i] = DicStrToNum[V[i]];
                    }
                    else
                    {
                        throw new Exception("Error 014042");
                    }
                }
            }

            return Vind;
        }
        //
        //-----------------------------------------------------------
        //
        // Convert a vectot to a matrix according t FillingOption
        //
        public static TextMatrix VectorToMatrix(TextVector V, RowColDirection FillOpt, int nRows, int nCols)
        {
            // ToMatrix2 lays V out into nRows by nCols in the direction FillOpt gives, and the
            // generic matrix's array becomes a TextMatrix.
            Matrix<string> M = Vector<string>.ToMatrix2(V, FillOpt, nRows, nCols);

            return new TextMatrix(M.toArray);
        }
        //
        public TextMatrix ToMatrix(RowColDirection FillOpt, int nRows, int nCols)
        {
            return VectorToMatrix(this, FillOpt, nRows, nCols);
        }
        //
        // Return a one Dim Matrix
        //
        public static TextMatrix VectorToOneDimMatrix(TextVector V, RowColDirection FillOpt)
        {
            // ToLineMatrix makes a single row or column from V, as FillOpt chooses.
            Matrix<string> M = Vector<string>.ToLineMatrix(V, FillOpt);

            return new TextMatrix(M.toArray);
        }
        //
        public TextMatrix ToOneDimMatrix(RowColDirection FillOpt)
        {
            return VectorToOneDimMatrix(this, FillOpt);
        }
        //
        //------------------------------------------------------
        //
        // return a new vector with unique elements
        //
        public static TextVector Unique(TextVector V)
        {
            // The static form does not check for an empty vector, while the instance Unique below
            // throws for one before calling it.
            Vector<string> V1 = Vector<string>.Distinct(V);

            return new TextVector(V1.toArray);
        }
        //
        public TextVector Unique()
        {
            if (IsEmpty)
            {
                throw new Exception("Error 014046");
            }

            return Unique(this);
        }
        //
        internal static TextVector UniqueWithIndices(TextVector V, out NumVector Vind)
        {
            // DistinctWithIndices also returns index data in Vind alongside the distinct values.
            Vector<string> V1 = Vector<string>.DistinctWithIndices(V, out Vind);

            return new TextVector(V1.toArray);
        }
        //
        // test of an array has all its elements unique
        //
        public static bool IsUnique(TextVector V)
        {
            // The static form leaves the check to the base, while the instance IsUnique below
            // throws for an empty vector.
            return Vector<string>.HasUniqueElements(V);
        }
        //
        public bool IsUnique()
        {
            if (IsEmpty)
            {
                throw new Exception("Error 014050");
            }

            return IsUnique(this);
        }
        //-------------------------------------------------------------
        //
        // Set operations
        //

        //
        // union of two vectors
        //
        public static TextVector Union(TextVector V1, TextVector V2)
        {
            // A null array from Union2 is turned into an empty TextVector, so callers never
            // receive a vector built on null; Intersection and SetDifference do the same.
            Vector<string> V3 = Vector<string>.Union2(V1, V2);

            if (V3.toArray == null)
            {
                return new TextVector();
            }
            else
            {
                return new TextVector(V3.toArray);
            }
        }
        //
        public static TextVector Intersection(TextVector V1, TextVector V2)
        {
            Vector<string> V3 = Vector<string>.Intersection2(V1, V2);

            if (V3.toArray == null)
            {
                return new TextVector();
            }
            else
            {
                return new TextVector(V3.toArray);
            }
        }
        //
        public static TextVector SetDifference(TextVector V1, TextVector V2)
        {
            Vector<string> V3 = Vector<string>.Difference(V1, V2);

            if (V3.toArray == null)
            {
                return new TextVector();
            }
            else
            {
                return new TextVector(V3.toArray);
            }
        }
        //
        // operate all the elements with a unary function Const+Func(string x) that
        // modifies the element. 
        // Usage example:  
        // V2=TextVector.OperationOnElements(V1,x=>"Name="+x);
        //
        public static TextVector OperationOnElements(TextVector Vin, OperationOnScalar<string> Opr)
        {
            // Opr is called for every element, nulls included, so the delegate must cope with a
            // null argument.
            if (Vin == null || Vin.IsEmpty)
            {
                throw new Exception("Error 014054");
            }

            TextVector V1 = new TextVector(Vin.nLength);

            for (int i = 0; i < Vin.nLength; i++)
            {
                V1[i] = Opr(Vin[i]);
            }


            return V1;
        }
        //
        //-------------------------------------------------------
        //
        // side-by-side joining of a vector
        //
        public static TextVector Append(TextVector V1, TextVector V2)
        {
            // Concatenate places V2's elements after V1's, and a null result array becomes an
            // empty vector.
            Vector<string> V3 = Vector<string>.Concatenate(V1, V2);

            if (V3.toArray == null)
            {
                return new TextVector();
            }
            else
            {
                return new TextVector(V3.toArray);
            }
        }
        //
        // instance version
        //
        public TextVector AppendVector(TextVector V2)
        {
            return Append(this, V2);
        }
        //
        // join many vectors, a zero length vector returned if VecList=null or VecList.Length=0
        // params always must be the last in the function argument list
        //
        public static TextVector AppendVectors(params TextVector[] VecList)
        {
            if (VecList == null || VecList.Length == 0)
            {
                return new TextVector();
            }

            // The copy constructor starts the result from the first vector, and each later vector
            // is appended in turn, which builds a new vector at each step.
            TextVector Vres = new TextVector(VecList[0]);

            for (int i = 1; i < VecList.Length; i++)
            {
                Vres = Append(Vres, VecList[i]);
            }

            return Vres;
        }
        // vesioning conflict with method AppendVectors having the same signature
        [Obsolete]
        public static TextVector Append(params TextVector[] VecList)
        {
            // Append(V1, V2) with exactly two vectors binds to the two-parameter Append above,
            // because C# prefers a method applicable in normal form over a params expansion; only
            // other argument counts reach this method.
            if (VecList == null || VecList.Length == 0)
            {
                return new TextVector();
            }

            TextVector Vres = new TextVector(VecList[0]);

            for (int i = 1; i < VecList.Length; i++)
            {
                Vres = Append(Vres, VecList[i]);
            }

            return Vres;
        }
        //---------------------------------------------
        //
        // utilities for filtering
        //
        internal static bool IsMemberOf(TextVector V1, TextVector V2, bool FilterCriteria, string NullReplacement = "all")
        {
            // The wildcard default here is lower-case "all", while AllValuesFound and
            // IfValueFoundInSet default to "ALL".
            return Vector<string>.IsMatchWithJoker<string>(V1, V2, FilterCriteria, NullReplacement);
        }
        //
        //--------------------------------------------------------
        //
        public static void FindElements(TextVector Vin, ComparisonOption comp, string SearchValue, out NumVector Vind, out TextVector Vval, out bool IfFound)
        {
            if (Vin == null || Vin.IsEmpty)
            {
                throw new Exception("Error 014070");
            }

            // All three out parameters are assigned on every path that does not throw; IfFound
            // starts false and is set only when something matches.
            IfFound = false;

            List<int> arrInd = new List<int>();
            List<string> arrVal = new List<string>();

            switch (comp)
            {
                case ComparisonOption.Equal:
                    for (int i = 0; i < Vin.nLength; i++)
                    {
                        // String == compares values ordinally and is case-sensitive, and a null
                        // SearchValue matches null elements.
                        if (Vin[i] == SearchValue)
                        {
                            arrInd.Add(i);
                            arrVal.Add(Vin[i]);
                        }
                    }
                    break;

                case ComparisonOption.NotEqual:
                    for (int i = 0; i < Vin.nLength; i++)
                    {
                        if (Vin[i] != SearchValue)
                        {
                            arrInd.Add(i);
                            arrVal.Add(Vin[i]);
                        }
                    }
                    break;

                case ComparisonOption.Larger:
                    for (int i = 0; i < Vin.nLength; i++)
                    {
                        // CompareTo is a culture-sensitive comparison; a null element throws here,
                        // and any non-null element counts as larger than a null SearchValue. For
                        // example "b" is larger than "a".
                        if (Vin[i].CompareTo(SearchValue) > 0)
                        {
                            arrInd.Add(i);
                            arrVal.Add(Vin[i]);
                        }
                    }
                    break;

                case ComparisonOption.Smaller:
                    for (int i = 0; i < Vin.nLength; i++)
                    {
                        if (Vin[i].CompareTo(SearchValue) < 0)
                        {
                            arrInd.Add(i);
                            arrVal.Add(Vin[i]);
                        }
                    }
                    break;

                case ComparisonOption.LargerOrEqual:
                    for (int i = 0; i < Vin.nLength; i++)
                    {
                        if (Vin[i].CompareTo(SearchValue) >= 0)
                        {
                            arrInd.Add(i);
                            arrVal.Add(Vin[i]);
                        }
                    }
                    break;

                case ComparisonOption.SmallerOrEqual:
                    for (int i = 0; i < Vin.nLength; i++)
                    {
                        if (Vin[i].CompareTo(SearchValue) <= 0)
                        {
                            arrInd.Add(i);
                            arrVal.Add(Vin[i]);
                        }
                    }
                    break;

                default:
                    // Comparison options not handled above throw instead of returning no match.
                    throw new Exception("Error 014074");
            }
            //
            // Found or not
            //
            if (arrInd.Count() > 0)
            {
                // Indices and values are collected in the same loop, so Vind[k] is the position of
                // Vval[k] in Vin.
                IfFound = true;
                Vind = new NumVector(arrInd.ToArray());
                Vval = new TextVector(arrVal.ToArray());
            }
            else
            {
                // When nothing matches, the outputs are empty vectors and never null.
                Vind = new NumVector();
                Vval = new TextVector();
            }
        }
        //
        internal static bool AllValuesFound(TextVector V1, TextVector[] VArr, string NullReplacement = "ALL")
        {
            bool result;

            // V1 holds one value per level and VArr holds the allowed set for each level, paired
            // by position. For example, V1 {"x", "y"} with VArr {{"ALL"}, {"y", "z"}} gives true.
            if (V1 == null || V1.IsEmpty)
            {
                throw new Exception("Error 014078");
            }

            if (VArr == null || VArr.Length < 1)
            {
                throw new Exception("Error 014082");
            }
            if (VArr.Length != V1.nLength)
            {
                throw new Exception("Error 014086");
            }
            for (int i = 0; i < V1.nLength; i++) // go over all names of multilevel index
            {
                // The check stops at the first level whose value is not in its set.
                result = IfValueFoundInSet(V1[i], VArr[i], NullReplacement);
                if (result == false)
                {
                    return false;
                }
            }

            return true;
        }
        //
        // IfValueFoundInSet
        //
        public static bool IfValueFoundInSet(string Val, TextVector Set, string NullReplacement = "ALL")
        {
            // A null or empty set matches nothing, even a null value.
            if (Set == null || Set.IsEmpty)
            {
                return false;
            }
            else
            {
                // Only the first element is treated as the wildcard. When it equals
                // NullReplacement, any value matches, null included.
                if (Set[0] == NullReplacement)
                {
                    return true;
                }
            }
            //
            for (int i = 0; i < Set.nLength; i++)
            {
                // Matching uses ordinal, case-sensitive ==, so "Abc" does not match "abc".
                if (Set[i] == Val)
                {
                    return true;
                }
            }

            return false;
        }
        //
        //--------------------------------------------
        //
        // convert the Texts in V to lover letters so that a
        // caseins search could be performed
        //
        public static TextVector ToLowerLetters(TextVector V)
        {
            // Null or empty input returns an empty vector instead of throwing, unlike Sort.
            if (V == null || V.IsEmpty)
            {
                return new TextVector();
            }

            TextVector Vr = new TextVector(V.nLength);

            for (int i = 0; i < V.nLength; i++)
            {
                // ToLower uses the current culture, and a null element throws a
                // NullReferenceException here.
                Vr[i] = V[i].ToLower();
            }

            return Vr;
        }
    }
}
