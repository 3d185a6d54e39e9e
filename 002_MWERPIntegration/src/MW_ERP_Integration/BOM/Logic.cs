using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using ExcelDataReader;
using static SharedCode;

namespace MW_ERP_Integration.BOM
{
    /// <summary>
    /// The BOM work behind the push and check windows. The host writes an assembly's BOM through
    /// its template DBWBOM_&lt;name&gt;.TXT as an Excel workbook with column headers into the BOM
    /// shared folder, named &lt;template table&gt;_&lt;assembly uid&gt;.&lt;format&gt;. ReadBomFile
    /// reads that sheet by the template's column letters, the push stages its rows in the
    /// template's table (BomParameters.TableName) under one process id, and Check BOM compares it
    /// by BOM_POSITION with the rows last pushed for the assembly.
    /// </summary>
    internal static class Logic
    {
        private const string ClassName = "MW_ERP_Integration.BOM.Logic";

        /// <summary>
        /// Prefix of a modified row's columns that hold the pushed value.
        /// </summary>
        internal const string PushedPrefix = "PUSHED_";

        /// <summary>
        /// Prefix of the columns that hold the top-level assembly's custom fields on every row.
        /// </summary>
        internal const string TopLevelPrefix = "TOP_LEVEL_";

        /// <summary>
        /// Compares the assembly's BOM file with the BOM last pushed for that template. On success
        /// the three tables hold the modified, added and removed BOM_POSITION rows; otherwise
        /// errTitle and errMsg say why. Progress goes to the caller's label through
        /// progressMessage.
        /// </summary>
        internal static bool CheckPreviousBOM(long docUid, string parFile, out string errTitle, out string errMsg, out DataTable modified, out DataTable added, out DataTable removed, ref BackgroundWorker bw, ref string progressMessage)
        {
            Log.TraceStart(ClassName, MethodBase.GetCurrentMethod().ToString(), docUid.ToString() + "|" + parFile);
            bool allOk = true;
            errTitle = "";
            errMsg = "";
            modified = null;
            added = null;
            removed = null;

            progressMessage = ApplicationShared.MyLocalizer.TranslateThis("Reading the BOM template...");
            bw.ReportProgress(10);
            BomParameters bp = new BomParameters(parFile);
            if (!bp.BomFileOk)
            {
                allOk = false;
                errTitle = ApplicationShared.MyLocalizer.TranslateThis("BOM Template Error");
                errMsg = bp.BomFileError;
            }

            DataTable current = null;
            if (allOk)
            {
                progressMessage = ApplicationShared.MyLocalizer.TranslateThis("Reading the BOM file...");
                bw.ReportProgress(40);
                current = ReadBomFile(docUid, bp, out errMsg);
                if (current == null)
                {
                    allOk = false;
                    errTitle = ApplicationShared.MyLocalizer.TranslateThis("Unable to Read BOM");
                }
            }

            if (allOk)
            {
                progressMessage = ApplicationShared.MyLocalizer.TranslateThis("Comparing with the BOM last pushed...");
                bw.ReportProgress(70);
                allOk = CompareWithPushedBom(docUid, bp, current, out errTitle, out errMsg, out modified, out added, out removed);
            }

            Log.TraceEnd(ClassName, MethodBase.GetCurrentMethod().ToString(), docUid.ToString() + "|" + parFile + "|" + allOk.ToString());
            return allOk;
        }

        /// <summary>
        /// Finds the assembly's last pushed process in the template's table, reads its rows and
        /// compares them with the current rows. Fails with a message when nothing was pushed yet or
        /// the query fails.
        /// </summary>
        internal static bool CompareWithPushedBom(long docUid, BomParameters bp, DataTable current, out string errTitle, out string errMsg, out DataTable modified, out DataTable added, out DataTable removed)
        {
            Log.TraceStart(ClassName, MethodBase.GetCurrentMethod().ToString(), docUid.ToString() + "|" + bp.TableName);
            bool allOk = true;
            errTitle = "";
            errMsg = "";
            modified = null;
            added = null;
            removed = null;

            string topLevelAsm = DBConnection.GetDocumentValue(docUid, Localizer.IdField);
            long processId = GetLastPushedProcessId(bp, topLevelAsm);
            if (processId == 0)
            {
                allOk = false;
                errTitle = ApplicationShared.MyLocalizer.TranslateThis("No BOM Pushed");
                errMsg = ApplicationShared.MyLocalizer.TranslateThis("No BOM has been pushed to the ERP for this assembly with this BOM template.");
            }

            if (allOk)
            {
                List<string> compareColumns = GetCompareColumns(bp);
                string positionColumn = bp.Columns[bp.BomPosColNumber].ToUpper();
                string select = "SELECT [" + positionColumn + "], " + string.Join(", ", compareColumns.Select(c => "[" + c + "]")) +
                    " FROM [" + bp.TableName + "] WHERE [" + DBTablesAndFields.FieldBomProcessId + "] = @processId ORDER BY [" + positionColumn + "]";
                DataTable pushed = DBConnection.GetDataTable(select, new Dictionary<string, object> { { "@processId", processId } });
                if (pushed == null)
                {
                    allOk = false;
                    errTitle = ApplicationShared.MyLocalizer.TranslateThis("Error");
                    errMsg = ApplicationShared.MyLocalizer.TranslateThis("Error querying database.  Please see the log for more details.");
                }
                else
                {
                    CompareBoms(current, pushed, positionColumn, compareColumns, out modified, out added, out removed);
                }
            }

            Log.TraceEnd(ClassName, MethodBase.GetCurrentMethod().ToString(), docUid.ToString() + "|" + allOk.ToString());
            return allOk;
        }

        /// <summary>
        /// The columns whose change makes a position modified, as the event log's BOM comparison
        /// has them: ID, QTY and the template's extra quantity columns.
        /// </summary>
        internal static List<string> GetCompareColumns(BomParameters bp)
        {
            List<string> columns = new List<string> { bp.Columns[bp.IdColNumber].ToUpper(), bp.Columns[bp.QtyColNumber].ToUpper() };
            foreach (string extra in bp.ExtraQtyColumns)
            {
                if (!columns.Contains(extra))
                {
                    columns.Add(extra);
                }
            }
            return columns;
        }

        /// <summary>
        /// The highest process id whose rows for this top-level assembly were pushed to the ERP, or
        /// 0 when the table does not exist or holds none.
        /// </summary>
        internal static long GetLastPushedProcessId(BomParameters bp, string topLevelAsm)
        {
            long processId = 0;
            if (DBConnection.TableExists(bp.TableName))
            {
                string value = DBConnection.GetValue("SELECT MAX([" + DBTablesAndFields.FieldBomProcessId + "]) FROM [" + bp.TableName + "] WHERE [" +
                    DBTablesAndFields.FieldTopLevelAsm + "] = @topLevelAsm AND [" + DBTablesAndFields.FieldBomPushsedToErp + "] = 1",
                    new Dictionary<string, object> { { "@topLevelAsm", topLevelAsm } });
                long.TryParse(value, out processId);
            }
            return processId;
        }

        /// <summary>
        /// Compares two BOMs by position. A position only in current is added, one only in pushed
        /// is removed, and one in both with a differing compared column is modified; a modified row
        /// shows the current values and then the pushed ones (PUSHED_ columns). Where a position
        /// occurs twice, its first row counts. Underscores in the column names are doubled, as the
        /// grids show them.
        /// </summary>
        internal static void CompareBoms(DataTable current, DataTable pushed, string positionColumn, List<string> compareColumns, out DataTable modified, out DataTable added, out DataTable removed)
        {
            added = NewResultTable(positionColumn, compareColumns, false);
            removed = NewResultTable(positionColumn, compareColumns, false);
            modified = NewResultTable(positionColumn, compareColumns, true);

            Dictionary<string, DataRow> pushedRows = FirstRowByPosition(pushed, positionColumn);
            Dictionary<string, DataRow> currentRows = FirstRowByPosition(current, positionColumn);

            foreach (KeyValuePair<string, DataRow> item in currentRows)
            {
                List<object> values = new List<object> { item.Key };
                values.AddRange(compareColumns.Select(c => (object)CellText(item.Value, c)));
                if (!pushedRows.TryGetValue(item.Key, out DataRow pushedRow))
                {
                    added.Rows.Add(values.ToArray());
                }
                else if (compareColumns.Any(c => CellText(item.Value, c) != CellText(pushedRow, c)))
                {
                    values.AddRange(compareColumns.Select(c => (object)CellText(pushedRow, c)));
                    modified.Rows.Add(values.ToArray());
                }
            }

            foreach (KeyValuePair<string, DataRow> item in pushedRows)
            {
                if (!currentRows.ContainsKey(item.Key))
                {
                    List<object> values = new List<object> { item.Key };
                    values.AddRange(compareColumns.Select(c => (object)CellText(item.Value, c)));
                    removed.Rows.Add(values.ToArray());
                }
            }
        }

        private static DataTable NewResultTable(string positionColumn, List<string> compareColumns, bool withPushed)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add(positionColumn.Replace("_", "__"));
            foreach (string column in compareColumns)
            {
                dt.Columns.Add(column.Replace("_", "__"));
            }
            if (withPushed)
            {
                foreach (string column in compareColumns)
                {
                    dt.Columns.Add((PushedPrefix + column).Replace("_", "__"));
                }
            }
            return dt;
        }

        private static Dictionary<string, DataRow> FirstRowByPosition(DataTable dt, string positionColumn)
        {
            Dictionary<string, DataRow> rows = new Dictionary<string, DataRow>();
            foreach (DataRow dr in dt.Rows)
            {
                string position = CellText(dr, positionColumn);
                if (!rows.ContainsKey(position))
                {
                    rows.Add(position, dr);
                }
            }
            return rows;
        }

        /// <summary>
        /// A cell as trimmed text; a null cell or a column the table lacks reads as empty.
        /// </summary>
        private static string CellText(DataRow dr, string column)
        {
            string text = "";
            if (dr.Table.Columns.Contains(column) && dr[column] != DBNull.Value)
            {
                text = dr[column].ToString().Trim();
            }
            return text;
        }

        /// <summary>
        /// The assembly's BOM file in the shared folder: the folder as this process sees it, the
        /// client's path when it is reachable and the server's otherwise.
        /// </summary>
        internal static string GetBomFilePath(long docUid, BomParameters bp)
        {
            string folder = ApplicationShared.GlobalSettings.BomOptions.LocalSharedPath;
            if (!Directory.Exists(folder))
            {
                folder = ApplicationShared.GlobalSettings.BomOptions.ServerSharedPath;
            }
            return Path.Combine(folder, bp.TableName + "_" + docUid.ToString() + "." + bp.BomFormat.ToLower());
        }

        /// <summary>
        /// Reads the first worksheet in workbook order of the assembly's BOM file below its header
        /// row. Column n of the sheet fills the template's column n under its table name; rows with
        /// no value are skipped. Returns null with errMsg set when the file is missing, unreadable
        /// or narrower than the template.
        /// </summary>
        internal static DataTable ReadBomFile(long docUid, BomParameters bp, out string errMsg)
        {
            string file = GetBomFilePath(docUid, bp);
            Log.TraceStart(ClassName, MethodBase.GetCurrentMethod().ToString(), file);
            errMsg = "";
            DataTable rows = null;

            if (!File.Exists(file))
            {
                errMsg = ApplicationShared.MyLocalizer.TranslateThis("The BOM file does not exist:") + " " + file;
            }
            else
            {
                DataTable sheet = new DataTable();
                try
                {
                    // The reader starts on the first worksheet in workbook order; its first row
                    // holds the headers.
                    using (FileStream stream = File.Open(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (IExcelDataReader reader = ExcelReaderFactory.CreateReader(stream))
                    {
                        reader.Read();
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            sheet.Columns.Add();
                        }
                        while (reader.Read())
                        {
                            sheet.Rows.Add(Enumerable.Range(0, reader.FieldCount).Select(reader.GetValue).ToArray());
                        }
                    }
                }
                catch (Exception ex)
                {
                    sheet = null;
                    errMsg = ApplicationShared.MyLocalizer.TranslateThis("Unable to read the BOM file:") + " " + file;
                    Log.WriteError(ex, "Unable to read the BOM file " + file, ClassName, MethodBase.GetCurrentMethod().ToString());
                }

                if (sheet != null)
                {
                    List<int> letters = bp.Columns.Keys.OrderBy(k => k).ToList();
                    if (sheet.Columns.Count < letters.Last())
                    {
                        errMsg = ApplicationShared.MyLocalizer.TranslateThis("The BOM file does not hold the columns of the BOM template:") + " " + file;
                    }
                    else
                    {
                        rows = new DataTable();
                        foreach (int letter in letters)
                        {
                            rows.Columns.Add(bp.Columns[letter].ToUpper());
                        }
                        foreach (DataRow dr in sheet.Rows)
                        {
                            object[] values = letters.Select(l => (object)(dr[l - 1] == DBNull.Value ? "" : dr[l - 1].ToString().Trim())).ToArray();
                            if (values.Any(v => (string)v != ""))
                            {
                                rows.Rows.Add(values);
                            }
                        }
                    }
                }
            }

            Log.TraceEnd(ClassName, MethodBase.GetCurrentMethod().ToString(), file + "|" + (rows == null ? "null" : rows.Rows.Count.ToString()));
            return rows;
        }

        /// <summary>
        /// The IDs of the BOM rows whose item is not in the ERP. A row is asked about by its uid,
        /// which lets the allowed components through, or by its ID where it has no uid.
        /// </summary>
        internal static List<string> GetComponentsNotInErp(BomParameters bp, DataTable rows)
        {
            string uidColumn = bp.Columns[bp.UidColNumber].ToUpper();
            string idColumn = bp.Columns[bp.IdColNumber].ToUpper();
            return rows.Rows.Cast<DataRow>()
                .Where(r => long.TryParse(CellText(r, uidColumn), out long uid) ? !ApplicationShared.IsUidInErp(uid) : !ApplicationShared.IsIdInErp(CellText(r, idColumn)))
                .Select(r => CellText(r, idColumn)).ToList();
        }

        /// <summary>
        /// The top-level assembly's custom fields that the administrator added, by their column in
        /// the BOM table, with the assembly's values.
        /// </summary>
        internal static Dictionary<string, string> GetTopLevelValues(long docUid)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach (string field in ApplicationShared.GlobalSettings.BomOptions.CustomFieldsAdded)
            {
                values[TopLevelPrefix + field.ToUpper()] = DBConnection.GetDocumentValue(docUid, field);
            }
            return values;
        }

        /// <summary>
        /// Creates the template's table when it is missing, or adds the columns it lacks: the
        /// process id, the top-level assembly and its custom fields, the template's columns and the
        /// pushed and completed columns that the ERP connector sets.
        /// </summary>
        internal static bool EnsureBomTable(BomParameters bp, IEnumerable<string> topLevelColumns)
        {
            Log.TraceStart(ClassName, MethodBase.GetCurrentMethod().ToString(), bp.TableName);
            List<KeyValuePair<string, string>> columns = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>(DBTablesAndFields.FieldBomProcessId, "BIGINT"),
                new KeyValuePair<string, string>(DBTablesAndFields.FieldTopLevelAsm, "NVARCHAR(255)")
            };
            columns.AddRange(topLevelColumns.Select(c => new KeyValuePair<string, string>(c, "NVARCHAR(300)")));
            columns.AddRange(bp.Columns.OrderBy(c => c.Key).Select(c => new KeyValuePair<string, string>(c.Value.ToUpper(), "NVARCHAR(300)")));
            columns.Add(new KeyValuePair<string, string>(DBTablesAndFields.FieldBomPushsedToErp, "BIT"));
            columns.Add(new KeyValuePair<string, string>(DBTablesAndFields.FieldBomCompleted, "DATETIME"));

            bool allOk = true;
            if (!DBConnection.TableExists(bp.TableName))
            {
                allOk = DBConnection.ExecuteCommand("CREATE TABLE [" + bp.TableName + "] (" + string.Join(", ", columns.Select(c => "[" + c.Key + "] " + c.Value + " NULL")) + ")");
            }
            else
            {
                foreach (KeyValuePair<string, string> column in columns)
                {
                    if (allOk && !DBConnection.FieldExists(bp.TableName, column.Key))
                    {
                        allOk = DBConnection.ExecuteCommand("ALTER TABLE [" + bp.TableName + "] ADD [" + column.Key + "] " + column.Value + " NULL");
                    }
                }
            }

            Log.TraceEnd(ClassName, MethodBase.GetCurrentMethod().ToString(), bp.TableName + "|" + allOk.ToString());
            return allOk;
        }

        /// <summary>
        /// Stages one BOM row for the process, not yet pushed to the ERP; empty cells are stored as
        /// NULL.
        /// </summary>
        internal static bool InsertBomRow(string tableName, long processId, string topLevelAsm, Dictionary<string, string> topLevelValues, DataRow row)
        {
            StringBuilder fields = new StringBuilder("[" + DBTablesAndFields.FieldBomProcessId + "], [" + DBTablesAndFields.FieldTopLevelAsm + "], [" + DBTablesAndFields.FieldBomPushsedToErp + "]");
            StringBuilder values = new StringBuilder("@processId, @topLevelAsm, 0");
            Dictionary<string, object> parameters = new Dictionary<string, object> { { "@processId", processId }, { "@topLevelAsm", topLevelAsm } };

            List<KeyValuePair<string, string>> cells = topLevelValues.ToList();
            cells.AddRange(row.Table.Columns.Cast<DataColumn>().Select(c => new KeyValuePair<string, string>(c.ColumnName, row[c].ToString())));
            for (int i = 0; i < cells.Count; i++)
            {
                fields.Append(", [" + cells[i].Key + "]");
                values.Append(", @p" + i.ToString());
                parameters.Add("@p" + i.ToString(), cells[i].Value == "" ? (object)DBNull.Value : cells[i].Value);
            }

            return DBConnection.ExecuteCommand("INSERT INTO [" + tableName + "] (" + fields.ToString() + ") VALUES (" + values.ToString() + ")", parameters);
        }

        /// <summary>
        /// Is this template file the main template, whose pushes set the BOM flags?
        /// </summary>
        internal static bool IsMainTemplate(string parFile)
        {
            BomTemplate main = ApplicationShared.GlobalSettings.BomOptions.MainBom;
            return main != null && string.Equals("DBWBOM_" + main.ShortName + ".TXT", Path.GetFileName(parFile), StringComparison.OrdinalIgnoreCase);
        }
    }
}
