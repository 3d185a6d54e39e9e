/*
 * Every read path ends in GetDataTable(string), which logs the text and picks the answer, so
 * Queries shows each query whether it came through GetValue, GetAllValues, GetRecordset or a typed
 * overload. Lookups with no SQL of their own become fixed texts such as "CHILDREN OF 5" or "FILTER
 * X = 1 ON 32", answered by the same rules. Linked documents are read from DocumentValues, and the
 * schema and safety checks answer yes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

/// <summary>
/// The test's own database: queries are answered by the rules a test adds (the first rule whose
/// text is found in the query answers; a failing query answers null, as the real connection
/// does), documents' values come from a table of values, and every command is recorded with its
/// parameters.
/// </summary>
internal class FakeDatabase : IDatabaseConnection
{
    /// <summary>
    /// A list, not a dictionary, because the order of Answer and Fail calls decides which rule
    /// wins; a later duplicate text is never reached.
    /// </summary>
    private readonly List<KeyValuePair<string, DataTable>> answers = new List<KeyValuePair<string, DataTable>>();
    /// <summary>
    /// Keys are "uid|field" or "uid|rev|field", compared without case.
    /// </summary>
    internal readonly Dictionary<string, string> DocumentValues = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    internal readonly List<string> Queries = new List<string>();
    /// <summary>
    /// Also gets "FILE " plus the path from ExecuteCommandFromSqlFile.
    /// </summary>
    internal readonly List<string> Commands = new List<string>();
    /// <summary>
    /// One entry per parameterized call, in call order.
    /// </summary>
    internal readonly List<IDictionary<string, object>> Parameters = new List<IDictionary<string, object>>();
    /// <summary>
    /// Returned by every ExecuteCommand; set it false to make all commands fail.
    /// </summary>
    internal bool CommandsSucceed = true;

    internal static DataTable Table(string[] columns, params object[][] rows)
    {
        DataTable table = new DataTable();
        foreach (string column in columns)
        {
            // A column's type comes from the first row's value, or is string when there are no
            // rows or that value is null; EventRow's PROCESS_ID becomes long. Later rows must
            // convert to those types.
            table.Columns.Add(column, rows.Length > 0 && rows[0][Array.IndexOf(columns, column)] != null ? rows[0][Array.IndexOf(columns, column)].GetType() : typeof(string));
        }
        foreach (object[] row in rows)
        {
            table.Rows.Add(row);
        }
        return table;
    }

    internal void Answer(string queryPart, DataTable result)
    {
        answers.Add(new KeyValuePair<string, DataTable>(queryPart, result));
    }

    internal void Answer(string queryPart, params object[] values)
    {
        // One VALUE column with a row per value: Answer("X", ".prt", ".sldprt") gives two rows,
        // and GetValue reads ".prt".
        Answer(queryPart, Table(new[] { "VALUE" }, values.Select(v => new[] { v }).ToArray()));
    }

    internal void Fail(string queryPart)
    {
        // A null answer makes GetDataTable return null, as a failed query does, and GetValue
        // return "".
        answers.Add(new KeyValuePair<string, DataTable>(queryPart, null));
    }

    internal void SetDocument(long docUid, string field, string value)
    {
        DocumentValues[docUid + "|" + field] = value;
    }

    public int SqlServerMajorVersion => 15;
    public int SqlServerMinorVersion => 0;
    public string SqlVersionNumeric => "15.0";

    public DataTable GetDataTable(string query)
    {
        Queries.Add(query);
        foreach (KeyValuePair<string, DataTable> answer in answers)
        {
            if (query.IndexOf(answer.Key, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                // A copy, so a caller changing its table cannot change what later queries get.
                return answer.Value?.Copy();
            }
        }
        // No rule matched: an empty table with no columns, not null.
        return new DataTable();
    }

    public DataTable GetDataTable(string query, IDictionary<string, object> parameters)
    {
        Parameters.Add(parameters);
        return GetDataTable(query);
    }

    public bool ExecuteCommand(string cmd)
    {
        Commands.Add(cmd);
        return CommandsSucceed;
    }

    public bool ExecuteCommand(string cmd, IDictionary<string, object> parameters)
    {
        Parameters.Add(parameters);
        return ExecuteCommand(cmd);
    }

    public string GetValue(string query)
    {
        DataTable table = GetDataTable(query);
        // Null, no rows and no columns all give ""; otherwise the first cell.
        return table != null && table.Rows.Count > 0 && table.Columns.Count > 0 ? Convert.ToString(table.Rows[0][0]) : "";
    }

    public string GetValue(string query, IDictionary<string, object> parameters)
    {
        Parameters.Add(parameters);
        return GetValue(query);
    }

    public List<string> GetAllValues(string query)
    {
        return GetDataTable(query).Rows.Cast<DataRow>().Select(r => Convert.ToString(r[0])).ToList();
    }

    public List<List<string>> GetRecordset(string query)
    {
        return GetDataTable(query).Rows.Cast<DataRow>().Select(r => r.ItemArray.Select(Convert.ToString).ToList()).ToList();
    }

    public string GetDocumentValue(long docUid, string field)
    {
        return DocumentValues.TryGetValue(docUid + "|" + field, out string value) ? value : "";
    }

    public string GetRevisionValue(long docUid, string rev, string field)
    {
        // Keyed as "uid|rev|field"; SetDocument writes only the two-part key.
        return DocumentValues.TryGetValue(docUid + "|" + rev + "|" + field, out string value) ? value : "";
    }

    /// <summary>
    /// An absent or empty value gives 0.
    /// </summary>
    public long GetLinkedChildModel(long docUid) => Convert.ToInt64(GetDocumentValue(docUid, "LINKED_MODEL") is string s && s != "" ? s : "0");
    public long GetLinkedParentDrawing(long docUid) => Convert.ToInt64(GetDocumentValue(docUid, "LINKED_DRAWING") is string s && s != "" ? s : "0");
    /// <summary>
    /// Each VALUE row must parse as a long.
    /// </summary>
    public List<long> GetModelChildren(long docUid) => GetAllValues("CHILDREN OF " + docUid).Select(long.Parse).ToList();
    /// <summary>
    /// True only when the rule for this text answers "1"; no rule gives "" and so false.
    /// </summary>
    public bool DocsMatchFilter(string docUids, string filter) => GetValue("FILTER " + filter + " ON " + docUids) == "1";
    public bool ExecuteCommandFromSqlFile(string fullFileName) => ExecuteCommand("FILE " + fullFileName);
    public bool FieldExists(string tableName, string fieldName) => true;
    public bool FieldIsNullable(string tableName, string fieldName) => true;
    public List<string> GetAllValues(string query, bool usingTempTable) => GetAllValues(query);
    /// <summary>
    /// Timeout and connection string are ignored; error is false and time zero.
    /// </summary>
    public DataTable GetDataTable(string query, int timeout, out bool error) { error = false; return GetDataTable(query); }
    public DataTable GetDataTable(string query, int timeout, out decimal queryTime) { queryTime = 0; return GetDataTable(query); }
    public DataTable GetDataTable(string query, int timeout, out decimal queryTime, out bool error) { queryTime = 0; error = false; return GetDataTable(query); }
    public DataTable GetDataTable(string query, out bool error) { error = false; return GetDataTable(query); }
    public DataTable GetDataTable(string query, string ConnectionStr) => GetDataTable(query);
    public DataTable GetDataTable(string query, string ConnectionStr, int timeout, out bool error) { error = false; return GetDataTable(query); }
    public DataTable GetDataTable(string query, string ConnectionStr, int timeout, out decimal queryTime, out bool error) { queryTime = 0; error = false; return GetDataTable(query); }
    public DataTable GetDataTable(string query, string ConnectionStr, out bool error) { error = false; return GetDataTable(query); }
    public string GetTablesPrimaryKeyColumn(string tableName) => "";
    public long GetUidFromId(string id) => 0;
    public string GetValue(string query, bool usingTempTable) => GetValue(query);
    public string GetValueAvoidGarbageCollectorWait(string query) => GetValue(query);
    public bool IsCommandSafe(string cmd) => true;
    public bool IsQuerySafe(string query) => true;
    public bool IsValidDocFilter(string query) => true;
    public bool TableExists(string tableName) => true;
}
