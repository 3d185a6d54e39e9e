/*
 * Declares a data-access surface: running commands and SQL files, and reading results as tables,
 * lists, rows or single values. It also covers checking tables, fields and the server version, and
 * document lookups by uid.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;

public interface IDatabaseConnection
{
	int SqlServerMajorVersion { get; }
	int SqlServerMinorVersion { get; }
	string SqlVersionNumeric { get; }


	bool DocsMatchFilter(string docUids, string filter);
	bool ExecuteCommand(string cmd);
	bool ExecuteCommandFromSqlFile(string fullFileName);
	bool FieldExists(string tableName, string fieldName);
	bool FieldIsNullable(string tableName, string fieldName);
	List<string> GetAllValues(string query);
	List<string> GetAllValues(string query, bool usingTempTable);
	DataTable GetDataTable(string query);
	/// <summary>
	/// These overloads differ only by an optional connection string, a timeout, and out values for
	/// an error flag and the query time.
	/// </summary>
	DataTable GetDataTable(string query, int timeout, out bool error);
	DataTable GetDataTable(string query, int timeout, out decimal queryTime);
	DataTable GetDataTable(string query, int timeout, out decimal queryTime, out bool error);
	DataTable GetDataTable(string query, out bool error);
	DataTable GetDataTable(string query, string ConnectionStr);
	DataTable GetDataTable(string query, string ConnectionStr, int timeout, out bool error);
	DataTable GetDataTable(string query, string ConnectionStr, int timeout, out decimal queryTime, out bool error);
	DataTable GetDataTable(string query, string ConnectionStr, out bool error);
	/// <summary>
	/// GetUidFromId maps a string id to the long uid that these lookups take.
	/// </summary>
	string GetDocumentValue(long docUid, string field);
	long GetLinkedChildModel(long docUid);
	long GetLinkedParentDrawing(long docUid);
	List<long> GetModelChildren(long docUid);
	List<List<string>> GetRecordset(string query);
	string GetRevisionValue(long docUid, string rev, string field);
	string GetTablesPrimaryKeyColumn(string tableName);
	long GetUidFromId(string id);
	string GetValue(string query);
	string GetValue(string query, bool usingTempTable);
	string GetValueAvoidGarbageCollectorWait(string query);
	/// <summary>
	/// Both return bool verdicts on command or query text; the rules behind them belong to the
	/// implementation.
	/// </summary>
	bool IsCommandSafe(string cmd);
	bool IsQuerySafe(string query);
	bool IsValidDocFilter(string query);
	bool TableExists(string tableName);
	/// <summary>
	/// Parameterized forms for new SQL: each key of parameters names an @parameter of the text.
	/// </summary>
	DataTable GetDataTable(string query, IDictionary<string, object> parameters);
	bool ExecuteCommand(string cmd, IDictionary<string, object> parameters);
	string GetValue(string query, IDictionary<string, object> parameters);
}
