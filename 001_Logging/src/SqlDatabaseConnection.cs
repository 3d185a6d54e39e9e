using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Dalderio.Addin.Integration;

/// <summary>
/// IDatabaseConnection for the host's SQL Server database (System.Data.SqlClient). Queries open and
/// close their own connection; commands and queries marked usingTempTable share one connection that
/// stays open, so a #temp table made by ExecuteCommand is still there for a later
/// GetValue/GetAllValues(query, true). Timeouts are in seconds, query times in seconds. A failure
/// is logged and gives a null DataTable, "" or an empty list (error = true where the overload has
/// the flag). Date and time values are read as ISO 8601 text (yyyy-MM-ddTHH:mm:ss.fff), which SQL
/// Server reads back alike under every login language.
/// </summary>
internal class SqlDatabaseConnection : IDatabaseConnection
{
	private const int DefaultTimeout = 30;

	private readonly object _sharedLock = new object();
	private SqlConnection _sharedConnection;

	/// <summary>
	/// SQL Server authentication when user is given, otherwise the Windows account of the process.
	/// </summary>
	internal SqlDatabaseConnection(string server, string database, string user, string password)
	{
		SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder { DataSource = server ?? "", InitialCatalog = database ?? "" };
		if (!string.IsNullOrEmpty(user))
		{
			builder.UserID = user;
			builder.Password = password ?? "";
		}
		else
		{
			builder.IntegratedSecurity = true;
		}
		ConnectionString = builder.ConnectionString;
	}

	internal string ConnectionString { get; }

	#region "Server version"

	/// <summary>
	/// SERVERPROPERTY('ProductVersion') split at its dots, e.g. "15.0.2000.5"; 0 when the server
	/// cannot be reached.
	/// </summary>
	private int ServerVersionPart(int index)
	{
		return (int)AsLong(GetValue("SELECT SERVERPROPERTY('ProductVersion')").Split('.').ElementAtOrDefault(index));
	}

	public int SqlServerMajorVersion { get { return ServerVersionPart(0); } }

	public int SqlServerMinorVersion { get { return ServerVersionPart(1); } }

	/// <summary>
	/// Major.minor, e.g. "15.0".
	/// </summary>
	public string SqlVersionNumeric { get { return SqlServerMajorVersion.ToString() + "." + SqlServerMinorVersion.ToString(); } }

	#endregion

	#region "Running SQL"

	/// <summary>
	/// The one place that opens a connection and runs SQL. shared runs on the connection that stays
	/// open (reopened when it was lost); otherwise a connection on connStr is opened and closed.
	/// Each parameter value null becomes DBNull. Any exception is logged and gives failed.
	/// </summary>
	private T Run<T>(string text, string connStr, int timeout, IDictionary<string, object> parameters, bool shared,
		Func<SqlCommand, T> work, T failed, out bool error, out decimal queryTime)
	{
		SharedCode.Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), text);

		T result = failed;
		error = false;
		Stopwatch watch = Stopwatch.StartNew();
		try
		{
			if (shared)
			{
				lock (_sharedLock)
				{
					if (_sharedConnection == null || _sharedConnection.State != ConnectionState.Open)
					{
						_sharedConnection?.Dispose();
						_sharedConnection = new SqlConnection(ConnectionString);
						_sharedConnection.Open();
					}
					result = RunOn(_sharedConnection, text, timeout, parameters, work);
				}
			}
			else
			{
				using (SqlConnection con = new SqlConnection(connStr))
				{
					con.Open();
					result = RunOn(con, text, timeout, parameters, work);
				}
			}
		}
		catch (Exception ex)
		{
			error = true;
			result = failed;
			SharedCode.Log.WriteError(ex, "Unable to run SQL: " + text, GetType().FullName, MethodBase.GetCurrentMethod().ToString());
		}
		watch.Stop();
		queryTime = (decimal)watch.Elapsed.TotalSeconds;

		SharedCode.Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), text + "|" + error.ToString() + "|" + queryTime.ToString());
		return result;
	}

	private static T RunOn<T>(SqlConnection con, string text, int timeout, IDictionary<string, object> parameters, Func<SqlCommand, T> work)
	{
		using (SqlCommand cmd = new SqlCommand(text, con) { CommandTimeout = timeout })
		{
			if (parameters != null)
			{
				foreach (KeyValuePair<string, object> p in parameters)
				{
					cmd.Parameters.AddWithValue(p.Key, p.Value ?? DBNull.Value);
				}
			}
			return work(cmd);
		}
	}

	private static DataTable Fill(SqlCommand cmd)
	{
		DataTable dt = new DataTable();
		using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
		{
			adapter.Fill(dt);
		}
		return dt;
	}

	private static string AsText(object value)
	{
		if (value is DateTime date)
		{
			return date.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture);
		}
		return value == null || value is DBNull ? "" : Convert.ToString(value);
	}

	private static string Scalar(SqlCommand cmd)
	{
		return AsText(cmd.ExecuteScalar());
	}

	private static List<string> FirstColumn(SqlCommand cmd)
	{
		List<string> values = new List<string>();
		using (SqlDataReader reader = cmd.ExecuteReader())
		{
			while (reader.Read())
			{
				values.Add(AsText(reader.GetValue(0)));
			}
		}
		return values;
	}

	private static bool NonQuery(SqlCommand cmd)
	{
		cmd.ExecuteNonQuery();
		return true;
	}

	private List<string> GetAllValues(string query, IDictionary<string, object> parameters)
	{
		return Run(query, ConnectionString, DefaultTimeout, parameters, false, FirstColumn, new List<string>(), out _, out _);
	}

	private static long AsLong(string value)
	{
		long.TryParse(value, out long number);
		return number;
	}

	/// <summary>
	/// An identifier as a bracket-quoted name, e.g. "DESC]X" gives "[DESC]]X]".
	/// </summary>
	private static string Quote(string identifier)
	{
		return "[" + identifier.Replace("]", "]]") + "]";
	}

	private static Dictionary<string, object> Param(string name, object value)
	{
		return new Dictionary<string, object> { { name, value } };
	}

	#endregion

	#region "GetDataTable"

	public DataTable GetDataTable(string query)
	{
		return GetDataTable(query, ConnectionString, DefaultTimeout, out _, out _);
	}

	public DataTable GetDataTable(string query, int timeout, out bool error)
	{
		return GetDataTable(query, ConnectionString, timeout, out _, out error);
	}

	public DataTable GetDataTable(string query, int timeout, out decimal queryTime)
	{
		return GetDataTable(query, ConnectionString, timeout, out queryTime, out _);
	}

	public DataTable GetDataTable(string query, int timeout, out decimal queryTime, out bool error)
	{
		return GetDataTable(query, ConnectionString, timeout, out queryTime, out error);
	}

	public DataTable GetDataTable(string query, out bool error)
	{
		return GetDataTable(query, ConnectionString, DefaultTimeout, out _, out error);
	}

	public DataTable GetDataTable(string query, string ConnectionStr)
	{
		return GetDataTable(query, ConnectionStr, DefaultTimeout, out _, out _);
	}

	public DataTable GetDataTable(string query, string ConnectionStr, int timeout, out bool error)
	{
		return GetDataTable(query, ConnectionStr, timeout, out _, out error);
	}

	public DataTable GetDataTable(string query, string ConnectionStr, out bool error)
	{
		return GetDataTable(query, ConnectionStr, DefaultTimeout, out _, out error);
	}

	public DataTable GetDataTable(string query, string ConnectionStr, int timeout, out decimal queryTime, out bool error)
	{
		return Run(query, ConnectionStr, timeout, null, false, Fill, null, out error, out queryTime);
	}

	public DataTable GetDataTable(string query, IDictionary<string, object> parameters)
	{
		return Run(query, ConnectionString, DefaultTimeout, parameters, false, Fill, null, out _, out _);
	}

	#endregion

	#region "Values, recordsets and commands"

	/// <summary>
	/// The first column of the first row as text; "" when there is no row, the value is NULL or the
	/// query fails.
	/// </summary>
	public string GetValue(string query)
	{
		return GetValue(query, false);
	}

	public string GetValue(string query, bool usingTempTable)
	{
		return Run(query, ConnectionString, DefaultTimeout, null, usingTempTable, Scalar, "", out _, out _);
	}

	public string GetValue(string query, IDictionary<string, object> parameters)
	{
		return Run(query, ConnectionString, DefaultTimeout, parameters, false, Scalar, "", out _, out _);
	}

	/// <summary>
	/// GetValue reads a single scalar and disposes its connection at once, so nothing here waits on
	/// the garbage collector: this is the same read.
	/// </summary>
	public string GetValueAvoidGarbageCollectorWait(string query)
	{
		return GetValue(query, false);
	}

	public List<string> GetAllValues(string query)
	{
		return GetAllValues(query, false);
	}

	public List<string> GetAllValues(string query, bool usingTempTable)
	{
		return Run(query, ConnectionString, DefaultTimeout, null, usingTempTable, FirstColumn, new List<string>(), out _, out _);
	}

	/// <summary>
	/// Every row as its column values in text, NULL as ""; null when the query fails.
	/// </summary>
	public List<List<string>> GetRecordset(string query)
	{
		return GetDataTable(query)?.Rows.Cast<DataRow>().Select(row => row.ItemArray.Select(AsText).ToList()).ToList();
	}

	/// <summary>
	/// Runs on the shared connection, so temporary tables it creates stay for later calls marked
	/// usingTempTable. False when it fails (logged).
	/// </summary>
	public bool ExecuteCommand(string cmd)
	{
		return ExecuteCommand(cmd, null);
	}

	public bool ExecuteCommand(string cmd, IDictionary<string, object> parameters)
	{
		return Run(cmd, ConnectionString, DefaultTimeout, parameters, true, NonQuery, false, out _, out _);
	}

	/// <summary>
	/// Runs the file's batches (split on lines that hold only GO) in order; false at the first
	/// batch that fails.
	/// </summary>
	public bool ExecuteCommandFromSqlFile(string fullFileName)
	{
		return Regex.Split(File.ReadAllText(fullFileName), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase)
			.Where(batch => batch.Trim() != "").All(ExecuteCommand);
	}

	#endregion

	#region "Documents, revisions and links"

	/// <summary>
	/// A column of the document row; "" when there is no such document or the value is NULL.
	/// </summary>
	public string GetDocumentValue(long docUid, string field)
	{
		return GetValue("SELECT " + Quote(field) + " FROM " + SharedCode.Localizer.DocTable + " WHERE " + SharedCode.Localizer.UidField + " = @uid",
			Param("@uid", docUid));
	}

	/// <summary>
	/// A column of the document's row for revision rev in the revisions table; "" when none or NULL.
	/// </summary>
	public string GetRevisionValue(long docUid, string rev, string field)
	{
		return GetValue("SELECT " + Quote(field) + " FROM " + SharedCode.Localizer.RevTable + " WHERE " + SharedCode.Localizer.DocUidField + " = @uid AND " + SharedCode.Localizer.RevField + " = @rev",
			new Dictionary<string, object> { { "@uid", docUid }, { "@rev", rev } });
	}

	/// <summary>
	/// The drawing-to-model link: a PARENT_CHILD row with index 1 whose parent is a drawing ('D')
	/// and whose child is an assembly or part ('A', 'P'). selectField is the link end returned
	/// (the parent or child uid column), whereField the end that is docUid.
	/// </summary>
	private long GetLinkEnd(long docUid, string selectField, string whereField)
	{
		SharedCode.Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), docUid.ToString());

		Localization loc = SharedCode.Localizer;
		string query = "SELECT TOP 1 PC." + selectField + " FROM " + loc.PcTable + " AS PC INNER JOIN " + loc.DocTable + " AS C ON PC." + loc.ChildUidField + " = C." + loc.UidField
			+ " INNER JOIN " + loc.DocTable + " AS P ON PC." + loc.ParentUidField + " = P." + loc.UidField
			+ " WHERE PC." + whereField + " = @uid AND C." + loc.TField + " IN ('A', 'P') AND P." + loc.TField + " = 'D' AND PC." + loc.PcIndexField + " = 1"
			+ " ORDER BY PC." + selectField;
		long linked = AsLong(GetValue(query, Param("@uid", docUid)));

		SharedCode.Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), docUid.ToString() + "|" + linked.ToString());
		return linked;
	}

	/// <summary>
	/// The model (assembly or part) that the drawing docUid shows; 0 when none.
	/// </summary>
	public long GetLinkedChildModel(long docUid)
	{
		return GetLinkEnd(docUid, SharedCode.Localizer.ChildUidField, SharedCode.Localizer.ParentUidField);
	}

	/// <summary>
	/// The drawing that shows the model docUid; 0 when none.
	/// </summary>
	public long GetLinkedParentDrawing(long docUid)
	{
		return GetLinkEnd(docUid, SharedCode.Localizer.ParentUidField, SharedCode.Localizer.ChildUidField);
	}

	/// <summary>
	/// The distinct direct children of docUid in PARENT_CHILD (its components when it is an
	/// assembly).
	/// </summary>
	public List<long> GetModelChildren(long docUid)
	{
		Localization loc = SharedCode.Localizer;
		return GetAllValues("SELECT DISTINCT " + loc.ChildUidField + " FROM " + loc.PcTable + " WHERE " + loc.ParentUidField + " = @uid",
			Param("@uid", docUid)).Select(AsLong).Where(uid => uid > 0).ToList();
	}

	/// <summary>
	/// The uid of the document with this ID (the lowest when several share it); 0 when none.
	/// </summary>
	public long GetUidFromId(string id)
	{
		Localization loc = SharedCode.Localizer;
		return AsLong(GetValue("SELECT TOP 1 " + loc.UidField + " FROM " + loc.DocTable + " WHERE " + loc.IdField + " = @id ORDER BY " + loc.UidField,
			Param("@id", id)));
	}

	#endregion

	#region "Schema"

	/// <summary>
	/// The INFORMATION_SCHEMA condition (columns prefixed by alias) for a table named "TABLE" or
	/// "schema.TABLE", brackets allowed, passed as @table.
	/// </summary>
	private static string TableCondition(string alias)
	{
		return alias + "TABLE_NAME = PARSENAME(@table, 1) AND (PARSENAME(@table, 2) IS NULL OR " + alias + "TABLE_SCHEMA = PARSENAME(@table, 2))";
	}

	public bool TableExists(string tableName)
	{
		return AsLong(GetValue("SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE " + TableCondition(""), Param("@table", tableName))) > 0;
	}

	public bool FieldExists(string tableName, string fieldName)
	{
		return GetColumnValue(tableName, fieldName, "COLUMN_NAME") != "";
	}

	public bool FieldIsNullable(string tableName, string fieldName)
	{
		return GetColumnValue(tableName, fieldName, "IS_NULLABLE").ToUpper() == "YES";
	}

	private string GetColumnValue(string tableName, string fieldName, string schemaColumn)
	{
		return GetValue("SELECT " + schemaColumn + " FROM INFORMATION_SCHEMA.COLUMNS WHERE " + TableCondition("") + " AND COLUMN_NAME = @column",
			new Dictionary<string, object> { { "@table", tableName }, { "@column", fieldName } });
	}

	/// <summary>
	/// The first column of the table's primary key; "" when it has none.
	/// </summary>
	public string GetTablesPrimaryKeyColumn(string tableName)
	{
		return GetValue("SELECT TOP 1 K.COLUMN_NAME FROM INFORMATION_SCHEMA.TABLE_CONSTRAINTS AS T INNER JOIN INFORMATION_SCHEMA.KEY_COLUMN_USAGE AS K"
			+ " ON K.CONSTRAINT_NAME = T.CONSTRAINT_NAME AND K.CONSTRAINT_SCHEMA = T.CONSTRAINT_SCHEMA"
			+ " WHERE T.CONSTRAINT_TYPE = 'PRIMARY KEY' AND " + TableCondition("T.") + " ORDER BY K.ORDINAL_POSITION",
			Param("@table", tableName));
	}

	#endregion

	#region "Filters and safety"

	/// <summary>
	/// The filter as an extra condition on the document table; a blank filter adds none.
	/// </summary>
	private static string FilterCondition(string filter)
	{
		return string.IsNullOrWhiteSpace(filter) ? "" : " AND (" + filter + ")";
	}

	/// <summary>
	/// True when every uid of the comma-separated list (entries that are not numbers are skipped)
	/// is a document that meets the WHERE condition filter; false when none is given or the
	/// filter fails to run.
	/// </summary>
	public bool DocsMatchFilter(string docUids, string filter)
	{
		SharedCode.Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), docUids + "|" + filter);

		List<long> uids = new List<long>();
		foreach (string part in (docUids ?? "").Split(','))
		{
			if (long.TryParse(part.Trim(), out long uid) && !uids.Contains(uid))
			{
				uids.Add(uid);
			}
		}
		bool match = false;
		if (uids.Count > 0)
		{
			Dictionary<string, object> parameters = new Dictionary<string, object>();
			for (int i = 0; i < uids.Count; i++)
			{
				parameters.Add("@u" + i.ToString(), uids[i]);
			}
			Localization loc = SharedCode.Localizer;
			string query = "SELECT COUNT(DISTINCT " + loc.UidField + ") FROM " + loc.DocTable + " WHERE " + loc.UidField
				+ " IN (" + string.Join(", ", parameters.Keys) + ")" + FilterCondition(filter);
			match = GetValue(query, parameters) == uids.Count.ToString();
		}

		SharedCode.Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), docUids + "|" + match.ToString());
		return match;
	}

	/// <summary>
	/// True when the filter runs as a WHERE condition on the document table without error (a blank
	/// filter is no condition and passes); a filter that makes the query unsafe is not run.
	/// </summary>
	public bool IsValidDocFilter(string query)
	{
		string test = "SELECT TOP 0 " + SharedCode.Localizer.UidField + " FROM " + SharedCode.Localizer.DocTable + " WHERE 1 = 1" + FilterCondition(query);
		bool error = true;
		if (IsQuerySafe(test))
		{
			GetDataTable(test, out error);
		}
		return !error;
	}

	/// <summary>
	/// One SELECT: no ; and none of the words that change data or structure.
	/// </summary>
	public bool IsQuerySafe(string query)
	{
		return Regex.IsMatch(query ?? "", @"^\s*SELECT\b", RegexOptions.IgnoreCase) && !(query.Contains(";") || Regex.IsMatch(query, @"\b(INSERT|UPDATE|DELETE|MERGE|INTO|DROP|TRUNCATE|ALTER|CREATE|GRANT|REVOKE|DENY|EXEC|EXECUTE)\b", RegexOptions.IgnoreCase));
	}

	/// <summary>
	/// One statement (a single closing ; allowed) with none of the words that change structure or
	/// rights, or run other code; inserts, updates and deletes pass.
	/// </summary>
	public bool IsCommandSafe(string cmd)
	{
		string sql = (cmd ?? "").Trim().TrimEnd(';');
		return sql != "" && !sql.Contains(";") && !Regex.IsMatch(sql, @"\b(GO|DROP|TRUNCATE|ALTER|CREATE|GRANT|REVOKE|DENY|EXEC|EXECUTE|SHUTDOWN|KILL|DBCC|BACKUP|RESTORE)\b", RegexOptions.IgnoreCase);
	}

	#endregion
}
