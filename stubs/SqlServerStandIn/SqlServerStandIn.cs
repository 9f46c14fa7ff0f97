// SqlServerStandIn: a stand-in for SQL Server ("System.Data.SqlClient") for SyleNor.DataStore,
// where SQL Server can't be had. It is a small ADO.NET provider that hands every statement on to
// SQLite through Mono.Data.Sqlite; the SQLite engine does the work.
//
// Invariant name: "SqlServerStandIn" (registered in an App.config under <system.data><DbProviderFactories>).
// Connection string: "Data Source=<path of the SQLite file>"; the file is made on Open if missing.
// The database is that file: its name (Database, and the one row of sys.databases) is the file's
// name without extension, e.g. "Data Source=/tmp/x/db.sqlite" is the database "db".
//
// The T-SQL that SQLite can't read as written, or reads otherwise than SQL Server, is rewritten;
// the rest passes through as it is:
//   VarChar(MAX)              -> VarChar                 (SQLite takes no MAX length)
//   VarChar, VarChar(n)       -> ... COLLATE NOCASE      (SQL Server's default collation ignores case)
//   'dd-MMM-yyyy' literals    -> 'yyyy-MM-dd'            (the date form SQLite compares and reads back;
//                                only where it goes into, or is compared with, a Date or DateTime column)
//   CURRENT_TIMESTAMP         -> datetime('now', 'localtime')   (SQL Server gives local time, SQLite UTC)
//   sys.databases             -> (select @standin_database collate nocase as name)   (the connected database)
//   information_schema.columns -> (table_name, column_name of every table, from pragma_table_info;
//                                table_name compared ignoring case, as SQL Server does)

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
	{
	/// <summary>
	/// Creates the stand-in's connections, commands and data adapters.
	/// </summary>
	public sealed class SqlServerStandInFactory : DbProviderFactory
		{
		/// <summary>
		/// The one instance, which DbProviderFactories.GetFactory returns.
		/// </summary>
		public static readonly SqlServerStandInFactory Instance = new SqlServerStandInFactory();

		public override DbConnection CreateConnection()
			{
			return new SqlServerStandInConnection();
			}

		public override DbCommand CreateCommand()
			{
			return new SqlServerStandInCommand();
			}

		public override DbDataAdapter CreateDataAdapter()
			{
			return new SqlServerStandInDataAdapter();
			}
		}

	/// <summary>
	/// A connection to the SQLite file named by Data Source.
	/// </summary>
	public sealed class SqlServerStandInConnection : DbConnection
		{
		internal readonly SqliteConnection Inner = new SqliteConnection();

		public override string ConnectionString
			{
			get { return Inner.ConnectionString; }
			set { Inner.ConnectionString = value; }
			}

		/// <summary>
		/// The database's name: the SQLite file's name without extension.
		/// </summary>
		public override string Database
			{
			get { return Inner.DataSource; }
			}

		public override string DataSource
			{
			get { return new SqliteConnectionStringBuilder(Inner.ConnectionString).DataSource; }
			}

		public override string ServerVersion
			{
			get { return Inner.ServerVersion; }
			}

		public override ConnectionState State
			{
			get { return Inner.State; }
			}

		public override void Open()
			{
			Inner.Open();
			}

		public override void Close()
			{
			Inner.Close();
			}

		public override void ChangeDatabase(string databaseName)
			{
			Inner.ChangeDatabase(databaseName);
			}

		protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
			{
			return Inner.BeginTransaction(isolationLevel);
			}

		protected override DbCommand CreateDbCommand()
			{
			return new SqlServerStandInCommand {Connection = this};
			}

		protected override void Dispose(bool disposing)
			{
			if (disposing)
				Inner.Dispose();
			base.Dispose(disposing);
			}
		}

	/// <summary>
	/// A command whose T-SQL is rewritten for SQLite when it runs.
	/// </summary>
	public sealed class SqlServerStandInCommand : DbCommand
		{
		private const string DatabaseParameter = "@standin_database";
		private static readonly Regex Literal = new Regex("'(?:[^']|'')*'");
		private static readonly Regex VarChar = new Regex(@"\bVarChar\b\s*(\(\s*(MAX|\d+)\s*\))?", RegexOptions.IgnoreCase);
		private static readonly Regex CurrentTimestamp = new Regex(@"\bCURRENT_TIMESTAMP\b", RegexOptions.IgnoreCase);
		private static readonly Regex SysDatabases = new Regex(@"\bsys\s*\.\s*databases\b", RegexOptions.IgnoreCase);
		private static readonly Regex SchemaColumns = new Regex(@"\binformation_schema\s*\.\s*columns\b", RegexOptions.IgnoreCase);
		private static readonly Regex InsertColumns = new Regex(@"^\s*insert\s+into\s+[^(]+\(([^)]*)\)\s*values", RegexOptions.IgnoreCase);
		private static readonly Regex ComparedColumn = new Regex(@"\[?(\w+)\]?\s*(=|<>|!=|<=|>=|<|>)\s*$");

		private readonly SqliteCommand inner = new SqliteCommand();
		private SqlServerStandInConnection connection;

		/// <summary>
		/// The T-SQL as given; it is rewritten only when the command runs.
		/// </summary>
		public override string CommandText { get; set; }

		public override int CommandTimeout
			{
			get { return inner.CommandTimeout; }
			set { inner.CommandTimeout = value; }
			}

		public override CommandType CommandType
			{
			get { return inner.CommandType; }
			set { inner.CommandType = value; }
			}

		public override bool DesignTimeVisible { get; set; }

		public override UpdateRowSource UpdatedRowSource
			{
			get { return inner.UpdatedRowSource; }
			set { inner.UpdatedRowSource = value; }
			}

		protected override DbConnection DbConnection
			{
			get { return connection; }
			set
				{
				connection = (SqlServerStandInConnection) value;
				inner.Connection = connection == null ? null : connection.Inner;
				}
			}

		protected override DbParameterCollection DbParameterCollection
			{
			get { return inner.Parameters; }
			}

		protected override DbTransaction DbTransaction
			{
			get { return inner.Transaction; }
			set { inner.Transaction = (SqliteTransaction) value; }
			}

		public override void Cancel()
			{
			inner.Cancel();
			}

		public override void Prepare()
			{
			inner.CommandText = ToSqlite(CommandText, DateColumns());
			if (inner.CommandText.Contains(DatabaseParameter))
				{
				if (!inner.Parameters.Contains(DatabaseParameter))
					inner.Parameters.Add(new SqliteParameter(DatabaseParameter, DbType.String));
				inner.Parameters[DatabaseParameter].Value = connection.Database;
				}
			}

		protected override DbParameter CreateDbParameter()
			{
			return inner.CreateParameter();
			}

		protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
			{
			Prepare();
			return inner.ExecuteReader(behavior);
			}

		public override int ExecuteNonQuery()
			{
			Prepare();
			return inner.ExecuteNonQuery();
			}

		public override object ExecuteScalar()
			{
			Prepare();
			return inner.ExecuteScalar();
			}

		protected override void Dispose(bool disposing)
			{
			if (disposing)
				inner.Dispose();
			base.Dispose(disposing);
			}

		/// <summary>
		/// The names of the columns declared Date or DateTime in the tables of the database.
		/// </summary>
		private HashSet<string> DateColumns()
			{
			HashSet<string> names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			using (SqliteCommand columns = new SqliteCommand("select c.name from sqlite_master t join pragma_table_info(t.name) c " +
			  "where t.type = 'table' and c.type like '%date%'", connection.Inner, inner.Transaction))
			using (SqliteDataReader reader = columns.ExecuteReader())
				while (reader.Read())
					names.Add(reader.GetString(0));
			return names;
			}

		/// <summary>
		/// Rewrites the T-SQL that SQLite can't read as SQL Server does (see the top of this file).
		/// String literals are left as they are, except dates in the form dd-MMM-yyyy that go into one of
		/// dateColumns (by their place in an insert's values) or are compared with one.
		/// </summary>
		internal static string ToSqlite(string sql, ICollection<string> dateColumns)
			{
			StringBuilder sqlite = new StringBuilder();
			Match insert = InsertColumns.Match(sql);
			string[] columns = insert.Groups[1].Value.Split(',');
			int valuesAt = insert.Success ? insert.Index + insert.Length : sql.Length;
			int at = 0, column = -1;
			foreach (Match literal in Literal.Matches(sql))
				{
				string before = sql.Substring(at, literal.Index - at);
				sqlite.Append(RewriteWords(before));
				if (literal.Index > valuesAt)
					foreach (char c in sql.Substring(Math.Max(at, valuesAt), literal.Index - Math.Max(at, valuesAt)))
						column = c == '(' ? 0 : c == ',' ? column + 1 : column;
				Match compared = ComparedColumn.Match(before);
				string name = compared.Success ? compared.Groups[1].Value
				  : literal.Index > valuesAt && column >= 0 && column < columns.Length ? columns[column].Trim().Trim('[', ']') : null;
				sqlite.Append(name != null && dateColumns.Contains(name) ? RewriteDate(literal.Value) : literal.Value);
				at = literal.Index + literal.Length;
				}
			sqlite.Append(RewriteWords(sql.Substring(at)));
			return sqlite.ToString();
			}

		private static string RewriteWords(string sql)
			{
			sql = VarChar.Replace(sql, m => (m.Groups[2].Value.ToUpper() == "MAX" ? "VarChar" : m.Value) +
			  " COLLATE NOCASE");
			sql = CurrentTimestamp.Replace(sql, "datetime('now', 'localtime')");
			sql = SysDatabases.Replace(sql, "(select " + DatabaseParameter + " collate nocase as name)");
			return SchemaColumns.Replace(sql, "(select t.name collate nocase as table_name, c.name as column_name " +
			  "from sqlite_master t join pragma_table_info(t.name) c where t.type = 'table')");
			}

		private static string RewriteDate(string literal)
			{
			string text = literal.Substring(1, literal.Length - 2);
			DateTime date;
			if (DateTime.TryParseExact(text, "dd-MMM-yyyy", CultureInfo.CurrentCulture, DateTimeStyles.None, out date) ||
			  DateTime.TryParseExact(text, "dd-MMM-yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
				{
				return "'" + date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "'";
				}
			return literal;
			}
		}

	/// <summary>
	/// A data adapter that fills through the stand-in's commands.
	/// </summary>
	public sealed class SqlServerStandInDataAdapter : DbDataAdapter
		{
		}
	}
