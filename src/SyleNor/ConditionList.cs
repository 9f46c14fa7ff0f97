using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

// ReSharper disable CheckNamespace

namespace SyleNor
{
  // ************************************************
  // class ConditionList
  // ************************************************

  /// <summary>
  /// A list of selection criteria for multidimensional data sets.
  /// </summary>
  /// <remarks>
  /// It is possible to have an <b>Empty condition list</b>. In the context of
  /// multidimensional data environments, empty condition lists have a special
  /// meaning: They select <u>all</u> data sets.
  /// </remarks>
  /// <remarks>
  /// <para>
  /// Multidimensional data environments can become very large, containing
  /// millions of elementary data sets. However, often it is appropriate to restrict
  /// the <i>scope</i> of a given read/write operation to a data subset, containing
  /// a much more manageable amount of data sets.
  /// </para>
  /// <para>
  /// <b>Condition Lists</b>, also know as the <b>Selection Criteria</b>, provide a way to determine the
  /// scope of a data operation. Condition <i>lists</i> combine individual
  /// criteria, called <b>condition cells</b>.
  /// </para>
  /// It is possible to include empty condition lists into any data operation.
  /// These condition lists have a special meaning because they select <u>all</u> elementary
  /// data sets.
  /// </remarks>
  public partial class ConditionList
  {
    /// <summary>
    /// Cell order is significant because ComputeMatchingRows combines cells in this order. Every
    /// constructor shown creates this list.
    /// </summary>
    private List<ConditionCell> cells;

    // constructors ...............................................

    /// <summary>
    /// Initializes an <em>empty</em> object of the Condition&nbsp;List class.
    /// </summary>
    /// <remarks>
    /// <para>
    /// You can define empty condition lists; they apply to all data sets.
    /// </para>
    /// To add condition cells to an <em>empty</em> object of the condition list <em>class</em>, you typically
    /// use constructs such as the one below:
    /// <code>
    /// LClause = new ConditionList();
    /// ConditionList.AddCellToList(LClause, new ConditionCell(ConditionType.Attribute,"SysName2","PAS"));
    /// </code>
    /// Alternative way of initializing an <em>empty</em> object of the condition list class:
    /// <code>
    /// LClause = ConditionList.CreateEmptyList();
    /// ConditionList.AddCellToList(LClause, new ConditionCell(ConditionType.Attribute,"SysName2","PAS"));
    /// </code>
    /// </remarks>
    internal ConditionList()
    {
      cells = new List<ConditionCell>();
    }

    // constructors ...............................................

    /// <summary>
    /// Initializes and fills a <em>non-empty</em> object of the Condition&nbsp;List class.
    /// </summary>
    /// <param name="CondCells">
    /// A set of condition cells that are to be concatenated to form a condition list.
    /// </param>
    /// <remarks>
    /// Produces a selection criterion list
    /// from a set of individual condition cells. Using this constructor,
    /// with <paramref name="CondCells"/> empty, is equivalent to using
    /// the default constructor.
    /// </remarks>
    /// <remarks>
    /// Initialization through this constructor will typically look like this:
    /// <code>
    /// LClause = new ConditionList(new ConditionCell(ConditionType.Attribute,"SysName2","PAS"),
    ///                                 new ConditionCell(ConditionType.Attribute,"FluxCode","STO"));
    /// </code>
    /// An empty list is formed if <paramref name="CondCells"/> is empty; empty cells are skipped.
    /// </remarks>
    internal ConditionList(params ConditionCell[] CondCells)
    {
      cells = new List<ConditionCell>();
      if ((CondCells != null) && (CondCells.Length > 0))
      {
        for (var i = 0; i < CondCells.Length; i++)
        {
          // Null and empty cells are dropped, so CellCount can be smaller than the number of
          // arguments. A null or empty argument array gives an empty list, which selects all rows.
          if ((CondCells[i] != null) && (!CondCells[i].IsEmpty)) cells.Add(CondCells[i]);
        }
      }
    }

    /// <summary>
    /// Initializes a condition list with one exact-value cell per field.
    /// </summary>
    /// <param name="FieldNames">The fields to match, one cell each.</param>
    /// <param name="FieldValues">The value each field must equal, in the order of <paramref name="FieldNames"/>.</param>
    /// <param name="md">Meta data that must know every field.</param>
    /// <param name="CondLogic">The logic of every cell.</param>
    /// <remarks>
    /// Each cell is a value list holding the one value. A null or empty value gives no cell, as
    /// empty cells are skipped.
    /// </remarks>
    internal ConditionList(TextVector FieldNames, TextVector FieldValues, MetaData md, ConditionLogic CondLogic)
    {
      cells = new List<ConditionCell>();
      try
      {
        if ((FieldNames == null) || (FieldValues == null) || (FieldNames.nLength != FieldValues.nLength))
          throw new Exception("Field names and field values must have the same length.");

        for (var i = 0; i < FieldNames.nLength; i++)
        {
          if (string.IsNullOrEmpty(FieldValues[i])) continue;
          cells.Add(new ConditionCell(FieldNames[i], new TextVector(new[] { FieldValues[i] }),
                                      ConditionCellType.ValueList, CondLogic, md));
        }
      }
      catch (Exception e)
      {
        throw new Exception("COND.CL.CTOR: " + e.Message);
      }
    }

    /// <summary>Number of condition cells.</summary>
    /// <remarks>
    /// <para>
    /// Return the number of condition cells in the condition list.
    /// </para>
    /// <para>
    /// An <b>empty</b> condition list has a <b>cell count of 0</b>.
    /// </para>
    /// </remarks>
    public int CellCount => cells.Count;

    /// <summary>
    /// Indicator for <em>empty</em> condition list.
    /// </summary>
    /// <returns><b>True</b> if there are no cells in the list, <b>false</b> otherwise.</returns>
    public bool IsEmpty => cells == null || cells.Count == 0;

    /// <summary>Index operator for the class.</summary>
    /// <param name="CellInd">Index of Condition Cell to be retrieved, range = 0.. (CellCount - 1).
    /// </param>
    /// <returns>
    /// A condition cell in a condition list.
    /// </returns>
    public ConditionCell this[int CellInd] => cells.ElementAt(CellInd);

    /// <summary>
    /// Initializes an <em>empty</em> object of the Condition&nbsp;List class.
    /// </summary>
    /// <remarks>
    /// <para>
    /// You can define empty condition lists; they apply to all data sets.
    /// </para>
    /// To add condition cells to an <em>empty</em> object of the condition list <em>class</em>,
    /// use <code>ConditionList.AddCellToList(LClause, new ConditionCell(ConditionType.Attribute,"SysName2","PAS"));</code>
    /// </remarks>
    public static ConditionList CreateEmptyList()
    {
      // The constructors are internal, so this is the public way to obtain a list to fill through
      // AddCellToList.
      return new ConditionList();
    }

    /// <summary>
    /// Concatenates condition cells to an existing condition list.
    /// </summary>
    /// <param name="CondCells">
    /// Condition cells that are to be concatenated with this list.
    /// </param>
    /// <remarks>
    /// Cells that are null or empty are skipped.
    /// </remarks>
    internal void AddCells(params ConditionCell[] CondCells)
    {
      try
      {
        if ((CondCells != null) && (CondCells.Length > 0))
        {
          for (var i = 0; i < CondCells.Length; i++)
          {
            // Skipped cells leave no gap. The remaining cells are appended after the existing ones
            // in argument order, and that order decides how ComputeMatchingRows combines them.
            if ((CondCells[i] != null) && (!CondCells[i].IsEmpty)) cells.Add(CondCells[i]);
          }
        }
      }
      catch (Exception e)
      {
        // Only the message is carried over, under the COND.CL.ADD.CELL prefix; callers can tell
        // failures apart only by these prefix codes.
        throw new Exception("COND.CL.ADD.CELL: " + e.Message);
      }
    }

    /// <summary>
    /// Concatenates condition cells to a given condition list.
    /// </summary>
    /// <param name="CondList">
    /// A condition list to which more cells are added (maybe an empty list).
    /// </param>
    /// <param name="CondCells">
    /// Condition cells that are to be concatenated with the condition list given.
    /// </param>
    /// <remarks>
    /// <para>
    /// Cells that are null or empty are skipped.
    /// </para>
    /// <para>
    /// Examples:
    /// <ul>
    /// <li><b>ConditionList.AddCellToList(LClause, NewCellForLC); </b></li>
    /// <li><b>ConditionList.AddCellToList(CondList, NewCondCell_1, NewCondCell_2, NewCondCell_3);</b></li>
    /// </ul>
    /// </para>
    /// </remarks>
    public static void AddCellToList(ConditionList CondList, params ConditionCell[] CondCells)
    {
      if (CondList == null)
        throw new Exception("COND.CL.ADD.CELL: " + "You cannot add cells to a non-existing list.");
      CondList.AddCells(CondCells);
    }

    /// <summary>
    /// Deletes a modular condition list cell at a given index position.
    /// </summary>
    /// <param name="cellIndex">
    /// Index of the condition cell <em>within</em> the condition list, where:
    /// <code><paramref name="cellIndex" /> &lt; this.CellCount</code>
    /// </param>
    internal void RemoveCellAt(int cellIndex)
    {
      try
      {
        // List.RemoveAt shifts later cells down by one, so any index held for a cell after
        // cellIndex points one position too far afterwards.
        cells.RemoveAt(cellIndex);
      }
      catch (Exception e)
      {
        throw new Exception("COND.CL.DEL.CELL: " + e.Message);
      }
    }

    /// <summary>
    /// Deletes a modular condition list cell at a given index position.
    /// </summary>
    /// <param name="CondList">
    /// An existing condition list.
    /// </param>
    /// <param name="CellInd">
    /// Index of the condition cell within the condition list given, where:
    /// <code><paramref name="CellInd" /> &lt; CondList.CellCount</code>.
    /// </param>
    public static void DeleteCell(ref ConditionList CondList, int CellInd)
    {
      // A null or empty list is rejected before the index is looked at. An out-of-range index on a
      // non-empty list surfaces from RemoveCellAt with the COND.CL.DEL.CELL prefix.
      if ((CondList == null) || (CondList.CellCount == 0))
        throw new Exception("COND.CL.REM: " + "You cannot remove a cell from a non-existing or from an empty list.");
      CondList.RemoveCellAt(CellInd);
    }

    /// <summary>
    /// Replaces the condition list cell at a given index position.
    /// </summary>
    /// <param name="cellIndex">
    /// Index of the selection criterion cell that is to be replaced,
    /// where: <code><paramref name="cellIndex" />&lt; this.CellCount</code>.
    /// </param>
    /// <param name="cell"> The selection criterion that is to replace the existing one.</param>
    internal void SetCellAt(int cellIndex, ConditionCell cell)
    {
      try
      {
        // Null or empty replacements are rejected here, whereas the constructor and AddCells skip
        // them silently.
        if ((cell == null) || (cell.IsEmpty))
          throw new Exception("COND.CL.REPL: " + "The replacing condition cell may not be empty.");

        if ((cell != null) & (!cell.IsEmpty))
        {
          // If cellIndex is out of range, RemoveAt throws before Insert runs, so the list is left
          // unchanged. On success the count stays the same and the new cell takes the old
          // position.
          cells.RemoveAt(cellIndex);
          cells.Insert(cellIndex, cell);
        }
      }
      catch (Exception e)
      {
        throw new Exception("COND.CL.PUT.CELL: " + e.Message);
      }
    }

    /// <summary>
    /// Replaces a modular condition list cell at a given index position.
    /// </summary>
    /// <param name="CondList">
    /// An existing condition list.
    /// </param>
    /// <param name="CellInd">
    /// Index of the condition cell <em>within</em> the condition list given,
    /// where: <code><paramref name="CellInd" />&lt; CondList.CellCount</code>.
    /// </param>
    /// <param name="CondCell">
    /// A modular condition list cell.
    /// </param>
    /// <remarks>
    /// <para>
    /// Typical usage:
    /// <br></br>
    /// <code>ConditionList.ReplaceCell(ref LClause, 0, new ConditionCell(...));</code>.
    /// </para>
    /// </remarks>
    public static void ReplaceCell(ref ConditionList CondList, int CellInd, ConditionCell CondCell)
    {
      if ((CondList == null) || (CondList.CellCount == 0))
        throw new Exception("COND.CL.REPL.CELL: " + "You cannot replace a cell in a non-existing or empty list.");
      CondList.SetCellAt(CellInd, CondCell);
    }

    /// <summary>
    /// String representation of condition list.
    /// </summary>
    internal string FormatCells()
    {
      if (IsEmpty) return "empty ConditionList";

      var sbTemp = "";
      // Each cell's text follows its header and a newline. Nothing is added after the cell text,
      // so it runs straight into the next header unless it ends with a newline itself.
      for (var i = 0; i < CellCount; i++) sbTemp = sbTemp + "ConditionList[" + i + "]: \n" + this[i].ToString();
      return sbTemp;
    }

    /// <summary>
    /// String representation of condition list.
    /// </summary>
    public override string ToString()
    {
      return FormatCells();
    }

    /// <summary>
    /// String representation of an array of condition lists.
    /// </summary>
    /// <param name="CondMatrix">An array of condition lists of the same length.</param>
    /// <returns>String representation of an array of condition lists with the parameter values.</returns>
    public static string ConditionMatrixToStr(ConditionList[] CondMatrix)
    {
      // Null and zero-length arrays both print "Matrix: empty".
      if ((CondMatrix == null) || (CondMatrix.Length == 0)) return "Matrix: empty";

      var sbTemp = "";
      for (var i = 0; i < CondMatrix.Length; i++)
        sbTemp = sbTemp + "Matrix Row[" + i + "]:\n" + CondMatrix[i].ToString();
      return sbTemp;
    }

    /// <summary>Creates an array of condition lists.</summary>
    /// <param name="cellFields"> The parameter labels (TextVector) that apply to all Condition&nbsp;Lists.</param>
    /// <param name="cellValues">
    /// A matrix of text parameter values.
    /// </param>
    /// <param name="md">
    /// Meta data table for the table type for which the condition list is to apply.
    /// </param>
    /// <param name="defaultCondLogic">
    /// The default logic to apply for elements within one condition list.
    /// </param>
    /// <returns>
    /// An array (length:<b> number of rows</b>) of NEW Condition&nbsp;Lists (width:<b> number of columns</b>;
    /// cells with <c>ConditionType.Attribute</c> and <c>ConditionRange = AttributeRange.Exact</c>).
    /// </returns>
    internal static ConditionList[] BuildConditionMatrix(TextVector cellFields, TextMatrix cellValues, MetaData md,
                                                         ConditionLogic defaultCondLogic = ConditionLogic.Intersect)
    {
      try
      {
        // When both fields and values are null or empty, the result is a zero-length array rather
        // than an exception.
        if ((cellFields == null) || (cellFields.IsEmpty))
          if ((cellValues == null) || cellValues.IsEmpty) return new ConditionList[0];

        // Each matrix column pairs with the field at the same position, so the field count must
        // equal the column count. For example, 3 fields with a 4-row, 3-column matrix give 4
        // condition lists, one per row.
        if (cellFields.nLength != cellValues.nCols)
          throw new Exception("Parameter count and condition list array width have to be identical.");
        if ((md == null) || (md.IsEmpty)) throw new Exception("For the given condition list no metadata table existing.");
        if (!Vector<string>.IfV2containsV1(cellFields, md.AllFields))
          throw new Exception(
            "All parameters of the given condition list have to appear as field names in the MetaData table.");

        // The result keeps the row order of cellValues, and every list is built from the same
        // field vector and default logic.
        var condMatrix = new ConditionList[cellValues.nRows];
        for (var row = 0; row < cellValues.nRows; row++)
        {
          var rowValues = TextMatrix.ToVector(cellValues, MatrixAlignment.nHorizontal, row);
          condMatrix[row] = new ConditionList(cellFields, rowValues, md, defaultCondLogic);
        }

        return condMatrix;
      }
      catch (Exception ex)
      {
        // Every failure, including the checks above, is rethrown as a plain Exception carrying
        // only this prefix and the message.
        throw new Exception("CondMatrix.cols=ParamVector; CondMatrix.rows=CondVector.Length:" + ex.Message);
      }
    }

    /// <summary>Creates an array of condition lists.</summary>
    /// <param name="CellFields"> The parameter labels (TextVector) that apply to all Condition&nbsp;Lists.</param>
    /// <param name="CellValues">
    /// A matrix of text parameter values.
    /// </param>
    /// <param name="md">
    /// Meta data table for the table type for which the condition list is to apply.
    /// </param>
    /// <param name="DefaultCondLogic">
    /// The default logic to apply for elements within one condition list.
    /// </param>
    /// <returns>
    /// An array (length:<b> number of rows</b>) of NEW Condition&nbsp;Lists (width:<b> number of columns</b>;
    /// cells with <c>ConditionType.Attribute</c> and <c>ConditionRange = AttributeRange.Exact</c>).
    /// </returns>
    public static ConditionList[] CreateConditionMatrix(TextVector CellFields, TextMatrix CellValues, MetaData md,
                                                        ConditionLogic DefaultCondLogic = ConditionLogic.Intersect)
    {
      return BuildConditionMatrix(CellFields, CellValues, md, DefaultCondLogic);
    }

    /// <summary>
    /// Creates an array of condition lists from a condition table.
    /// </summary>
    /// <param name="conditionTbl">The condition table with text attribute fields named cond_&lt;parameter&gt;.</param>
    /// <param name="defaultCondLogic">
    /// The default logic to apply for elements within one condition list.
    /// </param>
    /// <returns>An array of condition lists of the same length.</returns>
    /// <remarks>
    /// An assumption of this function is that the data table has exactly the structure of the
    /// condition table. Deviations from this specific structure lead to errors.
    /// </remarks>
    internal static ConditionList[] BuildConditionListsFromTable(MatrixTable conditionTbl,
                                                                 ConditionLogic defaultCondLogic = ConditionLogic.Intersect)
    {
      try
      {
        if ((conditionTbl == null) || conditionTbl.IsEmpty) throw new Exception("Following data table is empty or non-existing.");
        if (conditionTbl.TextAttributeFields.nLength == 0)
          throw new Exception("Condition tables need to contain text attributes in order to be usable.");
        // Only text attribute fields are allowed. Any numeric attribute or key figure field
        // rejects the table, even if its name fits the cond_ pattern.
        if ((conditionTbl.NumAttributeFields.nLength > 0) || (conditionTbl.KeyFigureFields.nLength > 0))
          throw new Exception("Condition tables may contain only attribute fields.");

        // Field names must be "cond_" in any case, followed only by letters or digits. So
        // "COND_Region" becomes the parameter "Region", while "cond_sys_name" or a bare "region"
        // is rejected and fails the whole table.
        var condFieldPattern = @"(?i)^cond_[a-z\d]+$";
        var textFields = conditionTbl.TextAttributeFields;
        var paramFields = new TextVector(textFields.nLength);

        for (var i = 0; i < textFields.nLength; i++)
          if (Regex.IsMatch(textFields[i], condFieldPattern))
            paramFields[i] = Regex.Replace(textFields[i], @"(?i)^cond_", "");
          else
            throw new Exception("To the metadata table unknown parameter '" + textFields[i] + "'. ");

        // The stripped parameter names are checked against the condition table's own metadata.
        // BuildConditionMatrix repeats this check against the same metadata.
        if (!Vector<string>.IfV2containsV1(paramFields, conditionTbl.metaData.AllFields))
          throw new Exception(
            "The condition table assumes parameters that are described in the meta data table of the condition table.");

        var textValues = conditionTbl.TextAttribValues;
        return BuildConditionMatrix(paramFields, textValues, conditionTbl.metaData, defaultCondLogic);
      }
      catch (Exception ex)
      {
        // Prefixes stack up: a failure inside BuildConditionMatrix reaches the caller as
        // "Condition matrix could not be created: CondMatrix.cols=...: <cause>". Only the message
        // travels; the original exception is not attached as an inner exception.
        throw new Exception("Condition matrix could not be created: " + ex.Message);
      }
    }

    /// <summary>
    /// Creates an array of condition lists from a condition table.
    /// </summary>
    /// <param name="ConditionTbl">The condition table with text attribute fields named cond_&lt;parameter&gt;.</param>
    /// <param name="DefaultCondLogic">
    /// The default logic to apply for elements within one condition list.
    /// </param>
    /// <returns>An array of condition lists of the same length.</returns>
    /// <remarks>
    /// An assumption of this function is that the data table has exactly the structure of the
    /// condition table. Deviations from this specific structure lead to errors.
    /// </remarks>
    public static ConditionList[] CreateConditionListArray(MatrixTable ConditionTbl,
                                                           ConditionLogic DefaultCondLogic = ConditionLogic.Intersect)
    {
      return BuildConditionListsFromTable(ConditionTbl, DefaultCondLogic);
    }

    /// <summary>
    /// Vector of the indices of the rows that are matched by the given condition list.
    /// </summary>
    /// <param name="condList">The condition list against which to match observations.</param>
    /// <param name="tbl">The table of which to get all matching rows.</param>
    /// <param name="matchFullList">
    /// Indicator, whether the full Condition&nbsp;List including period information is to be matched (<b>true</b>, default)
    /// or only the attribute part of the condition list is matched (<b>false</b>).
    /// </param>
    /// <param name="matchDefinedOnly">
    /// Indicator passed on to the matching of each condition cell (<b>false</b>, default).
    /// </param>
    /// <returns>A vector with the indices of the matching rows; all rows if the condition list is empty.</returns>
    internal static NumVector ComputeMatchingRows(ConditionList condList, MatrixTable tbl, bool matchFullList = true,
                                                  bool matchDefinedOnly = false)
    {
      try
      {
        // A null or empty table yields an empty vector even when the condition list is also empty.
        // Only a non-empty table with an empty list returns every row index.
        if ((tbl == null) || tbl.IsEmpty) return new NumVector();

        // Vector with the indices of all rows.
        var nvectObsMatched = NumVector.CreateSequenceVector(0, 1, tbl.RowCount);

        // if there are no conditions in the ConditionList, all Observation should be included.
        if ((condList == null) || condList.IsEmpty) return nvectObsMatched;

        // Vector of the rows matched by the current cell.
        NumVector nvIsMatched;

        // Vector wherin all Observation are matched at the first loop and are further on
        // extended or slimmed by each cell.
        var nvectTempMatched = NumVector.CreateSequenceVector(0, 1, tbl.RowCount);

        // Cells are applied in list order and each result feeds the next, so reordering cells
        // changes the outcome. Example with five rows {0,1,2,3,4}: an Intersect cell matching
        // {1,3} leaves {1,3}, an Exclude cell matching {3} then leaves {1}, and an Include cell
        // matching {4} gives {1,4}. With the Include cell first, the result would be {1} instead.
        foreach (var cell in condList.cells)
        {
          // Call the cell-method for matching an observation.
          nvIsMatched = ConditionCell.SelectRowIndices(cell, tbl, matchFullList, matchDefinedOnly);

          // A CondLogic value outside these three cases leaves the working set unchanged for that
          // cell.
          switch (cell.CondLogic)
          {
            // The working set starts with every row, so an Include cell that comes before any
            // Intersect or Exclude cell adds nothing.
            case ConditionLogic.Include:
              // For Logic include: The rows matched by the cell are added to the current matched vector.
              nvectTempMatched = NumVector.Union(nvectTempMatched, nvIsMatched);
              break;
            case ConditionLogic.Intersect:
              // For Logic intersect: The visible observation have to be matched both on
              // the current matched vector as well as on the actual cell condition.
              nvectTempMatched = NumVector.Intersection(nvectTempMatched, nvIsMatched);
              break;
            case ConditionLogic.Exclude:
              // For Logic exclude: The visible observation have to be matched on the current matched vector
              // but not on the condition cell.
              nvectTempMatched = NumVector.SetDifference(nvectTempMatched, nvIsMatched);
              break;
          }
        }

        return nvectTempMatched;
      }
      catch (Exception ex)
      {
        throw new Exception("Couldn't create observation vector: " + ex.Message);
      }
    }
  }

  // ************************************************
  // class PersistentTableArray
  // ************************************************

  /// <summary>
  /// Storage-Access table with database instances for unique key fields and attribute fields.
  /// </summary>
  /// <remarks>
  /// Persistent data tables comprise <b>key fields</b> with <b>unique</b> values and <b>data fields</b>
  /// containing further information for the individual <i>instances</i>.
  /// </remarks>
  public class PersistentTableArray
  {
    private DataStore store;
    private string tableName;
    private string network;
    private string node;

    // constructors ...............................................

    /// <summary>
    /// Constructor of <b>PersistentTableArray</b> class.
    /// </summary>
    /// <param name="TableName">Meta-Data table name.</param>
    /// <param name="dstore">A database container that makes shared open/close methods available.</param>
    /// <remarks>
    /// A table object of the <b>PersistentTableArray</b> <em>class</em> is created as an <em>instance</em>
    /// comprising <b>key fields</b> with <b>unique</b> values and <b>data fields</b> containing further information for
    /// the individual <i>instances</i>.
    /// </remarks>
    public PersistentTableArray(string TableName, DataStore dstore)
    {
      if ((TableName == null) || (TableName == ""))
        throw new Exception("COND.PT.CTOR: " + "You must provide a valid table name.");

      // The name is lowercased before validation and storage, so "Flux" and "FLUX" refer to the
      // same table, and TableName always returns the lowercase form.
      TableName = TableName.ToLower();

      // Is the table name a valid table type?
      if (!DataStore.IsValidTableName(TableName))
        throw new Exception("COND.PT.CTOR: " + "Table type " + TableName + " is not supported: there is no such type.");

      try
      {
        tableName = TableName;
        store = dstore;
      }
      catch (Exception e)
      {
        throw new Exception("COND.PT.CTOR: " + e.Message);
      }
    }

    /// <summary>Meta-Data table name.</summary>
    public string TableName => tableName;

    /// <summary>Storage-object protocol and location.</summary>
    public DataStore dataStore
    {
      get => store;
      set
      {
        // A null store is rejected, and the previous store stays in place.
        if (value == null) throw new Exception("COND.PT.DS: " + "You cannot specify a non-existing access object.");
        store = value;
      }
    }

    /// <summary>Server node name.</summary>
    /// <remarks>
    /// A network contains server nodes to access data.
    /// </remarks>
    public string Node
    {
      get => node;
      set
      {
        // An invalid name throws and leaves the previous node in place. Until it is set, node is
        // null and is passed to the store as null.
        if (DataStore.IsValidSimpleText(value)) node = value;
        else throw new Exception("COND.PT.SERVER: " + "Server node name " + "invalid .");
      }
    }

    /// <summary>Network for accessing the database table.</summary>
    /// <remarks>A network contains a set of server nodes to access data.</remarks>
    public string Network
    {
      get => network;
      set
      {
        // An invalid name throws and leaves the previous network in place. Until it is set,
        // network is null and is passed to the store as null.
        if (DataStore.IsValidSimpleText(value)) network = value;
        else throw new Exception("COND.PT.NET: " + "Invalid name for network .");
      }
    }

    /// <summary>Index operator for a table.</summary>
    /// <remarks>
    /// <para>
    /// Reads or writes the table instance identified by the given instance keys.
    /// </para>
    /// </remarks>
    public MatrixTable this[TableRow InstanceKeys]
    {
      get { return ReadTableInstance(InstanceKeys); }
      // Writing through the indexer stores the table with no attributes and no descriptions. Call
      // WriteTableInstance directly to supply them.
      set { WriteTableInstance(value, InstanceKeys, null, null, null); }
    }

    /// <summary>
    /// Attempts to open a connection to the database server.
    /// </summary>
    /// <param name="connectionString">
    /// Connection string specific to the database server in use.
    /// </param>
    [Obsolete]
    private void OpenConnection(string connectionString)
    {
      try
      {
        store.OpenConnection(connectionString);
      }
      catch (Exception e)
      {
        throw new Exception("COND.PT.OPEN: " + e.Message);
      }
    }

    /// <summary>
    /// Closes an open connection to the database server.
    /// </summary>
    [Obsolete]
    private void CloseConnection()
    {
      store.CloseConnection();
    }

    /// <summary>
    /// Reading of individual data tables (rows) from database.
    /// </summary>
    /// <param name="InstanceKeys">Key fields of matrix table.</param>
    /// <returns>A <b>MatrixTable</b> with database table instances.</returns>
    public MatrixTable ReadTableInstance(TableRow InstanceKeys)
    {
      try
      {
        var instanceTbl = store.ReadTableInstance(tableName, InstanceKeys, network, node);
        return instanceTbl;
      }
      catch (Exception e)
      {
        var sbTemp = "";
        // Details the store attaches under "Error" would be lost with the rewrap,
        // so they are appended directly after the message, with no separator.
        if (e.Data.Contains("Error"))
          sbTemp = e.Data["Error"].ToString();
        throw new Exception("COND.PT.READ: " + e.Message + sbTemp);
      }
    }

    /// <summary>
    /// Write a row with primary keys and optional attributes to the persistent matrix table.
    /// </summary>
    /// <param name="tbl">
    /// Table, which is to be written into the database.
    /// </param>
    /// <param name="InstanceKeys">
    /// Table key fields of the table <b>instance</b> that are to be written.
    /// </param>
    /// <param name="InstanceAttributes">
    /// Attribute values of the data instance to be written.
    /// </param>
    /// <param name="ShortDescription">
    /// Optional: short description of the table instance.
    /// </param>
    /// <param name="LongDescription">Optional: long description of the table instance.</param>
    public void WriteTableInstance(MatrixTable tbl, TableRow InstanceKeys, TableRow InstanceAttributes = null,
                                   string ShortDescription = null, string LongDescription = null)
    {
      try
      {
        // Only DataStoreException is wrapped with the COND.PT.WRITE prefix; any other exception
        // from the store reaches the caller unchanged.
        store.WriteTableInstance(tbl, tableName, InstanceKeys, InstanceAttributes, network, node,
                                 ShortDescription, LongDescription);
      }
      catch (DataStoreException e)
      {
        var sbTemp = "";
        if (e.Data.Contains("Error"))
          sbTemp = e.Data["Error"].ToString();
        throw new Exception("COND.PT.WRITE: " + e.Message + sbTemp);
      }
    }

    /// <summary>
    /// Retrieves the matching table instances keys on the basis of a condition table.
    /// </summary>
    /// <param name="ConditionTbl">Condition table with the attributes to match.</param>
    /// <param name="InstanceKeyFields">The keys for the table instances that are retrieved.</param>
    /// <param name="JokerMatchesAllvalues">
    /// Indicates whether the JOKER values match all values (<b>true</b>, default) or not (<b>false</b>).
    /// </param>
    /// <param name="TextJoker">Text joker value (default = "ALL").</param>
    /// <param name="NumJoker">Number joker value (default = 0).</param>
    /// <param name="ExcludeMatchedRows">
    /// <b>False</b> (default) ... the matching rows are returned;
    /// <b>True</b> ... the rows that do not match are returned.
    /// </param>
    /// <returns>A table with the matching table instances.</returns>
    public MatrixTable GetMatchingTableInstancesA(MatrixTable ConditionTbl, TableFields InstanceKeyFields,
                                                  bool JokerMatchesAllvalues = true, string TextJoker = "ALL",
                                                  int NumJoker = 0, bool ExcludeMatchedRows = false)
    {
      try
      {
        // This property returns the same field the other methods use, so a store replaced through
        // the setter affects every call.
        var matchingTbl = dataStore.ReadMatchingTableInstancesA(tableName, ConditionTbl, InstanceKeyFields,
                                                                network, node, JokerMatchesAllvalues, TextJoker,
                                                                NumJoker, ExcludeMatchedRows);
        return matchingTbl;
      }
      catch (Exception e)
      {
        var sbTemp = "";
        if (e.Data.Contains("Error"))
          sbTemp = e.Data["Error"].ToString();
        throw new Exception("COND.PT.B_READ: " + e.Message + sbTemp);
      }
    }

    /// <summary>
    /// Retrieves the matching table instances keys on the basis of a condition cell table.
    /// </summary>
    /// <param name="ConditionCellTbl">The condition cell table to apply.</param>
    /// <param name="InstanceKeyFields">The keys for the table instances that are retrieved.</param>
    /// <param name="IgnoreHierarchy">
    /// Argument to be set if the meta data table does NOT contain information
    /// about the tree structure of child tables for the values that are selected.
    /// </param>
    /// <param name="ErrorIfConditionNotRelevant">
    /// Argument to be set if an error is desired when the condition contains fields not relevant
    /// to the table of interest.
    /// </param>
    /// <returns>Rows in the database matching the conditions given.</returns>
    public MatrixTable GetMatchingTableInstancesB(MatrixTable ConditionCellTbl, TableFields InstanceKeyFields,
                                                  bool IgnoreHierarchy = true, bool ErrorIfConditionNotRelevant = false)
    {
      try
      {
        var matchingTbl = dataStore.ReadMatchingTableInstancesB(tableName, ConditionCellTbl, InstanceKeyFields, network,
                                                                node, IgnoreHierarchy, ErrorIfConditionNotRelevant);
        return matchingTbl;
      }
      catch (Exception e)
      {
        var sbTemp = "";
        if (e.Data.Contains("Error"))
          sbTemp = e.Data["Error"].ToString();
        throw new Exception("COND.PT.C_READ: " + e.Message + sbTemp);
      }
    }

    /// <summary>
    /// Lock table instance such that it becomes protected from overwriting and deleting.
    /// </summary>
    /// <param name="instanceKeys">
    /// Primary key fields of the table/row that are to be locked.
    /// </param>
    /// <returns>
    /// The number of rows (one) that were locked.
    /// </returns>
    internal int LockInstance(TableRow instanceKeys)
    {
      try
      {
        // The count comes from the store as reported; the documentation expects one.
        return store.LockTableInstance(tableName, instanceKeys, network, node);
      }
      catch (Exception e)
      {
        throw new Exception("COND.PT.LOCK: " + e.Message);
      }
    }

    /// <summary>
    /// Unlocks a given table instance.
    /// </summary>
    /// <param name="instanceKeys">
    /// Primary key fields of the table/row that are to be unlocked.
    /// </param>
    /// <returns>
    /// The number of rows (one, at best) that were unlocked.
    /// </returns>
    internal int UnlockInstance(TableRow instanceKeys)
    {
      try
      {
        // The count comes from the store as reported. A value below one means no row was unlocked.
        return store.UnlockTableInstance(tableName, instanceKeys, network, node);
      }
      catch (Exception e)
      {
        throw new Exception("COND.PT.UNLOCK: " + e.Message);
      }
    }
  }
}
