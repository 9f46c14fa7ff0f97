/*
 * Static helpers for the table code. They build a cross-product matrix of attribute values and
 * provide comparers and regex checks on cell text. They also split strings and quote them for SQL,
 * and give arithmetic and aggregate functions over key-figure vectors and matrix tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;


namespace SyleNor
{
    public sealed class Utility
    {

        /// <summary>
        /// Builds the cross product of the value sets of the given attributes, with one column per
        /// attribute and one row per combination. RepIndices holds the last valid index of each
        /// set, and total_rows is their product. Example: A with values {x, y} and B with {1, 2, 3}
        /// gives RepIndices [1, 2] and 6 rows of 2 columns.
        /// </summary>
        internal static Matrix<Tval> BuildValueMatrix<Tkey,Tval>(Dictionary<Tkey, Vector<Tval>> ValueSets, Vector<Tkey> Attributes)
        {
            // Builds a matrix of different combination of attribute and its values
            // Number of rows = Product of ValueSets of all the attributes
            // Number of columns = number of attributes (Exact Names)


            NumVector RepIndices;

            if (Attributes.toArray == null) throw new ArgumentErrors.EmptyVectorException();


            RepIndices = new NumVector(Attributes.nLength);
            int total_rows = 1;

            for (int i = 0; i < Attributes.nLength; i++)
            {
                // An attribute missing from ValueSets, or one with an empty set, throws before the
                // matrix is allocated.
                if (!ValueSets.ContainsKey(Attributes[i])) throw new KeyErrorTypes.MissingKeyException();
                if (ValueSets[Attributes[i]].IsEmpty) throw new ArgumentErrors.EmptyVectorException();
                RepIndices[i] = ValueSets[Attributes[i]].nLength - 1;
                total_rows = total_rows * (RepIndices[i] + 1);
            }






            Matrix<Tval> MatX = new Matrix<Tval>(total_rows, Attributes.nLength);
            int counter = 0;

            
            NumVector CrossProdMDCounter = new NumVector();
            bool EndOfProduct = false;


            // Each pass takes the value indices that IncrementMDCounter puts into
            // CrossProdMDCounter and writes them as row counter. The loop stops once EndOfProduct
            // is reported.
            while (!EndOfProduct)
            {
                NumVector.IncrementMDCounter(ref CrossProdMDCounter, RepIndices, out EndOfProduct);
                for (int j = 0; j < Attributes.nLength; j++)
                {
                    Tkey FieldName = Attributes[j];
                    MatX[counter, j] = ValueSets[FieldName][CrossProdMDCounter[j]];

                }


                counter++;
            }

            return MatX;
        }

        /// <summary>
        /// Builds the same cross product for integer keys and values, converted to a NumMatrix.
        /// </summary>
        internal static NumMatrix BuildNumMatrix(Dictionary<int, Vector<int>> ValueSets, NumVector Attributes)
        {
            Matrix<int> ProductMatrix = BuildValueMatrix<int,int>(ValueSets, Attributes);
            return new NumMatrix(ProductMatrix.toArray);
        }


        /// <summary>
        /// Returns -1, 0 or 1 for ordering; for example, CompareInts(3, 7) is -1.
        /// </summary>
        internal static int CompareInts(int a, int b)
        {
            if (a == b) return 0;
            else if (a > b) return 1;
            else return -1;
        }

        internal static int CompareStrings(string a, string b)
        {
            if (String.Compare(a, b) == 0) return 0;
            else if (String.Compare(a, b) == 1) return 1;
            else return -1;

        }

        /// <summary>
        /// Accepts text containing a day/month/year date with slashes, such as 5/11/2020, or a dash
        /// form year-day-month, such as 2020-05-11, read as day 05 and month 11. Years run from
        /// 1900 to 2099, and the match may appear anywhere in s.
        /// </summary>
        internal static bool IsDateField(string s)
        {
            string regex1, regex2;
            regex1 = @"(0?[1-9]|[12][0-9]|3[01])\/(0?[1-9]|1[012])\/((19|20)\d\d)";
            regex2 = @"((19|20)\d\d)-(0?[1-9]|[12][0-9]|3[01])-(0?[1-9]|1[012])";
            return Regex.IsMatch(s, regex1) || Regex.IsMatch(s, regex2);
        }

        /// <summary>
        /// True when s contains a run of digits, optionally followed by one or two decimals, or
        /// when s equals "NULL".
        /// </summary>
        internal static bool IsIntegerOrBlank(string s)
        {
            string regex_numeric;
            regex_numeric = @"[0-9]+(\.[0-9][0-9]?)?";
            return Regex.IsMatch(s, regex_numeric) || s=="NULL";

        }

        /// <summary>
        /// True when Convert.ToDouble accepts s: a number in the current culture, thousands
        /// separators and an exponent allowed, or null, which Convert.ToDouble turns into 0.
        /// </summary>
        internal static bool IsDouble(string s)
        {
            double d;
            return s == null || Double.TryParse(s, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands,
                                                 System.Globalization.CultureInfo.CurrentCulture, out d);
        }

        /// <summary>
        /// The whole string must be letters, digits or whitespace, so an empty string fails.
        /// </summary>
        internal static bool IsAlphanumericText(string s)
        {
            string regex_text = @"^[a-zA-Z0-9\s]+$";
            
            return Regex.IsMatch(s, regex_text);
        }

        /// <summary>
        /// Example: "a, b ,c" splits into "a", "b" and "c" after trimming. sep is placed inside a
        /// character class and also used as the split pattern, so it is read as regex text. Any
        /// other character throws InvalidFormatException.
        /// </summary>
        internal static TextVector SplitToTextVector(string s, string sep = ",")
        {
            string regextext = @"^[a-zA-Z0-9" + sep + @"\s]+$";
            if (!Regex.IsMatch(s, regextext)) throw new FormatErrorTypes.InvalidFormatException();

            string[] outp = Regex.Split(s, sep);
            List<string> olist = new List<string>();
            foreach (string s1 in outp)
            {
                olist.Add(Regex.Replace(s1, @"^\s+|\s+$", ""));
            }
            return new TextVector(olist.ToArray());
        }

        /// <summary>
        /// Doubles single quotes for SQL literals, so it's becomes it''s, and removes vertical
        /// tabs. Null and empty strings come back unchanged.
        /// </summary>
        internal static string EscapeSqlText(string x)
        {
            if (x == null || x == "") return x;

            string escaped = Regex.Replace(x, "'", "''"); // Converting ' to '' to add in SQL query

            return Regex.Replace(escaped, @"[\v]", "");

        }

        internal static void LogError(string x)
        {
        }

        /// <summary>
        /// The sum of an empty vector is 0, while Min, Max and Average on an empty one throw
        /// InvalidOperationException from LINQ.
        /// </summary>
        public static double Aggregate_Sum(KeyVector V)
        {
            return V.toArray.Sum();
            
        }

        public static double Aggregate_Min(KeyVector V)
        {
            return V.toArray.Min();
        }

        public static double Aggregate_Max(KeyVector V)
        {
            return V.toArray.Max();
        }

        public static double Aggregate_Avg(KeyVector V)
        {
            return V.toArray.Average();
        }

        internal static double Add(double x1, double x2)
        {
            return (x1 + x2);
        }

        internal static double Subtract(double x1, double x2)
        {
            return (x1 - x2);
        }

        internal static double Multiply(double x1, double x2)
        {
            return (x1 * x2);
        }

        /// <summary>
        /// Dividing doubles by zero yields infinity or NaN rather than an exception.
        /// </summary>
        internal static double Divide (double x1, double x2)
        {
            try
            {
                return (x1 / x2);
            }
            catch (Exception e)
            {
                Utility.LogError(e.Message);
                throw e;
            }
        }

        /// <summary>
        /// The first extra argument gives the number of decimals and must be an int, double or
        /// decimal. Convert.ToInt32 rounds a fractional count; for example, Round(3.14159, 2.0)
        /// gives 3.14. Math.Round rejects counts outside 0–15.
        /// </summary>
        public static double Round(double x, params object[] OtherParameters)
        {
            if (OtherParameters == null || OtherParameters.Length == 0) throw new Exception("Number of arguments is incorrect : atleast one argument should be given for Rounding off to the number of decimal points");

            if (!(OtherParameters[0] is int) && !(OtherParameters[0] is Double)
                                                                   &&
                                                                   !(OtherParameters[0] is decimal))
            {
                throw new Exception("Second argument should be an integer");
            }
            int numberofdecimalpts = Convert.ToInt32(OtherParameters[0]);
            return Math.Round(x, numberofdecimalpts);


        }



        /// <summary>
        /// Needs exactly two values; for example, [2, 5] gives 7. otherparams is not read.
        /// </summary>
        internal static double AddFirstTwo(KeyVector V, MatrixTable[] otherparams)
        {
            if (V.IsEmpty || V.nLength != 2) throw new DimensionErrors.ColumnCountException() ;
            else return V[0] + V[1];
        }


        /// <summary>
        /// Keeps only the columns of m whose names also appear in tf. An empty m gives a new empty
        /// MatrixTable.
        /// </summary>
        internal static MatrixTable SelectSharedColumns(MatrixTable m, TableFields tf,params object[] OtherParameters)
        {
            if (m.IsEmpty) return new MatrixTable();
            TextVector tv = TextVector.Intersection(m.ColumnNames, tf.ColumnNames);
            return m.SelectColumns(tv);
        }
    }
}
