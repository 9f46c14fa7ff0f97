/*
 * Represents one condition on a single field and turns it into row indices of a table or vector.
 * The public CreateConditionCell_A, _B and _C factories check the metadata and the field name,
 * then either the field's existence (_A) or its type (_B and _C). They then call internal
 * constructors that lowercase the field name and turn all values into text before LookUpInfo
 * validates them and fills the fields. SelectRowIndices filters a MatrixTable: when the field is a
 * column it reads that column and hands it to SelectTextRows, SelectNumberRows or SelectKeyRows
 * according to the column's type; otherwise it may rewrite the cell through RetargetToColumn as a
 * value list on a related column. Failures are rethrown as new exceptions whose messages gain a
 * method prefix at each level.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace SyleNor
{
    //********************************************************
    // ConditionCells are used to form conditions of a ConditionCellRow.
    // The ConditionCellRow.CondCells must identical ConditionCell.FieldName 
    // must not appear in the same ConditionCellRow more than once
    //********************************************************
    public partial class ConditionCell
    {
        //************* Data fields ******************
        private ConditionCellType ct;       // Type of condition cell
        /// <summary>
        /// Values are kept as text whatever the field type; the Select methods parse them back to
        /// int or double when filtering, so a value stored for a numeric field must stay parseable.
        /// </summary>
        private TextVector condValues;      // Conditional values (operations are determined by ct)
        /// <summary>
        /// The parsing and vector constructors store it in lowercase, and it is compared as is
        /// against table column names, so it must match the stored column spelling exactly.
        /// </summary>
        private string condFieldName;       // Indicator (by name)
        /// <summary>
        /// Stored, copied and reported by BuildDescription, but none of the selection methods below
        /// reads it.
        /// </summary>
        private ConditionLogic condLogic;   // Condition logic (intersection or union)
        /// <summary>
        /// Field types are looked up through this object on every property read, and
        /// SelectRowIndices rejects a table whose metadata is not this same object reference.
        /// </summary>
        private MetaData metaData;          // For fast index retrieval

        //****************************************************
        // Help routine (used only internally)
        //****************************************************
        internal ConditionCell()
        {
            // An Undefined type makes IsEmpty true, so a cell built this way counts as empty until
            // RetargetToColumn assigns its fields directly; ResolveAcrossTables also returns one
            // as its empty result.
            ct = ConditionCellType.Undefined;
            condValues = new TextVector();
        }

        //****************************************************
        // Help routine (used only internally)
        //****************************************************
        internal ConditionCell(ConditionCell CondCell)
        {
            // Both fields are set before the try so that a null or empty source yields an empty
            // cell instead of one whose condValues is null.
            ct = ConditionCellType.Undefined;
            condValues = new TextVector();

            try
            {
                // Check empty
                if (CondCell == null || CondCell.IsEmpty)
                    return;
                // The copy takes the type, a new value vector built from the source's values, the
                // name and the logic.
                ct = CondCell.ct;
                condValues = new TextVector(CondCell.condValues);
                // string.Clone returns the same instance, which is harmless because strings are
                // immutable.
                condFieldName = (string)CondCell.condFieldName.Clone();
                condLogic = CondCell.condLogic;
            }
            catch (Exception ex)
            {
                // Any failure comes out as a plain Exception carrying only the prefixed message of
                // the original.
                throw new Exception("ConditionCell.ConditionCell: " + ex.Message);
            }
        }

        //***************************************************************
        // Indicator(s) must exist as an attribute field or key figure field
        // Sructure-like attributes are not allowed.
        //
        // Must be used only within the ConditionCell series of creation methods
        //***************************************************************
        private void LookUpInfo(string inFieldName, TextVector vs, ConditionCellType ctype,
            ConditionLogic CondLogic, MetaData md)
        {
            // Set only when there are no exceptions
            try
            {
                // Store a condition operator vector
                if (inFieldName == null || inFieldName == "")
                    throw new Exception("Empty condition indicator (field) name is not allowed");
                // A null vector and a vector without elements are both rejected before any field
                // is assigned, so a failing call changes nothing in the cell.
                if (vs == null || vs.IsEmpty)
                    throw new Exception("Empty condition value(s) are not allowed");

                // Check field (indicator) existance, set column index and row index in the base table
                bool numCond = false;
                // An Undefined type from the metadata is treated as an unknown field and stops the
                // call.
                FieldType fdt = md.GetFieldType(inFieldName);
                if (fdt == FieldType.Undefined)
                    throw new Exception("Field (indicator) " + inFieldName + " is undefined");

                // Values of a specified field can only be a text array, or
                // a number array. Structure-like values are not allowed as conditions
                // or as groupby key field values
                switch (fdt)
                {
                    // Integer, date and key figure fields all require every value to pass
                    // Utility.IsDouble, and numCond then switches the range order check below to
                    // numeric comparison.
                    case FieldType.IntegerAttribute:
                    case FieldType.DateAttribute:
                    case FieldType.KeyFigure:
                        for (int i = 0; i < vs.nLength; i++)
                        {
                            if (!Utility.IsDouble(vs[i]))
                                throw new Exception("A number input is expected for field value(s)");
                        }
                        numCond = true;
                        break;
                    // Text fields accept any value text at this point; empty entries are checked
                    // per cell type below.
                    case FieldType.TextAttribute:
                        break;
                }

                // Finalize all sets and elements for this cell of a condition row
                switch (ctype)
                {
                    // For a value list the values are first passed through TextVector.Unique, and
                    // that result, not vs, is checked for null or empty entries and stored.
                    case ConditionCellType.ValueList:
                        TextVector uniqueValues = TextVector.Unique(vs);
                        for (int i = 0; i < uniqueValues.nLength; i++)
                        {
                            if (uniqueValues[i] == null || uniqueValues[i] == "")
                                throw new Exception("Empty condition value(s) are not allowed");
                        }
                        ct = ctype;
                        condValues = new TextVector(uniqueValues);
                        break;
                    // All four range types share this validation; they differ only in which ends
                    // the Select methods include.
                    case ConditionCellType.Range_OpenOpen:
                    case ConditionCellType.Range_OpenClosed:
                    case ConditionCellType.Range_ClosedOpen:
                    case ConditionCellType.Range_ClosedClosed:
                        // Must be 2 values
                        if (vs.nLength != 2)
                            throw new Exception("A range type condition must have two values");
                        // Numeric ranges need the second value strictly greater: ("10","20")
                        // passes while ("20","20") and ("20","10") throw. For text, CompareTo
                        // returns a negative, zero or positive number by the current culture, so
                        // "< 1" means the second value must sort strictly after the first:
                        // ("a","b") passes, ("b","b") throws.
                        if (numCond)
                        {
                            if (!(Convert.ToDouble(vs[1]) > Convert.ToDouble(vs[0])))
                                throw new Exception("The first range value must be lower than the second range value");
                        }
                        else
                        {
                            // It is the responsibility of the caller to make sure the order is correct.
                            // This can be checked easily for numeric fields, but not for string fields.
                            if (vs[1].CompareTo(vs[0]) < 1)
                                throw new Exception("The first value is larger or equal to the cecond value");
                        }
                        // Range values are stored in the given order, so index 0 is the lower end
                        // and index 1 the upper end when the Select methods compare.
                        ct = ctype;
                        condValues = new TextVector(vs);
                        break;
                    case ConditionCellType.LargerThanOrEqual:
                    case ConditionCellType.LargerThan:
                    case ConditionCellType.SmallerThanOrEqual:
                    case ConditionCellType.SmallerThan:
                        // Together with the empty check at the top, this leaves exactly one value
                        // for an inequality.
                        if (vs.nLength > 1)
                            throw new Exception("Inequility type condition expects only one value");
                        // The single value is the bound every row is compared with, so it may be
                        // neither null nor empty.
                        if (vs[0] == null || vs[0] == "")
                            throw new Exception("Inquality type condition's value must not be empty");
                        ct = ctype;
                        condValues = new TextVector(vs);
                        break;
                }
                // A ctype outside the listed cases leaves ct Undefined and condValues empty, so
                // the cell reports IsEmpty although its name, logic and metadata are set here.
                condFieldName = inFieldName;
                condLogic = CondLogic;
                metaData = md;

            }
            catch (Exception ex)
            {
                // Errors from the checks above and from the metadata lookup arrive here and are
                // rethrown with this method's prefix.
                throw new Exception("ConditionCell.LookUpInfo: " + ex.Message);
            }
        }

        //****************************************************
        // Condition string: ">=v", ">v", "<=v" or "<v" for an inequality;
        // "[a,b]", "[a,b)", "(a,b]" or "(a,b)" for a range with closed "[ ]"
        // or open "( )" ends; anything else is a value list "v1,v2,...".
        // Values are separated by commas and trimmed.
        //****************************************************
        internal ConditionCell(string FieldName, string ConditionStr, ConditionLogic CondLogic, MetaData md)
        {
            // The starting state matches the other constructors; LookUpInfo replaces it only when
            // every check passes.
            ct = ConditionCellType.Undefined;
            condValues = new TextVector();

            // Trimming first lets spaces precede an operator: "  >= 5" becomes ">= 5", is read as
            // LargerThanOrEqual, and the value trim below leaves "5".
            string str = ConditionStr.Trim();
            // Text without a recognised prefix or bracket pair stays a value list, e.g. "a, b"
            // gives the values "a" and "b".
            ConditionCellType ctype = ConditionCellType.ValueList;
            // The two-character operators are tested before ">" and "<"; otherwise ">=5" would be
            // read as ">" with the value "=5".
            if (str.StartsWith(">="))
            {
                ctype = ConditionCellType.LargerThanOrEqual;
                str = str.Substring(2);
            }
            else if (str.StartsWith("<="))
            {
                ctype = ConditionCellType.SmallerThanOrEqual;
                str = str.Substring(2);
            }
            else if (str.StartsWith(">"))
            {
                ctype = ConditionCellType.LargerThan;
                str = str.Substring(1);
            }
            else if (str.StartsWith("<"))
            {
                ctype = ConditionCellType.SmallerThan;
                str = str.Substring(1);
            }
            else if (str.Length > 1 && (str[0] == '[' || str[0] == '(')
                && (str[str.Length - 1] == ']' || str[str.Length - 1] == ')'))
            {
                // A parenthesis marks an open end and a bracket a closed end, each side decided on
                // its own, so "(10,20]" gives Range_OpenClosed and "[10,20]" gives
                // Range_ClosedClosed.
                bool openLow = (str[0] == '(');
                bool openHigh = (str[str.Length - 1] == ')');
                if (openLow)
                    ctype = openHigh ? ConditionCellType.Range_OpenOpen : ConditionCellType.Range_OpenClosed;
                else
                    ctype = openHigh ? ConditionCellType.Range_ClosedOpen : ConditionCellType.Range_ClosedClosed;
                // Only the outer bracket characters are removed: "[10,20)" leaves "10,20" for the
                // split below.
                str = str.Substring(1, str.Length - 2);
            }

            // Values cannot contain commas. A range without exactly one comma, or an inequality
            // with one, reaches LookUpInfo with the wrong count and is rejected there; "a,,b"
            // yields an empty value that the value list check refuses.
            string[] vals = str.Split(',');
            for (int i = 0; i < vals.Length; i++)
                vals[i] = vals[i].Trim();
            // Field names are stored in lowercase, and the tables look them up case-sensitively.
            LookUpInfo(FieldName == null ? null : FieldName.ToLower(), new TextVector(vals), ctype, CondLogic, md);
        }

        //****************************************************
        // Text values; numbers are given as their text
        //****************************************************
        internal ConditionCell(string FieldName, TextVector FieldValues, ConditionCellType CType,
            ConditionLogic CondLogic, MetaData md)
        {
            // The vector is handed on unchanged; its null, empty, count and type checks all happen
            // in LookUpInfo.
            ct = ConditionCellType.Undefined;
            condValues = new TextVector();
            LookUpInfo(FieldName == null ? null : FieldName.ToLower(), FieldValues, CType, CondLogic, md);
        }

        //****************************************************
        // Integer or date values, kept as their text
        //****************************************************
        internal ConditionCell(string FieldName, NumVector FieldValues, ConditionCellType CType,
            ConditionLogic CondLogic, MetaData md)
            : this(FieldName, NumVector.ToTextVector(FieldValues), CType, CondLogic, md)
        {
        }

        //****************************************************
        // Key figure values, kept as their text
        //****************************************************
        internal ConditionCell(string FieldName, KeyVector FieldValues, ConditionCellType CType,
            ConditionLogic CondLogic, MetaData md)
            : this(FieldName, KeyVector.ToTextVector(FieldValues), CType, CondLogic, md)
        {
        }

        //****************************************************
        //  Create ConditionCell for numeric or text attribute. 
        //
        //  Important: Text attributes must be provided as string
        //******************************************************
        public static ConditionCell CreateConditionCell_A(MetaData md, string FieldName,
            string ConditionStr, ConditionLogic CondLogic = ConditionLogic.Intersect)
        {
            // Only null or empty inputs and fields unknown to the metadata are refused here; no
            // field type is required.
            try
            {
                if (md == null || md.IsEmpty)
                    throw new Exception("Empty metadata is not allowed");
                if (FieldName == null || FieldName == "")
                    throw (new Exception("Empty field name is not allowed"));
                if (ConditionStr == null || ConditionStr == "")
                    throw (new Exception("Empty condition string is not allowed"));
                if (!md.IfFieldExists(FieldName))
                    throw (new Exception("Metadata do not contain field " + FieldName));
                // The condition string is parsed by the constructor, and LookUpInfo then checks
                // the parsed values against the field's type, e.g. "[a,b]" on an integer field
                // fails the number check.
                return new ConditionCell(FieldName, ConditionStr, CondLogic, md);
            }
            catch (Exception ex)
            {
                // Exceptions from the constructor arrive already prefixed, so a message can read
                // "ConditionCell.CreateConditionCell_A: ConditionCell.LookUpInfo: ...".
                throw new Exception("ConditionCell.CreateConditionCell_A: " + ex.Message);
            }
        }

        //****************************************************
        //  Create ConditionCell for single-valued or multiple-valued 
        //  string attribute 
        //******************************************************
        public static ConditionCell CreateConditionCell_B(MetaData md, string FieldName,
            TextVector FieldValues, ConditionCellType CType, ConditionLogic CondLogic = ConditionLogic.Intersect)
        {
            try
            {
                if (md == null || md.IsEmpty)
                    throw new Exception("Empty metadata is not allowed");
                if (FieldName == null || FieldName == "")
                    throw (new Exception("Empty field name is not allowed"));
                if (FieldValues == null || FieldValues.IsEmpty)
                    throw (new Exception("Empty field value(s) are not allowed"));
                // Only text attributes pass this overload; a numeric field is refused even if its
                // values are given as text.
                if (md.GetFieldType(FieldName) != FieldType.TextAttribute)
                    throw (new Exception("Field " + FieldName + " is not a text type attribute."));
                return new ConditionCell(FieldName, FieldValues, CType, CondLogic, md);
            }
            catch (Exception ex)
            {
                throw new Exception("ConditionCell.CreateConditionCell_B: " + ex.Message);
            }
        }

        //****************************************************
        //  Create ConditionCell for single-valued or multiple-valued 
        //  numeric attribute
        //******************************************************
        public static ConditionCell CreateConditionCell_B(MetaData md, string FieldName,
            NumVector FieldValues, ConditionCellType CType, ConditionLogic CondLogic = ConditionLogic.Intersect)
        {
            try
            {
                if (md == null || md.IsEmpty)
                    throw new Exception("Empty metadata is not allowed");
                if (FieldName == null || FieldName == "")
                    throw (new Exception("Empty field name is not allowed"));
                if (FieldValues == null || FieldValues.IsEmpty)
                    throw (new Exception("Empty field value(s) are not allowed"));
                // This overload accepts integer and date attributes; key figures are refused here
                // and go through the KeyVector overload.
                if (md.GetFieldType(FieldName) != FieldType.DateAttribute
                    && md.GetFieldType(FieldName) != FieldType.IntegerAttribute)
                    throw (new Exception("Field " + FieldName + " is not a text type attribute."));
                // The NumVector values are converted to text by the chained constructor before
                // LookUpInfo checks them.
                return new ConditionCell(FieldName, FieldValues, CType, CondLogic, md);
            }
            catch (Exception ex)
            {
                throw new Exception("ConditionCell.CreateConditionCell_B: " + ex.Message);
            }
        }

        //****************************************************
        //  Create ConditionCell for single-valued or multiple-valued 
        //  numeric attribute
        //******************************************************
        public static ConditionCell CreateConditionCell_B(MetaData md, string FieldName,
            KeyVector FieldValues, ConditionCellType CType, ConditionLogic CondLogic = ConditionLogic.Intersect)
        {
            try
            {
                if (md == null || md.IsEmpty)
                    throw new Exception("Empty metadata is not allowed");
                if (FieldName == null || FieldName == "")
                    throw (new Exception("Empty field name is not allowed"));
                if (FieldValues == null || FieldValues.IsEmpty)
                    throw (new Exception("Empty field value(s) are not allowed"));
                // Only key figure fields pass this overload.
                if (md.GetFieldType(FieldName) != FieldType.KeyFigure)
                    throw (new Exception("Field " + FieldName + " is not a numeric type attribute."));
                // Key figure values are turned into text and then parsed again by LookUpInfo to
                // confirm they are numbers.
                return new ConditionCell(FieldName, FieldValues, CType, CondLogic, md);
            }
            catch (Exception ex)
            {
                throw new Exception("ConditionCell.CreateConditionCell_B: " + ex.Message);
            }
        }

        //****************************************************
        //  Create ConditionCell for single-valued or multiple-valued 
        //  strings.
        //******************************************************
        public static ConditionCell CreateConditionCell_C(MetaData md, string FieldName,
            ConditionCellType CType, ConditionLogic CondLogic, params string[] FieldValues)
        {
            try
            {
                if (md == null || md.IsEmpty)
                    throw new Exception("Empty metadata is not allowed");
                if (FieldName == null || FieldName == "")
                    throw (new Exception("Empty field name is not allowed"));
                if (FieldValues == null || FieldValues.Length == 0)
                    throw (new Exception("Empty field value(s) are not allowed"));
                // The params array lets values be written inline, e.g. CreateConditionCell_C(md,
                // "city", ConditionCellType.ValueList, ConditionLogic.Intersect, "A", "B").
                if (md.GetFieldType(FieldName) != FieldType.TextAttribute)
                    throw (new Exception("Field " + FieldName + " is not a text type attribute."));
                TextVector tv = new TextVector(FieldValues);
                return new ConditionCell(FieldName, tv, CType, CondLogic, md);
            }
            catch (Exception ex)
            {
                throw new Exception("ConditionCell.CreateConditionCell_C: " + ex.Message);
            }
        }

        //****************************************************
        // Create ConditionCell for single-valued or multiple-valued 
        // date or whole numbers
        //******************************************************
        public static ConditionCell CreateConditionCell_C(MetaData md, string FieldName,
            ConditionCellType CType, ConditionLogic CondLogic, params int[] FieldValues)
        {
            try
            {
                if (md == null || md.IsEmpty)
                    throw new Exception("Empty metadata is not allowed");
                if (FieldName == null || FieldName == "")
                    throw (new Exception("Empty field name is not allowed"));
                if (FieldValues == null || FieldValues.Length == 0)
                    throw (new Exception("Empty field value(s) are not allowed"));
                // Integer and date fields both take this path, so dates are filtered with the same
                // integer comparisons as whole numbers.
                if (md.GetFieldType(FieldName) != FieldType.DateAttribute
                    && md.GetFieldType(FieldName) != FieldType.IntegerAttribute)
                    throw (new Exception("Field " + FieldName + " is not a numerical type attribute."));
                // The ints go into a NumVector, which then follows the same text conversion as the
                // NumVector overload of _B.
                NumVector nv = new NumVector(FieldValues);
                return new ConditionCell(FieldName, nv, CType, CondLogic, md);
            }
            catch (Exception ex)
            {
                throw new Exception("ConditionCell.CreateConditionCell_C: " + ex.Message);
            }
        }

        //****************************************************
        //  Create ConditionCell for single-valued or multiple-valued 
        //  floating point numbers
        //******************************************************
        public static ConditionCell CreateConditionCell_C(MetaData md, string FieldName,
            ConditionCellType CType, ConditionLogic CondLogic, params double[] FieldValues)
        {
            try
            {
                if (md == null || md.IsEmpty)
                    throw new Exception("Empty metadata is not allowed");
                if (FieldName == null || FieldName == "")
                    throw (new Exception("Empty field name is not allowed"));
                if (FieldValues == null || FieldValues.Length == 0)
                    throw (new Exception("Empty field value(s) are not allowed"));
                // Only key figure fields accept double values.
                if (md.GetFieldType(FieldName) != FieldType.KeyFigure)
                    throw (new Exception("Field " + FieldName + " is not a numerical type attribute."));
                // The doubles go into a KeyVector, matching the KeyVector column that
                // SelectKeyRows later compares against.
                KeyVector kv = new KeyVector(FieldValues);
                return new ConditionCell(FieldName, kv, CType, CondLogic, md);
            }
            catch (Exception ex)
            {
                throw new Exception("ConditionCell.CreateConditionCell_C: " + ex.Message);
            }
        }

        //***************************************************
        // General read-only properties
        //************************************************
        public bool IsEmpty
        {
            get
            {
                // A cell is empty when its type was never set or it holds no values; the Select
                // methods then return every row index.
                return (ct == ConditionCellType.Undefined || condValues.IsEmpty);
            }
        }
        public string CondFieldName
        {
            get
            {
                // Returns a reference - which is read-only
                return condFieldName;
            }
        }
        public FieldType CondFieldType
        {
            get
            {
                // Looked up in the metadata on every read rather than kept in the cell, so it
                // depends on metaData being set.
                return metaData.GetFieldType(condFieldName);
            }
        }
        public bool IfNumberField
        {
            get
            {
                // Dates count as numbers here, which selects the numeric value check in
                // SelectRowIndices and the "Number" label in BuildDescription.
                FieldType ft = metaData.GetFieldType(condFieldName);
                return (ft == FieldType.DateAttribute || ft == FieldType.IntegerAttribute
                    || ft == FieldType.KeyFigure);
            }
        }
        public ConditionCellType CellType
        {
            get
            {
                return ct;
            }
        }
        public ConditionLogic CondLogic
        {
            get
            {
                return condLogic;
            }
        }
        public TextVector ConditionValues
        {
            get
            {
                return condValues;
            }
        }

        //****************************************************
        internal string BuildDescription()
        {
            string str;
            // Example output: "Field name: price, field type: Number, operator: LargerThan,
            // values: ..., logic: Intersect", where the values part is whatever
            // TextVector.ToString produces.
            if (IfNumberField)
                str = "Number";
            else
                str = "Text";
            return "Field name: " + condFieldName + ", field type: " + str + ", operator: " + ct.ToString() +
                ", values: " + condValues.ToString() + ", logic: " + condLogic.ToString();
        }

        //****************************************************
        public override string ToString()
        {
            // Gives the same text as BuildDescription, so string concatenation and debugger views
            // show the whole condition.
            return BuildDescription();
        }

        //******************************************************************
        // Change cell's attribute field 
        // Search a corresponding condition value based on a groupby table
        // Used only internally
        // Note: mt is a target matrix table containing related records
        //******************************************************************
        internal static ConditionCell RetargetToColumn(ConditionCell cell, string attrName, MatrixTable mt)
        {
            // The source condition is replaced by the values attrName takes in those rows of mt
            // that satisfy the source condition.
            try
            {
                // Check empty
                if (cell == null || cell.IsEmpty)
                    throw new Exception("Empty condition cell");
                if (attrName == null || attrName == "")
                    throw new Exception("Empty field name");
                // With the same field a copy is returned before mt is examined, so an empty mt is
                // accepted in that case.
                if (attrName == cell.condFieldName) // Nothing to change
                    return new ConditionCell(cell);
                if (mt == null || mt.IsEmpty)
                    throw new Exception("Empty target table");

                // Check if the (source) cell's field exists in the (target) groupby table
                TextVector tv = mt.ColumnNames;
                // Both fields must be columns of mt, because the source filter and the target
                // values are both read from it.
                Vector<string>.FindElementInSet(cell.condFieldName, tv, out bool ifFound);
                if (!ifFound)
                    throw new Exception("Original field \"" + cell.condFieldName + "\" not found");

                // Check if the field exists in the (target) groupby table
                Vector<string>.FindElementInSet(attrName, tv, out ifFound);
                if (!ifFound)
                    throw new Exception("Target field \"" + attrName + "\" not found");

                // Match indicator index of the source cell to a corresponding one
                MetaData md = cell.metaData;
                // The target field's type decides below which column reader is used; a type
                // outside the three handled cases leaves condValues empty.
                FieldType ft = md.GetFieldType(attrName);
                ConditionCell nCell = new ConditionCell();
                nCell.condFieldName = attrName;
                nCell.ct = ConditionCellType.ValueList; // Operations are all preserved, only values change
                nCell.condLogic = cell.condLogic;
                nCell.metaData = cell.metaData;

                // Search filtering values
                NumVector sourceRows = SelectRowIndices(cell, mt, true, false);

                // Match all finalized row ids                 
                switch (ft)
                {
                    // Worked example: mt rows (city, region) = (A,N), (B,S), (C,N) and a source
                    // cell city in "A,C" select rows 0 and 2; their region values N, N go through
                    // TextVector.Unique and become the value list on region.
                    case FieldType.TextAttribute:
                        // When no source row matches, the new cell gets no values and reports
                        // IsEmpty.
                        if (sourceRows.IsEmpty)
                        {
                            nCell.condValues = new TextVector();
                            break;
                        }
                        TextVector targetValues = mt.ReadTextColumn(attrName);
                        nCell.condValues = TextVector.Unique(TextVector.Partition(targetValues, sourceRows));
                        break;
                    case FieldType.IntegerAttribute:
                    case FieldType.DateAttribute:
                        if (sourceRows.IsEmpty)
                        {
                            nCell.condValues = new TextVector();
                            break;
                        }
                        // Numbers are converted to text so the new cell keeps the same text
                        // storage as any other cell.
                        targetValues = NumVector.ToTextVector(mt.ReadNumColumn(attrName));
                        nCell.condValues = TextVector.Unique(TextVector.Partition(targetValues, sourceRows));
                        break;
                    case FieldType.KeyFigure:
                        if (sourceRows.IsEmpty)
                        {
                            nCell.condValues = new TextVector();
                            break;
                        }
                        // The key figure column is copied into a fresh KeyVector through toArray
                        // before conversion to text.
                        targetValues = KeyVector.ToTextVector(new KeyVector(mt.ReadKeyFigColumn(attrName).toArray));
                        nCell.condValues = TextVector.Unique(TextVector.Partition(targetValues, sourceRows));
                        break;
                }
                return nCell;
            }
            catch (Exception ex)
            {
                // Any failure, including one from SelectRowIndices, is rethrown with this prefix.
                throw new Exception("ConditionCell.CondCell: " + ex.Message);
            }
        }


        // Returns the row indices of mt that satisfy the condition of cell
        internal static NumVector SelectRowIndices(ConditionCell cell, MatrixTable mt,
            bool openCond = true, bool ifThrowException = false)
        {
            // The indices returned start at 0 and refer to rows of mt; they come straight from the
            // Select method chosen by column type below.
            try
            {
                // Check empty
                if (mt == null || mt.IsEmpty)
                    throw new Exception(" MatrixRows_CondCell: An empty table is not allowed");
                if (cell == null || cell.IsEmpty)
                    throw new Exception(" MatrixRows_CondCell: An empty cell is not allowed");
                // The table and the cell must belong to a common meta data obbject
                if (cell.metaData != mt.metaData)
                    throw new Exception("MatrixRows_CondCell: The table and the cell should belong a common meta data object");

                // Condition all rows is the default
                NumVector allRows = new NumVector(0, 1, mt.RowCount);

                // If there is a condition, at least cell contains the key
                string srhFor = cell.CondFieldName;

                // If fieldname is a key, no work is needed
                ConditionCell targetCell;
                // When the field is a column of mt, the cell is used unchanged.
                if (TextVector.IfValueFoundInSet(srhFor, mt.ColumnNames))
                {
                    targetCell = cell;
                }
                // Try to search for appropriate keys
                else
                {
                    // Options: openCond - if true, related keys are not searched
                    //          ifThrowException - if true, will raise exception if not found
                    if (openCond)
                    {
                        // With openCond true a field missing from mt either throws or has no
                        // effect, selecting every row. RetargetToColumn passes openCond true only
                        // after confirming the field is a column of its table, so that call never
                        // reaches the related search below.
                        if (ifThrowException)
                        {
                            // Exception
                            throw new Exception("Field name " + srhFor + " could not be found in the table");
                        }
                        else
                        {
                            // Returning every row leaves the table unfiltered by this cell.
                            return allRows;
                        }
                    }
                    // Search for a key, and interpret cell as a groupby table
                    TextVector tv = MetaData.GetFilteredChildren(srhFor, mt.metaData, mt.ColumnNames,
                        out int hierarchyInd);
                    // Whatever GetFilteredChildren returns is treated as the candidate columns of
                    // mt, with hierarchyInd naming the hierarchy used; an empty answer is handled
                    // like a missing column.
                    if (tv == null || tv.IsEmpty)
                    {
                        if (ifThrowException)
                        {
                            // Exception
                            throw new Exception("Key " + srhFor + " cannot be found in the table");
                        }
                        else
                        {
                            return allRows;
                        }
                    }
                    // Only the first candidate column is used.
                    string groupbyKey = tv[0];
                    // The condition is rewritten as a value list on groupbyKey, a column that mt
                    // does have. It is built from the hierarchy table at position hierarchyInd.
                    MatrixTable hierTable = cell.metaData.BuildHierarchyTable(hierarchyInd);
                    // The retargeted cell is a value list on groupbyKey and is evaluated against
                    // mt itself below.
                    targetCell = RetargetToColumn(cell, groupbyKey, hierTable);
                }

                // Filter row according to numerical or text cell type
                FieldType columnType = mt.GetFieldType(targetCell.condFieldName);
                // For numeric fields every value must parse as a double before any column is read.
                if (targetCell.IfNumberField)
                {
                    for (int i = 0; i < targetCell.ConditionValues.nLength; i++)
                    {
                        if (!Utility.IsDouble(targetCell.ConditionValues[i]))
                            throw new Exception("A number input is expected for field value(s)");
                    }
                }
                // The column's type in mt, not the cell's field type in the metadata, decides
                // which Select method runs.
                switch (columnType)
                {
                    case FieldType.TextAttribute:
                        TextVector textColumn = mt.ReadTextColumn(targetCell.condFieldName);
                        return SelectTextRows(targetCell, textColumn);
                    case FieldType.IntegerAttribute:
                    case FieldType.DateAttribute:
                        NumVector numColumn = mt.ReadNumColumn(targetCell.condFieldName);
                        return SelectNumberRows(targetCell, numColumn);
                    case FieldType.KeyFigure:
                        KeyVector keyColumn = mt.ReadKeyFigColumn(targetCell.condFieldName);
                        return SelectKeyRows(targetCell, keyColumn);
                    default:
                        // A column of any other type cannot be filtered and ends the call.
                        throw new Exception("Groupby field is not one of three types");
                }
            }
            catch (Exception ex)
            {
                throw new Exception("ConditionCell.MatrixRows_CondCell: " + ex.Message);
            }
        }

        //****************************************************
        internal static NumVector SelectTextMatrixRows(ConditionCell cell, TextMatrix Mx, int n)
        {
            // An empty matrix yields no indices before any column is extracted.
            if (Mx.IsEmpty)
                return new NumVector();
            // n picks the vector taken from Mx in vertical alignment, and the returned indices are
            // positions in that vector.
            TextVector tv = TextMatrix.ToVector(Mx, MatrixAlignment.nVertical, n);
            return SelectTextRows(cell, tv);
        }

        //****************************************************
        internal static NumVector SelectNumMatrixRows(ConditionCell cell, NumMatrix Mx, int n)
        {
            // An empty matrix yields no indices, as in the text variant.
            if (Mx.IsEmpty)
                return new NumVector();
            NumVector nv = NumMatrix.ToVector(Mx, MatrixAlignment.nVertical, n);
            return SelectNumberRows(cell, nv);
        }

        //****************************************************
        internal static NumVector SelectKeyMatrixRows(ConditionCell cell, KeyMatrix Mx, int n)
        {
            if (Mx.IsEmpty)
                return new NumVector();
            // The extracted key figure vector is filtered by double comparison in SelectKeyRows.
            KeyVector kd = KeyMatrix.ToVector(Mx, MatrixAlignment.nVertical, n);
            return SelectKeyRows(cell, kd);
        }

        //******************************************************************
        // Filter baseValues (a 1-dimensional array)
        // in accordance to the condition specified in this ConditionCell
        // Returns the index(s) of all true evaluation(s). Index starts from 0.

        // FieldName in this ConditoinCell is not used in this function   
        //******************************************************************
        internal static NumVector SelectRowsByValues<T>(ConditionCell cell, Vector<T> BaseValues)
            where T : IComparable<T>
        {
            // For all empty vectors, return an empty vector
            if (BaseValues.IsEmpty)
            {
                // No values means no indices, even when the cell is empty.
                return new NumVector();
            }

            // For an empty conditions, return the whole vector
            if (cell.IsEmpty)
            {
                // An empty cell selects every position, built the same way as allRows in
                // SelectRowIndices.
                return new NumVector(0, 1, BaseValues.nLength);
            }

            // Others
            List<int> matchedRows = new List<int>();
            bool numCond = false;
            if (BaseValues[0].GetType() == typeof(double) ||
                BaseValues[0].GetType() == typeof(float) ||
                BaseValues[0].GetType() == typeof(int) ||
                BaseValues[0].GetType() == typeof(Int64))
            {
                numCond = true;
            }

            // Check string and convert double
            if (numCond)
            {
                for (int i = 0; i < cell.ConditionValues.nLength; i++)
                {
                    if (!Utility.IsDouble(cell.ConditionValues[i]))
                        throw new Exception("A number input is expected for field value(s)");
                }
                // Get all double in one go
                KeyVector condDoubles = new KeyVector(cell.ConditionValues.nLength);
                for (int i = 0; i < cell.ConditionValues.nLength; i++)
                {
                    condDoubles[i] = Convert.ToDouble(cell.ConditionValues[i]);
                }

            }

            if (matchedRows.Count > 0)
            {
                return new NumVector(matchedRows.ToArray());
            }
            else
            {
                return new NumVector();
            }

        }

        //****************************************************
        // Filter array elements in accordance to the ConditionCell
        //****************************************************
        internal static NumVector SelectTextRows(ConditionCell cell, TextVector BaseValues)
        {
            try
            {
                // Check empty
                if (BaseValues.IsEmpty)
                {
                    // An empty input gives an empty result even for an empty cell.
                    return new NumVector();
                }
                if (cell.IsEmpty)
                {
                    // An empty cell selects every position, in the same form SelectRowIndices uses
                    // for all rows.
                    return new NumVector(0, 1, BaseValues.nLength);
                }

                // Others
                List<int> matchedRows = new List<int>();
                switch (cell.CellType)
                {
                    // Membership is decided by TextVector.IfValueFoundInSet on the raw text, with
                    // no trimming or case folding here.
                    case ConditionCellType.ValueList:
                        for (int p = 0; p < BaseValues.nLength; p++)
                        {
                            if (TextVector.IfValueFoundInSet(BaseValues[p], cell.ConditionValues))
                                matchedRows.Add(p);
                        }
                        break;
                    // The four range cases differ only in using > or >= at the lower end and < or
                    // <= at the upper end.
                    case ConditionCellType.Range_OpenOpen:
                        for (int p = 0; p < BaseValues.nLength; p++)
                        {
                            if (BaseValues[p].CompareTo(cell.ConditionValues[0]) > 0
                                && BaseValues[p].CompareTo(cell.ConditionValues[1]) < 0)
                                matchedRows.Add(p);
                        }
                        break;
                    case ConditionCellType.Range_OpenClosed:
                        for (int p = 0; p < BaseValues.nLength; p++)
                        {
                            if (BaseValues[p].CompareTo(cell.ConditionValues[0]) > 0
                                && BaseValues[p].CompareTo(cell.ConditionValues[1]) <= 0)
                                matchedRows.Add(p);
                        }
                        break;
                    // string.CompareTo uses the current culture: with ("b","d"), Range_ClosedOpen
                    // keeps "b" and "c" but drops "d".
                    case ConditionCellType.Range_ClosedOpen:
                        for (int p = 0; p < BaseValues.nLength; p++)
                        {
                            if (BaseValues[p].CompareTo(cell.ConditionValues[0]) >= 0
                                && BaseValues[p].CompareTo(cell.ConditionValues[1]) < 0)
                                matchedRows.Add(p);
                        }
                        break;
                    case ConditionCellType.Range_ClosedClosed:
                        for (int p = 0; p < BaseValues.nLength; p++)
                        {
                            if (BaseValues[p].CompareTo(cell.ConditionValues[0]) >= 0
                                && BaseValues[p].CompareTo(cell.ConditionValues[1]) <= 0)
                                matchedRows.Add(p);
                        }
                        break;
                    // Inequalities compare against ConditionValues[0] only, the single value
                    // LookUpInfo allows for them.
                    case ConditionCellType.LargerThanOrEqual:
                        for (int p = 0; p < BaseValues.nLength; p++)
                        {
                            if (BaseValues[p].CompareTo(cell.ConditionValues[0]) >= 0)
                                matchedRows.Add(p);
                        }
                        break;
                    case ConditionCellType.LargerThan:
                        for (int p = 0; p < BaseValues.nLength; p++)
                        {
                            if (BaseValues[p].CompareTo(cell.ConditionValues[0]) > 0)
                                matchedRows.Add(p);
                        }
                        break;
                    case ConditionCellType.SmallerThanOrEqual:
                        for (int p = 0; p < BaseValues.nLength; p++)
                        {
                            if (BaseValues[p].CompareTo(cell.ConditionValues[0]) <= 0)
                                matchedRows.Add(p);
                        }
                        break;
                    case ConditionCellType.SmallerThan:
                        for (int p = 0; p < BaseValues.nLength; p++)
                        {
                            if (BaseValues[p].CompareTo(cell.ConditionValues[0]) < 0)
                                matchedRows.Add(p);
                        }
                        break;
                    default:
                        throw new Exception("Unrecognized filter option");
                }
                // Indices come out in ascending order because every loop runs from 0 upward.
                if (matchedRows.Count > 0)
                {
                    return new NumVector(matchedRows.ToArray());
                }
                else
                {
                    return new NumVector();
                }
            }
            catch (Exception ex)
            {
                // Comparison or lookup failures are rethrown with this prefix.
                throw new Exception("valsCond_CondCell: " + ex.Message);
            }

        }

        //****************************************************
        // Filter array elements in accordance with the ConditionCell CondCell
        //****************************************************
        internal static NumVector SelectNumberRows(ConditionCell cell, NumVector BaseValues)
        {
            try
            {
                // Check empty
                if (BaseValues.IsEmpty)
                {
                    return new NumVector();
                }
                if (cell.IsEmpty)
                {
                    return new NumVector(0, 1, BaseValues.nLength);
                }

                // Check string and convert int
                for (int i = 0; i < cell.ConditionValues.nLength; i++)
                {
                    // Every value must pass Utility.IsIntegerOrBlank before the one-time
                    // conversion below, so the loops compare ints directly.
                    if (!Utility.IsIntegerOrBlank(cell.ConditionValues[i]))
                        throw new Exception("A number input is expected for field value(s)");
                }
                // Get all int in one go
                NumVector condInts = new NumVector(cell.ConditionValues.nLength);
                for (int i = 0; i < cell.ConditionValues.nLength; i++)
                {
                    // Convert.ToInt32(string) parses with the current culture; text it cannot
                    // parse throws and is rethrown with the prefix at the end.
                    condInts[i] = Convert.ToInt32(cell.ConditionValues[i]);
                }

                // Others
                List<int> matchedRows = new List<int>();
                switch (cell.CellType)
                {
                    // A row matches when its integer appears among the converted condition values.
                    case ConditionCellType.ValueList:
                        for (int p = 0; p < BaseValues.nLength; p++)
                        {
                            if (NumVector.IfValueFoundInSet(BaseValues[p], condInts))
                                matchedRows.Add(p);
                        }
                        break;
                    case ConditionCellType.Range_OpenOpen:
                        for (int p = 0; p < BaseValues.nLength; p++)
                        {
                            // condInts[0] is the lower bound and condInts[1] the upper, as LookUpInfo enforces
                            // for numeric fields. For example, Range_ClosedOpen with ("10","20")
                            // keeps 10 and drops 20.
                            if (BaseValues[p] > condInts[0]
                                && BaseValues[p] < condInts[1])
                                matchedRows.Add(p);
                        }
                        break;
                    // Range_OpenClosed with ("10","20") drops 10 and keeps 20.
                    case ConditionCellType.Range_OpenClosed:
                        for (int p = 0; p < BaseValues.nLength; p++)
                        {
                            if (BaseValues[p] > condInts[0]
                                && BaseValues[p] <= condInts[1])
                                matchedRows.Add(p);
                        }
                        break;
                    case ConditionCellType.Range_ClosedOpen:
                        for (int p = 0; p < BaseValues.nLength; p++)
                        {
                            if (BaseValues[p] >= condInts[0]
                                && BaseValues[p] < condInts[1])
                                matchedRows.Add(p);
                        }
                        break;
                    case ConditionCellType.Range_ClosedClosed:
                        for (int p = 0; p < BaseValues.nLength; p++)
                        {
                            if (BaseValues[p] >= condInts[0]
                                && BaseValues[p] <= condInts[1])
                                matchedRows.Add(p);
                        }
                        break;
                    // With ">=5" a row holding 5 is kept; with ">5" it is dropped.
                    case ConditionCellType.LargerThanOrEqual:
                        for (int p = 0; p < BaseValues.nLength; p++)
                        {
                            if (BaseValues[p] >= condInts[0])
                                matchedRows.Add(p);
                        }
                        break;
                    case ConditionCellType.LargerThan:
                        for (int p = 0; p < BaseValues.nLength; p++)
                        {
                            if (BaseValues[p] > condInts[0])
                                matchedRows.Add(p);
                        }
                        break;
                    case ConditionCellType.SmallerThanOrEqual:
                        for (int p = 0; p < BaseValues.nLength; p++)
                        {
                            if (BaseValues[p] <= condInts[0])
                                matchedRows.Add(p);
                        }
                        break;
                    case ConditionCellType.SmallerThan:
                        for (int p = 0; p < BaseValues.nLength; p++)
                        {
                            if (BaseValues[p] < condInts[0])
                                matchedRows.Add(p);
                        }
                        break;
                    default:
                        throw new Exception("Unrecognized filter option");
                }
                // An empty match list becomes an empty NumVector, the same result as an empty
                // input.
                if (matchedRows.Count > 0)
                {
                    return new NumVector(matchedRows.ToArray());
                }
                else
                {
                    return new NumVector();
                }
            }
            catch (Exception ex)
            {
                throw new Exception("valsCond_CondCell: " + ex.Message);
            }
        }

        //****************************************************
        // Filter array elements in accordance with the ConditionCell CondCell
        //****************************************************
        internal static NumVector SelectKeyRows(ConditionCell cell, KeyVector BaseValues)
        {
            try
            {
                // Check empty
                if (BaseValues.IsEmpty)
                {
                    return new NumVector();
                }
                if (cell.IsEmpty)
                {
                    return new NumVector(0, 1, BaseValues.nLength);
                }

                // Check string and convert int
                for (int i = 0; i < cell.ConditionValues.nLength; i++)
                {
                    // Each value must pass Utility.IsDouble, as LookUpInfo already required for
                    // key figure fields.
                    if (!Utility.IsDouble(cell.ConditionValues[i]))
                        throw new Exception("A number input is expected for field value(s)");
                }
                // Get all double in one go
                KeyVector condDoubles = new KeyVector(cell.ConditionValues.nLength);
                for (int i = 0; i < cell.ConditionValues.nLength; i++)
                {
                    condDoubles[i] = Convert.ToDouble(cell.ConditionValues[i]);
                }

                // Others
                List<int> matchedRows = new List<int>();
                switch (cell.CellType)
                {
                    case ConditionCellType.ValueList:
                        for (int p = 0; p < BaseValues.nLength; p++)
                        {
                            // A row matches when its double is found among the converted condition
                            // values by KeyVector.IfValueFoundInSet.
                            if (KeyVector.IfValueFoundInSet(BaseValues[p], condDoubles))
                                matchedRows.Add(p);
                        }
                        break;
                    // Bounds compare as doubles: Range_OpenOpen ("1.5","2.5") drops 1.5 and 2.5
                    // and keeps 2.0.
                    case ConditionCellType.Range_OpenOpen:
                        for (int p = 0; p < BaseValues.nLength; p++)
                        {
                            if (BaseValues[p] > condDoubles[0]
                                && BaseValues[p] < condDoubles[1])
                                matchedRows.Add(p);
                        }
                        break;
                    case ConditionCellType.Range_OpenClosed:
                        for (int p = 0; p < BaseValues.nLength; p++)
                        {
                            if (BaseValues[p] > condDoubles[0]
                                && BaseValues[p] <= condDoubles[1])
                                matchedRows.Add(p);
                        }
                        break;
                    case ConditionCellType.Range_ClosedOpen:
                        for (int p = 0; p < BaseValues.nLength; p++)
                        {
                            if (BaseValues[p] >= condDoubles[0]
                                && BaseValues[p] < condDoubles[1])
                                matchedRows.Add(p);
                        }
                        break;
                    case ConditionCellType.Range_ClosedClosed:
                        for (int p = 0; p < BaseValues.nLength; p++)
                        {
                            if (BaseValues[p] >= condDoubles[0]
                                && BaseValues[p] <= condDoubles[1])
                                matchedRows.Add(p);
                        }
                        break;
                    // Inequalities use condDoubles[0] only; ">=2.5" keeps 2.5 and 3.0 and drops
                    // 2.0.
                    case ConditionCellType.LargerThanOrEqual:
                        for (int p = 0; p < BaseValues.nLength; p++)
                        {
                            if (BaseValues[p] >= condDoubles[0])
                                matchedRows.Add(p);
                        }
                        break;
                    case ConditionCellType.LargerThan:
                        for (int p = 0; p < BaseValues.nLength; p++)
                        {
                            if (BaseValues[p] > condDoubles[0])
                                matchedRows.Add(p);
                        }
                        break;
                    case ConditionCellType.SmallerThanOrEqual:
                        for (int p = 0; p < BaseValues.nLength; p++)
                        {
                            if (BaseValues[p] <= condDoubles[0])
                                matchedRows.Add(p);
                        }
                        break;
                    case ConditionCellType.SmallerThan:
                        for (int p = 0; p < BaseValues.nLength; p++)
                        {
                            if (BaseValues[p] < condDoubles[0])
                                matchedRows.Add(p);
                        }
                        break;
                    default:
                        throw new Exception("Unrecognized filter option");
                }
                if (matchedRows.Count > 0)
                {
                    return new NumVector(matchedRows.ToArray());
                }
                else
                {
                    return new NumVector();
                }
            }
            catch (Exception ex)
            {
                // Conversion or comparison failures are rethrown with this prefix.
                throw new Exception("valsCond_CondCell: " + ex.Message);
            }
        }

        // ************************************************************
        // cell is a ConditionCell specified using a field name.
        // If the field name is not among colNames, the cell is interpreted
        // with respect to the field names of the related tables in mtVec
        //***************************************************************
        [Obsolete]
        internal static ConditionCell ResolveAcrossTables(ConditionCell cell, TextVector colNames, MatrixTable[] mtVec)
        {
            // Marked obsolete. A null or empty cell comes back as a new empty cell before the
            // other arguments are checked; otherwise the cell is copied if its field is in
            // colNames, or retargeted to a column of one of the tables in mtVec.
            try
            {
                // Check argument
                if (cell == null || cell.IsEmpty)
                    return new ConditionCell();
                if (colNames == null || colNames.IsEmpty)
                    throw new Exception("Empty base column names");
                // Names must be unique so a hit in colNames identifies a single column.
                if (!TextVector.IsUnique(colNames))
                    throw new Exception("Column names are not unique");

                // Good
                Vector<string>.FindElementInSet(cell.condFieldName, colNames, out bool found);
                // A field that is already a base column needs no translation, so a copy is
                // returned.
                if (found)
                {
                    return new ConditionCell(cell);
                }

                // Interpret cell with respect to mtVec if fieldName is not found in colNames
                if (mtVec == null || mtVec.Length < 1)
                    throw new Exception("Field name " + cell.condFieldName +
                        " is not in the base, and no external related table is specified");
                // relatedColumns[i] holds the column names of mtVec[i], so the table index from
                // FindInHierarchies addresses both arrays.
                TextVector[] relatedColumns = new TextVector[mtVec.Length];
                for (int i = 0; i < mtVec.Length; i++)
                {
                    relatedColumns[i] = mtVec[i].ColumnNames;
                }

                // Double level search for composite
                NumVector tableInds, columnInds;
                string strComposite;
                // FindInHierarchies reports the table and column positions at which the field
                // occurs in relatedColumns.
                found = MetaData.FindInHierarchies(cell.condFieldName, relatedColumns, out tableInds, out columnInds, out strComposite);
                if (!found)
                {
                    throw new Exception("Field (key) " + cell.condFieldName +
                        " also not found in the additional table(s)");
                }
                // Without nesting, there are only one composite
                if (tableInds.nLength > 1)
                {
                    throw new Exception("Field name " + cell.condFieldName + " cannot nest too deep");
                }
                int m = tableInds[0];
                int n = columnInds[0];

                // Match with an existing base field
                for (int i = 0; i < colNames.nLength; i++)
                {
                    // Each base column is looked up the same way, and only its hits in table m are
                    // considered below.
                    found = MetaData.FindInHierarchies(colNames[i], relatedColumns, out tableInds, out columnInds, out strComposite);
                    if (found)
                    {
                        for (int j = 0; j < tableInds.nLength; j++)
                        {
                            if (m == tableInds[j])
                            {
                                // The base field must sit in the same related table m and at a
                                // later column position than the condition field. The first such
                                // column in colNames order wins. For example, field at column 1 of
                                // table 0 and base column at column 3 of table 0 gives a retarget
                                // to relatedColumns[0][3].
                                if (columnInds[j] > n)
                                {
                                    // Field name of the related table to retarget the cell to
                                    strComposite = relatedColumns[tableInds[j]][columnInds[j]];
                                    // The cell is retargeted against the related table itself,
                                    // which holds both the condition field and the chosen column.
                                    return RetargetToColumn(cell, strComposite, mtVec[tableInds[j]]);
                                }
                            }
                        }
                    }
                }

                // Otherwise throw an exception because the correct ConditionCell cannot be found
                throw new Exception("A matching ConditionCell for field " + cell.condFieldName +
                    " cannot be found in the structure-like fields of the specified matrix.");
            }
            catch (Exception ex)
            {
                // Every failure above, including a missing match, is rethrown with this prefix.
                throw new Exception("CondCell: " + ex.Message);
            }
        }
    }
}
