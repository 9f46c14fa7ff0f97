/*
 * Stores tabular data in a relational database reached through a DbProviderFactory chosen by
 * provider name, and keeps many keyed "instances" of a logical table inside one physical table.
 * Rows written by WriteTableInstance carry three system columns (TableInstanceIdentifier,
 * structureName, nodeName). A header table, masttbltableinstanceslist, holds one row per instance
 * with its table name, lock flag, creation timestamp and descriptions. The identifier is a
 * canonical "field = value and ..." string that FormatRowAsKeyValues builds from the key row with
 * its fields sorted, and ParseRowFromString turns back into a TableRow. WriteTableInstance and
 * DeleteTableInstance check the header first, then run header and data statements in one
 * DbTransaction on the single shared connection, so OpenConnection must run before any method that
 * executes SQL.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;

namespace SyleNor
	{
	/// <summary>
	/// Provides methods for storing, using and testing of the two types of data
	/// storable in a Dalsato database: DataTable and MatrixTable objects.
	/// </summary>
	public class DataStore
		{
		/// <summary>
		/// Initializes a new instance of the DataStore class.
		/// </summary>
		/// <param name="Provider">
		/// (name of DBMS). Quaternary parameter: Must be member of : ["System.Data.SqlClient",
		/// "System.Data.Odbc", "System.Data.OleDb", "System.Data.OracleClient", "System.Data.SqlServerCe",
		/// "MySql.Data.MySqlClient", "FirebirdSql.Data.FirebirdClient", "IBM.Data.DB2",
		/// "Npgsql", "Oracle.DataAccess.Client" ]. Must show for which provider the necessary
		/// drivers are installed on the PC.
		/// </param>
		public DataStore(string Provider)
			{
			// GetFactory throws when the provider name is not registered, so a DataStore cannot
			// exist without a factory. Every connection, command and data adapter created later
			// comes from this one factory.
			factory = System.Data.Common.DbProviderFactories.GetFactory(Provider);
			provider = Provider;
			}

		/// <summary>
		/// Null until OpenConnection runs. Every command built below is bound to this one
		/// connection, and each transaction is begun on it, so any method that executes SQL fails
		/// until it has been set and opened.
		/// </summary>
		DbConnection connection = null;
		DbProviderFactory factory = null;

		string provider;

		/// <summary>
		/// Name of the header table, with one row per stored instance. IsValidTableName refuses
		/// this name, so WriteTableInstance cannot pick it as the target for instance data.
		/// </summary>
		private static readonly string InstanceTableName = "masttbltableinstanceslist";
		/// <summary>
		/// IsValidTableName refuses this name too, in any letter case.
		/// </summary>
		private static readonly string ReservedTableName = "dual";
		/// <summary>
		/// Column list used only when the header table is created. The VarChar sizes match the
		/// limits checked in WriteTableInstance: 250 for both identifiers, 50 for structure, node
		/// and short description, 250 for long description. lockFlag holds the text 'True' or
		/// 'False'.
		/// </summary>
		private static readonly string InstanceTableColumns =
		  "tableName VarChar(128), TableInstanceIdentifier VarChar(250), TableInstanceDataIdentifier VarChar(250), " +
		  "structureName VarChar(50), sys_originationDateTime DateTime, nodeName VarChar(50), lockFlag VarChar(5), " +
		  "short_description VarChar(50), long_description VarChar(250)";
		/// <summary>
		/// Length limits enforced by WriteTableInstance before any SQL runs. An overlong key
		/// string, attribute string, node, structure or description is rejected with a message
		/// naming the limit, so nothing is written.
		/// </summary>
		private static readonly int MaxInstanceKeyLength = 250;
		private static readonly int MaxNetworkLength = 50;
		private static readonly int MaxNodeLength = 50;
		private static readonly int MaxInstanceAttributeLength = 250;
		private static readonly int MaxShortDescriptionLength = 50;
		private static readonly int MaxLongDescriptionLength = 250;
		/// <summary>
		/// Every column name of the header table. IsValidFieldName refuses these names, so a user
		/// column cannot collide with a system column of either the header table or a data table.
		/// </summary>
		private static readonly TextVector ReservedFieldNames = TextVector.CreateVectorWithElements(new string[]
			{
			"tableName", "TableInstanceIdentifier", "TableInstanceDataIdentifier", "structureName", "nodeName",
			"sys_originationDateTime", "lockFlag", "short_description", "long_description"
			});
		/// <summary>
		/// Leading column definitions that BuildCreateTableCommandFromFields inserts right after
		/// "Create Table name(". The trailing comma is needed because the first user column follows
		/// directly.
		/// </summary>
		private static readonly string DataTableSystemColumns =
		  "TableInstanceIdentifier VarChar(250), structureName VarChar(50), nodeName VarChar(50),";
		// Parts of an instance identifier are joined by " and "; a value may hold " and " too, but never " = ".
		private static readonly string InstanceKeySeparator = " and (?=[a-z][a-z0-9_]* = )";
		/// <summary>
		/// The three system columns that every data table created by
		/// BuildCreateTableCommandFromFields carries. Callers subtract them from the database
		/// column list so that comparisons and reads see only the user columns.
		/// </summary>
		private static readonly TextVector nonDataTableFields = TextVector.CreateVectorWithElements(new string[]
			{
			"TableInstanceIdentifier", "structureName", "nodeName"
			});

		/// <summary>
		/// Specifies the DBMS to which the DataStore is connected.
		/// </summary>
		public string Provider
			{
			get
				{
				return provider;
				}
			}

		#region database functions

		/// <summary>
		/// Opens a connection with a database.
		/// </summary>
		/// <param name="connectionString">
		/// Must be a string that is syntactically correct for the DBMS specified in Provider.
		/// </param>
		public void OpenConnection(string connectionString)
			{
			// A new connection object is created on each call and opened at once, so a malformed
			// connection string or an unreachable server throws here rather than on the first
			// command.
			connection = factory.CreateConnection();
			connection.ConnectionString = connectionString;
			connection.Open();
			}

		/// <summary>
		/// Closes the connection to the database.
		/// </summary>
		public void CloseConnection()
			{
			// Throws when OpenConnection was never called, because the field is still null.
			connection.Close();
			}

		/// <summary>
		/// Indicates the state of the connection with the database.
		/// </summary>
		public string ConnectionState
			{
			get
				{
				// Returns the name of the ConnectionState flag, for example "Open" or "Closed". It
				// throws while no connection object exists.
				return
			 connection.State.ToString();
				}
			}


		/// <summary>
		/// Indicates whether the connection with the database is open.
		/// </summary>
		public bool IfConnectionOpen
			{
			get
				{
				// Compares the enum names as text. "Fetching" also counts as open, because that
				// state occurs only while a reader is pulling rows over an open connection.
				if (ConnectionState == "Open" || ConnectionState == "Fetching")
					{
					return true;
					}
				return false;
				}
			}


		/// <summary>
		/// Checks whether a database of name DBName exists.
		/// Throws an exception for a wide variety of reasons.
		/// </summary>
		/// <param name="DBName"></param>
		/// <returns></returns>
		public bool CheckIfDatabaseExists(string DBName)
			{
			string sqlQuery;

			// The query relies on the sys.databases catalog view. The name is escaped with
			// EscapeSqlText and placed inside a quoted literal, so a quote in DBName cannot end
			// the literal.
			sqlQuery = "select count(*) From sys.databases where name = '" + EscapeSqlText(DBName) +
			  "'";

			bool databaseExists;
			DbCommand Cmd = factory.CreateCommand();

			Cmd.Connection = connection;
			Cmd.CommandText = sqlQuery;
			object result = Cmd.ExecuteScalar();

			// The count comes back as a provider-specific numeric object, so it is compared as
			// text. Only "1" gives true; "0", or any other count, gives false.
			databaseExists = result.ToString() == "1";
			return
		 databaseExists;

			}

		/// <summary>
		/// Checks whether a database table with the given TableName exists.
		/// With success: Invocations using the same value for TableName will also succeed.
		/// With failure: Invocations using inexistent TableNames will also fail.
		/// </summary>
		/// <param name="TableName"></param>
		/// <returns></returns>
		public bool CheckIfTableExists(string TableName)
			{
			// Null or empty input throws, while a name that is merely invalid returns false
			// further down.
			if (TableName == null || TableName == "")
				{
				throw new Exception("TableName is empty.");
				}

			// Lower-cased so the probe uses the same case in which tables are created.
			// IsValidTableIdentifier then limits the name to letters, digits and underscores
			// before it is placed into SQL.
			TableName = TableName.ToLower();

			// An invalid name such as "my-table" or "1abc" returns false rather than throwing, so
			// callers treat it like a missing table.
			if (!IsValidTableIdentifier(TableName))
				{
				return false;
				}

			try
				{

				DbCommand command = factory.CreateCommand();
				command.Connection = connection;
				// Existence is tested by running a count on the table itself. Any error, including
				// a missing table, lands in the catch and returns false, so a failure for another
				// reason also reads as "does not exist".
				command.CommandText = "select count(*) from " + TableName;
				object result = command.ExecuteScalar();

				// count(*) is never negative, so once the result parses the method returns true
				// whether the table holds 0 rows or many.
				if (System.Convert.ToInt32(result.ToString()) >= 0)
					{
					return true;
					}
				return false;
				}
			catch
				{
				return false;
				}
			}



		/// <summary>
		/// Checks whether a string is a syntactically valid name for a Database Table.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		internal static bool IsValidTableName(string name)
			{
			// Null and empty are rejected first, so the ToLower call below cannot fail.
			if (name == null || name == "")
				{
				return false;
				}
			// Lower-cased before the reserved-name comparison, so "MastTblTableInstancesList" and
			// "DUAL" are refused as well.
			name = name.ToLower();

			if (name == InstanceTableName || name == ReservedTableName)
				{
				return false;
				}

			// A lower-case letter followed by letters, digits or underscores, anchored with \A and
			// \z. Unlike $, \z does not let a trailing newline pass. Example: "sales_q1" passes,
			// while "1sales" and "sales-eu" fail.
			string regexPattern = "\\A[a-z][a-z0-9_]*\\z";

			return
		 System.Text.RegularExpressions.Regex.IsMatch(name, regexPattern);
			}


		/// <summary>
		/// Checks whether a string is a syntactically valid name for a Table Field.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		internal static bool IsValidFieldName(string name)
			{
			if (name == null || name == "")
				{
				return false;
				}

			// The reserved-name check runs before lower-casing and is asked to ignore case, so
			// "NodeName" is refused just as "nodename" is.
			if (TextVector.IfValueFoundInSet(name, ReservedFieldNames, "ignore-case"))
				{
				return false;
				}

			// After lower-casing, mixed-case names such as "Price" pass the lower-case pattern.
			// The caller decides whether the original or the lower-cased form goes into SQL.
			name = name.ToLower();

			string regexPattern = "\\A[a-z][a-z0-9_]*\\z";

			return
		 System.Text.RegularExpressions.Regex.IsMatch(name, regexPattern);
			}


		/// <summary>
		/// Checks whether a string is a syntactically valid name for a Database.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		internal static bool IsValidSimpleText(string name)
			{
			// Nothing is lower-cased here, so "Sales" fails and only names that are already
			// lower-case pass.
			if (name == null || name == "")
				{
				return false;
				}

			string regexPattern = "\\A[a-z][a-z0-9_]*\\z";

			return
		 System.Text.RegularExpressions.Regex.IsMatch(name, regexPattern);
			}



		/// <summary>
		/// Checks whether a string is a syntactically valid value for a node, a structure or an instance field.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		internal static bool IsValidNodeValue(string value)
			{
			// Null and empty values are rejected, so every key value, structure name and node name
			// has at least one character.
			if (value == null || value == "")
				{
				return false;
				}

			// The value must start with a letter, followed by letters, digits, underscores,
			// whitespace or hyphens. "North-East 2" passes, while "2nd", "a=b" and "it's" fail.
			// Because of this rule an identifier string can never contain a quote or an equals
			// sign, which is what lets InstanceKeySeparator split it again.
			string regexPattern = "\\A[a-zA-Z][a-zA-Z0-9_\\s-]*\\z";

			return
		 System.Text.RegularExpressions.Regex.IsMatch(value, regexPattern);
			}


		/// <summary>
		/// Checks whether the database has a table for the management of table instances; if the answer is no, creates that table.
		/// </summary>
		internal void EnsureInstanceTableExists()
			{

			// Does nothing once the header table exists, so repeated calls are harmless.
			// CheckIfTableExists decides this by running a count that succeeds only when the table
			// exists.
			if (!CheckIfTableExists(InstanceTableName))
				{
				string sqlStr = "Create table " + InstanceTableName + " (" + InstanceTableColumns + ")";

				DbCommand Cmd = factory.CreateCommand();
				try
					{
					Cmd.Connection = connection;
					Cmd.CommandText = sqlStr;
					int rows = Cmd.ExecuteNonQuery();
					// ExecuteNonQuery returns -1 for statements other than insert, update and
					// delete, so the printed number is not a row count.
					System.Console.WriteLine("Table: " + InstanceTableName + " created. " + rows);
					}
				catch (Exception e)
					{
					// Any failure is rethrown as a DataStoreException, with the message stored
					// under Data["Error"]. The original exception is not attached as an inner
					// exception.
					throw new DataStoreException {Data = {{"Error", "An exception has been thrown in " + e.Message}}};
					}
				finally
					{
					if (Cmd != null)
						Cmd.Dispose();
					}

				}
			}

		/// <summary>
		/// Creates a command (SQL) for creating a table with the specified name and specified field names in the created table.
		/// </summary>
		/// <param name="Table"></param>
		/// <param name="TableName"></param>
		/// <returns></returns>
		internal DbCommand BuildCreateTableCommand(MatrixTable Table, string TableName)
			{
			TextVector colNames;

			List<string> FieldNames;

			// A table with no rows is refused even though only its column names and metadata are
			// used to build the statement.
			if (Table == null || Table.IsEmpty || Table.RowCount == 0)
				{
				throw new Exception("Table is null, empty, or has 0 rows.");
				}
			if (!IsValidTableName(TableName))
				{
				throw new Exception("TableName = " + TableName +
				  " is not a valid name for a Database Table.");

				}


			FieldNames = new List<string>();
			colNames = Table.ColumnNames;

			// The names are copied into a new List because BuildCreateTableSql sorts the list it
			// receives in place. The MatrixTable's own column vector keeps its order.
			for (int i = 0; i < colNames.nLength; i++)
				{
				FieldNames.Add(colNames[i]);

				}

			// The table's metaData is passed on, so each column's SQL type comes from its
			// FieldType.
			return BuildCreateTableCommandFromFields(TableName, FieldNames, Table.metaData);

			}


		/// <summary>
		/// Creates a command for creating a table with the specified name and
		/// specified fieldnames in the created table.
		/// </summary>
		/// <param name="TableName"></param>
		/// <param name="FieldNames"></param>
		/// <param name="md"></param>
		/// <returns></returns>
		internal DbCommand BuildCreateTableCommandFromFields(string TableName, List<string> FieldNames,
		  MetaData md)
			{
			// Adds the three system columns as the leading text, so the created table starts with
			// TableInstanceIdentifier, structureName and nodeName, followed by the user columns
			// sorted by name.
			return BuildCreateTableSql(TableName, FieldNames, md,
			 DataTableSystemColumns);
			}


		/// <summary>
		/// Creates a command for creating a table with the specified name and specified
		/// fieldnames in the created table.
		/// </summary>
		/// <param name="TableName"></param>
		/// <param name="FieldNames"></param>
		/// <param name="md"></param>
		/// <param name="optional_commandString_after_Create_Table"></param>
		/// <returns></returns>
		internal DbCommand BuildCreateTableSql(string TableName, List<string> FieldNames,
		  MetaData md, string optional_commandString_after_Create_Table = null)
			{
			string sqlStr;
			string CurrFieldName;
			FieldType CurrFieldType;
			StringBuilder commandString;
			DbCommand Cmd;

			if (TableName == null || TableName == "")
				{
				throw new Exception("Parameter 'TableName' is empty.");
				}

			if (md == null || md.IsEmpty)
				{
				throw new Exception(
				  "Parameter 'md' is empty or is not properly initialized.");

				}

			if (FieldNames == null || FieldNames.Count == 0)
				{
				throw new Exception("string[] fieldNames is empty.");
				}

			// Lower-cased before validation, so "Sales" becomes "sales" and passes, while the
			// header table name and "dual" are still refused.
			TableName = TableName.ToLower();
			if (!IsValidTableName(TableName))
				{
				throw new Exception("TableName = " + TableName +
				  " is not a valid name for a Dalsato Data Store.");

				}

			// Sorts the caller's list in place, so the columns are created in name order.
			// BuildMatrixInstanceCommand also lists columns sorted, but it names each column in
			// its insert, so the two orders do not have to match.
			FieldNames.Sort();

			TableName = TableName.ToLower();


			commandString = new StringBuilder();
			// SQL ignores the line breaks that AppendLine adds, so the statement may span several
			// lines.
			commandString.AppendLine("Create Table " + TableName + "(");

			// When given, this text is placed before the first user column and must end with a
			// comma, as DataTableSystemColumns does.
			if (optional_commandString_after_Create_Table != null)
				{
				commandString.AppendLine(optional_commandString_after_Create_Table);
				}

			for (int i = 0; i < FieldNames.Count; i++)
				{
				// Each name is lower-cased and validated. A user column that reuses a system name,
				// such as "nodeName", throws here instead of producing a duplicate column in the
				// create statement.
				CurrFieldName = FieldNames[i].ToLower();
				if (!IsValidFieldName(CurrFieldName))
					{
					throw new Exception("CurrFieldName = " + CurrFieldName +
					  " is not a valid name for a Database Table Field.");
					}

				// The SQL type depends on the field's FieldType: DateAttribute becomes Date,
				// IntegerAttribute Int, KeyFigure Float and TextAttribute VarChar(MAX). Undefined
				// throws, so no column is created without a type.
				CurrFieldType = MetaData.GetFieldType(md,
				  CurrFieldName);

				switch (CurrFieldType)
					{
					case FieldType.DateAttribute:
						commandString.Append(CurrFieldName + " Date");
						break;
					case FieldType.IntegerAttribute:
						commandString.Append(CurrFieldName + " Int");
						break;
					case FieldType.KeyFigure:
						commandString.Append(CurrFieldName + " Float");
						break;
					case FieldType.TextAttribute:
						commandString.Append(CurrFieldName + " VarChar(MAX)");
						break;
					case FieldType.Undefined:
						throw new Exception("MetaData for field = " + CurrFieldName +
						  " is not defined.");
					}

				// A comma goes only between columns. For the fields [a, b] the body reads "a Int,"
				// followed by "b Float" on the next line, with no trailing comma before the
				// closing parenthesis.
				if (i != FieldNames.Count - 1)
					{
					commandString.AppendLine(",");
					}
				}

			commandString.AppendLine(")");

			sqlStr = commandString.ToString();

			// The command is only built, not run. The caller executes it and may first attach a
			// transaction, as WriteTableInstance does.
			Cmd = factory.CreateCommand();
			Cmd.Connection = connection;
			Cmd.CommandText = sqlStr;

			return Cmd;
			}

		/// <summary>
		/// Checks whether a DataTable object is suitable for insertion into a database as a table.
		/// </summary>
		/// <param name="dt"></param>
		/// <param name="md"></param>
		/// <param name="Response"></param>
		/// <returns></returns>
		internal bool ValidateTableColumns(System.Data.DataTable dt, MetaData md, out string Response)
			{
			string ColumnName;
			Type ColType;
			FieldType ft;

			if (dt == null || dt.Columns.Count == 0)
				{
				throw new Exception(
				  "DataTable dt is empty or has no column info inside.");

				}

			if (md == null || md.IsEmpty)
				{
				throw new Exception(
				  "md is null or is not properly initialized.");
				}

			// Response stays empty when every column matches. The first mismatch sets Response and
			// returns false, so later columns are not checked.
			Response = "";

			for (int i = 0; i < dt.Columns.Count; i++)
				{
				ColumnName = dt.Columns[i].ColumnName.ToLower();
				ColType = dt.Columns[i].DataType;

				ft = MetaData.GetFieldType(md,
				  ColumnName);

				// Each FieldType requires one CLR type: DateAttribute needs DateTime,
				// IntegerAttribute Int32, KeyFigure Double or Single, and TextAttribute String. A
				// decimal column for a KeyFigure named price fails with "Column price should be of
				// type KeyFigure.".
				switch (ft)
					{
					case FieldType.DateAttribute:
						if (ColType != typeof (DateTime))
							{
							Response = "Column " + ColumnName + " should be of type " + ft +
							  ".";
							return false;
							}
						break;


					case FieldType.IntegerAttribute:
						if (ColType != typeof (int))
							{
							Response = "Column " + ColumnName + " should be of type " + ft +
							  ".";
							return false;
							}
						break;

					case FieldType.KeyFigure:
						if (ColType != typeof (double) && ColType != typeof (Single))
							{
							Response = "Column " + ColumnName + " should be of type " + ft +
							  ".";
							return false;
							}
						break;

					case FieldType.TextAttribute:
						if (ColType != typeof (string))
							{
							Response = "Column " + ColumnName + " should be of type " + ft +
							  ".";
							return false;
							}
						break;

					// A column without metadata ends validation with a message rather than an
					// exception, and WriteTable reports that message as a type mismatch.
					case FieldType.Undefined:
						Response = "Column " + ColumnName + " is not defined in FieldType.";
						return false;


					}
				}

			return true;
			}


		/// <summary>
		/// Creates a DbCommand for adding the rows of tbl to the table specified by TableName
		/// as the table instance identified by InstanceKeys, network and node.
		/// </summary>
		/// <param name="tbl"></param>
		/// <param name="TableName"></param>
		/// <param name="InstanceKeys"></param>
		/// <param name="InstanceAttributes"></param>
		/// <param name="network"></param>
		/// <param name="node"></param>
		/// <returns></returns>
		internal System.Data.Common.DbCommand BuildMatrixInstanceCommand(MatrixTable tbl, string TableName,
		  TableRow InstanceKeys,
		  TableRow InstanceAttributes = null, string network = null, string node = null)
			{
			MetaData tblmd;
			string InstanceKeyValues;

			StringBuilder commandString;
			TextVector ColNamesVect;
			string CellValue;
			int i, j;

			DbCommand Cmd;

			if (tbl == null || tbl.IsEmpty || tbl.RowCount == 0)
				{
				throw new Exception("Table tbl is null, empty, or has 0 rows.");
				}

			if (InstanceKeys == null || InstanceKeys.IsEmpty)
				{
				throw new Exception("InstanceKeys is null or empty.");
				}

			// An instance identifier is built only from attribute fields, so a key row that
			// contains key figures is refused.
			if (!InstanceKeys.KeyFigures.IsEmpty)
				{
				throw new Exception("InstanceKeys may not contain key figures.");
				}

			TableName = TableName.ToLower();

			tblmd = tbl.metaData;
			// This identifier text goes into every data row's TableInstanceIdentifier.
			// BuildInstanceHeaderCommand writes the same text for the same keys, so the equality
			// lookups below match header rows and data rows.
			InstanceKeyValues = FormatRowAsKeyValues(InstanceKeys);

			// FormatRowAsKeyValues throws on key figures or on invalid names and values, so a bad
			// attribute row stops the build before any SQL text is produced.
			if (InstanceAttributes != null)
				{
				FormatRowAsKeyValues(InstanceAttributes);
				}

			commandString = new StringBuilder();
			// All rows go into a single multi-row statement of the form "Insert into t (cols)
			// Values (...), (...)", which runs as one command.
			commandString.Append("Insert into " + TableName + " (");
			commandString.Append("TableInstanceIdentifier,structureName,nodeName,");

			// The names are sorted once, and both the column list and every value tuple follow
			// this same vector, so the values line up with their columns.
			ColNamesVect = TextVector.Sort(tbl.ColumnNames, SortOrder.Ascending);


			for (i = 0; i < ColNamesVect.nLength; i++)
				{
				commandString.Append(ColNamesVect[i]);
				if (i != ColNamesVect.nLength - 1)
					{
					commandString.Append(",");
					}
				}
			commandString.AppendLine(") Values ");


			for (i = 0; i < tbl.RowCount; i++)
				{
				commandString.Append("( ");
				// Each tuple starts with the three system values, in the order named after "Insert
				// into". A null network or node is written as SQL null, which is what the "is
				// null" conditions in lookups, locks and deletes match.
				commandString.Append("'" + InstanceKeyValues + "',");

				if (network != null)
					{
					commandString.Append("'" + network + "'" + ",");
					}
				else
					{
					commandString.Append("null" + ",");
					}

				if (node != null)
					{
					commandString.Append("'" + node + "'" + ",");
					}
				else
					{
					commandString.Append("null" + ",");
					}

				for (j = 0; j < ColNamesVect.nLength; j++)
					{
					// Date cells are stored as numbers in the table. DateFunctions.NumberToDate
					// turns them into a DateTime, which is written as dd-MMM-yyyy text (day,
					// abbreviated month name, four-digit year) for the database to parse.
					if (tblmd.GetFieldType(ColNamesVect[j]) == FieldType.DateAttribute)
						{
						CellValue = DateFunctions.NumberToDate((int) tbl.GetFieldValue(ColNamesVect[j],
						  i)).ToString("dd-MMM-yyyy");

						}

					else
						{
						// Other values use ToString, so numbers are formatted with the current
						// culture's rules, for example its decimal separator.
						CellValue = tbl.GetFieldValue(ColNamesVect[j], i).ToString();
						}

					// Every cell, numeric ones included, is written as a quoted literal with its
					// single quotes doubled, so the text it's becomes 'it''s'.
					commandString.Append("'" + EscapeSqlText(CellValue) + "'");
					if (j != ColNamesVect.nLength - 1)
						{
						commandString.Append(",");
						}
					}

				// Rows are separated by "), " on a line of its own, and the last row closes with
				// ")" alone. Two rows therefore read "( ... ", newline, "), ", newline, "( ... )".
				if (i != tbl.RowCount - 1)
					{
					commandString.AppendLine();
					commandString.AppendLine("), ");
					}
				else
					{
					commandString.AppendLine(")");
					}
				}

			string sqlStr;
			sqlStr = commandString.ToString();

			Cmd = factory.CreateCommand();
			Cmd.Connection = connection;
			Cmd.CommandText = sqlStr;

			return Cmd;
			}


		/// <summary>
		/// Returns a Database Command for insertion of a new row in the table MasttblTableInstancesList
		/// </summary>
		/// <param name="tableName"></param>
		/// <param name="instanceKeys"></param>
		/// <param name="instanceAttributes"></param>
		/// <param name="network"></param>
		/// <param name="node"></param>
		/// <param name="short_description"></param>
		/// <param name="long_description"></param>
		/// <returns></returns>
		internal System.Data.Common.DbCommand BuildInstanceHeaderCommand(string tableName, TableRow instanceKeys, TableRow instanceAttributes = null,
		  string network = null, string node = null, string short_description = null, string long_description = null)
			{
			string InstanceKeyValues;
			string InstanceAttributeValues = null;
			string sqlStr;

			if (instanceKeys == null || instanceKeys.IsEmpty)
				{
				throw new Exception("instanceKeys is null or is not properly initialized.");
				}


			if (!instanceKeys.KeyFigures.IsEmpty)
				{
				throw new Exception("instanceKeys contains one or more KeyFigures.");
				}


			// The table name is stored lower-cased, matching the lower-cased names that the
			// lookups compare against tableName.
			tableName = tableName.ToLower();

			InstanceKeyValues = FormatRowAsKeyValues(instanceKeys);

			if (instanceAttributes != null)
				{
				InstanceAttributeValues = FormatRowAsKeyValues(instanceAttributes);
				}


			StringBuilder commandString = new StringBuilder();

			commandString.Append("Insert into " + InstanceTableName + " (");
			// The order of this column list must match the order in which values are appended
			// below: identifier, attribute string, structure, node, table name, timestamp, lock
			// flag, short description, long description.
			commandString.Append("TableInstanceIdentifier, TableInstanceDataIdentifier, structureName, nodeName, tableName, " +
			  "sys_originationDateTime, lockFlag, short_description, long_description)");
			commandString.AppendLine(" Values (");
			commandString.Append("'" + InstanceKeyValues + "',");

			// Instance attributes are stored in TableInstanceDataIdentifier in the same "field =
			// value and ..." form. FindTableInstanceInfo searches this column with Like.
			if (instanceAttributes != null)
				{
				commandString.Append("'" + InstanceAttributeValues + "',");
				}
			else
				{
				commandString.Append("null,");
				}

			if (network != null)
				{
				commandString.Append("'" + network + "',");
				}
			else
				{
				commandString.Append("null,");
				}

			if (node != null)
				{
				commandString.Append("'" + node + "',");
				}
			else
				{
				commandString.Append("null,");
				}

			commandString.Append("'" + EscapeSqlText(tableName) + "',");
			// The timestamp comes from the database clock at insert time, and every header built
			// here starts unlocked, with the text 'False'.
			commandString.Append("CURRENT_TIMESTAMP, 'False',");


			// Descriptions are optional free text. They are escaped, and a null description is
			// stored as SQL null rather than as an empty string.
			if (short_description != null)
				{
				commandString.Append("'" + EscapeSqlText(short_description) + "',");
				}
			else
				{
				commandString.Append("null,");
				}


			if (long_description != null)
				{
				commandString.Append("'" + EscapeSqlText(long_description) + "'");
				}
			else
				{
				commandString.Append("null");
				}


			commandString.Append(")");

			sqlStr = commandString.ToString();

			DbCommand Cmd = factory.CreateCommand();
			Cmd.Connection = connection;
			Cmd.CommandText = sqlStr;

			return Cmd;
			}

		/// <summary>
		/// Returns the names of the fields of the specified database table.
		/// </summary>
		/// <param name="TableName"></param>
		/// <returns></returns>
		public TextVector GetDBTableFields(string TableName)
			{
			if (TableName == null || TableName == "")
				{
				throw new Exception("TableName is empty.");
				}

			try
				{

				TableName = TableName.ToLower();

				// A missing table throws with a clear message, instead of letting
				// information_schema return no rows for it.
				if (!CheckIfTableExists(TableName))
					{
					throw new Exception("Table " + TableName + " does not exist in the database.");
					}
				string sqlStr;
				// Reads the column names from information_schema.columns for this table name,
				// compared in its lower-cased form. The names come back in whatever order the
				// server returns them.
				sqlStr =
				 "Select column_name from information_schema.columns where table_name = '" +
				   EscapeSqlText(TableName) +
				   "'";

				List<string> fieldNames = new List<string>();

				using (DbCommand command = factory.CreateCommand())
					{


					try
						{
						command.Connection = connection;
						command.CommandText = sqlStr;
						DbDataReader reader = command.ExecuteReader();
						while (reader.Read())
							{
							fieldNames.Add(reader["column_name"].ToString());
							}

						reader.Close();
						}
					catch (Exception ex)
						{
						// Rethrows the exception unchanged, and the outer catch then wraps its
						// message.
						throw;
						}
					}

				// A table whose columns could not be read yields an empty vector, not null.
				if (fieldNames.Count > 0)
					{
					return TextVector.ArrayToVector(fieldNames.ToArray());
					}

				return TextVector.CreateEmptyVector();
				}
			catch (Exception ex)
				{
				// Every failure, including the missing-table case above, surfaces as a plain
				// Exception whose message names GetDBTableFields.
				throw new Exception("An exception occurred when GetDBTableFields was invoked: " +
				  ex.Message);
				}

			}


		/// <summary>
		/// Returns a string of field names and field values that identifies a table instance.
		/// </summary>
		/// <param name="instanceRow"></param>
		/// <returns></returns>
		internal string FormatRowAsKeyValues(TableRow instanceRow)
			{
			TextVector fieldNamesVect;
			StringBuilder commandString;
			string fieldValueString;
			int iord;

			if (instanceRow == null || instanceRow.IsEmpty)
				{
				throw new Exception("Parameter instanceRow has not been initialized or it is null or " +
				  "empty");
				}

			if (!instanceRow.KeyFigures.IsEmpty)
				{
				throw new Exception("instanceRow contains one or more KeyFigures.");
				}
			fieldNamesVect = instanceRow.ColumnNames;

			// Sorting by field name makes the string canonical: the same keys given in any column
			// order produce the same identifier, which is why lookups can compare it with "=".
			// Example: keys year = Y1 and region = North give "region = North and year = Y1".
			fieldNamesVect = TextVector.Sort(fieldNamesVect, SortOrder.Ascending);

			commandString = new StringBuilder();

			for (iord = 0; iord < fieldNamesVect.nLength; iord++)
				{
				// Each value is turned into text with ToString before it is checked and joined.
				fieldValueString = TableRow.GetFieldValue(instanceRow, fieldNamesVect[iord]).ToString();

				// Field names must pass IsValidFieldName, so system names are refused. The name is
				// written as given, not lower-cased.
				if (!IsValidFieldName(fieldNamesVect[iord]))
					{
					throw new Exception("Field name is not a valid name for a Table Field.");

					}

				// Every value must pass IsValidNodeValue, so it starts with a letter and contains
				// no quote or equals sign. A numeric key value such as 42 therefore throws here.
				if (!IsValidNodeValue(fieldValueString))
					{
					throw new Exception("Field value is not a valid value for a Database Table Field.");
					}

				// Name and value are joined by " = " and the pairs by " and ". Because a value
				// never contains " = ", InstanceKeySeparator can split the string again even when
				// a value contains " and ".
				commandString.Append(fieldNamesVect[iord] + " = " + fieldValueString);

				if (iord != fieldNamesVect.nLength - 1)
					{
					commandString.Append(" and ");
					}

				}

			return commandString.ToString();
			}


		/// <summary>
		/// Returns a table row made up of database FieldNames and FieldValues in a specified MetaData.
		/// </summary>
		/// <param name="InstanceKeyFieldValues"></param>
		/// <param name="md"></param>
		/// <returns></returns>
		internal TableRow ParseRowFromString(string InstanceKeyFieldValues, MetaData md)
			{
			List<string> ColumnNames;
			List<string> ColumnValues;
			string[] KeyParts;
			int i;
			TextVector ColumnNamesVect;
			TableFields ColumnNamesTableFlds;
			TableRow tableRow;


			if (InstanceKeyFieldValues == null || InstanceKeyFieldValues == "")
				{
				throw new Exception("Empty value passed for Instance Description");
				}

			if (md == null || md.IsEmpty)
				{
				throw new Exception("md is empty or it is not properly initialized.");
				}

			// Accepts only the shape that FormatRowAsKeyValues produces from lower-case field
			// names: single spaces around "=" and "and", and values that start with a letter.
			// "Region = North" fails because of the upper-case name.
			string regexPattern = "\\A[a-z][a-z0-9_]* = [a-zA-Z][a-zA-Z0-9_\\s-]*( and [a-z][a-z0-9_]* = [a-zA-Z][a-zA-Z0-9_\\s-]*)*\\z";
			if (!System.Text.RegularExpressions.Regex.IsMatch(InstanceKeyFieldValues, regexPattern))
				{
				throw new Exception("Instance identifier string is invalid.");
				}


			ColumnNames = new List<string>();
			ColumnValues = new List<string>();

			// Splits only where " and " is followed by a name and " = ". So "dish = Salt and
			// Pepper and size = L" gives ["dish = Salt and Pepper", "size = L"].
			KeyParts = System.Text.RegularExpressions.Regex.Split(InstanceKeyFieldValues,
			  InstanceKeySeparator);

			for (i = 0; i < KeyParts.Length; i++)
				{
				string CurrStr = KeyParts[i];

				// Each part holds exactly one " = ", because values cannot contain "=", so index 0
				// is the name and index 1 the value.
				string[] NameAndValue = System.Text.RegularExpressions.Regex.Split(CurrStr, " = ");
				string ColName = NameAndValue[0];
				string ColValue = NameAndValue[1];
				ColumnNames.Add(ColName);
				ColumnValues.Add(ColValue);
				}

			ColumnNamesVect = TextVector.ArrayToVector(ColumnNames.ToArray());

			// The row's fields are built from md for the parsed names, in the order they appear in
			// the string, which is sorted.
			ColumnNamesTableFlds = TableFields.CreateTableFields(ColumnNamesVect, md);

			tableRow = TableRow.CreateDefaultTableRow(ColumnNamesTableFlds);

			for (i = 0; i < ColumnNamesVect.nLength; i++)
				{
				switch (md.GetFieldType(ColumnNamesVect[i]))
					{
					case FieldType.TextAttribute:
						tableRow.WriteFieldValue(ColumnNamesVect[i], ColumnValues[i]);
						break;
					case FieldType.IntegerAttribute:
						tableRow.WriteFieldValue(ColumnNamesVect[i], System.Convert.ToInt32(ColumnValues[i]));
						break;
					case FieldType.DateAttribute:
						tableRow.WriteFieldValue(ColumnNamesVect[i], System.Convert.ToInt32(ColumnValues[i]));
						break;
					case FieldType.KeyFigure:
						tableRow.WriteFieldValue(ColumnNamesVect[i], System.Convert.ToDouble(ColumnValues[i]));
						break;
					case FieldType.Undefined:
						throw new Exception("FieldType of field = " + ColumnNamesVect[i] + " is not defined.");
					}
				}

			return
			  tableRow;
			}


		/// <summary>
		/// Creates a command for deleting all table instance entries that match the conditions specified in
		/// InstanceKeys from the table instance list.
		/// </summary>
		/// <param name="TableName"></param>
		/// <param name="InstanceKeys"></param>
		/// <param name="network"></param>
		/// <param name="node"></param>
		/// <returns></returns>
		internal System.Data.Common.DbCommand BuildDeleteHeaderCommand(string TableName, TableRow InstanceKeys,
		  string network = null, string node = null)
			{
			string InstanceKeyValues;

			DbCommand Cmd;

			string sqlStr;

			if (TableName == null || TableName == "")
				{
				throw new Exception("TableName is empty");
				}

			if (InstanceKeys == null || InstanceKeys.IsEmpty)
				{
				throw new Exception("Parameter instanceRow is null or empty");

				}

			TableName = TableName.ToLower();

			// The identifier is rebuilt from the keys in canonical order, so it equals the text
			// that BuildInstanceHeaderCommand stored for the same keys.
			InstanceKeyValues = FormatRowAsKeyValues(InstanceKeys);

			// The column names are written in square brackets here, while the data-table delete
			// below leaves them unbracketed.
			sqlStr = "Delete from " + InstanceTableName + " where [TableInstanceIdentifier] = '" + InstanceKeyValues + "'";

			sqlStr = sqlStr + " and [tableName] = '" + EscapeSqlText(TableName) + "'";


			// A null network or node matches only header rows whose column is null, because "=
			// null" is never true in SQL. A given name is lower-cased before the comparison.
			if (network == null)
				{
				sqlStr = sqlStr + " and [structureName] is null ";
				}
			else
				{
				sqlStr = sqlStr + " and [structureName] = '" + EscapeSqlText(network.ToLower()) + "'";
				}

			if (node == null)
				{
				sqlStr = sqlStr + " and [nodeName] is null ";
				}
			else
				{
				sqlStr = sqlStr + " and [nodeName] = '" + EscapeSqlText(node.ToLower()) + "'";
				}


			Cmd = factory.CreateCommand();
			Cmd.Connection = connection;
			Cmd.CommandText = sqlStr;

			return Cmd;
			}


		/// <summary>
		/// Creates a command for deleting the rows of the table instance identified by InstanceKeys
		/// from the table specified by TableName.
		/// </summary>
		/// <param name="TableName"></param>
		/// <param name="InstanceKeys"></param>
		/// <param name="network"></param>
		/// <param name="node"></param>
		/// <returns></returns>
		internal System.Data.Common.DbCommand BuildDeleteDataCommand(string TableName, TableRow InstanceKeys, string network = null, string node = null)
			{
			string InstanceKeyValues;

			DbCommand Cmd;

			string sqlStr;

			if (TableName == null || TableName == "")
				{
				throw new Exception("TableName is empty");
				}

			if (InstanceKeys == null || InstanceKeys.IsEmpty)
				{
				throw new Exception("Parameter instanceRow is null or empty");

				}

			TableName = TableName.ToLower();

			InstanceKeyValues = FormatRowAsKeyValues(InstanceKeys);

			// The table name is placed into SQL without quotes, so it has to pass the identifier
			// pattern before the statement is built.
			if (!IsValidTableIdentifier(TableName))
				{
				throw new Exception("TableName = " + TableName + " is not a valid name for a Database Table.");
				}

			// Deletes only the rows of this one instance. Other instances in the same physical
			// table differ in TableInstanceIdentifier, structureName or nodeName and are left
			// untouched.
			sqlStr = "Delete from " + TableName + " where TableInstanceIdentifier = '" + InstanceKeyValues + "'";

			if (network == null)
				{
				sqlStr = sqlStr + " and structureName is null ";
				}
			else
				{
				sqlStr = sqlStr + " and structureName = '" + EscapeSqlText(network.ToLower()) + "'";
				}

			if (node == null)
				{
				sqlStr = sqlStr + " and nodeName is null ";
				}
			else
				{
				sqlStr = sqlStr + " and nodeName = '" + EscapeSqlText(node.ToLower()) + "'";
				}

			Cmd = factory.CreateCommand();
			Cmd.Connection = connection;
			Cmd.CommandText = sqlStr;

			return Cmd;


			}

		/// <summary>
		/// Returns a database command to drop a database table.
		/// </summary>
		/// <param name="tableName"></param>
		/// <returns></returns>
		internal System.Data.Common.DbCommand BuildDropTableCommand(string tableName)
			{
			if (tableName == null || tableName == "")
				{
				throw new Exception("TableName is null or empty");
				}

			tableName = tableName.ToLower();

			string sqlStr;

			// The name must match the identifier pattern, since it is placed into the drop
			// statement unquoted.
			if (!IsValidTableIdentifier(tableName))
				{
				throw new Exception("TableName = " + tableName + " is not a valid name for a Database Table.");
				}

			sqlStr = "Drop table " + tableName;

			DbCommand Cmd = factory.CreateCommand();
			Cmd.Connection = connection;
			Cmd.CommandText = sqlStr;

			return Cmd;
			}


		/// <summary>
		/// Drops the database table specified by TableName
		/// </summary>
		/// <param name="TableName"></param>
		public void DropDatabaseTable(string TableName)
			{
			try
				{

				// Runs at once on the shared connection, without a transaction. Header rows are
				// not touched, so any entries for the table stay in the header table.
				BuildDropTableCommand(TableName).ExecuteNonQuery();
				}
			catch (Exception ex)
				{
				throw new Exception("An exception occurred when DropDatabaseTable was invoked: " +
				  ex.Message);
				}
			}


		/// <summary>
		/// Returns true or false depending on whether table instance exists or not
		/// </summary>
		/// <param name="TableName"></param>
		/// <param name="InstanceKeys"></param>
		/// <param name="network"></param>
		/// <param name="node"></param>
		/// <returns></returns>
		public bool CheckIfTableInstanceExists(string TableName, TableRow InstanceKeys,
		  string network = null, string node = null)
			{
			if (TableName == null || TableName == "")
				{
				throw new Exception("TableName is empty.");
				}

			TableName = TableName.ToLower();

			if (InstanceKeys == null || InstanceKeys.IsEmpty)
				{
				throw new Exception(
				  "InstanceKeys is null or empty. Cannot check instance existence.");

				}

			// Returns false rather than throwing when either the header table or the data table is
			// missing, so callers can use it before anything has been written.
			if (!CheckIfTableExists(InstanceTableName))
				{
				return false;
				}

			if (!CheckIfTableExists(TableName))
				{
				return false;
				}

			string InstanceKeyValues;

			InstanceKeyValues = FormatRowAsKeyValues(InstanceKeys);

			string sqlStr;

			// Counts the header rows with the same identifier, table name, structure and node.
			// Here network and node are escaped but compared as given, without lower-casing.
			sqlStr = "Select count(*) From " + InstanceTableName + " Where [TableInstanceIdentifier] = '" + InstanceKeyValues +
			  "'" + " and [tableName] = '" + EscapeSqlText(TableName) + "'";
			if (network == null)
				{
				sqlStr += " and [structureName] is null ";
				}
			else
				{
				sqlStr = sqlStr + " and [structureName] = '" + EscapeSqlText(network) + "'";
				}

			if (node == null)
				{
				sqlStr += " and [nodeName] is null ";
				}
			else
				{
				sqlStr = sqlStr + " and [nodeName] = '" + EscapeSqlText(node) + "'";
				}

			DbCommand command;

			command = factory.CreateCommand();
			command.Connection = connection;
			command.CommandText = sqlStr;

			string result = null;

			try
				{
				result = command.ExecuteScalar().ToString();
				}
			catch (Exception ex)
				{
				throw new Exception("An exception occurred when CheckIfTableInstanceExists was invoked: " + ex.Message);
				}

			// True only for a count of exactly 1. No matching rows, or two header rows for the
			// same instance, both give false.
			return result == "1";
			}


		/// <summary>
		/// Returns true or false to indicate whether table is empty or not.
		/// Also returns false if database table specified does not exist
		/// </summary>
		/// <param name="TableName"></param>
		/// <returns></returns>
		public bool CheckIfTableIsEmpty(string TableName)
			{
			if (TableName == null || TableName == "")
				{
				throw new Exception("TableName is null or empty");
				}

			try
				{
				TableName = TableName.ToLower();

				// A missing table gives false, that is "not empty", rather than throwing.
				if (!CheckIfTableExists(TableName))
					{
					return false;
					}

				string sqlStr;
				sqlStr = "Select count(*) From " + TableName + " ";

				DbCommand command = factory.CreateCommand();
				command.Connection = connection;
				command.CommandText = sqlStr;

				string count = null;

				count = command.ExecuteScalar().ToString();

				// The count is compared as text, so only "0" counts as empty.
				return count == "0";

				}
			catch (Exception ex)
				{
				throw new Exception("An exception occurred when CheckIfTableIsEmpty was invoked: " +
				  ex.Message);
				}
			}

		/// <summary>
		/// Returns true or false depending on whether table instance is locked or not
		/// </summary>
		/// <param name="TableName"></param>
		/// <param name="InstanceKeys"></param>
		/// <param name="network"></param>
		/// <param name="node"></param>
		/// <returns></returns>
		public bool CheckIfTableInstanceIsLocked(string TableName, TableRow InstanceKeys, string network = null,
		  string node = null)
			{
			string sqlStr;
			DbCommand command;

			if (TableName == null || TableName == "")
				{
				throw new Exception("TableName is empty");
				}

			if (InstanceKeys == null || InstanceKeys.IsEmpty)
				{
				throw new Exception(
				  "InstanceKeys is null or empty. Cannot check instance existence.");

				}

			if (!CheckIfTableExists(InstanceTableName))
				{
				return false;
				}

			if (!CheckIfTableExists(TableName.ToLower()))
				{
				return false;
				}

			string InstanceKeyValues;
			InstanceKeyValues = FormatRowAsKeyValues(InstanceKeys);

			// Counts the header rows for this instance whose lockFlag text is 'True'. The lock
			// methods write that text, and BuildInstanceHeaderCommand writes 'False' for new
			// headers.
			sqlStr = "Select count(*) From " + InstanceTableName + " Where [TableInstanceIdentifier] = '" + InstanceKeyValues +
			  "' and [lockFlag] = 'True'" + " and [tableName] = '" + EscapeSqlText(TableName) + "'";

			if (network == null)
				{
				sqlStr += " and [structureName] is null ";
				}
			else
				{
				sqlStr = sqlStr + " and [structureName] = '" + EscapeSqlText(network.ToLower()) + "'";
				}

			if (node == null)
				{
				sqlStr += " and [nodeName] is null ";
				}
			else
				{
				sqlStr = sqlStr + " and [nodeName] = '" + EscapeSqlText(node.ToLower()) + "'";
				}

			command = factory.CreateCommand();
			command.Connection = connection;
			command.CommandText = sqlStr;

			string result = null;

			try
				{
				result = command.ExecuteScalar().ToString();
				}
			catch (Exception ex)
				{
				throw new Exception("An exception occurred when CheckIfTableInstanceIsLocked was invoked: " + ex.Message);
				}

			// A count of 0 means either an unlocked instance or no such instance.
			// WriteTableInstance and DeleteTableInstance tell these apart with
			// CheckIfTableInstanceExists.
			return result == "1";
			}


		/// <summary>
		/// LockTableInstance locks table instance specified by TableName, InstanceKeys, network and node by
		/// updating the table locking flag
		/// </summary>
		/// <param name="TableName"></param>
		/// <param name="InstanceKeys"></param>
		/// <param name="network"></param>
		/// <param name="node"></param>
		/// <returns></returns>
		public int LockTableInstance(string TableName, TableRow InstanceKeys, string network = null,
		  string node = null)
			{
			string sqlStr;
			DbCommand command;

			if (TableName == null || TableName == "")
				{
				throw new Exception("TableName is empty");
				}

			if (InstanceKeys == null || InstanceKeys.IsEmpty)
				{
				throw new Exception(
				  "InstanceKeys is null or empty. Cannot check instance existence.");

				}

			TableName = TableName.ToLower();

			if (!CheckIfTableExists(TableName))
				{
				throw new Exception("Table " + TableName + " does not exit in the database");
				}

			// Throws when the instance has no header row, so locking never creates a header.
			if (!CheckIfTableInstanceExists(TableName, InstanceKeys, network, node))
				{
				throw new Exception("No matching table instance found in the database for locking ");

				}


			try
				{
				TableName = TableName.ToLower();

				string InstanceKeyValues;
				InstanceKeyValues = FormatRowAsKeyValues(InstanceKeys);

				// Sets lockFlag to 'True' on the matching header row only; data rows are not
				// touched. The method returns the affected-row count from ExecuteNonQuery, which
				// is 1 when a single header matches.
				sqlStr = "Update " + InstanceTableName + " Set lockFlag = 'True' Where tableName = '" + EscapeSqlText(TableName) + "'" +
				  " and TableInstanceIdentifier = '" + InstanceKeyValues + "'";
				if (network == null)
					{
					sqlStr += " and structureName is null ";
					}
				else
					{
					sqlStr = sqlStr + " and structureName = '" + EscapeSqlText(network.ToLower()) + "'";
					}

				if (node == null)
					{
					sqlStr += " and nodeName is null ";
					}
				else
					{
					sqlStr = sqlStr + " and nodeName = '" + EscapeSqlText(node.ToLower()) + "'";
					}

				// The using block disposes the command even though the method returns from inside
				// it.
				using (command = factory.CreateCommand())
					{
					command.Connection = connection;
					command.CommandText = sqlStr;
					return command.ExecuteNonQuery();
					}
				}
			catch (Exception ex)
				{
				throw new Exception("An exception occurred when LockTableInstance was invoked: " +
				  ex.Message);
				}
			}


		/// <summary>
		/// UnlockTableInstance unlocks table instance specified by TableName, InstanceKeys, network and node by
		/// updating the table locking flag
		/// </summary>
		/// <param name="TableName"></param>
		/// <param name="InstanceKeys"></param>
		/// <param name="network"></param>
		/// <param name="node"></param>
		/// <returns></returns>
		public int UnlockTableInstance(string TableName, TableRow InstanceKeys, string network = null,
		  string node = null)
			{
			string sqlStr;
			DbCommand command;

			if (TableName == null || TableName == "")
				{
				throw new Exception("TableName is empty");
				}

			if (InstanceKeys == null || InstanceKeys.IsEmpty)
				{
				throw new Exception(
				  "InstanceKeys is null or empty. Cannot check instance existence.");

				}

			TableName = TableName.ToLower();

			if (!CheckIfTableExists(TableName))
				{
				throw new Exception("Table " + TableName + " does not exit in the database");
				}

			// Unlocking needs an existing header row, just as locking does.
			if (!CheckIfTableInstanceExists(TableName, InstanceKeys, network, node))
				{
				throw new Exception("No matching table instance found in the database ");
				}


			try
				{
				TableName = TableName.ToLower();

				string InstanceKeyValues;
				InstanceKeyValues = FormatRowAsKeyValues(InstanceKeys);

				// Writes 'False' back to the matching header row and returns the number of rows
				// changed.
				sqlStr = "Update " + InstanceTableName + " Set lockFlag = 'False' Where tableName = '" + EscapeSqlText(TableName) + "'" +
				  " and TableInstanceIdentifier = '" + InstanceKeyValues + "'";
				if (network == null)
					{
					sqlStr += " and structureName is null ";
					}
				else
					{
					sqlStr = sqlStr + " and structureName = '" + EscapeSqlText(network.ToLower()) + "'";
					}

				if (node == null)
					{
					sqlStr += " and nodeName is null ";
					}
				else
					{
					sqlStr = sqlStr + " and nodeName = '" + EscapeSqlText(node.ToLower()) + "'";
					}

				using (command = factory.CreateCommand())
					{
					command.Connection = connection;
					command.CommandText = sqlStr;
					return command.ExecuteNonQuery();
					}
				}
			catch (Exception ex)
				{
				throw new Exception("An exception occurred when UnlockTableInstance was invoked: " +
				  ex.Message);
				}
			}

		/// <summary>
		/// Locks all table instances of the specified table.
		/// </summary>
		/// <param name="TableName"></param>
		/// <returns></returns>
		public int LockAllInstancesOfTable(string TableName)
			{
			string sqlStr;
			DbCommand command;

			if (TableName == null || TableName == "")
				{
				throw new Exception("TableName is null or empty");
				}

			try
				{
				TableName = TableName.ToLower();
				// Runs without existence checks: it updates every header row with this table name
				// and returns how many changed, which is 0 when no header row matches.
				sqlStr = "Update " + InstanceTableName + " Set lockFlag = 'True' Where tableName = '" + EscapeSqlText(TableName) + "'";

				using (command = factory.CreateCommand())
					{
					command.Connection = connection;
					command.CommandText = sqlStr;
					return command.ExecuteNonQuery();
					}
				}
			catch (Exception ex)
				{
				throw new Exception(
				  "An exception occurred when LockAllInstancesOfTable was invoked: " + ex.Message);
				}
			}


		/// <summary>
		/// Unlocks all table instances of the specified table.
		/// </summary>
		/// <param name="TableName"></param>
		/// <returns></returns>
		public int UnlockAllInstancesOfTable(string TableName)
			{
			string sqlStr;
			DbCommand command;

			if (TableName == null || TableName == "")
				{
				throw new Exception("TableName is null or empty");
				}

			try
				{
				TableName = TableName.ToLower();
				// The counterpart of LockAllInstancesOfTable: it resets lockFlag to 'False' for
				// every header row of the table.
				sqlStr = "Update " + InstanceTableName + " Set lockFlag = 'False' Where tableName = '" + EscapeSqlText(TableName) + "'";

				using (command = factory.CreateCommand())
					{
					command.Connection = connection;
					command.CommandText = sqlStr;
					return command.ExecuteNonQuery();
					}
				}
			catch (Exception ex)
				{
				throw new Exception(
				  "An exception occurred when UnlockAllInstancesOfTable was invoked: " + ex.Message);
				}

			}


		/// <summary>
		/// Writes a MatrixTable object to the database specifying network, node for storing, with
		/// short description and long description for each table instance.
		/// </summary>
		/// <param name="tbl"></param>
		/// <param name="TableName"></param>
		/// <param name="InstanceKeys"></param>
		/// <param name="InstanceAttributes"></param>
		/// <param name="network"></param>
		/// <param name="node"></param>
		/// <param name="short_description"></param>
		/// <param name="long_description"></param>
		public void WriteTableInstance(MatrixTable tbl, string TableName, TableRow InstanceKeys,
		  TableRow InstanceAttributes = null, string network = null, string node = null, string short_description = null,
		  string long_description = null)
			{
			bool TableExistsAlready;
			string InstanceKeyValues;
			string InstanceAttrValues;
			DbTransaction trnsct = null;

			if (tbl == null || tbl.IsEmpty || tbl.RowCount == 0)
				{
				throw new Exception("Table tbl is null, empty, or has 0 rows.");
				}

			if (TableName == null || TableName == "")
				{
				throw new Exception("No table name specified to store table data in the database");
				}

			// Lower-cased before validation, so that the table is created and stored under its
			// lower-case name.
			TableName = TableName.ToLower();

			if (InstanceKeys == null || InstanceKeys.IsEmpty)
				{
				throw new Exception("No instance keys specified to store table data in the database");
				}

			if (!InstanceKeys.KeyFigures.IsEmpty)
				{
				throw new Exception("InstanceKeys may not contain key figures.");
				}


			// IsValidTableName also refuses the header table's own name and "dual", in any letter
			// case.
			if (!IsValidTableName(TableName))
				{
				throw new Exception("TableName = " + TableName +
				  " is not a valid name for a Database Table.");

				}

			// The node and structure names follow the same character rule as key values, so
			// neither can contain a quote.
			if (node != null)
				{
				if (!IsValidNodeValue(node))
					{
					throw new Exception("Node name = " + node +
					  " is not valid name for a node in the database hierarchy.");
					}
				}

			if (network != null)
				{
				if (!IsValidNodeValue(network))
					{
					throw new Exception("Structure name = " + network +
					  " is not valid name for a structure in the database.");
					}
				}


			// These limits match the header column sizes, so an overlong value stops the write
			// here, before any statement runs.
			if (short_description != null && short_description.Length > MaxShortDescriptionLength)
				{
				throw new Exception("Max. length of short_description is " + MaxShortDescriptionLength + " characters.");
				}
			if (long_description != null && long_description.Length > MaxLongDescriptionLength)
				{
				throw new Exception("Max. length of long_description is " + MaxLongDescriptionLength + " characters.");
				}

			if (node != null && node.Length > MaxNodeLength)
				{
				throw new Exception("Max. length of node is " + MaxNodeLength + " characters.");
				}

			if (network != null && network.Length > MaxNetworkLength)
				{
				throw new Exception("Max. length of network is " + MaxNetworkLength + " characters.");
				}

			// A locked instance cannot be overwritten. When the instance or the header table does
			// not exist yet, the check returns false and the write goes ahead.
			if (CheckIfTableInstanceIsLocked(TableName, InstanceKeys, network, node))
				{
				throw new Exception("Table instance is currently locked.");
				}

			// The limit applies to the identifier exactly as it will be stored. For example,
			// "region = North and year = Y1" is 28 characters, well under 250.
			InstanceKeyValues = FormatRowAsKeyValues(InstanceKeys);
			if (InstanceKeyValues.Length > MaxInstanceKeyLength)
				{
				throw new Exception("Max length of the instance key value string is " + MaxInstanceKeyLength.ToString() +
				  " characters.");
				}

			if (InstanceAttributes != null)
				{
				InstanceAttrValues = FormatRowAsKeyValues(InstanceAttributes);
				if (InstanceAttrValues.Length > MaxInstanceAttributeLength)
					{
					throw new Exception("Max length of the instance attribute value string is " +
					  MaxInstanceAttributeLength.ToString() + " characters.");
					}
				}


			// Creates the header table on first use. This happens outside the transactions below,
			// so the table remains even if this write later fails.
			EnsureInstanceTableExists();


			// Two paths follow. For an existing table the instance is replaced or added; otherwise
			// a new table is created and filled. Each path runs its statements in one transaction.
			TableExistsAlready = CheckIfTableExists(TableName);

			if (TableExistsAlready)
				{
				// The stored table's user columns, with the system columns removed, must match
				// tbl's columns before any row is written.
				TextVector dbTableFields = TextVector.SetDifference(GetDBTableFields(TableName),
				  nonDataTableFields);

				if (!Vector<string>.IsEqual(dbTableFields, tbl.ColumnNames, true))
					{
					throw new Exception("The table columns of tbl input and in the database do not match.");
					}

				// An existing instance is replaced: its header and data rows are deleted and new
				// ones inserted in one transaction. If any step fails, the rollback leaves the old
				// instance in place.
				if (CheckIfTableInstanceExists(TableName, InstanceKeys, network, node))
					{
					trnsct = connection.BeginTransaction();

					DbCommand DeleteHeaderCmd = BuildDeleteHeaderCommand(TableName, InstanceKeys,
					  network, node);

					DbCommand DeleteDataCmd = BuildDeleteDataCommand(TableName, InstanceKeys,
					  network, node);

					// Each command is bound to the transaction explicitly. Some providers refuse
					// to run a command on a connection with an open transaction unless the
					// command's Transaction is set.
					DeleteHeaderCmd.Transaction = trnsct;
					DeleteDataCmd.Transaction = trnsct;


					DbCommand InsertHeaderCmd = BuildInstanceHeaderCommand(TableName, InstanceKeys,
					  InstanceAttributes,
					  network, node, short_description, long_description);

					DbCommand InsertDataCmd = BuildMatrixInstanceCommand(tbl, TableName, InstanceKeys,
					  InstanceAttributes, network,
					  node);

					InsertHeaderCmd.Transaction = trnsct;
					InsertDataCmd.Transaction = trnsct;

					try
						{
						// Order: delete header, delete data, insert header, insert data. All four
						// statements commit together or roll back together.
						DeleteHeaderCmd.ExecuteNonQuery();
						DeleteDataCmd.ExecuteNonQuery();
						InsertHeaderCmd.ExecuteNonQuery();
						InsertDataCmd.ExecuteNonQuery();

						trnsct.Commit();
						}
					catch (Exception ex)
						{
						// After the rollback the failure is rethrown as a DataStoreException whose
						// Data["Error"] holds the original message.
						trnsct.Rollback();
						Exception Failure = new DataStoreException();
						Failure.Data.Add("Error", "An exception has been thrown in " + ex.Message);
						throw Failure;
						}
					}
				else
					{
					// A new instance in an existing table needs only the two inserts, run in one
					// transaction.
					trnsct = connection.BeginTransaction();

					DbCommand InsertHeaderCmd = BuildInstanceHeaderCommand(TableName, InstanceKeys,
					  InstanceAttributes,
					  network, node, short_description, long_description);

					DbCommand InsertDataCmd = BuildMatrixInstanceCommand(tbl, TableName, InstanceKeys,
					  InstanceAttributes, network,
					  node);

					InsertHeaderCmd.Transaction = trnsct;
					InsertDataCmd.Transaction = trnsct;

					try
						{
						InsertHeaderCmd.ExecuteNonQuery();
						InsertDataCmd.ExecuteNonQuery();
						trnsct.Commit();
						}
					catch (Exception ex)
						{
						trnsct.Rollback();
						Exception Failure = new DataStoreException();
						Failure.Data.Add("Error", "An exception has been thrown in " + ex.Message);
						throw Failure;
						}
					}
				}

			if (!TableExistsAlready)
				{
				// New-table path: the create statement and both inserts share one transaction.
				trnsct = connection.BeginTransaction();

				DbCommand CreateTableCmd =
				  BuildCreateTableCommand(tbl, TableName);

				CreateTableCmd.Transaction = trnsct;


				DbCommand InsertHeaderCmd = BuildInstanceHeaderCommand(TableName, InstanceKeys,
				  InstanceAttributes,
				  network, node, short_description, long_description);

				DbCommand InsertDataCmd = BuildMatrixInstanceCommand(tbl, TableName, InstanceKeys,
				  InstanceAttributes, network,
				  node);

				InsertHeaderCmd.Transaction = trnsct;
				InsertDataCmd.Transaction = trnsct;

				try
					{
					// Some databases commit a create table statement at once, so after a rollback
					// the new table may still exist. The catch below checks for it and drops it.
					CreateTableCmd.ExecuteNonQuery();
					InsertHeaderCmd.ExecuteNonQuery();
					InsertDataCmd.ExecuteNonQuery();

					trnsct.Commit();
					}
				catch (Exception ex)
					{
					trnsct.Rollback();

					// If the drop fails, its message is put in front of the original error, so the
					// caller sees both.
					string failedToDropTable = "";

					// The existence probe and the drop run after the rollback, outside any
					// transaction.
					if (CheckIfTableExists(TableName))
						{
						try
							{

							BuildDropTableCommand(TableName).ExecuteNonQuery();
							}
						catch (Exception dropException)
							{
							failedToDropTable = "Error deleting table " + TableName +
							  " because of exception thrown: " +
							  dropException.Message;
							}
						}

					Exception Failure = new DataStoreException();
					Failure.Data.Add("Error", "An exception has been thrown in " + failedToDropTable +
					  ex.Message);
					throw Failure;
					}
				}
			}

		/// <summary>
		/// Deletes an instance of specified database table, identified by the specified key.
		/// </summary>
		/// <param name="TableName"></param>
		/// <param name="InstanceKeys"></param>
		/// <param name="LogMessage"></param>
		/// <param name="network"></param>
		/// <param name="node"></param>
		/// <returns></returns>
		public bool DeleteTableInstance(string TableName, TableRow InstanceKeys, out string LogMessage,
		  string network = null, string node = null)
			{
			DbTransaction trnsct = null;

			if (TableName == null || TableName == "")
				{
				throw new Exception("No table name specified to store table data in the database");
				}

			if (InstanceKeys == null || InstanceKeys.IsEmpty)
				{
				throw new Exception(
				  "No instance keys specified to store table data in the database");

				}

			if (!InstanceKeys.KeyFigures.IsEmpty)
				{
				throw new Exception("InstanceKeys may not contain key figures.");
				}

			try
				{
				// Expected conditions (missing table, missing instance, locked instance, failed
				// delete) return false with an explanation in LogMessage. Other failures throw.
				LogMessage = "";

				TableName = TableName.ToLower();

				if (!CheckIfTableExists(TableName))
					{
					LogMessage = "Table " + TableName + " does not exist in the database.";
					return false;
					}


				if (!CheckIfTableInstanceExists(TableName, InstanceKeys, network, node))
					{
					LogMessage = "No matching table instance found in the database.";
					return false;
					}

				if (CheckIfTableInstanceIsLocked(TableName, InstanceKeys, network, node))
					{
					LogMessage = "Table instance is currently locked. Delete not performed.";
					return false;
					}

				trnsct = connection.BeginTransaction();

				DbCommand DeleteHeaderCmd = BuildDeleteHeaderCommand(TableName, InstanceKeys,
				  network, node);

				DbCommand DeleteDataCmd = BuildDeleteDataCommand(TableName, InstanceKeys,
				  network, node);

				DeleteHeaderCmd.Transaction = trnsct;
				DeleteDataCmd.Transaction = trnsct;

				try
					{
					// The header is deleted first and then the data, in one transaction. A failure
					// rolls both back and returns false with the message instead of throwing.
					DeleteHeaderCmd.ExecuteNonQuery();
					DeleteDataCmd.ExecuteNonQuery();

					trnsct.Commit();
					}
				catch (Exception ex)
					{
					LogMessage = "Error deleting the table instance. Exception thrown: " + ex.Message;

					trnsct.Rollback();

					return false;
					}

				// Once the last instance's rows are gone, the whole physical table is dropped,
				// outside the transaction. A table that still holds other instances stays.
				if (CheckIfTableIsEmpty(TableName))
					{
					BuildDropTableCommand(TableName).ExecuteNonQuery();
					}

				return true;
				}
			catch (Exception ex)
				{
				throw new Exception("An exception occurred when DeleteTableInstance was invoked: " +
				  ex.Message);
				}
			}


		/// <summary>
		/// Reads a table instance that is identified by InstanceKeys from table TableName.
		/// </summary>
		/// <param name="TableName"></param>
		/// <param name="InstanceKeys"></param>
		/// <param name="network"></param>
		/// <param name="node"></param>
		/// <returns></returns>
		public MatrixTable ReadTableInstance(string TableName, TableRow InstanceKeys, string network = null,
		  string node = null)
			{
			if (TableName == null || TableName == "")
				{
				throw new Exception("No table name specified to store table data in the database");
				}

			if (InstanceKeys == null || InstanceKeys.IsEmpty)
				{
				throw new Exception("Instance keys is null or empty");
				}

			if (!InstanceKeys.KeyFigures.IsEmpty)
				{
				throw new Exception("InstanceKeys may not contain key figures.");
				}

			try
				{
				TableName = TableName.ToLower();

				// The key row's metadata is also used below to type the output columns read from
				// the table.
				MetaData md = InstanceKeys.metaData;

				if (!CheckIfTableExists(TableName))
					{
					throw new Exception("Table " + TableName + " does not exist in the database");
					}


				if (!CheckIfTableInstanceExists(TableName, InstanceKeys, network, node))
					{
					throw new Exception(
					  "No instance row found in the database matching the identifier provided");
					}

				// Builds the output field set from the stored columns minus the three system
				// columns, then hands the read to the overload that takes TableFields.
				TextVector TableFldlist = TextVector.SetDifference(GetDBTableFields(TableName),
				  nonDataTableFields);

				TableFields OutTableFlds = TableFields.CreateTableFields(TableFldlist, md);

				return
			ReadTableInstance(TableName, OutTableFlds, InstanceKeys, network, node);
				}

			catch (Exception ex)
				{
				// Any failure, including one from the overload, is rewrapped as a plain Exception
				// whose message names this method.
				throw new Exception("An exception occurred when ReadTableInstance was invoked: " +
				  ex.Message);
				}
			}


		/// <summary>
		/// Reads a table instance from the database, and returns an object of type MatrixTable.
		/// </summary>
		/// <param name="TableName"></param>
		/// <param name="tfields"></param>
		/// <param name="InstanceKeys"></param>
		/// <param name="network"></param>
		/// <param name="node"></param>
		/// <returns></returns>
		public MatrixTable ReadTableInstance(string TableName, TableFields tfields, TableRow InstanceKeys,
		  string network = null, string node = null)
			{
			if (TableName == null || TableName == "")
				{
				throw new Exception("No table name specified to store table data in the database");
				}

			if (InstanceKeys == null || InstanceKeys.IsEmpty)
				{
				throw new Exception("Instance keys is null or empty");
				}

			if (!InstanceKeys.KeyFigures.IsEmpty)
				{
				throw new Exception("InstanceKeys may not contain key figures.");

				}

			if (tfields == null || tfields.ColumnCount == 0)
				{
				throw new Exception(
				  "The output parameter tfields is null or has 0 columns. ReadTableInstance method " +
				  "cannot create a suitable MatrixTable object for the read data when tfields is null.");

				}


			MatrixTable outTable;
			MetaData outmd;
			TextVector outColVect;
			string InstanceKeyValues;
			DbCommand Cmd;
			DbDataReader reader;
			TableRow CurrRow;
			string currColName;
			FieldType currFieldType;
			string readCommandString;
			int i;

			try
				{

				TableName = TableName.ToLower();

				outTable = null;

				if (!CheckIfTableExists(TableName))
					{
					throw new TableOperationException {Data = {
				  {"Error", "Table " + TableName + " does not exist in the database"}}};
					}

				if (!CheckIfTableInstanceExists(TableName, InstanceKeys, network,
						node))
					{
					throw new TableOperationException {Data = {
				  {"Error", "No instance row found in the database matching the identifier provided"}}
							};
					}

				outmd = tfields.metaData;


				outColVect = TextVector.SetDifference(GetDBTableFields(TableName),
				  nonDataTableFields);

				// The requested fields must match the stored user columns, so a caller cannot read
				// only some of the columns.
				if (!Vector<string>.IsEqual(tfields.ColumnNames, outColVect, true))
					{
					throw new TableOperationException {Data = {
					  {"Error", "Table fields of the existing database table do not match the MetaData object."}}};

					}

				// From here on, the caller's column order drives the read loop and the layout of
				// each output row.
				outColVect = tfields.ColumnNames;

				InstanceKeyValues = FormatRowAsKeyValues(InstanceKeys);

				outTable = MatrixTable.CreateEmptyTable(tfields);


				// Selects the data rows by identifier, structure and node. Network and node are
				// escaped but compared as given, and a null value matches only null.
				readCommandString = "Select * from " + TableName + " WHERE [TableInstanceIdentifier] = '" + InstanceKeyValues + "'";

				if (network == null)
					{
					readCommandString += " and [structureName] is null";
					}
				else
					{
					readCommandString += " and [structureName] = '" + EscapeSqlText(network) + "'";
					}

				if (node == null)
					{
					readCommandString += " and [nodeName] is null";
					}
				else
					{
					readCommandString += " and [nodeName] = '" + EscapeSqlText(node) + "'";
					}

				using (Cmd = factory.CreateCommand())
					{
					Cmd.Connection = connection;
					Cmd.CommandText = readCommandString;

					// The using block covers the whole while loop, so the reader closes after the
					// last row or when an exception leaves the loop.
					using (reader = Cmd.ExecuteReader())
					while (reader.Read())
						{
						CurrRow = new TableRow(tfields);
						for (i = 0; i < outColVect.nLength; i++)
							{
							currColName = outColVect[i];
							currFieldType = outmd.GetFieldType(currColName);

							// Each cell is cast to the CLR type of its FieldType: IntegerAttribute
							// expects Int32 and KeyFigure Double, while DateAttribute reads a
							// DateTime and stores it as a number through
							// DateFunctions.DateToNumber. A DBNull cell fails these casts, but a
							// text cell becomes "".
							switch (currFieldType)
								{
								case FieldType.TextAttribute:
									CurrRow.WriteFieldValue(currColName, reader[currColName].ToString());
									break;
								case FieldType.IntegerAttribute:
									CurrRow.WriteFieldValue(currColName, (int) reader[currColName]);
									break;
								case FieldType.DateAttribute:
									CurrRow.WriteFieldValue(currColName,
									  DateFunctions.DateToNumber((DateTime) reader[currColName]));
									break;
								case FieldType.KeyFigure:
									CurrRow.WriteFieldValue(currColName, (double) reader[currColName]);
									break;
								case FieldType.Undefined:
									throw new Exception("FieldType of field = " + currColName + " is not defined. " +
									  "Check whether field exists in MetaData.");

								}
							}

						// AppendRow returns a table, which is assigned back to outTable, so each
						// row builds on the previous result.
						outTable = outTable.AppendRow(CurrRow);
						}
					}
				return outTable;
				}
			catch (Exception ex)
				{
				// Rethrown as a TableOperationException. If the inner exception carried
				// Data["Error"], that text is used; otherwise its Message.
				throw new TableOperationException {Data = {
				  {"Error", "An exception occurred when ReadTableInstance was invoked for table " + TableName + ": " + (ex.Data["Error"] ?? ex.Message)}}};
				}

			}

		/// <summary>
		/// Reads a list of table instances from the database, and returns an object of type MatrixTable.
		/// </summary>
		/// <param name="TableName"></param>
		/// <param name="InstanceKeysTbl"></param>
		/// <param name="network"></param>
		/// <param name="node"></param>
		/// <param name="ReturnOnlyExistingInstances"></param>
		/// <returns></returns>
		public MatrixTable ReadTableInstances(string TableName, MatrixTable InstanceKeysTbl,
		  string network = null, string node = null, bool ReturnOnlyExistingInstances = false)
			{
			if (TableName == null || TableName == "")
				{
				throw new Exception("No table name specified to store table data in the database");

				}

			if (InstanceKeysTbl == null || InstanceKeysTbl.IsEmpty || (InstanceKeysTbl.RowCount == 0))
				{
				throw new Exception("Input parameter InstanceKeysTbl is empty, null, or has 0 rows");
				}

			if (!InstanceKeysTbl.KeyFigureFields.IsEmpty)
				{
				throw new Exception("InstanceKeysTbl may not contain key figure fields.");
				}


			try
				{
				TableName = TableName.ToLower();

				MatrixTable matrixTable = null;
				TableRow CurrInstanceKeys = null;

				// Reads the instance for each key row in turn and appends it, so the result lists
				// instances in the order of the key rows.
				for (int i = 0; i < InstanceKeysTbl.RowCount; i++)
					{
					CurrInstanceKeys = InstanceKeysTbl.GetTableRow(i);

					// With ReturnOnlyExistingInstances, missing instances are skipped. Without it,
					// a missing instance makes ReadTableInstance throw and the whole call fails.
					if ((ReturnOnlyExistingInstances &&
					  CheckIfTableInstanceExists(TableName, CurrInstanceKeys, network,
						   node)) || ReturnOnlyExistingInstances == false)
						{
						if (matrixTable == null)
							{
							matrixTable = ReadTableInstance(TableName, CurrInstanceKeys, network, node);
							}
						else
							{
							matrixTable = MatrixTable.AppendRowsToTable(matrixTable,
							  ReadTableInstance(TableName, CurrInstanceKeys, network, node));
							}
						}
					}

				// Null when every key row was skipped.
				return matrixTable;
				}
			catch (TableOperationException ex)
				{
				// A TableOperationException passes through with its Data intact, while any other
				// exception is wrapped with the table name.
				throw ex;

				}
			catch (Exception ex)
				{
				throw new TableOperationException {Data = {
				  {"Error", "An exception occurred when ReadTableInstances was invoked for table " + TableName + ": " + ex.Message}}
						};
				}

			}


		/// <summary>
		/// Reads a list of table instances from the database, and returns an object of type MatrixTable.
		/// </summary>
		/// <param name="TableName"></param>
		/// <param name="InstanceKeysArr"></param>
		/// <param name="network"></param>
		/// <param name="node"></param>
		/// <param name="ReturnOnlyExistingInstances"></param>
		/// <returns></returns>
		public MatrixTable ReadTableInstances(string TableName, TableRow[] InstanceKeysArr,
		  string network = null, string node = null, bool ReturnOnlyExistingInstances = false)
			{
			if (TableName == null || TableName == "")
				{
				throw new Exception("No table name specified to store table data in the database");
				}

			if (InstanceKeysArr == null || InstanceKeysArr.Length == 0)
				{
				throw new Exception("Input parameter InstanceKeysTbl is empty or null");
				}


			try
				{
				TableName = TableName.ToLower();

				MatrixTable outTable = null;

				TableRow testInstance = null;

				// Same loop as the MatrixTable overload, taking the key rows from an array
				// instead.
				for (int i = 0; i < InstanceKeysArr.Length; i++)
					{
					testInstance = InstanceKeysArr[i];

					if ((ReturnOnlyExistingInstances &&
					  CheckIfTableInstanceExists(TableName, testInstance, network, node)) ||
					  ReturnOnlyExistingInstances == false)
						{
						if (outTable == null)
							{
							outTable = ReadTableInstance(TableName, testInstance, network, node);
							}
						else
							{
							outTable = MatrixTable.AppendRowsToTable(outTable,
							  ReadTableInstance(TableName, testInstance, network, node));
							}
						}
					}

				// Null when every key row was skipped.
				return outTable;
				}
			catch (TableOperationException ex)
				{
				throw ex;

				}
			catch (Exception ex)
				{
				throw new TableOperationException {Data = {
				  {"Error", "An exception occurred when ReadTableInstances was invoked for table " + TableName + ": " + ex.Message}}
						};

				}
			}


		/// <summary>
		/// Returns a matrix table instance by filtering on the relevant column values using a positive (True) condition table.
		/// </summary>
		/// <param name="TableName"></param>
		/// <param name="ConditionTbl"></param>
		/// <param name="InstanceKeyFields"></param>
		/// <param name="network"></param>
		/// <param name="node"></param>
		/// <param name="JokerMatchesAllvalues"></param>
		/// <param name="TextJoker"></param>
		/// <param name="NumJoker"></param>
		/// <param name="ExcludeMatchedRows"></param>
		/// <returns></returns>
		public MatrixTable ReadMatchingTableInstancesA(string TableName,
		  MatrixTable ConditionTbl, TableFields InstanceKeyFields,
		  string network = null, string node = null, bool JokerMatchesAllvalues = true, string TextJoker = "ALL",
		  int NumJoker = 0, bool ExcludeMatchedRows = false)
			{

			if (TableName == null || TableName == "")
				{
				throw new Exception("TableName is null or empty.");
				}

			if (ConditionTbl == null || ConditionTbl.IsEmpty)
				{
				throw new Exception("ConditionTbl is null or empty.");
				}

			try
				{
				TableName = TableName.ToLower();

				string LogMsg;

				// Lists, as a table of key rows, the instances whose identifiers have exactly the
				// fields of InstanceKeyFields.
				MatrixTable InstanceList = GetTableInstanceList(TableName, InstanceKeyFields, out LogMsg,
				  network, node);


				// The key rows and ConditionTbl go to MatrixTable.FilterTableA together with
				// ExcludeMatchedRows and the joker settings, unchanged.
				MatrixTable FilteredKeys = MatrixTable.FilterTableA(InstanceList, ConditionTbl, ExcludeMatchedRows,
				  JokerMatchesAllvalues, TextJoker, NumJoker);

				if (FilteredKeys == null || FilteredKeys.IsEmpty || FilteredKeys.RowCount == 0)
					{
					return null;
					}

				// The filtered key rows become the instance list that ReadTableInstances reads and
				// appends.
				return ReadTableInstances(TableName, FilteredKeys, network, node);
				}
			catch (Exception ex)
				{
				throw new Exception("An exception occurred when ReadMatchingTableInstanceA was invoked: " +
				  ex.Message);
				}
			}


		/// <summary>
		/// Returns a matrix table instance by filtering on the relevant column values using a positive (True) condition table.
		/// </summary>
		/// <param name="TableName"></param>
		/// <param name="CondCellTbl"></param>
		/// <param name="InstanceKeyFields"></param>
		/// <param name="network"></param>
		/// <param name="node"></param>
		/// <param name="IgnoreHierarchy"></param>
		/// <param name="ErrorIfConditionNotRelevant"></param>
		/// <returns></returns>
		public MatrixTable ReadMatchingTableInstancesB(string TableName,
		  MatrixTable CondCellTbl, TableFields InstanceKeyFields,
		  string network = null, string node = null, bool IgnoreHierarchy = true, bool ErrorIfConditionNotRelevant = false)
			{

			if (TableName == null || TableName == "")
				{
				throw new Exception("TableName is null or empty.");
				}

			if (CondCellTbl == null || CondCellTbl.IsEmpty)
				{
				throw new Exception("ConditionTbl is null or empty.");
				}

			try
				{
				TableName = TableName.ToLower();

				string LogMsg;

				// Same instance listing as in ReadMatchingTableInstancesA.
				MatrixTable InstanceList = GetTableInstanceList(TableName, InstanceKeyFields, out LogMsg,
				  network, node);


				// Filtering uses MatrixTable.FilterTableD with the condition table and the two
				// flags, unchanged.
				MatrixTable FilteredKeys =
			  MatrixTable.FilterTableD(InstanceList, CondCellTbl, IgnoreHierarchy, ErrorIfConditionNotRelevant);

				if (FilteredKeys == null || FilteredKeys.IsEmpty || FilteredKeys.RowCount == 0)
					{
					return null;
					}

				// Returns null when no key row survives the filter; otherwise the matching
				// instances are appended into one table.
				return ReadTableInstances(TableName, FilteredKeys, network, node);
				}
			catch (Exception ex)
				{
				throw new Exception(
				  "An exception occurred when ReadMatchingTableInstancesB " +
				  "was invoked: " + ex.Message);
				}
			}

		/// <summary>
		/// Copy a specific instance of a database table for a source key to a target instance key.
		/// </summary>
		/// <param name="TableName"></param>
		/// <param name="InstanceKeysSource"></param>
		/// <param name="InstanceKeysTarget"></param>
		/// <param name="InstanceAttributesTarget"></param>
		/// <param name="network"></param>
		/// <param name="node"></param>
		/// <param name="ShortDescription"></param>
		/// <param name="LongDescription"></param>
		public void CopyTableInstance(string TableName, TableRow InstanceKeysSource, TableRow InstanceKeysTarget,
		  TableRow InstanceAttributesTarget = null, string network = null, string node = null,
		  string ShortDescription = null, string LongDescription = null)
			{
			if (TableName == null || TableName == "")
				{
				throw new Exception("TableName is null or empty string");
				}

			if (InstanceKeysSource == null || InstanceKeysSource.IsEmpty)
				{
				throw new Exception("InstanceKeysSource is null or empty");

				}

			if (!InstanceKeysSource.KeyFigures.IsEmpty)
				{
				throw new Exception("InstanceKeysSource may not contain key figures.");
				}

			if (InstanceKeysTarget == null || InstanceKeysTarget.IsEmpty)
				{
				throw new Exception(
				  "InstanceKeysTarget is null or empty");

				}

			if (!InstanceKeysTarget.KeyFigures.IsEmpty)
				{
				throw new Exception("InstanceKeysTarget may not contain key figures.");

				}

			try
				{
				TableName = TableName.ToLower();

				MatrixTable sourceMatrixTable = null;

				if (!CheckIfTableExists(TableName))
					{
					throw new TableOperationException {Data = {
				  {"Error", "Table " + TableName + " does not exist in the database"}}};
					}

				if (!CheckIfTableInstanceExists(TableName, InstanceKeysSource, network,
						node))
					{
					throw new TableOperationException {Data = {
				  {"Error", "No instance row found in the database matching the identifier provided"}}
							};
					}

				// Reads the source instance with all its data and writes it under the target keys
				// through WriteTableInstance. The target therefore gets a fresh timestamp and an
				// unlocked header, and an existing target instance is replaced unless it is
				// locked.
				sourceMatrixTable = ReadTableInstance(TableName, InstanceKeysSource, network, node);

				WriteTableInstance(sourceMatrixTable, TableName, InstanceKeysTarget, InstanceAttributesTarget,
				  network, node, ShortDescription, LongDescription);
				}

			catch (TableOperationException ex)
				{
				// TableOperationException and DataStoreException from the read or the write pass
				// through unchanged. Only other exceptions are wrapped.
				throw ex;

				}
			catch (DataStoreException ex)
				{
				throw ex;
				}

			catch (Exception ex)
				{
				throw new Exception("An exception occurred when CopyTableInstance was invoked: " +
				  ex.Message);
				}
			}


		/// <summary>
		/// Reads a whole table and returns an object of type MatrixTable.
		/// </summary>
		/// <param name="TableName"></param>
		/// <param name="md"></param>
		/// <returns></returns>
		public MatrixTable ReadWholeTable(string TableName, MetaData md)
			{
			if (TableName == null || TableName == "")
				{
				throw new Exception("No table name specified to store table data in the database");

				}

			if (md == null || md.IsEmpty)
				{
				throw new Exception("MetaData object is null or not properly initialized.");

				}

			MatrixTable outTable;
			TextVector colNames;
			TableFields outTableFlds;
			string readCmdStr;
			DbCommand Cmd;
			DbDataReader reader;
			TableRow CurrRow;
			string currColName;
			FieldType currFieldType;
			int i;

			try
				{
				TableName = TableName.ToLower();

				outTable = null;

				if (!CheckIfTableExists(TableName))
					{
					throw new TableOperationException {Data = {
				  {"Error", "Table " + TableName + " does not exist in the database"}}};
					}

				// Reads every row of the physical table, all instances together, and leaves the
				// system columns out of the result.
				colNames = TextVector.SetDifference(GetDBTableFields(TableName), nonDataTableFields);
				outTableFlds = TableFields.CreateTableFields(colNames, md);
				outTable = MatrixTable.CreateEmptyTable(outTableFlds);
				readCmdStr = "Select * from " + TableName;

				using (Cmd = factory.CreateCommand())
					{
					Cmd.Connection = connection;
					Cmd.CommandText = readCmdStr;

					using (reader = Cmd.ExecuteReader())
					while (reader.Read())
						{
						CurrRow = new TableRow(outTableFlds);
						for (i = 0; i < colNames.nLength; i++)
							{
							currColName = colNames[i];
							// Column types come from md, with the same casts and date conversion
							// as in ReadTableInstance.
							currFieldType = md.GetFieldType(currColName);

							switch (currFieldType)
								{
								case FieldType.TextAttribute:
									CurrRow.WriteFieldValue(currColName, reader[currColName].ToString());
									break;
								case FieldType.IntegerAttribute:
									CurrRow.WriteFieldValue(currColName, (int) reader[currColName]);
									break;
								case FieldType.DateAttribute:
									CurrRow.WriteFieldValue(currColName,
									  DateFunctions.DateToNumber((DateTime) reader[currColName]));
									break;
								case FieldType.KeyFigure:
									CurrRow.WriteFieldValue(currColName, (double) reader[currColName]);
									break;
								case FieldType.Undefined:
									throw new Exception("FieldType of field = " + currColName + " is not defined");

								}
							}

						outTable = outTable.AppendRow(CurrRow);
						}
					}
				}
			catch (Exception ex)
				{
				throw new TableOperationException {Data = {
				  {"Error", "An exception occurred when ReadWholeTable was invoked for table " + TableName + ". " + (ex.Data["Error"] ?? ex.Message)}}};

				}

			return
			  outTable;
			}


		/// <summary>
		/// Return all the table instances in the specified table which match the
		/// specified instance keys. Exludes any key figure values in the specified
		/// instance keys.
		/// </summary>
		/// <param name="TableName"></param>
		/// <param name="InstanceKeyFields"></param>
		/// <param name="LogMessage"></param>
		/// <param name="network"></param>
		/// <param name="node"></param>
		/// <returns></returns>
		public MatrixTable GetTableInstanceList(string TableName, TableFields InstanceKeyFields,
		  out string LogMessage, string network = null, string node = null)
			{
			if (TableName == null || TableName == "")
				{
				throw new Exception("TableName is null or empty");
				}

			if (InstanceKeyFields == null || InstanceKeyFields.ColumnCount == 0)
				{
				throw new Exception("InstanceKeyFields is null or has 0 columns in it");

				}

			if (!InstanceKeyFields.KeyFigures.IsEmpty)
				{
				throw new Exception("InstanceKeyFields may not contain key figures.");
				}

			TableName = TableName.ToLower();

			LogMessage = "";

			if (!CheckIfTableExists(TableName))
				{
				LogMessage = "Table " + TableName + " does not exist in the database.";
				return null;
				}

			// The field names are sorted so the pattern follows the same order as the canonical
			// identifier.
			TextVector fldNames = TextVector.Sort(InstanceKeyFields.ColumnNames, SortOrder.Ascending);


			StringBuilder commandString = new StringBuilder();

			// Builds a Like pattern with % in place of each value: the fields region and year give
			// "region = % and year = %". Because % matches any run of characters, "region = North
			// and sub = A and year = Y1" also matches. The field count check below removes such
			// rows.
			for (int i = 0; i < fldNames.nLength; i++)
				{
				commandString.Append(fldNames[i] + " = %");
				if (i != fldNames.nLength - 1)
					{
					commandString.Append(" and ");
					}
				}

			string InstanceKeyValues = commandString.ToString();

			string sqlStr;
			// The pattern is passed as a parameter, while the table, structure and node names go
			// in as escaped literals.
			sqlStr = "Select * From " + InstanceTableName + " Where [TableInstanceIdentifier] Like @InstanceKeyFields" +
			  " and [tableName] = '" + EscapeSqlText(TableName) + "'";
			if (network == null)
				{
				sqlStr += " and [structureName] is null ";
				}
			else
				{
				sqlStr = sqlStr + " and [structureName] = '" + EscapeSqlText(network) + "'";
				}

			if (node == null)
				{
				sqlStr += " and [nodeName] is null ";
				}
			else
				{
				sqlStr = sqlStr + " and [nodeName] = '" + EscapeSqlText(node) + "'";
				}

			// "Order by 1" sorts by the first column of the header table, which is tableName in
			// InstanceTableColumns.
			sqlStr += " Order by 1 ";

			TableRow CRowKey;

			// Starts from an empty table with the requested fields. Each accepted identifier is
			// parsed back into a typed row using those fields' metadata.
			MatrixTable instList = new MatrixTable(InstanceKeyFields);
			using (DbCommand Cmd = factory.CreateCommand())
				{
				Cmd.Connection = connection;
				Cmd.CommandText = sqlStr;
				DbParameter KeyFieldsPattern = Cmd.CreateParameter();
				KeyFieldsPattern.ParameterName = "@InstanceKeyFields";
				KeyFieldsPattern.Value = InstanceKeyValues;
				Cmd.Parameters.Add(KeyFieldsPattern);
				DbDataReader reader = Cmd.ExecuteReader();

				string InstanceKeyValuesFromDB = null;

				using (reader)
				while (reader.Read())
					{
					InstanceKeyValuesFromDB = reader["TableInstanceIdentifier"].ToString();
					// An instance matches only when its identifier has exactly the fields asked for.
					if (System.Text.RegularExpressions.Regex.Split(InstanceKeyValuesFromDB, InstanceKeySeparator).Length != fldNames.nLength)
						continue;
					// Parsing throws when a stored value does not convert to its field's type, and
					// that ends the whole listing.
					CRowKey = ParseRowFromString(InstanceKeyValuesFromDB, InstanceKeyFields.metaData);
					instList = instList.AppendRow(CRowKey);
					}
				}


			// An empty result returns null with LogMessage set, not an empty table.
			if (instList.RowCount > 0)
				{
				return
			 instList;
				}

			LogMessage = "No table instances found in the database for table " + TableName + ".";
			return null;
			}


		/// <summary>
		/// Return all the table instances in the specified table which match the
		/// specified instance keys. Exludes any key figure values in the specified
		/// instance keys.
		/// </summary>
		/// <param name="TableName"></param>
		/// <param name="InstanceKeys"></param>
		/// <param name="LogMessage"></param>
		/// <param name="network"></param>
		/// <param name="node"></param>
		/// <returns></returns>
		public TableRow[] GetTableInstanceList(string TableName, TableRow InstanceKeys,
		  out string LogMessage, string network = null, string node = null)
			{
			if (TableName == null || TableName == "")
				{
				throw new Exception("TableName is null or empty string");
				}

			if (InstanceKeys == null || InstanceKeys.IsEmpty)
				{
				throw new Exception("InstanceKeys is null or empty");

				}

			if (!InstanceKeys.KeyFigures.IsEmpty)
				{
				throw new Exception("InstanceKeys may not contain key figures.");

				}

			TableName = TableName.ToLower();

			LogMessage = "";

			if (!CheckIfTableExists(TableName))
				{
				LogMessage = "Table " + TableName + " does not exist in the database.";
				return null;
				}

			TextVector fldNames = TextVector.Sort(InstanceKeys.ColumnNames, SortOrder.Ascending);


			StringBuilder commandString = new StringBuilder();

			for (int i = 0; i < fldNames.nLength; i++)
				{
				// Builds the caller's "field = value" pairs in sorted order.
				commandString.Append(fldNames[i] + " = " + InstanceKeys.GetFieldValue(fldNames[i]).ToString());
				if (i != fldNames.nLength - 1)
					{
					commandString.Append(" and ");
					}
				}

			// The split turns the keys into the set of parts that every stored identifier must
			// contain. With region = North, the set is ["region = North"]; "region = North and
			// year = Y1" contains it, while "region = South and year = Y1" does not.
			string[] InstanceKeyValues = System.Text.RegularExpressions.Regex.Split(commandString.ToString(), InstanceKeySeparator);

			string sqlStr;
			// The SQL has no identifier filter: every header row for the table, structure and node
			// is read, and the containment test runs in memory.
			sqlStr = "Select * From " + InstanceTableName + " Where " +
			  "[tableName] = '" + EscapeSqlText(TableName) + "'";
			if (network == null)
				{
				sqlStr += " and [structureName] is null ";
				}
			else
				{
				sqlStr = sqlStr + " and [structureName] = '" + EscapeSqlText(network) + "'";
				}

			if (node == null)
				{
				sqlStr += " and [nodeName] is null ";
				}
			else
				{
				sqlStr = sqlStr + " and [nodeName] = '" + EscapeSqlText(node) + "'";
				}

			sqlStr += " Order by 1 ";

			TableRow CRowKey;

			List<TableRow> outList = new List<TableRow>();
			using (DbCommand Cmd = factory.CreateCommand())
				{
				Cmd.Connection = connection;
				Cmd.CommandText = sqlStr;
				DbDataReader reader = Cmd.ExecuteReader();

				string InstanceKeyValuesFromDB = null;

				using (reader)
				while (reader.Read())
					{
					InstanceKeyValuesFromDB = reader["TableInstanceIdentifier"].ToString();
					// An instance matches when its identifier holds every "field = value" of InstanceKeys.
					if (!new HashSet<string>(System.Text.RegularExpressions.Regex.Split(InstanceKeyValuesFromDB, InstanceKeySeparator),
					  StringComparer.OrdinalIgnoreCase).IsSupersetOf(InstanceKeyValues))
						continue;
					// The containment test ignores case, so "region = north" in the keys matches a
					// stored "region = North". The returned row is parsed from the stored text.
					CRowKey = ParseRowFromString(InstanceKeyValuesFromDB, InstanceKeys.metaData);
					outList.Add(CRowKey);
					}
				}

			// Returns null with LogMessage set when nothing matched.
			if (outList.Count > 0)
				{
				return
			 outList.ToArray();
				}

			LogMessage = "No table instances found in the database for table " + TableName + ".";
			return null;
			}


		/// <summary>
		/// Returns an aggregate MatrixTable object after reading all instances from the database that match the
		/// specified keys.
		/// </summary>
		/// <param name="TableName"></param>
		/// <param name="InstanceKeys"></param>
		/// <param name="LogMessage"></param>
		/// <param name="network"></param>
		/// <param name="node"></param>
		/// <param name="ReturnOnlyExistingInstances"></param>
		/// <returns></returns>
		public MatrixTable ReadAggregateTableInstances(string TableName, TableRow InstanceKeys,
		  out string LogMessage, string network = null, string node = null, bool ReturnOnlyExistingInstances = false)
			{
			try
				{
				TableRow[] keysList;

				// Finds every instance whose identifier contains the given keys, so a partial key
				// such as region = North gathers that region's instances for every other key
				// value.
				keysList = GetTableInstanceList(TableName, InstanceKeys, out LogMessage, network, node);


				// When nothing matched, keysList is null; ReadTableInstances then throws, and the
				// catch below rewraps that as an exception.
				return ReadTableInstances(TableName, keysList, network, node, ReturnOnlyExistingInstances);
				}
			catch (Exception ex)
				{
				throw new Exception("An exception occurred when ReadAggregateTableInstances was invoked: " +
				  ex.Message);
				}
			}

		/// <summary>
		/// Returns a DataTable after reading the instance info of the database tables that match the given filter conditions.
		/// </summary>
		/// <param name="TableName"></param>
		/// <param name="InstanceRowFields"></param>
		/// <param name="LowerLimitTimestamp"></param>
		/// <param name="HigherLimitTimestamp"></param>
		/// <param name="CalcInstance"></param>
		/// <param name="network"></param>
		/// <param name="node"></param>
		/// <param name="InstanceAttributesContains"></param>
		/// <param name="IsLocked"></param>
		/// <param name="ShortDescriptionContains"></param>
		/// <param name="LongDescriptionContains"></param>
		/// <returns></returns>
		public System.Data.DataTable FindTableInstanceInfo(string TableName,
		  TableFields InstanceRowFields, DateTime LowerLimitTimestamp, DateTime HigherLimitTimestamp,
		  TableRow CalcInstance = null, string network = null, string node = null,
		  string InstanceAttributesContains = null,
		  bool IsLocked = false, string ShortDescriptionContains = null, string LongDescriptionContains = null)
			{
			StringBuilder SqlString;
			string InstanceRowFldNamesStr = null;

			try
				{
				SqlString = new StringBuilder();

				// The Where clause is built piece by piece, and each later filter starts with "
				// and", so a first term is always needed.
				SqlString.Append("Select *  From " + InstanceTableName + " WHERE ");

				if (TableName != null)
					{
					TableName = TableName.ToLower();
					SqlString.Append("tableName = " + "'" + EscapeSqlText(TableName) + "'");
					}
				else
					{
					// "1 = 1" is always true; it lets the later conditions start with "and" when
					// no table name is given.
					SqlString.Append("1 = 1");
					}

				// Same field-only Like pattern as in GetTableInstanceList. The field count check
				// after the fill removes identifiers that have extra fields.
				if (InstanceRowFields != null)
					{
					var InstanceRowFldNames = TextVector.Sort(InstanceRowFields.ColumnNames, SortOrder.Ascending);
					StringBuilder commandString = new StringBuilder();
					for (int i = 0; i < InstanceRowFldNames.nLength; i++)
						{
						commandString.Append(InstanceRowFldNames[i] + " = %");
						if (i != InstanceRowFldNames.nLength - 1)
							{
							commandString.Append(" and ");
							}
						}

					InstanceRowFldNamesStr = commandString.ToString();
					SqlString.Append(" and [TableInstanceIdentifier] Like @InstanceRowFields ");
					}


				if (CalcInstance != null)
					{
					if (CalcInstance.IsEmpty)
						{
						throw new Exception("Input parameter InstanceRow is null or empty");

						}

					if (!CalcInstance.KeyFigures.IsEmpty)
						{
						throw new Exception("Input parameter InstanceRow has one or more KeyFigures.");
						}

					// The instance must exist. With a null TableName, CheckIfTableInstanceExists
					// throws, and the catch below wraps that.
					if (!CheckIfTableInstanceExists(TableName, CalcInstance, network, node))
						{
						throw new Exception("Table instance defined by input parameter InstanceRow " +
						  "network and node does not exist in the database");
						}

					string InstanceKeyValues = FormatRowAsKeyValues(CalcInstance);

					// Adds an exact identifier match on top of any pattern condition.
					SqlString.Append(" and [TableInstanceIdentifier] = '" + InstanceKeyValues + "'");
					}

				// Unlike the lookups above, a null network or node adds no condition, so every
				// structure and node matches.
				if (network != null)
					{
					SqlString.Append(" and structureName = '" + EscapeSqlText(network) + "'");
					}

				if (node != null)
					{
					SqlString.Append(" and nodeName = '" + EscapeSqlText(node) + "'");
					}


				// The lower bound keeps only its date part and is sent as dd-MMM-yyyy text, while
				// the upper bound is a typed parameter with its full time. The range therefore
				// runs from midnight of the lower date up to the exact upper moment.
				SqlString.Append(" and [sys_originationDateTime] >= '" +
				  LowerLimitTimestamp.Date.ToString("dd-MMM-yyyy") + "'");

				SqlString.Append(" and [sys_originationDateTime] <= @HigherLimitTimestamp");

				// A substring search in the attribute string. The search text is escaped but not
				// cleared of Like wildcards, so % or _ in it still act as wildcards.
				if (InstanceAttributesContains != null)
					{
					SqlString.Append(" and [TableInstanceDataIdentifier] Like '%" + EscapeSqlText(InstanceAttributesContains) +
					  "%' ");
					}

				// The lock filter is always applied: false selects only unlocked instances and
				// true only locked ones.
				if (IsLocked)
					{
					SqlString.Append(" and [lockFlag] = 'True'");
					}
				else
					{
					SqlString.Append(" and [lockFlag] = 'False'");
					}

				if (ShortDescriptionContains != null)
					{
					SqlString.Append(" and [short_description] Like  '%" + EscapeSqlText(ShortDescriptionContains) +
					  "%' ");
					}

				if (LongDescriptionContains != null)
					{
					SqlString.Append(" and [Long_description] Like  '%" + EscapeSqlText(LongDescriptionContains) +
					  "%' ");
					}


				string sqlStr;

				// Rows are sorted by identifier, so instances with the same leading key values
				// come out together.
				sqlStr = SqlString.ToString() + " Order by TableInstanceIdentifier";

				System.Data.DataTable dt = new System.Data.DataTable(TableName);
				DbDataAdapter daptr = factory.CreateDataAdapter();

				DbCommand cmd = factory.CreateCommand();
				cmd.Connection = connection;
				cmd.CommandText = sqlStr;
				if (InstanceRowFldNamesStr != null)
					{
					DbParameter RowFieldsPattern = cmd.CreateParameter();
					RowFieldsPattern.ParameterName = "@InstanceRowFields";
					RowFieldsPattern.Value = InstanceRowFldNamesStr;
					cmd.Parameters.Add(RowFieldsPattern);
					}
				DbParameter HigherLimit = cmd.CreateParameter();
				HigherLimit.ParameterName = "@HigherLimitTimestamp";
				HigherLimit.Value = HigherLimitTimestamp;
				cmd.Parameters.Add(HigherLimit);
				daptr.SelectCommand = cmd;

				// Fill opens the connection itself only when it is closed, and closes it again
				// afterwards; an open shared connection stays open.
				daptr.Fill(dt);
				daptr.Dispose();

				// An instance matches only when its identifier has exactly the fields asked for.
				if (InstanceRowFields != null)
					{
					// Select() returns a separate array of rows, so rows can be marked deleted
					// while looping over it. AcceptChanges then removes them from the table.
					foreach (System.Data.DataRow row in dt.Select())
						if (System.Text.RegularExpressions.Regex.Split(row["TableInstanceIdentifier"].ToString(), InstanceKeySeparator).Length
						  != InstanceRowFields.ColumnCount)
							row.Delete();
					dt.AcceptChanges();
					}

				return dt;
				}
			catch (Exception ex)
				{
				throw new Exception("An exception occurred when FindTableInstanceInfo was invoked: " + ex.Message);
				}
			}


		/// <summary>
		/// Returns a DataTable after reading the instance info of all instances of the specified database table.
		/// </summary>
		/// <param name="TableName"></param>
		/// <returns></returns>
		public System.Data.DataTable GetTableInstanceInfo(string TableName)
			{
			if (TableName == null || TableName == "")
				{
				throw new Exception("TableName is null or empty.");
				}

			try
				{
				// Returns null, not an empty table, when the header table does not exist yet.
				if (!CheckIfTableExists(InstanceTableName))
					{
					return
			null;
					}

				TableName = TableName.ToLower();

				// Returns every header row of the table across all structures and nodes, sorted by
				// identifier.
				string sqlStr = "Select *  From " + InstanceTableName + " WHERE " + "tableName = " + "'" + EscapeSqlText(TableName) +
				  "'" + " Order by TableInstanceIdentifier";

				System.Data.DataTable dt = new System.Data.DataTable(TableName);
				DbDataAdapter daptr = factory.CreateDataAdapter();

				DbCommand cmd = factory.CreateCommand();
				cmd.Connection = connection;
				cmd.CommandText = sqlStr;
				daptr.SelectCommand = cmd;

				daptr.Fill(dt);
				daptr.Dispose();
				cmd.Dispose();

				return dt;
				}
			catch (Exception ex)
				{
				throw new Exception("An exception occurred when GetTableInstanceInfo was invoked: " + ex.Message);
				}

			}


		/// <summary>
		/// Returns a DataRow after reading the instance info of the database table that matches the given instance key.
		/// </summary>
		/// <param name="TableName"></param>
		/// <param name="CalcInstance"></param>
		/// <param name="NetworkName"></param>
		/// <param name="NodeName"></param>
		/// <returns></returns>
		public System.Data.DataRow GetTableInstanceInfo(string TableName, TableRow CalcInstance, string NetworkName,
		  string NodeName)
			{
			if (TableName == null || TableName == "")
				{
				throw new Exception("TableName is null or empty.");
				}

			if (CalcInstance == null || CalcInstance.IsEmpty)
				{
				throw new Exception("Table instance keys are null or not properly initialized.");

				}

			if (!CheckIfTableInstanceExists(TableName, CalcInstance, NetworkName, NodeName))
				{
				throw new Exception("Table info instance does not exist for the given instance keys");

				}

			System.Data.DataTable dt;
			System.Data.DataRow dr;
			try
				{
				// Reuses FindTableInstanceInfo with a date range wide enough for any stored
				// timestamp. It passes the instance's current lock state as IsLocked, because that
				// filter is always applied and would otherwise hide a locked instance.
				dt = FindTableInstanceInfo(TableName, CalcInstance.GetTableFields,
						new DateTime(1900, 1, 1), new DateTime(9999, 12, 31), CalcInstance, NetworkName, NodeName, null,
						CheckIfTableInstanceIsLocked(TableName, CalcInstance, NetworkName, NodeName));

				// More than one header row for one instance is reported as an error rather than
				// resolved by picking one.
				if (dt.Rows.Count > 1)
					{
					throw new Exception("More than one matching instance were found in MasttblTableInstancesList.");

					}

				dr = dt.Rows[0];
				}
			catch (Exception ex)
				{
				throw new Exception("An exception occurred when GetTableInstanceInfo was invoked: " + ex.Message);


				}

			return
			dr;
			}


		/// <summary>
		/// Returns the timestamp of a table instance from the MasttblTableInstancesList table
		/// </summary>
		/// <param name="TableName"></param>
		/// <param name="CalcInstance"></param>
		/// <param name="NetworkName"></param>
		/// <param name="NodeName"></param>
		/// <returns></returns>
		public DateTime GetTimestampOfInstance(string TableName, TableRow CalcInstance, string NetworkName,
		  string NodeName)
			{
			try
				{
				System.Data.DataRow InstanceInfo = GetTableInstanceInfo(TableName, CalcInstance, NetworkName, NodeName);

				// Index 4 is sys_originationDateTime in the header table's column order:
				// tableName, identifier, data identifier, structureName, then the timestamp.
				return (DateTime) InstanceInfo.ItemArray[4];
				}
			catch (Exception ex)
				{
				throw new Exception("An exception occurred when GetTimestampOfInstance was invoked: " +
				  ex.Message);
				}
			}


		/// <summary>
		/// Returns a DataTable of a database table with the specified table name. If FilterSql specified
		/// additional SQL condition added to the query to filter results returned.
		/// </summary>
		/// <param name="TableName"></param>
		/// <param name="FilterSql"></param>
		/// <returns></returns>
		public System.Data.DataTable ReadWholeDBTable(string TableName, string FilterSql = null)
			{
			if (TableName == null || TableName == "")
				{
				throw new Exception("TableName is null or empty.");

				}
			// The name is checked against the identifier pattern before it is placed, unquoted,
			// into SQL.
			if (!IsValidTableIdentifier(TableName))
				{
				throw new Exception("TableName = " + TableName + " is not a valid name for a Database Table.");
				}
			DbDataAdapter daptr = null;
			DbCommand cmd = null;
			try
				{
				TableName = TableName.ToLower();
				string SqlStr = "Select *  From " + TableName;
				if (FilterSql != null)
					{
					// FilterSql is appended as is after "where". CreateSQLFilterString produces
					// text of this shape, with quoted and escaped values.
					SqlStr = SqlStr + " where " + FilterSql;
					}

				System.Data.DataTable dt = new System.Data.DataTable(TableName);
				daptr = factory.CreateDataAdapter();
				cmd = factory.CreateCommand();
				cmd.Connection = connection;
				cmd.CommandText = SqlStr;
				daptr.SelectCommand = cmd;
				daptr.Fill(dt);
				return
			 dt;
				}
			catch (Exception ex)
				{
				throw new Exception("An exception occurred when ReadWholeDBTable was invoked: " +
				  ex.Message);

				}
			finally
				{
				daptr.Dispose();
				cmd.Dispose();
				}


			}


		/// <summary>
		/// Returns a DataTable of a database table with the specified table name. Uses the specifed table
		/// instance to create a filter using the CreateSQLFilterString method.
		/// </summary>
		/// <param name="TableName"></param>
		/// <param name="trow"></param>
		/// <returns></returns>
		public System.Data.DataTable ReadWholeDBTable(string TableName, TableRow trow)
			{
			// Turns the row into equality conditions joined by "and", so only rows matching every
			// field are returned.
			string FilterSql = CreateSQLFilterString(trow);
			return
			 ReadWholeDBTable(TableName, FilterSql);
			}


		/// <summary>
		/// Converts a table instance object to construct a string in a way suitable for filtering a
		/// database table.
		/// </summary>
		/// <param name="trow"></param>
		/// <returns></returns>
		public static string CreateSQLFilterString(TableRow trow)
			{
			TextVector colNames;
			StringBuilder commandStr;
			string fieldValueStr;
			int i;

			if (trow == null || trow.IsEmpty)
				{
				throw new Exception("The specified input parameter 'trow' is null or empty.");
				}

			if (!trow.KeyFigures.IsEmpty)
				{
				throw new Exception("The specified input parameter 'trow' contains one or more key figures.");
				}

			colNames = trow.ColumnNames;

			colNames = TextVector.Sort(colNames, SortOrder.Ascending);

			commandStr = new StringBuilder();

			for (i = 0; i < colNames.nLength; i++)
				{
				// Dates are converted from their stored number to dd-MMM-yyyy text, and other
				// values use ToString. Each value is quoted and escaped. Example: region North and
				// qty_class A give "qty_class = 'A' and region = 'North'", sorted by name.
				fieldValueStr = trow.metaData.GetFieldType(colNames[i]) == FieldType.DateAttribute
				  ? DateFunctions.NumberToDate((int) TableRow.GetFieldValue(trow, colNames[i])).ToString("dd-MMM-yyyy")
				  : TableRow.GetFieldValue(trow, colNames[i]).ToString();
				commandStr.Append(colNames[i] + " = '" + EscapeSqlText(fieldValueStr) + "'");
				if (i != colNames.nLength - 1)
					{
					commandStr.Append(" and ");
					}
				}

			return
			commandStr.ToString();
			}


		/// <summary>
		/// Convert a database fields in a DataTable into a list by storing all the fields of a
		/// data table and storing them in a list of strings.
		/// </summary>
		/// <param name="dt"></param>
		/// <param name="ColNamesCollection"></param>
		internal void GetColumnNames(System.Data.DataTable dt, out List<string> ColNamesCollection)
			{
			if (dt == null || dt.Columns.Count == 0)
				{
				throw new Exception(
				  "The specified input parameter 'dt' is null or has no column info inside.");

				}

			ColNamesCollection = new List<string>();

			for (int i = 0; i < dt.Columns.Count; i++)
				{
				// Names are kept in their original case and order; callers lower-case them when
				// needed.
				ColNamesCollection.Add(dt.Columns[i].ColumnName);
				}
			}


		/// <summary>
		/// Create a command to create a table when invoked.
		/// </summary>
		/// <param name="dt"></param>
		/// <param name="md"></param>
		internal void BuildCreateTableCommandForTable(System.Data.DataTable dt, MetaData md)
			{

			List<string> FieldNames;

			string TableName = dt.TableName;

			GetColumnNames(dt, out FieldNames);

			// Column names are passed as given. BuildCreateTableSql lower-cases, sorts and
			// validates them and adds the system columns.
			BuildCreateTableCommandFromFields(TableName, FieldNames, md);
			}


		/// <summary>
		/// Create a table in the database which has the fields corresponding to the columns in dt.
		/// </summary>
		/// <param name="dt_"></param>
		/// <param name="md_"></param>
		internal void CreateTableFromDataTable(System.Data.DataTable dt_, MetaData md_)
			{
			string sqlStr;
			string CurrFieldName;
			string TableName;
			List<string> CList;
			FieldType CurrFieldType;
			StringBuilder commandString;

			DbCommand Cmd;
			int ret;

			if (dt_ == null || dt_.Columns.Count == 0)
				{
				// A DataTable without columns returns quietly instead of throwing.
				return;
				}

			if (md_ == null || md_.IsEmpty)
				{
				throw new Exception(
				  "Parameter 'md_' is empty or is not properly initialized.");

				}
			TableName = dt_.TableName;

			// The name is used as written, because IsValidTableIdentifier lower-cases it only for
			// the test, so "Sales" passes and appears in the SQL unchanged.
			if (!IsValidTableIdentifier(TableName))
				{
				throw new Exception("TableName = " + TableName + " is not a valid name for a Database Table.");
				}

			commandString = new StringBuilder();
			// Unlike BuildCreateTableSql, no system columns are added, so this table holds plain
			// DataTable rows without instance keys.
			commandString.AppendLine("Create Table " + TableName + "(");


			CList = new List<string>();

			for (int i = 0; i < dt_.Columns.Count; i++)
				{
				CurrFieldName = dt_.Columns[i].ColumnName.ToLower();
				CList.Add(CurrFieldName);
				}

			// Columns are lower-cased and sorted by name before the types are added, so the
			// created table's column order does not follow dt's order.
			CList.Sort();
			for (int i = 0; i < CList.Count; i++)
				{
				CurrFieldName = CList[i];
				// Same FieldType-to-SQL mapping as in BuildCreateTableSql; a field without
				// metadata throws.
				CurrFieldType = MetaData.GetFieldType(md_, CurrFieldName);

				switch (CurrFieldType)
					{
					case FieldType.DateAttribute:
						commandString.Append(CurrFieldName + " Date");
						break;
					case FieldType.IntegerAttribute:
						commandString.Append(CurrFieldName + " Int");
						break;
					case FieldType.KeyFigure:
						commandString.Append(CurrFieldName + " Float");
						break;
					case FieldType.TextAttribute:
						commandString.Append(CurrFieldName + " VarChar(MAX)");
						break;
					case FieldType.Undefined:
						throw new Exception("MetaData for field = " + CurrFieldName +
						  " is not defined.");

					}

				if (i != dt_.Columns.Count - 1)
					{
					commandString.AppendLine(",");
					}
				}

			commandString.AppendLine(")");

			sqlStr = commandString.ToString();

			Cmd = factory.CreateCommand();
			try
				{
				Cmd.Connection = connection;
				Cmd.CommandText = sqlStr;
				// For a create statement ExecuteNonQuery returns -1, so the printed "rows
				// affected" is not a row count.
				ret = Cmd.ExecuteNonQuery();
				System.Console.WriteLine("Created table name: " + TableName + ". Rows affected = " + ret);
				}
			catch (Exception e)
				{
				throw new DataStoreException {Data = {{"Error", "An exception has been thrown in " + e.Message}}};
				}
			finally
				{
				if (Cmd != null)
					Cmd.Dispose();
				}
			}


		/// <summary>
		/// Extends the database function (i) by inserting rows into the file
		/// based on the columns contained in the table. (ii) If the table does not already exist
		/// then a new table is created in the current database before the rows are inserted.
		/// </summary>
		/// <param name="dt"></param>
		/// <param name="md"></param>
		public void WriteTable(System.Data.DataTable dt, MetaData md)
			{
			DbCommand Cmd;
			string TableName;

			StringBuilder commandString;

			string dataString;

			int i, j;

			if (dt == null || dt.Columns.Count == 0)
				{
				return;
				}

			if (md == null || md.IsEmpty)
				{
				throw new Exception("md is null or is not properly initialized.");

				}

			string error;
			// Every column's CLR type must fit its FieldType before the database is touched.
			if (!ValidateTableColumns(dt, md, out error))
				{
				throw new Exception("Conversion Type Mismatch: " + error);
				}

			TableName = dt.TableName.ToLower();

			if (!IsValidTableIdentifier(TableName))
				{
				throw new Exception("TableName = " + TableName + " is not a valid name for a Database Table.");
				}

			// The table is created only when missing. An existing table is written to as it is,
			// with no check of its columns.
			if (!CheckIfTableExists(TableName))
				{
				CreateTableFromDataTable(dt, md);
				}

			// A DataTable with columns but no rows still creates the table, then returns without
			// inserting.
			if (dt.Rows.Count == 0)
				{
				return;
				}


			commandString = new StringBuilder();
			// Column names are listed in dt's own order and case, and each value tuple follows
			// that order.
			commandString.Append("Insert Into " + TableName + "(");

			for (i = 0; i < dt.Columns.Count; i++)
				{
				commandString.Append(dt.Columns[i].ColumnName);
				if (i != dt.Columns.Count - 1)
					{
					commandString.Append(",");
					}
				}

			commandString.AppendLine(") Values ");
			string CellValue = null;
			for (i = 0; i < dt.Rows.Count; i++)
				{
				commandString.Append("( ");

				for (j = 0; j < dt.Columns.Count; j++)
					{
					// Date cells are cast to DateTime and formatted as dd-MMM-yyyy; a DBNull cell
					// fails this cast.
					if (md.GetFieldType(dt.Columns[j].ColumnName) == FieldType.DateAttribute)
						{
						CellValue = ((DateTime) dt.Rows[i][j]).ToString("dd-MMM-yyyy");

						}

					else
						{
						// DBNull.ToString returns "", so a null non-date cell is written as an
						// empty string literal.
						CellValue = dt.Rows[i][j].ToString();
						}

					commandString.Append("'" + EscapeSqlText(CellValue) + "'");
					if (j != dt.Columns.Count - 1)
						{
						commandString.Append(",");
						}
					}

				if (i != dt.Rows.Count - 1)
					{
					commandString.AppendLine();
					commandString.AppendLine("), ");
					}
				else
					{
					commandString.AppendLine(") ");
					}
				}

			dataString = commandString.ToString();

			Cmd = factory.CreateCommand();

			try
				{
				Cmd.Connection = connection;
				Cmd.CommandText = dataString;
				// All rows go in as one insert statement, without a transaction.
				Cmd.ExecuteNonQuery();
				}
			catch (Exception ex)
				{
				throw new DataStoreException {Data = {{"Error", "An exception has been thrown in " + ex.Message}}};
				}
			finally
				{
				if (Cmd != null)
					Cmd.Dispose();
				}

			}

		/// <summary>
		/// Checks whether a string can be used as a table name inside SQL text.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		private static bool IsValidTableIdentifier(string name)
			{
			if (name == null || name == "")
				{
				return false;
				}
			// Unlike IsValidTableName, this check does not refuse the header table or "dual", so
			// the drop, delete and read methods can still address those names.
			return System.Text.RegularExpressions.Regex.IsMatch(name.ToLower(), "\\A[a-z][a-z0-9_]*\\z");
			}

		/// <summary>
		/// Doubles single quotes so that a value can be placed inside a quoted SQL literal.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		private static string EscapeSqlText(string value)
			{
			if (value == null)
				{
				return null;
				}
			// Doubling a quote is how SQL writes a quote inside a quoted literal: it's becomes
			// it''s. A null value stays null, and concatenating null into a string adds nothing.
			return value.Replace("'", "''");
			}

		#endregion
		}
	}
