/*
 * Compares two BOM runs, each found through an event-log entry, and returns the result as one
 * DataTable with per-position flags. GetBomCompareTable looks up each event's process ID and BOM
 * table, requires both runs to use the same table, and reads that table's parameter file to learn
 * which extra columns to carry. The helper builders then assemble one SQL batch that drops and
 * recreates the #BOM temp table, copies the first run's rows into it, flags positions that are
 * missing from the second run, flags positions whose values differ, and selects the result. The
 * helpers only return strings, and nothing runs until the whole batch is sent at once.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using MW_ERP_Integration.BOM;

namespace MW_ERP_Integration.EventLogViewer
{
    //each new or modified item means join between this run and a run for a previous revision for the same document
    //joined on BOM_POSITION
    //first run is the earlier one
    public static class BOMCompare
    {
        /// <summary>
        /// Every builder uses this temp table name, but the drop statement in GetBomCompareTable
        /// spells out '#BOM' on its own, so the two must change together.
        /// </summary>
        const string tempTableName = "#BOM";
        /// <summary>
        /// The flag columns are NULL after the insert; each flag's UPDATE pair sets matching rows
        /// to 1 and all remaining rows to 0.
        /// </summary>
        const string newItemColName = "NEW_ITEM";
        const string modItemColName = "MODIFIED_ITEM";

        /// <summary>
        /// Returns true only when both events resolve, they share a BOM table, the parameter file
        /// loads and the query returns columns. errMsg is filled only when the parameter file
        /// fails; every other failure returns false with an empty message and zero counts. All out
        /// values are assigned first, so each exit path leaves them defined.
        /// </summary>
        public static bool GetBomCompareTable(long EventOne, long EventTwo, out DataTable dt, out int newItemCount, out int modifiedItemCount, out string errMsg)
        {
            bool retVal = true;
            dt = null;
            errMsg = "";
            newItemCount = 0;
            modifiedItemCount = 0;

            //1st step - get the update group and bom table assuming it is the same for both runs
            long processId = 0;
            long processIdTwo = 0;
            string bomTable = "";
            string bomTableTwo = "";

            if(!GetNeededEventValues(EventOne, out processId, out bomTable))
            {
                retVal = false;
            }
            // Each later step is guarded by retVal, so the first failure skips everything after
            // it.
            if (retVal == true)
            {
                if(!GetNeededEventValues(EventTwo, out processIdTwo, out bomTableTwo))
                {
                    retVal = false;
                }
            }
            //if the BOM table is not the same, then we can't do it
            if (retVal == true)
            {
                // The comparison is case-insensitive, so "bom_a" and "BOM_A" count as the same
                // table; from here on both runs are read from bomTable.
                if (bomTable.ToUpper() != bomTableTwo.ToUpper())
                {
                    retVal = false;
                }
            }
            //next - get the BOM parameters to see which extra columns we need to query
            BomParameters bp = null;
            if (retVal == true)
            {
                // The parameter file is named after the table plus ".TXT". Its ExtraQtyColumns
                // list drives the create, insert, modified and select builders, which all use it
                // in the same order.
                bp = new BomParameters(bomTable + ".TXT");
                if(bp.BomFileOk == false)
                {
                    retVal = false;
                    errMsg = bp.BomFileError;
                }
            }
            if (retVal == true)
            {
                string dropIfExistsStg = "IF OBJECT_ID('tempdb..#BOM') IS NOT NULL DROP TABLE #BOM";
                string createCmd = GetCreateCommand(bp.ExtraQtyColumns);
                string insertCmd = GetInsertCommand(bp.ExtraQtyColumns, bomTable, processId);
                string newItemCmd = GetNewCommand(bomTableTwo, processIdTwo);
                string modifiedItemCmd = GetModifiedCommand(bomTable, bp.ExtraQtyColumns, processId, processIdTwo);
                string selectCmd = GetSelectQuery(bp.ExtraQtyColumns);
                
                // The order matters: the flags can only be set after the insert has filled #BOM,
                // and the SELECT must come last. SET NOCOUNT ON keeps the earlier statements from
                // emitting row-count messages ahead of that SELECT.
                string strSql = "SET NOCOUNT ON " + dropIfExistsStg + " " + createCmd + " " + insertCmd + " " + newItemCmd + " " + modifiedItemCmd + " " + selectCmd;

                dt = SharedCode.DBConnection.GetDataTable(strSql);
                
                if(dt == null)
                {
                    // A null table, or one with no columns, counts as a failure.
                    retVal = false;
                }
                else if(dt.Columns.Count == 0)
                {
                    retVal = false;
                }
                else
                {
                    // These filter on the localized column aliases from GetSelectQuery.
                    newItemCount = dt.Select("[" + ApplicationShared.MyLocalizer.TranslateThis("UNIQUE").Replace("_","__") + "] = 1").Length;
                    modifiedItemCount = dt.Select("[" + ApplicationShared.MyLocalizer.TranslateThis("DIFFERENCE").Replace("_","__") + "] = 1").Length;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Reads the process ID and BOM table name from one event-log row. It fails when no row
        /// comes back, when the process column does not parse to a non-zero long, or when the table
        /// name is empty. For example, a process value of "abc" leaves processId at 0 and returns
        /// false.
        /// </summary>
        static bool GetNeededEventValues(long eventId, out long processId, out string bomTable)
        {
            bool retVal = true;
            processId = 0;
            bomTable = "";

            string select = string.Format("SELECT {0}, {1} FROM {2} WHERE {3} = {4}", 
                DBTablesAndFields.EventProcessId, DBTablesAndFields.EventBomTableField, DBTablesAndFields.EventLogTableName, DBTablesAndFields.EventIdField, eventId);
            
            DataTable dt = SharedCode.DBConnection.GetDataTable(select);
            
            if(dt != null)
            {
                if(dt.Rows.Count > 0)
                {
                    DataRow dr = dt.Rows[0];
                    // dr[0] and dr[1] follow the order of the two fields in the SELECT above.
                    string processColVal = dr[0].ToString();
                    long processIdVal = 0;
                    if(long.TryParse(processColVal, out processIdVal))
                    {
                        processId = processIdVal;
                    }
                    bomTable = dr[1].ToString();
                }
            }
            if(processId == 0 || bomTable == "")
            {
                retVal = false;
            }

            return retVal;
        }

        /// <summary>
        /// Every extra column becomes VARCHAR(300). With extras ["MAT","FINISH"] the result is
        /// "..., QTY VARCHAR(300), MAT VARCHAR(300), FINISH VARCHAR(300), NEW_ITEM BIT,
        /// MODIFIED_ITEM BIT". With no extras, the first branch is used so that no empty list is
        /// left between commas.
        /// </summary>
        static string GetCreateCommand(List<string> extraFields)
        {
            StringBuilder sbExtras = new StringBuilder("");
            foreach (string field in extraFields)
            {
                string s_ColDef = "";
                int maxLen = 300;
                if (sbExtras.ToString() == "")
                {
                    s_ColDef = string.Format("{0} VARCHAR({1})", field, maxLen);
                }
                else
                {
                    s_ColDef = string.Format(", {0} VARCHAR({1})", field, maxLen);
                }
                sbExtras.Append(s_ColDef);
            }
            string strSql = "";
            if (sbExtras.ToString() == "")
            {
                // The description column takes the localized name that the insert and select use.
                strSql = "CREATE TABLE " + tempTableName + " (BOM_POSITION VARCHAR(300), ID VARCHAR(300), " + SharedCode.Localizer.Description + " VARCHAR(300), QTY VARCHAR(300), NEW_ITEM BIT, MODIFIED_ITEM BIT)";
            }
            else
            {
                strSql = "CREATE TABLE " + tempTableName + " (BOM_POSITION VARCHAR(300), ID VARCHAR(300), " + SharedCode.Localizer.Description + " VARCHAR(300), QTY VARCHAR(300), " +
                    sbExtras.ToString() + ", NEW_ITEM BIT, MODIFIED_ITEM BIT)";
            }

            return strSql;
        }

        /// <summary>
        /// Copies the first run's rows into #BOM, taking the description from the document table
        /// joined on B.DOC_&lt;UidField&gt;. Because this is an inner join, BOM rows with no
        /// matching document row are left out. The flag columns are not listed, so they start as
        /// NULL.
        /// </summary>
        static string GetInsertCommand(List<string> extraFields, string bomTable, long processId)
        {
            //declare and initialize our string buidlers
            StringBuilder destCol = new StringBuilder("");
            StringBuilder srceCol = new StringBuilder("");
            //add the extra property columns into the column lists for insert and select
            foreach (string field in extraFields)
            {
                // destCol and srceCol grow in step, so each extra column is filled from the source
                // column of the same name; ["MAT"] gives "MAT" and "B.MAT".
                if (destCol.ToString() == "")
                {
                    destCol.Append(field);
                    srceCol.Append("B." + field);
                }
                else
                {
                    destCol.Append(", " + field);
                    srceCol.Append(", B." + field);
                }
            }
            
            //declare and initialize the insert into the temp table
            StringBuilder strSb  = new StringBuilder("");
            strSb.Append("INSERT INTO " + tempTableName + " ");
            strSb.Append("(BOM_POSITION, ID, " + SharedCode.Localizer.Description + ", QTY");
            if (destCol.ToString() != "")
            {
                strSb.Append(", " + destCol.ToString());
            }
            strSb.Append(") ");
            
            //declare and initialize the selcet into
            strSb.Append("SELECT B.BOM_POSITION, B.ID, D." + SharedCode.Localizer.Description + ", B.QTY");
            if (srceCol.ToString() != "")
            {
                strSb.Append(", " + srceCol.ToString());
            }
            strSb.Append(" FROM " + bomTable + " AS B INNER JOIN " + SharedCode.Localizer.DocTable + " AS D ON B.DOC_" + SharedCode.Localizer.UidField + " = D." + SharedCode.Localizer.UidField + " ");
            strSb.Append(string.Format("WHERE B.{0} = {1}", DBTablesAndFields.FieldBomProcessId, processId));

            return strSb.ToString();
        }

        static string GetNewCommand(string bomTable, long processId)
        {
            // Sets NEW_ITEM on #BOM positions that do not occur among the second run's positions.
            // The subquery needs IS NOT NULL, because NOT IN against a list that contains a NULL
            // never matches. The second statement then sets every still-NULL flag to 0, which
            // includes rows whose own BOM_POSITION is NULL.
            string strSql = string.Format("UPDATE {0} SET {1} = 1 WHERE BOM_POSITION NOT IN (SELECT BOM_POSITION FROM {2} WHERE {3} = {4} AND BOM_POSITION IS NOT NULL) UPDATE {5} SET {6} = 0 WHERE {7} IS NULL",
                tempTableName, newItemColName, bomTable, DBTablesAndFields.FieldBomProcessId, processId, tempTableName, newItemColName, newItemColName);
            return strSql;
        }

        /// <summary>
        /// Joins the BOM table to itself on BOM_POSITION, with A as the first run and B as the
        /// second, and flags a position when ID, QTY or any extra column differs. A position that
        /// exists in only one run never joins, so it is not flagged here.
        /// </summary>
        static string GetModifiedCommand(string bomTable, List<string> extraFields, long processId, long processIdTwo)
        {
            StringBuilder strSb  = new StringBuilder("");
            
            string idDiff = GetSubQuery("ID");
            string qtyDiff = GetSubQuery("QTY");
            //if the ID and QTY are what we are using for position, then it doesn't make sense to work on position
            strSb.Append(idDiff);
            strSb.Append(" OR " + qtyDiff);
            foreach (string field in extraFields)
            {
                string subQry = GetSubQuery(field);
                strSb.Append(" OR " + subQry);
            }

            string strSql = string.Format("UPDATE {0} SET {1} = 1 WHERE BOM_POSITION IN (SELECT A.BOM_POSITION FROM {2} AS A INNER JOIN {3} AS B ON A.BOM_POSITION = B.BOM_POSITION " +
                "WHERE A.BOM_POSITION IS NOT NULL AND A.{4} = {5} AND B.{6} = {7} AND ({8})) UPDATE {9} SET {10} = 0 WHERE {11} IS NULL",
                tempTableName, modItemColName, bomTable, bomTable, DBTablesAndFields.FieldBomProcessId, processId, DBTablesAndFields.FieldBomProcessId, processIdTwo, strSb.ToString(),
                tempTableName, modItemColName, modItemColName);

            return strSql;
        }

        /// <summary>
        /// A plain &lt;&gt; is unknown when either side is NULL, so two more clauses count a NULL
        /// on just one side as a difference. A.QTY NULL and B.QTY '2' makes the second clause true;
        /// both NULL makes every clause false, so there is no difference.
        /// </summary>
        static string GetSubQuery(string field)
        {
            string retVal = "";
            retVal = "(A." + field + " <> B." + field + " OR (A." + field + " IS NULL AND B." + field + " IS NOT NULL) OR (A." + field + " IS NOT NULL AND B." + field + " IS NULL))";
            return retVal;
        }

        /// <summary>
        /// Extra columns keep their names as aliases, with underscores doubled. BOM_POSITION is
        /// VARCHAR, so the ORDER BY is textual and "10" sorts before "2".
        /// </summary>
        static string GetSelectQuery(List<string> extraFields)
        {
            StringBuilder strSb = new StringBuilder("");
            strSb.Append("BOM_POSITION AS [BOM__POSITION]");
            strSb.Append(", ID");
            strSb.Append(", " + SharedCode.Localizer.Description + " AS [" + ApplicationShared.MyLocalizer.TranslateThis("CURRENT_DESCRIPTION (FOR REFERENCE ONLY)").Replace("_","__") + "]");
            strSb.Append(", QTY");
            foreach (string field in extraFields)
            {
                strSb.Append(", " + field + " AS [" + field.Replace("_","__") + "]");
            }
            strSb.Append(", " + newItemColName + " AS [" + ApplicationShared.MyLocalizer.TranslateThis("UNIQUE").Replace("_","__") + "]");
            strSb.Append(", " + modItemColName + " AS [" + ApplicationShared.MyLocalizer.TranslateThis("DIFFERENCE").Replace("_","__") + "]");

            string strSql = "SELECT " + strSb.ToString() + " FROM " + tempTableName + " ORDER BY BOM_POSITION";
            return strSql;
        }
    }
}
